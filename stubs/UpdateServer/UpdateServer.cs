// STAND-IN: a small working update server in place of the product's own, which can't be had here.
// It answers PELLERIX.Common.Updater from the releases it holds: a folder <releases>/<app guid>/<version>/
// holding the release's file (and optionally info.txt, the page behind InfoURL).
//   GET latest?app=GUID          -> <Release Version=".." InfoURL=".." Download=".."/>, 404 without a release
//   GET info/GUID/VERSION        -> the release's info text
//   GET download/GUID/VERSION/F  -> the file
// usage: UpdateServer.exe <releases folder> [prefix, default http://127.0.0.1:8731/]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class UpdateServer : HttpStub
    {
        private readonly string releases;

        public UpdateServer(string prefix, string releaseFolder) : base(prefix)
        {
            releases = releaseFolder;
            start();
        }

        public static void Main(string[] args)
        {
            using (new UpdateServer(args.Length > 1 ? args[1] : "http://127.0.0.1:8731/", args[0]))
            {
                Console.WriteLine("update server running; Enter stops it");
                Console.ReadLine();
            }
        }

        protected override void answer(HttpListenerContext context)
        {
            string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (path.Any(p => p == ".." || p.Contains('\\')))
            {
                context.Response.StatusCode = 400;
                return;
            }
            if (path[0] == "latest")
            {
                string app = context.Request.QueryString["app"] ?? "";
                DirectoryInfo dir = new DirectoryInfo(Path.Combine(releases, app));
                Version version;
                DirectoryInfo latest = dir.Exists && app.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && app != ".." ? dir.GetDirectories()
                    .Where(d => Version.TryParse(d.Name, out version)).OrderBy(d => Version.Parse(d.Name)).LastOrDefault() : null;
                FileInfo file = latest?.GetFiles().FirstOrDefault(f => f.Name != "info.txt");
                if (file == null)
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                send(context, "text/xml", Encoding.UTF8.GetBytes(string.Format("<Release Version=\"{0}\" InfoURL=\"info/{1}/{0}\" Download=\"download/{1}/{0}/{2}\"/>",
                    SecurityElement.Escape(latest.Name), SecurityElement.Escape(Uri.EscapeDataString(app)), SecurityElement.Escape(Uri.EscapeDataString(file.Name)))));
            }
            else if (path[0] == "info" && path.Length == 3)
            {
                string info = Path.Combine(releases, path[1], path[2], "info.txt");
                send(context, "text/plain", File.Exists(info) ? File.ReadAllBytes(info) : Encoding.UTF8.GetBytes("Release " + path[2]));
            }
            else if (path[0] == "download" && path.Length == 4 && File.Exists(Path.Combine(releases, path[1], path[2], path[3])))
            {
                send(context, "application/octet-stream", File.ReadAllBytes(Path.Combine(releases, path[1], path[2], path[3])));
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        private static void send(HttpListenerContext context, string type, byte[] body)
        {
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
