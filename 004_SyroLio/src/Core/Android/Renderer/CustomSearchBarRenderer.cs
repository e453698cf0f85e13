/*
 * Android renderer, registered for the CustomSearchBar element, that keeps the native search field
 * expanded and hides its magnifier icon.
 */
using SyroLio.Core.Android.Renderer;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SyroLio.Mobile.Customs.Implementation.CustomSearchBar), typeof(CustomSearchBarRenderer))]

namespace SyroLio.Core.Android.Renderer
{
    class CustomSearchBarRenderer : SearchBarRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.SearchBar> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                var searchView = Control;
                // Setting Iconified and then SetIconifiedByDefault(false) makes the field show
                // expanded instead of as a collapsed icon.
                searchView.Iconified = true;
                searchView.SetIconifiedByDefault(false);
                var closeBtnId = Context.Resources.GetIdentifier("android:id/search_mag_icon", null, null);
                var closeBtn = searchView.FindViewById(closeBtnId);
                closeBtn.Visibility = global::Android.Views.ViewStates.Gone;
                // A zero width and height also remove the space the hidden icon would otherwise
                // still take in the layout.
                closeBtn.LayoutParameters = new LinearLayout.LayoutParams(0, 0);
            }
        }
    }
}
