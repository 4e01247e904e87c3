// Stand-in for Rg.Plugins.Popup's PopupNavigation: a stack of open popups that the console screen draws on top.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (_stack)
                {
                    return _stack.ToArray();
                }
            }
        }

        /// <summary>
        /// The animate flag is ignored and nothing is drawn; the plug-in animates the popup onto
        /// the screen.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (_stack)
            {
                _stack.Add(page);
            }
            if (page.Parent == null && Application.Current != null)
            {
                page.Parent = Application.Current;
            }
            return Task.CompletedTask;
        }
    }
}
