/*
 * Offers an available update and, if the user accepts, downloads and opens it. The host supplies
 * the Updater, calls setMessage and subscribes to CloseControl. Pressing Yes attaches the
 * completion, progress and error callbacks to the updater and starts a download into the user's
 * Personal folder, showing a progress bar. On completion the downloaded file is opened through the
 * shell and the application shuts down. No, or a download error, raises CloseControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace FenvaRio
{
    /// <summary>
    /// Interaction logic for Update.xaml
    /// </summary>
    public partial class Update : UserControl
    {
        public EventHandler CloseControl;
        /// <summary>
        /// Supplied by the constructor. Its callbacks are attached only in btYes_Click, so progress
        /// and completion are only reported after Yes.
        /// </summary>
        private PELLERIX.Common.Updater _updater;

        public Update(PELLERIX.Common.Updater updater)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(Application.Current.Resources);

            Loaded += new RoutedEventHandler(onLoaded);
            _updater = updater;
        }
        //----------------------------------
        //	Sets focus to yes button on loaded
        //----------------------------------
        private void onLoaded(object sender, RoutedEventArgs e)
        {
            btYes.Focus();
        }
        //----------------------------------
        //	Sets the message and info link
        //----------------------------------
        public void setMessage(string msg, string infoUrl)
        {
            //---------------------------------
            //	Set text
            //--------------------------------
            lbMessage.Text = msg;

            //--------------------------------
            //	Set link url
            //-------------------------------
            linkInfoPage.NavigateUri = new Uri(infoUrl);
        }
        //------------------------------
        //	Download completed handler
        //------------------------------
        private void onUpdateDownloaded(object sender, EventArgs e)
        {
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            // Start the process
            proc.StartInfo.FileName = _updater.DownloadedFile;
            // Shell execution with the open verb hands the file to whatever program is associated
            // with it. The application then shuts down at once, without waiting for that process.
            proc.StartInfo.UseShellExecute = true;
            proc.StartInfo.Verb = "open";
            proc.Start();

            Application.Current.Shutdown();
            
        }
        //-------------------------
        //	Downloading error
        //-------------------------
        private void onDownloadError(Exception ex)
        {
            // The error appears in a standard MessageBox owned by the main window rather than a
            // Message overlay, and then the host is asked to close the control.
            MessageBox.Show(Application.Current.MainWindow,ex.Message);
            if (CloseControl != null)
                CloseControl(this, null);
        }
        //-------------------------------------
        //	Set progress bar progress
        //------------------------------------
        private void onDownloadProgress(int p)
        {
            // The cast to double avoids integer division, which would stay 0 until p reached
            // TotalBytes. For example, 512 of 2048 bytes gives 25.
            pbDownload.Value = ((double)p / _updater.TotalBytes) * 100;
        }
        //-----------------------------
        //	Start downloading
        //---------------------------
        private void btYes_Click(object sender, RoutedEventArgs e)
        {
            lbMessage.Text = (string)Resources["Msg_DownloadingUpdate"];
            btYes.Visibility = Visibility.Collapsed;
            btNo.Visibility = Visibility.Collapsed;
            pbDownload.Visibility = Visibility.Visible;
            // Hidden, unlike Collapsed, keeps the link's space in the layout so the dialog does
            // not change size.
            lbInfoLink.Visibility = Visibility.Hidden;
            _updater.DownloadCompleted = new EventHandler(onUpdateDownloaded);
            _updater.ProgressEvent = new PELLERIX.Common.Updater.DownloadProgress(onDownloadProgress);
            _updater.DownloadErrorEvent = new PELLERIX.Common.Updater.DownloadError(onDownloadError);
            // The Personal special folder is the user's Documents folder, which is where the file
            // is saved.
            _updater.downloadUpdate(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
        }
        //-------------------------
        //	Closew dialog
        //-------------------------
        private void btNo_Click(object sender, RoutedEventArgs e)
        {
            if (CloseControl != null)
                CloseControl(this, null);
        }
        //-------------------------------
        //	Abort current download
        //------------------------------
        public void AbortDownload()
        {
            // Public so the host can stop a running download, for example when it closes this
            // control.
            _updater.abortDownload();
        }
        //-----------------------
        //	Request info page
        //------------------ -----
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the info page with the shell's default handler. Marking the event handled
            // stops the Hyperlink from also trying to navigate.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
