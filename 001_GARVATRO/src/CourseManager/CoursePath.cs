using System;
using System.Collections.Generic;
using WelnoTor;
using GARVATRO.Database.Common;

namespace GARVATRO.CourseManager
{
    public partial class Course
    {
        /// <summary>
        /// Distance and video courses run on metres, all others on seconds.
        /// </summary>
        public bool IsTimeBased
        {
            get
            {
                return !isGeoCourse && ftype != CourseType.POWER_DISTANCE_COURSE && ftype != CourseType.SPEED_DISTANCE_COURSE;
            }
        }

        /// <summary>
        /// Video courses follow their route; the others are steps of StepLength.
        /// </summary>
        private bool isGeoCourse
        {
            get { return ftype == CourseType.ANIMATION_COURSE || ftype == CourseType.RUNNING_VIDEO_COURSE; }
        }

        /// <summary>
        /// Index of the point whose step holds posOrTime (metres or seconds from the start): the
        /// last point at or before it; -1 before the first point or without points.
        /// </summary>
        public int getPathIndex(double posOrTime)
        {
            int index = -1;

            pointsMutex.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < points.Count && points[i].DistanceFromStart <= posOrTime; i++)
                {
                    index = i;
                }
            }
            finally
            {
                pointsMutex.ReleaseReaderLock();
            }

            return index;
        }

        /// <summary>
        /// Fills DistanceFromStart: along the route in UTM for video courses, else the sum of the
        /// step lengths before each point.
        /// </summary>
        public void calculateDistances()
        {
            pointsMutex.AcquireWriterLock(-1);
            try
            {
                List<Point3D> utm = isGeoCourse ? GetPointsVectorUTM() : null;
                double dist = 0;
                for (int i = 0; i < points.Count; i++)
                {
                    if (i > 0)
                    {
                        dist += isGeoCourse ? routeStep(utm, i) : points[i - 1].StepLength;
                    }
                    CoursePoint cp = points[i];
                    cp.DistanceFromStart = dist;
                    points[i] = cp;
                }
                lenInMeter = -1;
            }
            finally
            {
                pointsMutex.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Length of the route in metres for video courses (in the UTM zone of its first point), else
        /// the sum of the step lengths. Kept until the distances are calculated again.
        /// </summary>
        public double getLengthInMeter()
        {
            if (lenInMeter >= 0)
            {
                return lenInMeter;
            }
            double len = 0;
            if (isGeoCourse)
            {
                List<Point3D> utm = GetPointsVectorUTM();
                for (int i = 1; i < utm.Count; i++)
                {
                    len += routeStep(utm, i);
                }
            }
            else
            {
                len = getLengthFromStepLength();
            }
            lenInMeter = len;
            return len;
        }

        /// <summary>
        /// Horizontal distance in metres from UTM point i - 1 to point i.
        /// </summary>
        private static double routeStep(List<Point3D> utm, int i)
        {
            return (new Point2D(utm[i].X, utm[i].Y) - new Point2D(utm[i - 1].X, utm[i - 1].Y)).getNorm();
        }
    }
}
