// Stands in for Xamarin.Essentials Connectivity: internet access unless the environment variable
// ENGAGE_NETWORK_ACCESS says None (read on each access); ConnectivityChanged is never raised.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => Environment.GetEnvironmentVariable("ENGAGE_NETWORK_ACCESS") == "None" ? NetworkAccess.None : NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add { }
            remove { }
        }
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }
}
