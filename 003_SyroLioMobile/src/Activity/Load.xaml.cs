/*
 * Start-up screen: it waits until the device is online and location has been checked, brings the
 * locally stored stop data up to date, then replaces the main page. UpdateAndRunAsync runs from
 * OnAppearing and loops over the connectivity prompts. It then compares the stored data version
 * with the server's for the city of TripRequest.Instance, and when the server is newer it
 * downloads stops and line pictograms into DataStorageService. Finally it fills BusStops.Instance
 * from poi.json and installs the main page. Any failure shows a French alert and leaves this page
 * in place.
 */
using SyroLio.Embedded.Shared.Pcl;
using SyroLio.Mobile.Core;
using SyroLio.Mobile.Customs.Implementation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SyroLio.Mobile.Activity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Load : ContentPage
    {
        /// <summary>
        /// The TripRequest constructor makes itself TripRequest.Instance, which the start-up code
        /// reads later for the city.
        /// </summary>
        public Load(HttpClient httpClient, string url, int port, string city, string clientUrl)
        {
            DataManager.HttpClient = httpClient;
            TripRequest t = new TripRequest(url,port,city, clientUrl);
            
            InitializeComponent();
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); 
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            UpdateAndRunAsync();
        }

        /// <summary>
        /// Returns true only once the main page is installed. While App reports the app as
        /// sleeping, the loop just polls every 200 ms, so no dialog opens in the background.
        /// </summary>
        private async Task<bool> UpdateAndRunAsync()
        {
            bool isConnected = false;
            bool isLocated = false;
            bool forceLocated = false;
            while (!(isConnected & isLocated))
            {
                isConnected = App.ConnectivityHelper.IsOnline();
                // forceLocated makes one location prompt enough: whatever the answer, the next
                // pass counts as located, so with a connection the loop ends.
                isLocated = App.ConnectivityHelper.IsLocated() || forceLocated;

                if (!App.GetSleepingAppInfo())
                {
                    if (!isConnected)
                    {
                        // Yes opens the Wi-Fi settings and checks again after 3 s; No shows the
                        // quitting notice, which asks ProcessHelper to close the app.
                        if (await OnConnectionAlertYesNoClicked())
                        {
                            App.ConnectivityHelper.ActionWifiSettings();
                            await Task.Delay(3000); // Let the user finish the Wifi setup
                        }
                        else
                            await OnAlertQuittingApp();
                    }
                    else if (!isLocated)
                    {
                        if (await OnLocationAlertYesNoClicked())
                        {
                            App.ConnectivityHelper.ActionLocationSettings();
                            await Task.Delay(3000); // Let the user finish the Localisation setup
                        }

                        // Break the loop to finally run the app, even if not located.
                        forceLocated = true;
                    }
                }
                else
                {
                    await Task.Delay(200); // Let the app wake up nicely
                }
            }

            // The outer handler covers the local version read and the loading of poi.json; the
            // inner one covers the server check and every download.
            try
            {
                loadingInfo.Text = "Initialisation ...";

                int localVersion = await DataManager.GetLocalVersionAsync();

                try
                {
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("dayVersionChecked"))
                    {
                        Xamarin.Forms.Application.Current.Properties["dayVersionChecked"].ToString();
                    }

                    loadingInfo.Text = "Vérification des horaires ...";
                    // A failure in the inner block, including this version query, ends start-up
                    // with an alert, so the stored poi.json is not read.
                    int remoteVersion = await DataManager.GetVersionAsync(TripRequest.Instance.City);

                    // Local 3 and remote 4 fetches everything; equal versions go straight to
                    // saving the check date.
                    if (remoteVersion > localVersion)
                    {
                        bool downloadok = true;
                        loadingInfo.Text = "Chargement des horaires (1/2) ...";
                        // The old file is removed before the fetch, so a failed fetch leaves no
                        // poi.json behind.
                        if (await DataStorageService.FileExists("poi.json"))
                        {
                            await DataStorageService.Remove("poi.json");
                        }

                        string jsonstring = await DataManager.GetPoiAsJsonAsync(TripRequest.Instance.City);
                        if (string.IsNullOrEmpty(jsonstring))
                        {
                            throw new Exception();
                        }

                        await DataStorageService.SaveData("poi.json", jsonstring);

                        // A missing file after saving clears downloadok instead of throwing, so
                        // the pictograms are still fetched before the failure is reported.
                        if (!await DataStorageService.FileExists("poi.json"))
                            downloadok = false;


                        loadingInfo.Text = "Chargement des horaires (2/2) ...";
                        List<string> pictolist = await DataManager.GetPictoList(TripRequest.Instance.City);

                        int count = 0;
                        // With 5 names the label runs from (1/5) to (5/5); an empty stream aborts
                        // the whole update.
                        foreach (string picto in pictolist)
                        {
                            count++;
                            loadingInfo.Text = "Chargement des lignes (" + count + "/" + pictolist.Count + ") ...";

                            if (await DataStorageService.FileExists(picto))
                            {
                                await DataStorageService.Remove(picto);
                            }
                            
                            var pictostream = await DataManager.GetPictoLine(TripRequest.Instance.City, picto);

                            if (pictostream.Length == 0)
                            {
                                throw new Exception();
                            }

                            await DataStorageService.SaveFile(picto, pictostream);

                            if (!await DataStorageService.FileExists(picto))
                                downloadok = false;
                        }

                        // version.json changes only when every file is present, so after a partial
                        // download the next start compares against the old version again.
                        if (downloadok)
                        {
                            loadingInfo.Text = "";
                            await DataStorageService.SaveData("version.json", JsonConvert.SerializeObject(remoteVersion));
                        }
                        else
                            throw new Exception();
                    }

                    // Saved after each successful check, whether or not anything was downloaded.
                    Xamarin.Forms.Application.Current.Properties["dayVersionChecked"] = DateTime.Today.ToString();
                    await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                }
                catch (Exception e)
                {
                    await DisplayAlert("Erreur", "Impossible de télécharger la dernière version des données.", "OK");
                    return false;
                }

                // Reads poi.json as it stands now, freshly saved or from an earlier run;
                // BusStops.Load appends to the shared list.
                List<BusStops.BusStopSerialisableArg> poilist = JsonConvert.DeserializeObject<List<BusStops.BusStopSerialisableArg>>(await DataStorageService.GetData("poi.json"));
                BusStops.Instance.Load(poilist);
                // App.OnSleep and OnResume test MainPage's type name, so once this NavigationPage
                // is in place they drive the main page timers instead of the sleeping flag.
                Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new MainPage());
            }
            catch (Exception e)
            {
                await DisplayAlert("Erreur", "Impossible de lire les horaires, merci de réessayer ultérieurement.", "OK");
                return false;
            }

            return true;
        }


        async Task<bool> OnConnectionAlertYesNoClicked()
        {
            return await DisplayAlert("Aucune connexion internet",
                "Voulez-vous activer le wifi ?",
                 "Oui", "Non");
        }

        async Task<bool> OnLocationAlertYesNoClicked()
        {
            return await DisplayAlert("Service de localisation désactivé",
                "Voulez-vous activer le service de localisation ?",
                 "Oui", "Non");
        }

        async Task<bool> OnAlertQuittingApp()
        {
            await DisplayAlert("Connexion requise",
                "Afin de fonctionner normalement, cette application nécessite que la connexion de données soit activée.",
                "OK");
            App.ProcessHelper.CloseApp();
            return true;
        }
    }
}
