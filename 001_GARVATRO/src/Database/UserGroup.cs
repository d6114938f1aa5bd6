using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace GARVATRO.Database
{
    /// <summary>
    /// A group of users; groups nest. The root group (ID -1) exists only as the parent of the top level.
    /// </summary>
    public class UserGroup
    {
        private readonly DB db;
        private UserGroup parent;

        public UserGroup(DB db)
        {
            this.db = db;
        }

        internal UserGroup(DB db, int id, string name, UserGroup parent)
        {
            this.db = db;
            ID = id;
            Name = name;
            this.parent = parent;
        }

        public int ID { get; private set; }
        public string Name { get; private set; }

        public UserGroup Parent
        {
            get { return parent; }
        }

        public List<UserGroup> SubGroups
        {
            get { return db.query("SELECT ID, Name FROM UserGroup WHERE ParentID = @p0 ORDER BY Name", r => new UserGroup(db, r.GetInt32(0), r.GetString(1), this), ID); }
        }

        public List<User> Users
        {
            get { return db.query("SELECT ID, Name FROM User WHERE GroupID = @p0 ORDER BY Name", r => new User(db, r.GetInt32(0), r.GetString(1), ID, this), ID); }
        }

        /// <summary>
        /// Stores the group under parent.
        /// </summary>
        public void create(string name, UserGroup parent)
        {
            ID = (int)db.insert("INSERT INTO UserGroup (Name, ParentID) VALUES (@p0, @p1)", name, parent.ID);
            Name = name;
            this.parent = parent;
        }

        /// <summary>
        /// Writes the group with its sub groups, users and their trainings into element.
        /// </summary>
        public void toXml(XmlElement element, XmlDocument doc)
        {
            element.SetAttribute("Name", Name);
            foreach (UserGroup group in SubGroups)
            {
                XmlElement child = doc.CreateElement("UserGroup");
                group.toXml(child, doc);
                element.AppendChild(child);
            }
            foreach (User user in Users)
            {
                XmlElement child = doc.CreateElement("User");
                user.toXml(child, doc);
                element.AppendChild(child);
            }
        }

        /// <summary>
        /// Creates the group written by toXml, with all it holds, at the top level.
        /// </summary>
        public void fromXML(XmlElement element)
        {
            fromXML(element, db.getRoot(""));
        }

        private void fromXML(XmlElement element, UserGroup parent)
        {
            create(element.GetAttribute("Name"), parent);
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                if (child.Name == "UserGroup")
                {
                    new UserGroup(db).fromXML(child, this);
                }
                else if (child.Name == "User")
                {
                    new User(db).fromXML(child, this);
                }
            }
        }
    }
}
