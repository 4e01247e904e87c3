// Stands in for the event tracker SDK's transport: writes each event as one line to standard
// output, "tracker: <eventName> user=<userId> site=<site> data=<custom data as compact JSON, or {}>".
using System;
using Adeprimo.Tulo.Engage.Tracker.Sdk.Xamarin.Models;
using Newtonsoft.Json;

namespace Adeprimo.Tulo.Engage.Tracker.Sdk.Xamarin.Transport
{
    public static class ConsoleEventWriter
    {
        public static void Write(string eventName, string userId, string site, EngageEvent engageEvent)
        {
            var data = engageEvent.EventCustomData == null ? "{}" : JsonConvert.SerializeObject(engageEvent.EventCustomData);
            Console.Out.WriteLine($"tracker: {eventName} user={userId} site={site} data={data}");
        }
    }
}
