// Stands in for Xamarin.Essentials AppInfo: the version of the start program's (entry) assembly,
// VersionString "Major.Minor.Build" and BuildString its Revision ("0" when there is none).
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        private static Version Version => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0, 0);

        public static string VersionString => $"{Version.Major}.{Version.Minor}.{Version.Build}";

        public static string BuildString => Math.Max(Version.Revision, 0).ToString();
    }
}
