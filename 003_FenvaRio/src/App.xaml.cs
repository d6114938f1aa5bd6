/*
 * Sets up the WPF application and decides between console mode and window mode. The constructor
 * sends Trace output into a memory buffer, picks the UI language and merges the matching resource
 * dictionary. Main passes the command line to ConsoleApp. If a console command was handled, it
 * releases DUdata and the DB instance and exits without a window; otherwise it frees the console,
 * shows the splash unless told not to, and runs MainWindow. An unhandled dispatcher exception is
 * kept in a field; if the user agrees, sendReport packs it together with environment data, loaded
 * assemblies and the buffered trace into a Report for the report service, and the application then
 * shuts down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Reflection;
using System.Threading;
using System.Globalization;
using System.Security.Permissions;
using System.Windows.Threading;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using GARVATRO.Database;

namespace FenvaRio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Collects all Trace output from construction on, so a crash report can include it;
        /// sendReport later reads it back as UTF-8 text.
        /// </summary>
        private MemoryStream trace;
        private TextWriterTraceListener traceListener;
        /// <summary>
        /// Set by the dispatcher exception handler before sendReport is called, and sendReport
        /// depends on it being set.
        /// </summary>
        private Exception unhandledException;

        public App()
        {
            trace = new MemoryStream();

            // Redirect the trace info to in memory buffer
            traceListener = new TextWriterTraceListener(trace);
            // Registered before any other startup work, so trace messages from language setup
            // onward land in the buffer.
            Trace.Listeners.Add(traceListener);


            string language = Config.Instance.Language;
            // Without a loaded config, a "lang.de" file in the working directory selects "de" and
            // anything else selects "en". The choice is written back to Config.
            if (!Config.Instance.Loaded)
            {
                if (File.Exists("lang.de"))
                    language = "de";
                else
                    language = "en";

                Config.Instance.Language = language;
            }

            // check for language argument
            string[] args = Environment.GetCommandLineArgs();
            // A first argument of "DE" or "en" (compared lowercased) overrides the language for
            // this run only, without touching Config. Any other argument, such as "/backup",
            // leaves it unchanged.
            if (args.Length > 1)
            {
                string lang = args[1].ToLower();

                if (lang == "en" || lang == "de")
                {
                    language = lang;
                }
            }

            // Both cultures are set, so number and date formatting and resource lookup follow the
            // chosen language.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(language);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
            // Loads lang/<language>.xaml from this assembly, for example
            // "/FenvaRio;component/lang/de.xaml". The language code must therefore match a file
            // name exactly.
            Resources.MergedDictionaries.Add((ResourceDictionary)LoadComponent(new Uri("/FenvaRio;component/lang/" + language + ".xaml", UriKind.Relative)));
        }

        [STAThread]
        public static void Main()
        {
            App app = new App();
            // Loads App.xaml before anything else uses the application resources.
            app.InitializeComponent();

            // Must come before ConsoleApp.run, because every console command works through
            // DUdata.Instance.
            DUdata.initialize();
            ConsoleApp consoleApp = new ConsoleApp();
            string[] args = Environment.GetCommandLineArgs();

            // When run returns true a command has finished, so the same cleanup as
            // Application_Exit is done here before shutting down without ever calling Run.
            if (consoleApp.run(args))
            {
                if (DUdata.Instance != null)
                    DUdata.Instance.Dispose();
                DB.killInstance();

                System.Windows.Forms.SendKeys.SendWait("{ENTER}");  // send Enter into terminal, so we can go to real command prompt

                app.Shutdown(0);

                return;
            }
            // From here on the program runs as a window, so it leaves the console.
            PELLERIX.Common.Helper.FreeConsole();

            // only show splash if the user does not want to skip it
            if (!args.Contains("/nosplash"))
            {
                System.Windows.SplashScreen ss = new SplashScreen("res/splash4.png");
                // Passing true lets the splash close by itself once the application has loaded.
                ss.Show(true);
            }


            // StartupUri is set only on this path, so MainWindow is created only when no console
            // command ran.
            app.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
            app.Run();
        }

        private void sendReport()
        {
            try
            {
                ErrorReport.Report report = new ErrorReport.Report();

                report.Application = new ErrorReport.AppInfo();
                // Takes the first AssemblyTitleAttribute of the executing assembly as the
                // application name.
                report.Application.Name = ((AssemblyTitleAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0]).Title;
                report.Application.Filename = Assembly.GetExecutingAssembly().GetName().Name;
                report.Application.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                report.ProblemDate = DateTime.Now;
                report.Environment = new ErrorReport.EnvironmentInfo();
                report.Environment.CLRVersion = Environment.Version.ToString();
                report.Environment.CPUCount = Environment.ProcessorCount;
                report.Environment.MachineName = Environment.MachineName;
                report.Environment.OS64Bit = Environment.Is64BitOperatingSystem;
                report.Environment.OSVersion = Environment.OSVersion.ToString();
                report.Environment.SysPageSize = Environment.SystemPageSize;
                // TickCount is the milliseconds since the system started, as an int.
                report.Environment.SystemRuntime = Environment.TickCount;
                report.Environment.UserDomain = Environment.UserDomainName;
                report.Environment.Username = Environment.UserName;
                report.Environment.WorkingSet = Environment.WorkingSet;
                report.Exception = new ErrorReport.ExceptionInfo();
                report.Exception.Message = unhandledException.Message;
                report.Exception.StackTrace = unhandledException.StackTrace;
                report.Exception.Source = unhandledException.Source;
                report.Exception.TargetSite = unhandledException.TargetSite.Name;
                report.Exception.ExceptionType = unhandledException.GetType().Name;
                // Get the loaded assemblies
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                // One AssemblyInfo per loaded assembly, in the same order as GetAssemblies returns
                // them.
                report.LoadedAssemblies = new ErrorReport.AssemblyInfo[assemblies.Length];
                for (int i = 0; i < assemblies.Length; i++)
                {
                    ErrorReport.AssemblyInfo info = new ErrorReport.AssemblyInfo();
                    info.FullName = assemblies[i].FullName;

                    try
                    {
                        info.Codebase = assemblies[i].CodeBase;
                    }
                    catch (Exception)
                    {
                        // It could be possible that we have some problems to get the Codebase
                        // So ignore this and continue with the Assemlby Informations
                    }

                    info.GAC = assemblies[i].GlobalAssemblyCache;
                    info.CLRVersion = assemblies[i].ImageRuntimeVersion;

                    report.LoadedAssemblies[i] = info;
                }

                // Get Inner Exceptions
                ErrorReport.ExceptionInfo cur = report.Exception;
                for (Exception ex = unhandledException.InnerException; ex != null; ex = ex.InnerException)
                {
                    cur.InnerException = new ErrorReport.ExceptionInfo();
                    cur.InnerException.Message = ex.Message;
                    cur.InnerException.StackTrace = ex.StackTrace;
                    cur.InnerException.Source = ex.Source;
                    // The null-conditional keeps the walk going when an inner exception has no
                    // TargetSite.
                    cur.InnerException.TargetSite = ex.TargetSite?.Name;
                    cur.InnerException.ExceptionType = ex.GetType().Name;

                    cur = cur.InnerException;
                }

                // Get the current Trace
                if (traceListener != null && trace != null)
                {
                    try
                    {
                        // Flush pushes text still buffered in the writer into the stream, and
                        // removing the listener stops new writes while reading. Position is reset
                        // to 0 because writing left it at the end.
                        traceListener.Flush();
                        Trace.Listeners.Remove(traceListener);
                        trace.Position = 0;
                        byte[] bytes = new byte[trace.Length];
                        trace.Read(bytes, 0, (int)trace.Length);

                        report.Trace = System.Text.UTF8Encoding.UTF8.GetString(bytes);
                    }
                    catch (Exception ex)
                    {
                        // If reading fails, the exception message is sent in place of the trace.
                        report.Trace = ex.Message;
                    }
                }

                // send the report
                ErrorReport.ReportService service = new ErrorReport.ReportService();
                // Any failure while building or sending the report is caught below and dropped, so
                // the caller still goes on to shut down.
                service.reportProblem(report);
            }
            catch (Exception)
            {
            }
        }


        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Stored so that sendReport can read it.
            unhandledException = e.Exception;

            // Asks the user, in a box owned by the main window and titled with the assembly title,
            // whether to send an error report; Yes sends it.
            if (MessageBox.Show(Current.MainWindow, String.Format("Es trat ein unvorhergesehener Fehler auf: "
                + "\r\n{0}\r\n" + "Das Programm muss beendet werden.\r\nWollen Sie einen Fehlerbericht an den Support senden?", unhandledException.Message), ((AssemblyTitleAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0]).Title, MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
            {
                sendReport();
            }

            // Marking the exception handled stops WPF's default crash handling; Shutdown then ends
            // the application whether or not a report was sent.
            e.Handled = true;
            Shutdown();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Releases the data objects on normal exit, matching the cleanup Main does after a
            // console command.
            if (DUdata.Instance != null)
                DUdata.Instance.Dispose();
            DB.killInstance();
        }
    }
}
