/*
 * Holds three integer codes and six separate course lists: one for the device, one for guests and
 * four numbered users. The constructor creates every list empty, and get-only properties hand out
 * those same instances, so callers can add or remove courses but cannot replace a list.
 */
using System.Collections.Generic;

namespace GARVATRO.CourseManager
{
    public class DevicePrograms
    {
        /// <summary>
        /// The three codes start at zero and their setters store any value unchecked.
        /// </summary>
        private int _ioType;
        private int _devType;
        private int _displayType;
        /// <summary>
        /// Each list is assigned only in the constructor, so none is null after construction.
        /// </summary>
        private List<Course> _deviceCourses;
        private List<Course> _guestCourses;
        private List<Course> _user1Courses;
        private List<Course> _user2Courses;
        private List<Course> _user3Courses;
        private List<Course> _user4Courses;
        public DevicePrograms()
        {
            _deviceCourses = new List<Course>();
            _guestCourses = new List<Course>();
            _user1Courses = new List<Course>();
            _user2Courses = new List<Course>();
            _user3Courses = new List<Course>();
            _user4Courses = new List<Course>();

        }

        public int IOType {
            get { return _ioType; } set { _ioType = value; }
        }

        public int DeviceType {
            get { return _devType; } set { _devType = value; }
        }

        public int DisplayType
        {
            get { return _displayType; } set { _displayType = value; }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so one caller's edits are visible to every
        /// other holder.
        /// </summary>
        public List<Course> DeviceCourses
        {
            get { return _deviceCourses; } 
        }
        public List<Course> GuestCourses
        {
            get { return _guestCourses; }
        }

        public List<Course> User1Courses
        {
            get { return _user1Courses; }
        }

        public List<Course> User2Courses
        {
            get { return _user2Courses; }
        }
        public List<Course> User3Courses
        {
            get { return _user3Courses; }
        }
        public List<Course> User4Courses
        {
            get { return _user4Courses; }
        }




    }
}
