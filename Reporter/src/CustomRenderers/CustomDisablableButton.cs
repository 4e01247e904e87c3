using Xamarin.Forms;

namespace Reporter.CustomRenderers
{
    /// <summary>
    /// Shared half of the button whose platform renderer styles its disabled state.
    /// </summary>
    public class CustomDisablableButton : Button
    {
    }
}
