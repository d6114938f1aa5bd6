/*
 * Runs the command-line mode. run looks for /help, /list, /backup or /restore among the arguments,
 * attaches to a console and does the work through DUdata.Instance. It returns true when it handled
 * a command, so Main exits without opening a window. Commands may appear anywhere in the array and
 * are checked in that order. Backup and restore always read the file from args[2] and an optional
 * 1-based data-source number from args[3].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELLERIX.Common;
using GARVATRO.Database;

namespace FenvaRio
{
    public class ConsoleApp
    {
        public void printHeader()
        {
            Console.WriteLine(DUdata.AppTitle + " " + DUdata.AppVersion);
            Console.WriteLine(DUdata.AppCopyright);
            Console.WriteLine();
        }

        public void showHelp()
        {
            printHeader();
            Console.WriteLine("Usage: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + " command <file> <datasource>");
            Console.WriteLine("Commands:");
            Console.WriteLine("  /list\t\tlists the possible data sources for backup and restore action");
            Console.WriteLine("  /backup\tCreates an backup from <datasource> into <file>");
            Console.WriteLine("\t\tIn <file> you can use $date$ to add the current date.");
            Console.WriteLine("  /restore\tRestores an backup from <file> into <datasource>");
        }

        public void attachConsole()
        {
            // ConsoleVersion is set before attaching, so DUdata knows it is running in console
            // mode.
            DUdata.Instance.ConsoleVersion = true;
            Helper.AttachConsole(-1);
            Console.Write("\r                                                                              \r");  // The MONO console starts at irritating indentation 
        }

        public void detachConsole()
        {
            // Undoes attachConsole in the reverse order.
            Helper.FreeConsole();
            DUdata.Instance.ConsoleVersion = false;
        }

        public bool run(string[] args)
        {
            // args[0] is the program path, so at least one real argument is needed before any
            // command is considered.
            if (args.Length > 1)
            {
                // The order of the checks sets precedence: "/list /backup" only lists, and "/help"
                // beats everything.
                if (args.Contains("/help"))
                {
                    attachConsole();
                    showHelp();
                    return true;
                }

                if (args.Contains("/list"))
                {
                    attachConsole();
                    printHeader();
                    Console.WriteLine("List of data sources:");
                    for (int i = 0; i < DUdata.Instance.DataSources.Count; i++)
                    {
                        // Numbers are printed 1-based, matching what /backup and /restore expect
                        // as their fourth argument.
                        Console.WriteLine(String.Format("{0}: {1}", i + 1, DUdata.Instance.DataSources[i].Name));
                    }
                    return true;
                }

                if (args.Contains("/backup"))
                {
                    attachConsole();
                    printHeader();
                    int srcIndex;

                    if (args.Length > 2)
                    {
                        if (args.Length > 3)
                        {
                            srcIndex = -1;
                            // The number is converted to a 0-based index: "2" gives index 1, the
                            // second data source. A non-numeric or out-of-range value leaves the
                            // active data source unchanged.
                            if (int.TryParse(args[3], out srcIndex))
                            {
                                srcIndex--;

                                if (srcIndex >= 0 && srcIndex < DUdata.Instance.DataSources.Count)
                                {
                                    DUdata.Instance.ActiveDataSource = DUdata.Instance.DataSources[srcIndex];
                                }
                            }
                        }

                        string file = args[2];
                        // "$date$" is replaced by the current date as eight digits (yyyyMMdd), so
                        // "data_$date$.bak" becomes "data_" followed by those digits and ".bak".
                        if (file.IndexOf("$date$") >= 0)
                        {
                            file = file.Replace("$date$", DateTime.Now.ToString("yyyyMMdd"));
                        }

                        Console.WriteLine(String.Format("Creating backup from '{0}' to '{1}'", DUdata.Instance.DataRoot, file));

                        DUdata.Instance.doCreateBackup(file);

                        Console.WriteLine("Done.");
                    }
                    else
                    {
                        // With no file argument, help is shown, but run still returns true so the
                        // window does not start.
                        showHelp();
                    }

                    return true;
                }

                if (args.Contains("/restore"))
                {
                    attachConsole();
                    printHeader();
                    int srcIndex;

                    if (args.Length > 2)
                    {
                        if (args.Length > 3)
                        {
                            srcIndex = -1;
                            if (int.TryParse(args[3], out srcIndex))
                            {
                                srcIndex--;

                                if (srcIndex >= 0 && srcIndex < DUdata.Instance.DataSources.Count)
                                {
                                    DUdata.Instance.ActiveDataSource = DUdata.Instance.DataSources[srcIndex];
                                }
                            }
                        }

                        // The file name is used as given; unlike backup, "$date$" is not expanded
                        // here.
                        Console.WriteLine(String.Format("Restoring backup from '{0}' to '{1}'", args[2], DUdata.Instance.DataRoot));

                        DUdata.Instance.doRestore(args[2]);

                        Console.WriteLine("Done.");
                    }
                    else
                    {
                        showHelp();
                    }

                    return true;
                }
            }

            // False lets Main continue into window mode.
            return false;
        }


    }
}
