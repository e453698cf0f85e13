/*
 * A SearchBar subclass with no added members, giving a type of its own.
 */
using Xamarin.Forms;

namespace SyroLio.Mobile.Customs.Implementation
{
    public class CustomSearchBar : SearchBar
    {
        public CustomSearchBar()
        {
        }
    }
}
