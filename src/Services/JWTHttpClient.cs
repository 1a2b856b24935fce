using Newtonsoft.Json;

using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

using System.Threading.Tasks;

using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Utilities;

namespace IxnoTo.EltaNix.Services
{
    /// <summary>
    /// An HttpClient whose requests go to the configured endpoint, carrying a bearer token once one
    /// is set.
    /// </summary>
    public class JWTHttpClient : HttpClient, IHttpClient
	{
		private string _Token;

		public JWTHttpClient() : base()
		{
			this.BaseAddress = new Uri(SystemConfiguration.GetURIEndPoint);
		}

		public JWTHttpClient(HttpClientHandler clientHandler) : base(clientHandler)
		{
			this.BaseAddress = new Uri(SystemConfiguration.GetURIEndPoint);
		}

		public JWTHttpClient(string token) : this()
		{

			if (!string.IsNullOrEmpty(token))
			{
				_Token = token;
				this.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
			}
		}

		/// <summary>
		/// checks if a token string has been provided
		/// </summary>
		public bool HasToken
		{
			get { return !string.IsNullOrWhiteSpace(_Token); }
		}

		/// <summary>
		/// checks if a valid token exists
		/// This method uses the jwt reader to extract the 'valid to' value from the token
		/// Based on the value a decision is made on the authenticity of the token 
		/// </summary>
		public bool IsValidToken
		{
			get
			{
				// The left operand short-circuits, so ReadToken never sees an empty token.
				return !string.IsNullOrWhiteSpace(_Token) && new JwtSecurityTokenHandler().ReadToken(_Token).ValidTo > DateTime.UtcNow;
			}
		}

		/// <summary>
		/// sets the token string and token header value
		/// </summary>
		/// <param name="token">jwt token string</param>
		public void SetToken(string token)
		{
			// A null or empty token is ignored, and the previous token and header are kept. A
			// whitespace token is stored, yet HasToken reports false for it.
			if (!string.IsNullOrEmpty(token))
			{
				_Token = token;
				this.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
			}
		}

		/// <summary>
		/// calls the get method against the specified uri paramter
		/// </summary>
		/// <typeparam name="T">generic type to get</typeparam>
		/// <param name="uri">uri address to source</param>
		/// <returns>the type of data</returns>
		public async Task<T> GetData<T>(string uri)
		{
			// Network errors propagate from here, whereas PostData catches them.
			var result = await this.GetAsync(uri);

			if (result.IsSuccessStatusCode)
			{
				return JsonConvert.DeserializeObject<T>(await result.Content.ReadAsStringAsync());
			}

			// A non-success status gives default(T), which is null for reference types.
			return default(T);
		}

		/// <summary>
		/// posts object information to a target uri address
		/// </summary>
		/// <typeparam name="T">type to return</typeparam>
		/// <param name="uri">uri address to post data to</param>
		/// <param name="data">data as an object to post to target uri</param>
		/// <returns>a new type as defined</returns>
		public async Task<T> PostData<T>(string uri, object data)
		{
			try
			{
				var content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
				var result = await this.PostAsync(uri, content);

				if (result.IsSuccessStatusCode)
				{
					return JsonConvert.DeserializeObject<T>(await result.Content.ReadAsStringAsync());
				}

				return default(T);
			}
			catch (Exception ex)
			{
				// Every failure, deserialization included, becomes default(T), so callers cannot
				// tell a failure from an empty reply.
				ExceptionHandler.TrackError(ex);
				return default(T);
			}
		}
	}
}
