// Stands in for the maker's event tracker SDK: a tracker for one site that hands each tracked
// event to the console writer in Transport.
using System.Threading.Tasks;
using Adeprimo.Tulo.Engage.Tracker.Sdk.Xamarin.Models;
using Adeprimo.Tulo.Engage.Tracker.Sdk.Xamarin.Transport;

namespace Adeprimo.Tulo.Engage.Tracker.Sdk.Xamarin
{
    public static class EngageTrackerBuilder
    {
        public static EngageTracker Build(string application, string site, string eventUrl)
        {
            return new EngageTracker(site);
        }
    }

    public class EngageTracker
    {
        private readonly string _site;
        private EngageUser _user;

        public EngageTracker(string site)
        {
            _site = site;
        }

        public EventBuilder EventBuilder { get; } = new EventBuilder();

        public void SaveUser(EngageUser user)
        {
            _user = user;
        }

        public void Track(string eventName, EngageEvent engageEvent)
        {
            ConsoleEventWriter.Write(eventName, _user?.UserId, _site, engageEvent);
        }

        public Task TrackAsync(string eventName, EngageEvent engageEvent)
        {
            Track(eventName, engageEvent);
            return Task.CompletedTask;
        }
    }

    public class EventBuilder
    {
        public EngageEvent Build(string eventType, string eventSource, string eventTypeVersion)
        {
            return new EngageEvent();
        }
    }
}
