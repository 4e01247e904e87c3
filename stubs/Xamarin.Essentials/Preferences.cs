// Stands in for Xamarin.Essentials Preferences: string and bool settings kept in a JSON file,
// by default <local app data>/EngageReporter/preferences.json, or the file that the environment
// variable ENGAGE_PREFERENCES_FILE names (read on each access).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly object Lock = new object();

        private static string FilePath => Environment.GetEnvironmentVariable("ENGAGE_PREFERENCES_FILE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EngageReporter", "preferences.json");

        public static string Get(string key, string defaultValue)
        {
            return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static bool Get(string key, bool defaultValue)
        {
            return Load().TryGetValue(key, out var value) ? bool.Parse(value) : defaultValue;
        }

        /// <summary>
        /// A null value removes the key.
        /// </summary>
        public static void Set(string key, string value)
        {
            lock (Lock)
            {
                var values = Load();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        public static void Set(string key, bool value) => Set(key, value.ToString());

        private static Dictionary<string, string> Load()
        {
            lock (Lock)
            {
                return File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>() : new Dictionary<string, string>();
            }
        }
    }
}
