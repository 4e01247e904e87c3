/*
 * Shows a banner when the device lacks internet access and, if AutoDisappear is set, fades it out
 * when access returns. The constructor checks the current state once, then subscribes to the
 * static connectivity event, which forwards each change to this banner's handler. Callers can also
 * show their own text with UpdateText, or dismiss the banner with Hide.
 */
using System;
using System.Threading.Tasks;
using Reporter.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Reporter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectivityBanner : ContentView
    {
        private const string DefaultNoConnectionMessage = "No connection. Please enable network.";

        public ConnectivityBanner()
        {
            InitializeComponent();
            Check_Connectivity();

            // The event is static, so it holds this banner only weakly: a closed page's banner is
            // collected and its handler removed.
            var banner = new WeakReference<ConnectivityBanner>(this);
            // Assigning null first lets the lambda refer to its own delegate, so it can
            // unsubscribe itself once the banner is gone.
            EventHandler<ConnectivityChangedEventArgs> handler = null;
            handler = (sender, e) =>
            {
                if (banner.TryGetTarget(out var target)) target.Current_ConnectivityChanged(sender, e);
                else Connectivity.ConnectivityChanged -= handler;
            };
            Connectivity.ConnectivityChanged += handler;
        }

        private bool _autoDisappear;

        public bool AutoDisappear
        {
            get => _autoDisappear;
            set
            {
                // Any assignment, true or false, resets the text to the default message.
                ConnectivityMessage.Text = DefaultNoConnectionMessage;
                _autoDisappear = value;
            }
        }

        /// <summary>
        /// Runs once, from the constructor. It only ever shows the banner and leaves it unchanged
        /// when online.
        /// </summary>
        private async void Check_Connectivity()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await this.FadeIn();
            }
        }

        private async void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                // With AutoDisappear false, regaining internet leaves the current text showing
                // until Hide is called.
                if (!AutoDisappear) return;

                await this.FadeOut();
            }
            else
            {
                ConnectivityMessage.Text = DefaultNoConnectionMessage;

                await this.FadeIn();
            }
        }

        public async Task Hide(bool useDefaultMessage = true)
        {
            // While offline this does nothing, so callers cannot dismiss the no-connection
            // message.
            if (IsVisible && Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (useDefaultMessage)
                {
                    ConnectivityMessage.Text = DefaultNoConnectionMessage;
                }

                await this.FadeOut();
            }
        }

        public async Task UpdateText(string text)
        {
            // Shows the banner whatever the connectivity state.
            ConnectivityMessage.Text = text;

            await this.FadeIn();
        }
    }
}
