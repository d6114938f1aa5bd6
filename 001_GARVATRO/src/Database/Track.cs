using System;
using System.Collections.Generic;
using GARVATRO.Database.Common;
using Microsoft.Data.Sqlite;

namespace GARVATRO.Database
{
    /// <summary>
    /// A start position of a course: longitude and latitude.
    /// </summary>
    public struct DBPoint2D
    {
        public DBPoint2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
    }

    /// <summary>
    /// The index row of one course file in DB.Instance. FilePath is the file name alone.
    /// </summary>
    public class Track
    {
        internal const string Columns = "TrackID, CourseID, GUID, Name, Comment1, Comment2, VirtualDirectory, Country, FilePath, CourseType, HasRLV, Customizable, "
            + "MinGrade, MaxGrade, HeightDifference, HeightUp, HeightDown, Length, StartX, StartY, OnlineCourse, UserID, Modified";

        private readonly DB db;

        public Track() : this(DB.Instance)
        {
        }

        internal Track(DB db)
        {
            this.db = db;
        }

        internal Track(DB db, SqliteDataReader r) : this(db)
        {
            read(r);
        }

        public long TrackID { get; private set; }
        /// <summary>
        /// This is set only by createTrack or read(). A Track made with new stays invalid until one
        /// of them runs.
        /// </summary>
        public bool Valid { get; private set; }
        public long CourseID { get; set; }
        public string GUID { get; set; }
        public string Name { get; set; }
        public string Comment1 { get; set; }
        public string Comment2 { get; set; }
        public string VirtualDirectory { get; set; }
        public string Country { get; set; }
        public string FilePath { get; set; }
        public CourseType CourseType { get; set; }
        public bool HasRLV { get; set; }
        public bool Customizable { get; set; }
        public double MinGrade { get; set; }
        public double MaxGrade { get; set; }
        public double HeightDifference { get; set; }
        public double HeightUp { get; set; }
        public double HeightDown { get; set; }
        public double Length { get; set; }
        public DBPoint2D Start { get; set; }
        public bool OnlineCourse { get; set; }
        public long UserID { get; set; }
        public DateTime Modified { get; set; }

        /// <summary>
        /// Replaces the stored language strings of this track.
        /// </summary>
        public List<TrackLangString> LangStrings
        {
            set
            {
                // All rows of this TrackID are removed before inserting, so the stored set becomes
                // exactly value, and an empty list leaves none. TrackID must already be set by
                // createTrack or getByTrackID. On a new Track it is still 0.
                db.execute("DELETE FROM TrackLangString WHERE TrackID = @p0", TrackID);
                foreach (TrackLangString s in value)
                {
                    db.execute("INSERT INTO TrackLangString (TrackID, LangID, Name, Comment1, Comment2, VirtualDirectory) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                        TrackID, s.LangID, s.Name, s.Comment1, s.Comment2, s.VirtualDirectory);
                }
            }
        }

        public void createTrack()
        {
            // The statement names only columns 1 to 22. values() still supplies TrackID as @p0,
            // which the statement does not use. The new row's ID replaces TrackID.
            TrackID = db.insert("INSERT INTO Track (" + Columns.Substring("TrackID, ".Length) + ") VALUES (@p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, "
                + "@p12, @p13, @p14, @p15, @p16, @p17, @p18, @p19, @p20, @p21, @p22)", values());
            Valid = true;
        }

        public void updateTrack()
        {
            // @p0 is values()[0], the current TrackID, so this updates only the row this object
            // was read from or created as.
            db.execute("UPDATE Track SET CourseID = @p1, GUID = @p2, Name = @p3, Comment1 = @p4, Comment2 = @p5, VirtualDirectory = @p6, Country = @p7, FilePath = @p8, "
                + "CourseType = @p9, HasRLV = @p10, Customizable = @p11, MinGrade = @p12, MaxGrade = @p13, HeightDifference = @p14, HeightUp = @p15, HeightDown = @p16, "
                + "Length = @p17, StartX = @p18, StartY = @p19, OnlineCourse = @p20, UserID = @p21, Modified = @p22 WHERE TrackID = @p0", values());
        }

        public void getByTrackID(long trackID)
        {
            // When no row matches, read() never runs and every property, including Valid, keeps
            // its previous value.
            db.query("SELECT " + Columns + " FROM Track WHERE TrackID = @p0", r => { read(r); return 0; }, trackID);
        }

        private object[] values()
        {
            // This must follow Columns exactly. Start is split into StartX and StartY at positions
            // 18 and 19.
            return new object[] { TrackID, CourseID, GUID, Name, Comment1, Comment2, VirtualDirectory, Country, FilePath, CourseType, HasRLV, Customizable,
                MinGrade, MaxGrade, HeightDifference, HeightUp, HeightDown, Length, Start.X, Start.Y, OnlineCourse, UserID, Modified };
        }

        private void read(SqliteDataReader r)
        {
            TrackID = r.GetInt64(0);
            CourseID = r.GetInt64(1);
            GUID = r.GetString(2);
            Name = text(r, 3);
            Comment1 = text(r, 4);
            Comment2 = text(r, 5);
            VirtualDirectory = text(r, 6);
            Country = text(r, 7);
            FilePath = text(r, 8);
            // The cast accepts any integer, including values that are not declared members of
            // CourseType.
            CourseType = (CourseType)r.GetInt32(9);
            HasRLV = r.GetBoolean(10);
            Customizable = r.GetBoolean(11);
            MinGrade = r.GetDouble(12);
            MaxGrade = r.GetDouble(13);
            HeightDifference = r.GetDouble(14);
            HeightUp = r.GetDouble(15);
            HeightDown = r.GetDouble(16);
            Length = r.GetDouble(17);
            Start = new DBPoint2D(r.GetDouble(18), r.GetDouble(19));
            OnlineCourse = r.GetBoolean(20);
            UserID = r.GetInt64(21);
            // The column is read as ticks and given Local kind. For example, 0 becomes 0001-01-01
            // 00:00 local.
            Modified = new DateTime(r.GetInt64(22), DateTimeKind.Local);
            Valid = true;
        }

        internal static string text(SqliteDataReader r, int i)
        {
            // A NULL column comes back as null, not "". Training maps its NULL text columns to ""
            // instead.
            return r.IsDBNull(i) ? null : r.GetString(i);
        }
    }

    /// <summary>
    /// The texts of a track in one language (LangID, e.g. 1031; 0 is the base language).
    /// </summary>
    public class TrackLangString
    {
        public TrackLangString()
        {
        }

        internal TrackLangString(SqliteDataReader r)
        {
            TrackID = r.GetInt64(0);
            LangID = r.GetInt32(1);
            Name = Track.text(r, 2);
            Comment1 = Track.text(r, 3);
            Comment2 = Track.text(r, 4);
            VirtualDirectory = Track.text(r, 5);
        }

        public long TrackID { get; set; }
        public int LangID { get; set; }
        public string Name { get; set; }
        public string Comment1 { get; set; }
        public string Comment2 { get; set; }
        public string VirtualDirectory { get; set; }
    }
}
