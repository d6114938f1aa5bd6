using System;
using System.Globalization;
using WelnoTor;

// A longitude/latitude point to UTM and back, and its quad tile on a world box.
// usage: WelnoTorExample.exe <longitude> <latitude> [level]
class Program
{
    static void Main(string[] args)
    {
        Point2D geo = new Point2D(double.Parse(args[0], CultureInfo.InvariantCulture), double.Parse(args[1], CultureInfo.InvariantCulture));
        int level = args.Length > 2 ? int.Parse(args[2]) : 8;
        int zone = CoordConvert.getZoneFromGeo(geo);
        Point2D utm = CoordConvert.geoToUTM(geo, zone);
        Console.WriteLine("geo {0} -> UTM zone {1}: {2:F1} E {3:F1} N", geo, zone, utm.X, utm.Y);
        Console.WriteLine("back -> geo {0}", CoordConvert.UTMToGeo(utm, zone));

        Box2D world = new Box2D(new Point2D(-180, -90), new Point2D(180, 90));
        QuadTile64 tile = QuadTile64.getSet(world, geo, level);
        Box2D box = QuadTile64.getBBox(world, tile);
        Console.WriteLine("level {0} tile 0x{1:X16}: {2} .. {3}", level, tile.getUInt(), box.Min, box.Max);
    }
}
