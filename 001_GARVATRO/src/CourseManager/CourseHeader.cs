using System;

using GARVATRO.Database.Common;
using WelnoTor;
using System.Runtime.InteropServices;

namespace GARVATRO.CourseManager
{
    /// <summary>
    /// Summary of one course as a plain field holder. The setters never check their values, so
    /// range limits noted on properties are not enforced here.
    /// </summary>
    public class CourseHeader
    {
        private Guid guid;
        private bool _canContinue;
        private GARVATRO.Database.Training _continuableTraining;
        private long courseID;
        private string name;
        private GARVATRO.Database.Common.CourseType type;
        private int userID;
        private bool customizable;
        private string filename;
        private string vdir;
        private Point2D start;
        private string comment1;
        private string comment2;
        private string country;
        private bool onlineCourse;
        private long trackID;
        private double length;
        private Course course;
        private bool wasVisible;
        private bool hasRLV;
        private bool fromPortal;
        private int fcountTrainings;
        private int fcountOwnTrainings;
        private double minGrade;
        private double maxGrade;
        private double heightDiff;
        private double heightUp;
        private double heightDown;

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="c">CourseHeader to copy</param>
        public CourseHeader(CourseHeader c)
        {
            // c must not be null, because its fields are read directly. The copy keeps identity,
            // author, texts, online flag, track id, length, grades, heights and training counts,
            // but starts without per-session state.
            guid      = c.guid;
            name      = c.name;
            type      = c.type;
            userID    = c.userID;
            customizable = c.customizable;
            filename  = c.filename;
            vdir      = c.vdir;
            start     = c.start;
            comment1  = c.comment1;
            comment2  = c.comment2;
            country   = c.country;
            onlineCourse = c.onlineCourse;
            trackID   = c.trackID;
            length    = c.length;
            // This copies the reference, so the copy and the source refer to the same course
            // object.
            course    = c.course;
            wasVisible = c.wasVisible;
            courseID  = c.courseID;
            // CanContinue is copied but ContinuableTraining is not. A copy can therefore report
            // CanContinue true while ContinuableTraining is null, so check for null before using
            // the training.
            _canContinue = c._canContinue;
            _continuableTraining = null;
            hasRLV = c.hasRLV;
            fromPortal = c.fromPortal;
            fcountTrainings = c.fcountTrainings;
            fcountOwnTrainings = c.fcountOwnTrainings;
            minGrade = c.minGrade;
            maxGrade = c.maxGrade;
            heightDiff = c.heightDiff;
            heightUp = c.heightUp;
            heightDown = c.heightDown;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public CourseHeader()
        {
            // -1 marks "no training track" and "no author" until they are assigned.
            trackID       = -1;
            course        = null;
            userID        = -1;
            onlineCourse  = false;
            _canContinue  = false;
            _continuableTraining = null;
            fromPortal    = false;
            fcountTrainings = 0;
            fcountOwnTrainings = 0;
            // NaN marks grade and height values as not available. Every comparison with NaN is
            // false, so MinGrade < 5 and MinGrade >= 5 are both false when no data exists. Test
            // with double.IsNaN before comparing or summing.
            minGrade = double.NaN;
            maxGrade = double.NaN;
            heightDiff = double.NaN;
            heightUp = double.NaN;
            heightDown = double.NaN;
        }

        /// <summary>
        /// CourseID
        /// </summary>
        public long CourseID
        {
            get { return courseID; }
            set { courseID = value; }
        }

        /// <summary>
        /// GUID of the course
        /// </summary>
        /// <remarks>Only valid for offline courses (RouteManager.IsOfflineCourse(CourseHeader) == true)</remarks>
        public Guid GUID
        {
            get { return guid; }
            set { guid = value; }
        }

        /// <summary>
        /// Name of the course (max 99 chars)
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Type of the course
        /// </summary>
        public GARVATRO.Database.Common.CourseType CourseType
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// userID of author
        /// </summary>
        public int UserID
        {
            get { return userID; }
            set { userID = value; }
        }

        /// <summary>
        /// Manual adjustable?
        /// </summary>
        public bool Customizable
        {
            get { return customizable; }
            set { customizable = value; }
        }

        /// <summary>
        /// Filename of the course.
        /// </summary>
        /// <remarks>Legacy reasons only. New courses don't have a filename.</remarks>
        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        /// <summary>
        /// Virtual directory of the course.
        /// </summary>
        /// <remarks>Legacy reasons only. New courses don't have a virtual directory.</remarks>
        public string VirtualDirectory
        {
            get { return vdir; }
            set { vdir = value; }
        }

        /// <summary>
        /// Start location (WGS84)
        /// </summary>
        public Point2D Start
        {
            get { return start; }
            set { start = value; }
        }

        /// <summary>
        /// Comment (max 80 chars)
        /// </summary>
        public string Comment1
        {
            get { return comment1; }
            set { comment1 = value; }
        }

        /// <summary>
        /// Additional comment (max 150 chars)
        /// </summary>
        public string Comment2
        {
            get { return comment2; }
            set { comment2 = value; }
        }

        /// <summary>
        /// Country of the start (WGS84)
        /// </summary>
        public string Country
        {
            get { return country; }
            set { country = value; }
        }

        /// <summary>
        /// Flag if this course if an online course
        /// </summary>
        public bool OnlineCourse
        {
            get { return onlineCourse; }
            set { onlineCourse = value; }
        }

        /// <summary>
        /// TrackID of the current training (online course only)
        /// </summary>
        /// <remarks>Important for early terminating of a training. Must be an guaranteed training id!</remarks>
        public long TrackID
        {
            get { return trackID; }
            // Stays -1 until a training track is assigned; the copy constructor takes the source's.
            set { trackID = value; }
        }

        /// <summary>
        /// Length of the course in meter
        /// </summary>
        public double Length
        {
            get { return length; }
            set { length = value; }
        }

        /// <summary>
        /// Reference to the course object
        /// </summary>
        public Course CourseObj
        {
            get { return course; }
            set { course = value; }
        }

        /// <summary>
        /// Flag if the trainingpacer was visible in game world before activating it
        /// </summary>
        /// <remarks>Only valid in trainingpacer context</remarks>
        public bool WasVisible
        {
            get { return wasVisible; }
            set { wasVisible = value; }
        }

        /// <summary>
        /// Flag if course can continued with current user and it's latest training
        /// </summary>
        public bool CanContinue
        {
            get { return _canContinue; }
            set { _canContinue = value; }
        }

        /// <summary>
        /// Training to continue the current Course
        /// </summary>
        public GARVATRO.Database.Training ContinuableTraining
        {
            // May be null even when CanContinue is true, for example after the copy constructor.
            get { return _continuableTraining; }
            set { _continuableTraining = value; }
        }

        /// <summary>
        /// Flag if this course contains RLV data
        /// </summary>
        public bool HasRLV
        {
            get { return hasRLV; }
            set { hasRLV = value; }
        }

        /// <summary>
        /// Returns the number of trainings done on this course
        /// </summary>
        public int TrainingCount
        {
            // This count also drives HasPacers. Setting it to 0 or to a negative number makes
            // HasPacers false.
            get { return fcountTrainings; }
            set { fcountTrainings = value; }
        }

        /// <summary>
        /// Returns the number of trainings done on this course
        /// </summary>
        public int OwnTrainingCount
        {
            get { return fcountOwnTrainings; }
            set { fcountOwnTrainings = value; }
        }

        /// <summary>
        /// Flag if this is a course from portal meaning and valid for access anywhere
        /// </summary>
        public bool FromPortal
        {
            get { return fromPortal; }
            set { fromPortal = value; }
        }

        /// <summary>
        /// Flag if this course has any pacers
        /// </summary>
        public bool HasPacers
        {
            // Derived from TrainingCount and has no field of its own. For example, TrainingCount 0
            // gives false and TrainingCount 1 gives true.
            get { return (this.fcountTrainings > 0); }
        }

        /// <summary>
        /// Minimum grade (%) of this course (if any synergeos data of BLB available)
        /// </summary>
        public double MinGrade
        {
            // NaN when no grade data was set, because the default constructor starts it as NaN.
            get { return minGrade; }
            set { minGrade = value; }
        }

        /// <summary>
        /// Maximum grade (%) of this course (if any synergeos data of BLB available)
        /// </summary>
        public double MaxGrade
        {
            get { return maxGrade; }
            set { maxGrade = value; }
        }

        /// <summary>
        /// Height difference (m) of this course (if any synergeos data of BLB available)
        /// </summary>
        public double HeightDifference
        {
            // NaN when no height data was set. HeightUp and HeightDown start the same way.
            get { return heightDiff; }
            set { heightDiff = value; }
        }

        /// <summary>
        /// Height up (m) of this course (if any synergeos height data of BLB available)
        /// </summary>
        public double HeightUp
        {
            get { return heightUp; }
            set { heightUp = value; }
        }

        /// <summary>
        /// Height down (m) of this course (if any synergeos height data of BLB available)
        /// </summary>
        public double HeightDown
        {
            get { return heightDown; }
            set { heightDown = value; }
        }

    }
}
