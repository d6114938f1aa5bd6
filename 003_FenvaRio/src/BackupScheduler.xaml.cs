/*
 * Reads and writes a single Windows Task Scheduler task, found by a fixed name, that reruns the
 * executing assembly with "/backup", a quoted target file path and a one-based database number. On
 * load, the database combo box is filled from DUdata.Instance.DataSources. If the task exists, its
 * first action's arguments and its first trigger are parsed back into the path boxes, database
 * selection, schedule radio buttons and day checkboxes; otherwise defaults are filled in. Apply
 * validates the inputs, deletes any existing task and, unless no backup is chosen, registers a new
 * one built from the same controls. The argument format Apply writes must stay in step with the
 * parsing done on load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32.TaskScheduler;
using System.Windows.Controls.Primitives;

namespace FenvaRio
{
    /// <summary>
    /// Interaction logic for BackupScheduler.xaml
    /// </summary>
    public partial class BackupScheduler : UserControl
    {
        #region PRIVATE
        /// <summary>
        /// This name is the only key used to find, delete and register the task, so changing it
        /// leaves tasks registered under the old name in place.
        /// </summary>
        private const string TaskName = "GARVATRO Database Utility Backup Task";
        #endregion PRIVATE

        #region PUBLIC
        /// <summary>
        /// Event to close the backup scheduler control
        /// </summary>
        public EventHandler CloseControl;
        #endregion PUBLIC

        #region Constructor
        /// <summary>
        /// COnstructor
        /// </summary>
        public BackupScheduler()
        {
            InitializeComponent();
            // Merging the application resources lets this control's XAML resolve the application's
            // shared resources by key.
            this.Resources.MergedDictionaries.Add(Application.Current.Resources);
            // The scheduler query and GUI setup run on the Loaded event rather than here, so they
            // repeat each time the control is loaded into a visual tree.
            this.Loaded += BackupScheduler_Loaded;
        }
        #endregion Constructor

        #region PrivateMethods
        /// <summary>
        /// Setup Gui values accordingly
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BackupScheduler_Loaded(object sender, RoutedEventArgs e)
        {
            //fill ComboBox with course selection
            cbKWTDB.ItemsSource = DUdata.Instance.DataSources;
            // The last data source is the default; a database number stored in an existing task
            // may replace it below. With no data sources the index is -1, meaning no selection.
            cbKWTDB.SelectedIndex = DUdata.Instance.DataSources.Count - 1;
            //Set default selection
            rbNoBackup.IsChecked = true;
            //check existing Task
            try
            {
                // The TaskService connection to the local scheduler is released when the using
                // block ends.
                using (TaskService ts = new TaskService())
                {
                    // Passing true makes the search cover subfolders as well as the root folder.
                    Task t = ts.FindTask(TaskName, true);
                    if (t != null)
                    {
                        TaskDefinition tset = t.Definition;
                        // Only the first action is parsed, and only when it is an ExecAction;
                        // otherwise the path boxes are left as they are.
                        if (tset.Actions.Count > 0 && tset.Actions[0] is ExecAction)
                        {
                            ExecAction exa = (ExecAction)tset.Actions[0];
                            // The text before the first space is the switch: `/backup "C:\B\x.zip"
                            // 2` yields "/backup". With no space, IndexOf gives -1, Substring
                            // throws, and the catch below shows the message.
                            string arg = exa.Arguments.Substring(0, exa.Arguments.IndexOf(" ")).Trim();
                            if (arg == "/backup")
                            {
                                // The remainder after the switch, trimmed, holds the path and the
                                // number, e.g. `"C:\B\x.zip" 2`.
                                string backuppar = exa.Arguments.Substring(exa.Arguments.IndexOf(" ")).Trim();
                                if (backuppar.Length > 0)
                                {
                                    string backFilepath = "";
                                    // A quoted path runs from the first character after the
                                    // opening quote up to the next quote, and the rest is the
                                    // number. `"C:\B\x.zip" 2` gives the path C:\B\x.zip and
                                    // leaves "2".
                                    if (backuppar[0] == '"')
                                    {
                                        backFilepath = backuppar.Substring(1, backuppar.IndexOf('"', 1) - 1);
                                        backuppar = backuppar.Substring(backuppar.IndexOf('"', 1) + 1).Trim();
                                    }
                                    else
                                    {
                                        // An unquoted path ends at the first space, so a space
                                        // must follow it or Substring throws.
                                        backFilepath = backuppar.Substring(0, backuppar.IndexOf(" "));
                                        backuppar = backuppar.Substring(backuppar.IndexOf(' ')).Trim();
                                    }

                                    // FileInfo splits the path for the two text boxes: C:\B\x.zip
                                    // becomes folder C:\B and file x.zip.
                                    FileInfo fi = new FileInfo(backFilepath);

                                    tbTargetPath.Text = fi.DirectoryName;
                                    tbBackupFile.Text = fi.Name;

                                    //find database selection
                                    if (backuppar != "")
                                    {
                                        int dbnum = -1;
                                        if (int.TryParse(backuppar, out dbnum))
                                        {
                                            // The stored number is one-based because Apply writes
                                            // SelectedIndex + 1, so "2" selects index 1. Values
                                            // outside the data source range keep the default
                                            // selection.
                                            dbnum--;
                                            if (dbnum >= 0 && dbnum < DUdata.Instance.DataSources.Count)
                                            {
                                                cbKWTDB.SelectedIndex = dbnum;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Only the first trigger is read. Its type selects the radio button, and
                        // for time triggers it selects time mode 0, 1 or 2 (daily, weekly,
                        // monthly), the same indices Apply checks.
                        if (tset.Triggers.Count > 0)
                        {
                            Microsoft.Win32.TaskScheduler.Trigger trig = tset.Triggers[0];
                            DateTime startTime = trig.StartBoundary;
                            if (trig is LogonTrigger)
                            {
                                rbSystemstart.IsChecked = true;
                            }
                            if (trig is DailyTrigger)
                            {
                                rbTime.IsChecked = true;
                                cbTimeMode.SelectedIndex = 0;
                            }
                            if (trig is WeeklyTrigger)
                            {
                                rbTime.IsChecked = true;
                                cbTimeMode.SelectedIndex = 1;
                                // DaysOfWeek is a flag set; each day's checkbox is checked exactly
                                // when that day's bit is present.
                                WeeklyTrigger wt = (WeeklyTrigger)trig;
                                //set checkbox to apply days
                                cbMonday.IsChecked = (wt.DaysOfWeek & DaysOfTheWeek.Monday) == DaysOfTheWeek.Monday;
                                cbTuesday.IsChecked = (wt.DaysOfWeek & DaysOfTheWeek.Tuesday) == DaysOfTheWeek.Tuesday;
                                cbWednesday.IsChecked = (wt.DaysOfWeek & DaysOfTheWeek.Wednesday) == DaysOfTheWeek.Wednesday;
                                cbThursday.IsChecked = (wt.DaysOfWeek & DaysOfTheWeek.Thursday) == DaysOfTheWeek.Thursday;
                                cbFriday.IsChecked = (wt.DaysOfWeek & DaysOfTheWeek.Friday) == DaysOfTheWeek.Friday;
                                cbSaturday.IsChecked = (wt.DaysOfWeek & DaysOfTheWeek.Saturday) == DaysOfTheWeek.Saturday;
                                cbSunday.IsChecked = (wt.DaysOfWeek & DaysOfTheWeek.Sunday) == DaysOfTheWeek.Sunday;
                            }
                            if (trig is MonthlyTrigger)
                            {
                                rbTime.IsChecked = true;
                                cbTimeMode.SelectedIndex = 2;
                                MonthlyTrigger wt = (MonthlyTrigger)trig;
                                //month days
                                foreach (int day in wt.DaysOfMonth)
                                {
                                    // Each configured day is matched to the checkbox whose text
                                    // parses to that number. Any child that is not a CheckBox with
                                    // numeric string content makes the cast or conversion throw,
                                    // and the error is shown.
                                    foreach (CheckBox cb in panelMonthly.Children)
                                    {
                                        if (Convert.ToInt32((string)cb.Content) == day)
                                        {
                                            cb.IsChecked = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Date and time are taken from StartBoundary for every trigger type,
                            // logon included. The time is shown as two-digit HH:MM, e.g. 7:05
                            // becomes "07:05".
                            dpStartDate.SelectedDate = startTime;
                            tbStartTime.Text = startTime.Hour.ToString("D2") + ":" + startTime.Minute.ToString("D2");
                        }
                    }
                    else//No backupsetting
                    {
                        // With no task, the defaults are the current date and time, the file name
                        // pattern and the target folder C:\.
                        DateTime now = DateTime.Now;
                        dpStartDate.SelectedDate = now;
                        tbStartTime.Text = now.Hour.ToString("D2") + ":" + now.Minute.ToString("D2");
                        tbBackupFile.Text = "$date$_GARVATROBackup.zip";
                        tbTargetPath.Text = @"C:\";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any scheduler or parsing failure is shown as an error; fields already filled
                // before the failure keep their new values.
                Message.ShowError(DUdata.Instance.MainLayoutGrid, ex.Message);
            }
        }
        #endregion PrivateMethods

        #region Events
        /// <summary>
        /// Apply Button pressed
        /// /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btApply_Click(object sender, RoutedEventArgs e)
        {
            // Inputs are checked only when a backup is wanted; with no backup Apply just removes
            // the task.
            if (rbNoBackup.IsChecked == false)
            {
                if (Directory.Exists(tbTargetPath.Text) == false)
                {
                    Message.ShowError(DUdata.Instance.MainLayoutGrid, (string)Application.Current.Resources["Msg_BackupTargetPathInvalid"]);
                    return;
                }

                if (tbBackupFile.Text.Trim() == "")
                {
                    Message.ShowError(DUdata.Instance.MainLayoutGrid, (string)Application.Current.Resources["Msg_BackupFileInvalid"]);
                    return;
                }

                if (rbTime.IsChecked == true)
                {
                    // The time check only requires at least three characters with a colon, so
                    // "7:5" passes. Non-numeric parts fail later in Convert.ToInt16 and are
                    // reported by the catch.
                    if (tbStartTime.Text.Trim() == "" || tbStartTime.Text.Trim().Length < 3 || (tbStartTime.Text.Trim().Contains(':')) == false)
                    {
                        Message.ShowError(DUdata.Instance.MainLayoutGrid, (string)Application.Current.Resources["Msg_BackupTimeInvalid"]);
                        return;
                    }
                }
            }

            //generate Task
            try
            {
                using (TaskService ts = new TaskService())
                {
                    // Remove old task if it exists
                    ts.RootFolder.DeleteTask(TaskName, false);

                    // The old task is deleted first, so choosing no backup leaves no task at all,
                    // and any other choice replaces it instead of adding a second one.
                    if (rbNoBackup.IsChecked.Value == false)
                    {
                        // The action runs this executable with `/backup "<folder\file>" <n>`.
                        // Folder C:\B, file x.zip and the second database give `/backup
                        // "C:\B\x.zip" 2`, the form the Loaded handler parses.
                        TaskDefinition td = ts.NewTask();

                        // Create an action to perform
                        td.Actions.Add(new ExecAction(System.Reflection.Assembly.GetExecutingAssembly().Location, "/backup \"" + System.IO.Path.Combine(tbTargetPath.Text, tbBackupFile.Text) + "\" " + (cbKWTDB.SelectedIndex + 1), null));

                        //Task Start Time
                        if (rbSystemstart.IsChecked.Value)
                        {
                            LogonTrigger lt = new LogonTrigger();
                            lt.UserId = (Environment.UserDomainName != "" ? Environment.UserDomainName + "\\" : "") + Environment.UserName;
                            td.Triggers.Add(lt);
                        }
                        else if (rbTime.IsChecked.Value)
                        {
                            //set hour/minute
                            string timestr = tbStartTime.Text;
                            // Hour and minute are split at the first colon: "07:30" gives 7 and
                            // 30. An hour above 23 or a minute above 59 makes the DateTime
                            // constructor throw, and the catch shows the message.
                            Int16 hour = Convert.ToInt16(timestr.Substring(0, timestr.IndexOf(":")));
                            Int16 minute = Convert.ToInt16(timestr.Substring(timestr.IndexOf(":") + 1));
                            // The picker's date is used when one is set, otherwise today; seconds
                            // are always zero.
                            DateTime startdate = dpStartDate.SelectedDate.HasValue ? dpStartDate.SelectedDate.Value : DateTime.Now;
                            startdate = new DateTime(startdate.Year, startdate.Month, startdate.Day, hour, minute, 0);

                            // Create a trigger that will where this task is done
                            if (cbTimeMode.SelectedIndex == 0)
                            {
                                // An interval of 1 repeats the task every day from the start
                                // boundary.
                                DailyTrigger dt = new DailyTrigger(1);//Days interval: every Day
                                dt.StartBoundary = startdate;
                                td.Triggers.Add(dt);
                            }
                            if (cbTimeMode.SelectedIndex == 1)
                            {
                                // The checked days are OR-ed into one bit mask, e.g. Monday and
                                // Friday give both bits; with no day checked the mask is 0.
                                ushort daysOfWeek = (ushort)((cbMonday.IsChecked.Value ? DaysOfTheWeek.Monday : 0) |
                                                            (cbTuesday.IsChecked.Value ? DaysOfTheWeek.Tuesday : 0) |
                                                            (cbWednesday.IsChecked.Value ? DaysOfTheWeek.Wednesday : 0) |
                                                            (cbThursday.IsChecked.Value ? DaysOfTheWeek.Thursday : 0) |
                                                            (cbFriday.IsChecked.Value ? DaysOfTheWeek.Friday : 0) |
                                                            (cbSaturday.IsChecked.Value ? DaysOfTheWeek.Saturday : 0) |
                                                            (cbSunday.IsChecked.Value ? DaysOfTheWeek.Sunday : 0));


                                // A week interval of 1 means every week on the selected days.
                                WeeklyTrigger wt = new WeeklyTrigger((DaysOfTheWeek)(Int16)daysOfWeek, 1);
                                wt.StartBoundary = startdate;
                                td.Triggers.Add(wt);
                            }
                            if (cbTimeMode.SelectedIndex == 2)
                            {
                                //collect monthdays
                                List<int> monthdays = new List<int>();
                                // The checked day numbers are read with the same content-to-number
                                // mapping the Loaded handler uses.
                                foreach (CheckBox cb in panelMonthly.Children)
                                {
                                    if (cb.IsChecked.Value)
                                    {
                                        monthdays.Add(Convert.ToInt32((string)cb.Content));
                                    }
                                }

                                //In every month
                                MonthlyTrigger mt = new MonthlyTrigger(1, MonthsOfTheYear.AllMonths);
                                // The trigger covers all months and fires on the collected days.
                                mt.DaysOfMonth = monthdays.ToArray();

                                mt.StartBoundary = startdate;
                                td.Triggers.Add(mt);
                            }
                        }

                        // Register the task in the root folder
                        ts.RootFolder.RegisterTaskDefinition(TaskName, td);
                    }
                }

                // CloseControl is raised only after success; on an exception the control stays
                // open and shows the error.
                if (CloseControl != null) CloseControl(this, null);
            }
            catch (Exception ex)
            {
                Message.ShowError(DUdata.Instance.MainLayoutGrid, ex.Message);
            }
        }
        
        /// <summary>
        /// Abort Button pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btAbort_Click(object sender, RoutedEventArgs e)
        {
            // Abort closes the control without touching the scheduled task.
            if (CloseControl != null) CloseControl(this, null);
        }

        /// <summary>
        /// Folder Selection Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btSelectFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The WinForms folder dialog opens at the current path. The text box changes only
                // on OK, and exceptions are swallowed so it keeps its previous value.
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.SelectedPath = tbTargetPath.Text;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    tbTargetPath.Text = dialog.SelectedPath;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion Events

    }
}
