/*
 * Flat approximation of the distance in metres between two points given in degrees, treating Y as
 * latitude and scaling the X difference by its cosine. Any zero coordinate returns
 * double.MaxValue; a Y difference of 0.01° alone gives about 1113 m.
 */
using System;

namespace SyroLio.Mobile.Core
{
    public static class DistanceHelper
    {
        private const double D2R = Math.PI/180;
        private const double A_WGS84 = 6378137.0;

        public static double ComputeDistance(double fX1, double fY1, double fX2, double fY2)
        {
            if (fX1 == 0 || fY1 == 0 || fX2 == 0 || fY2 == 0)
                return double.MaxValue;

            double fCorrLatitude = Math.Cos(fY1*D2R);
            double fA = A_WGS84*fCorrLatitude;
            double DIST_SUR_X = (fX2 - fX1)*D2R*fA;
            double DIST_SUR_Y = (fY2 - fY1)*D2R*A_WGS84;

            return Math.Sqrt(Math.Pow(DIST_SUR_X, 2) + Math.Pow(DIST_SUR_Y, 2));
        }
    }
}
