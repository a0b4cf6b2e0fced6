/*
 * Sign-in calls: a login that yields a string dictionary, and a token refresh that takes both the
 * current and the refresh token.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObdaDor.OutlookAddin.Proxy
{
    public interface IAuthObdaDorProxy
    {
        Task<Dictionary<string, string>> LoginAsync(string username, string password);

        string TryRefreshAuthToken(string authToken, string refreshAuthToken);
    }
}
