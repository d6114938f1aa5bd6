using System;
using WelnoTor;
using Xunit;

namespace Tests
{
    public class WelnoTorTests
    {
        [Fact]
        public void PointAndVectorArithmetic2D()
        {
            Point2D p = new Point2D(1, 2) + new Vector2D(3, 4);
            Assert.True(p == new Point2D(4, 6));
            Vector2D d = p - new Point2D(1, 2);
            Assert.Equal(5, d.getNorm(), 9);
            Assert.Equal(-2, new Vector2D(1, 0).op_ExclusiveOr(new Vector2D(0, -2)), 9);
            Assert.Equal(11, new Vector2D(1, 2).op_BitwiseOr(new Vector2D(3, 4)), 9);
            Assert.True(Point2D.Min(new Point2D(1, 5), new Point2D(3, 2)) == new Point2D(1, 2));
        }

        [Fact]
        public void PointAndVectorArithmetic3D()
        {
            Vector3D v = new Vector3D(1, 2, 3);
            Point3D moved = v.op_Addition(new Point3D(10, 20, 30));
            Assert.Equal(1, moved.op_Equality(new Point3D(11, 22, 33)));
            Assert.Equal(1, v.getPoint3D().op_Equality(new Point3D(1, 2, 3)));
            Assert.Equal(1, new Vector3D(1, 0, 0).op_ExclusiveOr(new Vector3D(0, 1, 0)).op_Equality(new Vector3D(0, 0, 1)));
            Assert.True(new Point3D(4, 6, 2).op_Implicit() == new Point2D(2, 3));
        }

        [Fact]
        public void BoxContainmentAndOutcodes()
        {
            Box2D box = new Box2D(new Point2D(2, 3), new Point2D(0, 0));
            Assert.Equal(1, box.isContaining(new Point2D(2, 3)));
            Assert.Equal(0, box.isStrictContaining(new Point2D(2, 3)));
            Assert.Equal(0, box.isContaining(new Point2D(2.1, 1)));
            Assert.Equal((int)(Box2D.Outcode.Top | Box2D.Outcode.Right), box.getOutCode(new Point2D(5, 5)));
            Assert.Equal((int)(Box2D.Outcode.Bottom | Box2D.Outcode.Left), box.getOutCode(new Point2D(-1, -1)));
            Assert.Equal(0, box.isDisjunct(new Box2D(new Point2D(2, 3), new Point2D(4, 4))));
            Assert.True(box.getPosition(1) == new Point2D(2, 0));
            box.Min = new Point2D(1, 1);
            box.Max = new Point2D(5, 6);
            Assert.True(box.getPosition(1) == new Point2D(5, 1) && box.getPosition(3) == new Point2D(1, 6));
        }

        [Fact]
        public void ShapeLengthAndPositionAlongIt()
        {
            Shape shape = new Shape();
            foreach (Point2D p in new[] { new Point2D(0, 0), new Point2D(3, 4), new Point2D(3, 10), new Point2D(6, 10), new Point2D(6, 20) })
            {
                shape.addPoint(p);
            }
            Assert.Equal(24, shape.getLen(), 9);
            Assert.True(shape.getPos(8) == new Point2D(3, 7));
            Assert.True(shape.getPos(12.5) == new Point2D(4.5, 10));
            Assert.True(shape.getPos(100) == new Point2D(6, 20));
            Shape shortShape = new Shape();
            shortShape.addPoint(new Point2D(0, 0));
            shortShape.addPoint(new Point2D(0, 4));
            Assert.True(shortShape.getPos(1) == new Point2D(0, 1));
            Shape more = new Shape();
            more.addPoint(new Point2D(0, 4));
            more.addPoint(new Point2D(0, 10));
            shortShape.addShape(more);
            Assert.Equal(10, shortShape.getLen(), 9);
            Assert.True(shortShape.getPos(7) == new Point2D(0, 7));
            Assert.Equal(10, shortShape.getBBox().YMax);
        }

        [Fact]
        public void QuadTilesAndTheirBoxes()
        {
            Box2D tree = new Box2D(new Point2D(0, 0), new Point2D(8, 8));
            QuadTile64 tile = QuadTile64.getSet(tree, new Point2D(5, 1), 2);
            Assert.True(tile.isValid());
            Box2D b = QuadTile64.getBBox(tree, tile);
            Assert.True(b.Min == new Point2D(4, 0));
            Assert.True(b.Max == new Point2D(6, 2));
            Assert.Equal(QuadTile64.getRoot().getUInt(), QuadTile64.getSet(tree, new Point2D(5, 1), 0).getUInt());
            unsafe
            {
                Box2D area = new Box2D(new Point2D(1, 1), new Point2D(3, 3));
                ulong[] handles = QuadTile64.getHandlesFromBox(&tree, area, 2);
                Assert.Equal(4, handles.Length);
            }
        }

        [Fact]
        public void QuadTileStringConversions()
        {
            Assert.Equal("213", QuadTile64.getMMStringFromID(54));
            Assert.Equal("12", QuadTile64.getBingStringFromID(54));
            Assert.Equal("2/2/1", QuadTile64.getOSMStringFromID(54));
            Assert.Equal(54, QuadTile64.convertBing2ID("12"));
            Assert.Equal(3, QuadTile64.convertBing2ID("14"));
            int x = 0, y = 0, level = 0;
            QuadTile64.convertMM2XYZ("213", ref x, ref y, ref level);
            Assert.Equal(new[] { 2, 1, 2 }, new[] { x, y, level });
        }

        [Fact]
        public void GeoToUtmAndBack()
        {
            // 43°38'33.24"N 79°23'13.7"W lies in zone 17 at about 630084 E, 4833438 N
            Point2D geo = new Point2D(-(79 + 23 / 60.0 + 13.7 / 3600), 43 + 38 / 60.0 + 33.24 / 3600);
            int zone = CoordConvert.getZoneFromGeo(geo);
            Point2D utm = CoordConvert.geoToUTM(geo, zone);
            Assert.Equal(17, zone);
            Assert.True(Math.Abs(utm.X - 630084) < 1 && Math.Abs(utm.Y - 4833438) < 1, utm.ToString());
            Point3D back = CoordConvert.UTMToGeo(new Point3D(utm.X, utm.Y, 250), zone);
            Assert.Equal(geo.X, back.X, 7);
            Assert.Equal(geo.Y, back.Y, 7);
            Assert.Equal(250, back.Z);
            Point2D south = CoordConvert.UTMToGeo(CoordConvert.geoToUTM(new Point2D(151.2, -33.9), 56), 56);
            Assert.True(south == new Point2D(151.2, -33.9));
        }
    }
}
