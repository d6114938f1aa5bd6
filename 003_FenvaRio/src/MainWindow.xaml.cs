/*
 * Shows a local database of user groups, users and trainings in the left tree and a second,
 * opened, created or imported database in the right tree, plus a list of course files from folders
 * under the data root. Copy handlers duplicate groups, users or checked trainings from one side
 * into the other, and export writes a selection to XML or to a zip holding that XML. Import loads
 * such a file into a new in-memory database, which then becomes the right-hand side. Long jobs go
 * through doBackgroundAction, which stores a delegate and its arguments in shared fields, starts a
 * thread, and afterwards queues an optional finishing callback and hideWaiting back onto the
 * dispatcher. startup runs once after the first render, and later changes of the active data
 * source reload the left tree and the course folders. Overlay controls are added to the layout
 * grid with the tab control disabled, and their close callbacks remove them and enable it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GARVATRO.Database;
using PELLERIX.Common;
using Microsoft.Win32;
using System.IO;
using System.Xml;
using Ionic.Zip;
using System.Threading;
using System.Windows.Threading;
using GARVATRO.CourseManager;
using System.ComponentModel;
using System.Timers;

namespace FenvaRio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created in startup unless /nosplash is given; onUpdateFound reads its UpdateInfo to fill
        /// in the update message.
        /// </summary>
        private Updater updater = null;
        /// <summary>
        /// Set only when an update is found; Window_Closing uses a non-null value to abort a
        /// running download.
        /// </summary>
        private Update updateControl = null;

        /// <summary>
        /// The next four fields hold one pending job at a time: doBackgroundAction overwrites them
        /// on each call, and execBackgroundAction reads them on the new thread.
        /// </summary>
        internal Thread backgroundThread = null;
        internal Delegate backGroundFunc = null;
        internal object[] backGroundParam = null;
        internal BackgroundFinal backGroundFinalFunc = null;

        public MainWindow()
        {
            InitializeComponent();
            // Merging the application resources makes Resources["..."] lookups in this window also
            // find the application-wide strings used throughout.
            Resources.MergedDictionaries.Add(Application.Current.Resources);
            DUdata.Instance.MainLayoutGrid = layoutRootGrid;
        }

        /// <summary>
        /// Set after startup has run, so later ContentRendered events do not run it again.
        /// </summary>
        bool renderedFirstTime = false;

        /// <summary>
        /// Undoes onUpdateFound: removes the overlay that raised the event and enables the tabs
        /// again.
        /// </summary>
        private void onUpdateClose(object sender, EventArgs e)
        {
            layoutRootGrid.Children.Remove((Update)sender);
            tcMain.IsEnabled = true;
        }

        /// <summary>
        /// Raised through the updater's UpdateFound callback. It disables the tabs behind the
        /// overlay and formats the update version into the Msg_Update text.
        /// </summary>
        private void onUpdateFound(object sender, EventArgs e)
        {
            tcMain.IsEnabled = false;
            updateControl = new Update(updater);
            updateControl.CloseControl = onUpdateClose;
            layoutRootGrid.Children.Add(updateControl);
            updateControl.setMessage(string.Format((string)Resources["Msg_Update"], updater.UpdateInfo.UpdateVersion), updater.UpdateInfo.UpdateInfoURL);
        }
        
        /// <summary>
        /// Filled on the worker thread by doLoadTrackList and copied into lvTracks on the UI thread
        /// by finalLoadTrackList; it is cleared at the start of each load.
        /// </summary>
        List<GARVATRO.CourseManager.Course> trackList = new List<GARVATRO.CourseManager.Course>();

        /// <summary>
        /// Registers a localized label for eleven CourseType values with CourseTypeConverter, one
        /// resource key per value, named CourseType_ followed by the enum name.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CourseTypeConverter.addCourseType(GARVATRO.Database.Common.CourseType.ctFitness, (string)Resources["CourseType_ctFitness"]);
            CourseTypeConverter.addCourseType(GARVATRO.Database.Common.CourseType.ctHeightProfile, (string)Resources["CourseType_ctHeightProfile"]);
            CourseTypeConverter.addCourseType(GARVATRO.Database.Common.CourseType.ctHeightProfile2, (string)Resources["CourseType_ctHeightProfile2"]);
            CourseTypeConverter.addCourseType(GARVATRO.Database.Common.CourseType.ctOnline, (string)Resources["CourseType_ctOnline"]);
            CourseTypeConverter.addCourseType(GARVATRO.Database.Common.CourseType.ctPulse, (string)Resources["CourseType_ctPulse"]);
            CourseTypeConverter.addCourseType(GARVATRO.Database.Common.CourseType.ctRunning, (string)Resources["CourseType_ctRunning"]);
            CourseTypeConverter.addCourseType(GARVATRO.Database.Common.CourseType.ctSport, (string)Resources["CourseType_ctSport"]);
            CourseTypeConverter.addCourseType(GARVATRO.Database.Common.CourseType.ctUnknown, (string)Resources["CourseType_ctUnknown"]);
            CourseTypeConverter.addCourseType(GARVATRO.Database.Common.CourseType.ctWalking, (string)Resources["CourseType_ctWalking"]);
            CourseTypeConverter.addCourseType(GARVATRO.Database.Common.CourseType.ctPowerDistance, (string)Resources["CourseType_ctPowerDistance"]);
            CourseTypeConverter.addCourseType(GARVATRO.Database.Common.CourseType.ctSpeedDistance, (string)Resources["CourseType_ctSpeedDistance"]);
        }

        /// <summary>
        /// Runs once from Window_ContentRendered. It closes the window when there is no local
        /// database. Otherwise it handles the startup warning and the update check, loads both
        /// trees and binds the data-source combo box.
        /// </summary>
        internal void startup()
        {
            // For example, when AppWin64 is true the title becomes the application title followed
            // by " (x64)".
            this.Title = DUdata.AppTitle + (DUdata.AppWin64 ? " (x64)" : "");

            // Returning right after Close keeps the rest of startup from touching the missing
            // local database.
            if (DUdata.Instance.LocalDatabase == null)
            {
                Message.ShowError(layoutRootGrid, (string)Resources["Msg_NoDatabase"]);
                this.Close();
                return;
            }

            // check for update
            if (!Environment.GetCommandLineArgs().Contains("/nosplash"))
            {
                // The /nosplash argument checked above skips both the warning and the update
                // check. Both branches start the update check the same way. The only difference is
                // the one-time warning, after which the flag is cleared so later starts skip it.
                if (Config.Instance.ShowStartupWarning == true)
                {
                    // The tabs are disabled while the warning is shown and enabled again once
                    // Message.Show returns.
                    tcMain.IsEnabled = false;
                    Message.Show(layoutRootGrid, (string)Resources["Msg_StartupWarning"]);
                    tcMain.IsEnabled = true;
                    Config.Instance.ShowStartupWarning = false;

                    updater = new Updater(DUdata.AppGuid, DUdata.AppVersion);
                    // The callback is set before checkForUpdate, so a result from that call can
                    // already reach onUpdateFound.
                    updater.UpdateFound = onUpdateFound;
                    updater.checkForUpdate();
                }
                else
                {
                    updater = new Updater(DUdata.AppGuid, DUdata.AppVersion);
                    updater.UpdateFound = onUpdateFound;
                    updater.checkForUpdate();
                }
            }

            loadLocalTree();

            loadCourseTree();

            // The items source is set before the binding, so the current ActiveDataSource can be
            // matched to an entry. SelectedItem binds two-way by default, so picking an entry
            // writes ActiveDataSource back to the shared instance.
            cbDataSource.ItemsSource = DUdata.Instance.DataSources;
            cbDataSource.SetBinding(ComboBox.SelectedItemProperty, new Binding() { Source = DUdata.Instance, Path = new PropertyPath("ActiveDataSource") });

            // The subscription is added after the first tree load, so only later changes of
            // ActiveDataSource trigger a reload.
            DUdata.Instance.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Instance_PropertyChanged);
        }

        /// <summary>
        /// Only ActiveDataSource is handled. The left-side state is cleared and the local tree and
        /// course folders are rebuilt; the right tree is left as it is.
        /// </summary>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActiveDataSource")
            {
                TreeObject.ClearLeftStates();
                loadLocalTree();
                loadCourseTree();
            }
        }

        /// <summary>
        /// Runs on the worker thread through ExportDelegate. It writes a KWTDBExport root with
        /// Users and Groups children, and the type of the first selected object decides what goes
        /// into them. An empty selection writes no file. Errors are shown through the dispatcher
        /// because this code is not on the UI thread.
        /// </summary>
        internal void doExport(string filename, List<object> selected)
        {
            try
            {
                if (selected.Count > 0)
                {
                    // Only the first element's type is checked. In the training branch every
                    // element is then cast to TreeTraining, so miExport_Click has to pass a list
                    // with a single kind of item.
                    object obj = selected[0];

                    XmlDocument doc = Helper.createEmptyDocument();

                    XmlElement top = doc.CreateElement("KWTDBExport");
                    doc.AppendChild(top);
                    XmlElement users = doc.CreateElement("Users");
                    top.AppendChild(users);
                    XmlElement groups = doc.CreateElement("Groups");
                    top.AppendChild(groups);


                    // A user is written as one User element. Its content comes from the user's own
                    // toXml overload, which takes no id list.
                    if (obj is TreeUser)
                    {
                        User obju = (obj as TreeUser).User;

                        // top is user
                        XmlElement user = doc.CreateElement("User");
                        obju.toXml(user, doc);
                        users.AppendChild(user);
                    }
                    else if (obj is TreeUserGroup)
                    {
                        UserGroup group = (obj as TreeUserGroup).Group;
                        // A group with a non-negative ID is written as one UserGroup element. A
                        // negative ID treats the group as a container: each entry of its SubGroups
                        // and Users is written instead of the group itself.
                        if (group.ID >= 0)
                        {
                            // top is group
                            XmlElement grp = doc.CreateElement("UserGroup");
                            group.toXml(grp, doc);
                            groups.AppendChild(grp);
                        }
                        else
                        {
                            // all groups and users of this group
                            foreach (UserGroup ug in group.SubGroups)
                            {
                                XmlElement grp = doc.CreateElement("UserGroup");
                                ug.toXml(grp, doc);
                                groups.AppendChild(grp);
                            }
                            foreach (User us in group.Users)
                            {
                                XmlElement user = doc.CreateElement("User");
                                us.toXml(user, doc);
                                users.AppendChild(user);
                            }
                        }
                    }
                    else if (obj is TreeTraining)
                    {
                        // get users
                        List<User> usrs = new List<User>();
                        // First pass: collect the distinct parent users, compared by ID. Example:
                        // trainings A and B of user 5 and training C of user 7 give usrs = [5, 7].
                        foreach (object oo in selected)
                        {
                            User us = (oo as TreeTraining).Training.Parent;
                            bool found = false;
                            foreach (User uss in usrs)
                            {
                                if (uss.ID == us.ID)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (found == false)
                                usrs.Add(us);
                        }

                        foreach (User user in usrs)
                        {
                            // Second pass: for each collected user, gather the IDs of the selected
                            // trainings whose Parent is that user object. In the example, user 5
                            // gets the IDs of A and B, and these are passed to the toXml overload
                            // that takes an id list.
                            List<int> ids = new List<int>();
                            foreach (object oo in selected)
                            {
                                Training trn = (oo as TreeTraining).Training;
                                if (trn.Parent == user)
                                    ids.Add(trn.ID);
                            }

                            XmlElement us = doc.CreateElement("User");
                            user.toXml(us, doc, ids);
                            users.AppendChild(us);
                        }
                    }

                    // now write document
                    // first get proper filename
                    FileInfo fi = new FileInfo(filename);
                    // The format is chosen by the last extension only. A default name such as
                    // "Ride.xml.zip" has the extension ".zip" and is written zipped; only ".xml",
                    // in any case, is saved as plain XML.
                    if (fi.Extension.ToLower() == ".xml")
                    {
                        // xml file
                        doc.Save(filename);
                    }
                    else
                    {
                        // The document is serialized to memory and rewound so the zip entry gets
                        // it from the start. The entry name "Content" is what doImport looks up
                        // again.
                        MemoryStream ms = new MemoryStream();
                        doc.Save(ms);
                        ms.Position = 0;          

                        ZipFile z = new ZipFile();
                        z.AddEntry("Content", ms);
                        z.Save(filename);
                    }
                }
            }
            catch (Exception ex)
            {
                // MessageBox needs the UI thread and this window as owner, so the error is shown
                // through Dispatcher.Invoke, which waits until the box is closed.
                Dispatcher.Invoke(new Action(() => MessageBox.Show(this, ex.Message, DUdata.AppTitle)));
            }
        }

        /// <summary>
        /// Runs on the worker thread through StringParamDelegate, with finalizeImport queued
        /// afterwards. The new in-memory database replaces RemoteDatabase, and the previous one is
        /// disposed before the file is parsed. If parsing then fails, the right side holds the new,
        /// partly filled database.
        /// </summary>
        internal void doImport(string filename)
        {
            try
            {
                // Forces a full collection and waits for finalizers before the new database and
                // the file contents are loaded into memory.
                GC.Collect();   // free unnecessary memory !
                GC.WaitForPendingFinalizers();

                // create in-memory-database
                DB db = new DB();
                db.DatabaseFilename = ":memory:";
                db.openDB();
                if (db.isOpen() == true)
                {
                    if (DUdata.Instance.RemoteDatabase != null)
                        DUdata.Instance.RemoteDatabase.Dispose();

                    DUdata.Instance.RemoteDatabase = db;

                    XmlDocument doc = new XmlDocument();
                    // With no resolver, loading the document does not fetch external resources
                    // that it references.
                    doc.XmlResolver = null;
                    FileInfo fi = new FileInfo(filename);
                    if (fi.Extension.ToLower() == ".xml")
                    {
                        doc.Load(filename);
                    }
                    else
                    {
                        MemoryStream ms = new MemoryStream();
                        using (ZipFile z = ZipFile.Read(filename))
                        {
                            // The stream capacity is set to the entry's uncompressed size, cast to
                            // int, before extraction. A file without a Content entry ends in the
                            // catch below.
                            ms.Capacity = (int)z["Content"].UncompressedSize;
                            z["Content"].Extract(ms);
                        }
                        ms.Position = 0;

                        doc.Load(ms);
                    }

                    // parse import ..
                    if (doc.DocumentElement.Name == "KWTDBExport")
                    {
                        // groups
                        List<XmlElement> xgrp = Helper.getElements(doc.DocumentElement, "Groups");
                        // Only the first Groups element and the first Users element are read,
                        // groups before users. Each child element becomes one object on the new
                        // database through fromXML.
                        if (xgrp.Count > 0)
                        {
                            foreach (XmlElement xg in xgrp[0].ChildNodes.OfType<XmlElement>())
                            {
                                UserGroup dbg = new UserGroup(db);
                                dbg.fromXML(xg);
                            }
                        }

                        // users
                        List<XmlElement> xusr = Helper.getElements(doc.DocumentElement, "Users");
                        if (xusr.Count > 0)
                        {
                            foreach (XmlElement xc in xusr[0].ChildNodes.OfType<XmlElement>())
                            {
                                User dbs = new User(db);
                                dbs.fromXML(xc);
                            }
                        }

                        // Polls every 100 ms until HasWork is false, so the worker thread, and
                        // with it the queued finalizeImport, only continues after that point.
                        while (db.HasWork)
                            Thread.Sleep(100);
                    }
                    else
                        Dispatcher.Invoke(new Action(() => MessageBox.Show(this, (string)Resources["Msg_NotImportable"], DUdata.AppTitle)));
                }
                else
                    db.Dispose();
            }
            catch (Exception ex)
            {
                // These errors are caught here, so execBackgroundAction's own catch never sees
                // them and finalizeImport is still queued.
                Dispatcher.Invoke(new Action(() => MessageBox.Show(this, ex.Message, DUdata.AppTitle)));
            }
        }

        /// <summary>
        /// Walks the tree depth-first. Groups recurse into their children, and users add their
        /// checked TreeTraining children to the list. Every child of a TreeUser is cast to
        /// TreeTraining. Example: root → group G → user U with trainings T1 (checked) and T2 gives
        /// [T1].
        /// </summary>
        private void getCheckedObjects(object root, ref List<object> list)
        {
            if (root is TreeUserGroup)
            {
                foreach (object o in (root as TreeUserGroup).Children)
                    getCheckedObjects(o, ref list);
            }
            else if (root is TreeUser)
            {
                foreach (TreeTraining t in (root as TreeUser).Children)
                    if (t.IsChecked)
                        list.Add(t);
            }
        }

        /// <summary>
        /// The selected item decides what is exported, and checked trainings are used only when
        /// nothing is selected. For a user or group, the list is replaced by that single item, so
        /// doExport sees only it.
        /// </summary>
        private void miExport_Click(object sender, RoutedEventArgs e)
        {
            object item = localView.SelectedItem;
            List<object> checkedObjects = new List<object>();
            // Items[0] is the single root added by doLoadLocalTree.
            TreeUserGroup root = (TreeUserGroup)localView.Items[0];
            getCheckedObjects(root, ref checkedObjects);
            if (item == null && checkedObjects.Count == 0)
                return;

            if (item == null)
                item = checkedObjects[0];

            SaveFileDialog sd = new SaveFileDialog();
            // The zip filter is listed first and the default names end in .xml.zip. doExport
            // decides the format from the name that is finally chosen.
            sd.Filter = (string)Resources["Filter_XMLZIP"] + @"|" + (string)Resources["Filter_XML"];

            // prepare filename
            if (item is TreeTraining)
            {
                // A selected training with none checked is exported alone.
                if (checkedObjects.Count == 0)
                    checkedObjects.Add(item);
                // A colon is replaced in the suggested name, for example "Run 10:30" becomes "Run
                // 10-30.xml.zip". Several trainings take their name from the
                // MultipleTrainingFileName resource.
                if (checkedObjects.Count == 1)
                    sd.FileName = (checkedObjects[0] as TreeTraining).Name.Replace(":", "-") + ".xml.zip";
                else
                    sd.FileName = (string)Application.Current.Resources["MultipleTrainingFileName"] + ".xml.zip";
            }
            else if (item is TreeUser)
            {
                sd.FileName = (item as TreeUser).Name + ".xml.zip";
                checkedObjects.Clear();
                checkedObjects.Add(item);
            }
            else if (item is TreeUserGroup)
            {
                sd.FileName = (item as TreeUserGroup).Name + ".xml.zip";
                checkedObjects.Clear();
                checkedObjects.Add(item);
            }

            if (sd.ShowDialog() == true)
            {
                string text = (string)Resources["Waiting_Export"];
                // The chosen file name and the prepared list become doExport's two arguments on
                // the worker thread. No finishing callback is given.
                doBackgroundAction(text, new ExportDelegate(doExport), new object[] { sd.FileName, checkedObjects});
            }
        }

        /// <summary>
        /// Always queued last by execBackgroundAction. It hides the waiting overlay and enables the
        /// tabs that doBackgroundAction disabled.
        /// </summary>
        internal void hideWaiting()
        {
            waiting.Visibility = Visibility.Hidden;
            tcMain.IsEnabled = true;
        }

        /// <summary>
        /// Runs on the thread started by doBackgroundAction. The finishing callback and hideWaiting
        /// are queued even after a failure, in that order, so the callback runs while the overlay
        /// is still visible.
        /// </summary>
        internal void execBackgroundAction()
        {
            object result = null;
            try
            {
                // DynamicInvoke returns null for the void delegates used here; only RepairDelegate
                // gives a bool. An exception thrown inside the function comes wrapped in a
                // TargetInvocationException, whose message is what the box shows.
                result = backGroundFunc.DynamicInvoke(backGroundParam);
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(new Action(() => MessageBox.Show(this, ex.Message, DUdata.AppTitle)));
            }

            if (backGroundFinalFunc != null)
            {
                // The stored result, the repair's bool or null, is passed as the callback's single
                // argument.
                Dispatcher.BeginInvoke(backGroundFinalFunc, result);
            }

            Dispatcher.BeginInvoke(new NoParamDelegate(hideWaiting));
        }

        internal void doBackgroundAction(string msg, Delegate func)
        {
            doBackgroundAction(msg, func, null, null);
        }

        internal void doBackgroundAction(string msg, Delegate func, object[] param)
        {
            doBackgroundAction(msg, func, param, null);
        }

        /// <summary>
        /// Must be called on the UI thread, because it changes controls before starting the worker.
        /// The thread is created with default settings, so it is a foreground thread and keeps the
        /// process alive until the job ends.
        /// </summary>
        internal void doBackgroundAction(string msg, Delegate func, object[] param, BackgroundFinal finalFunc)
        {
            // show waiter --> disable tab-view
            tcMain.IsEnabled = false;
            waiting.setMessage(msg);
            waiting.Visibility = Visibility.Visible;

            // start thread
            backGroundFunc = func;
            backGroundParam = param;
            backGroundFinalFunc = finalFunc; 
            backgroundThread = new Thread(execBackgroundAction);
            backgroundThread.Start();
        }

        /// <summary>
        /// Each delegate below matches the signature of a function handed to doBackgroundAction;
        /// BackgroundFinal is the type of the finishing callback that receives the result.
        /// </summary>
        internal delegate void ExportDelegate(string filename, List<object> selected);
        internal delegate void NoParamDelegate();
        internal delegate void DirectoryInfoDelegate(DirectoryInfo di);
        internal delegate void StringParamDelegate(string str);
        internal delegate bool RepairDelegate();

        internal delegate void BackgroundFinal(bool result);
            
        /// <summary>
        /// Rebuilds the left tree as one TreeUserGroup for the local root, under the RootName
        /// resource. It passes true here, while every right-hand tree in this class is built with
        /// false.
        /// </summary>
        internal void doLoadLocalTree()
        {
             // load tree view
            localView.Items.Clear();
            UserGroup root = DUdata.Instance.LocalDatabase.getRoot((string)Resources["RootName"]);
            localView.Items.Add(new TreeUserGroup(root, true));

        }

        /// <summary>
        /// Called from startup, after a data-source change, after a restore and after deleting
        /// local trainings.
        /// </summary>
        private void loadLocalTree()
        {
            doLoadLocalTree();
        }

        /// <summary>
        /// RemoteDatabase is replaced only when the new database opens. On failure the previous
        /// right-hand database and tree stay as they were and only the new object is disposed.
        /// </summary>
        private void openDB(string filename)
        {
            DB db = new DB();
            db.DatabaseFilename = filename;
            db.openDB();
            if (db.isOpen() == true)
            {
                // if another database is already open: close and delete it !
                if (DUdata.Instance.RemoteDatabase != null)
                    DUdata.Instance.RemoteDatabase.Dispose();

                DUdata.Instance.RemoteDatabase = db;

                // load treeview
                TreeObject.ClearRightStates();
                remoteView.Items.Clear();
                remoteView.Items.Add(new TreeUserGroup(db.getRoot((string)Resources["RootName"]), false));
            }
            else
            {
                Message.ShowError(layoutRootGrid, (string)Resources["Msg_DBNotOpened"]);
                db.Dispose();
            }
        }

        private void btOpenDB_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog od = new OpenFileDialog();
            od.Filter = (string)Resources["Filter_Database"];
            if (od.ShowDialog() == true)
            {
                openDB(od.FileName);
            }
        }

        /// <summary>
        /// Follows the same steps as openDB with the name chosen in a save dialog; only the error
        /// message on failure differs.
        /// </summary>
        private void createDB(string filename)
        {
            DB db = new DB();
            db.DatabaseFilename = filename;

            db.openDB();
            if (db.isOpen() == true)
            {
                // if another database is already open: close and delete it !
                if (DUdata.Instance.RemoteDatabase != null)
                    DUdata.Instance.RemoteDatabase.Dispose();

                DUdata.Instance.RemoteDatabase = db;
                
                // load treeview
                TreeObject.ClearRightStates();
                remoteView.Items.Clear();
                remoteView.Items.Add(new TreeUserGroup(db.getRoot((string)Resources["RootName"]), false));
            }
            else
            {
                Message.ShowError(layoutRootGrid, (string)Resources["Msg_DBNotCreated"]);
                db.Dispose();
            }
        }

        private void btNewDB_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog od = new SaveFileDialog();
            od.Filter = (string)Resources["Filter_Database"];
            if (od.ShowDialog() == true)
            {
                createDB(od.FileName);
            }
        }

        /// <summary>
        /// Copies from the left tree into the right database, choosing the source item with the
        /// same rules as export. A group copy creates a new group with the same name under the
        /// target group. A user copy builds a User from the source on the right database. Trainings
        /// need a target user and are copied one by one, each with its points and extra values.
        /// </summary>
        private void btCopyRight_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                object selectedItem = localView.SelectedItem;
                List<object> checkedObjects = new List<object>();
                TreeUserGroup root = (TreeUserGroup)localView.Items[0];
                getCheckedObjects(root, ref checkedObjects);
                if (selectedItem == null && checkedObjects.Count == 0)
                {
                    Message.ShowError(layoutRootGrid, (string)Resources["Msg_NoTargetSelected"]);
                    return;
                }

                if (selectedItem == null)
                    selectedItem = checkedObjects[0];  // just a browse item

                if (selectedItem is TreeUserGroup)
                {
                    UserGroup ug = (selectedItem as TreeUserGroup).Group;
                    // Groups with a negative ID are not copied.
                    if (ug == null || ug.ID < 0)  // only for sub.groups and users
                        return;

                    // The target is the right-hand group found from the right selection; with
                    // nothing selected there it is the right root.
                    UserGroup ugr = getRightTargetGroup();
                    if (ugr != null)
                    {
                        UserGroup newUgr = new UserGroup(DUdata.Instance.RemoteDatabase);
                        newUgr.create(ug.Name, ugr);
                    }
                    else
                    {
                        Message.ShowError(layoutRootGrid, (string)Resources["Msg_NoTargetSelected"]);
                        return;
                    }
                }
                else if (selectedItem is TreeUser)
                {
                    User us = (selectedItem as TreeUser).User;
                    if (us == null || !us.Valid)  // only for sub.groups and users
                        return;

                    UserGroup ugr = getRightTargetGroup();
                    if (ugr != null)
                    {
                        User usr = new User(us, DUdata.Instance.RemoteDatabase);
                        usr.create(usr.Name, ugr) ;
                    }
                    else
                    {
                        Message.ShowError(layoutRootGrid, (string)Resources["Msg_NoTargetSelected"]);
                        return;
                    }
                }
                else if (selectedItem is TreeTraining)
                {
                    // The same rule as in miExport_Click: the selected training is used alone only
                    // when no training is checked.
                    if (checkedObjects.Count == 0)
                        checkedObjects.Add(selectedItem);

                    // A group selected on the right yields no user, so copying trainings then
                    // reports that no target is selected.
                    User usr = getRightTargetUser();
                    if (usr != null)
                    {   
                        foreach (object oo in checkedObjects)
                        {
                            Training tra = (oo as TreeTraining).Training;

                            // Invalid trainings are skipped and the loop goes on with the next
                            // checked one.
                            if (tra == null || !tra.Valid)  // only for valid Trainings
                                continue;

                            // check for identital trainings 
                            List<Training> alls = usr.getTrainingData("");
                            bool alreadyExists = false;
                            foreach (Training xx in alls)
                            {
                                if (xx.CreatedUTC == tra.CreatedUTC && xx.Name == tra.Name)
                                {
                                    alreadyExists = true;
                                    break;
                                }
                            }
                            if (alreadyExists == true)
                            {
                                // Answering No skips only this training; any other answer copies
                                // it again.
                                if (Message.Question(layoutRootGrid, string.Format((string)(Application.Current.Resources["Msg_TrainingAlreadyExists"]), tra.Created.ToString("yyyy-MM-dd HH:mm:ss") + " " + tra.Name)) == Message.MessageResult.mrNo)
                                    continue;
                            }


                            // create training
                            Training newTrn = new Training(tra, DUdata.Instance.RemoteDatabase);
                            // The copy keeps the source's name and creation time and is attached
                            // to the target user. The notice is copied afterwards, then each point
                            // is rebuilt on the right database.
                            newTrn.import(newTrn.Name, newTrn.Created, usr);
                            newTrn.Notice = tra.Notice;
                            // add points
                            List<TrainingData> pts = tra.getPoints();
                            foreach (TrainingData p in pts)
                            {
                                TrainingData d = new TrainingData(p, DUdata.Instance.RemoteDatabase);
                                newTrn.addPoint(d);
                            }

                            // copy other values
                            newTrn.setContinuesValues(tra.getContinues());
                            newTrn.setCoolDownValues(tra.getCoolDownValues());

                            // When the source has IPN data, its eight fields are copied one by one
                            // and stored with updateIPN. The loop then waits for the right
                            // database's HasWork to clear before the next training.
                            if (tra.WithIPN == true)
                            {
                                newTrn.IPN.BFResult = tra.IPN.BFResult;
                                newTrn.IPN.ChainType = tra.IPN.ChainType;
                                newTrn.IPN.LastSlot = tra.IPN.LastSlot;
                                newTrn.IPN.PowerResult = tra.IPN.PowerResult;
                                newTrn.IPN.PulseResult = tra.IPN.PulseResult;
                                newTrn.IPN.RandomSeed = tra.IPN.RandomSeed;
                                newTrn.IPN.TestAfter12Weeks = tra.IPN.TestAfter12Weeks;
                                newTrn.IPN.TrainingID = tra.IPN.TrainingID;
                                newTrn.updateIPN();
                            }

                            // wait for database
                            while (DUdata.Instance.RemoteDatabase.HasWork)
                                Thread.Sleep(100);
                        }
                    }
                    else
                    {
                        Message.ShowError(layoutRootGrid, (string)Resources["Msg_NoTargetSelected"]);
                        return;
                    }
                }

                // Only the existing right tree items are refreshed; the tree is not rebuilt from
                // the database.
                remoteView.Items.Refresh();
            }
            catch (Exception ex)
            {
                Message.ShowError(layoutRootGrid, ex.Message);
            }
        }

        /// <summary>
        /// Resets all three static Right markers, then records the ID of whatever is selected on
        /// the right. Nothing selected gives the right root and group marker -1, a group gives
        /// itself, a user gives its parent group, and a training gives its user's group. The group
        /// marker stays -2 when no group was recorded.
        /// </summary>
        private UserGroup getRightTargetGroup()
        {
            TreeUserGroup.RightSelectedGroup = -2;
            TreeUser.RightSelectedUser = -1;
            TreeTraining.RightSelectedTraining = -1;

            if (DUdata.Instance.RemoteDatabase == null)
                return null;

            if (remoteView.SelectedItem == null)
            {
                TreeUserGroup.RightSelectedGroup = -1;
                return DUdata.Instance.RemoteDatabase.getRoot((string)Resources["RootName"]);
            }

            if (remoteView.SelectedItem is TreeUserGroup)
            {
                TreeUserGroup.RightSelectedGroup = (remoteView.SelectedItem as TreeUserGroup).Group.ID;
                return (remoteView.SelectedItem as TreeUserGroup).Group;
            }
            else if (remoteView.SelectedItem is TreeUser)
            {
                TreeUser.RightSelectedUser = (remoteView.SelectedItem as TreeUser).User.ID;
                return (remoteView.SelectedItem as TreeUser).User.Parent;
            }
            else if (remoteView.SelectedItem is TreeTraining)
            {
                TreeTraining.RightSelectedTraining = (remoteView.SelectedItem as TreeTraining).Training.ID;
                return (remoteView.SelectedItem as TreeTraining).Training.Parent.Parent;
            }

            return null;
        }

        /// <summary>
        /// Uses the same marker reset as getRightTargetGroup. A group selection records its ID but
        /// returns null, a user returns itself, and a training returns its owning user. Nothing
        /// selected returns null.
        /// </summary>
        private User getRightTargetUser()
        {
            TreeUserGroup.RightSelectedGroup = -2;
            TreeUser.RightSelectedUser = -1;
            TreeTraining.RightSelectedTraining = -1;

            if (DUdata.Instance.RemoteDatabase == null)
                return null;

            if (remoteView.SelectedItem == null)
                return null;
            
            if (remoteView.SelectedItem is TreeUserGroup)
            {
                TreeUserGroup.RightSelectedGroup = (remoteView.SelectedItem as TreeUserGroup).Group.ID;
                return null;
            }
            else if (remoteView.SelectedItem is TreeUser)
            {
                TreeUser.RightSelectedUser = (remoteView.SelectedItem as TreeUser).User.ID;
                return (remoteView.SelectedItem as TreeUser).User;
            }
            else if (remoteView.SelectedItem is TreeTraining)
            {
                TreeTraining.RightSelectedTraining = (remoteView.SelectedItem as TreeTraining).Training.ID;
                return (remoteView.SelectedItem as TreeTraining).Training.Parent;
            }

            return null;
        }

        /// <summary>
        /// Mirror of getRightTargetGroup for the left tree and the Left markers.
        /// </summary>
        private UserGroup getLeftTargetGroup()
        {
            TreeUserGroup.LeftSelectedGroup = -2;
            TreeUser.LeftSelectedUser = -1;
            TreeTraining.LeftSelectedTraining = -1;

            if (DUdata.Instance.LocalDatabase == null)
                return null;

            if (localView.SelectedItem == null)
            {
                TreeUserGroup.LeftSelectedGroup = -1;
                return DUdata.Instance.LocalDatabase.getRoot((string)Resources["RootName"]);
            }

            if (localView.SelectedItem is TreeUserGroup)
            {
                TreeUserGroup.LeftSelectedGroup = (localView.SelectedItem as TreeUserGroup).Group.ID;
                return (localView.SelectedItem as TreeUserGroup).Group;
            }
            else if (localView.SelectedItem is TreeUser)
            {
                TreeUser.LeftSelectedUser = (localView.SelectedItem as TreeUser).User.ID;
                return (localView.SelectedItem as TreeUser).User.Parent;
            }
            else if (localView.SelectedItem is TreeTraining)
            {
                TreeTraining.LeftSelectedTraining = (localView.SelectedItem as TreeTraining).Training.ID;
                return (localView.SelectedItem as TreeTraining).Training.Parent.Parent;
            }

            return null;
        }

        /// <summary>
        /// Mirror of getRightTargetUser for the left tree and the Left markers.
        /// </summary>
        private User getLeftTargetUser()
        {
            TreeUserGroup.LeftSelectedGroup = -2;
            TreeUser.LeftSelectedUser = -1;
            TreeTraining.LeftSelectedTraining = -1;

            if (DUdata.Instance.LocalDatabase == null)
                return null;

            if (localView.SelectedItem == null)
                return null;

            if (localView.SelectedItem is TreeUserGroup)
            {
                TreeUserGroup.LeftSelectedGroup = (localView.SelectedItem as TreeUserGroup).Group.ID;
                return null;
            }
            else if (localView.SelectedItem is TreeUser)
            {
                TreeUser.LeftSelectedUser = (localView.SelectedItem as TreeUser).User.ID;
                return (localView.SelectedItem as TreeUser).User;
            }
            else if (localView.SelectedItem is TreeTraining)
            {
                TreeTraining.LeftSelectedTraining = (localView.SelectedItem as TreeTraining).Training.ID;
                return (localView.SelectedItem as TreeTraining).Training.Parent;
            }

            return null;
        }


        /// <summary>
        /// Copies from the right tree into the local database in the same way as btCopyRight_Click,
        /// with a few differences in the branches below.
        /// </summary>
        private void btCopyLeft_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                object selectedItem = remoteView.SelectedItem;
                List<object> checkedObjects = new List<object>();
                // With no right database open the right tree has no items, so the root is read
                // only when one exists.
                if (remoteView.Items != null && remoteView.Items.Count > 0)
                {
                    TreeUserGroup root = (TreeUserGroup)remoteView.Items[0];
                    getCheckedObjects(root, ref checkedObjects);
                }
                if (selectedItem == null && checkedObjects.Count == 0)
                {
                    Message.ShowError(layoutRootGrid, (string)Resources["Msg_NoTargetSelected"]);
                    return;
                }

                if (selectedItem == null)
                    selectedItem = checkedObjects[0];  // just a browse item

                if (selectedItem is TreeUserGroup)
                {
                    UserGroup ug = (selectedItem as TreeUserGroup).Group;
                    if (ug == null || ug.ID < 0)  // only for sub.groups and users
                        return;

                    UserGroup ugr = getLeftTargetGroup();
                    if (ugr != null)
                    {
                        UserGroup newUgr = new UserGroup(DUdata.Instance.LocalDatabase);
                        newUgr.create(ug.Name, ugr);

                    }
                    else
                    {
                        // Unlike the other branches, this one reports a missing target through
                        // Message.Show.
                        Message.Show(layoutRootGrid, (string)Resources["Msg_NoTargetSelected"]);
                        return;
                    }
                }
                else if (selectedItem is TreeUser)
                {
                    User us = (selectedItem as TreeUser).User;
                    if (us == null || !us.Valid)  // only for sub.groups and users
                        return;

                    UserGroup ugr = getLeftTargetGroup();
                    if (ugr != null)
                    {
                        User usr = new User(us, DUdata.Instance.LocalDatabase);
                        usr.create(usr.Name, ugr);
                    }
                    else
                    {
                        Message.ShowError(layoutRootGrid, (string)Resources["Msg_NoTargetSelected"]);
                        return;
                    }
                }
                else if (selectedItem is TreeTraining)
                {
                    if (checkedObjects.Count == 0)
                        checkedObjects.Add(selectedItem);

                    User usr = getLeftTargetUser();
                    if (usr != null)
                    {
                        foreach (object oo in checkedObjects)
                        {
                            Training tra = (oo as TreeTraining).Training;

                            // Here an invalid training ends the whole handler, so later checked
                            // trainings are not copied and the left tree is not refreshed.
                            if (tra == null || !tra.Valid)  // only for valid Trainings
                                return;
                        

                            // check for identital trainings 
                            List<Training> alls = usr.getTrainingData("");
                            bool alreadyExists = false;
                            foreach (Training xx in alls)
                            {
                                if (xx.CreatedUTC == tra.CreatedUTC && xx.Name == tra.Name)
                                {
                                    alreadyExists = true;
                                    break;
                                }
                            }
                            if (alreadyExists == true)
                            {
                                if (Message.Question(layoutRootGrid, string.Format((string)(Application.Current.Resources["Msg_TrainingAlreadyExists"]), tra.Created.ToString("yyyy-MM-dd HH:mm:ss") + " " + tra.Name)) == Message.MessageResult.mrNo)
                                    continue;
                            }


                            // create training
                            Training newTrn = new Training(tra, DUdata.Instance.LocalDatabase);
                            newTrn.import(newTrn.Name, newTrn.Created, usr);
                            newTrn.Notice = tra.Notice;
                            // add points
                            List<TrainingData> pts = tra.getPoints();
                            foreach (TrainingData p in pts)
                            {
                                TrainingData d = new TrainingData(p, DUdata.Instance.LocalDatabase);
                                newTrn.addPoint(d);
                            }

                            // copy other values
                            newTrn.setContinuesValues(tra.getContinues());
                            newTrn.setCoolDownValues(tra.getCoolDownValues());

                            if (tra.WithIPN == true)
                            {
                                newTrn.IPN.BFResult = tra.IPN.BFResult;
                                newTrn.IPN.ChainType = tra.IPN.ChainType;
                                newTrn.IPN.LastSlot = tra.IPN.LastSlot;
                                newTrn.IPN.PowerResult = tra.IPN.PowerResult;
                                newTrn.IPN.PulseResult = tra.IPN.PulseResult;
                                newTrn.IPN.RandomSeed = tra.IPN.RandomSeed;
                                newTrn.IPN.TestAfter12Weeks = tra.IPN.TestAfter12Weeks;
                                newTrn.IPN.TrainingID = tra.IPN.TrainingID;
                                newTrn.updateIPN();

                            }

                            // wait for database
                            while (DUdata.Instance.LocalDatabase.HasWork)
                                Thread.Sleep(100);
                        }
                    }
                    else
                    {
                        Message.ShowError(layoutRootGrid, (string)Resources["Msg_NoTargetSelected"]);
                        return;
                    }
                }

                localView.Items.Refresh();
            }
            catch (Exception ex)
            {
                Message.ShowError(layoutRootGrid, ex.Message);
            }
        }


        /// <summary>
        /// Queued on the UI thread after doImport. It ignores its argument and rebuilds the right
        /// tree from whatever RemoteDatabase holds now.
        /// </summary>
        internal void finalizeImport(bool result)
        {
            TreeObject.ClearRightStates();
            remoteView.Items.Clear();
            remoteView.Items.Add(new TreeUserGroup(DUdata.Instance.RemoteDatabase.getRoot((string)Resources["RootName"]), false));
        }
        private void btImport_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog od = new OpenFileDialog();
            // The first filter is the combined XML-or-zip one. doImport tells the two formats
            // apart by the ".xml" extension.
            od.Filter = (string)Resources["Filter_XMLplusZIP"] + "|" + (string)Resources["Filter_XMLZIP"] + "|" + (string)Resources["Filter_XML"];
            if (od.ShowDialog() == true)
            {
                string msg = (string)Resources["Waiting_Import"];
                doBackgroundAction(msg, new StringParamDelegate(doImport), new object[] { od.FileName }, finalizeImport);
            }
        }

        private void miCreateBackup_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog od = new SaveFileDialog();
            // The suggested name embeds today's date in yyyyMMdd form.
            od.FileName = @"Backup_" + DateTime.Now.ToString("yyyyMMdd") + ".garvatro.zip";
            od.Filter = (string)Resources["Filter_Backup"];
            if (od.ShowDialog() == true)
            {
                string msg = (string)Resources["Waiting_CreateBackup"];
                // The backup runs on the worker thread with the file name as its only argument. No
                // finishing callback is given, so only hideWaiting follows it.
                doBackgroundAction(msg, new StringParamDelegate(DUdata.Instance.doCreateBackup), new object[] { od.FileName });
            }
        }

        /// <summary>
        /// Rebuilds the left tree after a restore, whatever the restore returned.
        /// </summary>
        internal void finalizeRestore(bool result)
        {
            TreeObject.ClearLeftStates();
            loadLocalTree();
        }
        private void miRestore_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog od = new OpenFileDialog();
            od.Filter = (string)Resources["Filter_Backup"];
            if (od.ShowDialog() == true)
            {
                string msg = (string)Resources["Waiting_RestoreBackup"];
                doBackgroundAction(msg, new StringParamDelegate(DUdata.Instance.doRestore), new object[] { od.FileName }, finalizeRestore);
            }
        }

        private void onCloseInfo(object sender, EventArgs e)
        {
            tcMain.IsEnabled = true;
            layoutRootGrid.Children.Remove((Info)sender);
        }
        /// <summary>
        /// Same overlay pattern as the update control: the tabs stay disabled until onCloseInfo
        /// removes the control.
        /// </summary>
        private void btInfo_Click(object sender, RoutedEventArgs e)
        {
            Info inf = new Info();
            inf.CloseControl = onCloseInfo;
            layoutRootGrid.Children.Add(inf);
            tcMain.IsEnabled = false;
        }

        /// <summary>
        /// Adds DirectoryInfo items for OnlineCourses and then UserCourses under DataRoot, each
        /// only if the folder exists. The trailing backslash is kept in FullName, which
        /// loadTrackList compares against.
        /// </summary>
        private void loadCourseTree()
        {
            tvFolders.Items.Clear();

            DirectoryInfo di = new DirectoryInfo(Path.Combine(DUdata.Instance.DataRoot, "OnlineCourses\\"));
            if (di.Exists == true)
                tvFolders.Items.Add(di);

            di = new DirectoryInfo(Path.Combine(DUdata.Instance.DataRoot, "UserCourses\\"));
            if (di.Exists == true)
                tvFolders.Items.Add(di);
        }

        private void tvFolders_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Selection changes during window setup are ignored; after that, each change reloads
            // the track list.
            if (this.IsLoaded == false)
                return;

            loadTrackList();
        }

        /// <summary>
        /// Runs on the worker thread. Every *.krs file gives one Course, in the order GetFiles
        /// returns them.
        /// </summary>
        internal void doLoadTrackList(DirectoryInfo di)
        {
            trackList.Clear();
            foreach (FileInfo fi in di.GetFiles("*.krs"))
            {
                Course track = null;

                // maybe course will not load correct :-(
                try
                {
                    track = CourseLoader.loadPathFromFile(fi.FullName);
                }
                catch (Exception)
                {
                    // do nothing, a new course will be created later on
                }
                
				// A file that failed to load or returned null still appears in the list, as an
				// empty course named after the file, extension included.
				if (track == null)
                {
                    // create an empty course
                    track = new Course();
                    track.Filename = fi.FullName;
                    track.Name = fi.Name;
                }

                trackList.Add(track);
            }
        }

        /// <summary>
        /// Runs on the UI thread after doLoadTrackList and appends the loaded courses to lvTracks,
        /// which loadTrackList cleared before the job started.
        /// </summary>
        internal void finalLoadTrackList(bool result)
        {
            foreach (Course c in trackList)
            {
                lvTracks.Items.Add(c);
            }
        }


        /// <summary>
        /// Both folder menu items are disabled first and enabled only for a folder whose full path
        /// differs, ignoring case, from DataRoot\UserCourses\. The course list is cleared here and
        /// filled on the worker thread. Exceptions are swallowed, leaving the menu items disabled.
        /// </summary>
        private void loadTrackList()
        {
            miDeleteDirectory.IsEnabled = false;
            miImportTrack.IsEnabled = false;
            try
            {
                if (tvFolders.SelectedItem == null || !(tvFolders.SelectedItem is DirectoryInfo))
                    return;

                lvTracks.Items.Clear();
                DirectoryInfo di = tvFolders.SelectedItem as DirectoryInfo;
                if (di.FullName.ToLower() != Path.Combine(DUdata.Instance.DataRoot, "UserCourses\\").ToLower())
                {
                    miDeleteDirectory.IsEnabled = true;
                    miImportTrack.IsEnabled = true;
                }

                string msg = (string)Resources["Waiting_TrackList"];
                doBackgroundAction(msg, new DirectoryInfoDelegate(doLoadTrackList), new object[] { di }, finalLoadTrackList);

            }
            catch (Exception)
            {
            }
        }

        private void miDeleteDirectory_Click(object sender, RoutedEventArgs e)
        {
            DirectoryInfo di = tvFolders.SelectedItem as DirectoryInfo;
            // After confirmation the folder is deleted with everything inside it; a failure is
            // shown, and the folder tree is refreshed either way.
            if (Message.Question(layoutRootGrid, string.Format((string)Resources["Msg_WantToDeleteDirectory"], di.Name)) == Message.MessageResult.mrYes)
            {
                try
                {
                    di.Delete(true);
                }
                catch (Exception ex)
                {
                    Message.Show(layoutRootGrid, ex.Message);
                }
                tvFolders.Items.Refresh();
            }
        }

        private void miDeleteTrack_Click(object sender, RoutedEventArgs e)
        {
            bool delete = false;
            // Exactly one selected course gives a question with its name; any other count gives a
            // question with the number of selected courses.
            if (lvTracks.SelectedItems.OfType<Course>().Count() == 1)
            {
                Course tr = lvTracks.SelectedItems[0] as Course;
                if (Message.Question(layoutRootGrid, String.Format((string)Resources["Msg_WantToDeleteTrack"], tr.Name)) == Message.MessageResult.mrYes)
                    delete = true;
            }
            else
            {
                if (Message.Question(layoutRootGrid, string.Format((string)Resources["Msg_WantToDeleteTracks"], lvTracks.SelectedItems.OfType<Course>().Count())) == Message.MessageResult.mrYes)
                    delete = true;
            }

            if (delete == true)
            {
                // Each file is deleted separately, so one failure shows its message and the loop
                // goes on; the list is reloaded afterwards.
                foreach (Course t in lvTracks.SelectedItems.OfType<Course>())
                {
                    try
                    {
                        File.Delete(t.Filename);
                    }
                    catch (Exception ex)
                    {
                        Message.ShowError(layoutRootGrid, ex.Message);
                    }
                }
                loadTrackList();
            }
        }

        private void miExportTrack_Click(object sender, RoutedEventArgs e)
        {
            // Takes the first selected course; lvTracks_SelectionChanged enables this item only
            // when exactly one course is selected. The course file is copied to the chosen path,
            // overwriting an existing file.
            Course tr = lvTracks.SelectedItems.OfType<Course>().First();
            SaveFileDialog sd = new SaveFileDialog();
            sd.Filter = (string)Resources["Filter_TrackFile"];
            sd.FileName = tr.Name + ".krs";
            if (sd.ShowDialog() == true)
            {
                try
                {
                    File.Copy(tr.Filename, sd.FileName, true);
                }
                catch (Exception ex)
                {
                    Message.ShowError(layoutRootGrid, ex.Message);
                }
            }
        }

        private void lvTracks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded == false)
                return;

            // Export needs exactly one selected item, while delete needs at least one.
            miExportTrack.IsEnabled = false;
            miDeleteTrack.IsEnabled = false;
            if (lvTracks.SelectedItems.Count > 0)
            {
                if (lvTracks.SelectedItems.Count == 1)
                {
                    miExportTrack.IsEnabled = true;
                }
                miDeleteTrack.IsEnabled = true;
            }
        }

        private void miImportTrack_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog od = new OpenFileDialog();
            od.Filter = (string)Resources["Filter_TrackFile"];

            if (od.ShowDialog() == true)
            {
                try
                {
                    DirectoryInfo di = tvFolders.SelectedItem as DirectoryInfo;
                    FileInfo fi = new FileInfo(od.FileName);
                    // The chosen file is copied into the selected folder under its own name,
                    // overwriting a file with that name, and the list is reloaded. loadTrackList
                    // enables this item only for folders other than UserCourses.
                    File.Copy(od.FileName, Path.Combine(di.FullName, fi.Name), true);
                    loadTrackList();
                }
                catch (Exception ex)
                {
                    Message.ShowError(layoutRootGrid, ex.Message);
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops a download that the update control may still be running when the window
            // closes.
            if (updateControl != null)
                updateControl.AbortDownload();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // startup runs after the window content is first rendered, and the flag keeps later
            // ContentRendered events from running it again.
            if (renderedFirstTime == false)
            {
                startup();
                renderedFirstTime = true;
            }
        }

        private void onCloseHelp(object sender, EventArgs e)
        {
            tcMain.IsEnabled = true;
            layoutRootGrid.Children.Remove((HelpView)sender);
        }
        /// <summary>
        /// Same overlay pattern: the tabs stay disabled until onCloseHelp removes the help view.
        /// </summary>
        private void btHelp_Click(object sender, RoutedEventArgs e)
        {
            HelpView hw = new HelpView();
            hw.CloseControl = onCloseHelp;
            layoutRootGrid.Children.Add(hw);
            tcMain.IsEnabled = false;
        }

        private void miDeleteCourseIndex_Click(object sender, RoutedEventArgs e)
        {
            // Each of these three maintenance actions asks first and then runs directly on the UI
            // thread against the local database.
            if (Message.Question(layoutRootGrid, (string)Application.Current.Resources["Msg_DeleteCourseCache"]) == Message.MessageResult.mrYes)
                DUdata.Instance.LocalDatabase.clearTrackIndex();
        }

        private void miDeleteTrainingStatistik_Click(object sender, RoutedEventArgs e)
        {
            if (Message.Question(layoutRootGrid, (string)Application.Current.Resources["Msg_DeleteTrainingStats"]) == Message.MessageResult.mrYes)
                DUdata.Instance.LocalDatabase.clearTrainingStats();
        }

        private void miDeleteSyncStatus_Click(object sender, RoutedEventArgs e)
        {
            if (Message.Question(layoutRootGrid, (string)Application.Current.Resources["Msg_DeleteSyncStatus"]) == Message.MessageResult.mrYes)
                DUdata.Instance.LocalDatabase.clearSyncStatus();
        }

        private void cbDataSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void onCloseScheduler(object sender, EventArgs e)
        {
            tcMain.IsEnabled = true;
            layoutRootGrid.Children.Remove((BackupScheduler)sender);
        }
        /// <summary>
        /// Same overlay pattern for the backup scheduler, closed through onCloseScheduler.
        /// </summary>
        private void miScheduleBackup_Click(object sender, RoutedEventArgs e)
        {
            BackupScheduler bs = new BackupScheduler();
            bs.CloseControl = onCloseScheduler;
            layoutRootGrid.Children.Add(bs);
            tcMain.IsEnabled = false;
        }

        /// <summary>
        /// Only trainings are deleted. A selected group or user is checked but leads to no action.
        /// After confirmation each valid training is deleted from the local database, and the left
        /// tree is rebuilt rather than refreshed.
        /// </summary>
        private void miDeleteTrainingLeft_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                object selectedItem = localView.SelectedItem;
                List<object> checkedObjects = new List<object>();
                TreeUserGroup root = (TreeUserGroup)localView.Items[0];
                getCheckedObjects(root, ref checkedObjects);
  

                if (selectedItem == null && checkedObjects.Count == 0)
                {
                    Message.ShowError(layoutRootGrid, (string)Resources["Msg_NoTargetSelected"]);
                    return;
                }

                if (selectedItem == null)
                    selectedItem = checkedObjects[0];  // just a browse item

                if (selectedItem is TreeUserGroup)
                {
                    UserGroup ug = (selectedItem as TreeUserGroup).Group;
                    if (ug == null || ug.ID < 0)  // only for sub.groups and users
                        return;
                 }
                else if (selectedItem is TreeUser)
                {
                    User us = (selectedItem as TreeUser).User;
                    if (us == null || !us.Valid)  // only for sub.groups and users
                        return;
                }
                else if (selectedItem is TreeTraining)
                {

                    if (checkedObjects.Count == 0)
                        checkedObjects.Add(selectedItem);

                    string msgs = "";
                    // One training is named in the question, while several are given as a count.
                    if (checkedObjects.Count == 1)
                    {
                        TreeTraining ct = checkedObjects[0] as TreeTraining;
                        msgs = string.Format((string)Application.Current.Resources["Msg_DeleteTrainingSingle"], ct.Name);
                    }
                    else
                        msgs = string.Format((string)Application.Current.Resources["Msg_DeleteTrainingMultiple"], checkedObjects.Count);

                    if (Message.Question(layoutRootGrid, msgs) == Message.MessageResult.mrYes)
                    {
                        foreach (object oo in checkedObjects)
                        {
                            Training tra = (oo as TreeTraining).Training;

                            if (tra == null || !tra.Valid)  // only for valid Trainings
                                continue;

                            DUdata.Instance.LocalDatabase.deleteTraining(tra);
                        }

                        TreeObject.ClearLeftStates();
                        loadLocalTree();
                    }
                }
            }
            catch (Exception ex)
            {
                Message.ShowError(layoutRootGrid, ex.Message);
            }
        }

        /// <summary>
        /// Mirror of miDeleteTrainingLeft_Click for the right database. It reads the right root
        /// without checking that the tree has items, so with no right database open the catch below
        /// shows the error.
        /// </summary>
        private void miDeleteTrainingRight_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                object selectedItem = remoteView.SelectedItem;
                List<object> checkedObjects = new List<object>();
                TreeUserGroup root = (TreeUserGroup)remoteView.Items[0];
                getCheckedObjects(root, ref checkedObjects);


                if (selectedItem == null && checkedObjects.Count == 0)
                {
                    Message.ShowError(layoutRootGrid, (string)Resources["Msg_NoTargetSelected"]);
                    return;
                }

                if (selectedItem == null)
                    selectedItem = checkedObjects[0];  // just a browse item

                if (selectedItem is TreeUserGroup)
                {
                    UserGroup ug = (selectedItem as TreeUserGroup).Group;
                    if (ug == null || ug.ID < 0)  // only for sub.groups and users
                        return;
                }
                else if (selectedItem is TreeUser)
                {
                    User us = (selectedItem as TreeUser).User;
                    if (us == null || !us.Valid)  // only for sub.groups and users
                        return;
                }
                else if (selectedItem is TreeTraining)
                {

                    if (checkedObjects.Count == 0)
                        checkedObjects.Add(selectedItem);

                    string msgs = "";
                    if (checkedObjects.Count == 1)
                    {
                        TreeTraining ct = checkedObjects[0] as TreeTraining;
                        msgs = string.Format((string)Application.Current.Resources["Msg_DeleteTrainingSingle"], ct.Name);
                    }
                    else
                        msgs = string.Format((string)Application.Current.Resources["Msg_DeleteTrainingMultiple"], checkedObjects.Count);

                    if (Message.Question(layoutRootGrid, msgs) == Message.MessageResult.mrYes)
                    {
                        foreach (object oo in checkedObjects)
                        {
                            Training tra = (oo as TreeTraining).Training;

                            if (tra == null || !tra.Valid)  // only for valid Trainings
                                continue;

                            DUdata.Instance.RemoteDatabase.deleteTraining(tra);
                        }

                        TreeObject.ClearRightStates();
                        remoteView.Items.Clear();
                        remoteView.Items.Add(new TreeUserGroup(DUdata.Instance.RemoteDatabase.getRoot((string)Resources["RootName"]), false));
                    }
                }
            }
            catch (Exception ex)
            {
                Message.ShowError(layoutRootGrid, ex.Message);
            }
        }

        /// <summary>
        /// The repair runs on the worker thread with no arguments. Its bool result goes to
        /// RepairFinished, which reports failure on the UI thread.
        /// </summary>
        private void miRepairDB_Click(object sender, RoutedEventArgs e)
        {
            doBackgroundAction((string)(Application.Current.Resources["Waiting_Repair"]), new RepairDelegate(DoRepairDB), null, RepairFinished);
        }

        private bool DoRepairDB()
        {
            return DUdata.Instance.LocalDatabase.repairDatabase();
        }

        private void RepairFinished(bool result)
        {
            if (result == false)
                Message.ShowError(layoutRootGrid, (string)Application.Current.Resources["Msg_RepairFailed"]);
        }
    }
}
