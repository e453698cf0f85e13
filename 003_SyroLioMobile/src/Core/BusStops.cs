/*
 * Keeps the stop list shared through BusStops.Instance and fills it from a JSON array of stop
 * records given as text, a stream or a parsed list. Each path ends in the list overload, which
 * merges records with the same normalized name. Lookups scan the list in order, and SortByDistance
 * reorders it around a position. Message pairs a text with a colour picked from its MsgType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SyroLio.Mobile.Core
{
    public class BusStops
    {
        public readonly List<BusStop> StopList = new List<BusStop>();

        public class BusStopSerialisableArg
        {
            public BusStopSerialisableArg()
            {
            }

            public BusStopSerialisableArg(string shortName, string name, double x, double y)
            {
                ShortName = shortName;
                Name = name;
                X = x;
                Y = y;
            }

            public string ShortName { get; set; }
            public string Name { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
        }

        public void Load(string input)
        {
            using (var stream = GenerateStreamFromString(input))
            {
                this.Load(stream);
            }
        }
        
        public void Load(Stream input)
        {
            using (var reader = new StreamReader(input))
            {
                Load(JsonConvert.DeserializeObject<List<BusStopSerialisableArg>>(reader.ReadToEnd()));
            }
        }

        /// <summary>
        /// Normalizes the query like the stored names, then compares ignoring case; returns the
        /// first match or null.
        /// </summary>
        public BusStop GetBusStopByName(string name)
        {
            string n = BusStop.NormalizeStopName(name);
            foreach (BusStop bs in StopList)
                if (bs.Name.Equals(n, StringComparison.CurrentCultureIgnoreCase))
                    return bs;
            return null;
        }


        public BusStop GetBusStopByShortName(string shortname)
        {
            foreach (BusStop bs in StopList)
                if (bs.ShortNames.Contains(shortname))
                    return bs;

            return null;
        }

        /// <summary>
        /// Stops with Y at 0 are not measured and keep their previous distance; List.Sort then
        /// orders by CompareTo, nearest first.
        /// </summary>
        public void SortByDistance(double x, double y)
        {
            foreach (BusStop bs in StopList)
            {
                if (bs.Y!=0)
                    bs.CalcDistance(x, y);
            }

            StopList.Sort();
        }

        /// <summary>
        /// A record whose normalized name already exists only adds its short name, and the first
        /// record's coordinates are kept. The list is appended to, so loading the same data twice
        /// keeps one stop per name but repeats its short names.
        /// </summary>
        internal void Load(List<BusStopSerialisableArg> poilist)
        {
            foreach (BusStopSerialisableArg busStop in poilist)
            {
                double lat = busStop.X;
                double lon = busStop.Y;
                string name = busStop.Name;
                string shortname = busStop.ShortName;

                BusStop st = GetBusStopByName(name);
                if (st == null)
                {
                    st = new BusStop(name) { X = lat, Y = lon };
                    st.ShortNames.Add(shortname);

                    StopList.Add(st);
                }
                else
                {
                    st.ShortNames.Add(shortname);
                }
            }
        }

        /// <summary>
        /// The stream is rewound after writing so the reader starts at the beginning; the writer is
        /// not disposed, since disposing it would close the stream.
        /// </summary>
        private static Stream GenerateStreamFromString(string s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream, System.Text.Encoding.UTF8);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Created on first access.
        /// </summary>
        private static BusStops _instance;

        public static BusStops Instance
        {
            get
            {
                return _instance ?? (_instance = new BusStops());
            }
        }
    }
    public class Message
    {
        public string MsgTxt { get; set; }
        public Xamarin.Forms.Color MsgColor { get; set; }

        /// <summary>
        /// Unlisted MsgType values fall back to black.
        /// </summary>
        public Message(string msgTxt, MsgType msgType)
        {
            MsgTxt = msgTxt;
            switch (msgType)
            {
                case MsgType.Information: MsgColor = Xamarin.Forms.Color.Blue; break;
                case MsgType.Avertissement: MsgColor = Xamarin.Forms.Color.DarkOrange; break;
                case MsgType.Erreur: MsgColor = Xamarin.Forms.Color.Red; break;
                default: MsgColor = Xamarin.Forms.Color.Black; break;
            }
        }
    }


}
