/*
 * Holds a token, a refresh token and the signed-in user together as one object.
 */
using System.Net.Http.Headers;

namespace IxnoTo.EltaNix.Models.Account
{
    public class AuthenticationToken
    {
        public string? Token { get; set; }
        public string? RefreshToken { get; set; }
        public CurrentUser? User { get; set; }
    }
}
