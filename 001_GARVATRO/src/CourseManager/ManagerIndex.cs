using System;
using System.Collections.Generic;
using System.Linq;
using GARVATRO.Database;

namespace GARVATRO.CourseManager
{
    public partial class Manager
    {
        /// <summary>
        /// A new course ID from the time and the C runtime's random numbers, not used by any cached course.
        /// </summary>
        public long generateID()
        {
            long id;
            do
            {
                id = (CRTImport._time64(0) << 15) | (long)CRTImport.rand();
            }
            while (findHeader(h => h.CourseID == id) != null);
            return id;
        }

        /// <summary>
        /// Index of the record of this file of that owner (-1: none) in the program or user courses,
        /// or in the online courses.
        /// </summary>
        protected int indexOf(List<Track> tracks, string fileName, long userID, bool online)
        {
            return tracks.FindIndex(t => t.FilePath == fileName && t.UserID == userID && t.OnlineCourse == online);
        }

        /// <summary>
        /// True when a cached course header is indexed by the track; a user's course only while its user exists.
        /// </summary>
        internal bool containsTrack(Track track, List<User> users)
        {
            if (!track.OnlineCourse && track.UserID >= 0 && !users.Any(u => u.ID == track.UserID))
            {
                return false;
            }
            return findHeader(h => h.TrackID == track.TrackID) != null;
        }

        private CourseHeader findHeader(Func<CourseHeader, bool> match)
        {
            foreach (var cache in new[] { Tuple.Create(_courseCache, _courseCacheMutex), Tuple.Create(_userCourseCache, _userCourseCacheMutex), Tuple.Create(_onlineCourseCache, _onlineCourseCacheMutex) })
            {
                cache.Item2.AcquireReaderLock(-1);
                try
                {
                    CourseHeader found = cache.Item1.FirstOrDefault(match);
                    if (found != null)
                    {
                        return found;
                    }
                }
                finally
                {
                    cache.Item2.ReleaseReaderLock();
                }
            }
            return null;
        }
    }

    public static class TrackExtensions
    {
        /// <summary>
        /// Whether the course manager still lists the course of this index record.
        /// </summary>
        public static bool containsTrackInCourseHeader(this Track track, List<User> users)
        {
            return Manager.Instance.containsTrack(track, users);
        }
    }
}
