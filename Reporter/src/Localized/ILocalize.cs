using System.Globalization;

namespace Reporter.Localized
{
    /// <summary>
    /// Implemented by the platform project: the device's current culture.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }
}
