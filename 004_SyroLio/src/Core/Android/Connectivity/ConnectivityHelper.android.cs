/*
 * Answers Android-side questions about network and GPS availability and opens the matching system
 * settings screens, behind the IConnectivityHelper interface. Each call asks the system service
 * afresh from the application context, and nothing is kept between calls.
 */
using Xamarin.Forms;
using Android.Net;
using SyroLio.Mobile.Customs.Interface;

namespace SyroLio.Core.Android.Connectivity
{
    public class ConnectivityHelper : IConnectivityHelper
    {
        public bool IsOnline()
        {
            var cm = (ConnectivityManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.ConnectivityService);
            NetworkInfo activeNetwork = cm.ActiveNetworkInfo;

            // Return If we have an internal connectivity
            var bOutput = false;
            // ActiveNetworkInfo is null when no network is active, so in that case the result
            // stays false instead of the call throwing.
            if (activeNetwork != null)
                bOutput = activeNetwork.IsConnected;
            // Return if connected to the internet
            return bOutput;
        }

        public void ActionWifiSettings()
        {
            Forms.Context.StartActivity(new global::Android.Content.Intent(global::Android.Provider.Settings.ActionWifiSettings));
        }

        /// <summary>
        /// Only the GPS provider is checked, so a device that can locate itself through network
        /// providers alone still reports false.
        /// </summary>
        public bool IsLocated()
        {
            var cm = (global::Android.Locations.LocationManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.LocationService);
            return cm.IsProviderEnabled(global::Android.Locations.LocationManager.GpsProvider);

        }

        public void ActionLocationSettings()
        {
            Forms.Context.StartActivity(new global::Android.Content.Intent(global::Android.Provider.Settings.ActionLocationSourceSettings));
        }
    }
}
