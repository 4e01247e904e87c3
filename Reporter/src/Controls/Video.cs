using Xamarin.Forms;

namespace Reporter.Controls
{
    /// <summary>
    /// Shared half of the background video; the platform renderer plays Source, looping when Loop
    /// is set.
    /// </summary>
    public class Video : View
    {
        public string Source { get; set; }

        public bool Loop { get; set; }
    }
}
