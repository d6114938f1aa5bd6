/*
 * Represents a 3D vector as a mutable value type with componentwise arithmetic, dot and cross
 * products, normalization, reflection, refraction and construction of a perpendicular vector.
 * Value-returning methods work on a copy and leave this unchanged, while the Assignment methods,
 * normalize and vabs change it in place. A private EPS of 1.0E-6 sets both the equality tolerance
 * and the length at or below which normalization gives up. reflect and refract use the normal as
 * given without normalizing it.
 */
using System;

namespace WelnoTor
{
    //class for geometric vector in a 3d euclidian
    // space
    public struct Vector3D
    {
        public Vector3D(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public void op_AdditionAssignment(Vector3D v)
        {
            _x = _x + v._x;
            _y = _y + v._y;
            _z = _z + v._z;
        }

        public void op_SubtractionAssignment(Vector3D v)
        {
            _x = _x - v._x;
            _y = _y - v._y;
            _z = _z - v._z;
        }

        /// <summary>
        /// Multiplies per axis; this is neither a dot nor a cross product.
        /// </summary>
        public void op_MultiplicationAssignment(Vector3D v)
        {
            _x = _x * v._x;
            _y = _y * v._y;
            _z = _z * v._z;
        }

        public void op_MultiplicationAssignment(double a)
        {
            _x = _x * a;
            _y = _y * a;
            _z = _z * a;
        }

        public int op_Equality(Vector3D v)
        {
            if (Math.Abs(_x - v._x) <= EPS &&
                Math.Abs(_y - v._y) <= EPS &&
                Math.Abs(_z - v._z) <= EPS)
                return 1;

            return 0;
        }

        public int op_Inequality(Vector3D v)
        {
            return (op_Equality(v) == 0) ? 1 : 0;
        }

        public Point3D op_Addition(Point3D p)
        {
            return new Point3D(p.X + _x, p.Y + _y, p.Z + _z);
        }

        public Vector3D op_Addition(Vector3D v)
        {
            Vector3D result;
            result._x = _x + v._x;
            result._y = _y + v._y;
            result._z = _z + v._z;
            return result;
        }

        public Vector3D op_UnaryNegation()
        {
            Vector3D result;
            result._x = -_x;
            result._y = -_y;
            result._z = -_z;
            return result;
        }

        public Vector3D op_Subtraction(Vector3D v)
        {
            Vector3D res;
            res._x = _x - v._x;
            res._y = _y - v._y;
            res._z = _z - v._z;
            return res;
        }

        public Vector3D op_Multiply(Vector3D v)
        {
            Vector3D res;
            res._x = _x * v._x;
            res._y = _y * v._y;
            res._z = _z * v._z;
            return res;
        }

        public Vector3D op_Multiply(double a)
        {
            Vector3D result;
            result._x = _x * a;
            result._y = _y * a;
            result._z = _z * a;
            return result;
        }

        public Vector3D op_Division(Vector3D v)
        {
            Vector3D result;
            result._x = _x / v.X;
            result._y = _y / v.Y;
            result._z = _z / v.Z;
            return result;
        }

        public Vector3D op_Division(double a)
        {
            Vector3D result;
            result._x = _x / a;
            result._y = _y / a;
            result._z = _z / a;
            return result;
        }

        public double op_BitwiseOr(Vector3D v)
        {
            //iloczyn skalarny
            return _y * v._y + _x * v._x + _z * v._z;
        }

        /// <summary>
        /// Computes this × v, e.g. (1,0,0) with (0,1,0) gives (0,0,1); swapping the operands flips
        /// the sign.
        /// </summary>
        public Vector3D op_ExclusiveOr(Vector3D v)
        {
            //iloczyn wektorowy
            Vector3D result;
            result._x = v._z * _y - v._y * _z;
            result._y = v._x * _z - _x * v._z;
            result._z = _x * v._y - v._x * _y;
            return result;
        }

        public void op_DivisionAssignment(Vector3D v)
        {
            _x = _x / v.X;
            _y = _y / v.Y;
            _z = _z / v.Z;
        }

        //returns euclidian norm of the vector
        public double getNorm()
        {
            double normx2 = _x * _x + _y * _y + _z * _z;
            return Math.Sqrt(normx2);
        }

        public Vector3D getNormalized()
        {
            // A norm at or below EPS returns the zero vector instead of dividing by a near-zero
            // length.
            double norm = getNorm();
            if (norm <= EPS)
            {
                return new Vector3D();
            }
            double invnorm = 1.0 / norm;
            Vector3D resVector = this;
            resVector._x *= invnorm;
            resVector._y *= invnorm;
            resVector._z *= invnorm;
            return resVector;
        }

        //normalize this vector and return its norm
        public double normalize()
        {
            double norm = getNorm();
    // The length is returned in both branches; when it is at most EPS the vector is left
    // unchanged, so callers can test the return value to spot a degenerate vector.
    if (norm <= EPS)
    {
        return norm;
    }
            double invnorm = 1.0 / norm;
            _x *= invnorm;
            _y *= invnorm;
            _z *= invnorm;
        return norm;
        }

        /// <summary>
        /// Computes this - 2(this·normal)normal, the mirror image only when normal has unit length;
        /// e.g. (1,-1,0) with normal (0,1,0) gives dot -1, mul -2 and result (1,1,0).
        /// </summary>
        public Vector3D reflect(Vector3D normal)
        {
            double mul = (_y * normal._y + _x * normal._x + _z * normal._z) * 2.0;
            Vector3D scaled = new Vector3D();
            scaled._x = normal._x * mul;
            scaled._y = normal._y * mul;
            scaled._z = normal._z * mul;
            return op_Subtraction(scaled);
        }

        /// <summary>
        /// On success writes normal·(eta·dot - √k) - eta·this into result and returns 0, with eta =
        /// refr_index and dot = this·normal. E.g. this (0,-1,0), normal (0,1,0), eta 1: dot -1, k
        /// 1, result (0,-2,0) - (0,-1,0) = (0,-1,0), passing straight through.
        /// </summary>
        public int refract(Vector3D normal, float refr_index, ref Vector3D result)
        {
        int retVal = 0;
            double dot, k;
            Vector3D n, nn;
            dot = _y * normal._y + _x * normal._x + _z * normal._z;
            // k equals 1 - eta²(1 - dot²); below 1E-6 no refracted direction exists (total
            // internal reflection), so result is left untouched and 1 is returned.
            k = (dot * dot - 1.0) * (refr_index * refr_index) + 1.0;
            if (k < 1E-6)
            {
                retVal= 1;
            }
            else
            {
                nn = op_Multiply(refr_index);
                double sq = Math.Sqrt(k);
                n = normal.op_Multiply(refr_index * dot - sq);
                result = n.op_Subtraction(nn);
            }
        return retVal;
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

        public void vabs()
        {
            _x = Math.Abs(_x);
            _y = Math.Abs(_y);
            _z = Math.Abs(_z);
        }



        /// <summary>
        /// Copies this and applies vabs to the copy, so the original keeps its signs.
        /// </summary>
        public Vector3D getVabs()
        {
            Vector3D result = this;
            result.vabs();
            return result;
        }

        /// <summary>
        /// Picks a perpendicular from the first nonzero component: with x nonzero it returns
        /// (-y/x,1,0), e.g. (2,4,7) gives (-2,1,0), whose dot with the input is 0; with x zero both
        /// later branches reduce to (1,0,0). The result is not normalized, and the zero vector
        /// gives the zero vector.
        /// </summary>
        public Vector3D getOrthogonalVector()
        {
            Vector3D result;

            if (_x != 0.0)
            {
                result._x = -_y / _x;
                result._y = 1.0;
                result._z = 0.0;
                return result;
            }
            else
                if (_y != 0.0)
                {
                    result._x = 1.0;
                    result._y = -_x / _y;
                    result._z = 0.0;
                    return result;
                }
                else
                    if (_z != 0.0)
                    {
                        result._x = 1.0;
                        result._y = 0.0;
                        result._z = -_x / _z;
                        return result;
                    }

            result._x = 0.0;
            result._y = 0.0;
            result._z = 0.0;

            return result;
        }


        public Point3D getPoint3D()
        {
            return new Point3D(_x, _y, _z);
        }


        private double _x;
        private double _y;
        private double _z;


        //private global
        private static double EPS = 1.0E-6;
    }
}
