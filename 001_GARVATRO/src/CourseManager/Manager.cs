/*
 * Keeps three in-memory catalogues of course headers, each guarded by its own ReaderWriterLock:
 * shipped courses under the program folder, online courses, and per-user courses under the data
 * folder. It keeps them in step with .krs files on disk and with Track rows in the database.
 * initializeCourseManager must succeed before Instance is first read, because the constructor
 * refuses to run otherwise. createIndex, usually started through loadCourseInformations, fills the
 * catalogues and reports progress through notifying properties. Queries then filter headers and
 * load full Course objects onto them lazily, while the save, update and delete methods change
 * file, database row and cache together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GARVATRO.Database;
using System.Threading.Tasks;
using WelnoTor;
using GARVATRO.Database.Common;
using System.Diagnostics;
using System.Reflection;
using PELLERIX.Common;
using PELLERIX.DLLProtection;
using System.Threading;
using System.Runtime.InteropServices;

namespace GARVATRO.CourseManager
{
    public partial class Manager : PropertyNotifyBase
    {
        /// <summary>
        /// Folder names joined to ProgramFolder or DataFolder. COURSE_PATH is concatenated directly
        /// onto ProgramFolder in loadCourseInformationsFast and createIndex, so ProgramFolder must
        /// end with a directory separator. The other two are joined with Path.Combine, and each
        /// ends with a backslash so a file or folder name can be appended straight after it.
        /// </summary>
        public static string COURSE_PATH = @"Courses\";
        public static string USER_COURSE_PATH = @"UserCourses\";
        public static string ONLINE_COURSE_PATH = @"OnlineCourses\";

        public static string IPN_WEEK = "Woche";

        public static string COURSE_ONLINE = "Online";
        public static string COURSE_USER = "Benutzer";
        public static string COURSE_PORTAL = "GARVATRO Portal";

        public static string IPN_COURSE_COMMENT = "Individuelles Pulstraining mit Drehzahlvorgaben basierend auf dem letzten IPN Test.";
        public static string IPN_PROGRAM = "Programm";
        public static string IPN_PROGRAM_HEALTH = "Coaching Gesundheit";
        public static string IPN_PROGRAM_PERFORMANCE = "Coaching Leistung";

        public static string COURSETYPE_COACHING = "Coaching";
        public static string COURSETYPE_PROGRAMS = "Programme";
        public static string COURSETYPE_TOURS = "Touren";	
        public static string COURSETYPE_TESTS = "Tests";

        /// <summary>
        /// Used as the language id when createIndex picks localized header text, and when
        /// updateUserCourse refreshes a header's name and comments.
        /// </summary>
        public static ushort LANG_CODE = 1031; // German
        
        /// <summary>
        /// Lazily created singleton returned by Instance; its constructor needs
        /// initializeCourseManager to have succeeded first.
        /// </summary>
        protected static Manager instance = null;
        /// <summary>
        /// Headers of the courses shipped in ProgramFolder + COURSE_PATH. Each cache is read and
        /// written only while its matching lock is held, and no method here holds two of the three
        /// cache locks at once.
        /// </summary>
        protected List<CourseHeader> _courseCache;
        protected ReaderWriterLock _courseCacheMutex;

        /// <summary>
        /// Headers of courses saved per user under DataFolder\UserCourses\&lt;FolderName&gt;; each
        /// header's UserID ties it to its owner, and getUserCourses filters on it.
        /// </summary>
        protected List<CourseHeader> _userCourseCache;
        protected ReaderWriterLock _userCourseCacheMutex;

        /// <summary>
        /// Headers of courses stored under DataFolder + ONLINE_COURSE_PATH; saveOnlineCourse and
        /// createIndex mark them OnlineCourse and give them UserID -1.
        /// </summary>
        protected List<CourseHeader> _onlineCourseCache;
        protected ReaderWriterLock _onlineCourseCacheMutex;

        /// <summary>
        /// Static roots set by the host through DataFolder and ProgramFolder. They must be set
        /// before createIndex, loadCourseInformationsFast or any save runs, since every path is
        /// built from them.
        /// </summary>
        protected static string dataFolder;
        protected static string programFolder;

        /// <summary>
        /// Backing fields for Indexing, IndexCount and CurrentIndex; they are changed through the
        /// internal setters so that each change raises PropertyChanged.
        /// </summary>
        protected bool _indexing;
        protected int _indexCount;
        protected int _curIndex;

        /// <summary>
        /// Native handle stored by initializeCourseManager; Initialized, and through it the
        /// constructor, depend on it being non-null and reported as initialised.
        /// </summary>
        private static unsafe DLLProtection* protection = null;

        /// <summary>
        /// Must be called before Instance is read. It turns the caller's public key token into a
        /// number, allocates a native block, hands both to initDLLProtection and stores the
        /// resulting handle. It throws if that handle is not reported initialised.
        /// </summary>
        unsafe public static void initializeCourseManager()
        {
            // GetCallingAssembly yields the assembly of the method that called
            // initializeCourseManager, not the assembly holding this class.
            Assembly a = Assembly.GetCallingAssembly();
            byte[] publicKeyToken = a.GetName().GetPublicKeyToken();
            long token = 0;

            // An unsigned caller yields a null or empty token, so token stays 0 and is passed on
            // as is; otherwise the first eight token bytes are read as an Int64 by BitConverter.
            if (publicKeyToken != null && publicKeyToken.Length > 0)
            {
                token = BitConverter.ToInt64(publicKeyToken, 0);
            }

            // A 16-byte native block is allocated; if allocation returns null, created becomes
            // null and the isInitialised check below decides the outcome.
            DLLProtection* memory = (DLLProtection*)DLLProtection.@new(16);
            DLLProtection* created;

            try
            {
                if (memory != null)
                {
                    created = DLLProtection.initDLLProtection(memory, token);
                }
                else
                {
                    created = null;
                }
            }
            catch
            {
                // If initDLLProtection throws, the block allocated above is freed before the
                // exception is rethrown, so nothing stays allocated on that path.
                if (memory != null)
                {
                    DLLProtection.delete((void*)memory);
                }
                throw;
            }

            protection = created;

            // Any handle not reported initialised ends the call with an exception, so a normal
            // return means Initialized is true.
            if (!DLLProtection.isInitialised(protection))
            {
                throw new Exception("This is not allowed!");
            }
        }

        /// <summary>
        /// True only when initializeCourseManager has stored a non-null handle and that handle
        /// still reports initialised; the constructor checks this before building anything.
        /// </summary>
        public unsafe static bool Initialized
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (protection != null && DLLProtection.isInitialised(protection))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Creates the single Manager on first read. If initializeCourseManager has not succeeded,
        /// the constructor throws, instance stays null, and a later read tries again.
        /// </summary>
        public static Manager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Manager();
                }                

                return instance;
            }
        }

        /// <summary>
        /// Returns the same object as Instance, for callers that prefer a method.
        /// </summary>
        public static Manager GetInstance()
        {
            return Instance;
        }


        /// <summary>
        /// Root for user and online courses. It is joined with USER_COURSE_PATH and
        /// ONLINE_COURSE_PATH through Path.Combine, which adds a separator when one is absent.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                return dataFolder;
            }
            set
            {
                dataFolder = value;
            }
        }

        public static string ProgramFolder
        {
            get
            {
                return programFolder;
            }
            set
            {
                programFolder = value;
            }
        }
        
        /// <summary>
        /// True while createIndex runs. It is set at the start and reset after the try/catch, so it
        /// returns to false even when indexing stops on an exception.
        /// </summary>
        public bool Indexing
        {
            get { return _indexing; }
            internal set
            {
                _indexing = value;
                OnPropertyChanged("Indexing");
            }
        }

        /// <summary>
        /// Total number of files to index so far. createIndex adds each folder's file count only
        /// when it reaches that folder, so the total grows during the run; for example, 40 shipped
        /// files give 40, then 10 online files raise it to 50.
        /// </summary>
        public int IndexCount
        {
            get { return _indexCount; }
            internal set
            {                
                _indexCount = value;
                OnPropertyChanged("IndexCount");
            }
        }

        /// <summary>
        /// Files processed so far. Every file visited is counted, including those indexTrack
        /// rejects, so the value reaches IndexCount when the run completes normally.
        /// </summary>
        public int CurrentIndex
        {
            get { return _curIndex; }
            internal set
            {                
                _curIndex = value;
                OnPropertyChanged("CurrentIndex");
            }
        }

        /// <summary>
        /// Protected so instances come only from Instance. It throws unless Initialized is true,
        /// then creates the three empty caches and their locks and seeds the C runtime generator.
        /// Finally it resets the progress properties, which raises their change notifications.
        /// </summary>
        protected unsafe Manager()
        {
            if (!Initialized)
            {
                throw new Exception("NOT INITIALIZED!");
            }

            _courseCache = new List<CourseHeader>();
            _courseCacheMutex = new ReaderWriterLock();

            _userCourseCache = new List<CourseHeader>();
            _userCourseCacheMutex = new ReaderWriterLock();

            _onlineCourseCache = new List<CourseHeader>();
            _onlineCourseCacheMutex = new ReaderWriterLock();

            // _time64(0) returns the current time in seconds, so the C runtime random sequence
            // differs between runs.
            CRTImport.srand((uint)CRTImport._time64(0));

            Indexing = false;
            CurrentIndex = 0;
            IndexCount = 0;
        }

        /// <summary>
        /// Starts createIndex on a long-running task and returns at once; callers follow progress
        /// through Indexing, IndexCount and CurrentIndex. LongRunning hints to the scheduler that
        /// the work needs its own thread rather than a pool slot.
        /// </summary>
        public void loadCourseInformations()
        {
            Task.Factory.StartNew(() => createIndex(), TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Collects the distinct non-empty Country values of all three caches in the order first
        /// seen: shipped, then user, then online. Each lock is taken for reading only while its own
        /// cache is scanned.
        /// </summary>
        public List<string> GetLocalCountries()
        {
            List<string> res = new List<string>();

            _courseCacheMutex.AcquireReaderLock(-1);

            foreach (var path in _courseCache)
            {
                if (path.Country != "" && res.Contains(path.Country) == false)
                {
                    res.Add(path.Country);
                }
            }

            _courseCacheMutex.ReleaseReaderLock();

            _userCourseCacheMutex.AcquireReaderLock(-1);

            foreach (var path in _userCourseCache)
            {
                if (path.Country != "" && res.Contains(path.Country) == false)
                {
                    res.Add(path.Country);
                }
            }

            _userCourseCacheMutex.ReleaseReaderLock();

            _onlineCourseCacheMutex.AcquireReaderLock(-1);

            foreach (var path in _onlineCourseCache)
            {
                if (path.Country != "" && res.Contains(path.Country) == false)
                {
                    res.Add(path.Country);
                }
            }

            _onlineCourseCacheMutex.ReleaseReaderLock();

            return res;
        }

        /// <summary>
        /// Quick alternative to createIndex that reads only each file's ID through
        /// CourseLoader.LoadPathID, for shipped and online courses but not user courses. Each
        /// header gets just TrackID, CourseID (both that ID) and Filename, and no database rows are
        /// touched. Headers are appended without clearing the caches first.
        /// </summary>
        public void loadCourseInformationsFast()
        {
            DirectoryInfo di = null;
            CourseHeader header = null;
            CourseHeader ouHeader = null;
            long trackID = 0;
            FileInfo[] fis = null;
            FileInfo[] ofis = null;

            try
            {
                // The writer lock is held across the whole directory scan, so readers of the
                // shipped cache wait until every file there has been read.
                _courseCacheMutex.AcquireWriterLock(-1);

                di = new DirectoryInfo(programFolder + COURSE_PATH);
                if (di.Exists)
                {
                    fis = di.GetFiles("*.krs", SearchOption.TopDirectoryOnly);

                    foreach (FileInfo fi in fis)
                    {
                        // A result of 0 is skipped, so such a file gets no header.
                        trackID = CourseLoader.LoadPathID(fi.FullName);

                        if (trackID != 0)
                        {
                            header = new CourseHeader();
                            header.TrackID = trackID;
                            header.CourseID = trackID;                            
                            header.Filename = fi.FullName;
                            _courseCache.Add(header);
                        }
                    }
                }

                // Released before the online lock is taken, keeping to one cache lock at a time.
                _courseCacheMutex.ReleaseWriterLock();

                _onlineCourseCacheMutex.AcquireWriterLock(-1);

                // Online files are read from DataFolder, not ProgramFolder.
                di = new DirectoryInfo(Path.Combine(DataFolder , ONLINE_COURSE_PATH));
                if (di.Exists)
                {
                    ofis = di.GetFiles("*.krs", SearchOption.TopDirectoryOnly);

                    foreach (FileInfo ofi in ofis)
                    {
                        trackID = CourseLoader.LoadPathID(ofi.FullName);

                        if (trackID != 0)
                        {
                            ouHeader = new CourseHeader();
                            ouHeader.TrackID = trackID;
                            ouHeader.CourseID = trackID;                            
                            ouHeader.Filename = ofi.FullName;
                            _onlineCourseCache.Add(ouHeader);
                        }
                    }
                }

                _onlineCourseCacheMutex.ReleaseWriterLock();
            }
            catch (Exception e1)
            {
                // The lock held when the listing failed is released, so later cache access does
                // not block.
                if (_courseCacheMutex.IsWriterLockHeld)
                    _courseCacheMutex.ReleaseWriterLock();
                // Only one of the two locks can be held, depending on which folder scan threw.
                // IsWriterLockHeld refers to the current thread, so only a lock taken here is
                // released.
                if (_onlineCourseCacheMutex.IsWriterLockHeld)
                    _onlineCourseCacheMutex.ReleaseWriterLock();
                // Failures are logged and swallowed; headers added before the failure stay in the
                // cache.
                Trace.WriteLine("Manager::loadCourseInformationsFast: " + e1.Message);
                return;
            }
        }

        /// <summary>
        /// Removes the first user-cache header whose GUID string equals guid, scanning from the
        /// end. It deletes the Track row and records a sync-deleted mark for user.ID and the course
        /// ID. It then takes the header out of the cache, deletes the .krs file and disposes any
        /// loaded Course that implements IDisposable. The lock is released in finally, so a failing
        /// step still frees it, though the steps before it remain done.
        /// </summary>
        public void deleteUserCourse(string guid, User user)
        {
            _userCourseCacheMutex.AcquireWriterLock(-1);
            try
            {
                CourseHeader p;

                // Scanning backwards keeps indexes valid after RemoveAt; the loop stops at the
                // first match anyway.
                for (int i = _userCourseCache.Count - 1; i >= 0; i--)
                {
                    p = _userCourseCache[i];
                    // guid must be written as Guid.ToString() writes it, lowercase and hyphenated
                    // without braces; a braced or uppercase string never matches.
                    if (p.GUID.ToString() == guid)
                    {
                        // Database work comes before cache and file removal; if deleteTrack or
                        // markTrackSyncDeleted throws, the header and file are both kept.
                        DB.Instance.deleteTrack(p.TrackID);
                        DB.Instance.markTrackSyncDeleted(user.ID, p.CourseID);
                        _userCourseCache.RemoveAt(i);                    
                        File.Delete(p.Filename);
                        if (p.CourseObj != null)
                        {
                            if( p.CourseObj is IDisposable)
                            {
                                ((IDisposable)p.CourseObj).Dispose();
                            }
                        }
                        // Clearing the reference means any code still holding this removed header
                        // sees null instead of the disposed course.
                        p.CourseObj = null;
                        break;
                    }
                }
            }
            finally
            {
                _userCourseCacheMutex.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Same removal as the GUID overload, but matched on course.ID against CourseID. Only one
        /// header is removed per call, the last with that ID in cache order, and user serves only
        /// for the sync-deleted mark.
        /// </summary>
        public void deleteUserCourse(Course course, User user)
        {
            _userCourseCacheMutex.AcquireWriterLock(-1);
            try
            {
                CourseHeader p;

                for (int i = _userCourseCache.Count - 1; i >= 0; i--)
                {
                    p = _userCourseCache[i];
                    if (p.CourseID == course.ID)
                    {
                        DB.Instance.deleteTrack(p.TrackID);
                        DB.Instance.markTrackSyncDeleted(user.ID, p.CourseID);
                        _userCourseCache.RemoveAt(i);                    
                        File.Delete(p.Filename);
                        if (p.CourseObj != null)
                        {
                            if (p.CourseObj is IDisposable)
                            {
                                ((IDisposable)p.CourseObj).Dispose();
                            }
                        }
                        p.CourseObj = null;
                        break;
                    }
                }
            }
            finally
            {
                _userCourseCacheMutex.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Removes an online course by ID from the database, the online cache and disk, and
        /// disposes its loaded Course when it implements IDisposable. Unlike the user variants, no
        /// sync-deleted mark is written; the lock is freed in finally on failure.
        /// </summary>
        public void deleteOnlineCourse(Course course)
        {
            _onlineCourseCacheMutex.AcquireWriterLock(-1);
            try
            {
                CourseHeader p;

                for (int i = _onlineCourseCache.Count - 1; i >= 0; i--)
                {
                    p = _onlineCourseCache[i];
                    if (p.CourseID == course.ID)
                    {
                        DB.Instance.deleteTrack(p.TrackID);
                        _onlineCourseCache.RemoveAt(i);                    
                        File.Delete(p.Filename);
                        if (p.CourseObj != null)
                        {
                            if (p.CourseObj is IDisposable)
                            {
                                ((IDisposable)p.CourseObj).Dispose();
                            }
                        }
                        p.CourseObj = null;
                        break;
                    }
                }
            }
            finally
            {
                _onlineCourseCacheMutex.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Returns shipped-course headers matching typ; the headers themselves are returned, not
        /// copies. FITNESS_COURSE, WALKING_COURSE, ANIMATION_COURSE and BRAKELEVEL_COURSE act as
        /// families covering related types and are settled with continue. Every other typ needs an
        /// exact type match, and POWER_INTERVALL_COURSE also needs point data that suits ptype,
        /// which forces the course to be loaded.
        /// </summary>
        public List<CourseHeader> getCourses(CourseType typ, PulseType ptype)
        {
            List<CourseHeader> result = new List<CourseHeader>();

            _courseCacheMutex.AcquireReaderLock(-1);

            foreach(CourseHeader p in _courseCache)
            {
                bool add = true;

                // Power-interval selection starts from add = false and keeps a course when all its
                // points carry the ptype value or all carry pulse. For example, with TYPE_WATT,
                // AllPointsWithWatt false and AllPointsWithPulse true still keeps it. A course
                // that fails to load stays excluded.
                if (typ == CourseType.POWER_INTERVALL_COURSE)
                {
                    if (p.CourseType == CourseType.POWER_INTERVALL_COURSE)
                    {
                        add = false;
                        if (p.CourseObj == null)
                        {
                            // The loaded course is kept on the header, so later calls reuse it
                            // until ClearCourseObjects or a delete drops it; ClearCourseObjects
                            // leaves power-interval courses loaded.
                            p.CourseObj = CourseLoader.loadPathFromFile(p.Filename);
                        }
                        if (p.CourseObj != null)
                        {
                            if (ptype == PulseType.TYPE_WATT)
                            {
                                if (p.CourseObj.AllPointsWithWatt == true)
                                {
                                    add = true;
                                }
                            }
                            else if (ptype == PulseType.TYPE_SPEED)
                            {
                                if (p.CourseObj.AllPointsWithSpeed == true)
                                {
                                    add = true;
                                }
                            }
                            else if(ptype == PulseType.TYPE_BRAKELEVEL)
                            {
                                if (p.CourseObj.AllPointsWithBrakeLevel == true)
                                {
                                    add = true;
                                }
                            }
                            if (p.CourseObj.AllPointsWithPulse == true)
                            {
                                add = true;
                            }
                        }
                    }
                }
                else if (typ == CourseType.FITNESS_COURSE)
                {
                    // The fitness family is FITNESS_COURSE, POWER_STEP_COURSE and
                    // POWER_DISTANCE_COURSE; continue skips the shared final test.
                    if (p.CourseType == CourseType.FITNESS_COURSE || p.CourseType == CourseType.POWER_STEP_COURSE
                        || p.CourseType == CourseType.POWER_DISTANCE_COURSE)
                    {
                        result.Add(p);
                    }
                    continue;
                }
                else if (typ == CourseType.WALKING_COURSE)
                {
                    // The walking family is WALKING_COURSE, SPEED_COURSE and
                    // SPEED_DISTANCE_COURSE.
                    if (p.CourseType == CourseType.WALKING_COURSE || p.CourseType == CourseType.SPEED_COURSE
                        || p.CourseType == CourseType.SPEED_DISTANCE_COURSE)
                    {
                        result.Add(p);
                    }
                    continue;
                }
                else if (typ == CourseType.ANIMATION_COURSE)
                {
                    // The animation family is ANIMATION_COURSE and RUNNING_VIDEO_COURSE.
                    if (p.CourseType == CourseType.ANIMATION_COURSE || p.CourseType == CourseType.RUNNING_VIDEO_COURSE)
                    {
                        result.Add(p);
                    }
                    continue;
                }
                else if (typ == CourseType.BRAKELEVEL_COURSE)
                {
                    if (p.CourseType == CourseType.BRAKELEVEL_COURSE)
                    {
                        result.Add(p);
                    }
                    continue;
                }
                // Reached only for POWER_INTERVALL_COURSE and for types without a family branch.
                // For non-interval headers add is still true, so this is an exact type match;
                // interval headers also need the add decided above.
                if ((typ == p.CourseType ||
                    (typ == CourseType.ANIMATION_COURSE &&
                     (p.CourseType == CourseType.RUNNING_VIDEO_COURSE || p.CourseType == CourseType.ANIMATION_COURSE))) &&
                    add == true)
                {
                    result.Add(p);
                }
            }

            _courseCacheMutex.ReleaseReaderLock();

            return result;
        }

        /// <summary>
        /// TYPE_ERROR matches none of the ptype branches, so power-interval filtering then depends
        /// on AllPointsWithPulse alone.
        /// </summary>
        public List<CourseHeader> getCourses(CourseType typ)
        {
            return getCourses(typ, PulseType.TYPE_ERROR);
        }

        /// <summary>
        /// Returns all user-cache headers whose UserID equals user.ID, of any course type; user
        /// must not be null.
        /// </summary>
        public List<CourseHeader> getUserCourses(User user)
        {
            List<CourseHeader> result = new List<CourseHeader>();

            _userCourseCacheMutex.AcquireReaderLock(-1);

            foreach (CourseHeader p in _userCourseCache)
            {
                if (p.UserID == user.ID)
                {
                    result.Add(p);
                }
            }

            _userCourseCacheMutex.ReleaseReaderLock();

            return result;
        }

        /// <summary>
        /// User-cache counterpart of getCourses: the same family and power-interval rules, applied
        /// only to headers whose UserID equals user.ID. Courses loaded here stay on their headers.
        /// </summary>
        public List<CourseHeader> getUserCourses(CourseType typ, User user, PulseType ptype)
        {
            List<CourseHeader> result = new List<CourseHeader>();

            _userCourseCacheMutex.AcquireReaderLock(-1);

            foreach (CourseHeader p in _userCourseCache)
            {
                if (p.UserID == user.ID)
                {
                    bool add = true;

                    if (typ == CourseType.POWER_INTERVALL_COURSE)
                    {
                        if (p.CourseType == CourseType.POWER_INTERVALL_COURSE)
                        {
                            add = false;

                            if (p.CourseObj == null)
                            {
                                p.CourseObj = CourseLoader.loadPathFromFile(p.Filename);
                            }
                            if (p.CourseObj != null)
                            {
                                if (ptype == PulseType.TYPE_WATT)
                                {
                                    if (p.CourseObj.AllPointsWithWatt == true)
                                    {
                                        add = true;
                                    }

                                }
                                else if (ptype == PulseType.TYPE_SPEED)
                                {
                                    if (p.CourseObj.AllPointsWithSpeed == true)
                                    {
                                        add = true;
                                    }
                                }
                                else if (ptype == PulseType.TYPE_BRAKELEVEL)
                                {
                                    if (p.CourseObj.AllPointsWithBrakeLevel == true)
                                    {
                                        add = true;
                                    }
                                }

                                if (p.CourseObj.AllPointsWithPulse == true)
                                {
                                    add = true;
                                }
                            }
                        }
                    }
                    else if (typ == CourseType.FITNESS_COURSE)
                    {
                        if (p.CourseType == CourseType.FITNESS_COURSE || p.CourseType == CourseType.POWER_STEP_COURSE
                            || p.CourseType == CourseType.POWER_DISTANCE_COURSE)
                        {
                            result.Add(p);
                        }
                        continue;
                    }
                    else if (typ == CourseType.WALKING_COURSE)
                    {
                        if (p.CourseType == CourseType.WALKING_COURSE || p.CourseType == CourseType.SPEED_COURSE
                            || p.CourseType == CourseType.SPEED_DISTANCE_COURSE)
                        {
                            result.Add(p);
                        }
                        continue;
                    }
                    else if (typ == CourseType.ANIMATION_COURSE)
                    {
                        if (p.CourseType == CourseType.ANIMATION_COURSE || p.CourseType == CourseType.RUNNING_VIDEO_COURSE)
                        {
                            result.Add(p);
                        }
                        continue;
                    }
                    else if (typ == CourseType.BRAKELEVEL_COURSE)
                    {
                        if (p.CourseType == CourseType.BRAKELEVEL_COURSE)
                        {
                            result.Add(p);
                        }
                        continue;
                    }
                    if ((typ == p.CourseType ||
                        (typ == CourseType.ANIMATION_COURSE &&
                         (p.CourseType == CourseType.RUNNING_VIDEO_COURSE || p.CourseType == CourseType.ANIMATION_COURSE))) &&
                        add == true)
                    {
                        result.Add(p);
                    } 
                }
            }

            _userCourseCacheMutex.ReleaseReaderLock();

            return result;
        }

        /// <summary>
        /// Passes TYPE_ERROR, so only the all-pulse test admits power-interval courses.
        /// </summary>
        public List<CourseHeader> getUserCourses(CourseType typ, User user)
        {
            return getUserCourses(typ, user, PulseType.TYPE_ERROR);
        }

        /// <summary>
        /// Writes a new user course to
        /// DataFolder\UserCourses\&lt;FolderName&gt;\&lt;prefix&gt;&lt;NN&gt;.krs, creates its
        /// Track row and adds a header to the user cache. It returns without effect when course or
        /// user is null or the course has no points.
        /// </summary>
        public void saveUserCourse(Course course, User user)
        {            
            if (course == null || course.getNumberOfPoints() < 1 || user == null)
            {
                return;
            }

            // Animation and running-video courses pass through changeCoordSystem first, which also
            // sets the global UTM zone from this course.
            if (course.CourseType == CourseType.ANIMATION_COURSE || course.CourseType == CourseType.RUNNING_VIDEO_COURSE)
            {
                changeCoordSystem(course);
            }

            string prefix = null;
            int counter = 1;

            // Overwrites any GUID the course had, so header and Track carry the new value, and
            // saving the same Course twice gives two entries with different GUIDs.
            course.GUID = Guid.NewGuid();            

            string dir = Path.Combine(dataFolder, USER_COURSE_PATH);
            DirectoryInfo di = new DirectoryInfo(dir);
            if (!di.Exists)
            {
                di.Create();
            }

            // dir ends with USER_COURSE_PATH's backslash, so the folder name is appended directly;
            // both folders are created if absent.
            dir = dir + user.FolderName;
            di = new DirectoryInfo(dir);
            if (!di.Exists)
            {
                di.Create();
            }

            // Picks the file name prefix for the course type; ANIMATION_COURSE and
            // RUNNING_VIDEO_COURSE share one. A type not listed leaves prefix null, which
            // concatenation treats as empty and gives names like 01.krs.
            switch (course.CourseType)
            {
                case CourseType.FITNESS_COURSE:
                    prefix = "Fitness";
                    break;
                case CourseType.ANIMATION_COURSE:
                    prefix = "Animation";
                    break;

                case CourseType.SPEED_COURSE:
                    prefix = "Running";
                    break;

                case CourseType.POWER_INTERVALL_COURSE:
                    prefix = "Pulse";                    
                    break;

                case CourseType.POWER_STEP_COURSE:
                    prefix = "Sport";              
                    break;

                case CourseType.WALKING_COURSE:
                    prefix = "Walking";
                    break;
                case CourseType.POWER_DISTANCE_COURSE:
                    prefix = "PowerDistance";
                    break;
                case CourseType.SPEED_DISTANCE_COURSE:
                    prefix = "SpeedDistance";
                    break;
                case CourseType.RUNNING_VIDEO_COURSE:
                    prefix = "Animation";                 
                    break;
                case CourseType.BRAKELEVEL_COURSE:
                    prefix = "BrakeLevel";
                    break;
            }

            FileInfo fi;

            // Finds the lowest free number starting at 1, written with at least two digits. With
            // Walking01.krs and Walking02.krs present the new file is Walking03.krs, and after
            // Walking99 comes Walking100.
            while (true)
            {
                fi = new FileInfo(dir + "\\" + prefix + (counter).ToString("D2") + ".krs");
                if (fi.Exists == false)
                {
                    break;
                }

                counter++;
            }

            string path = dir + "\\" + prefix + (counter).ToString("D2") + ".krs";
            CourseLoader.savePathToFile(path, course, true);

            // The header is built from the in-memory course and holds the course object itself, so
            // later lookups find it already loaded.
            CourseHeader ch = new CourseHeader();
            ch.Filename = path;            
            ch.HasRLV = course.HasRLV;
            ch.GUID = course.GUID;
            ch.CourseID = course.ID;
            ch.Name = course.getName();
            ch.CourseType = course.CourseType;
            ch.UserID = user.ID;
            ch.CourseObj = course;
            ch.VirtualDirectory = course.getVirtualDirectory();
            ch.Customizable = course.Customizable;
            ch.MinGrade = course.getMinPitch();
            ch.MaxGrade = course.getMaxPitch();
            ch.HeightDifference = course.getMaxHeight() - course.getMinHeight();
            ch.HeightDown = course.getHeightDown();
            ch.HeightUp = course.getHeightUp();

            ch.Country = course.Country;

            if (course.getNumberOfPoints() > 0)
            {
                CoursePoint point = course.getPoint(0);
                Point2D geoPos = point.GeoPosition;
                ch.Start = new Point2D(geoPos.X, geoPos.Y);
            }

            // The Track stores only the file name, not the folder; createIndex rebuilds the full
            // path from the user's folder name.
            FileInfo krsFile = new FileInfo(path);
            Track t = new Track();

            t.CourseID = course.ID;
            t.GUID = course.GUID.ToString();
            t.Name = course.getName(0);
            t.Comment1 = course.getComment1(0);
            t.Comment2 = course.getComment2(0);
            t.CourseType = course.CourseType;
            t.HasRLV = course.HasRLV;
            t.Country = course.Country;
            t.MinGrade = course.getMinPitch();
            t.MaxGrade = course.getMaxPitch();
            t.HeightDifference = course.getMaxHeight() - course.getMinHeight();
            t.HeightUp = course.getHeightUp();
            t.HeightDown = course.getHeightDown();
            t.FilePath = krsFile.Name;            

            Point2D geo = course.getPoint(0).GeoPosition;
            t.Start = new DBPoint2D(geo.X, geo.Y);
            
            // This length rule is shared with saveOnlineCourse and indexTrack. Animation and
            // running-video courses use getLengthInMeter, and distance courses use
            // getLengthFromStepLength unchanged. All others divide that value by 60.0, so 1800
            // becomes 30; the header copies the same value.
            if(course.CourseType != CourseType.ANIMATION_COURSE && course.CourseType != CourseType.RUNNING_VIDEO_COURSE)
            {
                if(course.CourseType != CourseType.POWER_DISTANCE_COURSE && course.CourseType != CourseType.SPEED_DISTANCE_COURSE)
                {
                    t.Length = course.getLengthFromStepLength() /60.0;
                }
                else
                {
                    t.Length = course.getLengthFromStepLength();
                }
            }
            else
            {
                t.Length = course.getLengthInMeter();
            }
            ch.Length = t.Length;
            
            t.OnlineCourse = false;
            t.UserID = user.ID;
            // Modified is the file's local write time right after saving; indexTrack later
            // compares it with the file to decide whether to reparse.
            t.Modified = krsFile.LastWriteTime;
            t.VirtualDirectory = course.getVirtualDirectory(0);
            t.Customizable = course.Customizable;

            // If createTrack leaves the Track invalid, no language strings are attached and the
            // header keeps its default TrackID, but the header is still added to the cache below.
            t.createTrack();

            if (t.Valid)
            {
                List<TrackLangString> lstrings = new List<TrackLangString>();

                // One TrackLangString is made per entry in course.LangStrings, keyed by the new
                // TrackID, with the language cast to int as LangID.
                for (int i = 0; i < course.LangStrings.Count; i++)
                {
                    CourseLangStrings cls = course.LangStrings[i];
                    TrackLangString tls = new TrackLangString();

                    tls.TrackID = t.TrackID;
                    tls.LangID = (int)cls.Language;
                    tls.Name = cls.Name;
                    tls.Comment1 = cls.Comment1;
                    tls.Comment2 = cls.Comment2;
                    tls.VirtualDirectory = cls.VirtualDirectory;

                    lstrings.Add(tls);
                }

                t.LangStrings = lstrings;
                ch.TrackID = t.TrackID;
            }            

            // The lock is held only for the Add, after all file and database work is done.
            _userCourseCacheMutex.AcquireWriterLock(-1);

            _userCourseCache.Add(ch);            

            _userCourseCacheMutex.ReleaseWriterLock();
        }

        /// <summary>
        /// Looks for courseID in the online cache, then the shipped cache, then the user cache, and
        /// returns the first match's course. The course is loaded from its file on first use and
        /// kept on the header. Animation and running-video courses pass through changeCoordSystem
        /// on every call, resetting the global UTM zone. Returns null when no header has the ID or
        /// loading yields null; each finally releases its lock even on an early return.
        /// </summary>
        public Course getCourse(long courseID)
        {
            _onlineCourseCacheMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CourseHeader p in _onlineCourseCache)
                {
                    if (p.CourseID == courseID)
                    {
                        if (p.CourseObj == null)
                        {
                            p.CourseObj = CourseLoader.loadPathFromFile(p.Filename);
                        }
                        if (p.CourseObj != null)
                        {
                            if (p.CourseObj.CourseType == CourseType.ANIMATION_COURSE
                            || p.CourseObj.CourseType == CourseType.RUNNING_VIDEO_COURSE)
                            {
                                changeCoordSystem(p.CourseObj);
                            }
                        }

                        return p.CourseObj;
                    }
                }
            }
            finally
            {
                _onlineCourseCacheMutex.ReleaseReaderLock();
            }

            _courseCacheMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CourseHeader p in _courseCache)
                {
                    if (p.CourseID == courseID)
                    {
                        if (p.CourseObj == null)
                        {
                            p.CourseObj = CourseLoader.loadPathFromFile(p.Filename);
                        }
                        if (p.CourseObj != null)
                        {
                            if (p.CourseObj.CourseType == CourseType.ANIMATION_COURSE
                            || p.CourseObj.CourseType == CourseType.RUNNING_VIDEO_COURSE)
                            {
                                changeCoordSystem(p.CourseObj);
                            }
                        }

                        return p.CourseObj;
                    }
                }
            }
            finally
            {
                _courseCacheMutex.ReleaseReaderLock();
            }

            _userCourseCacheMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CourseHeader p in _userCourseCache)
                {
                    if (p.CourseID == courseID)
                    {
                        if (p.CourseObj == null)
                        {
                            p.CourseObj = CourseLoader.loadPathFromFile(p.Filename);
                        }
                        if (p.CourseObj != null)
                        {
                            if (p.CourseObj.CourseType == CourseType.ANIMATION_COURSE
                            || p.CourseObj.CourseType == CourseType.RUNNING_VIDEO_COURSE)
                            {
                                changeCoordSystem(p.CourseObj);
                            }
                        }

                        return p.CourseObj;
                    }
                }
            }
            finally
            {
                _userCourseCacheMutex.ReleaseReaderLock();
            }            

            return null;
        }

        /// <summary>
        /// Saves an edited user course to its file and refreshes header and Track row. The header
        /// is found by reference, so course must be the very object held in a header's CourseObj,
        /// such as one returned by getCourse or passed to saveUserCourse. Any other object, even
        /// with the same ID, makes the call a no-op.
        /// </summary>
        public void updateUserCourse(Course course, DateTime fileDate)
        {
            if (course == null)
            {
                return;
            }

            _userCourseCacheMutex.AcquireWriterLock(-1);

            try
            {
                foreach (CourseHeader p in _userCourseCache)
                {
                    if (p.CourseObj == course)
                    {
                        ushort lc = LANG_CODE;

                        // The file is written first, then the header, then the database row, all
                        // under the writer lock.
                        CourseLoader.savePathToFile(p.Filename, course, true);
                        
                        p.GUID = course.GUID;
                        p.Name = course.getName(lc);
                        p.VirtualDirectory = course.getVirtualDirectory();
                        p.Comment1 = course.getComment1(lc);
                        p.Comment2 = course.getComment2(lc);
                        p.Country = course.Country;
                        
                        Track t = new Track();
                        // The existing row is loaded by the header's TrackID so that only the
                        // fields set below change before updateTrack.
                        t.getByTrackID(p.TrackID);

                        t.GUID = p.GUID.ToString();
                        t.Name = course.getName(0);
                        t.VirtualDirectory = course.getVirtualDirectory(0);
                        t.Comment1 = course.getComment1(0);
                        t.Comment2 = course.getComment2(0);
                        t.Country = course.Country;

                        // The file's write time is forced to fileDate, taken as UTC; a failure
                        // there is ignored, and Modified is still set to fileDate.
                        try
                        {
                            FileInfo fi = new FileInfo(p.Filename);
                            fi.LastWriteTimeUtc = fileDate;
                        }
                        catch (Exception) { }

                        t.Modified = fileDate;
                        t.updateTrack();

                        break;
                    }
                }

            }
            finally
            {
                _userCourseCacheMutex.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Same as the overload taking a date, but Modified comes from the file's local write time
        /// after the save, the same value indexTrack compares with the file.
        /// </summary>
        public void updateUserCourse(Course course)
        {
            if (course == null)
            {
                return;
            }

            _userCourseCacheMutex.AcquireWriterLock(-1);

            try
            {
                foreach (CourseHeader p in _userCourseCache)
                {
                    if (p.CourseObj == course)
                    {
                        ushort lc = LANG_CODE;

                        CourseLoader.savePathToFile(p.Filename, course, true);

							p.GUID = course.GUID;
                        p.Name = course.getName(lc);
                        p.VirtualDirectory = course.getVirtualDirectory();
                        p.Comment1 = course.getComment1(lc);
                        p.Comment2 = course.getComment2(lc);
                        p.Country = course.Country;

                        Track t = new Track();
                        t.getByTrackID(p.TrackID);

                        t.GUID = p.GUID.ToString();
                        t.Name = course.getName(0);
                        t.VirtualDirectory = course.getVirtualDirectory(0);
                        t.Comment1 = course.getComment1(0);
                        t.Comment2 = course.getComment2(0);
                        t.Country = course.Country;
                        DateTime dateTime = new FileInfo(p.Filename).LastWriteTime;
                        t.Modified = dateTime;
                        t.updateTrack();

                        break;
                    }
                }

            }
            finally
            {
                _userCourseCacheMutex.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Sets the global CoordConvert.CurrentUTMZone from the centre of the course's geographic
        /// bounding box. Then, under the course's points writer lock, it reads each point's
        /// GeoPosition, assigns it back through the setter and stores the point back in the list.
        /// The zone is shared, so the course passed here last decides it for later conversions.
        /// </summary>
        public static void changeCoordSystem(Course path)
        {
            CoursePoint point;
            Point2D geo;

            Box2D bounding = path.getBox2DGeo();
            Point2D min = bounding.Min;
            Point2D mid = new Point2D(min.X + bounding.Width * 0.5, min.Y + bounding.Height * 0.5);

            // With X as longitude in degrees, a centre X of 13.4 gives (int)193.4 = 193, 193 / 6 =
            // 32, plus 1 = zone 33. An X of -3.7 gives 176 / 6 = 29, zone 30.
            CoordConvert.CurrentUTMZone = (int)(mid.X + 180) / 6 + 1;

            // getCourse calls this while holding a cache reader lock, so locks nest as cache lock,
            // then points lock; keeping that order avoids lock cycles.
            path.PointsMutex.AcquireWriterLock(-1);

            for (int i = 0; i < path.points.Count; i++)
            { 
                point = path.points[i];
                geo = point.GeoPosition;
                point.GeoPosition = geo;
                path.points[i] = point;
            }

            path.PointsMutex.ReleaseWriterLock();
        }

        /// <summary>
        /// Online-cache version of getCourses in which only FITNESS_COURSE and WALKING_COURSE are
        /// families. ANIMATION_COURSE still admits running-video courses through the final test,
        /// and BRAKELEVEL_COURSE matches exactly. Power-interval selection checks watt, speed and
        /// pulse but has no brake-level case, so TYPE_BRAKELEVEL keeps only all-pulse courses.
        /// </summary>
        public List<CourseHeader> getOnlineCourses(CourseType typ, PulseType ptype)
        {
            List<CourseHeader> result = new List<CourseHeader>();

            _onlineCourseCacheMutex.AcquireReaderLock(-1);

            foreach (CourseHeader p in _onlineCourseCache)
            {
                bool add = true;

                if (typ == CourseType.POWER_INTERVALL_COURSE)
                {
                    if (p.CourseType == CourseType.POWER_INTERVALL_COURSE)
                    {
                        add = false;

                        if (p.CourseObj == null)
                        {
                            p.CourseObj = CourseLoader.loadPathFromFile(p.Filename);
                        }
                        if (p.CourseObj != null)
                        {
                            if (ptype == PulseType.TYPE_WATT)
                            {
                                if (p.CourseObj.AllPointsWithWatt == true)
                                {
                                    add = true;
                                }
                            }
                            else if (ptype == PulseType.TYPE_SPEED)
                            {
                                if (p.CourseObj.AllPointsWithSpeed == true)
                                {
                                    add = true;
                                }
                            }
                            if (p.CourseObj.AllPointsWithPulse == true)
                            {
                                add = true;
                            }
                        }
                    }
                }
                else if (typ == CourseType.FITNESS_COURSE)
                {
                    if (p.CourseType == CourseType.FITNESS_COURSE || p.CourseType == CourseType.POWER_STEP_COURSE
                        || p.CourseType == CourseType.POWER_DISTANCE_COURSE)
                    {
                        result.Add(p);
                    }
                    continue;
                }
                else if (typ == CourseType.WALKING_COURSE)
                {
                    if (p.CourseType == CourseType.WALKING_COURSE || p.CourseType == CourseType.SPEED_COURSE
                        || p.CourseType == CourseType.SPEED_DISTANCE_COURSE)
                    {
                        result.Add(p);
                    }
                    continue;
                }

                // For ANIMATION_COURSE the second clause admits RUNNING_VIDEO_COURSE headers too.
                // Other types need an exact match, and interval headers also need add.
                if ((typ == p.CourseType ||
                    (typ == CourseType.ANIMATION_COURSE &&
                     (p.CourseType == CourseType.RUNNING_VIDEO_COURSE || p.CourseType == CourseType.ANIMATION_COURSE))) &&
                    add == true)
                {
                    result.Add(p);
                }
            }

            _onlineCourseCacheMutex.ReleaseReaderLock();

            return result;
        }

        /// <summary>
        /// Passes TYPE_ERROR, so only the all-pulse test admits power-interval courses.
        /// </summary>
        public List<CourseHeader> getOnlineCourses(CourseType typ)
        {
            return getOnlineCourses(typ, PulseType.TYPE_ERROR);
        }

        /// <summary>
        /// Stores a downloaded course under DataFolder + ONLINE_COURSE_PATH, creates an online
        /// Track row with UserID -1 and adds the header to the online cache; a null course is
        /// ignored. Unlike saveUserCourse it keeps the course's GUID. The course must have at least
        /// one point, since getPoint(0) is read below.
        /// </summary>
        public void saveOnlineCourse(Course course)
        {
            if (course == null)
            {
                return;
            }

            string prefix = null;
            int counter = 1;

            string dir = Path.Combine(dataFolder, ONLINE_COURSE_PATH);
            DirectoryInfo di = new DirectoryInfo(dir);
            if (!di.Exists)
            {
                di.Create();
            }

            switch (course.CourseType)
            {
                case CourseType.FITNESS_COURSE:
                    prefix = "Fitness";
                    break;
                case CourseType.ANIMATION_COURSE:
                    prefix = "Animation";
                    break;

                case CourseType.SPEED_COURSE:
                    prefix = "Running";
                    break;

                case CourseType.POWER_INTERVALL_COURSE:
                    prefix = "Pulse";
                    break;

                case CourseType.POWER_STEP_COURSE:
                    prefix = "Sport";
                    break;

                case CourseType.WALKING_COURSE:
                    prefix = "Walking";
                    break;
                case CourseType.POWER_DISTANCE_COURSE:
                    prefix = "PowerDistance";
                    break;
                case CourseType.SPEED_DISTANCE_COURSE:
                    prefix = "SpeedDistance";
                    break;
                case CourseType.RUNNING_VIDEO_COURSE:
                    prefix = "Animation";                    
                    break;
                case CourseType.BRAKELEVEL_COURSE:
                    prefix = "BrakeLevel";
                    break;
            }

            FileInfo fi;
            while (true)
            {
                // dir already ends with a backslash, so no separator is added; numbering works as
                // in saveUserCourse, giving Pulse01.krs, then Pulse02.krs.
                fi = new FileInfo(dir + prefix + (counter).ToString("D2") + ".krs");
                if (fi.Exists == false)
                {
                    break;
                }
                counter++;
            }

            string path = dir + prefix + (counter).ToString("D2") + ".krs";
            CourseLoader.savePathToFile(path, course, true);

            CourseHeader ch = new CourseHeader();
            ch.Filename = path;            
            ch.GUID = course.GUID;
            ch.CourseID = course.ID;
            ch.OnlineCourse = true;
            ch.Name = course.getName();
            ch.CourseType = course.CourseType;
            ch.UserID = -1;
            ch.HasRLV = course.HasRLV;
            ch.CourseObj = course;
            ch.VirtualDirectory = course.getVirtualDirectory();
            ch.Customizable = course.Customizable;
            ch.MinGrade = course.getMinPitch();
            ch.MaxGrade = course.getMaxPitch();
            ch.HeightDifference = course.getMaxHeight() - course.getMinHeight();
            ch.HeightDown = course.getHeightDown();
            ch.HeightUp = course.getHeightUp();

            ch.Country = course.Country;

            // The header's start is taken before changeCoordSystem runs below, while the Track's
            // start is read after it.
            if (course.getNumberOfPoints() > 0)
            {
                CoursePoint point = course.getPoint(0);
                Point2D geoPos = point.GeoPosition;
                ch.Start = new Point2D(geoPos.X, geoPos.Y);
            }

            // Runs for every course type here, not only animation types, and sets the global UTM
            // zone from this course.
            changeCoordSystem(course);

            FileInfo krsFile = new FileInfo(path);
            Track t = new Track();

            t.CourseID = course.ID;
            t.GUID = course.GUID.ToString();
            t.Name = course.getName(0);
            t.Comment1 = course.getComment1(0);
            t.Comment2 = course.getComment2(0);
            t.CourseType = course.CourseType;
            t.HasRLV = course.HasRLV;
            t.Country = course.Country;
            t.MinGrade = course.getMinPitch();
            t.MaxGrade = course.getMaxPitch();
            t.HeightDifference = course.getMaxHeight() - course.getMinHeight();
            t.HeightUp = course.getHeightUp();
            t.HeightDown = course.getHeightDown();            
            t.FilePath = krsFile.Name;
            

            Point2D geo = course.getPoint(0).GeoPosition;
            t.Start = new DBPoint2D(geo.X, geo.Y);

			if (course.CourseType != CourseType.ANIMATION_COURSE && course.CourseType != CourseType.RUNNING_VIDEO_COURSE)
			{
				if (course.CourseType != CourseType.POWER_DISTANCE_COURSE && course.CourseType != CourseType.SPEED_DISTANCE_COURSE)
                {
                    t.Length = course.getLengthFromStepLength() /60.0;
                }
                else
                {
                    t.Length = course.getLengthFromStepLength();
                }
            }
            else
            {
                t.Length = course.getLengthInMeter();
            }
            ch.Length = t.Length;
            // The online flag and UserID -1 match the values createIndex passes to indexTrack for
            // the online folder.
            t.OnlineCourse = true;
            t.UserID = -1;
            t.Modified = krsFile.LastWriteTime;
            t.VirtualDirectory = course.getVirtualDirectory(0);
            t.Customizable = course.Customizable;

            // As with user courses, an invalid Track leaves the header without a TrackID, but the
            // header is cached regardless.
            t.createTrack();

            if (t.Valid)
            {
                List<TrackLangString> lstrings = new List<TrackLangString>();

                for (int i = 0; i < course.LangStrings.Count; i++)
                {
                    CourseLangStrings cls = course.LangStrings[i];
                    TrackLangString tls = new TrackLangString();

                    tls.TrackID = t.TrackID;
                    tls.LangID = (int)cls.Language;
                    tls.Name = cls.Name;
                    tls.Comment1 = cls.Comment1;
                    tls.Comment2 = cls.Comment2;
                    tls.VirtualDirectory = cls.VirtualDirectory;

                    lstrings.Add(tls);
                }

                t.LangStrings = lstrings;
                ch.TrackID = t.TrackID;
            }

            _onlineCourseCacheMutex.AcquireWriterLock(-1);

            _onlineCourseCache.Add(ch);

            _onlineCourseCacheMutex.ReleaseWriterLock();
        }

        /// <summary>
        /// True when any cache has a header with CourseID equal to id, checked online, then
        /// shipped, then user, each under its own reader lock released in finally. Headers from
        /// loadCourseInformationsFast count too, since they carry the ID read from the file.
        /// </summary>
        public bool hasCourse(long id)
        {
            _onlineCourseCacheMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CourseHeader p in _onlineCourseCache)
                {
                    if (p.CourseID == id)
                    {
                        return true;
                    }
                }
            }
            finally
            {
                _onlineCourseCacheMutex.ReleaseReaderLock();
            }
            _courseCacheMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CourseHeader p in _courseCache)
                {
                    if (p.CourseID == id)
                    {
                        return true;
                    }
                }
            }
            finally
            {
                _courseCacheMutex.ReleaseReaderLock();
            }
            _userCourseCacheMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CourseHeader p in _userCourseCache)
                {
                    if (p.CourseID == id)
                    {
                        return true;
                    }
                }
            }
            finally
            {
                _userCourseCacheMutex.ReleaseReaderLock();
            }
            return false;
        }

        /// <summary>
        /// Same search by header GUID. Because saveUserCourse assigns a fresh GUID, a saved user
        /// course matches its new value, not the one it had before saving.
        /// </summary>
        public bool hasCourse(Guid id)
        {
            _onlineCourseCacheMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CourseHeader p in _onlineCourseCache)
                {
                    if (p.GUID == id)
                    {
                        return true;
                    }
                }
            }
            finally
            {
                _onlineCourseCacheMutex.ReleaseReaderLock();
            }
            _courseCacheMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CourseHeader p in _courseCache)
                {
                    if (p.GUID == id)
                    {
                        return true;
                    }
                }
            }
            finally
            {
                _courseCacheMutex.ReleaseReaderLock();
            }
            _userCourseCacheMutex.AcquireReaderLock(-1);
            try
            {
                foreach (CourseHeader p in _userCourseCache)
                {
                    if (p.GUID == id)
                    {
                        return true;
                    }
                }
            }
            finally
            {
                _userCourseCacheMutex.ReleaseReaderLock();
            }            

            return false;
        }

        /// <summary>
        /// Fills the caches from disk and database: shipped files, then online files, then each
        /// user's folder. For each .krs file, indexTrack finds or creates its Track row, and a
        /// header is built from that row using LANG_CODE text where available. Afterwards, unused
        /// tracks are deleted. An exception ends the run early and is traced, and Indexing is still
        /// reset. Caches are appended to, not cleared first.
        /// </summary>
        public void createIndex()
        {            
            Track compare = null;
            CourseHeader hd = null;
            CourseHeader hu = null;
            List<User> users = null;
            List<Track> tracks = null;
            DirectoryInfo di;
            int i;
            int e;
            DB db = null;

            Indexing = true;
            // LangID values of the language rows are compared against this short form of
            // LANG_CODE.
            short lang = (short)LANG_CODE;
            
            try
            {
                // All users and all Track rows are read once up front; indexTrack looks files up
                // in this list and appends newly created rows to it.
                db = DB.Instance;
                users = db.getAllUsers();
                tracks = db.getTracks();
                CurrentIndex = 0;
                IndexCount = 0;

                di = new DirectoryInfo(programFolder + COURSE_PATH);

                if (di.Exists)
                {
                    FileInfo[] fis = di.GetFiles("*.krs", SearchOption.TopDirectoryOnly);
                    IndexCount += fis.Length;
                    foreach (FileInfo fi in fis)
                    {
                        Track track = indexTrack(fi, tracks, false, -1);

                        if (track != null)
                        {
                            hd = new CourseHeader();

                            // Guid.Parse throws on a malformed GUID string; the outer catch then
                            // ends the whole run, leaving later files without headers.
                            hd.GUID = Guid.Parse(track.GUID);
                            hd.TrackID = track.TrackID;
                            hd.HasRLV = track.HasRLV;
                            hd.CourseID = track.CourseID;

                            var tList = db.getTrackLangStrings(track.TrackID);
                            bool found = false;
                            TrackLangString tls;

                            // The first TrackLangString whose LangID equals lang supplies the
                            // text; without one, the Track's own text is used.
                            for (int c = 0; c < tList.Count; c++)
                            {
                                tls = tList[c];

                                if (tls.LangID == lang)
                                {
                                    hd.Name = tls.Name;
                                    hd.Comment1 = tls.Comment1;
                                    hd.Comment2 = tls.Comment2;
                                    hd.VirtualDirectory = tls.VirtualDirectory;
                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                hd.Name = track.Name;
                                hd.Comment1 = track.Comment1;
                                hd.Comment2 = track.Comment2;
                                hd.VirtualDirectory = track.VirtualDirectory;
                            }

                            hd.CourseType = track.CourseType;
                            hd.UserID = -1;
                            hd.Length = track.Length;

                            // Each of Comment1, Comment2 and VirtualDirectory falls back to the
                            // Track value on its own when the localized row leaves it empty. A
                            // localized Name with an empty Comment1 yields that Name with the
                            // Track's Comment1.
                            if (hd.Comment1 == null || hd.Comment1 == "")
                            {
                                hd.Comment1 = track.Comment1;
                            }
                            if (hd.Comment2 == null || hd.Comment2 == "")
                            {
                                hd.Comment2 = track.Comment2;
                            }
                            if (hd.VirtualDirectory == null || hd.VirtualDirectory == "")
                            {
                                hd.VirtualDirectory = track.VirtualDirectory;
                            }
                            hd.Customizable = track.Customizable;
                            DBPoint2D start = track.Start;
                            hd.Start = new Point2D(start.X, start.Y);
                            // Track rows keep only the file name, so the full path is rebuilt from
                            // the folder just scanned.
                            hd.Filename = programFolder + COURSE_PATH + track.FilePath;
                            hd.Country = track.Country;
                            hd.MinGrade = track.MinGrade;
                            hd.MaxGrade = track.MaxGrade;
                            hd.HeightDifference = track.HeightDifference;
                            hd.HeightUp = track.HeightUp;
                            hd.HeightDown = track.HeightDown;

                            // Each header is added under a short writer lock, so other threads can
                            // read the cache while indexing continues.
                            _courseCacheMutex.AcquireWriterLock(-1);

                            _courseCache.Add(hd);

                            _courseCacheMutex.ReleaseWriterLock();
                        }

                        // Counted even when indexTrack returned null, so progress reaches the
                        // total.
                        CurrentIndex++;
                    }
                }

                di = new DirectoryInfo(Path.Combine(DataFolder , ONLINE_COURSE_PATH));
                if (di.Exists)
                {
                    FileInfo[] fis = di.GetFiles("*.krs", SearchOption.TopDirectoryOnly);
                    IndexCount += fis.Length;

                    foreach (FileInfo fi in fis)
                    {
                        // The online flag true and user -1 are passed both to the row lookup and
                        // to any newly created row.
                        Track track = indexTrack(fi, tracks, true, -1);

                        if (track != null)
                        {
                            hu = new CourseHeader();

                            hu.TrackID = track.TrackID;
                            hu.GUID = Guid.Parse(track.GUID);
                            hu.HasRLV = track.HasRLV;
                            hu.CourseID = track.CourseID;

                            var tList = db.getTrackLangStrings(track.TrackID);
                            bool found = false;
                            TrackLangString tls;

                            for (int c = 0; c < tList.Count; c++)
                            {
                                tls = tList[c];

                                if (tls.LangID == lang)
                                {
                                    hu.Name = tls.Name;
                                    hu.Comment1 = tls.Comment1;
                                    hu.Comment2 = tls.Comment2;
                                    hu.VirtualDirectory = tls.VirtualDirectory;
                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                hu.Name = track.Name;
                                hu.Comment1 = track.Comment1;
                                hu.Comment2 = track.Comment2;
                                hu.VirtualDirectory = track.VirtualDirectory;
                            }


                            hu.CourseType = track.CourseType;
                            hu.UserID = -1;
                            hu.Length = track.Length;

                            if (hu.Comment1 == null || hu.Comment1 == "")
                            {
                                hu.Comment1 = track.Comment1;
                            }
                            if (hu.Comment2 == null || hu.Comment2 == "")
                            {
                                hu.Comment2 = track.Comment2;
                            }
                            if (hu.VirtualDirectory == null || hu.VirtualDirectory == "")
                            {
                                hu.VirtualDirectory = track.VirtualDirectory;
                            }

                            hu.Customizable = track.Customizable;
                            DBPoint2D start = track.Start;
                            hu.Start = new Point2D(start.X, start.Y);

                            hu.OnlineCourse = true;
                            // Path.Combine joins the data folder with ONLINE_COURSE_PATH plus the
                            // file name, which already has its backslash.
                            hu.Filename = Path.Combine(dataFolder, ONLINE_COURSE_PATH + track.FilePath);
                            hu.Country = track.Country;
                            hu.MinGrade = track.MinGrade;
                            hu.MaxGrade = track.MaxGrade;
                            hu.HeightDifference = track.HeightDifference;
                            hu.HeightUp = track.HeightUp;
                            hu.HeightDown = track.HeightDown;

                            _onlineCourseCacheMutex.AcquireWriterLock(-1);

                            _onlineCourseCache.Add(hu);

                            _onlineCourseCacheMutex.ReleaseWriterLock();
                        }

                        CurrentIndex++;
                    }
                }

                // Each user's folder is DataFolder\UserCourses\<FolderName>; users without such a
                // folder are skipped.
                for (e = 0; e < users.Count; e++)
                {
                    string ccs = Path.Combine(dataFolder, USER_COURSE_PATH + users[e].FolderName);
                    di = new DirectoryInfo(ccs);

                    if (di.Exists)
                    {
                        FileInfo[] fis = di.GetFiles("*.krs", SearchOption.TopDirectoryOnly);
                        IndexCount += fis.Length;

                        foreach (FileInfo fi in fis)
                        {
                            // The user's ID is passed both to the row lookup and to any newly
                            // created row.
                            Track track = indexTrack(fi, tracks, false, users[e].ID);

                            if (track != null)
                            {
                                hu = new CourseHeader();

                                hu.TrackID = track.TrackID;
                                hu.GUID = Guid.Parse(track.GUID);
                                hu.HasRLV = track.HasRLV;
                                hu.CourseID = track.CourseID;

                                var tList = db.getTrackLangStrings(track.TrackID);
                                bool found = false;
                                TrackLangString tls;

                                for (int c = 0; c < tList.Count; c++)
                                {
                                    tls = tList[c];

                                    if (tls.LangID == lang)
                                    {
                                        hu.Name = tls.Name;
                                        hu.Comment1 = tls.Comment1;
                                        hu.Comment2 = tls.Comment2;
                                        hu.VirtualDirectory = tls.VirtualDirectory;
                                        found = true;
                                        break;
                                    }
                                }

                                if (!found)
                                {
                                    hu.Name = track.Name;
                                    hu.Comment1 = track.Comment1;
                                    hu.Comment2 = track.Comment2;
                                    hu.VirtualDirectory = track.VirtualDirectory;
                                }


                                hu.CourseType = track.CourseType;
                                hu.UserID = -1;
                                hu.Length = track.Length;

                                if (hu.Comment1 == null || hu.Comment1 == "")
                                {
                                    hu.Comment1 = track.Comment1;
                                }
                                if (hu.Comment2 == null || hu.Comment2 == "")
                                {
                                    hu.Comment2 = track.Comment2;
                                }
                                if (hu.VirtualDirectory == null || hu.VirtualDirectory == "")
                                {
                                    hu.VirtualDirectory = track.VirtualDirectory;
                                }

                                hu.Customizable = track.Customizable;
                                DBPoint2D start = track.Start;
                                hu.Start = new Point2D(start.X, start.Y);
                                // The owner comes from the Track row; the -1 set above is only a
                                // default.
                                hu.UserID = (int)track.UserID;
                                // The explicit backslash separates the folder name from the file
                                // name, as in saveUserCourse.
                                hu.Filename = Path.Combine(dataFolder, USER_COURSE_PATH + users[e].FolderName + @"\" + track.FilePath);
                                hu.Country = track.Country;
                                hu.MinGrade = track.MinGrade;
                                hu.MaxGrade = track.MaxGrade;
                                hu.HeightDifference = track.HeightDifference;
                                hu.HeightUp = track.HeightUp;
                                hu.HeightDown = track.HeightDown;

                                _userCourseCacheMutex.AcquireWriterLock(-1);

                                _userCourseCache.Add(hu);

                                _userCourseCacheMutex.ReleaseWriterLock();
                            }

                            CurrentIndex++;
                        }
                    }
                }


                // Cleanup collects track indices in ascending order and deletes those rows from
                // the database in one deleteTracks call. It then removes them from the list from
                // the highest index down so the remaining indices stay valid; indices 2 and 5 are
                // removed as 5, then 2.
                List<int> notFound = new List<int>();
                List<long> toDelete = new List<long>();

                for (i = 0; i < tracks.Count; i++)
                {
                    compare = tracks[i];

                    // Whether a row counts as still in use rests entirely on
                    // containsTrackInCourseHeader(users).
                    if (!compare.containsTrackInCourseHeader(users))
                    {
                        toDelete.Add(compare.TrackID);
                        notFound.Add(i);
                    }
                }

                DB.Instance.deleteTracks(toDelete);

                for (i = notFound.Count - 1; i >= 0; i--)
                {
                    tracks.RemoveAt(notFound[i]);
                }
            }
            catch (Exception e1)
            {
                // Logged with the stack trace; work done before the failure, including cache
                // entries and database changes, is kept.
                Trace.WriteLine("Manager::createIndex: " + e1.Message);
                Trace.WriteLine("Stack: " + e1.StackTrace);
            }            

            // Reset outside the try so progress watchers see the end of the run even after an
            // exception.
            Indexing = false;            
        }

        /// <summary>
        /// Returns the Track for one .krs file, reusing and refreshing an existing row or creating
        /// one. A row is found by file name, user and online flag through indexOf, and a negative
        /// index means no match. A matched row whose Modified differs from the file's write time is
        /// refreshed by reparsing the file. An unmatched file is parsed into a new row that is
        /// appended to tracks. Returns null for unreadable or empty new files, or an invalid new
        /// row.
        /// </summary>
        protected Track indexTrack(FileInfo fi, List<Track> tracks, bool online, long userID)
        {
            Track track = null;
            Track compare = null;
            int i;
            CourseLangStrings langString;

            try
            {
                int index = indexOf(tracks, fi.Name, userID, online);
                if (index > -1)
                {
                    compare = tracks[index];
                    track = compare;

                    // The times are compared field by field down to whole seconds, so fractions
                    // are ignored. A row stamped 10:15:30 and a file written at 10:15:30.742 count
                    // as unchanged, while 10:15:31 triggers a reparse.
                    if (compare.Modified.Year != fi.LastWriteTime.Year
                        || compare.Modified.Month != fi.LastWriteTime.Month
                        || compare.Modified.Day != fi.LastWriteTime.Day
                        || compare.Modified.Hour != fi.LastWriteTime.Hour
                        || compare.Modified.Minute != fi.LastWriteTime.Minute
                        || compare.Modified.Second != fi.LastWriteTime.Second)
                    {
                        // A file that now fails to load or has no points leaves the matched row
                        // untouched, and that row is still returned.
                        Course pointPath = CourseLoader.loadPathFromFile(fi.FullName);
                        if (pointPath != null && pointPath.getNumberOfPoints() > 0)
                        {
                            // Coordinates are converted and distances computed before any length,
                            // grade or height is read from the course.
                            changeCoordSystem(pointPath);                        

                            pointPath.calculateDistances();
                            compare.CourseID = pointPath.ID;
                            compare.GUID = pointPath.GUID.ToString();
                            compare.Name = pointPath.getName(0);
                            compare.Comment1 = pointPath.getComment1(0);
                            compare.Comment2 = pointPath.getComment2(0);
                            compare.CourseType = pointPath.CourseType;
                            compare.HasRLV = pointPath.HasRLV;
                            compare.FilePath = fi.Name;

                            Point2D geo = pointPath.getPoint(0).GeoPosition;
                            compare.Start = new DBPoint2D(geo.X, geo.Y);

                            if (pointPath.CourseType != CourseType.ANIMATION_COURSE 
                                && pointPath.CourseType != CourseType.RUNNING_VIDEO_COURSE)
                            {
                                if (pointPath.CourseType != CourseType.POWER_DISTANCE_COURSE
                                    && pointPath.CourseType != CourseType.SPEED_DISTANCE_COURSE)
                                {
                                    compare.Length = pointPath.getLengthFromStepLength() / 60.0;
                                }
                                else
                                {
                                    compare.Length = pointPath.getLengthFromStepLength();
                                }
                            }
                            else
                            {
                                compare.Length = pointPath.getLengthInMeter();
                            }
                            compare.OnlineCourse = online;
                            compare.UserID = userID;
                            compare.Modified = fi.LastWriteTime;
                            compare.VirtualDirectory = pointPath.getVirtualDirectory(0);
                            compare.Customizable = pointPath.Customizable;
                            compare.Country = pointPath.Country;
                            compare.MinGrade = pointPath.MinPitch;
                            compare.MaxGrade = pointPath.MaxPitch;
                            compare.HeightDifference = pointPath.HeightDiff;
                            compare.HeightUp = pointPath.HeightUp;
                            compare.HeightDown = pointPath.HeightDown;

                            compare.updateTrack();

                            List<TrackLangString> lstrings = new List<TrackLangString>();
                            TrackLangString tls;

                            for (i = 0; i < pointPath.LangStrings.Count; i++)
                            {
                                langString = pointPath.LangStrings[i];
                                tls = new TrackLangString();
                                tls.TrackID = compare.TrackID;
                                tls.LangID = (int)langString.Language;
                                tls.Name = langString.Name;
                                tls.Comment1 = langString.Comment1;
                                tls.Comment2 = langString.Comment2;
                                tls.VirtualDirectory = langString.VirtualDirectory;

                                lstrings.Add(tls);
                            }

                            compare.LangStrings = lstrings;
                        }
                    }
                }
                else
                {
                    // No matching row exists: the file is parsed and a new row is created from it.
                    Course course = CourseLoader.loadPathFromFile(fi.FullName);
                    if (course != null && course.getNumberOfPoints() > 0)
                    {
                        changeCoordSystem(course);                    

                        course.calculateDistances();

                        track = new Track();

                        track.CourseID = course.ID;
                        track.GUID = course.GUID.ToString();
                        track.Name = course.getName(0);
                        track.Comment1 = course.getComment1(0);
                        track.Comment2 = course.getComment2(0);
                        track.CourseType = course.CourseType;
                        track.FilePath = fi.Name;
                        track.HasRLV = course.HasRLV;

                        Point2D geo = course.getPoint(0).GeoPosition;
                        track.Start = new DBPoint2D(geo.X, geo.Y);

                        if (course.CourseType != CourseType.ANIMATION_COURSE
                            && course.CourseType != CourseType.RUNNING_VIDEO_COURSE)
                        {
                            if (course.CourseType != CourseType.POWER_DISTANCE_COURSE
                                && course.CourseType != CourseType.SPEED_DISTANCE_COURSE)
                            {
                                track.Length = course.getLengthFromStepLength() / 60.0;
                            }
                            else
                            {
                                track.Length = course.getLengthFromStepLength(); 
                            }
                        }
                        else
                        {
                            track.Length = course.getLengthInMeter();
                        }
                        track.OnlineCourse = online;
                        track.UserID = userID;
                        track.Modified = fi.LastWriteTime;
                        track.VirtualDirectory = course.getVirtualDirectory(0);
                        track.Customizable = course.Customizable;
                        track.Country = course.Country;
                        track.MinGrade = course.MinPitch;
                        track.MaxGrade = course.MaxPitch;
                        track.HeightDifference = course.HeightDiff;
                        track.HeightUp = course.HeightUp;
                        track.HeightDown = course.HeightDown;



                        track.createTrack();

                        // Only a valid new row is added to tracks, so the cleanup in createIndex
                        // sees it like any other row. An invalid one makes the method return null,
                        // and the file gets no header.
                        if (track.Valid)
                        {
                            tracks.Add(track);
                            List<TrackLangString> lstrings = new List<TrackLangString>();
                            TrackLangString tls;

                            for (i = 0; i < course.LangStrings.Count; i++)
                            {
                                langString = course.LangStrings[i];
                                tls = new TrackLangString();
                                tls.TrackID = track.TrackID;
                                tls.LangID = (int)langString.Language;
                                tls.Name = langString.Name;
                                tls.Comment1 = langString.Comment1;
                                tls.Comment2 = langString.Comment2;
                                tls.VirtualDirectory = langString.VirtualDirectory;

                                lstrings.Add(tls);
                            }

                            track.LangStrings = lstrings;
                        }
                        else
                        {
                            track = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Manager::indexTracke: " + e.Message);

                // If the failure happened after a row was matched, that row is returned with
                // whatever fields were already refreshed; a failure on a new file gives null.
                if (compare == null)
                {
                    track = null;
                }
            }

            return track;
        }        

        /// <summary>
        /// Builds a stepped power-interval course for user and saves it with saveUserCourse. Each
        /// step adds len points with StepLength 60 at one watt level, starting at power and rising
        /// by power per step, capped at 400. For power 150 and len 2 the levels are 150, 300 and
        /// 400, giving 6 points. The course uses a target pulse, is not customizable and takes its
        /// ID from generateID.
        /// </summary>
        public Course generateFreeStepCourse(User user, string name, string virtDir,
            string comment1, string comment2, int power, int len, int targetpulse)
        {
            Course course = new Course();
            course.ID = generateID();
            course.setName(name);
            course.setVirtualDirectory(virtDir);
            course.CourseType = CourseType.POWER_INTERVALL_COURSE;
            course.setComment1(comment1);
            course.setComment2(comment2);
            course.WithTargetPulse = true;
            course.TargetPulse = targetpulse;
            course.Customizable = false;

            int watt = power;
            // With power above 400 no points are added, so saveUserCourse returns without saving
            // and the unsaved course is returned.
            if (power <= 400)
            {
                while (true)
                {
                    int c2 = len;
                    while (--c2 >= 0)
                    {
                        CoursePoint point = new CoursePoint();
                        point.Watt = watt;
                        point.StepLength = 60;
                        course.addPoint(point);
                    }

                    // Once the next level passes 400, one more step at 400 follows unless the
                    // previous level was already 400 or more. For power 200 the levels are 200 and
                    // 400; the next value, 600, follows a 400 step and ends the loop.
                    watt += power;
                    if (watt > 400)
                    {
                        if (watt - power >= 400)
                        {
                            break;
                        }
                        watt = 400;
                    }
                }
            }
            
            saveUserCourse(course, user);
            
            return course;
        }


        /// <summary>
        /// Drops loaded Course objects from headers in all three caches, keeping those whose
        /// CourseID is in exceptCourseID and all power-interval courses. The objects are not
        /// disposed here, and the headers stay; exceptCourseID must not be null.
        /// </summary>
        public void ClearCourseObjects(List<long> exceptCourseID)
        {
            _courseCacheMutex.AcquireWriterLock(-1);

            foreach (CourseHeader p in _courseCache)
            {
                if (p.CourseObj != null && exceptCourseID.Contains(p.CourseID) == false
                    && p.CourseType != CourseType.POWER_INTERVALL_COURSE)
                {
                    p.CourseObj = null;
                }
            }

            _courseCacheMutex.ReleaseWriterLock();

            _onlineCourseCacheMutex.AcquireWriterLock(-1);

            foreach (CourseHeader p in _onlineCourseCache)
            {
                if (p.CourseObj != null && exceptCourseID.Contains(p.CourseID) == false
                    && p.CourseType != CourseType.POWER_INTERVALL_COURSE)
                {
                    p.CourseObj = null;
                }
            }

            _onlineCourseCacheMutex.ReleaseWriterLock();

            _userCourseCacheMutex.AcquireWriterLock(-1);

            foreach (CourseHeader p in _userCourseCache)
            {
                if (p.CourseObj != null && exceptCourseID.Contains(p.CourseID) == false
                    && p.CourseType != CourseType.POWER_INTERVALL_COURSE)
                {
                    p.CourseObj = null;
                }
            }

            _userCourseCacheMutex.ReleaseWriterLock();
        }
    }
}
