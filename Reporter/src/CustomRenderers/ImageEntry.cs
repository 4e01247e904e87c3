using Xamarin.Forms;

namespace Reporter.CustomRenderers
{
    /// <summary>
    /// Shared half of the underlined entry; the platform renderer draws the line in LineColor.
    /// </summary>
    public class ImageEntry : Entry
    {
        public Color LineColor { get; set; }
    }
}
