/*
 * Represents a 3D point as a mutable value type with tolerant equality, point and vector
 * arithmetic, a homogeneous-to-2D projection and a text form. Methods that return a Point3D build
 * a new value and leave this untouched, while the void ones change the point in place. Equality
 * uses its own private EPS of 1.0E-6 with an inclusive bound, independent of Point2D.EPS.
 */
using System;

namespace WelnoTor
{

    //class for geometric point in a 3d euclidian
    // space
    public struct Point3D
    {
        public Point3D(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        /// <summary>
        /// Each axis may differ by up to and including EPS; the answer is 1 for equal and 0
        /// otherwise.
        /// </summary>
        public int op_Equality(Point3D p)
        {
            if (Math.Abs(_x - p._x) <= EPS &&
                Math.Abs(_y - p._y) <= EPS &&
                Math.Abs(_z - p._z) <= EPS)
                return 1;

            return 0;
        }

        public int op_Inequality(Point3D p)
        {
            return (op_Equality(p) == 0) ? 1 : 0;
        }

        public Vector3D getVector3D()
        {
            return new Vector3D(_x, _y, _z);
        }

        /// <summary>
        /// Adds two points componentwise, treating the second as an offset.
        /// </summary>
        public Point3D op_Addition(Point3D p)
        {
            Point3D result = new Point3D();
            result._x = _x + p._x;
            result._y = _y + p._y;
            result._z = _z + p._z;
            return result;
        }

        public Point3D op_Addition(Vector3D v)
        {
            Point3D result = new Point3D();
            result._x = _x + v.X;
            result._y = _y + v.Y;
            result._z = _z + v.Z;
            return result;
        }

        public Vector3D op_Subtraction(Point3D p)
        {
            return new Vector3D(_x - p._x, _y - p._y, _z - p._z);
        }

        public Point3D op_Subtraction(Vector3D v)
        {
            Point3D result = new Point3D();
            result._x = _x - v.X;
            result._y = _y - v.Y;
            result._z = _z - v.Z;
            return result;
        }


        /// <summary>
        /// Treats the point as homogeneous coordinates and divides x and y by z, e.g. (4,6,2) gives
        /// (2,3); when z is within EPS of zero the division is skipped and (0,0) comes back.
        /// </summary>
        public Point2D op_Implicit()
        {
            //konwersja na pkt 2d
            if (Math.Abs(_z) < EPS)
            {
                return new Point2D();
            }
            return new Point2D(_x / _z, _y / _z);
        }

        public void op_AdditionAssignment(Vector3D v)
        {
            _x = v.X + _x;
            _y = v.Y + _y;
            _z = v.Z + _z;
        }

        public void op_SubtractionAssignment(Vector3D v)
        {
            _x = _x - v.X;
            _y = _y - v.Y;
            _z = _z - v.Z;
        }

        public Point3D op_Multiply(double a)
        {
            // Every field of the local is assigned before it is returned, which C# requires for a
            // struct local declared without new.
            Point3D result;
            result._x = _x * a;
            result._y = _y * a;
            result._z = _z * a;
            return result;
        }

        public Point3D op_Multiply(Vector3D v)
        {
            Point3D result;
            result._x = v.X * _x;
            result._y = v.Y * _y;
            result._z = v.Z * _z;
            return result;
        }

        public Point3D op_Division(double a)
        {
            Point3D result;
            result._x = _x / a;
            result._y = _y / a;
            result._z = _z / a;
            return result;
        }

        /// <summary>
        /// Divides per axis, so any zero component of v gives infinity or NaN on that axis.
        /// </summary>
        public Point3D op_Division(Vector3D v)
        {
            Point3D result;
            result._x = _x / v.X;
            result._y = _y / v.Y;
            result._z = _z / v.Z;
            return result;
        }

        public void op_MultiplicationAssignment(double a)
        {
            _x = _x * a;
            _y = _y * a;
            _z = _z * a;
        }

        public void op_MultiplicationAssignment(Vector3D v)
        {
            _x = v.X * _x;
            _y = v.Y * _y;
            _z = v.Z * _z;
        }

        public double X { get { return _x; } set { _x = value; } }
        public double Y { get { return _y; } set { _y = value; } }
        public double Z { get { return _z; } set { _z = value; } }
        public void setCoord(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        /// <summary>
        /// Prints x and y with five decimals and appends z with one decimal after a space, e.g.
        /// (1,2,3.14) gives 1.00000|2.00000 3.1; a NaN z prints as just x|y.
        /// </summary>
        public override string ToString()
        {
        string strz;
        if(!Double.IsNaN(_z))
			strz = " " + _z.ToString("F1");
        else
        {
			strz="";
        }
            return string.Format("{0:F5}|{1:F5}",_x,_y)+strz;
        }


        private double _x;
        private double _y;
        private double _z;

        //private global
        private static double EPS = 1.0E-6;
    }
}
