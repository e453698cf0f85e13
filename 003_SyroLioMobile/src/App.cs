/*
 * Application root: the constructor shows the Load page, and static members expose the platform
 * helpers and a sleeping flag to it. OnSleep and OnResume tell the two states apart by the name of
 * MainPage's type. With the NavigationPage they stop or restart MainPage's static timers and GPS;
 * with Load they set or clear the flag that Load polls.
 */
using SyroLio.Mobile.Activity;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using SyroLio.Mobile.Customs.Interface;
using SyroLio.Mobile.Core;
using SyroLio.Embedded.Shared.Pcl;
using Newtonsoft.Json;

namespace SyroLio.Mobile
{
    public class App : Application
    {
        /// <summary>
        /// Both helpers stay null until Init runs, and Load's start-up loop reads them, so Init has
        /// to be called before that page appears.
        /// </summary>
        public static IConnectivityHelper ConnectivityHelper { get; private set; }
        public static IProcessAppHelper ProcessHelper { get;private set; }
        static bool appIsSleeping;
        public App(HttpClient httpClient, string url, int port, string city, string clientUrl)
        {            
            MainPage = new Load(httpClient,url,port,city, clientUrl);
        }

        public static void Init(IConnectivityHelper platformSpecificConnectivityHelper, IProcessAppHelper platformSpecificProcessHelper)
        {
            ConnectivityHelper = platformSpecificConnectivityHelper;
            ProcessHelper = platformSpecificProcessHelper;
        }

        public static bool GetSleepingAppInfo()
        {
            return appIsSleeping;
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            if (Xamarin.Forms.Application.Current.MainPage.GetType().Name == "NavigationPage")
            {

                SyroLio.Mobile.Activity.MainPage.StopTimer();
                SyroLio.Mobile.Activity.MainPage.StopGPS();
                SyroLio.Mobile.Activity.MainPage.StopBusPosTimer();
                return;
            }

            if (Xamarin.Forms.Application.Current.MainPage.GetType().Name == "Load")
            {
                appIsSleeping = true;
            }
        }

        /// <summary>
        /// Besides restarting the timers and GPS, resuming also requests the trip list and bus
        /// position at once.
        /// </summary>
        protected override void OnResume()
        {
            if (Xamarin.Forms.Application.Current.MainPage.GetType().Name == "NavigationPage")
            {
                SyroLio.Mobile.Activity.MainPage.StartTimer();
                SyroLio.Mobile.Activity.MainPage.StartGPS();
                SyroLio.Mobile.Activity.MainPage.StartBusPosTimer();
                SyroLio.Mobile.Activity.MainPage.GetTrip();
                SyroLio.Mobile.Activity.MainPage.GetBusPosition();
                return;
            }
            if (Xamarin.Forms.Application.Current.MainPage.GetType().Name == "Load")
            {
                appIsSleeping = false;
            }
        }
    }
   
}
