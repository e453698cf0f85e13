/*
 * Closes the app by casting the Forms context to an Android Activity and finishing it.
 */
using SyroLio.Mobile.Customs.Interface;
using Xamarin.Forms;

namespace SyroLio.Core.Android.Process
{
    public class ProcessAppHelper : IProcessAppHelper
    {
        public void CloseApp()
        {
            var activity = Forms.Context as global::Android.App.Activity;
            activity.Finish();
        }
    }
}
