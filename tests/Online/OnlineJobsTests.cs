using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Engage.Core.Api.Exceptions;
using Engage.Core.Authentication;
using Engage.Reporter.Core.Models;
using Engage.Reporter.Core.Services;
using Flurl.Http;
using LazyCache;
using LazyCache.Providers;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Caching.Memory;
using Xunit;

namespace EngageReporter.Tests.Online
{
    /// <summary>
    /// The online jobs through the Core services, each test against its own EngageServer on a
    /// free loopback port, with a fresh preferences file.
    /// </summary>
    public class OnlineJobsTests : IAsyncLifetime
    {
        private const string Organisation = "engage-news";
        private const string Email = "anna.lind@engage-news.example";
        private const string Password = "engage123";

        private readonly SettingsService _settings = new SettingsService();
        private readonly string _preferences = Path.Combine(Path.GetTempPath(), "engage-prefs-" + Guid.NewGuid() + ".json");
        private WebApplication _server;

        public async Task InitializeAsync()
        {
            _server = EngageServer.Server.Create(EngageServer.Server.DefaultDataFile, 0);
            await _server.StartAsync();
            SetEnvironment(_server.Urls.First(), _preferences);
            _settings.Initialize();
        }

        public async Task DisposeAsync()
        {
            SetEnvironment(null, null);
            await _server.StopAsync();
            await _server.DisposeAsync();
            File.Delete(_preferences);
        }

        private static void SetEnvironment(string address, string preferences)
        {
            Environment.SetEnvironmentVariable("ENGAGE_AUTH_API_BASE", address);
            Environment.SetEnvironmentVariable("ENGAGE_API_BASE", address);
            Environment.SetEnvironmentVariable("ENGAGE_PREFERENCES_FILE", preferences);
            Environment.SetEnvironmentVariable("ENGAGE_NETWORK_ACCESS", null);
        }

        private static IAppCache NewCache() => new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));

        private Task<Engage.Reporter.Core.Authentication.CurrentReporterUser> Login(string password) =>
            new UserService(_settings).Login(new LoginRequest { OrganisationId = Organisation, Email = Email, Password = password, DeviceId = _settings.UserAgent });

        [Fact]
        public async Task StartupCheckAnnouncesOnlyANewerBuild()
        {
            var below = await new StartupService(_settings, NewCache()).GetStartupConfigurationAsync(_settings.Platform, 41);
            Assert.Equal("New version available", below.VersionUpdate.Subject);
            var latest = await new StartupService(_settings, NewCache()).GetStartupConfigurationAsync(_settings.Platform, 42);
            Assert.Null(latest.VersionUpdate);
        }

        [Fact]
        public async Task LookupFindsTheReportersOrganisation()
        {
            var users = new UserService(_settings);
            Assert.Equal(new[] { Organisation }, await users.LookupOrganisation(Email));
            Assert.Empty(await users.LookupOrganisation("nobody@engage-news.example"));
            Environment.SetEnvironmentVariable("ENGAGE_NETWORK_ACCESS", "None");
            await Assert.ThrowsAsync<MissingNetworkException>(() => users.LookupOrganisation(Email));
        }

        [Fact]
        public async Task LoginSavesTheOnlineReporterAndRefusesAWrongPassword()
        {
            await Assert.ThrowsAsync<FlurlHttpException>(() => Login("wrong-password"));
            Assert.Null(_settings.CurrentUser);
            await Login(Password);
            var user = _settings.CurrentUser;
            Assert.False(user.IsDemoUser);
            Assert.Equal(("1001", Organisation, "sv-SE"), (user.ReporterId, user.Organisation.Id, user.Organisation.Locale));
            Assert.StartsWith("eu-west-1:", user.Organisation.Cognito.PoolId);
        }

        [Fact]
        public async Task FiguresAreServedOnlyToSignedRequests()
        {
            var user = await Login(Password);
            var cache = new CacheService(new ApiService(_settings), new UserService(_settings), NewCache());
            var daily = await cache.GetAuthorViewAsync(Organisation, user.ReporterId, "daily");
            Assert.Equal((64, 24, 820f), (daily.Engagement.Current, daily.Engagement.Periods.Count, daily.PageViewsLoggedIn));
            var weekly = await cache.GetAuthorViewAsync(Organisation, user.ReporterId, "weekly");
            Assert.Equal((61, 7, 31), (weekly.Engagement.Current, weekly.Engagement.Periods.Count, weekly.Purchases));
            var top = await cache.GetArticleTopListAsync(Organisation, user.ReporterId);
            Assert.Equal(("Ny bro över älven klar i höst", 940), (top.Today[0].Title, top.Today[0].Kpis.Views));
            Assert.Equal((2, 3), (top.Yesterday.Count, top.LastSevenDays.Count));

            var unsigned = await new HttpClient().GetAsync($"{_settings.BackendBaseUrl}/Api/{Organisation}/{user.ReporterId}/daily");
            Assert.Equal(HttpStatusCode.Forbidden, unsigned.StatusCode);
        }

        [Fact]
        public async Task PushSettingsAreStoredReadAndRemoved()
        {
            await Login(Password);
            var api = new ApiService(_settings);
            Assert.Null(await api.GetPushSettings(Organisation, Email, "player-1"));
            await api.UpdatePushSettings(new PushSettings { Enabled = true, PlayerId = "player-1", NotifyMeAt = PushSettings.NotificationTime.Evening, OrganisationId = Organisation, Email = Email });
            var stored = await api.GetPushSettings(Organisation, Email, "player-1");
            Assert.Equal((true, "player-1", PushSettings.NotificationTime.Evening), (stored.Enabled, stored.PlayerId, stored.NotifyMeAt));
            await api.UpdatePushSettings(new PushSettingsRemove(Organisation, Email, "player-1"));
            Assert.Null(await api.GetPushSettings(Organisation, Email, "player-1"));
        }
    }
}
