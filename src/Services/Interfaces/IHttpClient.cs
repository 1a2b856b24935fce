using System.Threading.Tasks;

namespace IxnoTo.EltaNix.Services
{
    /// <summary>
    /// GetData and PostData are generic on the type the response is deserialized into.
    /// </summary>
    public interface IHttpClient
    {
        /// <summary>
        /// Gets the data from the API and de-serializes to the given type.
        /// </summary>
        /// <typeparam name="T">The type to de-serialize to</typeparam>
        /// <param name="uri">The URI in the API.</param>
        /// <returns></returns>
        Task<T> GetData<T>(string uri);

        /// <summary>
        /// Posts to API.
        /// </summary>
        /// <typeparam name="T">The type to de-serialize to</typeparam>
        /// <param name="uri">The URI in the API.</param>
        /// <param name="data">The data to post to the API.</param>
        /// <returns></returns>
        Task<T> PostData<T>(string uri, object data);

        /// <summary>
        /// HasToken and IsValidToken are separate members, so a token can be present without being
        /// valid.
        /// </summary>
        void SetToken(string token);
        bool HasToken { get; }
        bool IsValidToken { get; }
    }
}
