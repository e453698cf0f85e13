// Part of the phone stand-in: Xamarin.Forms' platform services as the Android platform gives
// them (main thread, timers, animation ticker, named sizes, the app's stored properties), and the
// app's platform helpers for the phone's switches. No app logic is here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SyroLio.Mobile.Customs.Interface;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Device
{
    /// <summary>The phone's main thread: runs queued work in order, and awaits on it come back to it.</summary>
    public class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;

        public MainThread()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public void Post(Action action) => _queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        /// <summary>Runs the work on the main thread and waits for it; its exception is thrown here.</summary>
        public void Invoke(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }
            var done = new TaskCompletionSource<bool>();
            Post(() =>
            {
                try { action(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            done.Task.GetAwaiter().GetResult();
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (Action action in _queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine("main thread: " + e); }
            }
        }
    }

    class PlatformServices : IPlatformServices
    {
        readonly Phone _phone;
        readonly HashSet<Timer> _timers = new HashSet<Timer>();

        public PlatformServices(Phone phone)
        {
            _phone = phone;
        }

        public bool IsInvokeRequired => !_phone.Main.IsCurrent;
        public string RuntimePlatform => Xamarin.Forms.Device.Android;
        /// <summary>
        /// Always Light here, whereas the Android platform reports Dark when the system's night
        /// mode is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _phone.Main.Post(action);

        public Ticker CreateTicker() => new FrameTicker(_phone.Main);

        /// <summary>What the process has loaded: the phone stand-in loads the app's assemblies at start, as Android does.</summary>
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>Android's text sizes, in device-independent pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// The cancellation token goes unused here, unlike on Android, which passes it to its
        /// request. The download goes through the phone's Network.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            new System.Net.Http.HttpClient(_phone.Network, false).GetStreamAsync(uri);

        /// <summary>
        /// This throws, unlike the Android platform, which opens the app's isolated storage. Any
        /// caller of Forms' isolated storage fails on this phone.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("The phone stand-in has no isolated storage.");

        /// <summary>
        /// Only prints the address, where Android starts a browser or other app for it.
        /// </summary>
        public void OpenUriAction(Uri uri) => _phone.Print("browser: opens " + uri);

        public void QuitApplication() => _phone.Close();

        /// <summary>Runs the callback on the main thread every interval until it returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _phone.Main.Post(() =>
            {
                if (!callback())
                    lock (_timers)
                        if (_timers.Remove(timer))
                            timer.Dispose();
            }), null, Timeout.Infinite, Timeout.Infinite);
            lock (_timers)
                _timers.Add(timer);
            timer.Change(interval, interval);
        }

        /// <summary>A rough measure for the text screen: a character is 8 wide and a line 20 high.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            switch (view)
            {
                case Label label:
                    return new SizeRequest(new Size(8 * (label.Text?.Length ?? 0), 20));
                case Button button:
                    return new SizeRequest(new Size(8 * (button.Text?.Length ?? 0) + 16, 40));
                default:
                    return new SizeRequest(new Size(40, 40));
            }
        }
    }

    /// <summary>The phone's screen: 400 by 800 device-independent pixels.</summary>
    class ScreenInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Phone.ScreenWidth, Phone.ScreenHeight);
        public override Size ScaledScreenSize => PixelScreenSize;
        public override double ScalingFactor => 1;
    }

    /// <summary>Animation frames, 60 a second, on the main thread.</summary>
    class FrameTicker : Ticker
    {
        readonly MainThread _main;
        Timer _timer;

        public FrameTicker(MainThread main)
        {
            _main = main;
        }

        protected override void EnableTimer() => _timer = new Timer(_ => _main.Post(() => SendSignals()), null, 0, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>Application.Properties, kept in a file of the phone's storage.</summary>
    class PropertiesFile : IDeserializer
    {
        readonly string _path;

        public PropertiesFile(string path)
        {
            _path = path;
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            // Properties are kept as JSON here, unlike Android's DataContract file. Values come
            // back as Newtonsoft reads them, so an int that was saved returns as a long and a
            // nested object returns as a JObject, not as the type that was stored.
            IDictionary<string, object> properties = File.Exists(_path)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(_path))
                : null;
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (this)
                File.WriteAllText(_path, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty here, unlike Android, whose provider fills the Device.Styles keys. A
        /// DynamicResource on one of those keys finds nothing.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class ConnectivityHelper : IConnectivityHelper
    {
        readonly Phone _phone;

        public ConnectivityHelper(Phone phone)
        {
            _phone = phone;
        }

        public bool IsOnline() => _phone.Network.IsOn;
        public bool IsLocated() => _phone.Gps.IsGeolocationEnabled;
        public void ActionWifiSettings() => _phone.Print("settings: the wifi settings screen opens");
        public void ActionLocationSettings() => _phone.Print("settings: the location settings screen opens");
    }

    class ProcessAppHelper : IProcessAppHelper
    {
        readonly Phone _phone;

        public ProcessAppHelper(Phone phone)
        {
            _phone = phone;
        }

        public void CloseApp() => _phone.Close();
    }
}
