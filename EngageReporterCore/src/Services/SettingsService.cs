/*
 * Stores the app's endpoint configuration and the signed-in user in Xamarin.Essentials
 * Preferences, the device's persistent key-value store. Initialize writes every URL setting and
 * the API key; those getters default to null, so they return null until it has run. The current
 * user is stored as a JSON string: SaveCurrentUser serializes it, CurrentUser deserializes a new
 * object on each read, and RemoveCurrentUser stores null.
 */
using System;
using Engage.Reporter.Core.Authentication;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Engage.Reporter.Core.Services
{
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// Joins the manufacturer, model, platform and OS version with ^ separators.
        /// </summary>
        public string UserAgent => $"{DeviceInfo.Manufacturer}^{DeviceInfo.Model}^{DeviceInfo.Platform}^{DeviceInfo.Version}";

        public string AuthBaseUrl => Preferences.Get(SettingsConfigKeys.AuthBaseUrl, null);

        public string AuthApiKey => Preferences.Get(SettingsConfigKeys.AuthApiKey, null);

        public string BackendBaseUrl => Preferences.Get(SettingsConfigKeys.BackendBaseUrl, null);

        public string CognitoBaseUrl => Preferences.Get(SettingsConfigKeys.CognitoBaseUrl, null);

        public string StartupBaseUrl => Preferences.Get(SettingsConfigKeys.StartupBaseUrl, null);

        public string EngageEventUrl => Preferences.Get(SettingsConfigKeys.EngageEventUrl, null);

        public string DocumentationUrl => Preferences.Get(SettingsConfigKeys.DocumentationUrl, null);

        public string TermsUrl => Preferences.Get(SettingsConfigKeys.TermsUrl, null);

        public string SupportUrl => Preferences.Get(SettingsConfigKeys.SupportUrl, null);

        /// <summary>
        /// Lowercases the DevicePlatform value, e.g. "android".
        /// </summary>
        public string Platform => DeviceInfo.Platform.ToString().ToLower();

        /// <summary>
        /// Each read parses the stored JSON again, so edits to the returned object are kept only if
        /// it is passed back to SaveCurrentUser.
        /// </summary>
        public CurrentReporterUser CurrentUser => GetObjectFromJson<CurrentReporterUser>(SettingsConfigKeys.CurrentUser);

        public bool PushEnabled
        {
            // Returns true when the key has never been written.
            get => Preferences.Get(SettingsConfigKeys.PushEnabled, true);
            set => Preferences.Set(SettingsConfigKeys.PushEnabled, value);
        }

        public SettingsService()
        {

        }

        public void Initialize()
        {
            // Both operands are the same constant, so isProd is true and envDir is "Prod".
            var isProd = "Prod" == "Prod";
            var envDir = isProd ? "Prod" : "Demo";
            // The API bases may be pointed elsewhere (e.g. a local stand-in server) by environment variables.
            var authBase = Environment.GetEnvironmentVariable("ENGAGE_AUTH_API_BASE") ?? "https://engage-auth-api.example";
            var apiBase = Environment.GetEnvironmentVariable("ENGAGE_API_BASE") ?? "https://engage-api.example";
            Preferences.Set(SettingsConfigKeys.EngageEventUrl, "https://engage-events.example/api/v1/events");
            // The Auth, Cognito and Startup URLs all take the form authBase + "/Reporter/" +
            // envDir + a suffix, e.g. "/Login".
            Preferences.Set(SettingsConfigKeys.AuthBaseUrl, $"{authBase}/Reporter/{envDir}/Login");
            Preferences.Set(SettingsConfigKeys.AuthApiKey, "YOUR_API_KEY");
            // For the non-production case the backend path uses "Dev", whereas the auth paths use
            // "Demo".
            Preferences.Set(SettingsConfigKeys.BackendBaseUrl, $"{apiBase}/Reporter/{(isProd ? "Prod" : "Dev")}");
            Preferences.Set(SettingsConfigKeys.CognitoBaseUrl, $"{authBase}/Reporter/{envDir}/Cognito");
            Preferences.Set(SettingsConfigKeys.StartupBaseUrl, $"{authBase}/Reporter/{envDir}/Startup");
            Preferences.Set(SettingsConfigKeys.DocumentationUrl, "https://docs.example/engage/reporter/");
            Preferences.Set(SettingsConfigKeys.TermsUrl, "https://docs.example/engage/reporter/terms/");
            Preferences.Set(SettingsConfigKeys.SupportUrl, "https://docs.example/engage/reporter/support/");
        }

        public void SaveCurrentUser(CurrentReporterUser user) => SetObjectAsJson(SettingsConfigKeys.CurrentUser, user);

        /// <summary>
        /// After this, GetObjectFromJson finds no value and CurrentUser returns null.
        /// </summary>
        public void RemoveCurrentUser() => Preferences.Set(SettingsConfigKeys.CurrentUser, null);

        private void SetObjectAsJson(string key, object value) => Preferences.Set(key, JsonConvert.SerializeObject(value));

        private T GetObjectFromJson<T>(string key)
        {
            var value = Preferences.Get(key, null);
            // When nothing is stored it returns default(T), which is null for the classes used
            // here, and skips the deserializer.
            return value == null ? default(T) : JsonConvert.DeserializeObject<T>(value);
        }
    }
}
