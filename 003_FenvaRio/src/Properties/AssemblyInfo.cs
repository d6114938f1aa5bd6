using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

[assembly: AssemblyTitle("GARVATRO Database Utility")]
[assembly: AssemblyDescription("Backup, restore, repair and exchange of the GARVATRO user database")]
[assembly: AssemblyCompany(PELLERIX.Version.Company)]
[assembly: AssemblyProduct("GARVATRO Database Utility")]
[assembly: AssemblyCopyright(PELLERIX.Version.Copyright_2017)]
[assembly: ComVisible(false)]
// identifies the program at the update server
[assembly: Guid("3f6b1c52-8d0e-4a57-9c21-7e4d2b9a6f10")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: AssemblyVersion("1." + PELLERIX.Version.KWTDBUtilSubVersion + "." + PELLERIX.Version.KWTDBUtilBuildNumber + ".0")]
[assembly: AssemblyFileVersion("1." + PELLERIX.Version.KWTDBUtilSubVersion + "." + PELLERIX.Version.KWTDBUtilBuildNumber + ".0")]
