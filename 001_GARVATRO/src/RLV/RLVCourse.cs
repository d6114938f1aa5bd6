/*
 * Answers playback questions for one video course: speed, frame or distance at a point, and the
 * information box active there. Each lookup reads the smooth frame-to-distance mapping if it is
 * set and otherwise falls back to the normal one. The two scan slightly differently: the smooth
 * path uses strict comparisons, and its speed lookup returns 0 before its first entry. Each lookup
 * assumes the entries are in ascending order. calculateInfoAvMinMax must run before the statistic
 * properties report anything other than 0.
 */
using System;

using PELLERIX.Common;
using GARVATRO.CourseManager;

namespace GARVATRO.RLV {

	public class RLVCourse
	{

		// Fields
		internal bool valid;
		internal string videoFileName;
		internal float frameRate;
		internal float originalRunWeight;
		internal int frameOffset;
		internal FrameToDistance[] frameToDistanceMapping;
		internal FrameToDistance[] smoothFrameToDistanceMapping;
		internal InformationBox[] infoBoxes;
		internal SegmentInfo[] segmentInfos;

		internal AvMinMax avMinMaxDistance;
		internal AvMinMax avMinMaxFrame;
		internal AvMinMax avMinMaxSpeed;

		// Methods
		public RLVCourse ()
		{
			// Both constructors throw until the Manager is initialized, because the copy
			// constructor chains to this one.
			if (Manager.Initialized == false) {
				throw new Exception ("NOT INITIALIZED!");
			}
			this.valid = false;
		}

		/// <summary>
		/// Copies the other course; the arrays are copied, the information boxes and segments in
		/// them are shared.
		/// </summary>
		public RLVCourse (RLVCourse other) : this ()
		{
			// The avMinMax statistics are not copied, so the copy reports 0 for them until
			// calculateInfoAvMinMax is called on it.
			this.valid = other.valid;
			this.videoFileName = other.videoFileName;
			this.frameRate = other.frameRate;
			this.originalRunWeight = other.originalRunWeight;
			this.frameOffset = other.frameOffset;
			this.frameToDistanceMapping = (FrameToDistance[]) other.frameToDistanceMapping?.Clone ();
			this.smoothFrameToDistanceMapping = (FrameToDistance[]) other.smoothFrameToDistanceMapping?.Clone ();
			this.infoBoxes = (InformationBox[]) other.infoBoxes?.Clone ();
			this.segmentInfos = (SegmentInfo[]) other.segmentInfos?.Clone ();
		}

		// Properties
		public bool Valid {
			get {
				return this.valid;
			}
			set {
				this.valid = value;
			}
		}

		public string VideoFileName {
			get {
				return this.videoFileName;
			}
			set {
				this.videoFileName = value;
			}
		}

		public float FrameRate {
			get {
				return this.frameRate;
			}
			set {
				this.frameRate = value;
			}
		}

		public float OriginalRunWeight {
			get {
				return this.originalRunWeight;
			}
			set {
				this.originalRunWeight = value;
			}
		}

		public int FrameOffset {
			get {
				return this.frameOffset;
			}
			set {
				this.frameOffset = value;
			}
		}

		public FrameToDistance[] FrameToDistanceMapping {
			get {
				return this.frameToDistanceMapping;
			}
			set {
				this.frameToDistanceMapping = value;
			}
		}

		public FrameToDistance[] SmoothFrameToDistanceMapping {
			get {
				return this.smoothFrameToDistanceMapping;
			}
			set {
				this.smoothFrameToDistanceMapping = value;
			}
		}

		public InformationBox[] InfoBoxes {
			get {
				return this.infoBoxes;
			}
			set {
				this.infoBoxes = value;
			}
		}

		public SegmentInfo[] SegmentInfos {
			get {
				return this.segmentInfos;
			}
			set {
				this.segmentInfos = value;
			}
		}

		/// <summary>
		/// Walks forward and keeps the DistancePerFrame of the last entry whose Distance is not
		/// past the given distance; for example, with distances 0, 10, 20 and speeds a, b, c,
		/// distance 15 gives b.
		/// </summary>
		public float getSpeed (float distance)
		{
			int i, iEnd;
			float speed = 0;

			{
				// Use smooth mapping if available
				FrameToDistance[] mapping = this.smoothFrameToDistanceMapping;

				// On the smooth mapping, a distance before the first entry breaks at once and
				// returns 0.
				if (mapping != null) {
					iEnd = mapping.Length;

					for (i = 0; i < iEnd; i++) {
						if (mapping [i].Distance > distance) {
							break;
						}
						speed = mapping [i].DistancePerFrame;
					}
				} else {
					// Use normal mapping
					mapping = this.frameToDistanceMapping;
					if (mapping != null) {
						iEnd = mapping.Length;

						for (i = 0; i < iEnd; i++) {
							if (mapping [i].Distance > distance) {
								// On the normal mapping, the i > 0 check lets entry 0 set the
								// speed even when it already lies past the distance, so that case
								// returns the first entry's speed instead of 0.
								if (i > 0) {
									break;
								}
							}
							speed = mapping [i].DistancePerFrame;
						}
					}
				}
			}

			return speed;
		}

		/// <summary>
		/// Same forward scan as the distance overload, compared on the truncated FrameNumber.
		/// </summary>
		public float getSpeed (int frame)
		{
			int i, iEnd;
			float speed = 0;

			{
				// Use smooth mapping if available
				FrameToDistance[] mapping = this.smoothFrameToDistanceMapping;
				if (mapping != null) {
					iEnd = mapping.Length;
					for (i = 0; i < iEnd; i++) {
						if ((int) mapping [i].FrameNumber > frame) {
							break;
						}
					speed = mapping [i].DistancePerFrame;
					}
				} else {
					// Use normal mapping
					mapping = this.frameToDistanceMapping;
					if (mapping != null) {
						iEnd = mapping.Length;
						for (i = 0; i < iEnd; i++) {
							if ((int) mapping [i].FrameNumber > frame) {
								if (i > 0) {
									break;
								}
							}
							speed = mapping [i].DistancePerFrame;
						}
					}
				}
			}

			return speed;
		}

		/// <summary>
		/// Scans backward for the last entry below the distance (at or below it on the normal
		/// mapping) and interpolates linearly toward the next entry. With (frame 100, distance 10)
		/// and (frame 200, distance 30), distance 20 gives 100 + 10/20·100 = 150.
		/// </summary>
		public int getFrameNumber (float distance)
		{
			int i, i1;
			int framenumber = 0;

			{
				// Use smooth mapping if available
				FrameToDistance[] mapping = this.smoothFrameToDistanceMapping;
				if (mapping != null) {
					for (i = mapping.Length - 1; i >= 0; i--) {
						if (mapping [i].Distance < distance) {
							framenumber = (int) mapping [i].FrameNumber;

							// Past the last entry there is no next point, so the last entry's
							// frame is returned without extrapolating; if no entry qualifies the
							// result stays 0.
							if (i < (mapping.Length - 1)) {
								i1 = i + 1;

								// The fraction is computed in double and truncated by the int
								// cast.
								framenumber = (int) (((double) distance - mapping [i].Distance) / ((double) mapping [i1].Distance - mapping [i].Distance) * ((int) mapping [i1].FrameNumber - framenumber)) + framenumber;
							}
							break;
						}
					}            
				} else {
					// Use normal mapping
					mapping = this.frameToDistanceMapping;
					if (mapping != null) {
						for (i = mapping.Length - 1; i >= 0; i--) {
							if (mapping [i].Distance <= distance) {
								framenumber = (int) mapping [i].FrameNumber;

								if (i < (mapping.Length - 1)) {
									i1 = i + 1;

									framenumber = (int) (((double) distance - mapping [i].Distance) / ((double) mapping [i1].Distance - mapping [i].Distance) * ((int) mapping [i1].FrameNumber - framenumber)) + framenumber;
								}
							break;
							}
						}
					}
				}
			}

			return framenumber;
		}

		/// <summary>
		/// The inverse of getFrameNumber: the backward scan finds the last entry before the frame
		/// and interpolates the distance. With the same two entries, frame 150 gives 10 + 50/100·20
		/// = 20.
		/// </summary>
		public float getDistance (int frame)
		{
			int i, i1;
			float distance = 0;

			{
				// Use smooth mapping if available
				FrameToDistance[] mapping = this.smoothFrameToDistanceMapping;
				if (mapping != null) {
					for (i = mapping.Length - 1; i >= 0; i--) {
						if ((int) mapping [i].FrameNumber < frame) {
							distance = mapping [i].Distance;

							if (i < (mapping.Length - 1)) {
								uint framenumber = mapping [i].FrameNumber;
								i1 = i + 1;
                            
							// The matching entry's frame is below the given frame, so the uint
							// difference stays non-negative.
							distance = (float) ((uint) (frame - (int) framenumber) / (double) (int) (mapping [i1].FrameNumber - framenumber) * (mapping [i1].Distance - distance)) + distance;
							}

							break;
						}
					}
				} else {
					// Use normal mapping
					mapping = this.frameToDistanceMapping;
					if (mapping != null) {
						for (i = mapping.Length - 1; i >= 0; i--) {
							if ((int) mapping [i].FrameNumber <= frame) {
								distance = mapping [i].Distance;

								if (i < (mapping.Length - 1)) {
									uint framenumber = mapping [i].FrameNumber;
									i1 = i + 1;
						
									distance = (float) ((uint) (frame - (int) framenumber) / (double) (int) (mapping [i1].FrameNumber - framenumber) * (mapping [i1].Distance - distance)) + distance;
								}

								break;
							}
						}
					}
				}
			}

			return distance;
		}

		/// <summary>
		/// Returns the text of the latest information box already reached, along with its frame,
		/// distance, command and index through the ref parameters.
		/// </summary>
		public string getInfoBox (float distance, int frame, ref int infoIndex, ref int infoFrame, ref float infoDistance, ref int command)
		{
			int i;
			string text = "";
			InformationBox[] infoBoxes = this.infoBoxes;

			// The outputs are reset first, so a caller sees index -1, frame -1, distance -1 and
			// command 0 when no box applies.
			infoFrame = -1;
			infoDistance = -1;
			command = 0;
			infoIndex = -1;

			if (infoBoxes != null) {
				for (i = infoBoxes.Length - 1; i >= 0; i--) {
					// A Distance or Frame of -1 disables that trigger; a box fires if either of
					// its enabled triggers has been reached, and the scan from the end picks the
					// highest index that fires.
					if (infoBoxes [i].Distance > -1 && distance >= (double) infoBoxes [i].Distance) {
						break;
					}
					if (infoBoxes [i].Frame > -1 && frame >= infoBoxes [i].Frame) {
						break;
					}
				}

				if (i >= 0) {
					infoFrame = infoBoxes [i].Frame;
					infoDistance = infoBoxes [i].Distance;
					command = infoBoxes [i].Command;
					infoIndex = i;

					// Looks up the current language code first, then the fixed key 1031; if
					// neither is present the text stays empty.
					if (infoBoxes [i].Text.ContainsKey (Manager.LANG_CODE)) {
						text = infoBoxes [i].Text [Manager.LANG_CODE];
					} else if (infoBoxes [i].Text.ContainsKey (1031)) {
						text = infoBoxes [i].Text [1031];
					}
				}
			}

			return text;

		}

		/// <summary>
		/// Rebuilds all three statistics from scratch from whichever mapping the lookups use.
		/// </summary>
		public void calculateInfoAvMinMax ()
		{
			avMinMaxSpeed = new AvMinMax ();

			// Calculate distance
			avMinMaxDistance = new AvMinMax ();
			avMinMaxDistance.ExcludeValue = 0;

			// Calculate frames
			avMinMaxFrame = new AvMinMax ();
			float lastDistance = 0;
			uint lastFrame = 0;
        
			// Use smooth mapping if available
			FrameToDistance[] mapping = this.smoothFrameToDistanceMapping;
			if (mapping != null) {
				foreach (FrameToDistance ftd in mapping) {
					// Adds the step between consecutive distances, with the first step measured
					// from 0; a mapping that starts at distance 0 therefore adds a step of 0, the
					// value set as ExcludeValue.
					avMinMaxDistance.addValue (((double)ftd.Distance) - lastDistance);
					lastDistance = ftd.Distance;

					uint frame = ftd.FrameNumber;
					uint diff = frame - lastFrame;
					// Only frame gaps larger than 1 are recorded; frames 0, 25, 26, 50 give gaps
					// 0, 25, 1, 24, of which only 25 and 24 are added.
					if (diff > 1) {
						avMinMaxFrame.addValue (diff);
					}
					lastFrame = frame;
					avMinMaxSpeed.addValue (ftd.DistancePerFrame);
				}
			} else {
				// Use normal mapping
				mapping = this.frameToDistanceMapping;
				if (mapping != null) {
					foreach (FrameToDistance ftd in mapping) {
						avMinMaxDistance.addValue (((double)ftd.Distance) - lastDistance);
						lastDistance = ftd.Distance;

						uint frame = ftd.FrameNumber;
						uint diff = frame - lastFrame;
						if (diff > 1) {
							avMinMaxFrame.addValue (diff);
						}
						lastFrame = frame;
						avMinMaxSpeed.addValue (ftd.DistancePerFrame);
					}
				}
			}
		}

		/// <summary>
		/// The statistic properties return 0 while their accumulator is null, which is the case
		/// until calculateInfoAvMinMax has run.
		/// </summary>
		public float AverageDistance {
			get {
				return (float) (avMinMaxDistance?.Average ?? 0);
			}
		}

		public float MinimumDistance {
			get {
				return (float) (avMinMaxDistance?.Minimum ?? 0);
			}
		}

		public float MaximumDistance {
			get {
				return (float) (avMinMaxDistance?.Maximum ?? 0);
			}
		}

		/// <summary>
		/// The uint cast truncates the averaged frame gap.
		/// </summary>
		public uint AverageFrame {
			get {
				return (uint) (avMinMaxFrame?.Average ?? 0);
			}
		}

		public uint MinimumFrame {
			get {
				return (uint) (avMinMaxFrame?.Minimum ?? 0);
			}
		}

		public uint MaximumFrame {
			get {
				return (uint) (avMinMaxFrame?.Maximum ?? 0);
			}
		}

		public float AverageSpeed {
			get {
				return (float) (avMinMaxSpeed?.Average ?? 0);
			}
		}

		public float MinimumSpeed {
			get {
				return (float) (avMinMaxSpeed?.Minimum ?? 0);
			}
		}

		public float MaximumSpeed {
			get {
				return (float) (avMinMaxSpeed?.Maximum ?? 0);
			}
		}

	}
}
