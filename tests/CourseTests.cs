using System;
using System.Collections.Generic;
using System.IO;
using GARVATRO.CourseManager;
using GARVATRO.Database.Common;
using GARVATRO.RLV;
using WelnoTor;
using Xunit;

namespace Tests
{
    public class CourseTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with the gate open. That
        /// includes tests that run after InitializeCourseManagerRefuses.
        /// </summary>
        public CourseTests()
        {
            ProtectionGate.Open();
        }

        /// <summary>
        /// Values come in pairs of (step length, height), so an odd count throws on stepAndHeight[i
        /// + 1]. i is the even index, so point k gets Watt 100 + 2k and latitude 47 + 0.002k.
        /// Distances are only derived by the final calculateDistances.
        /// </summary>
        internal static Course stepCourse(CourseType type, params double[] stepAndHeight)
        {
            Course c = new Course();
            c.CourseType = type;
            for (int i = 0; i < stepAndHeight.Length; i += 2)
            {
                CoursePoint p = new CoursePoint();
                p.StepLength = stepAndHeight[i];
                p.Height = stepAndHeight[i + 1];
                p.Watt = 100 + i;
                p.GeoPosition = new Point2D(8.5, 47 + i * 0.001);
                c.addPoint(p);
            }
            c.calculateDistances();
            return c;
        }

        [Fact]
        public void InitializeCourseManagerRefuses()
        {
            try
            {
                // After the refused call, Course and RLVCourse constructors throw. The finally
                // reopens the gate so later tests can still build courses.
                Exception e = Assert.Throws<Exception>(() => Manager.initializeCourseManager());
                Assert.Equal("This is not allowed!", e.Message);
                Assert.False(Manager.Initialized);
                Assert.Equal("NOT INITIALIZED!", Assert.Throws<Exception>(() => new Course()).Message);
                Assert.Throws<Exception>(() => new RLVCourse());
            }
            finally
            {
                ProtectionGate.Open();
            }
        }

        [Fact]
        public void CourseModelValues()
        {
            // A point's step length is the way to the next point. Distances are therefore 0, 100,
            // 300, 400. Up is 10 + 30 = 40, down is 10, and the difference is 130 - 100 = 30.
            // Pitch is in percent over the step: (100 - 110) / 200 = -5 and (130 - 100) / 100 =
            // 30.
            Course c = stepCourse(CourseType.POWER_DISTANCE_COURSE, 100, 100, 200, 110, 100, 100, 0, 130);
            Assert.False(c.IsTimeBased);
            Assert.Equal(new[] { 0.0, 100, 300, 400 }, c.Points.ConvertAll(p => p.DistanceFromStart));
            Assert.Equal(400, c.getLengthFromStepLength());
            Assert.Equal(400, c.getLengthInMeter());
            Assert.Equal(40, c.HeightUp);
            Assert.Equal(10, c.HeightDown);
            Assert.Equal(30, c.HeightDiff);
            Assert.Equal(-5, c.MinPitch, 9);
            Assert.Equal(30, c.MaxPitch, 9);
            // 250 lies in the segment that starts at 100. Past the end the index is the last
            // point, 3. Before the start it is -1.
            Assert.Equal(1, c.getPathIndex(250));
            Assert.Equal(3, c.getPathIndex(999));
            Assert.Equal(-1, c.getPathIndex(-1));

            Course timed = stepCourse(CourseType.POWER_STEP_COURSE, 60, 0, 60, 0);
            Assert.True(timed.IsTimeBased);

            // With step lengths 0, the length comes from the geo positions. These are 0.002° of
            // latitude apart, about 222 m each, so two gaps give about 445 m.
            Course video = stepCourse(CourseType.ANIMATION_COURSE, 0, 400, 0, 400, 0, 400);
            Assert.InRange(video.getLengthInMeter(), 443, 446);
            Assert.InRange(video.getPoint(2).DistanceFromStart, 443, 446);

            c.setName("Hill");
            c.setVirtualDirectory("Tours/Alps");
            // Name gives the 1031 string here. getName(1033) has no entry for 1033 and gives the
            // name from setName.
            c.LangStrings.Add(new CourseLangStrings { Language = 1031, Name = "Berg", Comment1 = "steil" });
            Assert.Equal("Berg", c.Name);
            Assert.Equal("Hill", c.getName(1033));
            Assert.Equal("steil", c.getComment1(1031));
            c.CourseType = CourseType.ctPulse;
            // The type label, the directory parts split at '/', and the name are joined with " -
            // ". An empty course still yields its separators.
            Assert.Equal("Puls - Tours - Alps - Hill", c.statName());
            Assert.Equal("Animation -  - ", new Course().statName());
        }

        [Fact]
        public void EvalRangesGroupPointsOfOneRangeType()
        {
            // There are five points 10 m apart. Range type 0 makes no range. Types 2, 2 form one
            // range, from index 1 to 2, with distances 10 to 20. Type 3 starts the next range at
            // index 3.
            Course c = stepCourse(CourseType.POWER_STEP_COURSE, 10, 0, 10, 0, 10, 0, 10, 0, 10, 0);
            int[] types = { 0, 2, 2, 3, 0 };
            for (int i = 0; i < types.Length; i++)
            {
                CoursePoint p = c.getPoint(i);
                p.RangeType = types[i];
                c.replacePoint(i, p);
            }
            List<CourseRange> ranges = c.EvalRanges;
            Assert.Equal(2, ranges.Count);
            Assert.Equal(new object[] { 2, 1, 2, 10.0, 20.0 }, new object[] { ranges[0].Type, ranges[0].StartIndex, ranges[0].EndIndex, ranges[0].StartDistance, ranges[0].EndDistance });
            Assert.Equal(3, ranges[1].StartIndex);
        }

        [Fact]
        public void NoEndCourseGrowsWhenPowerIsRaisedAtItsEnd()
        {
            // Raising the power at 160 splits the second point. Its step shrinks from 100 to 60,
            // and a third point is added at 160 with 20 W more. This works because NoEnd lets the
            // course grow.
            Course c = stepCourse(CourseType.POWER_DISTANCE_COURSE, 100, 0, 100, 0);
            c.NoEnd = true;
            Assert.True(c.incPower(160, 300, 20));
            Assert.Equal(3, c.getNumberOfPoints());
            Assert.Equal(60, c.getPoint(1).StepLength);
            Assert.Equal(c.getPoint(1).Watt + 20, c.getPoint(2).Watt);
            Assert.Equal(160, c.getPoint(2).DistanceFromStart);
        }

        [Fact]
        public void KrsSaveAndLoadGiveAnEqualCourse()
        {
            Course c = stepCourse(CourseType.RUNNING_VIDEO_COURSE, 0, 400, 0, 410);
            c.ID = 4711;
            c.GUID = Guid.NewGuid();
            c.setName("Lake");
            c.Country = "CH";
            c.NoMap = true;
            c.TotalStages = 7;
            c.LangStrings.Add(new CourseLangStrings { Language = 1031, Name = "See", URLToVideo = "http://video/see" });
            c.addLabel(new CourseLabel { Name = "Start", Position = new Point2D(8.5, 47) });
            CoursePoint p = c.getPoint(1);
            p.Pulse = 120;
            p.Timestamp = new DateTime(2017, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            c.replacePoint(1, p);
            RLVCourse rlv = new RLVCourse { VideoFileName = "lake.avi", FrameRate = 25, FrameToDistanceMapping = new[] { new FrameToDistance(0, 0, 0.5f), new FrameToDistance(100, 50, 0.5f) } };
            InformationBox box = new InformationBox { Frame = 10, Command = 2 };
            box.Text[1031] = "Achtung";
            rlv.InfoBoxes = new[] { box };
            c.RLVCourse = rlv;

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".krs");
            try
            {
                Assert.True(CourseLoader.savePathToFile(file, c, true));
                // Once the file exists, saving with false returns false.
                Assert.False(CourseLoader.savePathToFile(file, c, false));
                Assert.Equal(4711, CourseLoader.LoadPathID(file));
                Course back = CourseLoader.loadPathFromFile(file);
                Assert.Equal(file, back.Filename);
                Assert.Equal(new object[] { c.GUID, CourseType.RUNNING_VIDEO_COURSE, "Lake", "See", "CH", true, 7, "Start" },
                    new object[] { back.GUID, back.CourseType, back.getName(0), back.getName(1031), back.Country, back.NoMap, back.TotalStages, back.getLabel(0).Name });
                Assert.Equal("http://video/see", back.GetURLToVideo(1031));
                CoursePoint q = back.getPoint(1);
                // Watt 102 comes from stepCourse at index 2. Setting Pulse makes HasPulse true,
                // and nothing set a speed.
                Assert.Equal(new object[] { 410.0, 102, 120, p.Timestamp, true, false }, new object[] { q.Height, q.Watt, q.Pulse, q.Timestamp, q.HasPulse, q.HasSpeed });
                Assert.True(q.GeoPosition == p.GeoPosition);
                Assert.Equal(c.getLengthInMeter(), back.getLengthInMeter(), 6);
                Assert.Equal(50f, back.RLVCourse.FrameToDistanceMapping[1].Distance);
                // The smoothed mapping is not written to the file, so it comes back null.
                Assert.Null(back.RLVCourse.SmoothFrameToDistanceMapping);
                Assert.Equal("Achtung", back.RLVCourse.InfoBoxes[0].Text[1031]);

                // A file with no course gives null and ID 0 rather than an exception.
                File.WriteAllText(file, "<NoCourse/>");
                Assert.Null(CourseLoader.loadPathFromFile(file));
                Assert.Equal(0, CourseLoader.LoadPathID(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ChangeCoordSystemMovesPointsIntoTheCourseZone()
        {
            // The zone is static and starts at 1 so that the change shows. Longitude 8.5 lies in
            // zone floor((8.5 + 180) / 6) + 1 = 32.
            CoordConvert.CurrentUTMZone = 1;
            Course c = stepCourse(CourseType.ANIMATION_COURSE, 0, 0, 0, 0);
            Manager.changeCoordSystem(c);
            Assert.Equal(32, CoordConvert.CurrentUTMZone);
            Assert.True(c.getPoint(1).Position2D == CoordConvert.geoToUTM(c.getPoint(1).GeoPosition, 32));
        }

        [Fact]
        public void RlvLookups()
        {
            RLVCourse rlv = new RLVCourse
            {
                FrameToDistanceMapping = new[] { new FrameToDistance(100, 50, 0.5f), new FrameToDistance(200, 150, 1f), new FrameToDistance(300, 200, 0.5f) }
            };
            // Entries are (frame, distance, speed). Distance 100 lies halfway between distance 50
            // (frame 100) and 150 (frame 200), which gives frame 150. The reverse lookup gives
            // distance 100.
            Assert.Equal(150, rlv.getFrameNumber(100f));
            Assert.Equal(100f, rlv.getDistance(150));
            // Distance 160 takes the speed of the entry at 150. A distance before the first entry
            // takes the first speed.
            Assert.Equal(1f, rlv.getSpeed(160f));
            Assert.Equal(0.5f, rlv.getSpeed(10f));
            Assert.Equal(1f, rlv.getSpeed(250));

            InformationBox start = new InformationBox { Distance = 0 };
            start.Text[1031] = "Start";
            InformationBox bridge = new InformationBox { Frame = 250, Command = 3 };
            bridge.Text[1033] = "Bridge";
            rlv.InfoBoxes = new[] { start, bridge };
            int index = 0, frame = 0, command = 0;
            float distance = 0;
            Assert.Equal("Start", rlv.getInfoBox(120, 100, ref index, ref frame, ref distance, ref command));
            Assert.Equal(0, index);
            // The bridge has text only for 1033, so the result is empty. Its index, frame and
            // command still come back through the ref arguments.
            Assert.Equal("", rlv.getInfoBox(120, 260, ref index, ref frame, ref distance, ref command));
            Assert.Equal(new[] { 1, 250, 3 }, new[] { index, frame, command });

            // The figures are taken over the gaps from 0. Distances give 50, 100, 50: minimum 50,
            // maximum 100, average 200/3. Frames give 100 each. Speeds 0.5, 1, 0.5 average 2/3.
            rlv.calculateInfoAvMinMax();
            Assert.Equal(new[] { 50f, 100f }, new[] { rlv.MinimumDistance, rlv.MaximumDistance });
            Assert.Equal(200f / 3, rlv.AverageDistance, 3);
            Assert.Equal(100u, rlv.AverageFrame);
            Assert.Equal(2f / 3, rlv.AverageSpeed, 3);

            // The copy keeps its own mapping. On the original, an empty smoothed mapping is used
            // instead of the plain one, which gives frame 0.
            RLVCourse copy = new RLVCourse(rlv);
            rlv.SmoothFrameToDistanceMapping = new FrameToDistance[0];
            Assert.Equal(0, rlv.getFrameNumber(100f));
            Assert.Equal(150, copy.getFrameNumber(100f));
        }
    }
}
