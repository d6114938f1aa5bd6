/*
 * Plain data holders for a course: per-language texts with a video URL, a named label placed at a
 * Point2D, and a typed range marked by both start/end indices and start/end distances. Each is a
 * mutable set of properties that does no validation. The two classes with copy constructors copy
 * every field one by one.
 */
using System;

using WelnoTor;

namespace GARVATRO.CourseManager
{
	/// <summary>
	/// One language's set of course texts, keyed by the numeric Language value.
	/// </summary>
	public class CourseLangStrings 
	{
		
		private ushort lang;
		private string name;
		private string comment1;
		private string comment2;
		private string virtDir;
		private string _urlToVideo;

		// Copy Constructor
		public CourseLangStrings (CourseLangStrings inst)
		{
			// Every field is a value type or a string, so changing a property on the copy never
			// affects the source.
			this.lang = inst.lang;
			this.name = inst.name;
			this.comment1 = inst.comment1;
			this.comment2 = inst.comment2;
			this.virtDir = inst.virtDir;
			this._urlToVideo = inst._urlToVideo;
		}

		/// <summary>
		/// Only lang and the video URL get defaults here, so Name, Comment1, Comment2 and
		/// VirtualDirectory stay null until they are set.
		/// </summary>
		public CourseLangStrings ()
		{
			this.lang = 0;
			this._urlToVideo = "";
		}

		public ushort Language {
			get {
				return this.lang;
			}
			set {
				this.lang = value;
			}
		}

		public string Name {
			get {
				return this.name;
			}
			set {
				this.name = value;
			}
		}

		public string Comment1 {
			get {
				return this.comment1;
			}
			set {
				this.comment1 = value;
			}
		}

		public string Comment2 {
			get {
				return this.comment2;
			}
			set {
				this.comment2 = value;
			}
		}

		public string VirtualDirectory {
			get {
				return this.virtDir;
			}
			set {
				this.virtDir = value;
			}
		}

		public string URLToVideo {
			get {
				return this._urlToVideo;
			}
			set {
				this._urlToVideo = value;
			}
		}
	}

	/// <summary>
	/// A course label: a name tied to a position.
	/// </summary>
	public class CourseLabel
	{
		private string name;
		private Point2D position;

		// Copy constructor
		public CourseLabel (CourseLabel cl)
		{
			this.name = cl.name;
			// Point2D is assigned as it stands; whether the copy shares it with the source depends
			// on what Point2D is.
			this.position = cl.position;
		}

		public CourseLabel ()
		{

		}

		public string Name {
			get {
				return name;
			}
			set {
				name = value;
			}
		}

		public Point2D Position {
			get {
				return position;
			}
			set {
				position = value;
			}
		}

	}

	/// <summary>
	/// A stretch of the course given two ways, as indices and as distances; nothing checks that
	/// start is at most end or that the two pairs agree.
	/// </summary>
	public class CourseRange
	{

		private int _type;
		private int _startIndex;
		private int _endIndex;
		private double _startDistance;
		private double _endDistance;

		public int Type {
			get { return _type; }
			set { _type = value; }
		}

		public int StartIndex {
			get { return _startIndex; }
			set { _startIndex = value; }
		}

		public int EndIndex {
			get { return _endIndex; }
			set { _endIndex = value; }
		}

		public double StartDistance {
			get { return _startDistance; }
			set { _startDistance = value; }
		}

		public double EndDistance {
			get { return _endDistance; }
			set { _endDistance = value; }
		}

		public CourseRange ()
		{
		}
	}

}
