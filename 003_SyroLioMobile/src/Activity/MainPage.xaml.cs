/*
 * Drives the bus-stop map screen: it turns the stop list into map pins, and tapping a pin or
 * choosing a stop from the search list asks the shared trip service for that stop's next
 * departures. Results come back through events, are marshalled onto the UI thread, get their icons
 * and warning messages, and fill a side panel that slides in from the right. Picking a departure
 * with a bus id starts bus tracking, whose position events move a bus marker on the map. The
 * constructor stores the page in a static field, and the static start and stop helpers act on that
 * one page, so they need a constructed page first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SyroLio.Core.Pcl;
using SyroLio.Embedded.Shared.Pcl;
using SyroLio.Mobile.Core;
using SyroLio.Mobile.Customs.Event;
using SyroLio.Mobile.Customs.Implementation;
using SyroLio.Mobile.Customs.Interface;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Position = Xamarin.Forms.Maps.Position;

namespace SyroLio.Mobile.Activity
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// The last page built; every static helper dereferences it without a null check.
        /// </summary>
        public static MainPage _singleton;
        public IGeolocator locator;
        /// <summary>
        /// Id of the bus being tracked; 0 means no bus is tracked and keeps StartBusPosTimer from
        /// starting.
        /// </summary>
        private int currentBusPos;
        private readonly ICustomTimer _busposTimer;
        private readonly StackLayout _panel;
        private readonly StackLayout _panelBottomMessage;
        private readonly ICustomTimer _refreshTimer;
        /// <summary>
        /// Cleared by whichever comes first, moveToRegion's one-shot fix or the first
        /// PositionChanged event, so only one of them recenters on the user.
        /// </summary>
        private bool firstGPSpos = true;
        private Plugin.Geolocator.Abstractions.Position _userLocation;
        /// <summary>
        /// Pin of the selected stop; null means no stop is selected, which makes the refresh
        /// callback and GetTrip do nothing.
        /// </summary>
        private CustomPin currentPin;
        private bool isPanelIn;
        private bool unauthorized;

        public MainPage()
        {
            InitializeComponent();
            _singleton = this;

            // Both keys are seeded with a JSON empty list so later reads can deserialize them
            // without checking that they exist.
            if (!Application.Current.Properties.ContainsKey("favorites"))
            {
                Application.Current.Properties.Add("favorites", JsonConvert.SerializeObject(new List<String>()));
            }

            if (!Application.Current.Properties.ContainsKey("recents"))
            {
                Application.Current.Properties.Add("recents", JsonConvert.SerializeObject(new List<String>()));
            }

            List<String> favorites = JsonConvert.DeserializeObject<List<String>>((string) Application.Current.Properties["favorites"]);

            var pinList = new List<CustomPin>();
            foreach (var s in BusStops.Instance.StopList)
            {
                // Positions are built as (Y, X), so a stop's Y is latitude and X is longitude; the
                // short name is both the pin id and the favorites key.
                var pin = new CustomPin
                {  
                    Pin = new Pin
                    {Type = PinType.Place, Position = new Position(s.Y, s.X), Label = s.Name, Address = s.ShortName},
                    Id = s.ShortName,
                    IsFavorite = favorites.Contains(s.ShortName),
                    Lines = s.Lines
                };
                pinList.Add(pin);
                CustomMap.Pins.Add(pin.Pin);
                s.IsFavorite = favorites.Contains(s.ShortName);
            }

            CustomMap.CustomPins = pinList;
            // The first stop is the initial centre, so at least one stop has to be loaded before
            // this page is created.
            CustomMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                new Position(BusStops.Instance.StopList[0].Y, BusStops.Instance.StopList[0].X),
                Distance.FromMiles(15)));

            CustomMap.OnPinClickEvent += CustomMapOnOnPinClick;
            CustomMap.OnMapClickEvent += CustomMapOnOnMapClickEvent;
            CustomMap.IsShowingUser = true;


            _panel = slideLayout;
            _panelBottomMessage = bottomMessageLayout;

            if (CrossGeolocator.Current.IsGeolocationEnabled)
            {
                locator = CrossGeolocator.Current;
                locator.PositionChanged += onPositionChanged;
                locator.PositionError += onPositionError;
                // Listens with a 1-second minimum interval and a 0 distance threshold, so any
                // movement is reported.
                locator.StartListeningAsync(TimeSpan.FromSeconds(1), 0);
            }


            moveToRegion();

            TripRequest.Instance.OnNextTripListEvent += TripRequestOnNextTripListEvent;
            TripRequest.Instance.OnBusPosEvent += TripRequestOnBusPosEvent;
            _refreshTimer = new CustomTimer();
            // One timer object gets two callbacks, the departures refresh and the bus-position
            // poll.
            _refreshTimer.InitTimer(TimerElapsed, TimerBusPosElapsed);
        }

        public static void StopTimer()
        {
            _singleton._refreshTimer?.StopTimer();
        }

        public static void StartTimer()
        {
            _singleton._refreshTimer?.StartTimer();
        }

        public static void StopBusPosTimer()
        {
            _singleton._busposTimer?.StopTimer();
        }

        public static void StartBusPosTimer()
        {
            // Tracking restarts only when a bus id has been chosen, since 0 stands for no bus.
            if (_singleton._busposTimer != null && _singleton.currentBusPos > 0)
            {
                _singleton._busposTimer.StartTimer();
            }
        }

        public static void StopGPS()
        {
            _singleton.locator?.StopListeningAsync();
            if (_singleton.CustomMap != null)
            {
                _singleton.CustomMap.IsShowingUser = false;
            }
        }

        public static void StartGPS()
        {
            // Listening resumes only while a stop is selected; the user marker is shown again
            // either way.
            if (_singleton.locator != null && _singleton.currentPin != null)
            {
                _singleton.locator.StartListeningAsync(TimeSpan.FromSeconds(1), 0, true);
            }
            if (_singleton.CustomMap != null)
            {
                _singleton.CustomMap.IsShowingUser = true;
            }
        }

        public static void GetTrip()
        {
            if (_singleton.currentPin != null)
            {
                TripRequest.Instance.getTrip(BusStops.Instance.GetBusStopByShortName(_singleton.currentPin.Id));
            }
        }

        public static void GetBusPosition()
        {
            TripRequest.Instance.getBusPos(_singleton.currentBusPos);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            NavigationPage.SetHasNavigationBar(this, false);
        }


        private void TripRequestOnBusPosEvent(object sender, BusPosRequestEventArgs e)
        {
            // The event may come from off the UI thread, so the marker and camera updates are
            // posted to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                CustomMap.SetBusPos(e.X, e.Y);
                CustomMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                    new Position(e.Y, e.X),
                    Distance.FromMiles(0.2)));
                ActivityIndicator.IsRunning = false;
            });
        }


        /// <summary>
        /// Refreshes departures for the selected stop, and does nothing once a map tap has cleared
        /// currentPin.
        /// </summary>
        private bool TimerElapsed()
        {
            if (_singleton.currentPin != null)
            {
                TripRequest.Instance.getTrip(BusStops.Instance.GetBusStopByShortName(_singleton.currentPin.Id));
            }
            return true;
        }

        private bool TimerBusPosElapsed()
        {
            TripRequest.Instance.getBusPos(currentBusPos);
            return true;
        }

        private void TripRequestOnNextTripListEvent(object sender, TripRequestEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityIndicator.IsRunning = false;

                // The two warning branches below cannot both fire: this one needs an empty
                // departure list and the last-trip branch needs at least one departure, since
                // passages is a copy of the same list.
                if (e.prochainpassages.Count < 1)
                {
                    if (e.notriptoday)
                    {
                        e.messages.Insert(0, new Message("Arrêt non desservi aujourd'hui", MsgType.Avertissement));
                    }
                    else
                    {
                        e.messages.Insert(0, new Message("Aucun passage imminent", MsgType.Avertissement));
                    }
                }

                // Shows the refresh time, for example "@14:05".
                LastUpdateLabel.Text = string.Format("@{0:HH:mm}", DateTime.Now);

                // The list is new, but the Passage objects are shared, so the image paths set
                // below change the event's items too.
                var passages = new List<Passage>();
                passages.AddRange(e.prochainpassages);

                if (e.lasttrips && passages.Count > 0)
                {
                    if (e.messages == null)
                    {
                        e.messages = new List<Message>();
                    }
                    e.messages.Insert(0, new Message("Attention, dernier passage", MsgType.Avertissement));
                }

                foreach (var p in passages)
                {
                    p.ImageLine = Path.Combine(DataStorageService.GetImagePath(), p.ImageLine);
                    if(p.BusID!=0)
                        p.BusTrackingImg = "tracking48.png";
                    else
                        p.BusTrackingImg = "";
                }

                foreach (var p in passages)
                {
                    // Capacity values not listed here leave CovidImg unchanged.
                    switch (p.BusCapacity)
                    {
                        case BusCapacityEnum.Free:
                            p.CovidImg = "QuantaBus_vert64x64_72.png"; break;
                        case BusCapacityEnum.Medium:
                            p.CovidImg = "QuantaBus_jaune64x64_72.png"; break;
                        case BusCapacityEnum.Full:
                            p.CovidImg = "QuantaBus_orange64x64_72.png"; break;
                        case BusCapacityEnum.Overload:
                            p.CovidImg = "QuantaBus_rouge64x64_72.png"; break;
                        case BusCapacityEnum.StopDrop:
                            p.CovidImg = "QuantaBus_Interdit4_72.png"; break;
                    }
                }

                // Messages are numbered after being bound. With three messages the first reads
                // "Message 1/3 - ...". A single message gets no prefix, and an empty list hides
                // the bottom strip by setting its height to 0.
                itemListViewMessages.ItemsSource = e.messages;

                if (e.messages != null)
                {
                    if (e.messages.Count > 0)
                    {
                        _panelBottomMessage.HeightRequest = 75;
                        if (e.messages.Count > 1)
                        {
                            int i = 1;
                            foreach (var msg in e.messages)
                            {
                                msg.MsgTxt = msg.MsgTxt.Insert(0, $"Message {i}/{e.messages.Count} - ");
                                i++;
                            }
                        }
                    }
                    else
                    {
                        _panelBottomMessage.HeightRequest = 0;
                    }
                }

                itemListView2.ItemsSource = passages;

                slidePanelIn();

                // Scrolls back to the first departure so a refresh does not leave the list
                // scrolled down.
                if (passages.Count > 0)
                    itemListView2.ScrollTo(itemListView2.ItemsSource.Cast<object>().First(), ScrollToPosition.Start,
                        false);

                // Reselects and centres the departure of the bus already being tracked, so
                // tracking stays visible across refreshes; buses with id 0 are never matched.
                foreach (var o in itemListView2.ItemsSource)
                {
                    var p = (o as Passage);
                    if (p.BusID == currentBusPos && p.BusID != 0)
                    {
                        itemListView2.SelectedItem = o;
                        itemListView2.ScrollTo(o, ScrollToPosition.Center, false);
                    }
                }
            });
            // Runs outside the posted block, so the refresh timer restarts before the list is
            // actually updated on screen.
            StartTimer();
        }


        /// <summary>
        /// One-shot fix with a 10-second timeout at start-up. Any failure, such as a timeout or
        /// denied permission, is swallowed, and the map stays on the first stop.
        /// </summary>
        private async void moveToRegion()
        {
            try
            {
                if (locator != null)
                {
                    var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(10));
                    CustomMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                        new Position(position.Latitude, position.Longitude),
                        Distance.FromMiles(0.2)));
                    firstGPSpos = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A tap on empty map clears the selection: it removes the bus marker, stops both timers,
        /// hides the panel and forgets the stop, so neither timer keeps polling.
        /// </summary>
        private void CustomMapOnOnMapClickEvent(object sender, MapTapEventArgs mapTapEventArgs)
        {
            CustomMap.SetBusPosOff();
            StopBusPosTimer();
            currentBusPos = 0;
            slidePanelOut();
            StopTimer();
            currentPin = null;
        }

        private void onPositionChanged(object sender, PositionEventArgs e)
        {
            // Only the first fix recentres the map and reorders stops by distance (longitude
            // first, matching X); later fixes just update _userLocation.
            if (firstGPSpos)
            {
                firstGPSpos = false;
                CustomMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                    new Position(e.Position.Latitude, e.Position.Longitude),
                    Distance.FromMiles(1)).WithZoom(20));
                BusStops.Instance.SortByDistance(e.Position.Longitude, e.Position.Latitude);
            }

            _userLocation = e.Position;
        }

        private void onPositionError(object sender, PositionErrorEventArgs e)
        {
            if (e.Error == GeolocationError.Unauthorized)
            {
                unauthorized = true;
            }
        }

        /// <summary>
        /// Linear search for the first pin whose position equals the tapped one exactly; null when
        /// none matches.
        /// </summary>
        private CustomPin getPin(Position position)
        {
            foreach (var pin in CustomMap.CustomPins)
            {
                if (pin.Pin.Position.Equals(position)) return pin;
            }
            return null;
        }

        private void CustomMapOnOnPinClick(object sender, MapTapEventArgs mapTapEventArgs)
        {
            // A tap that matches no pin stops the refresh timer and leaves currentPin null.
            currentPin = getPin(mapTapEventArgs.Position);
            if (currentPin != null)
            {
                CustomMap.SetBusPosOff();
                currentBusPos = 0;
                StopBusPosTimer();

                // Recents is a most-recent-first list capped at three. With [A,B,C], tapping D
                // gives [D,A,B,C], then D,A,B once the last is dropped. Tapping B gives [B,A,C],
                // because B is removed before it is put first.
                var recents = JsonConvert.DeserializeObject<LinkedList<string>>((string) Application.Current.Properties["recents"]);
                BusStop busStop = BusStops.Instance.GetBusStopByShortName(currentPin.Id);
                recents.Remove(busStop.ShortName);
                recents.AddFirst(busStop.ShortName);
                if (recents.Count > 3)
                {
                    recents.RemoveLast();
                }

                Application.Current.Properties["recents"] = JsonConvert.SerializeObject(recents);
                Application.Current.SavePropertiesAsync();
                next_departure_label.Text = busStop.Name;

                CustomMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                    new Position(busStop.Y, busStop.X),
                    Distance.FromMiles(0.2)));

                try
                {
                    // Only an exception thrown while the request starts is caught here; the
                    // departures themselves arrive later through TripRequestOnNextTripListEvent.
                    TripRequest.Instance.getTrip(BusStops.Instance.GetBusStopByShortName(currentPin.Id));
                }
                catch (Exception e)
                {
                    this.DisplayAlert("Erreur", "Impossible de récupérer les horaires, vérifiez votre connection ou réessayer ultérieurement.", "OK");
                }
            }
            else
            {
                StopTimer();
            }
        }

        private async void slidePanelOut()
        {
            // animate to off the right side of the screen
            var outOfView = new Rectangle(
                _layout.Width,
                _panel.Y,
                _panel.Width,
                _panel.Height
            );
            // Children are shrunk to 0 only after the slide, so the panel is empty when it next
            // slides in.
            await _panel.LayoutTo(outOfView, 200, Easing.CubicOut);

            foreach (View child in _panel.Children)
            {
                child.Scale = 0.0;
            }
        }

        private async void slidePanelIn()
        {
            foreach (View child in _panel.Children)
            {
                child.Scale = 0.0;
            }

            // x = layout width minus panel width puts the panel flush with the right edge.
            var outOfView = new Rectangle(
                _layout.Width - _panel.Width,
                _panel.Y,
                _panel.Width,
                _panel.Height
            );
            await _panel.LayoutTo(outOfView, 250, Easing.CubicIn);

            // Each child pops in turn (1.2 then 1.0, 50 ms each), so with n children the reveal
            // takes about 100 × n ms after the slide.
            foreach (View child in _panel.Children)
            {
                
                await child.ScaleTo(1.2, 50, Easing.CubicIn);
                await child.ScaleTo(1.0, 50, Easing.CubicOut);
            }
        }

        /// <summary>
        /// A stop picked from the search list is routed through CustomMap.ClickOnPin at its
        /// position.
        /// </summary>
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var busStop = e.SelectedItem as BusStop;
            if (busStop != null)
            {
                CustomMap.ClickOnPin(new Position(busStop.Y, busStop.X));
            }
        }

        private async void VisualElement_OnFocused(object sender, FocusEventArgs e)
        {
            // With no cached location it tries a 5-second fix. Any failure, including having no
            // locator, is swallowed, and the list then opens in its current order.
            if (_userLocation == null)
            {
                try
                {
                    var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(5));
                    _userLocation = position;
                }
                catch (Exception ex)
                {
                }
            }

            if (_userLocation != null)
            {
                BusStops.Instance.SortByDistance(_userLocation.Longitude,
                    _userLocation.Latitude);
            }

            var page = new SmartList();
            NavigationPage.SetHasNavigationBar(page, false);

            // The search page reports its choice back through OnItemSelected.
            page.ItemSelected += OnItemSelected;
            await Navigation.PushAsync(page);
        }

        private void IconSearchBar_OnTapped(object sender, EventArgs e)
        {
            // Opens the client URL from the trip service in the device's browser.
            Device.OpenUri(new Uri(TripRequest.Instance.ClientUrl));
        }

        private void ItemListView2_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            CustomMap.SetBusPosOff();
            try
            {
                // A cleared selection gives null here, and the empty catch absorbs the resulting
                // exception, so the bus marker is simply switched off.
                currentBusPos = (e.SelectedItem as Passage).BusID;

                // A departure with bus id 0 cannot be tracked, so its selection is cleared. That
                // raises this handler again with a null item, which ends in the catch.
                if (currentBusPos > 0)
                {
                    TripRequest.Instance.getBusPos(currentBusPos);
                    ActivityIndicator.IsRunning = true;
                    StartBusPosTimer();
                }
                else
                {
                    if (itemListView2.SelectedItem != null)
                        itemListView2.SelectedItem = null;
                }

            }
            catch
            {
            }
        }
    }
}
