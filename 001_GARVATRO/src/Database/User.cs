using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace GARVATRO.Database
{
    public class User
    {
        private readonly DB db;
        private readonly int groupID;
        private UserGroup parent;

        public User(DB db)
        {
            this.db = db;
        }

        /// <summary>
        /// A copy of src for the database target, stored by create; the trainings are not copied.
        /// </summary>
        public User(User src, DB target)
        {
            db = target;
            Name = src.Name;
        }

        internal User(DB db, int id, string name, int groupID, UserGroup parent)
        {
            this.db = db;
            ID = id;
            Name = name;
            this.groupID = groupID;
            this.parent = parent;
        }

        public int ID { get; private set; }
        public string Name { get; private set; }

        public bool Valid
        {
            get { return ID > 0; }
        }

        public UserGroup Parent
        {
            get
            {
                if (parent == null)
                {
                    parent = db.getGroup(groupID);
                }
                return parent;
            }
        }

        /// <summary>
        /// The user's own folder below UserCourses.
        /// </summary>
        public string FolderName
        {
            get { return "User" + ID; }
        }

        public IEnumerable<Training> Trainings
        {
            get { return getTrainingData(""); }
        }

        public void create(string name, UserGroup parent)
        {
            ID = (int)db.insert("INSERT INTO User (Name, GroupID) VALUES (@p0, @p1)", name, parent.ID);
            Name = name;
            this.parent = parent;
        }

        /// <summary>
        /// The user's trainings whose name contains filter, oldest first.
        /// </summary>
        public List<Training> getTrainingData(string filter)
        {
            return db.query("SELECT " + Training.Columns + " FROM Training LEFT JOIN TrainingIPN ON OwnerID = ID WHERE UserID = @p0 AND instr(Name, @p1) > 0 ORDER BY Created",
                r => new Training(db, r, this), ID, filter);
        }

        public void toXml(XmlElement element, XmlDocument doc)
        {
            toXml(element, doc, null);
        }

        /// <summary>
        /// Writes the user with the trainings whose IDs are listed (all when trainingIDs is null).
        /// </summary>
        public void toXml(XmlElement element, XmlDocument doc, List<int> trainingIDs)
        {
            element.SetAttribute("Name", Name);
            foreach (Training training in Trainings)
            {
                if (trainingIDs == null || trainingIDs.Contains(training.ID))
                {
                    XmlElement child = doc.CreateElement("Training");
                    training.toXml(child, doc);
                    element.AppendChild(child);
                }
            }
        }

        /// <summary>
        /// Creates the user written by toXml, with its trainings, without a group.
        /// </summary>
        public void fromXML(XmlElement element)
        {
            fromXML(element, db.getRoot(""));
        }

        internal void fromXML(XmlElement element, UserGroup parent)
        {
            create(element.GetAttribute("Name"), parent);
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Training"))
            {
                new Training(db).fromXML(child, this);
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
