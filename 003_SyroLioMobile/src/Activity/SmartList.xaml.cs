using SyroLio.Mobile.Core;
using SyroLio.Mobile.Customs.Interface;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace SyroLio.Mobile.Activity
{
    public partial class SmartList : ContentPage
    {
        /// <summary>
        /// Item selected
        /// </summary>
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        /// <summary>
        /// Culture used to compare bus stop names while searching
        /// </summary>
        private readonly CultureInfo culture = new CultureInfo("fr-FR");

        /// <summary>
        /// Default constructor
        /// </summary>
        public SmartList()
        {
            //Some stuff in main XAML
            InitializeComponent();
            
            //Refresh main lists
            refreshList();
        }

        /// <summary>
        /// OnAppearing
        /// </summary>
        protected override void OnAppearing()
        {
            // On Android there is no top bar to carry the search bar's title, so the page title is
            // set instead.
            base.OnAppearing();         

            //Fix the divergence : on IOS, title can be set with the ParentView.Title of the SearchBar, to Android, there is no TopBar, so we set the Title of the page.
            if (Device.RuntimePlatform == Device.Android)
            {
                Title = "Carte";
            }
        }


        /// <summary>
        /// When text of searchbox changed, called for autocompletion purpose
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            //If typing, we hide the three lists and display the autocompletion list
            if(!string.IsNullOrEmpty(e.NewTextValue))
            {
                // Visibility tests IsNullOrEmpty but the list below tests IsNullOrWhiteSpace, so
                // spaces alone show the search list holding every stop.
                itemListView1.IsVisible = true;
                scrollView.IsVisible = false;
            } else
            {
                //If nothing, we show the three lists and hide the autocompletion list
                itemListView1.IsVisible = false;
                scrollView.IsVisible = true;
            }
            
            //If text empty, display all bus stops in the autocompletion list
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                // Empty or blank text lists every stop, with favourites first.
                var datas = BusStops.Instance.StopList;
                itemListView1.ItemsSource = SortBusStopList(datas);
            } else
            {
                //Else filters the list, ignoring case and accents
                var filtered = BusStops.Instance.StopList.Where(i => culture.CompareInfo.IndexOf(i.Name.ToLower(), e.NewTextValue.ToLower(), CompareOptions.IgnoreNonSpace) > -1);
                itemListView1.ItemsSource = SortBusStopList(filtered);
            }  
        }

        /// <summary>
        /// Fetches a new page in the parent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ItemListView1_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The navigation bar is hidden before popping back.
            NavigationPage.SetHasNavigationBar(this, false);
            
            // ItemSelected is raised only after the pop finishes.
            await Navigation.PopAsync();

            //Next...
            ItemSelected?.Invoke(this, e);
        }

        /// <summary>
        /// Sort List : regroups favorites at the top of the list
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private BusStop[] SortBusStopList(IEnumerable<BusStop> list)
        {
            List<BusStop> newBusStopList = new List<BusStop>();
            // Expects "favorites" to be set in Properties as a JSON list of short names.
            List<string> favorites = JsonConvert.DeserializeObject<List<string>>((string)Xamarin.Forms.Application.Current.Properties["favorites"]);

            //First Time fetch the favoritesList
            foreach (BusStop i in list)
            {
                // Favourites keep the order of the input, not the saved order.
                if (favorites.Contains(i.ShortName))
                    newBusStopList.Add(i);
            }

            //Then, fetch all and don't intersect with favorites
            foreach (BusStop i in list)
            {
                // Skips stops already added, so each stop appears once. A deferred query such as
                // the search filter is run twice.
                if (!newBusStopList.Contains(i))
                    newBusStopList.Add(i);
            }

            return newBusStopList.ToArray();
        }

        /// <summary>
        /// OnTapped AddRemoveButton
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            //Refetch the favorites as a list
            List<string> favorites = JsonConvert.DeserializeObject<List<string>>((string)Xamarin.Forms.Application.Current.Properties["favorites"]);
            // The tapped image's ClassId holds the stop's ShortName.
            string shortName = ((Image)sender).ClassId;
            BusStop bs = BusStops.Instance.GetBusStopByShortName(shortName);

            // The saved list, the IsFavorite flag and the map pin are changed together so they
            // stay in step.
            if (favorites.Contains(bs.ShortName))
            {
                favorites.Remove(bs.ShortName);
                bs.IsFavorite = false;
                // Position takes latitude then longitude, so Y is used as latitude and X as
                // longitude.
                DependencyService.Get<ICustomMap>().RemoveFavorite(new Position(bs.Y, bs.X));
            }     
            else
            {
                favorites.Add(bs.ShortName);
                bs.IsFavorite = true;
                DependencyService.Get<ICustomMap>().AddFavorite(new Position(bs.Y, bs.X));
            }

            ((Image)sender).Source = bs.FavoriteImage;
            // The in-memory property is updated at once, so refreshList below sees the change even
            // though the save is not awaited.
            Xamarin.Forms.Application.Current.Properties["favorites"] = JsonConvert.SerializeObject(favorites);
            Xamarin.Forms.Application.Current.SavePropertiesAsync();

            //Refresh the lists
            refreshList();
        }

        /// <summary>
        /// Refresh lists
        /// </summary>
        private void refreshList()
        {
            // Any failure while reading or binding shows one generic alert. Lists bound before the
            // failure stay as bound.
            try
            {
                //FEATURE 1 — Display favorites stops
                List<BusStop> favoritesList = new List<BusStop>();
                List<string> retFavoritesList = JsonConvert.DeserializeObject<List<string>>((string)Xamarin.Forms.Application.Current.Properties["favorites"]);

                // Favourites follow the StopList order.
                foreach (BusStop i in BusStops.Instance.StopList)
                {
                    if (retFavoritesList.Contains(i.ShortName))
                        favoritesList.Add(i);
                }

                //FEATURE 2 — Close To Me
                List<BusStop> closeToMeList = BusStops.Instance.StopList.Take(3).ToList();

                //FEATURE 3 — Your Recents
                List<BusStop> recentsList = new List<BusStop>();
                // Recents are stored the same way as favourites, under "recents", and keep their
                // saved order.
                string[] recents = JsonConvert.DeserializeObject<List<string>>((string)Xamarin.Forms.Application.Current.Properties["recents"]).ToArray();
                
                foreach (string i in recents)
                {
                    recentsList.Add(BusStops.Instance.GetBusStopByShortName(i));
                }

                //Bind lists with XAML
                favoriteList.ItemsSource = favoritesList;
                // This is just the first three stops of StopList; no location is used.
                closeList.ItemsSource = closeToMeList;
                recentList.ItemsSource = recentsList;

                //Fix some UI divergence... favoriteList is boring, because it increment based on the number of temporary childs
                favoriteList.HeightRequest = favoriteList.RowHeight * favoritesList.Count;
            }
            catch (Exception)
            {
                DisplayAlert("Erreur", "Erreur lors du chargement des listes.", "OK");
            }
            // Layout is refreshed even after an error.
            UpdateChildrenLayout();
        }

        /// <summary>
        /// Fetches a new page in the parent (from Back_Button)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Back_Pressed(object sender, EventArgs e)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            // Same return as selecting an item, but no ItemSelected event is raised.
            await Navigation.PopAsync();
        }
    }
}
