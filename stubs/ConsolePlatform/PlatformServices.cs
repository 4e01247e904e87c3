// Stand-in for the phone's Xamarin.Forms platform services (what Forms.Init installs on Android):
// main-thread posting, timers, a ticker that finishes animations at once, device info and system resources.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ConsolePlatform
{
    class PlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => !MainThread.IsCurrent;

        /// <summary>
        /// Fixed to Android and a light theme, whereas Forms on a device reports the running
        /// platform and the system's theme setting.
        /// </summary>
        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

        public Ticker CreateTicker() => new InstantTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Header: return 19;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, whereas the Android service looks the name up among
        /// the system colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new Store();

        /// <summary>
        /// Only writes a note to the console, whereas Forms on Android hands the link to the system
        /// to open.
        /// </summary>
        public void OpenUriAction(Uri uri) => ConsoleScreen.Note("open: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainThread.Post(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => ConsoleScreen.Quit();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
    }

    // The app's storage (Forms' image cache) in a folder under the machine's temp folder.
    class Store : IIsolatedStorageFile
    {
        static readonly string Root = Path.Combine(Path.GetTempPath(), "ConsolePlatform");

        static string Full(string path) => Path.Combine(Root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    // Animations see the system's animations as off and finish at once.
    class InstantTicker : Ticker
    {
        /// <summary>
        /// With SystemEnabled false, Forms treats animations as turned off and jumps them to their
        /// end, so EnableTimer posts one SendFinish instead of ticking frames.
        /// </summary>
        public override bool SystemEnabled => false;

        protected override void EnableTimer() => MainThread.Post(SendFinish);

        protected override void DisableTimer()
        {
        }
    }

    /// <summary>
    /// Fixed phone metrics (360 by 640 scaled 3 times gives 1080 by 1920) instead of the display's
    /// real ones.
    /// </summary>
    class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Returns an empty dictionary, so none of the device styles that the Android provider
        /// supplies are present.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
