/*
 * Holds the program's shared data context: one static instance that finds the data locations at
 * startup, keeps the list of sources it found, and owns the open local database for the active
 * source. initialize must run first. It creates the instance, initializes the database and course
 * layers, and probes the default folders and XML config files under CommonApplicationData. It then
 * opens the database for the chosen source. The path properties all follow the active source, and
 * doCreateBackup and doRestore close and reopen that same database around their zip work. Dispose
 * releases both databases and clears the static instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using PELLERIX.Common;
using GARVATRO.Database;
using GARVATRO.CourseManager;
using PELLERIX.Common.Const;
using System.Windows.Controls;
using System.Xml;
using System.IO;
using System.Reflection;
using Ionic.Zip;

namespace FenvaRio {
  /// <summary>
  /// Bindings are told of ActiveDataSource changes through PropertyNotifyBase.
  /// </summary>
  internal class DUdata : PropertyNotifyBase, IDisposable {

    private Grid _mainLayoutGrid;
    /// <summary>
    /// Set by initialize and cleared by Dispose. Instance returns it, so it is null before
    /// initialize and after Dispose.
    /// </summary>
    private static DUdata instance;
    /// <summary>
    /// Each source found during initialize, in probe order. The same folder can appear more than
    /// once when several probes point at it.
    /// </summary>
    private List<DUDataSource> _dataSources = new List<DUDataSource>();
    public List<DUDataSource> DataSources {
      get { return this._dataSources; }
    }

    /// <summary>
    /// The source whose database is open, or null when no probe found anything.
    /// </summary>
    private DUDataSource _activeDataSource;

    /// <summary>
    /// Created on first use by the ActiveDataSource setter and reused across source switches.
    /// remoteDatabase is only set from outside, through RemoteDatabase.
    /// </summary>
    private DB localDatabase;
    private DB remoteDatabase;

    private bool _consoleVersion;

    #region Assembly Attribute Accessors

    /// <summary>
    /// Each of these accessors reads the executing assembly on every call. Indexing [0] assumes the
    /// attribute is present and throws when it is not.
    /// </summary>
    public static string AppTitle {
      get {
        System.Reflection.Assembly info = System.Reflection.Assembly.GetExecutingAssembly();
        System.Reflection.AssemblyTitleAttribute titleAttribute = (System.Reflection.AssemblyTitleAttribute)info.GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false)[0];
        return titleAttribute.Title;
      }
    }

    public static string AppCopyright {
      get {
        System.Reflection.Assembly info = System.Reflection.Assembly.GetExecutingAssembly();
        System.Reflection.AssemblyCopyrightAttribute copyrightAttribute = (System.Reflection.AssemblyCopyrightAttribute)info.GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false)[0];
        return copyrightAttribute.Copyright;
      }
    }

    public static string AppGuid {
      get {
        System.Reflection.Assembly info = System.Reflection.Assembly.GetExecutingAssembly();
        System.Runtime.InteropServices.GuidAttribute guidAttribute = (System.Runtime.InteropServices.GuidAttribute)info.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), false)[0];
        return guidAttribute.Value;
      }
    }

    public static string AppVersion {
      get {
        System.Reflection.Assembly info = System.Reflection.Assembly.GetExecutingAssembly();
        return info.GetName().Version.ToString();
      }
    }

    /// <summary>
    /// True only for an assembly built for x64. An AnyCPU build reports MSIL here and gives false,
    /// whatever mode the process runs in.
    /// </summary>
    public static bool AppWin64 {
      get {
        System.Reflection.Assembly info = System.Reflection.Assembly.GetExecutingAssembly();
        return (info.GetName().ProcessorArchitecture == ProcessorArchitecture.Amd64);
      }
    }

    #endregion

    public Grid MainLayoutGrid {
      get { return _mainLayoutGrid; }
      set { _mainLayoutGrid = value; }
    }

    /// <summary>
    /// Must run before Instance is used. An exception not caught by an inner probe ends
    /// initialization with a message, and _dataSources keeps whatever was added before the failure.
    /// </summary>
    public static void initialize() {

      instance = new DUdata();
      GARVATRO.Database.DB.initializeDatabase();
      Manager.initializeCourseManager(); // init the course manager
      try {
        string globalDataFolder = "";
        string elnerioRootFolder = "";
        string databaseFilename = "";

        // Demo-edition defaults: data, config and database all sit in one folder under
        // CommonApplicationData.
        globalDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\ELNERIO\\TourConcept DEMO\\";
        elnerioRootFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\ELNERIO\\TourConcept DEMO\\";
        databaseFilename = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\ELNERIO\\TourConcept DEMO\\ElnerioUsers.db";
        // The four probes after this one may each replace _activeDataSource. The last source found
        // wins, so a custom folder named in GARVATROConfig.xml takes priority over every earlier
        // default or custom location.
        if (File.Exists(databaseFilename)) {
          // file exists
          instance._activeDataSource = new DUDataSource() {
            ConfigRoot = elnerioRootFolder,
            DataRoot = globalDataFolder,
            DatabasePath = databaseFilename,
            Name = (string)Application.Current.Resources["dsDefault10demo"]
          };
          instance._dataSources.Add(instance._activeDataSource);
        }

        // A config file in the default folder can redirect the data to another folder through its
        // GlobalDataFolder element.
        String configFileName = elnerioRootFolder + "elnerio_2.xml";
        FileInfo configFile = new FileInfo(configFileName);
        if (configFile.Exists) {
          try {
            XmlDocument cfg = new XmlDocument();
            // With no resolver, DTDs or entities that the file references are not fetched.
            cfg.XmlResolver = null;
            cfg.Load(configFile.FullName);
            // If the element is missing, e is null and e.InnerText throws. The empty catch below
            // then skips this probe, as it does for unreadable XML.
            XmlElement e = (XmlElement)cfg.DocumentElement.GetElementsByTagName("GlobalDataFolder")[0];
            // An empty value or a folder that does not exist leaves the previous source active.
            if (e.InnerText != "" && Directory.Exists(e.InnerText)) {
              // The configured folder is used as given, and the database file is expected directly
              // inside it, for example "D:\Data" + "\ElnerioUsers.db".
              databaseFilename = e.InnerText + "\\ElnerioUsers.db";
              globalDataFolder = e.InnerText;
              // ConfigRoot stays the default folder. Only DataRoot and DatabasePath move to the
              // configured folder.
              instance._activeDataSource = new DUDataSource() {
                ConfigRoot = elnerioRootFolder,
                DataRoot = globalDataFolder,
                DatabasePath = databaseFilename,
                Name = (string)Application.Current.Resources["dsCustom10demo"]
              };
              instance._dataSources.Add(instance._activeDataSource);
            }
          } catch (Exception) {
          }
        }
        //Vollversion
        globalDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\ELNERIO\\TourConcept\\";
        // From here on, elnerioRootFolder is the full-edition folder, so both GARVATROConfig
        // probes below read their files from there and not from the demo folder.
        elnerioRootFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\ELNERIO\\TourConcept\\";
        databaseFilename = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\ELNERIO\\TourConcept\\ElnerioUsers.db";
        if (File.Exists(databaseFilename)) {
          // file exists
          instance._activeDataSource = new DUDataSource() {
            ConfigRoot = elnerioRootFolder,
            DataRoot = globalDataFolder,
            DatabasePath = databaseFilename,
            Name = (string)Application.Current.Resources["dsDefaultFull"]
          };
          instance._dataSources.Add(instance._activeDataSource);
        }

        configFileName = elnerioRootFolder + "elnerio_2.xml";
        configFile = new FileInfo(configFileName);
        if (configFile.Exists) {
          try {
            XmlDocument cfg = new XmlDocument();
            cfg.XmlResolver = null;
            cfg.Load(configFile.FullName);
            XmlElement e = (XmlElement)cfg.DocumentElement.GetElementsByTagName("GlobalDataFolder")[0];
            if (e.InnerText != "" && Directory.Exists(e.InnerText)) {
              databaseFilename = e.InnerText + "\\ElnerioUsers.db";
              globalDataFolder = e.InnerText;
              instance._activeDataSource = new DUDataSource() {
                ConfigRoot = elnerioRootFolder,
                DataRoot = globalDataFolder,
                DatabasePath = databaseFilename,
                Name = (string)Application.Current.Resources["dsCustom10Full"]
              };
              instance._dataSources.Add(instance._activeDataSource);
            }
          } catch (Exception) {
          }
        }



        configFileName = elnerioRootFolder + "GARVATROConfig_demo.xml";
        configFile = new FileInfo(configFileName);
        if (configFile.Exists) {
          try {
            XmlDocument cfg = new XmlDocument();
            cfg.XmlResolver = null;
            cfg.Load(configFile.FullName);
            XmlElement e = (XmlElement)cfg.DocumentElement.GetElementsByTagName("GlobalDataFolder")[0];
            if (e.InnerText != "" && Directory.Exists(e.InnerText)) {
              databaseFilename = e.InnerText + "\\ElnerioUsers.db";
              globalDataFolder = e.InnerText;
              instance._activeDataSource = new DUDataSource() {
                ConfigRoot = elnerioRootFolder,
                DataRoot = globalDataFolder,
                DatabasePath = databaseFilename,
                Name = (string)Application.Current.Resources["dsCustom20Demo"]
              };
              instance._dataSources.Add(instance._activeDataSource);
            }
          } catch (Exception) {
          }
        }


        configFileName = elnerioRootFolder + "GARVATROConfig.xml";
        configFile = new FileInfo(configFileName);
        if (configFile.Exists) {
          try {
            XmlDocument cfg = new XmlDocument();
            cfg.XmlResolver = null;
            cfg.Load(configFile.FullName);
            XmlElement e = (XmlElement)cfg.DocumentElement.GetElementsByTagName("GlobalDataFolder")[0];
            if (e.InnerText != "" && Directory.Exists(e.InnerText)) {
              databaseFilename = e.InnerText + "\\ElnerioUsers.db";
              globalDataFolder = e.InnerText;
              instance._activeDataSource = new DUDataSource() {
                ConfigRoot = elnerioRootFolder,
                DataRoot = globalDataFolder,
                DatabasePath = databaseFilename,
                Name = (string)Application.Current.Resources["dsCustom20Full"]
              };
              instance._dataSources.Add(instance._activeDataSource);
            }
          } catch (Exception) {
          }
        }




        // Assigning the property to itself runs the setter. The setter opens the database of
        // whichever source was found last and raises the change notification. If no source was
        // found, the value is null and nothing is opened.
        instance.ActiveDataSource = instance.ActiveDataSource;
      } catch (Exception ee) {
        // Errors go either to the console or to a message box owned by the main window, depending
        // on ConsoleVersion.
        if (Instance.ConsoleVersion) {
          Console.WriteLine(ee.Message);
        } else {
          MessageBox.Show(Application.Current.MainWindow, ee.Message);
        }
        return;
      }


    }

    public DUDataSource ActiveDataSource {
      get { return _activeDataSource; }
      set {
        _activeDataSource = value;

        // The previous database is closed before its filename changes, because the same DB object
        // is reused for the new path.
        if (localDatabase != null && localDatabase.isOpen()) {
          localDatabase.closeDB();
        }
        // Setting null closes the database and leaves localDatabase as a closed object rather than
        // null.
        if (_activeDataSource != null) {
          if (localDatabase == null) {
            localDatabase = new DB();
          }
          localDatabase.DatabaseFilename = _activeDataSource.DatabasePath;
          localDatabase.openDB();
        }

        // Raised on every assignment, even when the same source is set again.
        OnPropertyChanged("ActiveDataSource");
      }
    }

    public static DUdata Instance {
      get { return instance; }
    }

    /// <summary>
    /// These getters return an empty string instead of null when no source is active, so
    /// Path.Combine on them gives a relative path rather than throwing.
    /// </summary>
    public string DataSourceName {
      get {
        if (_activeDataSource == null) return "";
        return _activeDataSource.Name;
      }
    }

    public string DataRoot {
      get {
        if (_activeDataSource == null) return "";
        return _activeDataSource.DataRoot;
      }
    }

    public string LocalDatabasePath {
      get {
        if (_activeDataSource == null) return "";
        return _activeDataSource.DatabasePath;
      }
    }

    public string ConfigRoot {
      get {
        if (_activeDataSource == null) return "";
        return _activeDataSource.ConfigRoot;
      }

    }

    public DB LocalDatabase {
      get { return this.localDatabase; }
    }

    public DB RemoteDatabase {
      get { return this.remoteDatabase; }
      set { this.remoteDatabase = value; }
    }

    /// <summary>
    /// Clears the static instance too, so Instance returns null until initialize runs again.
    /// </summary>
    public void Dispose() {
      if (localDatabase != null) {
        this.localDatabase.Dispose();
        this.localDatabase = null;
      }
      if (remoteDatabase != null) {
        this.remoteDatabase.Dispose();
        this.remoteDatabase = null;
      }
      instance = null;
    }

    public bool ConsoleVersion {
      get { return _consoleVersion; }
      set { _consoleVersion = value; }
    }


    /// <summary>
    /// Closes the database so its file is not in use while it is zipped. The database is reopened
    /// afterwards whether or not saving succeeded.
    /// </summary>
    internal void doCreateBackup(string filename) {
      Instance.LocalDatabase.closeDB();
      try {
        using (ZipFile zip = new ZipFile()) {
          // Each optional folder is stored under its own name at the archive root. The database
          // file is added at the root too and must exist; otherwise AddFile throws and no archive
          // is written.
          if (Directory.Exists(Path.Combine(Instance.DataRoot, "OnlineCourses")))
            zip.AddDirectory(Path.Combine(Instance.DataRoot, "OnlineCourses"), "OnlineCourses");
          if (Directory.Exists(Path.Combine(Instance.DataRoot, "UserCourses")))
            zip.AddDirectory(Path.Combine(Instance.DataRoot, "UserCourses"), "UserCourses");
          if (Directory.Exists(Path.Combine(Instance.DataRoot, "UserDesign")))
            zip.AddDirectory(Path.Combine(Instance.DataRoot, "UserDesign"), "UserDesign");
          zip.AddFile(Path.Combine(Instance.DataRoot, "ElnerioUsers.db"), "");
          zip.Save(filename);
        }
      } catch (Exception e) {
        if (ConsoleVersion) {
          Console.WriteLine("Error: " + e.Message);
        } else {
          // Dispatcher.Invoke shows the box on the UI thread, so the method can also run on a
          // worker thread.
          Application.Current.Dispatcher.Invoke(new Action(() => MessageBox.Show(Application.Current.MainWindow, e.Message, AppTitle)));
        }
      }
      Instance.LocalDatabase.openDB();
    }

    /// <summary>
    /// Extracts an archive in the layout doCreateBackup writes into DataRoot, silently overwriting
    /// existing files.
    /// </summary>
    internal void doRestore(string filename) {
      try {

        // The database must be closed before extraction can overwrite ElnerioUsers.db.
        Instance.LocalDatabase.closeDB();

        //remove old temp

        try {
          // A leftover temporary copy is removed first. Failing to delete it is ignored and does
          // not stop the restore.
          if (File.Exists(Path.Combine(Instance.DataRoot, "ElnerioUsers.db.tmp")))
            File.Delete(Path.Combine(Instance.DataRoot, "ElnerioUsers.db.tmp"));
        } catch (Exception) {
        }


        using (ZipFile zip = ZipFile.Read(filename)) {
          foreach (ZipEntry e in zip) {
            // Entries that would resolve outside DataRoot, such as ../x.db, are skipped instead of
            // extracted.
            if (!IsWithinFolder(Instance.DataRoot, e.FileName))
              continue;
            e.Extract(Instance.DataRoot, ExtractExistingFileAction.OverwriteSilently);
          }
        }
      } catch (Exception ex) {
        if (ConsoleVersion) {
          Console.WriteLine("Error: " + ex.Message);
        } else {
          Application.Current.Dispatcher.Invoke(new Action(() => MessageBox.Show(Application.Current.MainWindow, ex.Message, AppTitle)));
        }
      }
      // Reopened whether or not the archive could be read.
      Instance.LocalDatabase.openDB();
    }

    /// <summary>
    /// Resolves entryName against baseFolder and checks that the result still lies under it. With
    /// root C:\Data\, UserCourses/a.xml becomes C:\Data\UserCourses\a.xml and passes, while ../x.db
    /// becomes C:\x.db and fails. An empty baseFolder means the current directory.
    /// </summary>
    private static bool IsWithinFolder(string baseFolder, string entryName) {
      string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
      // The trailing separator stops a sibling such as C:\Data2 from matching the prefix C:\Data.
      if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
        root += Path.DirectorySeparatorChar;
      string target = Path.GetFullPath(Path.Combine(root, entryName.Replace('/', Path.DirectorySeparatorChar)));
      // Compared without regard to case, as Windows paths are.
      return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }
  }
}
