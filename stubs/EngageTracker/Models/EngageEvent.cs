// Stands in for the event tracker SDK's event and user models.
namespace Adeprimo.Tulo.Engage.Tracker.Sdk.Xamarin.Models
{
    public class EngageEvent
    {
        public object EventCustomData { get; set; }
    }

    public class EngageUser
    {
        public string UserId { get; set; }

        public bool LoggedIn { get; set; }
    }
}
