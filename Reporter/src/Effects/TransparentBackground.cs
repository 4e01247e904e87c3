using Xamarin.Forms;

namespace Reporter.Effects
{
    /// <summary>
    /// Resolved by the platform project's effect of the same name, which clears the background.
    /// </summary>
    public class TransparentBackground : RoutingEffect
    {
        public TransparentBackground() : base("Reporter.TransparentBackground")
        {
        }
    }
}
