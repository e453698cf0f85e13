/*
 * A bus stop with its coordinates, short names and a distance from the last position passed to
 * CalcDistance. Names go through NormalizeStopName when set, and CompareTo orders stops by that
 * distance, which is how BusStops sorts its list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyroLio.Mobile.Core
{
    [DataContract]
    public class BusStop : System.IComparable<BusStop>
    {
        [DataMember]
        public double X;

        [DataMember]
        public double Y;
        public readonly List<string> Lines = new List<string>();

        [DataMember]
        public readonly List<string> ShortNames = new List<string>();

        private string _name;
        /// <summary>
        /// double.MaxValue marks an unknown distance: it shows as N/A and sorts after every
        /// measured stop.
        /// </summary>
        private double _distance = double.MaxValue;

        public BusStop(string name)
        {
            Name = name;
        }       
        public string ShortName
        {
            get { return ShortNames.Count > 0 ? ShortNames[0] : ""; }
        }
        public string FavoriteImage { get => (IsFavorite) ? "Favorite.png" : "FavoriteNO.png"; }
        public bool IsFavorite { get; set; }

        [DataMember]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = NormalizeStopName(value);
            }
        }

        /// <summary>
        /// 850 gives 850 m and 1234 gives 1.2 km, with separators from the current culture.
        /// </summary>
        public string Distance_HR
        {
            get
            {
                if (_distance == double.MaxValue)
                {
                    return "N/A";
                }
                else if (_distance < 1000)
                {
                    return string.Format("{0:N0} m", _distance);
                }
                else
                {
                    return string.Format("{0:N1} km", _distance / 1000);
                }
            }
        }

        public int CompareTo(BusStop bs)
        {
            return _distance.CompareTo(bs._distance);
        }

        /// <summary>
        /// Apostrophes become spaces. Each letter after a space, dot, comma, hyphen or semicolon is
        /// upper-cased and the rest lower-cased, except the first character, which is kept as is. A
        /// few short words are then lowered, so RUE DE L'EGLISE becomes Rue de l Eglise.
        /// </summary>
        public static string NormalizeStopName(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            value = value.Replace("'", " ");
            string str = value.Substring(0, 1);
            for (int i = 1; i < value.Length; i++)
            {
                if (IsSeparator(value[i - 1]))
                {
                    str += value[i].ToString().ToUpper();
                }
                else
                {
                    str += value[i].ToString().ToLower();
                }
            }

            str = str.Replace(" De ", " de ");
            str = str.Replace(" Des ", " des ");
            str = str.Replace(" Du ", " du ");
            str = str.Replace(" En ", " en ");
            str = str.Replace(" L ", " l ");

            return str;
        }

        /// <summary>
        /// A zero in either coordinate counts as no position, matching DistanceHelper.
        /// </summary>
        public bool IsValid()
        {
            return X != 0 && Y != 0;
        }

        internal void CalcDistance(double x, double y)
        {
            _distance = DistanceHelper.ComputeDistance(x, y, X, Y);
        }

        static bool IsSeparator(char p)
        {
            return p == ' ' || p == '.' || p == ',' || p == '-' || p == ';';
        }
    }
}
