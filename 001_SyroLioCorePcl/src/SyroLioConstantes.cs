namespace SyroLio.Core.Pcl
{
    /// <summary>
    /// Class contenant les constantes de l'application
    /// </summary>
    public static class SyroLioConstantes
    {
        #region Status Point GTFS

        // Pas atteint
        public const short POINT_STATUS_NOTTOUCHED = 0;

        // Premier entré dans le point GTFS
        public const short POINT_STATUS_ENTRY = 1;
    
        // Premier arrêt
        public const short POINT_STATUS_STOPIN = 2;
    
        // Première sortie de point
        public const short POINT_STATUS_DONE = 3;

        // Time out GTFS
        public const short POINT_STATUS_TIMEOUT = 10;

        // Hors Itinéraire
        public const short POINT_STATUS_HORS_ITI = 11;

        #endregion

        // Mode défaut de haut-parleur
        public const short INT_SOUND_MODE_NONE = 0x00;

        // Mode Point de service
        public const short INT_SOUND_MODE_POI = 0x01;

        // Mode Etape
        public const short INT_SOUND_MODE_VIA = 0x02;

        // MODE POI + VIA
        public const short INT_SOUND_MODE_MUTE = 0x03;

        /// <summary>
        /// These two fields are static but not const or readonly, so any code can change them at
        /// run time for the whole process.
        /// </summary>
        public static int DUMMY_DRIVER_ID = 9999;

        /// <summary>
        /// ID d'un bloc non assigné
        /// </summary>
        public static int UNASSIGNED_BLOCK = 0;
    }
}
