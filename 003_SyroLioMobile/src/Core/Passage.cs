/*
 * One upcoming departure at a stop, with properties shaped for display: the line pictogram file
 * name, a text size from the line label's length and a relative time. A trimmed label of two
 * characters or fewer gets Medium, and longer labels get Small.
 */
using SyroLio.Core.Pcl;
using System;

namespace SyroLio.Mobile.Core
{
    public class Passage
    {
        public Passage()
        {
        }

        public Passage(string line, string desc, DateTime horaire, int busID, BusCapacityEnum busCapacity)
        {
            Line = line;
            // Line A1 maps to La1.png; a null line throws here.
            ImageLine = "L" + line.ToLower() + ".png";
            Desc = desc;
            Horaire = horaire;
            BusID = busID;
            BusCapacity = busCapacity;
        }

        public string Line {get; set;}
        public string ImageLine {get; set;}
        public string LineTextSize {
            get
            {
                if (Line.Trim().Length <= 2)
                    return "Medium";

                return "Small";
            }
        }

        public string Desc {get; set;}
        public DateTime Horaire {get; set;}
        public int BusID { get; set; }
        public string BusTrackingImg { get; set;}
        public string CovidImg { get; set; }
        public BusCapacityEnum BusCapacity { get; set; }

        /// <summary>
        /// DateTime.MinValue shows nothing. A departure more than 20 minutes away shows the clock
        /// time, and one more than a minute away shows the rounded minutes (7.6 gives 8 mn).
        /// Anything nearer or already past shows Imm.
        /// </summary>
        public string Horaire_HR
        {
            get
            {
                if (Horaire == DateTime.MinValue)
                {
                    return "";
                }

                TimeSpan ts = Horaire - DateTime.Now;
                if (ts > TimeSpan.FromMinutes(20))
                {
                    return Horaire.ToString("HH:mm");
                }
                else if (ts > TimeSpan.FromMinutes(1))
                {
                    return ((int)Math.Round(ts.TotalMinutes)).ToString() + " mn";
                }
                else
                {
                    return "Imm.";
                }
            }
        }
        public override string ToString()
        {
                return string.Format("{0}|{1}|{2}", Line, Desc, Horaire);
        }
    }
}
