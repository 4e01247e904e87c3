/*
 * Handles reporter login and logout. LookupOrganisation maps an email to the organisation ids it
 * belongs to. Login either builds a local demo user or posts the credentials to the auth endpoint,
 * then saves the resulting user through ISettingsService. The demo paths make no network check or
 * HTTP call, while the other paths first call NetworkAccessRequired. Logout clears the saved user.
 */
using System;
using Flurl.Http;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon;
using Engage.Core.Api.Exceptions;
using Engage.Core.Authentication;
using Engage.Reporter.Core.Authentication;
using Engage.Reporter.Core.Models;
using Xamarin.Essentials;

namespace Engage.Reporter.Core.Services
{
    public class UserService : IUserService
    {
        private readonly ISettingsService _settingsService;

        public UserService(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public void Logout()
        {
            _settingsService.RemoveCurrentUser();
        }

        #region Login

        /// <summary>
        /// Builds a new list on each call, so a caller that changes the returned list does not
        /// affect later calls.
        /// </summary>
        private List<string> GetDemoOrganisations()
        {
            return new List<string>
            {
                "demo-english",
                "demo-swedish",
                "demo-finnish"
            };
        }

        public bool IsDemoOrganisation(string organisationId)
        {
            return GetDemoOrganisations().Contains(organisationId);
        }

        /// <summary>
        /// Unknown ids fall back to "en-GB", though GetCurrentDemoUser only reaches this for the
        /// three demo ids.
        /// </summary>
        private string GetDemoLocale(string organisationId)
        {
            switch (organisationId)
            {
                case "demo-english": return "en-GB";
                case "demo-swedish": return "sv-SE";
                case "demo-finnish": return "fi-FI";
                default: return "en-GB";
            }
        }

        /// <summary>
        /// Returns null for any non-demo organisation, and Login takes that as the cue to
        /// authenticate over HTTP. Demo users get fixed name and email values and a ReporterId
        /// equal to the organisation id. Their Organisation.Cognito is left null.
        /// </summary>
        private CurrentReporterUser GetCurrentDemoUser(LoginRequest request)
        {
            if (!IsDemoOrganisation(request.OrganisationId))
            {
                return null;
            }

            return new CurrentReporterUser
            {
                Organisation = new Organisation(request.OrganisationId, GetDemoLocale(request.OrganisationId)),
                Email = "demo.user@example.com",
                FirstName = "John",
                LastName = "Doe",
                ReporterId = request.OrganisationId
            };
        }

        /// <summary>
        /// Throws MissingNetworkException unless Connectivity reports full Internet access. Local,
        /// constrained, unknown or no access all throw.
        /// </summary>
        public void NetworkAccessRequired()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new MissingNetworkException("No network");
            }
        }

        public async Task<List<string>> LookupOrganisation(string email)
        {
            // This is an exact, case-sensitive comparison, and a null email throws a
            // NullReferenceException here.
            if (email.Equals("demo@demo.com"))
            {
                return GetDemoOrganisations();
            }

            NetworkAccessRequired();

            // The email is URL encoded as one path segment.
            var requestUrl = _settingsService.AuthBaseUrl + "/Lookup/" + Uri.EscapeDataString(email);

            try
            {
                // Any failure of this request is written to the console and turned into the empty
                // list below. Callers therefore get the same result for a failed lookup as for an
                // email with no organisations.
                return await requestUrl.WithHeader("x-api-key", _settingsService.AuthApiKey).GetAsync().ReceiveJson<List<string>>();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Could not find organisations!! " + ex.Message);
            }

            return new List<string>();
        }

        public async Task<CurrentReporterUser> Login(LoginRequest request)
        {
            // Demo organisations are resolved here, so no network check or HTTP call is made for
            // them.
            CurrentReporterUser currentReporterUser = GetCurrentDemoUser(request);
            if (currentReporterUser == null)
            {
                NetworkAccessRequired();

                var requestBody = new { organisationId = request.OrganisationId, email = request.Email, password = request.Password, deviceId = request.DeviceId };
                var requestUrl = _settingsService.AuthBaseUrl + "/Authenticate";

                // Unlike LookupOrganisation, errors from this request are not caught and reach the
                // caller.
                LoginResponse response = await requestUrl.WithHeader("x-api-key", _settingsService.AuthApiKey).PostJsonAsync(requestBody).ReceiveJson<LoginResponse>();
                // Copies the response into new objects, keeping only the organisation id, locale
                // and Cognito pool id. A response without a user, organisation or Cognito object
                // throws a NullReferenceException here. PushPlayerId is left unset.
                Organisation organisation = new Organisation(response.User.Organisation.Id, response.User.Organisation.Locale)
                {
                    Cognito = new Cognito() { PoolId = response.User.Organisation.Cognito.PoolId },
                };
                currentReporterUser = new CurrentReporterUser
                {
                    Organisation = organisation,
                    FirstName = response.User.FirstName,
                    LastName = response.User.LastName,
                    Email = response.User.Email,
                    Mobile = response.User.Mobile,
                    ReporterId = response.User.ReporterId
                };
            }

            // Demo and real users are both saved here, so SettingsService.CurrentUser returns this
            // user on later reads.
            _settingsService.SaveCurrentUser(currentReporterUser);

            return currentReporterUser;
        }

        #endregion
    }
}
