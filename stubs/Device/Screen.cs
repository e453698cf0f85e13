// Part of the phone stand-in: its screen, as text. It shows the page on the screen (its labels,
// search bars, buttons, images and lists, each by its x:Name where it has one), the map's pins and
// bus marker, the open alerts and the phone's switches; and finds elements by x:Name for the
// commands.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SyroLio.Mobile;
using SyroLio.Mobile.Customs.Implementation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Device
{
    public static class Screen
    {
        static readonly FieldInfo NamesOfScope = typeof(NameScope).GetField("_values", BindingFlags.NonPublic | BindingFlags.Instance);

        public static string Print(Phone phone)
        {
            var screen = new StringBuilder();
            Page page = phone.ShownPage;
            screen.AppendLine($"== {page.GetType().Name} {page.Title}".TrimEnd());
            foreach (Element element in Elements(page).Where(e => !(e is Layout || e is Page || e is ScrollView) && e is VisualElement v && IsShown(v)))
                Describe(element, screen);
            foreach (AlertArguments alert in phone.Alerts)
                screen.AppendLine("alert: " + Describe(alert));
            screen.Append($"phone: network {OnOff(phone.Network.IsOn)}, location {OnOff(phone.Gps.IsGeolocationEnabled)}, GPS {(phone.Gps.IsListening ? "listening" : "stopped")}");
            return screen.ToString();
        }

        public static string Describe(AlertArguments alert) =>
            $"{alert.Title} / {alert.Message}" + (alert.Accept != null ? $" [accept: {alert.Accept}]" : "") + $" [cancel: {alert.Cancel}]";

        static void Describe(Element element, StringBuilder screen)
        {
            string name = NameOf(element) is string n ? n + " " : "";
            // Entries, editors, switches and any other view not named below print nothing, though
            // a phone would show them.
            switch (element)
            {
                case CustomMap map:
                    var region = map.LastMoveToRegion;
                    screen.AppendLine($"{name}map: centre {region?.Center}, radius {region?.Radius.Meters:F0} m{(map.IsShowingUser ? ", showing the user" : "")}");
                    foreach (CustomPin pin in map.CustomPins ?? new List<CustomPin>())
                        screen.AppendLine($"  pin {pin.Pin.Label} ({pin.Id}) {(MapRenderer.IsFavorite(pin.Pin.Position) ? "favourite" : "not favourite")}{(MapRenderer.OpenPin == pin.Pin.Position ? ", open" : "")}");
                    if (MapRenderer.Bus is Xamarin.Forms.Maps.Position bus)
                        screen.AppendLine($"  bus marker at {bus}");
                    break;
                case ListView list:
                    var rows = Rows(list);
                    screen.AppendLine($"{name}list: {rows.Count} rows");
                    for (int i = 0; i < rows.Count; i++)
                        screen.AppendLine($"  [{i}] " + string.Join(" | ", Elements(((ViewCell)rows[i]).View).Select(RowText).Where(t => t != "")) +
                                          (rows[i].BindingContext == list.SelectedItem ? "  (selected)" : ""));
                    break;
                case Label _:
                case Image _:
                case Button _:
                case SearchBar _:
                    screen.AppendLine(name + Text(element));
                    break;
                case ActivityIndicator indicator when indicator.IsRunning:
                    screen.AppendLine(name + "(busy)");
                    break;
            }
        }

        static string RowText(Element element) =>
            NameOf(element) is string name && Text(element) != "" ? name + ": " + Text(element) : Text(element);

        static string Text(Element element)
        {
            switch (element)
            {
                case Label label: return label.Text ?? "";
                // Only a file source is named. An image from a URI, stream or resource prints as
                // empty text, though a phone would draw it.
                case Image image when image.Source is FileImageSource file && !string.IsNullOrEmpty(file.File):
                    return Path.GetFileName(file.File);
                case Button button: return $"button [{button.Text}]";
                case SearchBar bar: return $"search bar [{bar.Text}] ({bar.Placeholder})";
                default: return "";
            }
        }

        static string OnOff(bool on) => on ? "on" : "off";

        /// <summary>The element and all below it, in the order of the page.</summary>
        public static IEnumerable<Element> Elements(Element root)
        {
            yield return root;
            foreach (Element child in ((IElementController)root).LogicalChildren)
                foreach (Element element in Elements(child))
                    yield return element;
        }

        /// <summary>Shown unless it or a parent is hidden, shrunk to nothing, or moved off its parent's right edge.</summary>
        public static bool IsShown(VisualElement view)
        {
            for (Element e = view; e is VisualElement v && !(e is Page); e = e.Parent)
            {
                // Opacity is not checked, so a view faded to 0 still counts as shown, though a
                // phone shows nothing. Only the right edge is checked below, so a view moved off
                // the top, left or bottom still counts.
                if (!v.IsVisible || v.Scale == 0 || v.Width == 0 || v.Height == 0)
                    return false;
                if (v.Parent is VisualElement parent && parent.Width > 0 && v.X >= parent.Width)
                    return false;
            }
            return true;
        }

        public static string NameOf(Element element)
        {
            for (Element scope = element; scope != null; scope = scope.Parent)
                if (NameScope.GetNameScope(scope) is NameScope names)
                    return ((Dictionary<object, string>)NamesOfScope.GetValue(names)).TryGetValue(element, out string name) ? name : null;
            return null;
        }

        public static IReadOnlyList<Cell> Rows(ListView list) => ((ITemplatedItemsView<Cell>)list).TemplatedItems;

        /// <summary>A shown element of the page by its x:Name; with a row, an element of that row of a shown list (LIST.NAME picks the list).</summary>
        public static Element Find(Page page, string name, int? row = null)
        {
            if (row == null)
                return Elements(page).FirstOrDefault(e => NameOf(e) == name && e is VisualElement v && IsShown(v));
            string listName = name.Contains('.') ? name.Substring(0, name.IndexOf('.')) : null;
            name = name.Substring(name.IndexOf('.') + 1);
            foreach (ListView list in Elements(page).OfType<ListView>().Where(l => IsShown(l) && (listName == null || NameOf(l) == listName)))
                if (row < Rows(list).Count && Rows(list)[row.Value] is ViewCell cell &&
                    Elements(cell.View).FirstOrDefault(e => NameOf(e) == name) is Element found)
                    return found;
            return null;
        }
    }
}
