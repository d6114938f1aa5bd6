using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GARVATRO.CourseManager;
using GARVATRO.Database;
using GARVATRO.Database.Common;
using Xunit;

namespace Tests
{
    public class ManagerTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "mgr" + Guid.NewGuid().ToString("N"));
        private readonly Manager manager;
        private readonly User anna;

        public ManagerTests()
        {
            // The folder ends in "\\" because COURSE_PATH is appended by plain concatenation.
            manager = ProtectionGate.Open();
            Manager.ProgramFolder = Path.Combine(root, "Program") + "\\";
            Manager.DataFolder = Path.Combine(root, "Data");
            Directory.CreateDirectory(Manager.ProgramFolder + Manager.COURSE_PATH);
            // This is the same singleton DatabaseTests uses. Dispose kills it before deleting the
            // folder.
            DB.Instance.DatabaseFilename = Path.Combine(root, "ElnerioUsers.db");
            DB.Instance.openDB();
            anna = new User(DB.Instance);
            anna.create("Anna", DB.Instance.getRoot(""));
        }

        public void Dispose()
        {
            DB.killInstance();
            Directory.Delete(root, true);
        }

        private static Course course(long id, CourseType type, string country, bool withPulse)
        {
            // Two points of 60 m each. The header Length of these courses equals their point
            // count: 2 here, 6 for the free step course.
            Course c = CourseTests.stepCourse(type, 60, 400, 60, 420);
            c.ID = id;
            c.GUID = Guid.NewGuid();
            c.setName("Course " + id);
            c.setVirtualDirectory("");
            c.Country = country;
            // Only courses built with withPulse get Pulse on their points, which decides the
            // PulseType listing below.
            for (int i = 0; withPulse && i < c.getNumberOfPoints(); i++)
            {
                CoursePoint p = c.getPoint(i);
                p.Pulse = 120;
                c.replacePoint(i, p);
            }
            return c;
        }

        private static long syncMarks()
        {
            return (long)DatabaseTests.sql(DB.Instance, "SELECT COUNT(*) FROM TrackSync");
        }

        [Fact]
        public void CreateIndexListsTheCourseFolders()
        {
            string program = Manager.ProgramFolder + Manager.COURSE_PATH;
            CourseLoader.savePathToFile(program + "Sport01.krs", course(1, CourseType.POWER_STEP_COURSE, "DE", false), true);
            CourseLoader.savePathToFile(program + "Pulse01.krs", course(2, CourseType.POWER_INTERVALL_COURSE, "AT", false), true);
            CourseLoader.savePathToFile(program + "Pulse02.krs", course(3, CourseType.POWER_INTERVALL_COURSE, "DE", true), true);
            CourseLoader.savePathToFile(program + "Animation01.krs", course(4, CourseType.RUNNING_VIDEO_COURSE, "", false), true);
            // Broken.krs is not a course and is skipped. That leaves 4 program, 1 online and 1
            // user course, so 6 tracks.
            File.WriteAllText(program + "Broken.krs", "no course");
            manager.saveOnlineCourse(course(5, CourseType.WALKING_COURSE, "CH", false));
            manager.saveUserCourse(course(6, CourseType.POWER_DISTANCE_COURSE, "IT", false), anna);

            Manager fresh = ProtectionGate.Open();
            fresh.createIndex();
            Assert.Equal(6, DB.Instance.getTracks().Count);
            // Listing goes by category: the POWER_STEP course appears under FITNESS_COURSE and the
            // RUNNING_VIDEO course under ANIMATION_COURSE.
            Assert.Equal(new long[] { 1 }, fresh.getCourses(CourseType.FITNESS_COURSE).Select(h => h.CourseID));
            Assert.Equal(new long[] { 4 }, fresh.getCourses(CourseType.ANIMATION_COURSE).Select(h => h.CourseID));
            // TYPE_WATT lists both interval courses. TYPE_SPEED lists only course 3, the one with
            // pulse values.
            Assert.Equal(new long[] { 2, 3 }, fresh.getCourses(CourseType.POWER_INTERVALL_COURSE, PulseType.TYPE_WATT).Select(h => h.CourseID).OrderBy(i => i));
            Assert.Equal(new long[] { 3 }, fresh.getCourses(CourseType.POWER_INTERVALL_COURSE, PulseType.TYPE_SPEED).Select(h => h.CourseID));
            Assert.Equal(new long[] { 5 }, fresh.getOnlineCourses(CourseType.WALKING_COURSE).Select(h => h.CourseID));
            CourseHeader online = fresh.getOnlineCourses(CourseType.WALKING_COURSE)[0];
            CourseHeader copy = new CourseHeader(online);
            Assert.Equal(new object[] { true, online.TrackID, online.Length }, new object[] { copy.OnlineCourse, copy.TrackID, copy.Length });
            Assert.Equal(new long[] { 6 }, fresh.getUserCourses(CourseType.FITNESS_COURSE, anna).Select(h => h.CourseID));
            // Course 4 has an empty country and is left out, and DE counts once. The order is not
            // fixed, so both sides are sorted.
            Assert.Equal(new[] { "AT", "DE", "IT", "CH" }.OrderBy(s => s), fresh.GetLocalCountries().OrderBy(s => s));
            Assert.True(fresh.hasCourse(6));
            Assert.False(fresh.hasCourse(7));
            Course loaded = fresh.getCourse(1);
            Assert.Equal(program + "Sport01.krs", loaded.Filename);
            Assert.Equal(2, fresh.getCourses(CourseType.POWER_STEP_COURSE)[0].Length);

            // a second index reuses the records; the record of a removed file is deleted
            List<long> ids = DB.Instance.getTracks().Select(t => t.TrackID).ToList();
            // The second index keeps the TrackIDs of the remaining files. fresh's cache still
            // holds the removed file's old ID.
            File.Delete(program + "Sport01.krs");
            Manager again = ProtectionGate.Open();
            again.createIndex();
            Assert.Equal(ids.Where(id => id != fresh.getCourses(CourseType.FITNESS_COURSE)[0].TrackID), DB.Instance.getTracks().Select(t => t.TrackID));
            Assert.False(again.hasCourse(1));

            // a listing that fails leaves the caches usable from other threads
            Manager.DataFolder = null;
            // With DataFolder null the listing fails. The 5 s wait on another thread shows no
            // cache lock was left held.
            again.loadCourseInformationsFast();
            Assert.True(Task.Run(() => again.getOnlineCourses(CourseType.WALKING_COURSE)).Wait(5000));
        }

        [Fact]
        public void UserCourseIsSavedUpdatedAndDeleted()
        {
            Course c = course(10, CourseType.POWER_STEP_COURSE, "DE", false);
            manager.saveUserCourse(c, anna);
            // The file name follows the course type: a POWER_STEP course is stored as Sport01.krs.
            string file = Path.Combine(Manager.DataFolder, Manager.USER_COURSE_PATH + anna.FolderName) + "\\Sport01.krs";
            Assert.True(File.Exists(file));
            Track t = DB.Instance.getTracks().Single();
            Assert.Equal(new object[] { 10L, (long)anna.ID, false, "Sport01.krs" }, new object[] { t.CourseID, t.UserID, t.OnlineCourse, t.FilePath });

            c.setName("Renamed");
            manager.updateUserCourse(c, new DateTime(2017, 1, 1, 12, 0, 0));
            Assert.Equal("Renamed", DB.Instance.getTracks().Single().Name);
            Assert.Equal("Renamed", CourseLoader.loadPathFromFile(file).getName(0));
            Assert.Equal(new DateTime(2017, 1, 1, 12, 0, 0), DB.Instance.getTracks().Single().Modified);

            DB.Instance.closeDB();
            // With the database closed, the delete throws. Reading from another thread must still
            // return within 5 s.
            Assert.Throws<InvalidOperationException>(() => manager.deleteUserCourse(c, anna));
            Assert.True(Task.Run(() => manager.getUserCourses(anna)).Wait(5000));
            DB.Instance.openDB();
            manager.deleteUserCourse(c, anna);
            Assert.False(File.Exists(file));
            Assert.Empty(DB.Instance.getTracks());
            Assert.Empty(manager.getUserCourses(anna));
            Assert.Equal(1, syncMarks());
        }

        [Fact]
        public void OnlineCourseIsSavedAndDeleted()
        {
            Course c = course(20, CourseType.ANIMATION_COURSE, "FR", false);
            manager.saveOnlineCourse(c);
            string file = Path.Combine(Manager.DataFolder, Manager.ONLINE_COURSE_PATH) + "Animation01.krs";
            Assert.True(File.Exists(file));
            Assert.True(DB.Instance.getTracks().Single().OnlineCourse);
            // getCourse returns the saved instance itself, not a reloaded copy.
            Assert.Same(c, manager.getCourse(20));

            manager.deleteOnlineCourse(c);
            Assert.False(File.Exists(file));
            Assert.Empty(DB.Instance.getTracks());
            Assert.Equal(0, syncMarks());
        }

        [Fact]
        public void FreeStepCourseRisesToFourHundredWatt()
        {
            Course c = manager.generateFreeStepCourse(anna, "Steps", "Free", "c1", "c2", 150, 2, 130);
            // Two points per level: 150, then 300, then 400 where 450 would pass the top. Starting
            // above 400, at 401, gives no points.
            Assert.Equal(new[] { 150, 150, 300, 300, 400, 400 }, c.Points.Select(p => p.Watt));
            Assert.Equal(CourseType.POWER_INTERVALL_COURSE, c.CourseType);
            // generateID gives an ID other than the one the new course already took.
            Assert.NotEqual(c.ID, manager.generateID());
            Assert.Equal(6, manager.getUserCourses(anna).Single().Length);
            Assert.Empty(manager.generateFreeStepCourse(anna, "Too much", "", "", "", 401, 1, 130).Points);
        }
    }
}
