using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using GARVATRO.Database;
using GARVATRO.Database.Common;
using Microsoft.Data.Sqlite;
using PELLERIX.Common;
using Xunit;

namespace Tests
{
    public class DatabaseTests : IDisposable
    {
        private readonly List<DB> dbs = new List<DB>();
        /// <summary>
        /// Each test instance gets its own folder, so the database files of different tests never
        /// meet.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dbtest" + Guid.NewGuid().ToString("N"));

        public DatabaseTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The databases are disposed first because their open files would stop the folder from
            // being deleted.
            dbs.ForEach(d => d.Dispose());
            Directory.Delete(folder, true);
        }

        private DB open(string name)
        {
            DB db = new DB();
            // ":memory:" must stay as it is. Path.Combine would turn it into a file in the folder.
            db.DatabaseFilename = name == ":memory:" ? name : Path.Combine(folder, name);
            db.openDB();
            dbs.Add(db);
            return db;
        }

        // what the training program writes, which nothing here does
        internal static object sql(DB db, string text)
        {
            // Pooling=False releases the file when the connection is disposed. A ":memory:" name
            // here would open a separate empty database, so this only reaches file databases.
            using (SqliteConnection c = new SqliteConnection("Data Source=" + db.DatabaseFilename + ";Pooling=False"))
            {
                c.Open();
                SqliteCommand cmd = c.CreateCommand();
                cmd.CommandText = text;
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// DB writes in the background. This loop polls until HasWork is false and has no timeout.
        /// </summary>
        private static void waitFor(DB db)
        {
            while (db.HasWork)
                Thread.Sleep(10);
        }

        // a group with a sub group, a user in it with one training of two points and IPN values
        private static Training fill(DB db)
        {
            // The counts and values set here are the ones assertFilled expects, so the two must
            // change together.
            UserGroup club = new UserGroup(db);
            club.create("Club", db.getRoot("All"));
            UserGroup team = new UserGroup(db);
            team.create("Team", club);
            User anna = new User(db);
            anna.create("Anna", team);
            Training t = new Training(db);
            t.import("Morning ride", new DateTime(2017, 3, 4, 8, 30, 0), anna);
            t.Notice = "easy";
            t.addPoint(new TrainingData { Time = 1, Distance = 5, Watt = 100, Pulse = 90, RPM = 70, Speed = 18.5 });
            t.addPoint(new TrainingData { Time = 2, Distance = 11, Watt = 120, Pulse = 95, RPM = 72, Speed = 19 });
            t.setContinuesValues(new List<double> { 1200.5 });
            t.setCoolDownValues(new List<double> { 120, 110 });
            t.IPN.PowerResult = 180;
            t.IPN.TestAfter12Weeks = true;
            t.updateIPN();
            return t;
        }

        private static void assertFilled(DB db)
        {
            UserGroup club = db.getRoot("All").SubGroups.Single();
            Assert.Equal("Club", club.Name);
            User anna = club.SubGroups.Single().Users.Single();
            Assert.Equal("Team", anna.Parent.Name);
            Training t = anna.Trainings.Single();
            Assert.Same(anna, t.Parent);
            Assert.Equal("Morning ride", t.Name);
            Assert.Equal(new DateTime(2017, 3, 4, 8, 30, 0), t.Created);
            Assert.Equal("easy", t.Notice);
            Assert.Equal(new[] { 5.0, 11 }, t.getPoints().Select(p => p.Distance));
            Assert.Equal(95, t.getPoints()[1].Pulse);
            Assert.Equal(new[] { 1200.5 }, t.getContinues());
            Assert.Equal(new[] { 120.0, 110 }, t.getCoolDownValues());
            Assert.True(t.WithIPN);
            Assert.Equal(180, t.IPN.PowerResult);
            Assert.True(t.IPN.TestAfter12Weeks);
        }

        [Fact]
        public void DataSurvivesReopeningTheFile()
        {
            DB db = open("users.db");
            fill(db);
            db.closeDB();
            Assert.False(db.isOpen());
            // The same DB object is reopened, so the values below are read from the file.
            db.openDB();
            assertFilled(db);
        }

        [Fact]
        public void GetRootOfAnEmptyDatabase()
        {
            UserGroup root = open("empty.db").getRoot("All");
            // The root of an empty database has ID -1. The name passed to getRoot is the name it
            // gets.
            Assert.Equal(-1, root.ID);
            Assert.Equal("All", root.Name);
            Assert.Empty(root.SubGroups);
            Assert.Empty(root.Users);
        }

        [Fact]
        public void CopyIntoSecondDatabaseFindsTheDuplicate()
        {
            DB local = open("local.db");
            Training source = fill(local);
            waitFor(local);
            DB remote = open(":memory:");

            // The user copied into the second database starts with no trainings.
            User copy = new User(source.Parent, remote);
            copy.create(copy.Name, remote.getRoot(""));
            Assert.True(copy.Valid);
            Assert.Empty(copy.Trainings);

            // as MainWindow.btCopyRight_Click copies a training
            Training newTrn = new Training(source, remote);
            newTrn.import(newTrn.Name, newTrn.Created, copy);
            newTrn.Notice = source.Notice;
            foreach (TrainingData p in source.getPoints())
                newTrn.addPoint(new TrainingData(p, remote));
            waitFor(remote);

            // An empty filter lists all trainings, while "Evening" matches none.
            Training again = copy.getTrainingData("").Single();
            Assert.Equal(2, again.getPoints().Count);
            Assert.Contains(copy.getTrainingData(""), x => x.CreatedUTC == source.CreatedUTC && x.Name == source.Name);
            Assert.Empty(copy.getTrainingData("Evening"));
        }

        [Fact]
        public void ExportedXmlImportsIntoMemory()
        {
            DB local = open("export.db");
            fill(local);
            User loose = new User(local);
            loose.create("Ben", local.getRoot(""));
            waitFor(local);

            // as MainWindow.doExport writes the root and doImport reads it back
            XmlDocument doc = Helper.createEmptyDocument();
            // The import looks up Users and Groups with getElements(...)[0], so both must be
            // present even when empty.
            XmlElement top = doc.CreateElement("KWTDBExport");
            doc.AppendChild(top);
            XmlElement users = doc.CreateElement("Users");
            top.AppendChild(users);
            XmlElement groups = doc.CreateElement("Groups");
            top.AppendChild(groups);
            foreach (UserGroup ug in local.getRoot("").SubGroups)
            {
                XmlElement grp = doc.CreateElement("UserGroup");
                ug.toXml(grp, doc);
                groups.AppendChild(grp);
            }
            foreach (User us in local.getRoot("").Users)
            {
                XmlElement user = doc.CreateElement("User");
                us.toXml(user, doc);
                users.AppendChild(user);
            }
            XmlDocument read = new XmlDocument();
            // The data is reparsed from text so the import reads a separate document, not the
            // nodes just written.
            read.LoadXml(doc.OuterXml);

            DB db = open(":memory:");
            foreach (XmlElement xg in Helper.getElements(read.DocumentElement, "Groups")[0].ChildNodes.OfType<XmlElement>())
                new UserGroup(db).fromXML(xg);
            foreach (XmlElement xc in Helper.getElements(read.DocumentElement, "Users")[0].ChildNodes.OfType<XmlElement>())
                new User(db).fromXML(xc);
            waitFor(db);

            assertFilled(db);
            Assert.Equal("Ben", db.getRoot("").Users.Single().Name);
        }

        [Fact]
        public void ExportOfSelectedTrainingsOnly()
        {
            DB db = open("select.db");
            Training first = fill(db);
            Training second = new Training(db);
            second.import("Evening run", new DateTime(2017, 3, 4, 19, 0, 0), first.Parent);
            XmlDocument doc = Helper.createEmptyDocument();
            XmlElement user = doc.CreateElement("User");
            doc.AppendChild(user);
            // With a list of training IDs, only those trainings are written. Here that is the
            // evening run, not the filled one.
            first.Parent.toXml(user, doc, new List<int> { second.ID });
            Assert.Equal("Evening run", Helper.getElements(user, "Training").Single().GetAttribute("Name"));
        }

        [Fact]
        public void DeleteTrainingRemovesItsPoints()
        {
            DB db = open("delete.db");
            Training t = fill(db);
            db.deleteTraining(t);
            User anna = db.getAllUsers().Single();
            Assert.Empty(anna.Trainings);
            // The points are removed along with the training.
            Assert.Empty(t.getPoints());
        }

        [Fact]
        public void TracksKeepTheirLanguageStrings()
        {
            // DB.Instance is shared process state, also used by ManagerTests. killInstance resets
            // it for the next user.
            DB.Instance.DatabaseFilename = Path.Combine(folder, "tracks.db");
            DB.Instance.openDB();
            try
            {
                Track t = new Track { CourseID = 77, GUID = Guid.NewGuid().ToString(), Name = "Alps", CourseType = CourseType.ctAnimation, HasRLV = true,
                    Start = new DBPoint2D(11.5, 47.2), UserID = 3, Modified = new DateTime(2017, 1, 2, 3, 4, 5), FilePath = "Animation01.krs" };
                // Valid is false until the track is stored.
                Assert.False(t.Valid);
                t.createTrack();
                Assert.True(t.Valid);
                t.LangStrings = new List<TrackLangString> { new TrackLangString { TrackID = t.TrackID, LangID = 1031, Name = "Alpen" } };
                t.LangStrings = new List<TrackLangString> { new TrackLangString { TrackID = t.TrackID, LangID = 1033, Name = "Alps" } };
                t.Length = 12.5;
                t.updateTrack();

                Track back = new Track();
                back.getByTrackID(t.TrackID);
                // The boxed values must match in type as well, so IDs are compared as long. A
                // track stored as ctAnimation reads back as ANIMATION_COURSE.
                Assert.Equal(new object[] { 77L, "Alps", CourseType.ANIMATION_COURSE, true, 11.5, 47.2, 3L, t.Modified, 12.5 },
                    new object[] { back.CourseID, back.Name, back.CourseType, back.HasRLV, back.Start.X, back.Start.Y, back.UserID, back.Modified, back.Length });
                Assert.Equal(1033, DB.Instance.getTrackLangStrings(t.TrackID).Single().LangID);

                DB.Instance.deleteTracks(new List<long> { t.TrackID });
                Assert.Empty(DB.Instance.getTracks());
                // Deleting a track also deletes its language strings.
                Assert.Empty(DB.Instance.getTrackLangStrings(t.TrackID));
            }
            finally
            {
                DB.killInstance();
            }
        }

        [Fact]
        public void ClearOperationsEmptyOnlyTheirTables()
        {
            DB db = open("clear.db");
            fill(db);
            waitFor(db);
            // This writes the one TrackSync row. The Track and TrainingStats rows come from raw
            // SQL.
            db.markTrackSyncDeleted(1, 77);
            sql(db, "INSERT INTO TrainingStats VALUES (77, 1, 4); INSERT INTO Track (CourseID, GUID) VALUES (77, 'x')");
            Func<string, object> count = table => sql(db, "SELECT COUNT(*) FROM " + table);

            db.clearTrackIndex();
            // COUNT(*) comes back as a long, hence 0L and 1L. Each clear empties only its own
            // table.
            Assert.Equal(new object[] { 0L, 1L, 1L }, new[] { count("Track"), count("TrainingStats"), count("TrackSync") });
            db.clearTrainingStats();
            Assert.Equal(new object[] { 0L, 1L }, new[] { count("TrainingStats"), count("TrackSync") });
            db.clearSyncStatus();
            Assert.Equal(0L, count("TrackSync"));
            assertFilled(db);
        }

        [Fact]
        public void RepairOnlyWhatOpens()
        {
            DB db = open("repair.db");
            fill(db);
            Assert.True(db.repairDatabase());
            assertFilled(db);

            // 4096 'x' bytes are no SQLite file. openDB leaves the DB closed without throwing, and
            // repair returns false.
            File.WriteAllText(Path.Combine(folder, "broken.db"), new string('x', 4096));
            DB broken = open("broken.db");
            Assert.False(broken.isOpen());
            Assert.False(broken.repairDatabase());
        }
    }
}
