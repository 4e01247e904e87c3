// Stand-in for the DewXamarinLocalization library: the `_` class that translates keys from the
// app's compiled Translations resources and serves them to XAML as {i18n:_ S=Key}.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xamarin.Forms.Xaml;

namespace DewCore.Xamarin.Localization
{
    public class _ : IMarkupExtension<string>
    {
        private const string ResourceSuffix = ".Translations.resources";

        private static ResourceManager _resources;
        private static CultureInfo _culture;

        public static string DefaultCulture { get; set; }

        public static string CultureStringOverride { get; set; }

        public string S { get; set; }

        public static void LoadDictionary()
        {
            var name = !string.IsNullOrEmpty(CultureStringOverride) ? CultureStringOverride : DefaultCulture;
            _culture = string.IsNullOrEmpty(name) ? CultureInfo.InvariantCulture : new CultureInfo(name);

            var app = global::Xamarin.Forms.Application.Current;
            var assemblies = app != null
                ? new[] { app.GetType().Assembly }
                : AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }
                var resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(ResourceSuffix, StringComparison.Ordinal));
                if (resource != null)
                {
                    var baseName = resource.Substring(0, resource.Length - ".resources".Length);
                    _resources = new ResourceManager(baseName, assembly);
                    return;
                }
            }
            _resources = null;
        }

        public static void ChangeCulture(CultureInfo culture)
        {
            if (string.IsNullOrEmpty(CultureStringOverride))
            {
                CultureStringOverride = culture.Name;
            }
            LoadDictionary();
        }

        public static string GetString(string key)
        {
            var name = !string.IsNullOrEmpty(CultureStringOverride) ? CultureStringOverride : DefaultCulture;
            if (_resources == null || _culture == null || !string.Equals(_culture.Name, name ?? "", StringComparison.OrdinalIgnoreCase))
            {
                LoadDictionary();
            }
            if (_resources == null || key == null)
            {
                return key;
            }
            return _resources.GetString(key, _culture) ?? key;
        }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            return GetString(S);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
