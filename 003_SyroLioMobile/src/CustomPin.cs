/*
 * Links a map Pin to an identifier, a favourite flag and a list of line names.
 */
using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace SyroLio.Mobile
{
    public class CustomPin
    {
        public Pin Pin { get; set; }
        public string Id { get; set; }
        public bool IsFavorite { get; set; }
        public List<string> Lines { get; set; }
    }
}
