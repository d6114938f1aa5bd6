using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;

namespace PELLERIX.Common
{
    /// <summary>
    /// The latest release of an application as the update server names it.
    /// </summary>
    public class UpdateInfo
    {
        public Version UpdateVersion { get; set; }
        public string UpdateInfoURL { get; set; }
        public string DownloadURL { get; set; }
    }

    /// <summary>
    /// Asks the update server (the setting UpdateServer of the program's config file) for the latest
    /// release of an application and downloads it. Server: GET latest?app=GUID answers
    /// &lt;Release Version=".." InfoURL=".." Download=".."/&gt; or 404 when it holds no release.
    /// The callbacks are raised on the thread that created the Updater.
    /// </summary>
    public class Updater
    {
        public delegate void DownloadProgress(int bytesReceived);
        public delegate void DownloadError(Exception error);

        public EventHandler UpdateFound;
        public EventHandler DownloadCompleted;
        public DownloadProgress ProgressEvent;
        public DownloadError DownloadErrorEvent;

        private readonly string appGuid;
        private readonly Version appVersion;
        private readonly SynchronizationContext context;
        private WebClient download;

        public Updater(string appGuid, string appVersion)
        {
            this.appGuid = appGuid;
            this.appVersion = new Version(appVersion);
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            ServerURL = ConfigurationManager.AppSettings["UpdateServer"];
        }

        public string ServerURL { get; set; }
        public UpdateInfo UpdateInfo { get; private set; }
        public string DownloadedFile { get; private set; }
        public long TotalBytes { get; private set; }

        /// <summary>
        /// Asks in the background; UpdateFound follows only for a release newer than this version.
        /// Without a server or an answer nothing is found.
        /// </summary>
        public void checkForUpdate()
        {
            if (string.IsNullOrEmpty(ServerURL))
            {
                return;
            }
            WebClient client = new WebClient();
            client.DownloadStringCompleted += (s, e) =>
            {
                client.Dispose();
                if (e.Error != null)
                {
                    return;
                }
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(e.Result);
                UpdateInfo info = new UpdateInfo
                {
                    UpdateVersion = new Version(doc.DocumentElement.GetAttribute("Version")),
                    UpdateInfoURL = new Uri(new Uri(ServerURL), doc.DocumentElement.GetAttribute("InfoURL")).AbsoluteUri,
                    DownloadURL = new Uri(new Uri(ServerURL), doc.DocumentElement.GetAttribute("Download")).AbsoluteUri
                };
                if (info.UpdateVersion > appVersion)
                {
                    UpdateInfo = info;
                    raise(() => UpdateFound?.Invoke(this, EventArgs.Empty));
                }
            };
            client.DownloadStringAsync(new Uri(new Uri(ServerURL), "latest?app=" + Uri.EscapeDataString(appGuid)));
        }

        /// <summary>
        /// Downloads the found release into folder, reporting the bytes received so far.
        /// </summary>
        public void downloadUpdate(string folder)
        {
            string file = Path.Combine(folder, Path.GetFileName(new Uri(UpdateInfo.DownloadURL).LocalPath));
            download = new WebClient();
            download.DownloadProgressChanged += (s, e) =>
            {
                TotalBytes = e.TotalBytesToReceive;
                raise(() => ProgressEvent?.Invoke((int)e.BytesReceived));
            };
            download.DownloadFileCompleted += (s, e) =>
            {
                download.Dispose();
                if (e.Cancelled)
                {
                    File.Delete(file);
                }
                else if (e.Error != null)
                {
                    File.Delete(file);
                    raise(() => DownloadErrorEvent?.Invoke(e.Error));
                }
                else
                {
                    DownloadedFile = file;
                    raise(() => DownloadCompleted?.Invoke(this, EventArgs.Empty));
                }
            };
            download.DownloadFileAsync(new Uri(UpdateInfo.DownloadURL), file);
        }

        public void abortDownload()
        {
            download?.CancelAsync();
        }

        private void raise(Action callback)
        {
            context.Post(_ => callback(), null);
        }
    }
}
