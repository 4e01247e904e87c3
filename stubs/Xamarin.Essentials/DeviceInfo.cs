// Stands in for Xamarin.Essentials DeviceInfo and DevicePlatform: an Android device named
// "Console", with this machine's OS version.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Manufacturer => "Stand-in";

        public static string Model => "Console";

        public static DevicePlatform Platform => DevicePlatform.Android;

        public static Version Version => Environment.OSVersion.Version;
    }

    public readonly struct DevicePlatform
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public override string ToString() => _name;
    }
}
