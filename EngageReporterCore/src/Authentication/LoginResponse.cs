/*
 * Holds the login endpoint's JSON body: a status plus the reporter record that UserService.Login
 * copies into a CurrentReporterUser.
 */
using Engage.Core.Authentication;
using Newtonsoft.Json;

namespace Engage.Reporter.Core.Authentication
{
    public class LoginResponse
    {
        [JsonProperty("status")]
        public LoginStatus Status { get; set; }

        [JsonProperty("reporter")]
        public ReporterUser User { get; set; }
    }
}
