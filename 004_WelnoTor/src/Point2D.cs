/*
 * Represents a 2D point as a mutable value type with tolerant equality, point–vector arithmetic
 * and the per-axis Min and Max helpers that Box2D builds on. Static operators cover point plus or
 * minus vector and point minus point; the op_-named members are ordinary methods called by name,
 * where those returning a Point2D work on a copy of this and the void ones change the point in
 * place. EPS is public and static, so assigning it changes both equality here and every Box2D
 * tolerance test.
 */
using System;

namespace WelnoTor
{

    //class for geometric point in a 2d euclidian
    // space
    public struct Point2D
    {

        public Point2D(double x, double y)
        {
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Coordinates differing by strictly less than EPS on both axes count as equal, so the
        /// relation is not transitive: a equal to b and b equal to c need not give a equal to c.
        /// </summary>
        public static bool operator ==(Point2D p1, Point2D p2)
        {
            return Math.Abs(p1._x - p2._x)< EPS && Math.Abs(p1._y - p2._y) < EPS;
        }

        public static bool operator !=(Point2D p1, Point2D p2)
        {
            return !(p1 == p2);
        }

        public int op_Inequality(Point2D p)
        {
            return (this == p) ? 0 : 1;
        }

        public static Point2D operator +(Point2D p, Vector2D v)
        {
            Point2D r=new Point2D();
            r._x = p._x + v.X;
            r._y = p._y + v.Y;
            return r;
        }
        public static Point2D operator -(Point2D p1, Vector2D v2)
        {
            Point2D r = new Point2D();
            r._x = p1._x - v2.X;
            r._y = p1._y - v2.Y;
            return r;
        }

        /// <summary>
        /// The difference of two points is the vector from p2 to p1, e.g. (5,3) minus (2,1) gives
        /// (3,2).
        /// </summary>
        public static Vector2D operator -(Point2D p1, Point2D p2)
        {
            return new Vector2D(p1._x - p2._x, p1._y - p2._y);
        }


        public Point2D op_UnaryNegation()
        {
            Point2D result = this;
            result._x=-result._x;
            result._y=-result._y;
            return result;
        }

        public Point2D op_Subtraction(Vector2D v)
        {
            Point2D result = this;
            result._x = result._x-v.X;
            result._y = result._y-v.Y;
            return result;
        }

        /// <summary>
        /// Changes this point in place; called on a copy, such as a value returned by a property
        /// getter, only the copy changes.
        /// </summary>
        public void op_AdditionAssignment(Vector2D v)
        {
            this._x = this._x + v.X;
            this._y = this._y + v.Y;
        }

        public void op_SubtractionAssignment(Vector2D v)
        {
            this._x = this._x - v.X;
            this._y = this._y - v.Y;
        }

        public Point2D op_Multiply(double a)
        {
            Point2D r = this;
            r._x = r._x * a;
            r._y = r._y * a;
            return r;
        }

        /// <summary>
        /// Scales each axis by the matching vector component, e.g. (2,3) by (4,0.5) gives (8,1.5).
        /// </summary>
        public Point2D op_Multiply(Vector2D v)
        {
            Point2D r = this;
            r._x = r._x * v.X;
            r._y = r._y * v.Y;
            return r;
        }

        /// <summary>
        /// A zero divisor follows IEEE double rules and yields infinity or NaN rather than
        /// throwing.
        /// </summary>
        public Point2D op_Division(double a)
        {
            Point2D r = this;
            r._x = r._x / a;
            r._y = r._y / a;
            return r;
        }

        public Point2D op_Division(Vector2D v)
        {
            Point2D r = this;
            r._x = r._x / v.X;
            r._y = r._y / v.Y;
            return r;
        }

        public void op_MultiplicationAssignment(double a)
        {
            this._x = this._x * a;
            this._y = this._y * a;
        }

        public void op_MultiplicationAssignment(Vector2D v)
        {
            this._x = v.X * this._x;
            this._y = v.Y * this._y;
        }

        public double X { get { return _x; } set { _x = value; } }
        public double Y { get { return _y; } set { _y = value; } }
        public void setCoord(double x, double y)
        {
            _x = x;
            _y = y;
        }

        public Vector2D getVector2D()
        {
            return new Vector2D(_x, _y);
        }

        /// <summary>
        /// Takes the smaller value on each axis independently, so the result may be neither input.
        /// For example, (1,5) and (3,2) give (1,2).
        /// </summary>
        public static Point2D Min(Point2D p1, Point2D p2)
        {
            double resY = p1._y < p2._y ? p1._y : p2._y;
            double resX = p1._x < p2._x ? p1._x : p2._x;
            return new Point2D(resX,resY);
        }

        public static Point2D Max(Point2D p1, Point2D p2)
        {
            double resY = p1._y > p2._y ? p1._y : p2._y;
            double resX = p1._x > p2._x ? p1._x : p2._x;
            return new Point2D(resX,resY);
        }

        /// <summary>
        /// Five decimals joined by a bar, e.g. (1.5,-2) gives 1.50000|-2.00000; the decimal
        /// separator follows the current culture.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0:F5}|{1:F5}", _x, _y);
        }

        private double _x;
        private double _y;

        public static double EPS = 1.0E-6;
    }
}
