/*
 * Startup data returned by the startup endpoint, holding a version-update announcement that may be
 * null.
 */
namespace Engage.Reporter.Core.Models.Api
{
    public class StartupConfiguration
    {
        public VersionAnnouncement VersionUpdate { get; set; }
    }
}
