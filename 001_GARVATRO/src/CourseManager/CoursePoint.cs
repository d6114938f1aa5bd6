using System;
using WelnoTor;

namespace GARVATRO.CourseManager
{
    /// <summary>
    /// One point of a course. A value type: callers copy a point out of the list, change it and
    /// write it back. Setting a value marks it present (the Has* flags). GeoPosition is longitude
    /// and latitude; its setter also works out Position2D, the UTM position in
    /// CoordConvert.CurrentUTMZone.
    /// </summary>
    public struct CoursePoint
    {
        private Point2D geoPosition;
        private Point2D position2D;
        private double height;
        private double stepLength;
        private double distanceFromStart;
        private double inclination;
        private double speed;
        private int watt;
        private int pulse;
        private int rpm;
        private int brakeLevel;
        private DateTime timestamp;

        public bool HasPosition { get; private set; }
        public bool HasHeight { get; private set; }
        public bool HasInclination { get; private set; }
        public bool HasSpeed { get; private set; }
        public bool HasWatt { get; private set; }
        public bool HasPulse { get; private set; }
        public bool HasRPM { get; private set; }
        public bool HasBrakeLevel { get; private set; }
        public bool HasDateTime { get; private set; }

        public Point2D GeoPosition
        {
            get { return geoPosition; }
            set
            {
                geoPosition = value;
                position2D = CoordConvert.geoToUTM(value, CoordConvert.CurrentUTMZone);
                HasPosition = true;
            }
        }

        public Point3D GeoPosition3D
        {
            get { return new Point3D(geoPosition.X, geoPosition.Y, height); }
        }

        public Point2D Position2D
        {
            get { return position2D; }
        }

        public double Height
        {
            get { return height; }
            set { height = value; HasHeight = true; }
        }

        /// <summary>
        /// Length of the step that starts at this point: seconds on time-based courses, metres on the others.
        /// </summary>
        public double StepLength
        {
            get { return stepLength; }
            set { stepLength = value; }
        }

        /// <summary>
        /// Metres, or seconds on time-based courses, from the start to this point (Course.calculateDistances).
        /// </summary>
        public double DistanceFromStart
        {
            get { return distanceFromStart; }
            internal set { distanceFromStart = value; }
        }

        public double Inclination
        {
            get { return inclination; }
            set { inclination = value; HasInclination = true; }
        }

        public double Speed
        {
            get { return speed; }
            set { speed = value; HasSpeed = true; }
        }

        public int Watt
        {
            get { return watt; }
            set { watt = value; HasWatt = true; }
        }

        public int Pulse
        {
            get { return pulse; }
            set { pulse = value; HasPulse = true; }
        }

        public int RPM
        {
            get { return rpm; }
            set { rpm = value; HasRPM = true; }
        }

        /// <summary>
        /// The cadence range of the step; 0 is none.
        /// </summary>
        public int MinRPM { get; set; }
        public int MaxRPM { get; set; }

        public int BrakeLevel
        {
            get { return brakeLevel; }
            set { brakeLevel = value; HasBrakeLevel = true; }
        }

        public DateTime Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; HasDateTime = true; }
        }

        public TimeSpan TimeFromStart { get; set; }

        /// <summary>
        /// Evaluation range the point belongs to (Common.PointRangeAllowed.PraNone: none).
        /// </summary>
        public int RangeType { get; set; }

        /// <summary>
        /// Makes this point the one at fraction f (0 at a, 1 at b) of the way from a to b. Measured
        /// values are interpolated; the step's settings are a's.
        /// </summary>
        public void mix(CoursePoint a, CoursePoint b, double f)
        {
            this = a;
            geoPosition = new Point2D(a.geoPosition.X + (b.geoPosition.X - a.geoPosition.X) * f, a.geoPosition.Y + (b.geoPosition.Y - a.geoPosition.Y) * f);
            position2D = new Point2D(a.position2D.X + (b.position2D.X - a.position2D.X) * f, a.position2D.Y + (b.position2D.Y - a.position2D.Y) * f);
            height = a.height + (b.height - a.height) * f;
            distanceFromStart = a.distanceFromStart + (b.distanceFromStart - a.distanceFromStart) * f;
            speed = a.speed + (b.speed - a.speed) * f;
            watt = (int)Math.Round(a.watt + (b.watt - a.watt) * f);
            pulse = (int)Math.Round(a.pulse + (b.pulse - a.pulse) * f);
            rpm = (int)Math.Round(a.rpm + (b.rpm - a.rpm) * f);
            timestamp = a.timestamp + TimeSpan.FromTicks((long)((b.timestamp - a.timestamp).Ticks * f));
            TimeFromStart = a.TimeFromStart + TimeSpan.FromTicks((long)((b.TimeFromStart - a.TimeFromStart).Ticks * f));
        }
    }
}
