/*
 * Holds the string keys for the app's settings, one read-only field per setting, so code refers to
 * a setting by field name instead of repeating the key text.
 */
namespace Engage.Reporter.Core
{
    public static class SettingsConfigKeys
    {
          public static readonly string CurrentUser = "currentUser";
          public static readonly string AuthBaseUrl = "authBaseUrl";
          public static readonly string AuthApiKey = "authApiKey";
          /// <summary>
          /// Here the field name and the stored key differ: BackendBaseUrl is stored under
          /// "backendUrl".
          /// </summary>
          public static readonly string BackendBaseUrl = "backendUrl";
          public static readonly string CognitoBaseUrl = "cognitoBaseUrl";
          public static readonly string StartupBaseUrl = "startupBaseUrl";
          public static readonly string PushEnabled = "pushEnabled";
          public static readonly string EngageEventUrl = "engageEventUrl";
          public static readonly string DocumentationUrl = "documentationUrl";
          public static readonly string SupportUrl = "supportUrl";
          public static readonly string TermsUrl = "termsUrl";
    }
}
