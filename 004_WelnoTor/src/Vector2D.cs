/*
 * Represents a 2D vector as a mutable value type offering addition, scaling, dot and cross
 * products, length and normalization. The static + and * operators and the value-returning methods
 * give new vectors, while the Assignment methods and normalize change this vector in place.
 * Equality compares each axis against a private EPS of 1.0E-6 with a strict bound.
 */
using System;

namespace WelnoTor
{

    //class for geometric vector in a 2d euclidian
    // space
    public struct Vector2D
    {
        public Vector2D(double x, double y)
        {
            _x = x;
            _y = y;
        }

        public void op_AdditionAssignment(Vector2D v)
        {
            _x = _x + v._x;
            _y = _y + v._y;
        }

        public void op_SubtractionAssignment(Vector2D v)
        {
            _x = _x - v._x;
            _y = _y - v._y;
        }

        public void op_MultiplicationAssignment(double a)
        {
            _x = _x * a;
            _y = _y * a;
        }

        public int op_Equality(Vector2D v)
        {
            if (Math.Abs(_x - v._x) < EPS &&
                Math.Abs(_y - v._y) < EPS)
                return 1;

            return 0;
        }

        public int op_Inequality(Vector2D v)
        {
            return (op_Equality(v) == 0) ? 1 : 0;
        }

        public Vector2D op_UnaryNegation()
        {
            Vector2D result;
            result._x = -_x;
            result._y = -_y;
            return result;
        }

        public Vector2D op_Subtraction(Vector2D v)
        {
            Vector2D res;
            res._x = _x - v._x;
            res._y = _y - v._y;
            return res;
        }

        public static Vector2D operator +(Vector2D v,Vector2D v2)
        {
            Vector2D res;
            res._x = v._x + v2._x;
            res._y = v._y + v2._y;
            return res;
        }

        public Point2D op_Addition(Point2D p)
        {
            return new Point2D(p.X + _x, p.Y + _y);
        }

        /// <summary>
        /// Only vector times scalar is defined, so the scalar must come on the right.
        /// </summary>
        public static Vector2D operator *(Vector2D v,double a)
        {
            Vector2D result;
            result._x = v._x * a;
            result._y = v._y * a;
            return result;
        }

        /// <summary>
        /// Gives the z component of the 3D cross product: positive when v lies counterclockwise
        /// from this in a y-up frame and zero when parallel, e.g. (1,0) with (0,1) gives 1.
        /// </summary>
        public double op_ExclusiveOr(Vector2D v)
        {
            //iloczyn wektorowy
            return (this._x * v._y - this._y * v._x);
        }

        public Vector2D op_Division(double a)
        {
            Vector2D result;
            result._x = _x / a;
            result._y = _y / a;
            return result;
        }

        /// <summary>
        /// Dot product, e.g. (1,2) with (3,4) gives 11.
        /// </summary>
        public double op_BitwiseOr(Vector2D v)
        {
            //iloczyn skalarny
            return _y * v._y + _x * v._x;
        }

        //returns euclidian norm of the vector
        public double getNorm()
        {
            double normx2 = _y * _y + _x * _x;
            return Math.Sqrt(normx2);
        }

        //returns normalized vector
        public Vector2D getNormalized()
        {
            // Only an exactly zero length is special-cased and returns the zero vector; tiny
            // vectors are still divided. E.g. (3,4) has norm 5 and becomes (0.6,0.8).
            double normx2 = _y * _y + _x * _x;
            double norm = Math.Sqrt(normx2);
            if (norm == 0.0)
            {
                return new Vector2D();
            }
            double invnorm = 1.0 / norm;
            Vector2D resVector = this;
            resVector._x *= invnorm;
            resVector._y *= invnorm;
            return resVector;
        }

        /// <summary>
        /// In-place form of getNormalized with the same zero-length rule, leaving a zero vector at
        /// (0,0).
        /// </summary>
        public void normalize()
        {
            double normx2 = _y * _y + _x * _x;
            double norm = Math.Sqrt(normx2);
            if (norm == 0.0)
            {
                _x = 0;
                _y = 0;
            }
            else
            {
                double invnorm = 1.0 / norm;
                _x *= invnorm;
                _y *= invnorm;
            }
        }

        public double X { get { return _x; } set { _x = value; } }
        public double Y { get { return _y; } set { _y = value; } }
        public void setCoord(double x, double y)
        {
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Reuses the components as a point's coordinates without change.
        /// </summary>
        public Point2D getPoint2D()
        {
            return new Point2D(_x, _y);
        }


        private double _x, _y;
        static double EPS=1.0E-6;
    }
}
