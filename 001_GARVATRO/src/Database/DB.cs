using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace GARVATRO.Database
{
    /// <summary>
    /// One SQLite database of users, trainings and the course index. Rows that get an ID are
    /// written at once; the other writes (points, notices, values) are queued on a worker and
    /// HasWork is true until they are done. All statements share one connection under one lock.
    /// </summary>
    public class DB : IDisposable
    {
        private static readonly object instanceLock = new object();
        private static DB instance;
        private static string schema;

        private readonly object dbLock = new object();
        private SqliteConnection connection;
        private Task writer = Task.FromResult(0);
        private int pendingWrites;

        public string DatabaseFilename { get; set; }

        /// <summary>
        /// The process's database that the course manager uses; its owner sets the file name and opens it.
        /// </summary>
        public static DB Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new DB();
                    }
                    return instance;
                }
            }
        }

        public static void killInstance()
        {
            lock (instanceLock)
            {
                if (instance != null)
                {
                    instance.Dispose();
                    instance = null;
                }
            }
        }

        /// <summary>
        /// One-time set-up before the first database is opened: loads the SQLite provider of the
        /// program's bundle and the schema that each database is created with.
        /// </summary>
        public static void initializeDatabase()
        {
            lock (instanceLock)
            {
                if (schema != null)
                {
                    return;
                }
                using (new SqliteConnection())
                {
                }
                SQLitePCL.raw.sqlite3_initialize();
                using (StreamReader reader = new StreamReader(typeof(DB).Assembly.GetManifestResourceStream("GARVATRO.Database.Schema.sql")))
                {
                    schema = reader.ReadToEnd();
                }
            }
        }

        public bool HasWork
        {
            get { return Volatile.Read(ref pendingWrites) > 0; }
        }

        /// <summary>
        /// Opens or creates the file (":memory:" is a database in memory) and creates the tables
        /// that are missing. A file that can't be opened leaves the database closed.
        /// </summary>
        public void openDB()
        {
            closeDB();
            initializeDatabase();
            SqliteConnection c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DatabaseFilename, Pooling = false }.ToString());
            try
            {
                c.Open();
                using (SqliteCommand cmd = c.CreateCommand())
                {
                    cmd.CommandText = schema;
                    cmd.ExecuteNonQuery();
                }
                lock (dbLock)
                {
                    connection = c;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("DB::openDB: " + e.Message);
                c.Dispose();
            }
        }

        /// <summary>
        /// Finishes the queued writes, then closes the file.
        /// </summary>
        public void closeDB()
        {
            flush();
            lock (dbLock)
            {
                if (connection != null)
                {
                    connection.Dispose();
                    connection = null;
                }
            }
        }

        public bool isOpen()
        {
            return connection != null;
        }

        public void Dispose()
        {
            closeDB();
        }

        /// <summary>
        /// The root group (ID -1): its sub groups are the top-level groups, its users those without a group.
        /// </summary>
        public UserGroup getRoot(string rootName)
        {
            return new UserGroup(this, -1, rootName, null);
        }

        public List<User> getAllUsers()
        {
            return query("SELECT ID, Name, GroupID FROM User ORDER BY ID", r => new User(this, r.GetInt32(0), r.GetString(1), r.GetInt32(2), null));
        }

        public void deleteTraining(Training training)
        {
            flush();
            execute("DELETE FROM TrainingData WHERE TrainingID = @p0; DELETE FROM TrainingIPN WHERE OwnerID = @p0; DELETE FROM Training WHERE ID = @p0", training.ID);
        }

        public void clearTrackIndex()
        {
            execute("DELETE FROM TrackLangString; DELETE FROM Track");
        }

        public void clearTrainingStats()
        {
            execute("DELETE FROM TrainingStats");
        }

        public void clearSyncStatus()
        {
            execute("DELETE FROM TrackSync");
        }

        /// <summary>
        /// Rebuilds the indices and the file and checks it; false when it is not open or still damaged.
        /// </summary>
        public bool repairDatabase()
        {
            if (!isOpen())
            {
                return false;
            }
            try
            {
                flush();
                execute("REINDEX; VACUUM");
                return query("PRAGMA integrity_check", r => r.GetString(0)).FirstOrDefault() == "ok";
            }
            catch (Exception e)
            {
                Trace.WriteLine("DB::repairDatabase: " + e.Message);
                return false;
            }
        }

        public List<Track> getTracks()
        {
            return query("SELECT " + Track.Columns + " FROM Track ORDER BY TrackID", r => new Track(this, r));
        }

        public List<TrackLangString> getTrackLangStrings(long trackID)
        {
            return query("SELECT TrackID, LangID, Name, Comment1, Comment2, VirtualDirectory FROM TrackLangString WHERE TrackID = @p0", r => new TrackLangString(r), trackID);
        }

        public void deleteTrack(long trackID)
        {
            execute("DELETE FROM TrackLangString WHERE TrackID = @p0; DELETE FROM Track WHERE TrackID = @p0", trackID);
        }

        public void deleteTracks(List<long> trackIDs)
        {
            foreach (long id in trackIDs)
            {
                deleteTrack(id);
            }
        }

        /// <summary>
        /// Notes that the user deleted the course, so that a sync removes it elsewhere too.
        /// </summary>
        public void markTrackSyncDeleted(int userID, long courseID)
        {
            execute("INSERT INTO TrackSync (UserID, CourseID, Deleted) VALUES (@p0, @p1, 1)", userID, courseID);
        }

        internal UserGroup getGroup(int id)
        {
            return query("SELECT ID, Name, ParentID FROM UserGroup WHERE ID = @p0", r => new UserGroup(this, r.GetInt32(0), r.GetString(1), null), id).FirstOrDefault() ?? getRoot("");
        }

        internal void execute(string sql, params object[] args)
        {
            run(sql, args, cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>
        /// Inserts a row and gives its new ID.
        /// </summary>
        internal long insert(string sql, params object[] args)
        {
            return (long)run(sql + "; SELECT last_insert_rowid()", args, cmd => cmd.ExecuteScalar());
        }

        internal List<T> query<T>(string sql, Func<SqliteDataReader, T> read, params object[] args)
        {
            return (List<T>)run(sql, args, cmd =>
            {
                List<T> rows = new List<T>();
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        rows.Add(read(r));
                    }
                }
                return rows;
            });
        }

        /// <summary>
        /// Queues a write; HasWork stays true until it is done.
        /// </summary>
        internal void enqueue(string sql, params object[] args)
        {
            Interlocked.Increment(ref pendingWrites);
            lock (dbLock)
            {
                writer = writer.ContinueWith(t =>
                {
                    try
                    {
                        execute(sql, args);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("DB::write: " + e.Message);
                    }
                    finally
                    {
                        Interlocked.Decrement(ref pendingWrites);
                    }
                });
            }
        }

        private void flush()
        {
            Task pending;
            lock (dbLock)
            {
                pending = writer;
            }
            pending.Wait();
        }

        private object run(string sql, object[] args, Func<SqliteCommand, object> action)
        {
            lock (dbLock)
            {
                if (connection == null)
                {
                    throw new InvalidOperationException("The database is not open.");
                }
                using (SqliteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    for (int i = 0; i < args.Length; i++)
                    {
                        cmd.Parameters.AddWithValue("@p" + i, toDb(args[i]));
                    }
                    return action(cmd);
                }
            }
        }

        private static object toDb(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is DateTime)
            {
                return ((DateTime)value).Ticks;
            }
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            if (value is Enum)
            {
                return Convert.ToInt32(value);
            }
            return value;
        }
    }
}
