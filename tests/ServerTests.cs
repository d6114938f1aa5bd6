using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using FenvaRio.ErrorReport;
using PELLERIX.Common;
using Stubs;
using Xunit;

namespace Tests
{
    public class ServerTests : IDisposable
    {
        private const string App = "3f6b1c52-8d0e-4a57-9c21-7e4d2b9a6f10";
        private readonly string folder = Path.Combine(Path.GetTempPath(), "srv" + Guid.NewGuid().ToString("N"));
        private readonly string prefix;

        public ServerTests()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            prefix = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            Directory.CreateDirectory(Path.Combine(folder, App, "1.5.0.0"));
            Directory.CreateDirectory(Path.Combine(folder, App, "1.10.0.0"));
            File.WriteAllBytes(Path.Combine(folder, App, "1.5.0.0", "setup.exe"), new byte[10]);
            File.WriteAllBytes(Path.Combine(folder, App, "1.10.0.0", "setup.exe"), new byte[200000]);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private Updater check(string version, out bool found)
        {
            Updater updater = new Updater(App, version) { ServerURL = prefix };
            ManualResetEvent done = new ManualResetEvent(false);
            updater.UpdateFound = (s, e) => done.Set();
            updater.checkForUpdate();
            found = done.WaitOne(3000);
            return updater;
        }

        [Fact]
        public void UpdaterFindsAndDownloadsANewerRelease()
        {
            bool found;
            Updater updater;
            using (new UpdateServer(prefix, folder))
            {
                updater = check("1.4.4.0", out found);
                Assert.True(found);
                Assert.Equal(new Version(1, 10, 0, 0), updater.UpdateInfo.UpdateVersion);
                Assert.Equal(prefix + "info/" + App + "/1.10.0.0", updater.UpdateInfo.UpdateInfoURL);

                List<int> progress = new List<int>();
                ManualResetEvent done = new ManualResetEvent(false);
                updater.ProgressEvent = p => { lock (progress) progress.Add(p); };
                updater.DownloadCompleted = (s, e) => done.Set();
                updater.downloadUpdate(folder);
                Assert.True(done.WaitOne(5000));
                Assert.Equal(200000, new FileInfo(updater.DownloadedFile).Length);
                Assert.Equal(200000, updater.TotalBytes);
                Thread.Sleep(100);
                lock (progress) Assert.Contains(200000, progress);

                check("1.10.0.0", out found);
                Assert.False(found);
            }

            Exception error = null;
            ManualResetEvent failed = new ManualResetEvent(false);
            updater.DownloadErrorEvent = e => { error = e; failed.Set(); };
            updater.downloadUpdate(folder);
            Assert.True(failed.WaitOne(5000));
            Assert.IsType<WebException>(error);
            check("1.4.4.0", out found);
            Assert.False(found);
        }

        [Fact]
        public void ReportServiceDeliversTheReport()
        {
            using (new ReportServer(prefix, Path.Combine(folder, "reports")))
            {
                ReportService service = new ReportService { Url = prefix + "report.asmx" };
                Report report = new Report
                {
                    Application = new AppInfo { Name = "GARVATRO Database Utility", Version = "1.4.4.0" },
                    ProblemDate = new DateTime(2017, 1, 2),
                    Environment = new EnvironmentInfo { CPUCount = 4, MachineName = "pc" },
                    Exception = new ExceptionInfo { Message = "boom", Data = new[] { new ExceptionData { Key = "k", Value = "v" } } }
                };
                Assert.Equal("1", service.reportProblem(report));
                Assert.Equal("2", service.reportProblem(report));

                XmlDocument stored = new XmlDocument();
                stored.Load(Path.Combine(folder, "reports", "report-2.xml"));
                Assert.Equal("boom", stored.DocumentElement["Exception"]["Message"].InnerText);
                Assert.Equal("4", stored.DocumentElement["Environment"]["CPUCount"].InnerText);
            }
        }
    }
}
