using System;
using System.IO;
using System.Xml.Serialization;

namespace FenvaRio
{
    /// <summary>
    /// this class serializes the settings of the application to an XML file
    /// </summary>
    public class Config
    {
        [NonSerialized]
        private static Config _instance = null;
        private static string _configFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\PELLERIX\GARVATRODatabaseUtil\Config.xml";

        /// <summary>
        /// XmlSerializer writes only public read/write members, so Language and ShowStartupWarning
        /// are what reach the file. Loaded is not written.
        /// </summary>
        private string _language;
        private bool _showStartupWarning;

        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }

        public bool ShowStartupWarning
        {
            get { return _showStartupWarning; }
            set { _showStartupWarning = value; }
        }

        /// <summary>
        /// singleton function, it loads or creates a config object
        /// </summary>
        public static Config Instance
        {
            get
            {
                // Loaded on first access and cached for all later calls.
                if (_instance == null)
                    _instance = load(_configFile);
                return _instance;
            }
        }

        [NonSerialized]
        private bool _loaded;
        public bool Loaded
        {
            get { return _loaded; }
        }

        /// <summary>
        /// constructor
        /// </summary>
        private Config()
        {
            // Defaults used when no file could be read.
            _language = "en";
            _loaded = false;
            _showStartupWarning = true;
        }

        /// <summary>
        /// destructor
        /// </summary>
        ~Config()
        {
            // Writes the current values back when the loaded instance is finalized. A failed write
            // is dropped, because an exception here would end the process.
            try
            {
                if (this == _instance)
                    save(_configFile, this);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// function to save the config file
        /// </summary>
        public void save()
        {
            save(_configFile, this);
        }

        public static void save(string fname, Config c)
        {
            FileInfo fi = new FileInfo(fname);
            // The folder is created on first save.
            if (!fi.Directory.Exists)
            {
                fi.Directory.Create();
            }

            // The whole file is replaced on every save.
            using (TextWriter w = new StreamWriter(fname))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Config));
                serializer.Serialize(w, c);
            }
        }

        /// <summary>
        /// function to load a config file
        /// </summary>
        /// <param name="fname">filename</param>
        /// <returns>loaded object</returns>
        public static Config load(string fname)
        {
            try
            {
                using (TextReader r = new StreamReader(fname))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Config));
                    Config c = (Config)serializer.Deserialize(r);
                    // _loaded is set after deserializing because it is never read from the file.
                    // It is true only for settings that came from disk.
                    c._loaded = true;
                    return c;
                }
            }
            catch (Exception)
            {
                // A missing or unreadable file gives defaults with Loaded false.
                return new Config();
            }
        }
    }
}
