/*
 * Declares an asynchronous fetch of startup configuration for a given platform and build number.
 */
using Engage.Reporter.Core.Models.Api;
using System.Threading.Tasks;

namespace Engage.Reporter.Core.Services
{
    public interface IStartupService
    {
        Task<StartupConfiguration> GetStartupConfigurationAsync(string platform, int buildNumber);
    }
}
