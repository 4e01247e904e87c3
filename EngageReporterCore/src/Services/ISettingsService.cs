/*
 * Declares app-wide settings: website and API endpoints, client identity strings, the stored
 * current user with save and remove operations, and a push-notification flag.
 */
using Engage.Reporter.Core.Authentication;

namespace Engage.Reporter.Core.Services
{
    public interface ISettingsService
    {
        // Website uris
        string DocumentationUrl { get; }
        string TermsUrl { get; }
        string SupportUrl { get; }

        // Api urls
        string AuthBaseUrl { get; }
        string CognitoBaseUrl { get; }
        string AuthApiKey { get; }

        string BackendBaseUrl { get; }
        string StartupBaseUrl { get; }
        string EngageEventUrl { get; }

        /// <summary>
        /// Read-only here; within this interface it changes only through SaveCurrentUser and
        /// RemoveCurrentUser.
        /// </summary>
        CurrentReporterUser CurrentUser { get; }

        string UserAgent { get; }
        string Platform { get; }

        void SaveCurrentUser(CurrentReporterUser user);
        void RemoveCurrentUser();

        bool PushEnabled { get; set; }

        void Initialize();
    }
}
