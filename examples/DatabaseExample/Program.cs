using System;
using System.Xml;
using GARVATRO.Database;
using PELLERIX.Common;

// Opens (or creates) a database file, adds a group, a user and a training with two points,
// and writes the whole database as the database utility's export XML.
// usage: DatabaseExample.exe <database file> <export.xml>
class Program
{
    static void Main(string[] args)
    {
        // Runs before any DB object is created.
        DB.initializeDatabase();
        using (DB db = new DB())
        {
            // Both arguments are required; a missing one throws IndexOutOfRangeException.
            db.DatabaseFilename = args[0];
            db.openDB();
            UserGroup root = db.getRoot("All");
            UserGroup group = new UserGroup(db);
            group.create("Club", root);
            User user = new User(db);
            user.create("Anna", group);
            Training training = new Training(db);
            training.import("Morning ride", DateTime.Now, user);
            training.addPoint(new TrainingData { Time = 60, Distance = 500, Watt = 120, Pulse = 98, RPM = 75, Speed = 30 });
            training.addPoint(new TrainingData { Time = 120, Distance = 1010, Watt = 130, Pulse = 104, RPM = 78, Speed = 30.6 });
            db.closeDB();
            // The export below reads the reopened file.
            db.openDB();

            // Export layout: KWTDBExport holding Users first, then Groups.
            XmlDocument doc = Helper.createEmptyDocument();
            XmlElement top = doc.CreateElement("KWTDBExport");
            doc.AppendChild(top);
            XmlElement users = doc.CreateElement("Users");
            top.AppendChild(users);
            XmlElement groups = doc.CreateElement("Groups");
            top.AppendChild(groups);
            // Only the direct subgroups of root and the users directly in root are walked here;
            // each element gets whatever toXml writes.
            foreach (UserGroup ug in root.SubGroups)
            {
                XmlElement grp = doc.CreateElement("UserGroup");
                ug.toXml(grp, doc);
                groups.AppendChild(grp);
            }
            foreach (User us in root.Users)
            {
                XmlElement usr = doc.CreateElement("User");
                us.toXml(usr, doc);
                users.AppendChild(usr);
            }
            doc.Save(args[1]);
            // The user count covers only users directly in root, as in the loop above.
            Console.WriteLine("{0} groups, {1} users without a group written to {2}", root.SubGroups.Count, root.Users.Count, args[1]);
        }
    }
}
