/*
 * Approximates the distance in metres between two points given as longitude X and latitude Y in
 * degrees, using the WGS84 equatorial radius and scaling longitude by the cosine of the first
 * latitude.
 */
using System;

namespace SyroLio.Core.Pcl
{
    public static class DistanceHelper
    {
        #region Private Const

        private const double D2R = 0.017453292519943295;
        private const double A_WGS84 = 6378137.0;

        #endregion

        #region Public Statics

        public static double ComputeDistance(double fX1, double fY1, double fX2, double fY2)
        {
            double fAms1 = 0;
            double t1 = 0;
            double t2 = 0;

            // Any coordinate exactly zero counts as missing and yields Double.MaxValue, so such a
            // point compares as the farthest possible.
            if (fX1 == 0 || fY1 == 0 || fX2 == 0 || fY2 == 0)
            {
                return Double.MaxValue;
            }

            fAms1 = Math.Cos(fY1 * D2R);
            t1 = A_WGS84 * fAms1;

            double dlonRad = (fX2 - fX1) * D2R;   // dlon en rad
            t1 = dlonRad * t1;           // dlon en métres
            t2 = (fY2 - fY1) * D2R * A_WGS84;     // dlat en métres

            return Math.Sqrt(Math.Pow(t1, 2) + Math.Pow(t2, 2));
        }
        #endregion
    }
}
