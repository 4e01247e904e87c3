using System.Threading.Tasks;
using Xamarin.Forms;

namespace Reporter.Extensions
{
    public static class VisualElementExtensions
    {
        public static async Task FadeOut(this VisualElement element, uint duration = 400, Easing easing = null)
        {
            // Hiding only after the fade completes lets the animation play out; a hidden element
            // would skip it visually. A fade cut short by a fade-in leaves the element visible.
            if (!await element.FadeTo(0, duration, easing))
            {
                element.IsVisible = false;
            }
        }

        public static async Task FadeIn(this VisualElement element, uint duration = 400, Easing easing = null)
        {
            // Made visible before fading so the opacity change is rendered; fading a hidden
            // element shows nothing.
            element.IsVisible = true;
            await element.FadeTo(1, duration, easing);
        }
    }
}
