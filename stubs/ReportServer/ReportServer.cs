// STAND-IN: a small working crash report endpoint in place of the support site's report service,
// which can't be had here. It takes the SOAP 1.1 call reportProblem that FenvaRio's
// ErrorReport.ReportService sends, stores each report it receives as report-N.xml in its folder,
// and answers with N, the number it filed the report under.
// usage: ReportServer.exe <report folder> [prefix, default http://127.0.0.1:8732/]
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace Stubs
{
    public class ReportServer : HttpStub
    {
        private const string Namespace = "http://www.support.example/ErrorReport";
        private readonly string folder;
        private int count;

        public ReportServer(string prefix, string reportFolder) : base(prefix)
        {
            folder = reportFolder;
            Directory.CreateDirectory(folder);
            // Numbers on from the reports stored before a restart.
            foreach (string file in Directory.GetFiles(folder, "report-*.xml"))
            {
                int id;
                if (int.TryParse(Path.GetFileNameWithoutExtension(file).Substring("report-".Length), out id) && id > count)
                {
                    count = id;
                }
            }
            start();
        }

        public static void Main(string[] args)
        {
            using (new ReportServer(args.Length > 1 ? args[1] : "http://127.0.0.1:8732/", args[0]))
            {
                Console.WriteLine("report server running; Enter stops it");
                Console.ReadLine();
            }
        }

        protected override void fail(HttpListenerContext context, Exception e)
        {
            reply(context, 500, "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + System.Security.SecurityElement.Escape(e.Message) + "</faultstring></soap:Fault>");
        }

        protected override void answer(HttpListenerContext context)
        {
            XmlDocument request = new XmlDocument();
            request.XmlResolver = null;
            request.Load(context.Request.InputStream);
            XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
            ns.AddNamespace("e", Namespace);
            XmlElement report = (XmlElement)request.SelectSingleNode("//e:reportProblem/e:report", ns);
            if (report == null)
            {
                throw new InvalidOperationException("no reportProblem call");
            }
            int id = Interlocked.Increment(ref count);
            XmlDocument stored = new XmlDocument();
            stored.AppendChild(stored.ImportNode(report, true));
            stored.Save(Path.Combine(folder, "report-" + id + ".xml"));
            reply(context, 200, "<reportProblemResponse xmlns=\"" + Namespace + "\"><reportProblemResult>" + id + "</reportProblemResult></reportProblemResponse>");
        }

        private static void reply(HttpListenerContext context, int status, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + body + "</soap:Body></soap:Envelope>");
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
