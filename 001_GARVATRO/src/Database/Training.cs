using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Microsoft.Data.Sqlite;

namespace GARVATRO.Database
{
    /// <summary>
    /// One training of a user with its recorded points. Continues are the course positions at which
    /// the training was continued, cool-down values the pulse values of its cool-down.
    /// </summary>
    public class Training
    {
        /// <summary>
        /// The reader constructor reads these by index 0 to 15. Columns 7 to 15 come from the LEFT
        /// JOIN on TrainingIPN, so they are all NULL when a training has no IPN row.
        /// </summary>
        internal const string Columns = "ID, Name, Created, CreatedUTC, Notice, Continues, CoolDown, OwnerID, BFResult, ChainType, LastSlot, PowerResult, PulseResult, RandomSeed, TestAfter12Weeks, TrainingID";

        private readonly DB db;
        private string notice;
        private List<double> continues = new List<double>();
        private List<double> coolDown = new List<double>();

        public Training(DB db)
        {
            this.db = db;
            // IPN is never null. Without an IPN row it keeps default zero values.
            IPN = new TrainingIPN();
        }

        /// <summary>
        /// A copy of src for the database target, stored by import.
        /// </summary>
        public Training(Training src, DB target) : this(target)
        {
            // Only the name and the dates are copied. ID stays 0, so Valid is false until import.
            // CreatedUTC is preset, so import keeps it instead of deriving it.
            Name = src.Name;
            Created = src.Created;
            CreatedUTC = src.CreatedUTC;
        }

        internal Training(DB db, SqliteDataReader r, User parent) : this(db)
        {
            ID = r.GetInt32(0);
            Name = r.GetString(1);
            Created = new DateTime(r.GetInt64(2), DateTimeKind.Local);
            CreatedUTC = new DateTime(r.GetInt64(3), DateTimeKind.Utc);
            // NULL texts become "" and empty lists, so callers never see null here.
            notice = r.IsDBNull(4) ? "" : r.GetString(4);
            continues = parseValues(r.IsDBNull(5) ? "" : r.GetString(5));
            coolDown = parseValues(r.IsDBNull(6) ? "" : r.GetString(6));
            // OwnerID is NULL only when the join found no IPN row, which makes it the marker for
            // WithIPN.
            WithIPN = !r.IsDBNull(7);
            if (WithIPN)
            {
                IPN = new TrainingIPN
                {
                    BFResult = r.GetInt32(8),
                    ChainType = r.GetInt32(9),
                    LastSlot = r.GetInt32(10),
                    PowerResult = r.GetInt32(11),
                    PulseResult = r.GetInt32(12),
                    RandomSeed = r.GetInt32(13),
                    TestAfter12Weeks = r.GetBoolean(14),
                    TrainingID = r.GetInt32(15)
                };
            }
            Parent = parent;
        }

        public int ID { get; private set; }
        public string Name { get; private set; }
        public DateTime Created { get; private set; }
        public DateTime CreatedUTC { get; private set; }
        public User Parent { get; private set; }
        public bool WithIPN { get; private set; }
        public TrainingIPN IPN { get; private set; }

        public bool Valid
        {
            get { return ID > 0; }
        }

        public string Notice
        {
            get { return notice; }
            set
            {
                notice = value;
                // The cached value changes at once, while the database update is only queued.
                db.enqueue("UPDATE Training SET Notice = @p0 WHERE ID = @p1", value, ID);
            }
        }

        /// <summary>
        /// Stores the training for user, named and dated as given.
        /// </summary>
        public void import(string name, DateTime created, User user)
        {
            Name = name;
            Created = created;
            // A CreatedUTC already set by the copy constructor or by fromXML is kept. Otherwise it
            // is derived, for example 10:00 local at UTC+2 gives 08:00 UTC.
            if (CreatedUTC == default(DateTime))
            {
                CreatedUTC = created.ToUniversalTime();
            }
            // The insert runs immediately because the returned ID is needed for every later
            // enqueued statement, such as points, notice and lists. The cast assumes row IDs fit
            // an int.
            ID = (int)db.insert("INSERT INTO Training (UserID, Name, Created, CreatedUTC) VALUES (@p0, @p1, @p2, @p3)", user.ID, name, created, CreatedUTC);
            Parent = user;
        }

        public List<TrainingData> getPoints()
        {
            // ORDER BY ID returns points in the order they were inserted.
            return db.query("SELECT Time, Distance, Watt, Pulse, RPM, Speed FROM TrainingData WHERE TrainingID = @p0 ORDER BY ID", r => new TrainingData(r), ID);
        }

        public void addPoint(TrainingData point)
        {
            db.enqueue("INSERT INTO TrainingData (TrainingID, Time, Distance, Watt, Pulse, RPM, Speed) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                ID, point.Time, point.Distance, point.Watt, point.Pulse, point.RPM, point.Speed);
        }

        public List<double> getContinues()
        {
            // A copy is returned so callers cannot change the cached list.
            return new List<double>(continues);
        }

        public void setContinuesValues(List<double> values)
        {
            // The list is copied, so later changes to values by the caller do not reach the cache.
            continues = new List<double>(values);
            db.enqueue("UPDATE Training SET Continues = @p0 WHERE ID = @p1", formatValues(values), ID);
        }

        public List<double> getCoolDownValues()
        {
            return new List<double>(coolDown);
        }

        public void setCoolDownValues(List<double> values)
        {
            coolDown = new List<double>(values);
            db.enqueue("UPDATE Training SET CoolDown = @p0 WHERE ID = @p1", formatValues(values), ID);
        }

        /// <summary>
        /// Stores the IPN values as they are set in IPN.
        /// </summary>
        public void updateIPN()
        {
            WithIPN = true;
            // OwnerID is this training's ID, and User.getTrainingData joins on it. WithIPN is set
            // first so toXml includes the IPN even before the queue is written.
            db.enqueue("INSERT OR REPLACE INTO TrainingIPN (OwnerID, BFResult, ChainType, LastSlot, PowerResult, PulseResult, RandomSeed, TestAfter12Weeks, TrainingID) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                ID, IPN.BFResult, IPN.ChainType, IPN.LastSlot, IPN.PowerResult, IPN.PulseResult, IPN.RandomSeed, IPN.TestAfter12Weeks, IPN.TrainingID);
        }

        internal void toXml(XmlElement element, XmlDocument doc)
        {
            element.SetAttribute("Name", Name);
            // RoundtripKind keeps the DateTimeKind, so Local and UTC come back as they were
            // written.
            element.SetAttribute("Created", XmlConvert.ToString(Created, XmlDateTimeSerializationMode.RoundtripKind));
            element.SetAttribute("CreatedUTC", XmlConvert.ToString(CreatedUTC, XmlDateTimeSerializationMode.RoundtripKind));
            element.SetAttribute("Notice", Notice);
            element.SetAttribute("Continues", formatValues(continues));
            element.SetAttribute("CoolDown", formatValues(coolDown));
            if (WithIPN)
            {
                XmlElement ipn = doc.CreateElement("IPN");
                IPN.toXml(ipn);
                element.AppendChild(ipn);
            }
            // The points are read from the database on every call.
            foreach (TrainingData point in getPoints())
            {
                XmlElement child = doc.CreateElement("Point");
                point.toXml(child);
                element.AppendChild(child);
            }
        }

        internal void fromXML(XmlElement element, User user)
        {
            // CreatedUTC must be set before import so that import keeps it instead of recomputing
            // it from Created.
            CreatedUTC = XmlConvert.ToDateTime(element.GetAttribute("CreatedUTC"), XmlDateTimeSerializationMode.RoundtripKind);
            import(element.GetAttribute("Name"), XmlConvert.ToDateTime(element.GetAttribute("Created"), XmlDateTimeSerializationMode.RoundtripKind), user);
            // This must follow import, because the setters queue updates keyed by the ID that
            // import assigns.
            Notice = element.GetAttribute("Notice");
            setContinuesValues(parseValues(element.GetAttribute("Continues")));
            setCoolDownValues(parseValues(element.GetAttribute("CoolDown")));
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                if (child.Name == "Point")
                {
                    addPoint(new TrainingData(child));
                }
                else if (child.Name == "IPN")
                {
                    IPN.fromXML(child);
                    // The values read from XML are stored and WithIPN is set.
                    updateIPN();
                }
            }
        }

        private static string formatValues(List<double> values)
        {
            // "R" with the invariant culture gives strings that parse back exactly. For example,
            // [1.5, 2] gives "1.5;2", and an empty list gives "".
            return string.Join(";", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
        }

        private static List<double> parseValues(string text)
        {
            // Empty entries are dropped, so "" gives an empty list and "1.5;;2" gives [1.5, 2]. A
            // non-number throws FormatException.
            return text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToList();
        }
    }
}
