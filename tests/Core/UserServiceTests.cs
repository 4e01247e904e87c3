/*
 * Checks UserService's demo handling: the demo address lists the three demo organisations, and a
 * demo sign-in is stored in SettingsService until Logout clears it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Engage.Core.Authentication;
using Engage.Reporter.Core.Services;
using Xunit;

namespace EngageReporter.Tests.Core
{
    public class UserServiceTests
    {
        private readonly SettingsService _settingsService = new SettingsService();
        private readonly UserService _userService;

        public UserServiceTests()
        {
            // A random temp preferences file for each instance keeps a saved user from reaching
            // another test.
            Environment.SetEnvironmentVariable("ENGAGE_PREFERENCES_FILE", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json"));
            _userService = new UserService(_settingsService);
        }

        [Fact]
        public async Task DemoAddressListsTheThreeDemoOrganisations()
        {
            var organisations = await _userService.LookupOrganisation("demo@demo.com");

            // The order of the organisations is part of the expectation.
            Assert.Equal(new[] { "demo-english", "demo-swedish", "demo-finnish" }, organisations);
        }

        [Theory]
        [InlineData("demo-english", "en-GB")]
        [InlineData("demo-swedish", "sv-SE")]
        [InlineData("demo-finnish", "fi-FI")]
        public async Task DemoSignInIsSavedUntilLogout(string organisationId, string locale)
        {
            // Login returns the user and also saves it, and the saved copy is read back through
            // the same SettingsService.
            var user = await _userService.Login(new LoginRequest { OrganisationId = organisationId, Email = "demo@demo.com", Password = "secret1" });

            var saved = _settingsService.CurrentUser;
            Assert.Equal(organisationId, saved.Organisation.Id);
            // The locale follows from the organisation id, e.g. demo-swedish gives sv-SE.
            Assert.Equal(locale, saved.Organisation.Locale);
            Assert.Equal(user.ReporterId, saved.ReporterId);
            Assert.True(saved.IsDemoUser);

            _userService.Logout();
            // After Logout no current user is stored.
            Assert.Null(_settingsService.CurrentUser);
        }
    }
}
