/*
 * Groups the embedded system's reported status: antenna, GPS state, satellite code and count, and
 * current alarm state and value.
 */
namespace SyroLio.Core.Pcl
{
    /// <summary>
    /// Etat du système embarqué
    /// </summary>
    public class EmbeddedInfo
    {
        public AntennaState AntennaState;
        public GPSState GPSState;
        public GPSSatellites GPSSatellites;
        public int NbSatellites;
        public AlarmState AlarmState;
        public AlarmValue AlarmValue;
    }
}
