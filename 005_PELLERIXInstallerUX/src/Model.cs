using System;
using System.Windows;
using System.Net;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Runtime.InteropServices;
using System.IO;
namespace PELLERIX.InstallerUX
{
    public enum InstallationState
    {
        Initializing,
        DetectedAbsent,
        DetectedPresent,
        DetectedNewer,
        Applying,
        Applied,
        Failed
    }

    /// <summary>
    /// Wraps the bootstrapper. Resources and Language hold values that the views assign.
    /// </summary>
    public class Model
    {
        /// <summary>
        /// CSIDL values passed to SHGetSpecialFolderPath.
        /// </summary>
        const int CSIDL_PROGRAM_FILES = 0x0026; // [System.Environment+SpecialFolder]::ProgramFiles
        const int CSIDL_PROGRAM_FILESX86 = 0x002a; // [System.Environment+SpecialFolder]::ProgramFilesX86
        private System.Version version;
        private ResourceDictionary resources;
        private string language;
        private bool changedFromOutside;
        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHGetSpecialFolderPath(
                    IntPtr hwndOwner,
                    IntPtr lpszPath,
                    int nFolder,
                    int fCreate);

        public Model(BootstrapperApplication bootstrapper)
        {
            Bootstrapper = bootstrapper;
        }

        public ResourceDictionary Resources
        {
            get { return resources; }
            set { resources = value; }
        }

        public string Language
        {
            get { return language; }
            set { language = value; }
        }

        public Command Command
        {
            get { return Bootstrapper.Command; }
        }

        public BootstrapperApplication Bootstrapper { get; private set; }

        public Engine Engine
        {
            get { return this.Bootstrapper.Engine; }
        }

        public Version Version
        {
            get
            {
                // Computed once and cached. The value returned is the engine's ProductVersion
                // variable.
                if (null == this.version)
                {
                    version = this.Engine.VersionVariables["ProductVersion"];
                }

                return this.version;
            }
        }

        /// <summary>
        /// Returns an empty string when the variable is not defined, so callers must treat "" as no
        /// target.
        /// </summary>
        public string LaunchTarget
        {
            get {
                if (Engine.StringVariables.Contains("LaunchTarget"))
                {
                    return Engine.FormatString(Engine.StringVariables["LaunchTarget"]);
                }
                return "";
            }
        }

        public string LaunchTargetX64
        {
            get
            {
                if (Engine.StringVariables.Contains("LaunchTargetX64"))
                {
                    return Engine.FormatString(Engine.StringVariables["LaunchTargetX64"]);
                }
                return "";
            }
        }

        private string GetSpecialFolder(int folder)
        {
            // Holds 260 UTF-16 characters (520 bytes). It is freed in finally whether or not the
            // call succeeds.
            IntPtr path = Marshal.AllocHGlobal(260 * 2);
            try
            {
                SHGetSpecialFolderPath(IntPtr.Zero, path, folder, 0);
                return Marshal.PtrToStringUni(path);
            }
            finally
            {
                Marshal.FreeHGlobal(path);
            }
        }
        /// <summary>
        /// Once a value has been set, the raw stored string is returned unformatted. Otherwise a
        /// formatted path that does not start with the x86 Program Files folder (case-insensitive)
        /// gets its [ProgramFilesFolder] token replaced. For example, "[ProgramFilesFolder]App"
        /// with "C:\Program Files (x86)" becomes "C:\Program Files (x86)\App".
        /// </summary>
        public string InstallFolder
        {
            get
            {
                if (Engine.StringVariables.Contains("InstallFolder"))
                {
                    if (changedFromOutside)
                    {
                        return Engine.StringVariables["InstallFolder"];
                    }
                    string strInstallFolder = Engine.FormatString(Engine.StringVariables["InstallFolder"]);
                    string strProgramFilesX86 = GetSpecialFolder(CSIDL_PROGRAM_FILESX86);
                    // The length test comes first so Substring cannot throw on shorter paths.
                    if (strInstallFolder.Length < strProgramFilesX86.Length || strInstallFolder.Substring(0, strProgramFilesX86.Length).ToLower() != strProgramFilesX86.ToLower())
                    {
                        string strUnformattedInstallFolder = Engine.StringVariables["InstallFolder"];
                        if (strUnformattedInstallFolder.Contains("[ProgramFilesFolder]"))
                        {
                            strInstallFolder = strUnformattedInstallFolder.Replace("[ProgramFilesFolder]", strProgramFilesX86 + "\\");
                            // Writing the value back means later reads already match the prefix
                            // and skip the replacement.
                            Engine.StringVariables["InstallFolder"] = strInstallFolder;
                        }
                    }
                    return strInstallFolder;
                }
                return "";
            }
            set { 
                Engine.StringVariables["InstallFolder"] = value;
                // Stops the getter from reformatting or rewriting the chosen folder.
                changedFromOutside = true;
            }
        }
        public HttpWebRequest CreateWebRequest(string uri)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri);
            webRequest.UserAgent = "WixInstall" + Version.ToString();

            return webRequest;
        }

    }
}
