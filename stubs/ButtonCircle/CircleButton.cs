// Stand-in for the ButtonCircle plug-in: a round button, here a plain Button.
using Xamarin.Forms;

namespace ButtonCircle.FormsPlugin.Abstractions
{
    public class CircleButton : Button
    {
    }
}
