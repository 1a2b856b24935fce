using System.Threading.Tasks;
using IxnoTo.EltaNix.Models;
using System.Threading;
using IxnoTo.EltaNix.Models.Account;

namespace IxnoTo.EltaNix.Services
{
    /// <summary>
    /// Describes a service to handle authentication and session management functions.
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// Determines whether the user is logged in.
        /// </summary>
        /// <returns><c>true</c> if the user has logged in, <c>false</c> otherwise.</returns>
        bool IsLoggedIn();

        /// <summary>
        /// Gets or sets the results of the last login attempt.
        /// </summary>
        /// <value>The results of the last login attempt.</value>
        LoginResults LoginResults { get; set; }

        /// <summary>
        /// Gets the current user.
        /// </summary>
        /// <value>The current user.</value>
        CurrentUser CurrentUser { get; }

        /// <summary>
        /// Attempt to log the user out.
        /// </summary>
        /// <returns>The result of the attempt.</returns>
        Task<bool> LogOut();

        /// <summary>
        /// Attempt to log the user in with the supplied credentials.
        /// </summary>
        /// <param name="token">Cancellation token to cancel when connection is taking too long.</param>
        /// <param name="credentials">The credentials.</param>
        /// <returns>The results of the attempt.</returns>
        Task<LoginResults> Login(CancellationToken token, CredentialModel credentials);

        /// <summary>
        /// Gets the bearer token used for authentication.
        /// </summary>
        /// <returns>The authentication token.</returns>
        string GetAuthToken();

        /// <summary>
        /// Determines whether the current user has a valid (non-expired) authentication token.
        /// </summary>
        /// <returns><c>true</c> if the authentication token is valid, <c>false</c> otherwise.</returns>
        bool IsTokenValid();

        /// <summary>
        /// Registers the specified registration phase.
        /// </summary>
        /// <param name="token">Cancellation token to pass when connection is taking too long.</param>
        /// <param name="model">The registration model.</param>
        /// <param name="registrationPhase">The registration phase.</param>
        /// <returns></returns>
        Task<RegistrationResults> Register(CancellationToken token, RegisterModel model, RegistrationPhase registrationPhase);

        /// <summary>
        /// Tests the connection to the server.
        /// </summary>
        /// <param name="token">Cancellation token to pass when connection is taking too long.</param>
        /// <returns></returns>
        Task<ConnectionTestResults> TestConnection(CancellationToken token);

        /// <summary>
        /// Unlocks the account for a specified username.
        /// </summary>
        /// <param name="token">Cancellation token to pass when connection is taking too long.</param>
        /// <param name="request">The unlock request parameters</param>
        /// <returns>Enum UnlockRequestResult</returns>
        Task<UnlockRequestResult> UnlockRequest(CancellationToken token, UnlockRequest request);
    }
}
