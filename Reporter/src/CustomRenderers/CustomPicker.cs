using Xamarin.Forms;

namespace Reporter.CustomRenderers
{
    /// <summary>
    /// Shared half of the underlined picker with an image; the platform renderer draws both.
    /// </summary>
    public class CustomPicker : Picker
    {
        public Color LineColor { get; set; }

        public string Image { get; set; }

        public int ImageHeight { get; set; }

        public int ImageWidth { get; set; }
    }
}
