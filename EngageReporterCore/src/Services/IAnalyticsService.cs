/*
 * Contract for analytics event tracking. It has an Initialize method plus synchronous and
 * asynchronous TrackEvent overloads. Each overload takes an event name, with an optional
 * current-period string and an optional property dictionary.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Engage.Reporter.Core.Services
{
    public interface IAnalyticsService
    {
        void Initialize();

        void TrackEvent(string eventName);

        void TrackEvent(string eventName, Dictionary<string, object> properties);

        void TrackEvent(string eventName, string currentPeriod);

        void TrackEvent(string eventName, string currentPeriod, Dictionary<string, object> properties);

        Task TrackEventAsync(string eventName);

        Task TrackEventAsync(string eventName, Dictionary<string, object> properties);

        Task TrackEventAsync(string eventName, string currentPeriod);

        Task TrackEventAsync(string eventName, string currentPeriod, Dictionary<string, object> properties);
    }
}
