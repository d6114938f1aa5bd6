/*
 * Holds one training course as an ordered list of course points plus its descriptive data, and
 * answers queries on it and edits it while other threads may read it. The point list is guarded by
 * a ReaderWriterLock: queries take the reader lock, and the point-editing and inc/dec methods take
 * the writer lock, while cloneObject locks only the source course. The inc/dec adjusters map a
 * time to a point index through getPathIndex. They then either shift every point from that index
 * to the end, or, for a NoEnd course at its last point, change that point or append a new one.
 * Height, pitch and bounding-box results are cached in fields, and the sentinel values that init
 * puts in them mean not yet computed. Text lookups search the per-language entries first and fall
 * back to plain fields.
 */
using System;
using System.Collections.Generic;
using WelnoTor;
using System.Threading;
using GARVATRO.RLV;

namespace GARVATRO.CourseManager
{
	public partial class Course
	{
		/// <summary>
		/// Copy constructor. With a source course the new object takes that course's data through
		/// cloneObject; without one it gets init's defaults. Only one of the two runs. In the copy
		/// path, fields that cloneObject does not copy, such as the two bounding-box flags, keep
		/// their C# defaults. Throws before any field is set when Manager.Initialized is false.
		/// </summary>
		public Course(Course p)
		{
            if (!Manager.Initialized)
            {
                throw new Exception("NOT INITIALIZED!");
            }
			langStrings = new List<CourseLangStrings>();
			labels = new List<CourseLabel>();
			points = new List<CoursePoint>();
			// Null marks the evaluation ranges as not built; the EvalRanges getter builds them on
			// its first read.
			evalRanges = null;
			// One lock per course guards the points list; PointsMutex hands out this same
			// instance.
			pointsMutex = new ReaderWriterLock();
			if (p != null)
			{
				cloneObject(p);
			}
			else
			{
				init();
			}
		}

        /// <summary>
        /// Same setup as the copy constructor without a source: empty lists, a fresh lock and
        /// init's defaults.
        /// </summary>
        public Course()
        {
            if (!Manager.Initialized)
            {
                throw new Exception("NOT INITIALIZED!");
            }
            langStrings = new List<CourseLangStrings>();
            labels = new List<CourseLabel>();
            points = new List<CoursePoint>();
            evalRanges = null;
            pointsMutex = new ReaderWriterLock();
            init();
        }

		/// <summary>
		/// Afterwards no language entry is left to match, so every localized getter returns its
		/// plain fallback field.
		/// </summary>
		public void clearLanguageStrings()
		{
			langStrings.Clear();
		}
		
		/// <summary>
		/// Returns the live list, not a copy, so entries added through it are seen at once by
		/// getName and the other localized getters.
		/// </summary>
		public List<CourseLangStrings> LangStrings
		{
			get
			{
				return langStrings;
			}
		}
		

		/// <summary>
		/// Adds up StepLength under the reader lock. For a device course only the first
		/// fScaledStages points count; otherwise all points do. Example: step lengths 100, 200 and
		/// 300 give 600 normally, 300 for a device course with ScaledStages 2, and 0 for a device
		/// course with ScaledStages 0.
		/// </summary>
		public double getLengthFromStepLength()
		{
			double lenM = 0;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                // For ordinary courses the conditional part is just true, so only the point count
                // limits the loop.
                for (int i = 0; ((fisDeviceCourse) ? (i < fScaledStages) : true) && (i < points.Count); i++)
                {
                    CoursePoint p = points[i];
                    lenM = p.StepLength + lenM;
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return lenM;
		}

		/// <summary>
		/// Returns the Name of the first language entry whose Language equals lang, even when that
		/// name is null or empty. Only when no entry matches does it fall back to fname.
		/// </summary>
		public string getName(ushort lang)
		{
            foreach (CourseLangStrings ls in langStrings)
            {
                if (ls.Language == lang)
                {
                    return ls.Name;
                }
            }

			return fname;
		}

		public string getName()
		{
			return getName(Manager.LANG_CODE);
		}

		/// <summary>
		/// Writes only the fallback field. A matching language entry still wins in getName, so the
		/// value set here is not necessarily what Name returns.
		/// </summary>
		public void setName(string name)
		{
			fname = name;
		}

		/// <summary>
		/// Reads for the current Manager.LANG_CODE but writes the fallback fname, so a get after a
		/// set returns the set value only when no entry for that language exists.
		/// </summary>
		public string Name
		{
			get
			{
				return getName(Manager.LANG_CODE);
			}
			set
			{
				fname = value;
			}
		}

		/// <summary>
		/// Same lookup as getName: the first entry with a matching language wins, even with an
		/// empty text, and fcomment1 is the fallback.
		/// </summary>
		public string getComment1(ushort lang)
		{
            foreach (CourseLangStrings ls in langStrings)
            {
                if (ls.Language == lang)
                {
                    return ls.Comment1;
                }
            }

			return fcomment1;
		}

		public string getComment1()
		{
			return getComment1(Manager.LANG_CODE);
		}

		public void setComment1(string comment)
		{
			fcomment1 = comment;
		}

		public string Comment1
		{
			get
			{
                return getComment1(Manager.LANG_CODE);
			}
			set
			{
				fcomment1 = value;
			}
		}


		/// <summary>
		/// Same lookup again, with fcomment2 as the fallback.
		/// </summary>
		public string getComment2(ushort lang)
		{
            foreach (CourseLangStrings ls in langStrings)
            {
                if (ls.Language == lang)
                {
                    return ls.Comment2;
                }
            }

			return fcomment2;
		}

		public string getComment2()
		{
		    return getComment2(Manager.LANG_CODE);
		}

		public void setComment2(string comment)
		{
			fcomment2 = comment;
		}

		public string Comment2
		{
			get
			{
			    return getComment2(Manager.LANG_CODE);
			}
			set
			{
				fcomment2 = value;
			}
		}

		/// <summary>
		/// Unlike getName, a matching entry counts only if its VirtualDirectory is neither null nor
		/// empty; otherwise the search goes on and may end at fvirtualDirectory. Example: an entry
		/// for lang with an empty directory falls through to the fallback value.
		/// </summary>
		public string getVirtualDirectory(ushort lang)
		{
            foreach (CourseLangStrings ls in langStrings)
            {
                if (ls.Language == lang && ls.VirtualDirectory != null && ls.VirtualDirectory != "")
                {
                    return ls.VirtualDirectory;
                }
            }

			return fvirtualDirectory;
		}

		public string getVirtualDirectory()
		{
			return getVirtualDirectory(Manager.LANG_CODE);
		}

		public void setVirtualDirectory(string vdir)
		{
			fvirtualDirectory = vdir;
		}

		public string VirtualDirectory
		{
			get
			{
				return getVirtualDirectory(Manager.LANG_CODE);
			}
			set
			{
				fvirtualDirectory = value;
			}
		}

		/// <summary>
		/// Same rule as getVirtualDirectory: a matching entry with a null or empty URL is passed
		/// over, and fURLToVideo is the fallback.
		/// </summary>
		public string GetURLToVideo(ushort lang)
		{
            foreach (CourseLangStrings ls in langStrings)
            {
                if (ls.Language == lang && ls.URLToVideo != null && ls.URLToVideo != "")
                {
                    return ls.URLToVideo;
                }
            }

			return fURLToVideo;
		}

		public string GetURLToVideo()
		{
			return GetURLToVideo(Manager.LANG_CODE);
		}

		public void SetURLToVideo(string url)
		{
			fURLToVideo = url;
		}

		public string URLToVideo
		{
			get
			{
				return GetURLToVideo(Manager.LANG_CODE);
			}
			set
			{
				fURLToVideo = value;
			}
		}

		public string Country
		{
			get
			{
				return fCountry;
			}
			set
			{
				fCountry = value;
			}
		}
		
		public Database.Common.CourseType CourseType
		{
			get
			{
				return ftype;
			}
			set
			{
				ftype = value;
			}
		}


		/// <summary>
		/// Stores new CourseLabel(label) rather than the caller's instance, the same way
		/// cloneObject copies labels.
		/// </summary>
		public void addLabel(CourseLabel label)
		{
			labels.Add(new CourseLabel(label));
		}

		/// <summary>
		/// The index goes straight to List.RemoveAt, so an out-of-range value throws
		/// ArgumentOutOfRangeException. The label list is not guarded by the points lock.
		/// </summary>
		public void removeLabel(int index)
		{
			labels.RemoveAt(index);
		}
		
		public void clearLabels()
		{
			labels.Clear();
		}

		public int getLabelCount()
		{
			return labels.Count;
		}

		/// <summary>
		/// Plain indexer access that throws on a bad index, unlike getPoint, which returns a
		/// default point.
		/// </summary>
		public CourseLabel getLabel(int index)
		{
			return labels[index];
		}

		public int FileVersion
		{
			get
			{
				return fileVersion;
			}
			set
			{
				fileVersion = value;
			}
		}

		public Guid GUID
		{
			get
			{
				return fguid;
			}
			set
			{
				fguid = value;
			}
		}

		public long ID
		{
			get
			{
				return fid;
			}
			set
			{
				fid = value;
			}
		}


		public string Filename
		{
			get
			{
				return ffilename;
			}
			set
			{
				ffilename = value;
			}
		}
		
		public bool NoEnd
		{
			get
			{
				return fnoEnd;
			}
			set
			{
				fnoEnd = value;
			}
		}

        public bool WithTargetPulse
        {
            get
            {
                return fwithTargetPulse;
            }
            set
            {
                fwithTargetPulse = value;
            }
        }

        public int TargetPulse
        {
            get
            {
                return ftargetPulse;
            }
            set
            {
                ftargetPulse = value;
            }
        }

        public bool FixTargetPulse
        {
            get
            {
                return ffixTargetPulse;
            }
            set
            {
                ffixTargetPulse = value;
            }
        }

        public bool PulseFreeStep
        {
            get
            {
                return fpulseFreeStep;
            }
            set
            {
                fpulseFreeStep = value;
            }
        }

        public bool Customizable
        {
            get
            {
                return fcustomizable;
            }
            set
            {
                fcustomizable = value;
            }
        }

        public bool MaxPulse
        {
            get
            {
                return fmaxPulse;
            }
			set
            {
                fmaxPulse = value;
            }
        }

        public bool IsIPNTest
        {
            get
            {
                return fisIPNTest;
            }
			set
            {
                fisIPNTest = value;
            }
        }

        public int MinRPM
        {
            get
            {
                return fMinRPM;
            }
            set
            {
                fMinRPM = value;
            }
        }

        public int MaxRPM
        {
            get
            {
                return fMaxRPM;
            }
            set
            {
                fMaxRPM = value;
            }
        }

        public bool IsIPNCourse
        {
            get
            {
                return fisIPNCourse;
            }
			set
            {
                fisIPNCourse = value;
            }
        }
        
        public int SlotIndex
        {
            get
            {
                return fslotIndex;
            }
            set
            {
                fslotIndex = value;
            }
        }

        /// <summary>
        /// Builds a label of the form type - subdirectories - name. The type text comes from the
        /// switch, the subdirectory parts from splitting the fallback fvirtualDirectory at '/', and
        /// the name from getName(lang). Example: ctRunning with directory "Trails/Alps" and name
        /// "Lake" gives "Running - Trails - Alps - Lake".
        /// </summary>
        public string statName(ushort lang)
        {
            string vdir;
            string name;
            string l;

            //Base
            vdir = null;
            // Types without a text leave vdir null. C# concatenation treats null as empty, so
            // ctBike with an empty directory and the name "Lake" yields " -  - Lake". ctEnd shares
            // the Animation text.
            switch (ftype)
            {
                case Database.Common.CourseType.ctFitness:
                    vdir = "Fitness";
                    break;
                case Database.Common.CourseType.ctAnimation:
                    vdir = "Animation";
                    break;
                case Database.Common.CourseType.ctRunning:
                    vdir = "Running";
                    break;
                case Database.Common.CourseType.ctPulse:
                    vdir = "Puls";
                    break;
                case Database.Common.CourseType.ctSport:
                    vdir = "Sport";
                    break;
                case Database.Common.CourseType.ctWalking:
                    vdir = "Walking";
                    break;
                case Database.Common.CourseType.ctNone:
                case Database.Common.CourseType.ctHRC:
                case Database.Common.CourseType.ctBike:
                case Database.Common.CourseType.ctErgometer:
                case Database.Common.CourseType.ctRel:
                    break;
                case Database.Common.CourseType.ctEnd:
                    vdir = "Animation";
                    break;
                default:
                    break;
            }

            //Subdir..
            l = fvirtualDirectory;
            // Uses the fallback directory, not the per-language one, and calls Split on it
            // directly, so fvirtualDirectory must not be null here; init sets it to "". An empty
            // directory still yields one empty part.
            string[] dirs = l.Split(new Char[] { '/' });
            // Each part, empty ones included, adds its own " - " separator, so a trailing '/' in
            // the directory adds an empty part at the end.
            for (int i = 0; i < dirs.Length; i++)
            {
                vdir += " - " + dirs[i];
            }

            //Name
            name = getName(lang);

            return vdir + " - " + name;
        }

        /// <summary>
        /// Uses language 0, not Manager.LANG_CODE as the other parameterless getters do.
        /// </summary>
        public string statName()
        {
            return statName(0);
        }
        public bool IsDeviceCourse
        {
            get
            {
                return fisDeviceCourse;
            }
			set
            {
                fisDeviceCourse = value;
            }
        }
        public int WarmUpStages
        {
            get
            {
                return fwarmUpStages;
            }
            set
            {
                fwarmUpStages = value;
            }
        }
        public int CoolDownStages
        {
            get
            {
                return fcoolDownStages;
            }
            set
            {
                fcoolDownStages = value;
            }
        }
        
        /// <summary>
        /// For device courses this limits how many points getLengthFromStepLength sums.
        /// </summary>
        public int ScaledStages
        {
            get
            {
                return fScaledStages;
            }
            set
            {
                fScaledStages = value;
            }
        }
        
        public int TotalStages
        {
            get
            {
                return fTotalStages;
            }
            set
            {
                fTotalStages = value;
            }
        }
        
        public bool IsUserDeviceCourse
        {
            get
            {
                return fisUserDeviceCourse;
            }
			set
            {
                fisUserDeviceCourse = value;
            }
        }

        public bool IsChanged
        {
            get
            {
                return fisChanged;
            }
			set
            {
                fisChanged = value;
            }
        }

        /// <summary>
        /// Returns the live list that the locked methods guard, not a copy. PointsMutex exposes the
        /// lock they use, for code that works on the list directly.
        /// </summary>
        public List<CoursePoint> Points
        {
            get
            {
                return points;
            }
        }

        public ReaderWriterLock PointsMutex
        {
            get
            {
                return pointsMutex;
            }
        }

        public List<CourseLabel> Labels
        {
            get
            {
                return labels;
            }
        }

        public bool HasRLV
        {
            get
            {
                return _rlvCourse != null;
            }
        }

        /// <summary>
        /// True only when an RLV course is attached and the URL for the current language is not the
        /// empty string; a URL alone is not enough. A null URL passes the inequality test.
        /// </summary>
        public bool HasURLToVideo
        {
            get
            {
                return _rlvCourse != null && GetURLToVideo(Manager.LANG_CODE) != "";
            }
        }

        public RLVCourse RLVCourse
        {
            get
            {
                return _rlvCourse;
            }
            set
            {
                _rlvCourse = value;
            }
        }

        public bool NoMap
        {
            get
            {
                return fNoMap;
            }
			set
            {
                fNoMap = value;
            }
        }

        public double LengthInMeter
        {
            get
            {
                return getLengthInMeter();
            }
        }

		//get maximum watt of course
		public double maxWatt()
		{
			// The maximum starts at 0, so an empty course, or one with only zero or negative Watt
			// values, returns 0.
			double maxWatt = 0;
			
			pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    double power;

                    power = cp.Watt;
                    if (power > maxWatt)
                    {
                        maxWatt = power;
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return maxWatt;
		}

		//Return the path inclination and points (in UTM!) at a given horizontal distance!
		//startPoint (in/out param) indicates the point index we will start from!
		//startPointDist (in/out param) indicates the total distance of the startPoint.
		public bool calculatePathPoint(ref int startPoint, ref double startPointDist, double hdist,
									   ref int index, ref CoursePoint point, ref double pitch)
		{
			int i;
			// prevDist is the running total at points[i-1], in DistanceFromStart divided by 1000,
			// as is hdist. It starts at the caller's startPointDist so that a search can resume
			// partway along the course. Example: DistanceFromStart 0, 500 and 1500 with hdist 0.8
			// gives totals 0, 0.5 and 1.5, so the hit lies between index 1 and index 2.
			double prevDist = startPointDist;
			double dist;
			bool found = false;
			CoursePoint cp1 = new CoursePoint(), cp2 = new CoursePoint();
			double prevToDist = 0;
			int thisPoint = 0;
			// A negative startPoint restarts at the first point and ignores the startPointDist
			// passed in.
			if (startPoint < 0)
			{
				startPoint = 0;
				prevDist = 0;
			}
			
			pointsMutex.AcquireReaderLock(-1);
            try
            {
                double dist2;
                dist = 0; //To avoid compiler warning
                // Walks the segments from points[i-1] to points[i]. A segment matches when hdist
                // lies between the totals at its two ends, both ends included, so a value exactly
                // on a shared point matches the earlier segment.
                for (i = startPoint + 1; i < points.Count; i++)
                {
                    CoursePoint prev, act;
                    act = points[i];
                    prev = points[i - 1];

                    dist = act.DistanceFromStart - prev.DistanceFromStart;
                    dist2 = dist / 1000 + prevDist;

                    if ((prevDist <= hdist) && (dist2 >= hdist))
                    {
                        cp1 = points[i - 1];
                        cp2 = points[i];

                        found = true;
                        thisPoint = i;
                        // Stepping back two makes the next call start its loop at i = thisPoint -
                        // 1, so the segment before the hit is checked first. In the example, the
                        // hit at i = 2 sets startPoint to 0 and startPointDist to 0.
                        startPoint = i - 2;
                        startPointDist = prevToDist;

                        break;
                    }
                    else
                    {
                        // prevToDist keeps the total one point further back; it becomes
                        // startPointDist when a later segment matches.
                        prevToDist = prevDist;
                        prevDist = dist2;
                    }
                }

                //Not less it is contained in last segment
                if (found == true)
                {
                    index = thisPoint;
                    //cp1 and cp2 is the points between the distance can be interpolated
                    if (dist < 10E-3)
                    {
                        //No valid distance
                        point = cp2;
                    }
                    else
                    {
                        // The mix factor is the share of the segment already covered. In the
                        // example it is (0.8 - 0.5) / (1000 / 1000) = 0.3. Segments shorter than
                        // 10E-3 (0.01) take cp2 instead, so the division never uses a near-zero
                        // length.
                        point.mix(cp1, cp2, (hdist - prevDist) / (dist / 1000));
                    }
                    // The pitch is the start point's Inclination divided by 100, not interpolated.
                    // When nothing matches, index, point and pitch keep the caller's values and
                    // false is returned; startPoint may still have been reset to 0.
                    pitch = cp1.Inclination / 100;
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return found;
		}

        /// <summary>
        /// Raises Watt at the point that getPathIndex finds for time, and returns whether anything
        /// changed; a negative index changes nothing. For a NoEnd course at its last point, that
        /// point is raised or a new point is appended. Otherwise every point from index to the end
        /// is raised by step.
        /// </summary>
        public bool incPower(int time,int maxPower,int step)
		{
			bool retVal=false;

			double ptime=time;
			int index;

			index=getPathIndex(ptime);
			if(index>-1)
			{
				pointsMutex.AcquireWriterLock(-1);
				try
				{
                    bool courseNoEnd = fnoEnd;

                    // dist is how far time lies past the last point's DistanceFromStart. If it
                    // reaches the threshold (5 when time-based, 50 otherwise) and the point is
                    // below maxPower, that point's StepLength becomes the rounded gap. A point
                    // with Watt + step, capped at maxPower, and StepLength 10 or 100 is then
                    // appended. Example: last point at 1000 with 150 W, time 1080, step 10,
                    // maxPower 300 gives StepLength 80 and a new 160 W point.
                    if (courseNoEnd && index == points.Count - 1)
                    {
                        double dist;
                        double ScaledStepLen;
                        //Just add some distance!
                        ScaledStepLen = (IsTimeBased) ? 5.0 : 50.0;
                        double BaseStepLen = (IsTimeBased) ? 10.0 : 100.0;
                        dist = ptime - points[index].DistanceFromStart; //distance in m
                        if (dist >= ScaledStepLen && points[index].Watt < maxPower)
                        {
                            CoursePoint ip = points[index];
                            ip.StepLength = Math.Round(dist);
                            points[index] = ip;

                            CoursePoint newPoint = new CoursePoint();
                            newPoint.Watt = points[index].Watt + step;
                            if (newPoint.Watt > maxPower)
                            {
                                newPoint.Watt = maxPower;
                            }
                            if (points[index].HasInclination)
                            {
                                newPoint.Inclination = points[index].Inclination;
                            }
                            newPoint.StepLength = BaseStepLen;
                            points.Add(newPoint);
                            // Distances are recalculated only after both the StepLength change and
                            // the append, and still inside the writer lock.
                            calculateDistances();
                            retVal = true;
                        }
                        else
                        {
                            // When the gap is below the threshold, or the point is already at
                            // maxPower, the last point is raised in place. It is stored only if
                            // the result stays within maxPower. Example: time 1030 in the case
                            // above gives dist 30 and turns the 150 W point into a 160 W point.
                            CoursePoint ip = points[index];
                            ip.Watt = ip.Watt + step;
                            if (ip.Watt <= maxPower)
                            {
                                points[index] = ip;
                                retVal = true;
                            }
                            else
                            {
                                retVal = false;
                            }
                        }
                    }
                    else
                    {
                        // The maximum is seeded with point 0's Watt and then scanned from index to
                        // the end, so point 0 counts even when index is later. The raise goes
                        // ahead only if that maximum plus step stays within maxPower. Example:
                        // Watts 100, 120 and 150, index 1, maxPower 160, step 10: 150 ≤ 150 gives
                        // 100, 130, 160; with step 20 nothing changes and false is returned.
                        CoursePoint ls = points[0];
                        double max; //maximum power of all points before or at index!
                        max = ls.Watt;
                        for (int i = index; i < points.Count; i++)
                        {
                            if (points[i].Watt > max)
                            {
                                max = points[i].Watt;
                            }
                        }

                        if (max <= maxPower - step)
                        {
                            for (int curr = index; curr < points.Count; curr++)
                            {
                                CoursePoint ip = points[curr];

                                ip.Watt = ip.Watt + step;
                                points[curr] = ip;
                            }
                            retVal = true;
                        }
                    }
				}
				finally
				{
					pointsMutex.ReleaseWriterLock();
				}
			}

			return retVal;
		}

        /// <summary>
        /// Mirror of incPower for lowering Watt. In the NoEnd case at the last point it appends a
        /// point with Watt - step, floored at minPower, or lowers the last point in place when the
        /// result stays at or above minPower.
        /// </summary>
        public bool decPower(int time,int minPower,int step)
		{
			bool retVal=false;
			
			double ptime=time;
			int index;

			index=getPathIndex(ptime);
			if(index>-1)
			{
				pointsMutex.AcquireWriterLock(-1);
				try
				{
                    bool courseNoEnd = fnoEnd;

                    if (courseNoEnd && index == points.Count - 1)
                    {
                        double dist;
                        double ScaledStepLen;
                        //Just add some distance!
                        ScaledStepLen = (IsTimeBased) ? 5.0 : 50.0;
                        double BaseStepLen = (IsTimeBased) ? 10.0 : 100.0;
                        dist = ptime - points[index].DistanceFromStart; //distance in m
                        if (dist >= ScaledStepLen && points[index].Watt > minPower)
                        {
                            CoursePoint ip = points[index];
                            ip.StepLength = Math.Round(dist);
                            points[index] = ip;

                            CoursePoint newPoint = new CoursePoint();
                            newPoint.Watt = points[index].Watt - step;
                            if (newPoint.Watt < minPower)
                            {
                                newPoint.Watt = minPower;
                            }
                            if (points[index].HasInclination)
                            {
                                newPoint.Inclination = points[index].Inclination;
                            }
                            newPoint.StepLength = BaseStepLen;
                            points.Add(newPoint);
                            calculateDistances();
                            retVal = true;
                        }
                        else
                        {
                            CoursePoint ip = points[index];
                            ip.Watt = ip.Watt - step;
                            if(ip.Watt >= minPower)
                            {
                                points[index] = ip;
                                retVal = true;
                            }
                            else
                            {
                                retVal = false;
                            }
                        }
                    }
                    else
                    {
                        // The tail is lowered only when its smallest Watt, from index to the end,
                        // is strictly above minPower; each of those points then loses step.
                        // Example: Watts 100, 80 and 90, index 1, minPower 70, step 5: minimum 80
                        // > 70 gives 100, 75, 85.
                        if (index < points.Count)
                        {
                            //get minimum power of all points before or at index!
                            CoursePoint ls = points[index];
                            double minD = ls.Watt;
                            for (int i = index; i < points.Count; i++)
                            {
                                if (points[i].Watt < minD)
                                {
                                    minD = points[i].Watt;
                                }
                            }
                            if (minD > minPower)
                            {
                                for (int curr = index; curr < points.Count; curr++)
                                {
                                    CoursePoint ip = points[curr];

                                    ip.Watt = ip.Watt - step;
                                    points[curr] = ip;
                                }
                                retVal = true;
                            }
                        }
                    }
				}
				finally
				{
					pointsMutex.ReleaseWriterLock();
				}
			}
				
			return retVal;
			
		}

        /// <summary>
        /// Same scheme as incPower for Speed. In the NoEnd case the thresholds are 5 or 25 and new
        /// step lengths are 10 or 50. The appended point takes the last point's Inclination in
        /// every case, whereas the power variants copy it only when HasInclination is set.
        /// </summary>
        public bool incSpeed(int time, double maxSpeed, double step)
		{
			bool retVal=false;
			
			double ptime=time;
			int index;

			index=getPathIndex(ptime);
			if(index>-1)
			{
				pointsMutex.AcquireWriterLock(-1);
				try
				{
                    bool courseNoEnd = fnoEnd;

                    if (courseNoEnd && index == points.Count - 1)
                    {
                        double dist;
                        double ScaledStepLen;
                        //Just add some distance!
                        ScaledStepLen = (IsTimeBased) ? 5.0 : 25.0;
                        double BaseStepLen = (IsTimeBased) ? 10.0 : 50.0;
                        dist = ptime - points[index].DistanceFromStart; //distance in m
                        if (dist >= ScaledStepLen && points[index].Speed < maxSpeed)
                        {
                            CoursePoint ip = points[index];
                            ip.StepLength = Math.Round(dist);
                            points[index] = ip;

                            CoursePoint newPoint = new CoursePoint();
                            newPoint.Speed = points[index].Speed + step;
                            if (newPoint.Speed > maxSpeed)
                            {
                                newPoint.Speed = maxSpeed;
                            }
                            newPoint.Inclination = points[index].Inclination;
                            newPoint.StepLength = BaseStepLen;
                            points.Add(newPoint);
                            calculateDistances();
                            retVal = true;
                        }
                        else
                        {
                            CoursePoint ip = points[index];
                            ip.Speed = ip.Speed + step;
                            if (ip.Speed <= maxSpeed)
                            {
                                points[index] = ip;
                                retVal = true;
                            }
                            else
                            {
                                retVal = false;
                            }
                        }
                    }
                    else
                    {
                        // As in incPower, point 0's Speed seeds the maximum, and the raise needs
                        // that maximum to be at most maxSpeed - step. Example: speeds 8, 10 and
                        // 12, index 0, maxSpeed 14, step 2: 12 ≤ 12, so every point gains 2.
                        CoursePoint ls = points[0];
                        double maxD; //maximum speed of all points before or at index!
                        maxD = ls.Speed;
                        for (int i = index; i < points.Count; i++)
                        {
                            if (points[i].Speed > maxD)
                            {
                                maxD = points[i].Speed;
                            }
                        }

                        if (maxD <= maxSpeed - step)
                        {
                            for (int curr = index; curr < points.Count; curr++)
                            {
                                CoursePoint ip = points[curr];

                                ip.Speed = ip.Speed + step;
                                points[curr] = ip;
                            }
                            retVal = true;
                        }
                    }
				}
				finally
				{
					pointsMutex.ReleaseWriterLock();
				}
			}
				
			return retVal;
			
		}

        /// <summary>
        /// Speed counterpart of decPower. The NoEnd case floors the appended speed at minSpeed;
        /// otherwise the tail drops by step only when its smallest Speed is strictly above
        /// minSpeed.
        /// </summary>
        public bool decSpeed(int time,double minSpeed,double step)
		{
			bool retVal=false;
			
			double ptime=time;
			int index;

			index=getPathIndex(ptime);
			if(index>-1)
			{
				pointsMutex.AcquireWriterLock(-1);
				try
				{
                    bool courseNoEnd = fnoEnd;

                    if (courseNoEnd && index == points.Count - 1)
                    {
                        double dist;
                        double ScaledStepLen;
                        //Just add some distance!
                        ScaledStepLen = (IsTimeBased) ? 5.0 : 25.0;
                        double BaseStepLen = (IsTimeBased) ? 10.0 : 50.0;
                        dist = ptime - points[index].DistanceFromStart; //distance in m
                        if (dist >= ScaledStepLen && points[index].Speed > minSpeed)
                        {
                            CoursePoint ip = points[index];
                            ip.StepLength = Math.Round(dist);
                            points[index] = ip;

                            CoursePoint newPoint = new CoursePoint();
                            newPoint.Speed = points[index].Speed - step;
                            if (newPoint.Speed < minSpeed)
                            {
                                newPoint.Speed = minSpeed;
                            }
                            newPoint.Inclination = points[index].Inclination;
                            newPoint.StepLength = BaseStepLen;
                            points.Add(newPoint);
                            calculateDistances();
                            retVal=true;
                        }
                        else
                        {
                            CoursePoint ip = points[index];
                            ip.Speed = ip.Speed - step;
                            if (ip.Speed >= minSpeed)
                            {
                                points[index] = ip;
                                retVal = true;
                            }
                            else
                            {
                                retVal = false;
                            }
                        }
                    }
                    else
                    {
                        // Example: speeds 10 and 9 from index 0 with minSpeed 6 and step 1:
                        // minimum 9 > 6 gives 9, 8.
                        if (index < points.Count)
                        {
                            //get minimum speed of all points before or at index!
                            CoursePoint ls = points[index];
                            double minD = ls.Speed;
                            for (int i = index; i < points.Count; i++)
                            {
                                if (points[i].Speed < minD)
                                {
                                    minD = points[i].Speed;
                                }
                            }
                            if (minD > minSpeed)
                            {
                                for (int curr = index; curr < points.Count; curr++)
                                {
                                    CoursePoint ip = points[curr];

                                    ip.Speed = ip.Speed - step;
                                    points[curr] = ip;
                                }
                                retVal = true;
                            }
                        }
                    }
				}
				finally
				{
					pointsMutex.ReleaseWriterLock();
				}
			}
				
			return retVal;
			
		}

        /// <summary>
        /// Adjusts Inclination. In the NoEnd case, allPointsWithWatt decides whether the course is
        /// power-driven. That choice sets the thresholds (50 and 100 for power, 25 and 50
        /// otherwise, 5 and 10 when time-based) and whether the appended point copies Watt or Speed
        /// from the last point.
        /// </summary>
        public bool incPitch(int time, double maxPitch, int step)
		{
			bool retVal=false;
			
			double ptime=time;
			int index;

			index=getPathIndex(ptime);
			if(index>-1)
			{
				pointsMutex.AcquireWriterLock(-1);
				try
				{
                    bool courseNoEnd = fnoEnd;

                    if (courseNoEnd && index == points.Count - 1)
                    {
                        bool speedOrPower;
                        double dist;
                        double ScaledStepLen;
                        double BaseStepLen;

                        // This takes the reader lock while the same thread holds the writer lock;
                        // ReaderWriterLock counts that as one more writer acquire instead of
                        // blocking.
                        speedOrPower = allPointsWithWatt();

                        //Just add some distance!
                        ScaledStepLen = (IsTimeBased) ? 5.0 : ((speedOrPower) ? 50.0 : 25.0);
                        BaseStepLen = (IsTimeBased) ? 10.0 : ((speedOrPower) ? 100.0 : 50.0);

                        dist = ptime - points[index].DistanceFromStart; //distance in m
                        if (dist >= ScaledStepLen && points[index].Inclination < maxPitch)
                        {
                            CoursePoint ip = points[index];
                            ip.StepLength = Math.Round(dist);
                            points[index] = ip;

                            CoursePoint newPoint = new CoursePoint();
                            newPoint.Inclination = points[index].Inclination + step;
                            if (newPoint.Inclination > maxPitch)
                            {
                                newPoint.Inclination = maxPitch;
                            }
                            if (speedOrPower)
                            {
                                newPoint.Watt = points[index].Watt;
                            }
                            else
                            {
                                newPoint.Speed = points[index].Speed;
                            }
                            newPoint.StepLength = BaseStepLen;
                            points.Add(newPoint);
                            calculateDistances();
                            retVal = true;
                        }
                        else
                        {
                            CoursePoint ip = points[index];
                            ip.Inclination = ip.Inclination + step;
                            if (ip.Inclination <= maxPitch)
                            {
                                points[index] = ip;
                                retVal = true;
                            }
                            else
                            {
                                retVal = false;
                            }
                        }
                    }
                    else
                    {
                        //get maximum inclination of all points before or at index!
                        double maxD = 0;
                        // maxD starts at 0, so a tail of only negative inclinations is tested as
                        // 0. The raise needs maxD strictly below maxPitch and then adds step to
                        // every tail point. Example: 2, 4 and 3 from index 0, maxPitch 5, step 1:
                        // 4 < 5 gives 3, 5, 4.
                        for (int i = index; i < points.Count; i++)
                        {
                            if (points[i].Inclination > maxD)
                            {
                                maxD = points[i].Inclination;
                            }
                        }

                        if (maxD < maxPitch)
                        {
                            for (int curr = index; curr < points.Count; curr++)
                            {
                                CoursePoint ip = points[curr];

                                ip.Inclination = ip.Inclination + step;
                                points[curr] = ip;
                            }
                            retVal = true;
                        }
                    }
				}
				finally
				{
					pointsMutex.ReleaseWriterLock();
				}
			}
				
			return retVal;
			
		}

        /// <summary>
        /// Mirror of incPitch for lowering Inclination, with the same choice between Watt and Speed
        /// and the same thresholds in the NoEnd case.
        /// </summary>
        public bool decPitch(int time, double minPitch, int step)
		{
			bool retVal=false;
			
			double ptime=time;
			int index;

			index=getPathIndex(ptime);
			if(index>-1)
			{
				pointsMutex.AcquireWriterLock(-1);
				try
				{
                    bool courseNoEnd = fnoEnd;

                    if (courseNoEnd && index == points.Count - 1)
                    {
                        bool speedOrPower;
                        double dist;
                        double ScaledStepLen;
                        double BaseStepLen;

                        speedOrPower = allPointsWithWatt();

                        //Just add some distance!
                        ScaledStepLen = (IsTimeBased) ? 5.0 : ((speedOrPower) ? 50.0 : 25.0);
                        BaseStepLen = (IsTimeBased) ? 10.0 : ((speedOrPower) ? 100.0 : 50.0);

                        dist = ptime - points[index].DistanceFromStart; //distance in m
                        if (dist >= ScaledStepLen && points[index].Inclination > minPitch)
                        {
                            CoursePoint ip = points[index];
                            ip.StepLength = Math.Round(dist);
                            points[index] = ip;

                            CoursePoint newPoint = new CoursePoint();
                            newPoint.Inclination = points[index].Inclination - step;
                            if (newPoint.Inclination < minPitch)
                            {
                                newPoint.Inclination = minPitch;
                            }
                            if (speedOrPower)
                            {
                                newPoint.Watt = points[index].Watt;
                            }
                            else
                            {
                                newPoint.Speed = points[index].Speed;
                            }
                            newPoint.StepLength = BaseStepLen;
                            points.Add(newPoint);
                            calculateDistances();
                            retVal = true;
                        }
                        else
                        {
                            CoursePoint ip = points[index];
                            ip.Inclination = ip.Inclination - step;
                            if (ip.Inclination >= minPitch)
                            {
                                points[index] = ip;
                                retVal = true;
                            }
                            else
                            {
                                retVal = false;
							}
						}
					}
					else
					{
                        // The tail is lowered by step only if its smallest Inclination is strictly
                        // above minPitch. Example: 3 and 1 with minPitch -2 and step 1 gives 2, 0.
                        if (index < points.Count)
                        {
                            //get minimum inclination of all points before or at index!
                            CoursePoint ls = points[index];
                            double minD = ls.Inclination;
                            for (int i = index; i < points.Count; i++)
                            {
                                if (points[i].Inclination < minD)
                                {
                                    minD = points[i].Inclination;
                                }
                            }
                            if (minD > minPitch)
                            {
                                for (int curr = index; curr < points.Count; curr++)
                                {
                                    CoursePoint ip = points[curr];

                                    ip.Inclination = ip.Inclination - step;
                                    points[curr] = ip;
                                }
                                retVal = true;
                            }
                        }
					}
				}
				finally
				{
					pointsMutex.ReleaseWriterLock();
				}
			}
				
			return retVal;
			
		}

        /// <summary>
        /// Has no NoEnd case. Every point from index onward gains step when the largest Pulse
        /// there, counted from 0, plus step stays within maxPulse. Example: pulses 120 and 130,
        /// maxPulse 140, step 10: 130 ≤ 130 gives 130, 140.
        /// </summary>
        public bool incPulse(int time, int maxPulse, int step)
		{
			bool retVal=false;
			
			int index;

			index=getPathIndex(time);
			if(index>-1)
			{
				pointsMutex.AcquireWriterLock(-1);
				try
				{
					//get maximum pulse of all points before or at index!
					double maxD=0;						
					for(int i=index;i<points.Count;i++)
					{
						CoursePoint ip=points[i];

						if(ip.Pulse>maxD)
						{
							maxD=points[i].Pulse;
						}
					}

					if(maxD<=maxPulse-step)
					{
						for(int curr=index;curr<points.Count;curr++)
						{
							CoursePoint ip=points[curr];

							ip.Pulse=ip.Pulse+step;
							points[curr] = ip;
						}
						retVal=true;
					}
				}
				finally
				{
					pointsMutex.ReleaseWriterLock();
				}
			}
				
			return retVal;
			
		}

        /// <summary>
        /// Also has no NoEnd case. The floor is the fixed minP of 70, not a caller value, and the
        /// tail drops by step only while its smallest Pulse is strictly above it. Example: pulses
        /// 90 and 75 with step 5: 75 &gt; 70 gives 85, 70.
        /// </summary>
        public bool decPulse(int time,int step)
		{
			bool retVal=false;
			
			int index;
			const double minP=70;

			index=getPathIndex(time);
			if(index>-1)
			{
				pointsMutex.AcquireWriterLock(-1);
				try
				{
				
					if(index<points.Count)
					{
						//get minimum pulse of all points before or at index!
						CoursePoint ip = points[index];
						double minD = ip.Pulse;    
						
						for(int i=index;i<points.Count;i++)
						{
							CoursePoint itp = points[i];

							if(itp.Pulse<minD)
							{
								minD=itp.Pulse;
							}
						}
						if(minD>minP)
						{
							for(int curr=index;curr<points.Count;curr++)
							{
								CoursePoint cp=points[curr];

								cp.Pulse=cp.Pulse-step;
								points[curr]=cp;
							}
							retVal=true;
						}
					}
				}
				finally
				{
					pointsMutex.ReleaseWriterLock();
				}
			}
				
			return retVal;
			
		}
        
        /// <summary>
        /// Brake-level version of incPower with a fixed step of 1. In the NoEnd case the appended
        /// point carries only BrakeLevel and StepLength; it copies neither Watt nor Inclination.
        /// </summary>
        public bool incBrakeLevel(int time, int maxBrakeLevel)
        {
            bool retVal = false;

            double ptime = time;
            int index;

            index = getPathIndex(ptime);
            if (index > -1)
            {
                pointsMutex.AcquireWriterLock(-1);
                try
                {
                    bool courseNoEnd = fnoEnd;

                    if (courseNoEnd && index == points.Count - 1)
                    {
                        double dist;
                        double ScaledStepLen;

                        ScaledStepLen = (IsTimeBased) ? 5.0 : 50.0;
                        double BaseStepLen = (IsTimeBased) ? 10.0 : 100.0;

                        dist = ptime - points[index].DistanceFromStart; //distance in m
                        if (dist >= ScaledStepLen && points[index].BrakeLevel < maxBrakeLevel)
                        {
                            CoursePoint ip = points[index];
                            ip.StepLength = Math.Round(dist);
                            points[index] = ip;

                            CoursePoint newPoint = new CoursePoint();
                            newPoint.BrakeLevel = points[index].BrakeLevel + 1;
                            if (newPoint.BrakeLevel > maxBrakeLevel)
                            {
                                newPoint.BrakeLevel = maxBrakeLevel;
                            }
                            newPoint.StepLength = BaseStepLen;
                            points.Add(newPoint);
                            calculateDistances();
                            retVal = true;
                        }
                        else
                        {
                            CoursePoint ip = points[index];
                            ip.BrakeLevel = ip.BrakeLevel + 1;
                            if (ip.BrakeLevel <= maxBrakeLevel)
                            {
                                points[index] = ip;
                                retVal = true;
                            }
                            else
                            {
                                retVal = false;
                            }
                        }
                    }
                    else
                    {
                        //get maximum brake level of all points before or at index!
                        int maxD = 0;
                        // The tail is raised by one only when its highest BrakeLevel, counted from
                        // 0, is at most maxBrakeLevel - 1. Example: levels 3 and 5 with a maximum
                        // of 6: 5 ≤ 5 gives 4, 6.
                        for (int i = index; i < points.Count; i++)
                        {
                            if (points[i].BrakeLevel > maxD)
                            {
                                maxD = points[i].BrakeLevel;
                            }
                        }

                        if (maxD <= maxBrakeLevel - 1)
                        {
                            for (int curr = index; curr < points.Count; curr++)
                            {
                                CoursePoint ip = points[curr];

                                ip.BrakeLevel = ip.BrakeLevel + 1;
                                points[curr] = ip;
                            }
                            retVal = true;
                        }
                    }
                }
                finally
                {
                    pointsMutex.ReleaseWriterLock();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Lowers BrakeLevel by 1 with a floor of 1: the literal 1 in the NoEnd case, minP
        /// otherwise. Outside the NoEnd case, the tail minimum must be above 1 before every tail
        /// point drops. Example: levels 2 and 4 give 1, 3.
        /// </summary>
        public bool decBrakeLevel(int time)
        {
            bool retVal = false;
            double ptime = time;
            int index;
            const double minP = 1;

            index = getPathIndex(ptime);
            if (index > -1)
            {
                pointsMutex.AcquireWriterLock(-1);
                try
                {
                    bool courseNoEnd = fnoEnd;

                    if (courseNoEnd && index == points.Count - 1)
                    {
                        double dist;
                        double ScaledStepLen;

                        ScaledStepLen = (IsTimeBased) ? 5.0 : 50.0;
                        double BaseStepLen = (IsTimeBased) ? 10.0 : 100.0;

                        dist = ptime - points[index].DistanceFromStart; //distance in m
                        if (dist >= ScaledStepLen && points[index].BrakeLevel > 1)
                        {
                            CoursePoint ip = points[index];
                            ip.StepLength = Math.Round(dist);
                            points[index] = ip;

                            CoursePoint newPoint = new CoursePoint();
                            newPoint.BrakeLevel = points[index].BrakeLevel - 1;
                            if (newPoint.BrakeLevel < 1)
                            {
                                newPoint.BrakeLevel = 1;
                            }
                            newPoint.StepLength = BaseStepLen;
                            points.Add(newPoint);
                            calculateDistances();
                            retVal = true;
                        }
                        else
                        {
                            CoursePoint ip = points[index];
                            ip.BrakeLevel = ip.BrakeLevel - 1;
                            if (ip.BrakeLevel >= 1)
                            {
                                points[index] = ip;
                                retVal = true;
                            }
                            else
                            {
                                retVal = false;
                            }
                        }
                    }
                    else
                    {
                        if (index < points.Count)
                        {
                            //get minimum brake level of all points before or at index!
                            CoursePoint ip = points[index];
                            double minD = ip.BrakeLevel;

                            for (int i = index; i < points.Count; i++)
                            {
                                CoursePoint itp = points[i];

                                if (itp.BrakeLevel < minD)
                                {
                                    minD = itp.BrakeLevel;
                                }
                            }
                            if (minD > minP)
                            {
                                for (int curr = index; curr < points.Count; curr++)
                                {
                                    CoursePoint cp = points[curr];

                                    cp.BrakeLevel = cp.BrakeLevel - 1;
                                    points[curr] = cp;
                                }
                                retVal = true;
                            }
                        }
                    }
                }
                finally
                {
                    pointsMutex.ReleaseWriterLock();
                }
            }

            return retVal;

        }




        /// <summary>
        /// The count is read under the reader lock but can change once the lock is released;
        /// getPoint copes with a stale index by returning a default point.
        /// </summary>
        public int getNumberOfPoints()
		{
			int retVal=0;
			
			pointsMutex.AcquireReaderLock(-1);
            try
            {
                retVal = points.Count;
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}

		/// <summary>
		/// Out-of-range indexes, negative ones included, return a newly built CoursePoint instead
		/// of throwing.
		/// </summary>
		public CoursePoint getPoint(int index)
		{
			CoursePoint curPoint=new CoursePoint();
			
			pointsMutex.AcquireReaderLock(-1);
            try
            {
                if (index >= 0 && index < points.Count)
                {
                    curPoint = points[index];
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return curPoint;
		}

		//DO NOT USE WITH WATT OR RPM BASED COURSES!!
		public List<Point3D> GetPointsVectorUTM()
		{
			// The zone comes from the first point only, and every point, the first included, is
			// converted with that zone.
			int i;
			List<Point3D> retVal=new List<Point3D>();
			
			int zone=0;

			pointsMutex.AcquireReaderLock(-1);
			try
			{
				for (i = 0; i < points.Count; i++)
				{
					if (i == 0)
					{
						CoursePoint cp = points[0];
						zone = CoordConvert.getZoneFromGeo(cp.GeoPosition);
					}
					CoursePoint cp2 = points[i];
					Point3D curP = CoordConvert.geoToUTM(cp2.GeoPosition3D, zone);
					retVal.Add(curP);
				}
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}

		/// <summary>
		/// Takes X and Y straight from GeoPosition and Z from Height, with no projection, unlike
		/// GetPointsVectorUTM.
		/// </summary>
		public List<Point3D> GetPointsVector3D()
		{
			List<Point3D> retVal=new List<Point3D>();
			
			pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    Point2D geo = cp.GeoPosition;

                    retVal.Add(new Point3D(geo.X, geo.Y, cp.Height));
                }
			}

			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}

		/// <summary>
		/// Appends under the writer lock and returns the new index, read while the lock is still
		/// held, so a concurrent add cannot shift it. Distances and the cached heights, pitches and
		/// boxes are left as they were.
		/// </summary>
		public int addPoint(CoursePoint p)
		{
			int retVal=-1;

			pointsMutex.AcquireWriterLock(-1);
			try
			{
				points.Add(p);
                retVal = points.Count - 1;
			}
			finally
			{
				pointsMutex.ReleaseWriterLock();
			}

			return retVal;
		}
		
		/// <summary>
		/// A bad index makes the List indexer throw ArgumentOutOfRangeException; the finally block
		/// still releases the lock.
		/// </summary>
		public int replacePoint(int index, CoursePoint point)
		{
			pointsMutex.AcquireWriterLock(-1);
			try
			{
				points[index] = point;
			}
			finally
			{
				pointsMutex.ReleaseWriterLock();
			}

			return index;
		}

		/// <summary>
		/// Removing shifts every later point down by one, so indexes held by callers, and the start
		/// and end indexes in evalRanges, may no longer point where they did.
		/// </summary>
		public void removePoint(int index)
		{
			pointsMutex.AcquireWriterLock(-1);
			try
			{
				points.RemoveAt(index);

			}
			finally
			{
				pointsMutex.ReleaseWriterLock();
			}
		}
		
		public void clearPoints()
		{
			pointsMutex.AcquireWriterLock(-1);
			try
			{
				points.Clear();
			}
			finally
			{
				pointsMutex.ReleaseWriterLock();
			}
		}
		
		//this one is called from the interface after loading from file
		public void calculateTimes()
		{
			// allPointsWithTime runs before the writer lock is taken and holds its own reader lock
			// meanwhile. A course with any point lacking time leaves every TimeFromStart
			// untouched. Otherwise each TimeFromStart becomes that point's Timestamp minus the
			// first point's; timestamps t0, t0 + 30 s and t0 + 95 s give 0, 30 and 95 seconds.
			if (allPointsWithTime())
			{
				pointsMutex.AcquireWriterLock(-1);
				try
				{
					if (points.Count > 0)
					{
                        CoursePoint cp = points[0];
                        DateTime startT = cp.Timestamp;
                        for (int i = 0; i < points.Count; i++)
                        {
                            TimeSpan diff;

                            cp = points[i];

                            diff = cp.Timestamp - startT;
                            cp.TimeFromStart = diff;
                            points[i] = cp;
                        }
					}
				}
				finally
				{
					pointsMutex.ReleaseWriterLock();
				}
			}
		}

		//CALL ONLY WITH ANTENNA-HEIGHT-SCALE COURSESS!!!
		//(at least in walk simulation only map height values are taken)
		public double getHeightAt(double distance)
        {
			// Returns the Height of the first point whose DistanceFromStart is strictly greater
			// than distance, so it steps rather than interpolates; past the last point the course
			// minimum is returned. Example: distances 0, 100 and 200 with heights 5, 8 and 12:
			// distance 50 gives 8, 100 gives 12, 250 gives 5. getMinHeight runs before this method
			// takes its lock.
			double returnVal = getMinHeight();

			pointsMutex.AcquireReaderLock(-1);
			try
			{
				foreach (CoursePoint cp in points)
				{
					if (distance < cp.DistanceFromStart)
					{
						returnVal = cp.Height;
						break;
					}
				}
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return returnVal;
		}

		public Box2D getBox2D()
		{
			// Once boundingBoxCalc is set, the stored box is returned without reading the points;
			// init clears the flag. An empty list stores a default Box2D and still sets the flag.
			if (boundingBoxCalc)
			{
				return boundingBox;
			}
			int i;
			Box2D retVal = new Box2D();

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                if (points.Count > 0)
                {
                    CoursePoint p = points[0];
                    retVal = new Box2D(p.Position2D, p.Position2D);

                    for (i = 0; i < points.Count; i++)
                    {
                            CoursePoint cp = points[i];
                            Point2D curPos = cp.Position2D;
                            retVal.expand(curPos);
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			boundingBox = retVal;
			boundingBoxCalc = true;
			return retVal;
		}

		/// <summary>
		/// Same caching scheme as getBox2D, but over GeoPosition, with its own flag and box field.
		/// </summary>
		public Box2D getBox2DGeo()
		{
			int i;
			Box2D retVal=new Box2D();
			
			if (geoBoundingBoxCalc)
			{
				return geoBoundingBox;
			}

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                if (points.Count > 0)
                {
                    CoursePoint p = points[0];
                    retVal = new Box2D(p.GeoPosition, p.GeoPosition);

                    for (i = 0; i < points.Count; i++)
                    {
                        CoursePoint cp = points[i];
                        Point2D curPos = cp.GeoPosition;
                        retVal.expand(curPos);
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			geoBoundingBox = retVal;
			geoBoundingBoxCalc = true;
			return retVal;
		}

        //m
		public double getMinHeight()
		{
			// double.MaxValue, set by init, means not yet computed. For an empty list minVal stays
			// double.MaxValue, so nothing is cached and each call rescans; getHeightAt then
			// returns double.MaxValue.
			if (minHeight < double.MaxValue)
			{
				return minHeight;
			}
			int i;
			double minVal = double.MaxValue;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                for (i = 0; i < points.Count; i++)
                {
                    CoursePoint cp = points[i];
                    if (cp.Height < minVal)
                    {
                        minVal = cp.Height;
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			minHeight = minVal;
			return minVal;
		}

		public double getMaxHeight()
		{
			// The scan starts from 0, not double.MinValue, so an empty course, or one whose
			// heights are all 0 or below, yields 0 and caches it. Example: heights -5 and -2 give
			// 0 here, while getMinHeight gives -5.
			if (maxHeight > double.MinValue)
			{
				return maxHeight;
			}

			int i;
			double maxVal = 0;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                for (i = 0; i < points.Count; i++)
                {
                    CoursePoint cp = points[i];
                    if (cp.Height > maxVal)
                    {
                        maxVal = cp.Height;
                    }
                }
				maxHeight = maxVal;
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return maxVal;
		}

		/// <summary>
		/// Computes the lowest and highest slopes together, as the height change divided by the
		/// DistanceFromStart change between neighbours, skipping gaps of 0.01 or less. Both are
		/// stored multiplied by 100: heights 100 and 103 at distances 0 and 100 give 0.03, stored
		/// as 3. Either getter fills both caches, so the other then returns the stored value. With
		/// no usable segment, minPitch becomes double.MaxValue * 100, positive infinity, and
		/// maxPitch negative infinity.
		/// </summary>
		public double getMinPitch()
		{
			if(minPitch<double.MaxValue)
			{
				return minPitch;
			}

			double res, h, distDiff;
			CoursePoint p = new CoursePoint();
			bool first = true;

			pointsMutex.AcquireReaderLock(-1);
			try
			{
				bool firstPoint;

				firstPoint = true;
				foreach (CoursePoint curPoint in points)
				{
					if (firstPoint)
					{
						firstPoint = false;
						p = curPoint;
						continue;
					}
					else
					{
						distDiff = curPoint.DistanceFromStart - p.DistanceFromStart;
						// first is cleared on the first usable segment, so both extremes start
						// from a real slope rather than from the sentinels.
						if (distDiff > 0.01)
						{
							res = (curPoint.Height - p.Height) / distDiff;
							if (first == true)
							{
								minPitch = maxPitch = res;
								first = false;
							}
							if (res > maxPitch)
							{
								maxPitch = res;
							}
							if (res < minPitch)
							{
								minPitch = res;
							}
						}
						p = curPoint;
					}
				}
				h = minPitch * 100;
				minPitch = h;
				maxPitch *= 100;
				return h;
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Same computation as getMinPitch, returning the highest slope; it also rescales and
		/// stores minPitch.
		/// </summary>
		public double getMaxPitch()
		{
			if (maxPitch > double.MinValue)
			{
				return maxPitch;
			}

			double res, h, distDiff;
			CoursePoint p = new CoursePoint();
			bool first = true;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
				bool firstPoint;

				firstPoint = true;
				foreach (CoursePoint curPoint in points)
				{
					if (firstPoint)
					{
						firstPoint = false;
						p = curPoint;
						continue;
					}

					distDiff = curPoint.DistanceFromStart - p.DistanceFromStart;
					
					if (distDiff > 0.01)
					{
						res = (curPoint.Height - p.Height) / distDiff;
						if (first == true)
						{
							minPitch = maxPitch = res;
							first = false;
						}
						if (res > maxPitch)
						{
							maxPitch = res;
						}
						if (res < minPitch)
						{
							minPitch = res;
						}
					}
					p = curPoint;
				}


				h = maxPitch * 100;
				maxPitch = h;
				minPitch *= 100;
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return h;
		}

		public double getHeightUp()
		{
			// Sum of every positive height step between neighbours; double.MinValue from init
			// means not computed. Example: heights 10, 15, 12 and 20 give 5 + 8 = 13. An empty or
			// single-point course caches 0.
			if (heightUp > double.MinValue)
			{
				return heightUp;
			}

			pointsMutex.AcquireReaderLock(-1);
            try
            {
				// Summed in a local and stored once, so a reader sharing the lock neither adds
				// into the same field nor takes a part sum as the cached value.
				double up = 0;
				double res;
				bool first;
				double prevH = 0;

				first = true;

				foreach (CoursePoint curPoint in points)
				{
					if (first == false)
					{
						res = curPoint.Height - prevH;

						if (res > 0)
						{
							up += res;
						}
					}

					prevH = curPoint.Height;
					first = false;
				}
				heightUp = up;
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return heightUp;
		}
		
		/// <summary>
		/// Mirror of getHeightUp that sums the drops: heights 10, 15, 12 and 20 give 3. An empty or
		/// single-point course caches 0.
		/// </summary>
		public double getHeightDown()
		{
			if (heightDown > double.MinValue)
			{
				return heightDown;
			}

			pointsMutex.AcquireReaderLock(-1);
			try
			{
				double down = 0;
				double res;
				bool first;

				res = double.MinValue; //avoids compiler warnings
				double prevH = 0;

				first = true;
				foreach (CoursePoint curPoint in points)
				{
					if (first == false)
					{
						res = prevH - curPoint.Height;
						
						if (res > 0)
						{
							down += res;
						}
					}

					prevH = curPoint.Height;
					first = false;
				}
				heightDown = down;
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return heightDown;
		}

		public double MinHeight
		{
			get
			{
				return getMinHeight();
			}
		}
		
		public double MaxHeight
		{
			get
            {
				return getMaxHeight();
			}
		}

		public double MinPitch
		{
			get
            {
				return getMinPitch();
			}
		}
		
		public double MaxPitch
		{
			get
            {
				return getMaxPitch();
			}
		}
		
		/// <summary>
		/// Computed on every read from the two cached extremes; heights 5, 8 and 12 give 7.
		/// </summary>
		public double HeightDiff
		{
			get
            {
				double maxH,minH;

				maxH=getMaxHeight();
				minH=getMinHeight();

				return maxH-minH;
			}
		}

		public double HeightUp
		{
			get
            {
				return getHeightUp();
			}
		}

		public double HeightDown
		{
			get
            {
				return getHeightDown();
			}
		}

        /// <summary>
        /// Builds the ranges on the first read and afterwards returns that same live list.
        /// </summary>
        public List<CourseRange> EvalRanges
        {
            get
            {
                calculateEvalRanges();
                return evalRanges;
            }
        }
        /// <summary>
        /// Copies the source's state into this course. Points are appended to the current list
        /// while only the source's reader lock is held, so points this course already had stay in
        /// front. Language strings, labels and the RLV course go through copy constructors, and the
        /// cached height, pitch and length values are copied as they are. The bounding-box caches
        /// and evaluation ranges are not copied.
        /// </summary>
        public void cloneObject(Course p)
        {
            if (p != null)
            {

                p.pointsMutex.AcquireReaderLock(-1);
                try
                {
                    int i;

                    for (i = 0; i < p.points.Count; i++)
                    {
                        CoursePoint cp = p.points[i];

                        points.Add(cp);
                    }
                }
                finally
                {
                    p.pointsMutex.ReleaseReaderLock();
                }

                fname = p.fname;
                fcomment1 = p.fcomment1;
                fcomment2 = p.fcomment2;
                fCountry = p.fCountry;
                ftype = p.ftype;
                ffilename = p.ffilename;

                // Unlike the points, the language entries are cleared first, so they end up
                // exactly as in the source.
                langStrings.Clear();
                foreach (CourseLangStrings ls in p.langStrings)
                {
                    langStrings.Add(new CourseLangStrings(ls));
                }

                fvirtualDirectory = p.fvirtualDirectory;
                fURLToVideo = p.fURLToVideo;
                fnoEnd = p.fnoEnd;
                fwithTargetPulse = p.fwithTargetPulse;
                ffixTargetPulse = p.ffixTargetPulse;
                fpulseFreeStep = p.fpulseFreeStep;
                ftargetPulse = p.ftargetPulse;
                fcustomizable = p.fcustomizable;
                fmaxPulse = p.fmaxPulse;
                fwarmUpStages = p.fwarmUpStages;
                fcoolDownStages = p.fcoolDownStages;
                fisDeviceCourse = p.fisDeviceCourse;
                fTotalStages = p.fTotalStages;
                fScaledStages = p.fScaledStages;
                fisUserDeviceCourse = p.fisUserDeviceCourse;
                fisChanged = p.fisChanged;
                fguid = p.fguid;
                fid = p.fid;
                fileVersion = p.fileVersion;
                lenInMeter = p.lenInMeter;
                minHeight = p.minHeight;
                maxHeight = p.maxHeight;
                minPitch = p.minPitch;
                maxPitch = p.maxPitch;
                heightDown = p.heightDown;
                heightUp = p.heightUp;

                labels.Clear();
                foreach (CourseLabel cl in p.labels)
                {
                    labels.Add(new CourseLabel(cl));
                }

                // When the source has no RLV course, _rlvCourse keeps whatever this course already
                // held.
                RLVCourse rlvCourse = p._rlvCourse;
                if (rlvCourse != null)
                {
                    _rlvCourse = new RLVCourse(rlvCourse);
                }

                fisIPNTest = p.fisIPNTest;
                fMinRPM = p.fMinRPM;
                fMaxRPM = p.fMaxRPM;
                fhrcStartPower = p.fhrcStartPower;
                fisIPNCourse = p.fisIPNCourse;
                fslotIndex = p.fslotIndex;
                fNoMap = p.fNoMap;
            }
        }

        /// <summary>
        /// Each All and Any property runs a full locked scan on every read; none of them caches its
        /// result.
        /// </summary>
        public bool AllPointsWithTime
        {
            get
            {
                return allPointsWithTime();
            }
        }

        public bool AnyPointsWithTime
        {
            get
            {
                return anyPointsWithTime();
            }
        }

        public bool AllPointsWithHeight
        {
            get
            {
                return allPointsWithHeight();
            }
        }

        public bool AnyPointsWithHeight
        {
            get
            {
                return anyPointsWithHeight();
            }
        }

        public bool AllPointsWithSpeed
        {
            get
            {
                return allPointsWithSpeed();
            }
        }

        public bool AnyPointsWithSpeed
        {
            get
            {
                return anyPointsWithSpeed();
            }
        }

        public bool AllPointsWithPulse
        {
            get
            {
                return allPointsWithPulse();
            }
        }

        public bool AnyPointsWithPulse
        {
            get
            {
                return anyPointsWithPulse();
            }
        }

        public bool AllPointsWithWatt
        {
            get
            {
                return allPointsWithWatt();
            }
        }

        public bool AnyPointsWithWatt
        {
            get
            {
                return anyPointsWithWatt();
            }
        }

        public bool AllPointsWithRPM
        {
            get
            {
                return allPointsWithRPM();
            }
        }

        public bool AnyPointsWithRPM
        {
            get
            {
                return anyPointsWithRPM();
            }
        }

        public bool AllPointsWithInclination
        {
            get
            {
                return allPointsWithInclination();
            }
        }

        public bool AnyPointsWithInclination
        {
            get
            {
                return anyPointsWithInclination();
            }
        }

        public bool AllPointsWithMinMaxRPM
        {
            get
            {
                return allPointsWithMinMaxRPM();
            }
        }
        
        public bool AnyPointsWithMinMaxRPM
        {
            get
            {
                return anyPointsWithMinMaxRPM();
            }
        }
        
        public bool AllPointsWithBrakeLevel
        {
            get
            {
                return allPointsWithBrakeLevel();
            }
        }

        public bool AnyPointsWithBrakeLevel
        {
            get
            {
                return anyPointsWithBrakeLevel();
            }
        }
        public int HRCStartPower
        {
            get
            {
                return fhrcStartPower;
            }
            set
            {
                fhrcStartPower = value;
            }
        }


        /// <summary>
        /// The All checks return true for an empty course and the Any checks return false; each
        /// scan stops at the first point that decides it.
        /// </summary>
        private bool allPointsWithTime()
		{
			bool retVal=true;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    if (!cp.HasDateTime)
                    {
                        retVal = false;
                        break;
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}

        private bool anyPointsWithTime()
		{
			bool retVal=false;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    if (cp.HasDateTime)
                    {
                        retVal = true;
                        break;
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}

        private bool allPointsWithHeight()
		{
			bool retVal=true;

			pointsMutex.AcquireReaderLock(-1);
			try
			{
                foreach (CoursePoint cp in points)
                {
                    if (!cp.HasHeight)
                    {
                        retVal = false;
                        break;
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}

        private bool anyPointsWithHeight()
		{
			bool retVal=false;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    if (cp.HasHeight)
                    {
                        retVal = true;
                        break;
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}

        private bool allPointsWithSpeed()
		{
			bool retVal=true;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    if (!cp.HasSpeed)
                    {
                        retVal = false;
                        break;
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}

        private bool anyPointsWithSpeed()
		{
			bool retVal=false;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    if (cp.HasSpeed)
                    {
                        retVal = true;
                        break;
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}

        private bool allPointsWithPulse()
		{
			bool retVal=true;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    if (!cp.HasPulse)
                    {
                        retVal = false;
                        break;
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}

        private bool anyPointsWithPulse()
		{
			bool retVal=false;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    if (cp.HasPulse)
                    {
                        retVal = true;
                        break;
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}
        
        private bool allPointsWithWatt()
		{
			bool retVal=true;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    if (!cp.HasWatt)
                    {
                        retVal = false;
                        break;
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}

        private bool anyPointsWithWatt()
		{
			bool retVal=false;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    if (cp.HasWatt)
                    {
                        retVal = true;
                        break;
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}

        private bool allPointsWithRPM()
		{
			bool retVal=true;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    if (!cp.HasRPM)
                    {
                        retVal = false;
                        break;
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}

        private bool anyPointsWithRPM()
		{
			bool retVal=false;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    if (cp.HasRPM)
                    {
                        retVal = true;
                        break;
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}

        private bool allPointsWithInclination()
		{
			bool retVal=true;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    if (!cp.HasInclination)
                    {
                        retVal = false;
                        break;
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}

        private bool anyPointsWithInclination()
		{
			bool retVal=false;

			pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    if (cp.HasInclination)
                    {
                        retVal = true;
                        break;
                    }
                }
			}
			finally
			{
				pointsMutex.ReleaseReaderLock();
			}

			return retVal;
		}
        
        /// <summary>
        /// A point fails only when MinRPM or MaxRPM is exactly 0, so negative values pass here,
        /// while anyPointsWithMinMaxRPM needs both above 0. Example: MinRPM -1 with MaxRPM 80
        /// counts for this check but not for the Any check.
        /// </summary>
        private bool allPointsWithMinMaxRPM()
        {
            bool retVal = true;

            pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    if (cp.MinRPM == 0 || cp.MaxRPM == 0)
                    {
                        retVal = false;
                        break;
                    }
                }
            }
            finally
            {
                pointsMutex.ReleaseReaderLock();
            }

            return retVal;
        }

        private bool anyPointsWithMinMaxRPM()
        {
            bool retVal = false;

            pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    if (cp.MinRPM > 0 && cp.MaxRPM > 0)
                    {
                        retVal = true;
                        break;
                    }
                }
            }
            finally
            {
                pointsMutex.ReleaseReaderLock();
            }

            return retVal;
        }
        
        private bool allPointsWithBrakeLevel()
        {
            bool retVal = true;

            pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points) 
                {
                    if (!cp.HasBrakeLevel)
                    {
                        retVal = false;
                        break;
                    }
                }
            }
            finally
            {
                pointsMutex.ReleaseReaderLock();
            }

            return retVal;
        }

        private bool anyPointsWithBrakeLevel()
        {
            bool retVal = false;

            pointsMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CoursePoint cp in points)
                {
                    if (cp.HasBrakeLevel)
                    {
                        retVal = true;
                        break;
                    }
                }
            }
            finally
            {
                pointsMutex.ReleaseReaderLock();
            }

            return retVal;
        }
        /// <summary>
        /// Sets defaults for a fresh course. The cache fields get the sentinels that the getters
        /// test: double.MaxValue for minHeight and minPitch, double.MinValue for maxHeight,
        /// maxPitch, heightUp and heightDown, and -1 for lenInMeter. Both box flags are cleared.
        /// </summary>
        private void init()
        {
            ffilename = "";
            ftype = Database.Common.CourseType.ctAnimation;
            fvirtualDirectory = "";
            fURLToVideo = "";
            fCountry = "";
            fnoEnd = false;
            fwithTargetPulse = false;
            ffixTargetPulse = false;
            fpulseFreeStep = false;
            ftargetPulse = 0;
            fcustomizable = true;
            fmaxPulse = false;
            fwarmUpStages = 0;
            fcoolDownStages = 0;
            fTotalStages = 120;
            fScaledStages = 0;
            fisUserDeviceCourse = false;
            fisDeviceCourse = false;
            fisChanged = false;
            _rlvCourse = null;
            fileVersion = 1000;
            lenInMeter = -1;
            minHeight = double.MaxValue;
            maxHeight = double.MinValue;
            minPitch = double.MaxValue;
            maxPitch = double.MinValue;
            heightUp = double.MinValue;
            heightDown = double.MinValue;
            geoBoundingBoxCalc = false;
            boundingBoxCalc = false;
            fisIPNTest = false;
            fMinRPM = -1;
            fMaxRPM = -1;
            fhrcStartPower = -1;
            fisIPNCourse = false;
            fslotIndex = -1;
            fNoMap = false;
        }

        /// <summary>
        /// Groups runs of neighbouring points that share a RangeType above PraNone into CourseRange
        /// entries, each with a start and end index and distance. Example: types None, A, A, B,
        /// None, A give A 1–2, B 3–3 and A 5–5. The null check means a list built once is not
        /// rebuilt on later calls.
        /// </summary>
        private void calculateEvalRanges()
        {
            if (evalRanges == null)
            {
                evalRanges = new List<CourseRange>();

                pointsMutex.AcquireWriterLock(-1);
                try
                {
                    CourseRange prev;
                    Int32 pointIndex;

                    prev = null;

                    for (pointIndex = 0; pointIndex < points.Count; pointIndex++)
                    {
                        CoursePoint p = points[pointIndex];
                        if (prev != null)
                        {
                            // A change of type closes the current range. prev is set to null
                            // rather than replaced, so the check below can open a new range on
                            // this same point when its type is above PraNone.
                            if (prev.Type != p.RangeType)
                            {
                                //New range, add to list, then
                                //fall through some lines down to check if we have a new range.
                                evalRanges.Add(prev);
                                prev = null;
                            }
                            else
                            {
                                prev.EndDistance = p.DistanceFromStart;
                                prev.EndIndex = pointIndex;
                            }
                        }

                        if (prev == null)
                        {
                            if (p.RangeType > Common.PointRangeAllowed.PraNone)
                            {
                                prev = new CourseRange();
                                prev.Type = p.RangeType;
                                prev.StartIndex = pointIndex;
                                prev.StartDistance = p.DistanceFromStart;
                                prev.EndDistance = prev.StartDistance;
                                prev.EndIndex = prev.StartIndex;
                            }
                        }
                    }

                    // The last open range has no following point to close it, so it is added after
                    // the loop.
                    if (prev != null)
                    {
                        evalRanges.Add(prev);
                    }
                }
                finally
                {
                    pointsMutex.ReleaseWriterLock();
                }
            }
        }

        private string fcomment2, ffilename;
        private string fvirtualDirectory, fURLToVideo, fCountry;
        private Database.Common.CourseType ftype;
        private bool fnoEnd;
        private bool fwithTargetPulse;
        private int ftargetPulse;
        private bool ffixTargetPulse;
        private bool fpulseFreeStep;
        private bool fcustomizable;
        private bool fmaxPulse;
        private bool fNoMap;

        private bool fisIPNTest;
        private int fMinRPM;
        private int fMaxRPM;
        private int fhrcStartPower;
        private bool fisIPNCourse;
        private int fslotIndex;
        private bool fisDeviceCourse;
        private int fwarmUpStages;
        private int fcoolDownStages;

        private bool fisChanged;
        private int fTotalStages;
        private int fScaledStages;
        private bool fisUserDeviceCourse;

        private RLVCourse _rlvCourse;
        /// <summary>
        /// -1 after init; cloneObject copies it from the source course.
        /// </summary>
        private double lenInMeter;

        /// <summary>
        /// Cached statistics: init sets sentinels, the getters fill them on first use, and
        /// cloneObject copies them.
        /// </summary>
        private double maxHeight;
        private double minHeight;
        private double minPitch;
        private double maxPitch;
        private double heightUp;
        private double heightDown;

        /// <summary>
        /// Each flag says whether the box field next to it holds a computed value.
        /// </summary>
        private bool geoBoundingBoxCalc;
        private Box2D geoBoundingBox;
        private bool boundingBoxCalc;
        private Box2D boundingBox;

        private List<CourseLangStrings> langStrings;
        private List<CourseLabel> labels;
        private List<CourseRange> evalRanges;
        /// <summary>
        /// Internal, so other code in the assembly can reach the list directly; the lock is only
        /// held when such code takes PointsMutex itself.
        /// </summary>
        internal List<CoursePoint> points;
        private ReaderWriterLock pointsMutex;

        private string fname, fcomment1;
        private Guid fguid;
        private long fid;
        private int fileVersion;
    }
}
