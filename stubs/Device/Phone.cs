// Stand-in for the Android phone and Xamarin.Forms' Android platform, which these machines lack:
// headless, driven by typed commands (Program.cs) and showing its screen as text (Screen.cs). It
// holds what belongs to the phone: its main thread, network, location switch and GPS, storage,
// alerts, and the pages it shows. Start does what MainActivity does; no app logic is here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Plugin.Geolocator;
using SyroLio.Mobile;
using SyroLio.Mobile.Customs.Implementation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Device
{
    /// <summary>The device's settings: where its storage is, where the servers are, and its switches at start.</summary>
    public class Settings
    {
        public string Storage = "device-storage";
        public Uri DataService = new Uri("http://127.0.0.1:8080/");
        public string EventServerHost = "127.0.0.1";
        public int EventServerPort = 8117;
        public bool Network = true;
        public bool Location = true;
    }

    public class Phone
    {
        public const double ScreenWidth = 400, ScreenHeight = 800;
        static readonly PropertyInfo PlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

        readonly Settings _settings;
        readonly TextWriter _output;
        Page _shown;

        public Phone(Settings settings, TextWriter output)
        {
            _settings = settings;
            _output = output;
            Network = new Network(settings.DataService) { IsOn = settings.Network };
            Gps.IsGeolocationEnabled = settings.Location;
        }

        public MainThread Main { get; } = new MainThread();
        public Network Network { get; }
        public GeolocatorImplementation Gps => (GeolocatorImplementation)CrossGeolocator.Current;
        public List<AlertArguments> Alerts { get; } = new List<AlertArguments>();
        public event Action Closed;

        /// <summary>The page on the screen: the application's page, or the top of its navigation.</summary>
        public Page ShownPage => Application.Current?.MainPage is NavigationPage navigation ? navigation.CurrentPage : Application.Current?.MainPage;

        /// <summary>What MainActivity does: platform set-up, App.Init with the phone's helpers, the app, its start and first page.</summary>
        public void Start()
        {
            string storage = Path.GetFullPath(_settings.Storage);
            Directory.CreateDirectory(storage);
            Environment.SetEnvironmentVariable(PCLStorage.FileSystem.LocalFolderSetting, storage);
            // Android preloads the app's assemblies; DependencyService reads their registrations.
            Assembly.Load("SyroLio.Mobile.Core");
            Main.Invoke(() =>
            {
                Xamarin.Forms.Device.PlatformServices = new PlatformServices(this);
                Xamarin.Forms.Device.Info = new ScreenInfo();
                Xamarin.Forms.Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile(Path.Combine(storage, "properties.json")));
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
                {
                    Alerts.Add(alert);
                    Print("alert: " + Screen.Describe(alert));
                });

                App.Init(new ConnectivityHelper(this), new ProcessAppHelper(this));
                var app = new App(new HttpClient(Network) { Timeout = TimeSpan.FromSeconds(30) },
                    _settings.EventServerHost, _settings.EventServerPort, "Selrirex", "http://www.transit-operator.example");
                app.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage))
                        Show();
                };
                app.SendStart();
                Show();
            });
        }

        /// <summary>Lays out the page now on the screen, tells it and the one it replaces, and attaches its map.</summary>
        void Show()
        {
            Page page = ShownPage;
            if (page == _shown)
                return;
            _shown?.SendDisappearing();
            _shown = page;
            if (Application.Current.MainPage is NavigationPage navigation)
            {
                navigation.Pushed -= OnNavigated;
                navigation.Popped -= OnNavigated;
                navigation.Pushed += OnNavigated;
                navigation.Popped += OnNavigated;
            }
            // As the Android platform does for each element that it renders: layout then applies to it.
            foreach (Element element in Screen.Elements(page))
                Render(element);
            page.DescendantAdded -= OnDescendantAdded;
            page.DescendantAdded += OnDescendantAdded;
            page.Layout(new Rectangle(0, 0, ScreenWidth, ScreenHeight));
            var map = Screen.Elements(page).OfType<CustomMap>().FirstOrDefault();
            if (map != null)
                MapRenderer.Attach(map);
            page.SendAppearing();
        }

        void OnNavigated(object sender, NavigationEventArgs e) => Show();

        static void OnDescendantAdded(object sender, ElementEventArgs e) => Render(e.Element);

        static void Render(Element element)
        {
            if (element is VisualElement view)
                PlatformEnabled.SetValue(view, true);
        }

        /// <summary>Presses a button of the oldest open alert.</summary>
        public void Answer(bool accept)
        {
            if (Alerts.Count == 0)
                throw new InvalidOperationException("no alert is open");
            AlertArguments alert = Alerts[0];
            Alerts.RemoveAt(0);
            alert.SetResult(accept && alert.Accept != null);
        }

        public void Sleep() => Application.Current.SendSleep();

        public void Resume() => Application.Current.SendResume();

        public void Close()
        {
            Print("app closed");
            Closed?.Invoke();
        }

        public void Print(string text)
        {
            lock (_output)
            {
                _output.WriteLine(text);
                _output.Flush();
            }
        }
    }
}
