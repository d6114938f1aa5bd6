using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using WelnoTor;
using PELLERIX.Common;
using GARVATRO.RLV;
using GARVATRO.Database.Common;

namespace GARVATRO.CourseManager
{
    /// <summary>
    /// The .krs course file: one XML element Course holding the course's settings as attributes,
    /// then its language strings (Lang), labels (Label), points (Point, with only the values the
    /// point has) and its video data (RLV).
    /// </summary>
    public partial class Course
    {
        internal void toXml(XmlDocument doc)
        {
            // The course is appended as the document's root element, so the document must not have
            // one yet. A declaration may come first.
            XmlElement e = doc.CreateElement("Course");
            doc.AppendChild(e);
            set(e, "ID", fid, "GUID", fguid, "Type", ftype, "FileVersion", fileVersion, "Name", fname, "Comment1", fcomment1, "Comment2", fcomment2,
                "VirtualDirectory", fvirtualDirectory, "URLToVideo", fURLToVideo, "Country", fCountry, "NoEnd", fnoEnd, "WithTargetPulse", fwithTargetPulse,
                "TargetPulse", ftargetPulse, "FixTargetPulse", ffixTargetPulse, "PulseFreeStep", fpulseFreeStep, "Customizable", fcustomizable,
                "MaxPulse", fmaxPulse, "IsIPNTest", fisIPNTest, "MinRPM", fMinRPM, "MaxRPM", fMaxRPM, "IsIPNCourse", fisIPNCourse, "SlotIndex", fslotIndex,
                "IsDeviceCourse", fisDeviceCourse, "WarmUpStages", fwarmUpStages, "CoolDownStages", fcoolDownStages, "ScaledStages", fScaledStages,
                "TotalStages", fTotalStages, "IsUserDeviceCourse", fisUserDeviceCourse, "NoMap", fNoMap, "HRCStartPower", fhrcStartPower);
            foreach (CourseLangStrings ls in langStrings)
            {
                set(add(e, "Lang"), "Language", ls.Language, "Name", ls.Name, "Comment1", ls.Comment1, "Comment2", ls.Comment2,
                    "VirtualDirectory", ls.VirtualDirectory, "URLToVideo", ls.URLToVideo);
            }
            foreach (CourseLabel cl in labels)
            {
                set(add(e, "Label"), "Name", cl.Name, "X", cl.Position.X, "Y", cl.Position.Y);
            }
            // The reader lock is held for the whole loop so the points can't change while they are
            // written.
            pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint p in points)
                {
                    XmlElement pe = add(e, "Point");
                    set(pe, "StepLength", p.StepLength, "MinRPM", p.MinRPM, "MaxRPM", p.MaxRPM, "RangeType", p.RangeType);
                    // Lon and Lat are written as a pair. fromXml checks only for Lon and then
                    // reads Lat as well.
                    if (p.HasPosition) set(pe, "Lon", p.GeoPosition.X, "Lat", p.GeoPosition.Y);
                    if (p.HasHeight) set(pe, "Height", p.Height);
                    if (p.HasWatt) set(pe, "Watt", p.Watt);
                    if (p.HasSpeed) set(pe, "Speed", p.Speed);
                    if (p.HasPulse) set(pe, "Pulse", p.Pulse);
                    if (p.HasRPM) set(pe, "RPM", p.RPM);
                    if (p.HasInclination) set(pe, "Inclination", p.Inclination);
                    if (p.HasBrakeLevel) set(pe, "BrakeLevel", p.BrakeLevel);
                    // The round-trip format keeps the DateTime kind, which fromXml reads back the
                    // same way.
                    if (p.HasDateTime) set(pe, "Timestamp", p.Timestamp);
                }
            }
            finally
            {
                pointsMutex.ReleaseReaderLock();
            }
            // At most one RLV element is written. When reading, a later RLV element replaces an
            // earlier one.
            if (_rlvCourse != null)
            {
                RLVCourse r = _rlvCourse;
                XmlElement re = add(e, "RLV");
                set(re, "Valid", r.Valid, "VideoFileName", r.VideoFileName, "FrameRate", r.FrameRate, "OriginalRunWeight", r.OriginalRunWeight, "FrameOffset", r.FrameOffset);
                // Both mapping elements are always written, even for a null mapping, because
                // fromXml takes exactly one of each and throws otherwise.
                mappingToXml(add(re, "Mapping"), r.FrameToDistanceMapping);
                mappingToXml(add(re, "SmoothMapping"), r.SmoothFrameToDistanceMapping);
                // Missing info boxes and segments are written as none, so they read back as empty
                // arrays, not null.
                foreach (InformationBox box in r.InfoBoxes ?? new InformationBox[0])
                {
                    XmlElement be = add(re, "InfoBox");
                    set(be, "Distance", box.Distance, "Frame", box.Frame, "Command", box.Command);
                    // The keys are language numbers, read back with number().
                    foreach (KeyValuePair<int, string> text in box.Text)
                    {
                        set(add(be, "Text"), "Language", text.Key, "Value", text.Value);
                    }
                }
                foreach (SegmentInfo si in r.SegmentInfos ?? new SegmentInfo[0])
                {
                    set(add(re, "Segment"), "Name", si.Name, "StartDistance", si.StartDistance, "EndDistance", si.EndDistance);
                }
            }
        }

        /// <summary>
        /// The strings, labels and points are added to the lists already there, not put in their
        /// place, so a course must be read only once. DistanceFromStart stays 0 until
        /// calculateDistances runs.
        /// </summary>
        internal void fromXml(XmlElement e)
        {
            // These attributes, like every flag and number below, are required. A missing or
            // malformed one throws and stops the read.
            fid = XmlConvert.ToInt64(e.GetAttribute("ID"));
            fguid = Guid.Parse(e.GetAttribute("GUID"));
            ftype = (CourseType)XmlConvert.ToInt32(e.GetAttribute("Type"));
            fileVersion = XmlConvert.ToInt32(e.GetAttribute("FileVersion"));
            // text() keeps a missing attribute as null, and set() leaves null out, so a null name
            // survives a save and load.
            fname = text(e, "Name");
            fcomment1 = text(e, "Comment1");
            fcomment2 = text(e, "Comment2");
            fvirtualDirectory = text(e, "VirtualDirectory");
            // A missing URLToVideo or Country reads as an empty string, not null.
            fURLToVideo = e.GetAttribute("URLToVideo");
            fCountry = e.GetAttribute("Country");
            fnoEnd = flag(e, "NoEnd");
            fwithTargetPulse = flag(e, "WithTargetPulse");
            ftargetPulse = number(e, "TargetPulse");
            ffixTargetPulse = flag(e, "FixTargetPulse");
            fpulseFreeStep = flag(e, "PulseFreeStep");
            fcustomizable = flag(e, "Customizable");
            fmaxPulse = flag(e, "MaxPulse");
            fisIPNTest = flag(e, "IsIPNTest");
            fMinRPM = number(e, "MinRPM");
            fMaxRPM = number(e, "MaxRPM");
            fisIPNCourse = flag(e, "IsIPNCourse");
            fslotIndex = number(e, "SlotIndex");
            fisDeviceCourse = flag(e, "IsDeviceCourse");
            fwarmUpStages = number(e, "WarmUpStages");
            fcoolDownStages = number(e, "CoolDownStages");
            fScaledStages = number(e, "ScaledStages");
            fTotalStages = number(e, "TotalStages");
            fisUserDeviceCourse = flag(e, "IsUserDeviceCourse");
            fNoMap = flag(e, "NoMap");
            fhrcStartPower = number(e, "HRCStartPower");

            foreach (XmlElement le in Helper.getElements(e, "Lang"))
            {
                langStrings.Add(new CourseLangStrings
                {
                    Language = (ushort)number(le, "Language"),
                    Name = text(le, "Name"),
                    Comment1 = text(le, "Comment1"),
                    Comment2 = text(le, "Comment2"),
                    VirtualDirectory = text(le, "VirtualDirectory"),
                    URLToVideo = le.GetAttribute("URLToVideo")
                });
            }
            foreach (XmlElement le in Helper.getElements(e, "Label"))
            {
                labels.Add(new CourseLabel { Name = text(le, "Name"), Position = new Point2D(real(le, "X"), real(le, "Y")) });
            }
            foreach (XmlElement pe in Helper.getElements(e, "Point"))
            {
                CoursePoint p = new CoursePoint();
                p.StepLength = real(pe, "StepLength");
                p.MinRPM = number(pe, "MinRPM");
                p.MaxRPM = number(pe, "MaxRPM");
                p.RangeType = number(pe, "RangeType");
                // Lat is read only together with Lon.
                if (pe.HasAttribute("Lon")) p.GeoPosition = new Point2D(real(pe, "Lon"), real(pe, "Lat"));
                // Only the values found are set, so the point's Has* flags match the file.
                if (pe.HasAttribute("Height")) p.Height = real(pe, "Height");
                if (pe.HasAttribute("Watt")) p.Watt = number(pe, "Watt");
                if (pe.HasAttribute("Speed")) p.Speed = real(pe, "Speed");
                if (pe.HasAttribute("Pulse")) p.Pulse = number(pe, "Pulse");
                if (pe.HasAttribute("RPM")) p.RPM = number(pe, "RPM");
                if (pe.HasAttribute("Inclination")) p.Inclination = real(pe, "Inclination");
                if (pe.HasAttribute("BrakeLevel")) p.BrakeLevel = number(pe, "BrakeLevel");
                // The position setter converts with the UTM zone current at reading time.
                if (pe.HasAttribute("Timestamp")) p.Timestamp = XmlConvert.ToDateTime(pe.GetAttribute("Timestamp"), XmlDateTimeSerializationMode.RoundtripKind);
                points.Add(p);
            }
            foreach (XmlElement re in Helper.getElements(e, "RLV"))
            {
                RLVCourse r = new RLVCourse();
                r.Valid = flag(re, "Valid");
                r.VideoFileName = text(re, "VideoFileName");
                // Floats are written with their float text and read back through double.
                r.FrameRate = (float)real(re, "FrameRate");
                r.OriginalRunWeight = (float)real(re, "OriginalRunWeight");
                r.FrameOffset = number(re, "FrameOffset");
                // Single throws when the Mapping element is missing or repeated.
                r.FrameToDistanceMapping = mappingFromXml(Helper.getElements(re, "Mapping").Single());
                r.SmoothFrameToDistanceMapping = mappingFromXml(Helper.getElements(re, "SmoothMapping").Single());
                r.InfoBoxes = Helper.getElements(re, "InfoBox").Select(be =>
                {
                    InformationBox box = new InformationBox { Distance = (float)real(be, "Distance"), Frame = number(be, "Frame"), Command = number(be, "Command") };
                    foreach (XmlElement te in Helper.getElements(be, "Text"))
                    {
                        // When a language appears twice, its last text wins.
                        box.Text[number(te, "Language")] = te.GetAttribute("Value");
                    }
                    return box;
                }).ToArray();
                r.SegmentInfos = Helper.getElements(re, "Segment").Select(se => new SegmentInfo
                {
                    Name = text(se, "Name"),
                    StartDistance = (float)real(se, "StartDistance"),
                    EndDistance = (float)real(se, "EndDistance")
                }).ToArray();
                _rlvCourse = r;
            }
        }

        /// <summary>
        /// A mapping that is not set is written without entries and marked Null.
        /// </summary>
        private static void mappingToXml(XmlElement me, FrameToDistance[] mapping)
        {
            if (mapping == null)
            {
                set(me, "Null", true);
                return;
            }
            foreach (FrameToDistance f in mapping)
            {
                set(add(me, "Frame"), "Number", f.FrameNumber, "Distance", f.Distance, "DistancePerFrame", f.DistancePerFrame);
            }
        }

        private static FrameToDistance[] mappingFromXml(XmlElement me)
        {
            // Any Null attribute means null, whatever its value. A mapping without Null and
            // without frames reads as an empty array.
            if (me.HasAttribute("Null"))
            {
                return null;
            }
            return Helper.getElements(me, "Frame").Select(f => new FrameToDistance(XmlConvert.ToUInt32(f.GetAttribute("Number")), (float)real(f, "Distance"), (float)real(f, "DistancePerFrame"))).ToArray();
        }

        private static XmlElement add(XmlElement parent, string name)
        {
            XmlElement e = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(e);
            return e;
        }

        /// <summary>
        /// Sets name/value pairs as attributes; a null text is left out.
        /// </summary>
        private static void set(XmlElement e, params object[] pairs)
        {
            // The pairs alternate name and value. An odd count throws at pairs[i + 1].
            for (int i = 0; i < pairs.Length; i += 2)
            {
                object v = pairs[i + 1];
                string s;
                // A null value writes no attribute at all. This is how text() later tells it apart
                // from an empty string.
                if (v == null) continue;
                else if (v is bool) s = XmlConvert.ToString((bool)v);
                else if (v is double) s = XmlConvert.ToString((double)v);
                else if (v is float) s = XmlConvert.ToString((float)v);
                else if (v is DateTime) s = XmlConvert.ToString((DateTime)v, XmlDateTimeSerializationMode.RoundtripKind);
                else if (v is Enum) s = Convert.ToInt32(v).ToString();
                else s = Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
                e.SetAttribute((string)pairs[i], s);
            }
        }

        private static string text(XmlElement e, string name)
        {
            return e.HasAttribute(name) ? e.GetAttribute(name) : null;
        }

        private static bool flag(XmlElement e, string name)
        {
            // XmlConvert accepts "true", "false", "1" and "0". A missing attribute throws.
            return XmlConvert.ToBoolean(e.GetAttribute(name));
        }

        private static int number(XmlElement e, string name)
        {
            return XmlConvert.ToInt32(e.GetAttribute(name));
        }

        private static double real(XmlElement e, string name)
        {
            return XmlConvert.ToDouble(e.GetAttribute(name));
        }
    }
}
