using System;

namespace WelnoTor
{
    //the UTM projection itself: transverse Mercator on the WGS84 ellipsoid
    //points are (X = longitude, Y = latitude) in degrees and (X = easting, Y = northing) in metres
    //southern latitudes give negative northings, so that UTMToGeo needs no hemisphere
    public partial class CoordConvert
    {
        private const double A = 6378137.0;
        private const double F = 1.0 / 298.257223563;
        private const double K0 = 0.9996;
        /// <summary>
        /// Puts the central meridian at 500000 m, so eastings within a zone stay positive.
        /// </summary>
        private const double FalseEasting = 500000.0;
        /// <summary>
        /// First eccentricity squared, about 0.00669; EP2 below is the second, about 0.00674.
        /// </summary>
        private static readonly double E2 = F * (2.0 - F);
        private static readonly double EP2 = E2 / (1.0 - E2);

        private static double centralMeridian(int zone)
        {
            // Zone 1 is centred on -177 degrees and zone 32 on 31*6 - 180 + 3 = 9 degrees.
            return (zone - 1) * 6.0 - 180.0 + 3.0;
        }

        //meridian arc length from the equator to latitude phi (radians)
        private static double meridianArc(double phi)
        {
            double e4 = E2 * E2, e6 = e4 * E2;
            // The series is cut off after the e^6 terms.
            return A * ((1.0 - E2 / 4.0 - 3.0 * e4 / 64.0 - 5.0 * e6 / 256.0) * phi
                - (3.0 * E2 / 8.0 + 3.0 * e4 / 32.0 + 45.0 * e6 / 1024.0) * Math.Sin(2.0 * phi)
                + (15.0 * e4 / 256.0 + 45.0 * e6 / 1024.0) * Math.Sin(4.0 * phi)
                - (35.0 * e6 / 3072.0) * Math.Sin(6.0 * phi));
        }

        /// <summary>
        /// The zone is not checked against the longitude; accuracy falls with the distance from its
        /// central meridian.
        /// </summary>
        public static Point2D geoToUTM(Point2D p, int zone)
        {
            double phi = p.Y * Math.PI / 180.0;
            double sin = Math.Sin(phi), cos = Math.Cos(phi), tan = Math.Tan(phi);
            double n = A / Math.Sqrt(1.0 - E2 * sin * sin);
            double t = tan * tan;
            double c = EP2 * cos * cos;
            // The longitude offset from the central meridian, in radians, scaled by cos(latitude).
            double a = cos * (p.X - centralMeridian(zone)) * Math.PI / 180.0;

            double easting = K0 * n * (a + (1.0 - t + c) * Math.Pow(a, 3) / 6.0
                + (5.0 - 18.0 * t + t * t + 72.0 * c - 58.0 * EP2) * Math.Pow(a, 5) / 120.0) + FalseEasting;
            double northing = K0 * (meridianArc(phi) + n * tan * (a * a / 2.0
                + (5.0 - t + 9.0 * c + 4.0 * c * c) * Math.Pow(a, 4) / 24.0
                + (61.0 - 58.0 * t + t * t + 600.0 * c - 330.0 * EP2) * Math.Pow(a, 6) / 720.0));
            return new Point2D(easting, northing);
        }

        public static Point2D UTMToGeo(Point2D p, int zone)
        {
            double e4 = E2 * E2, e6 = e4 * E2;
            double e1 = (1.0 - Math.Sqrt(1.0 - E2)) / (1.0 + Math.Sqrt(1.0 - E2));
            // The K0 scale is undone first; the divisor is meridianArc's leading coefficient,
            // which keeps this the inverse of geoToUTM.
            double mu = p.Y / K0 / (A * (1.0 - E2 / 4.0 - 3.0 * e4 / 64.0 - 5.0 * e6 / 256.0));
            // The footpoint latitude, whose meridian arc equals the northing.
            double phi1 = mu + (3.0 * e1 / 2.0 - 27.0 * Math.Pow(e1, 3) / 32.0) * Math.Sin(2.0 * mu)
                + (21.0 * e1 * e1 / 16.0 - 55.0 * Math.Pow(e1, 4) / 32.0) * Math.Sin(4.0 * mu)
                + (151.0 * Math.Pow(e1, 3) / 96.0) * Math.Sin(6.0 * mu)
                + (1097.0 * Math.Pow(e1, 4) / 512.0) * Math.Sin(8.0 * mu);

            double sin = Math.Sin(phi1), cos = Math.Cos(phi1), tan = Math.Tan(phi1);
            double c1 = EP2 * cos * cos;
            double t1 = tan * tan;
            double n1 = A / Math.Sqrt(1.0 - E2 * sin * sin);
            double r1 = A * (1.0 - E2) / Math.Pow(1.0 - E2 * sin * sin, 1.5);
            // The easting offset from the central meridian, with the false easting and K0 removed.
            double d = (p.X - FalseEasting) / (n1 * K0);

            double phi = phi1 - (n1 * tan / r1) * (d * d / 2.0
                - (5.0 + 3.0 * t1 + 10.0 * c1 - 4.0 * c1 * c1 - 9.0 * EP2) * Math.Pow(d, 4) / 24.0
                + (61.0 + 90.0 * t1 + 298.0 * c1 + 45.0 * t1 * t1 - 252.0 * EP2 - 3.0 * c1 * c1) * Math.Pow(d, 6) / 720.0);
            double lambda = (d - (1.0 + 2.0 * t1 + c1) * Math.Pow(d, 3) / 6.0
                + (5.0 - 2.0 * c1 + 28.0 * t1 - 3.0 * c1 * c1 + 8.0 * EP2 + 24.0 * t1 * t1) * Math.Pow(d, 5) / 120.0) / cos;
            // Degrees, longitude first, following the point convention above.
            return new Point2D(centralMeridian(zone) + lambda * 180.0 / Math.PI, phi * 180.0 / Math.PI);
        }
    }
}
