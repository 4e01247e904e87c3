/*
 * Sends app usage events to the Engage tracker, tagged with the signed-in user and organisation.
 * The constructor runs Initialize, which reads the current user from the settings service, builds
 * the tracker for that organisation and registers the user, so later Track calls go out under that
 * identity. Each of the six tracking methods builds a "pageview" event of the "app" type with
 * version "REPORTER-1", fills its custom data as the overload requires, and hands it to the
 * tracker under the given event name, through Track or awaited TrackAsync.
 */
using System.Collections.Generic;
using System.Linq;
using Adeprimo.Tulo.Engage.Tracker.Sdk.Xamarin.Models;
using System.Threading.Tasks;
using ETracker = Adeprimo.Tulo.Engage.Tracker.Sdk.Xamarin.EngageTracker;
using System.Dynamic;

namespace Engage.Reporter.Core.Services
{
    /// <summary>
    /// Handles all analytics functionality
    /// </summary>
    public class AnalyticsService : IAnalyticsService
    {
        readonly ISettingsService _settingsService;
        private ETracker _tracker;
        /// <summary>
        /// Initialize has to run here, since every tracking method uses the tracker it creates.
        /// </summary>
        public AnalyticsService(ISettingsService settingsService)
        {
            _settingsService = settingsService;
            Initialize();
        }
        /// <summary>
        /// Public, so it can be called again to rebuild the tracker, and the values from the
        /// previous user are overwritten. Without a user, the placeholder email and the "unknown"
        /// organisation are used, so the tracker name becomes "app:reporter:unknown".
        /// </summary>
        public void Initialize() {
            if(_settingsService.CurrentUser != null) {
                CurrentUser = _settingsService.CurrentUser.Email;
                CurrentOrganisation = _settingsService.CurrentUser.Organisation.Id;
            }
            else {
                CurrentUser = "<not-logged-in>";
                CurrentOrganisation = "unknown";
            }
            _tracker = Adeprimo.Tulo.Engage.Tracker.Sdk.Xamarin.EngageTrackerBuilder.Build(
                "engage",
                $"app:reporter:{CurrentOrganisation}",
                _settingsService.EngageEventUrl);

            // LoggedIn is false for the anonymous placeholder user.
            _tracker.SaveUser(new EngageUser
            {
                UserId = CurrentUser,
                LoggedIn = _settingsService.CurrentUser != null
            });
        }

        private string CurrentUser {get;set;}
        private string CurrentOrganisation {get;set;}
        /// <summary>
        /// Version tag sent with every event built in this class.
        /// </summary>
        private string EventTypeVersion => "REPORTER-1";

        public void TrackEvent(string eventName)
        {
            EngageEvent engageEvent = _tracker.EventBuilder.Build("pageview", "app", EventTypeVersion);
            _tracker.Track(eventName, engageEvent);
        }

        public async Task TrackEventAsync(string eventName)
        {
            EngageEvent engageEvent = _tracker.EventBuilder.Build("pageview", "app", EventTypeVersion);
            await _tracker.TrackAsync(eventName, engageEvent);
        }

        /// <summary>
        /// The properties are copied one by one into an ExpandoObject, so each dictionary key
        /// becomes a member of the event's custom data; the source dictionary itself is not
        /// changed.
        /// </summary>
        public void TrackEvent(string eventName, Dictionary<string, object> properties)
        {
            EngageEvent engageEvent = _tracker.EventBuilder.Build("pageview", "app", EventTypeVersion);
            dynamic eventCustomData = properties.Aggregate((IDictionary<string, object>) new ExpandoObject(),
                (a, p) =>
                {
                    a.Add(p.Key, p.Value);
                    return a;
                });
            engageEvent.EventCustomData = eventCustomData;
            _tracker.Track(eventName, engageEvent);
        }
         public async Task TrackEventAsync(string eventName, Dictionary<string, object> properties)
        {
            EngageEvent engageEvent = _tracker.EventBuilder.Build("pageview", "app", EventTypeVersion);
            dynamic eventCustomData = properties.Aggregate((IDictionary<string, object>) new ExpandoObject(),
                (a, p) =>
                {
                    a.Add(p.Key, p.Value);
                    return a;
                });
            engageEvent.EventCustomData = eventCustomData;
            await _tracker.TrackAsync(eventName, engageEvent);
        }

        public void TrackEvent(string eventName, string currentPeriod)
        {
            EngageEvent engageEvent = _tracker.EventBuilder.Build("pageview", "app", EventTypeVersion);
            // An anonymous object carries the period as the only custom data member,
            // CurrentPeriod.
            engageEvent.EventCustomData = new {CurrentPeriod = currentPeriod};
            _tracker.Track(eventName, engageEvent);
        }

        public async Task TrackEventAsync(string eventName, string currentPeriod)
        {
            EngageEvent  engageEvent = _tracker.EventBuilder.Build("pageview", "app", EventTypeVersion);
            engageEvent.EventCustomData = new {CurrentPeriod = currentPeriod};
            await _tracker.TrackAsync(eventName, engageEvent);
        }

        public void TrackEvent(string eventName, string currentPeriod, Dictionary<string, object> properties)
        {
            EngageEvent engageEvent = _tracker.EventBuilder.Build("pageview", "app", EventTypeVersion);
            dynamic eventCustomData = properties.Aggregate((IDictionary<string, object>) new ExpandoObject(),
                (a, p) =>
                {
                    a.Add(p.Key, p.Value);
                    return a;
                });
            // Set after the copy, so a "CurrentPeriod" key in properties is replaced: properties
            // {CurrentPeriod: "a", Page: "x"} with currentPeriod "b" sends CurrentPeriod "b" and
            // Page "x".
            eventCustomData.CurrentPeriod = currentPeriod;
            engageEvent.EventCustomData = eventCustomData;
            _tracker.Track(eventName, engageEvent);
        }
        public async Task TrackEventAsync(string eventName, string currentPeriod, Dictionary<string, object> properties)
        {
            EngageEvent engageEvent = _tracker.EventBuilder.Build("pageview", "app", EventTypeVersion);
            dynamic eventCustomData = properties.Aggregate((IDictionary<string, object>) new ExpandoObject(),
                (a, p) =>
                {
                    a.Add(p.Key, p.Value);
                    return a;
                });
            eventCustomData.CurrentPeriod = currentPeriod;
            engageEvent.EventCustomData = eventCustomData;
            await _tracker.TrackAsync(eventName, engageEvent);
        }
    }
}
