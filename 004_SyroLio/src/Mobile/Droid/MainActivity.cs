/*
 * Android launch activity: it initializes Xamarin.Forms and maps, gives App the Android
 * connectivity and process helpers, and then loads App with an HTTP client and server settings.
 */
using System;
using System.Net.Http;
using Android.App;
using Android.Content.PM;
using Android.OS;
using SyroLio.Core.Android.Renderer;
using SyroLio.Core.Android.Process;
using SyroLio.Core.Android.Connectivity;
using Xamarin.Forms;
using Xamarin.Android.Net;

namespace SyroLio.Mobile.Droid
{
    [Activity(MainLauncher = true, Theme = "@android:style/Theme.Holo.Light", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Forms.Init(this, bundle);
            Xamarin.FormsMaps.Init(this, bundle);
            // The helpers go to App before LoadApplication creates the App instance.
            App.Init(new ConnectivityHelper(), new ProcessAppHelper());
            // The HttpClient uses the Android native handler with a 30-second timeout.
            LoadApplication(new App(new HttpClient(new AndroidClientHandler()) { Timeout = new TimeSpan(0,0,30) },"eventserver.example", 8117, "Selrirex", "http://www.transit-operator.example"));
        }
    }
}
