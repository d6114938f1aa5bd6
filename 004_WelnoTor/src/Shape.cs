/*
 * Holds a polyline as a list of points together with a bounding box and a cached total length.
 * addPoint, setPoint and clear keep the box current and set len to -1 to mark the length stale.
 * getLen rebuilds len and poslist, which holds the running distance from the first point to each
 * point. getPos searches that list on shapes of five or more points. getPointlist hands out the
 * live list, so changes made through it skip the box and length updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelnoTor
{
    public class Shape
    {
        protected List<Point2D> pointlist;
        /// <summary>
        /// Once getLen has run, poslist runs parallel to pointlist: poslist[k] is the distance
        /// along the line to pointlist[k].
        /// </summary>
        protected List<double> poslist;

        protected Box2D bbox;
        /// <summary>
        /// A negative value means not yet computed; getLen treats anything at or above -0.001 as a
        /// cached value.
        /// </summary>
        protected double len;


        /// <summary>
        /// Copies the bounding box and adds the same Point2D entries to a new list. poslist starts
        /// empty and len starts stale, so the copy measures itself on first use.
        /// </summary>
        public Shape(Shape shape)
        {
            this.bbox = shape.bbox;

            this.pointlist = new List<Point2D>();
            this.poslist = new List<double>();
            for (int i = 0; i < shape.pointlist.Count; i++)
            {
                this.pointlist.Add(shape.pointlist[i]);
            }
            this.len = -1.0;
        }

        //
        // Summary:
        //     コンストラクタ.
        public Shape()
        {
            this.pointlist = new List<Point2D>();
            this.poslist = new List<double>();
            this.len = -1.0;
        }


        public int getNumPoints()
        {
            return this.pointlist.Count;
        }

        public void addPoint(Point2D position)
        {
            // The first point seeds the box; later points only widen it.
            if (this.pointlist.Count == 0)
            {
                this.bbox = new Box2D(position, position);
            }
            else
            {
                this.bbox.expand(position);
            }
            this.len = -1.0;
            this.pointlist.Add(position);
        }

        public Point2D getPoint(int index)
        {
            // Empty shapes and indexes past the end yield the origin instead of throwing.
            if (this.pointlist.Count < 1)
            {
                return new Point2D(0.0, 0.0);
            }
            if (index > this.pointlist.Count - 1)
            {
                return new Point2D(0.0, 0.0);
            }
            return this.pointlist[index];
        }

        public Point2D getFirstPoint()
        {
            if (this.pointlist.Count < 1)
            {
                return new Point2D(0.0, 0.0);
            }
            return this.pointlist[0];
        }

        public Point2D getLastPoint()
        {
            int count = this.pointlist.Count;
            if (count < 1)
            {
                return new Point2D(0.0, 0.0);
            }
            return this.pointlist[count - 1];
        }

        public bool setPoint(int index, Point2D position)
        {
            int numPos;
            int sz = this.pointlist.Count;

            if (index >= sz)
            {
                return false;
            }

            // The replaced point may have been an extreme, so the box is rebuilt from every point
            // rather than expanded.
            this.pointlist[index] = position;

            Point2D pnt = this.pointlist[0];
            this.bbox = new Box2D(pnt, pnt);

            numPos = 1;
            if (1 < sz)
            {
                do
                {
                    this.bbox.expand(this.pointlist[numPos]);
                    numPos++;
                }
                while (numPos < sz);
            }
            this.len = -1.0;

            return true;
        }

        public Box2D getBBox()
        {
            return this.bbox;
        }

        /// <summary>
        /// Sums segment lengths in order and records each running total in poslist. For (0,0),
        /// (3,4), (3,10) that gives poslist 0, 5, 11 and a length of 11.
        /// </summary>
        public double getLen()
        {
            int i;

            if (this.len >= -0.001)
            {
                return this.len;
            }
            
            // With fewer than two points the cached length becomes 0 and poslist is left as it
            // was.
            this.len = 0.0;
            if (this.pointlist.Count < 2)
            {
                return 0.0;
            }

            Point2D pointOld = this.pointlist[0];
            this.poslist.Clear();
            this.poslist.Add(0.0);

            for (i = 1; i < this.pointlist.Count; i++)
            {
                Point2D pos = this.pointlist[i];
                double norm = (pos - pointOld).getNorm();
                pointOld = pos;
                this.len += norm;
                this.poslist.Add(this.len);
            }
            return this.len;
        }

        //
        // Summary:
        //     指定した距離での座標を作成する。
        public Point2D getPos(double length)
        {
            int count = this.pointlist.Count;
            if (count < 1)
            {
                return new Point2D();
            }
            if (length < 0.0)
            {
                return this.pointlist[0];
            }
            double totalLen = this.getLen();
            if (length >= totalLen)
            {
                return this.pointlist[count - 1];
            }
            // Shapes with fewer than five points are walked segment by segment. Segments shorter
            // than 1e-4 are skipped, and the two segment ends are blended by the fraction of the
            // segment covered.
            if (count < 5)
            {
                double passed = 0.0;
                Point2D point = this.pointlist[0];
                Point2D point2;
                int i = 1;

                if (1 < count)
                {
                    while (i < count)
                    {
                        point2 = point;
                        point = this.pointlist[i];
                        double norm = (point - point2).getNorm();
                        if (norm > (double)1e-4f)
                        {
                            double reached = norm + passed;
                            if (reached >= length)
                            {
                                double ratio = (length - passed) / norm;
                                Vector2D scaledEnd = point.getVector2D() * ratio;
                                Vector2D interpolated = point2.getVector2D() * (1.0 - ratio) + scaledEnd;
                                return interpolated.getPoint2D();
                            }
                            passed = reached;
                        }
                        i++;
                    }
                }
                return new Point2D();
            }
            // Longer shapes binary-search poslist, which the getLen call above has filled, with j
            // and upper as the bracketing indexes. With poslist 0, 5, 11, 12, 20 and length 8:
            // middle 2 (11) moves upper to 2, then middle 1 (5) moves j to 1. That leaves the span
            // 5 to 11 and a ratio of 0.5, halfway between points 1 and 2.
            double upperLen = totalLen;
            int upper = count - 1;
            double lowerLen = 0.0;

            int j = 0;
            if (0 < upper - 1)
            {
                int middle;
                double middleLen;
                do
                {
                    middle = (upper + j) / 2;
                    middleLen = this.poslist[middle];
                    // A length within 0.01 of a vertex's distance returns that vertex directly.
                    if (Math.Abs(length - middleLen) < 0.009999999776482582)
                    {
                        return this.pointlist[middle];
                    }
                    if (length < middleLen)
                    {
                        upper = middle;
                        upperLen = middleLen;
                        continue;
                    }
                    j = middle;
                    lowerLen = middleLen;
                }
                while (j < upper - 1);
            }

            double span = upperLen - lowerLen;
            // A near-zero span would divide by almost nothing, so the lower point is returned
            // instead.
            if (Math.Abs(span) < 0.009999999776482582)
            {
                return this.pointlist[j];
            }
            double spanRatio = (length - lowerLen) / span;
            Vector2D scaledUpper = this.pointlist[upper].getVector2D() * spanRatio;
            Vector2D spanPoint = this.pointlist[j].getVector2D() * (1.0 - spanRatio) + scaledUpper;
            return spanPoint.getPoint2D();
        }

        /// <summary>
        /// Resets the box to its default value and empties both lists.
        /// </summary>
        public void clear()
        {
            this.len = -1.0;
            this.bbox = default(Box2D);
            this.pointlist.Clear();
            this.poslist.Clear();
        }


        /// <summary>
        /// Appends the other shape's points from its second point on, skipping its first; a shape
        /// with one or no points adds nothing.
        /// </summary>
        public void addShape(Shape shape)
        {
            int i;

            if (1 < shape.pointlist.Count)
            {
                i = 1;
                do
                {
                    // addPoint grows the bbox and marks the length cache stale.
                    this.addPoint(shape.pointlist[i]);
                    i++;
                }
                while (i < shape.pointlist.Count);
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so edits made through it skip the bounding box and
        /// length cache updates.
        /// </summary>
        public List<Point2D> getPointlist()
        {
            return this.pointlist;
        }
    }
}
