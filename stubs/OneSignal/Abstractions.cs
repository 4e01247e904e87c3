// Stand-in for the OneSignal push SDK (Com.OneSignal.Abstractions): the types the app names.
namespace Com.OneSignal.Abstractions
{
    public delegate void IdsAvailableCallback(string playerID, string pushToken);

    public enum OSInFocusDisplayOption
    {
        None,
        InAppAlert,
        Notification
    }
}
