// Stand-in for the phone platform that Xamarin.Forms runs on: Forms.Init on a phone sets
// Device.PlatformServices, and the platform projects register the device services below with the
// DependencyService. Here one call, PhonePlatform.Init, does both for a console program or a test.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AllGames_Together.Interfaces;
using AllGamesLib.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs
{
    public static class PhonePlatform
    {
        public static StatusBarColor StatusBar { get; } = new StatusBarColor();
        public static SoundLevel Microphone { get; } = new SoundLevel();

        private static readonly object Lock = new object();
        private static bool _initialized;

        public static void Init()
        {
            lock (Lock)
            {
                if (_initialized)
                    return;
                _initialized = true;
                Device.PlatformServices = new PlatformServices();
                DependencyService.RegisterSingleton<ILocalize>(new Localize());
                DependencyService.RegisterSingleton<ISetStatusBarColor>(StatusBar);
                DependencyService.RegisterSingleton<ISoundLevel>(Microphone);
            }
        }
    }

    /// <summary>
    /// There is no UI thread: work for the main thread runs at once on the calling thread.
    /// </summary>
    public class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => false;

        public string RuntimePlatform => "Terminal";

        public void BeginInvokeOnMainThread(Action action)
        {
            action();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        /// <summary>
        /// Calls back every interval on a timer thread until the callback returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (!callback())
                    timer.Dispose();
                else
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
            }, null, interval, Timeout.InfiniteTimeSpan);
        }

        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => throw new NotSupportedException();
        public Color GetNamedColor(string name) => throw new NotSupportedException();
        public OSAppTheme RequestedTheme => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
    }

    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            return CultureInfo.CurrentUICulture;
        }

        public void SetLocale(CultureInfo ci)
        {
            CultureInfo.CurrentCulture = ci;
            CultureInfo.CurrentUICulture = ci;
        }
    }

    public class StatusBarColor : ISetStatusBarColor
    {
        public string Color { get; private set; }

        public void SetColor(string hex)
        {
            Color = hex;
        }
    }

    /// <summary>
    /// The microphone's level is the one last fed to it, 0 before.
    /// </summary>
    public class SoundLevel : ISoundLevel
    {
        public bool IsStarted { get; private set; }
        public double Level { get; set; }

        public void Start()
        {
            IsStarted = true;
        }

        public void Stop()
        {
            IsStarted = false;
        }

        public double GetLevel()
        {
            return Level;
        }
    }
}
