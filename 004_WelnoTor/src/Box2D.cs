/*
 * Keeps an axis-aligned rectangle as its per-axis minimum and maximum corners plus the two
 * remaining corners, and answers containment, overlap and clipping-outcode questions about it.
 * Every constructor, expand overload and the Min and Max setters recompute p01 and p10 from _min
 * and _max, so the four corners stay consistent and getPosition can return them directly. All
 * tests widen or shrink the edges by the shared static Point2D.EPS. A default-constructed box has
 * both corners at (0,0), so growing it with expand keeps the origin inside.
 */
namespace WelnoTor
{
	/// <summary>
	/// box wyrownany do osi 
	/// </summary>
    public struct Box2D 
    {

        /// <summary>
        /// Bit flags in the Cohen–Sutherland style; getOutCode ORs them, so a point beyond a corner
        /// gets two bits, e.g. Top|Left = 10.
        /// </summary>
        public enum Outcode
        {
            Top = 8,
            Bottom = 4,
            Left = 2,
            Right = 1,
            None=0
        };
		
		/// <summary>
		/// Any three points in any order give their bounding box, since Min and Max work per axis;
		/// e.g. (0,5), (4,1) and (2,3) give min (0,1) and max (4,5).
		/// </summary>
		public Box2D(Point2D p1,Point2D p2,Point2D p3) : this()
		{
            _min = Point2D.Min(p1, p2);
            _min=Point2D.Min(_min, p3);
            _max = Point2D.Max(p1, p2);
            _max = Point2D.Max(_max, p3);
            p01.setCoord(_min.X, _max.Y);
            p10.setCoord(_max.X, _min.Y);
		}
		
		public Box2D(Point2D p1,Point2D p2) : this()
		{
            _min = Point2D.Min(p1, p2);
            _max = Point2D.Max(p1, p2);
            p01.setCoord(_min.X, _max.Y);
            p10.setCoord(_max.X, _min.Y);
		}

        public void expand(double x, double y)
        {
            Point2D p = new Point2D(x, y);
            _min = Point2D.Min(_min, p);
            _max = Point2D.Max(_max, p);
            p01.setCoord(_min.X, _max.Y);
            p10.setCoord(_max.X, _min.Y);
        }

        public void expand(Point2D p)
        {
            _min = Point2D.Min(_min, p);
            _max = Point2D.Max(_max, p);
            p01.setCoord(_min.X, _max.Y);
            p10.setCoord(_max.X, _min.Y);
        }
        public void expand(Box2D b)
        {
            _min = Point2D.Min(_min, b._min);
            _max = Point2D.Max(_max, b._max);
            p01.setCoord(_min.X, _max.Y);
            p10.setCoord(_max.X, _min.Y);
        }

        public void op_AdditionAssignment(Point2D p)
        {
            expand(p);
        }

        /// <summary>
        /// Checking only the two extreme corners is enough because both boxes are axis-aligned; the
        /// answer is 1 or 0 rather than a bool.
        /// </summary>
        public int isContaining(Box2D b)
        {
            if (isContaining(b._min) == 1 && isContaining(b._max) == 1)
                return 1;
            return 0;
        }

        /// <summary>
        /// Tolerant test: a point up to EPS outside an edge still counts as inside.
        /// </summary>
        public int isContaining(Point2D p)
        {
            int result = 1;
            if (p.X < _min.X - Point2D.EPS || p.X > _max.X + Point2D.EPS)
                result = 0;
            if (p.Y < _min.Y - Point2D.EPS || p.Y > _max.Y + Point2D.EPS)
                result = 0;


            return result;
        }

        public int isStrictContaining(Box2D b)
        {
            if (isStrictContaining(b._min) == 1 && isStrictContaining(b._max) == 1)
                return 1;
            return 0;
        }

        /// <summary>
        /// Pulls each edge inward by EPS, so points on the border or within EPS of it give 0.
        /// </summary>
        public int isStrictContaining(Point2D p)
        {
            int result = 1;
            if (p.X < _min.X + Point2D.EPS || p.X > _max.X - Point2D.EPS)
                result = 0;
            if (p.Y < _min.Y + Point2D.EPS || p.Y > _max.Y - Point2D.EPS)
                result = 0;


            return result;
        }


        /// <summary>
        /// Gives 1 only when the boxes are apart on some axis by more than EPS; touching or barely
        /// overlapping boxes give 0.
        /// </summary>
        public int isDisjunct(Box2D b)
        {
            if ((_min.X > b._max.X + Point2D.EPS) ||
               (_min.Y > b._max.Y + Point2D.EPS) ||
               (b._min.X > _max.X + Point2D.EPS) ||
               (b._min.Y > _max.Y + Point2D.EPS))
                return 1;
            return 0;
        }
		
		/// <summary>
		/// For box (0,0)-(10,10) and point (12,-3), Bottom (4) and Right (1) are set, giving 5; a
		/// point inside gives 0. Top can use plain assignment because it is the first bit set.
		/// </summary>
		public int getOutCode(Point2D p)
		{
			int result=0;
			if(p.Y>_max.Y+Point2D.EPS)
				result=(int) Outcode.Top;
			if(p.Y<_min.Y-Point2D.EPS)
				result|=(int) Outcode.Bottom;
			if(p.X>_max.X+Point2D.EPS)
				result |=(int) Outcode.Right;
			if(p.X<_min.X-Point2D.EPS)
				result |=(int) Outcode.Left;
			return result;
		}
        public double Height
        {
            get
            {
                return _max.Y - _min.Y;
            }
        }

        public double Width
        {
            get
            {
                return _max.X - _min.X;
            }
        }

        /// <summary>
        /// Corners are numbered 0 to 3 going round the box: min, (maxX,minY), max, (minX,maxY); any
        /// other index yields a (0,0) point.
        /// </summary>
        public Point2D getPosition(int i)
        {
            switch (i)
            {
                case 0:
                    return _min;
                case 1:
                    return p10;
                case 2:
                    return _max;
                case 3:
                    return p01;
                default:
                    return new Point2D();
            }
        }
        public Point2D Min
        {
            get
            {
                return _min;
            }
            // The setter refreshes p01 and p10, but does not check that min stays at or below
            // max.
            set
            {
                _min = value;
                p01.setCoord(_min.X, _max.Y);
                p10.setCoord(_max.X, _min.Y);
            }
        }
        public Point2D Max
        {
            get
            {
                return _max;
            }
            set
            {
                _max = value;
                p01.setCoord(_min.X, _max.Y);
                p10.setCoord(_max.X, _min.Y);
            }
        }
        public double XMin
        {
            get
            {
                return _min.X;
            }
        }
        public double YMin
        {
            get
            {
                return _min.Y;
            }
        }
        public double XMax
        {
            get
            {
                return _max.X;
            }
        }
        public double YMax
        {
            get
            {
                return _max.Y;
            }
        }

        private Point2D _min;
        private Point2D _max;

        private Point2D p10;
        private Point2D p01;		
    }
}
