// The start of the phone stand-in: it starts the app as MainActivity does (Phone.Start), then
// takes typed commands, one a line on standard input, and prints "> " when it is ready for the next.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace Device
{
    public static class Program
    {
        const string Usage = "usage: Device [--storage DIR] [--data-service URL] [--event-server HOST:PORT] [--network on|off] [--location on|off]";

        public static void Main(string[] args)
        {
            var settings = new Settings();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--storage": settings.Storage = value; break;
                    case "--data-service": settings.DataService = new Uri(value); break;
                    case "--event-server":
                        settings.EventServerHost = value.Substring(0, value.LastIndexOf(':'));
                        settings.EventServerPort = int.Parse(value.Substring(value.LastIndexOf(':') + 1));
                        break;
                    case "--network": settings.Network = value == "on"; break;
                    case "--location": settings.Location = value == "on"; break;
                    default: Console.Error.WriteLine(Usage); Environment.Exit(2); break;
                }
            }

            // The app's own console lines go to the phone's log (standard error), not to its screen.
            var phone = new Phone(settings, Console.Out);
            Console.SetOut(Console.Error);
            phone.Closed += () => Environment.Exit(0);
            phone.Start();
            string line;
            while (true)
            {
                phone.Print("> ");
                if ((line = Console.ReadLine()) == null || line.Trim() == "quit")
                    break;
                try
                {
                    Run(phone, line.Trim());
                }
                catch (Exception e)
                {
                    phone.Print("error: " + e.Message);
                }
            }
        }

        static void Run(Phone phone, string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            string name = words.Length > 1 ? words[1] : null;
            int? row = words.Length > 2 && int.TryParse(words[2], out int r) ? r : (int?)null;
            switch (words[0])
            {
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(name, CultureInfo.InvariantCulture)));
                    return;
                case "network":
                    phone.Network.IsOn = Switch(name);
                    return;
                case "location":
                    phone.Gps.IsGeolocationEnabled = Switch(name);
                    return;
            }
            phone.Main.Invoke(() =>
            {
                Page page = phone.ShownPage;
                switch (words[0])
                {
                    case "screen":
                        phone.Print(Screen.Print(phone));
                        break;
                    case "tap":
                        Tap(Found(Screen.Find(page, name, row), name));
                        break;
                    case "focus":
                        var focused = (VisualElement)Found(Screen.Find(page, name), name);
                        focused.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                        focused.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                        break;
                    case "type":
                        ((InputView)Found(Screen.Find(page, name), name)).Text = string.Join(" ", words.Skip(2));
                        break;
                    case "select":
                        var list = (ListView)Found(Screen.Find(page, name), name);
                        ((IListViewController)list).NotifyRowTapped(row ?? throw new ArgumentException("select needs a row"), Screen.Rows(list)[row.Value]);
                        break;
                    case "pin":
                        if (!MapRenderer.TapPin(name))
                            throw new ArgumentException("no pin " + name);
                        break;
                    case "map":
                        MapRenderer.TapMap();
                        break;
                    case "back":
                        if (!Application.Current.MainPage.SendBackButtonPressed())
                            phone.Close();
                        break;
                    case "accept":
                    case "cancel":
                        phone.Answer(words[0] == "accept");
                        break;
                    case "gps":
                        phone.Gps.Fix(double.Parse(words[1], CultureInfo.InvariantCulture), double.Parse(words[2], CultureInfo.InvariantCulture));
                        break;
                    case "sleep":
                        phone.Sleep();
                        break;
                    case "resume":
                        phone.Resume();
                        break;
                    default:
                        throw new ArgumentException("unknown command " + words[0]);
                }
            });
        }

        static Element Found(Element element, string name) => element ?? throw new ArgumentException("no element " + name + " on the screen");

        static bool Switch(string value) => value == "on" ? true : value == "off" ? false : throw new ArgumentException("say on or off");

        /// <summary>A tap: a button is clicked, anything else gets its tap gestures.</summary>
        static void Tap(Element element)
        {
            // A button gets only Clicked here, whereas a touch on Android also raises Pressed and
            // Released first.
            if (element is Button button)
                ((IButtonController)button).SendClicked();
            else
                foreach (TapGestureRecognizer tap in ((View)element).GestureRecognizers.OfType<TapGestureRecognizer>())
                    tap.SendTapped((View)element);
        }
    }
}
