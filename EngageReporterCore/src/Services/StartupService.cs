/*
 * Fetches the startup configuration for a platform and build number and keeps it in a LazyCache
 * entry for five minutes. GetStartupConfigurationAsync is the entry point; the private fetch runs
 * only when no cached entry exists. Request failures are rethrown to the caller.
 */
using System;
using System.Threading.Tasks;
using Engage.Core.Api;
using Engage.Core.Api.Exceptions;
using Engage.Reporter.Core.Models.Api;
using Flurl.Http;
using LazyCache;

namespace Engage.Reporter.Core.Services
{
    public class StartupService : IStartupService
    {
        private readonly ISettingsService _settingsService;
        private readonly IAppCache _appCache;

        public StartupService(ISettingsService settingsService, IAppCache cache)
        {
            _settingsService = settingsService;
            _appCache = cache;
        }

        public async Task<StartupConfiguration> GetStartupConfigurationAsync(string platform, int buildNumber)
        {
            // The cache key is the fixed string "startup" and does not include platform or
            // buildNumber. A call within five minutes with different arguments therefore gets the
            // earlier result.
            return await _appCache.GetOrAddAsync("startup", () => FetchStartupConfigurationAsync(platform, buildNumber), DateTimeOffset.UtcNow.AddMinutes(5));
        }

        private async Task<StartupConfiguration> FetchStartupConfigurationAsync(string platform, int buildNumber)
        {
            // For example, StartupBaseUrl + "/android/123".
            var requestUrl = $"{_settingsService.StartupBaseUrl}/{platform}/{buildNumber}";

            try
            {
                var response = await requestUrl.WithHeader("x-api-key", _settingsService.AuthApiKey).GetAsync().ReceiveJson<Response>();

                // Only a status code of 200 yields a configuration. Any other status falls through
                // to return null.
                if (response.StatusCode == 200)
                {
                    return response.Convert<StartupConfiguration>();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return null;
        }
    }
}
