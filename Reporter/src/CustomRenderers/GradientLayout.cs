using Xamarin.Forms;

namespace Reporter.CustomRenderers
{
    public enum GradientColorStackMode
    {
        ToRight,
        ToTop
    }

    /// <summary>
    /// Shared half of the gradient background; the platform renderer paints ColorsList, a comma
    /// separated list of hex colours, in the direction of Mode.
    /// </summary>
    public class GradientLayout : StackLayout
    {
        public string ColorsList { get; set; }

        public GradientColorStackMode Mode { get; set; }
    }
}
