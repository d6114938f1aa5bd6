namespace WelnoTor
{
    //class for conversion between coordinate systems used i Worldmapper 
    //Geoconvert convert geography coords to UTM and vice versa
    //geography:
    //r is radius of the  earth
    //latitudinal coordinates : N(north),S(south) from  the equator originating in to the poles
    // from  -90.0  to 90.0
    //longitudinal coordinates : W(west),E(east) from the Royal observatory in Greenwich to the East and West
    // -180.0 to 180.0
    //UTM:
    //this coordinate system has 60 coordinate systems originating in the equator
    //and crossing the earth with 6 degree longitude
    //therefore values are :  from 0-1000 km to 1000 km respectively for E and W
    //northing values from 0 to 10 000 000
    //there are 60 zones so UTM zone number is needed along with N E coords
    public partial class CoordConvert
    {

        /// <summary>
        /// current UTM zone
        /// all things computed concern this zone
        /// </summary>
        public static int CurrentUTMZone
        {
            get
            {
                return currentUTMZone;
            }
            set
            {
                currentUTMZone = value;
            }
        }

        /// <summary>
        /// converts geographic to UTM coordinates
        /// </summary>
        /// <param name="p">
        /// Geographical cordinates of a point </param>
        /// <returns>
        /// UTM coordinates </returns>
        public static Point3D geoToUTM(Point3D p, int zone)
        {
            Point2D res =
                geoToUTM(new Point2D(p.X, p.Y), zone);
            return new Point3D(res.X, res.Y, p.Z);
        }

        /// <summary>
        /// counting number of  UTM zone from  geocoords
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static int getZoneFromGeo(Point3D p)
        {
            //longitude along ecuator divided  by 6  thus number of  zone
            //+180 cause longitude is from -180 to 180; 180 itself stays in the last zone, 60
            return System.Math.Min((((int)(p.X + 180)) / 6) + 1, 60);
        }


        public static int getZoneFromGeo(Point2D p)
        {
            //longitude along ecuator divided  by 6  thus number of  zone
            //+180 cause longitude is from -180 to 180; 180 itself stays in the last zone, 60
            return System.Math.Min((((int)(p.X + 180)) / 6) + 1, 60);
        }

        /// <summary>
        /// Inverse of geoToUTM. Z is copied through unchanged.
        /// </summary>
        public static Point3D UTMToGeo(Point3D p, int zone)
        {
            Point2D res =
                UTMToGeo(new Point2D(p.X, p.Y), zone);
            return new Point3D(res.X, res.Y, p.Z);
        }


        private static int currentUTMZone = 0;
    }
}
