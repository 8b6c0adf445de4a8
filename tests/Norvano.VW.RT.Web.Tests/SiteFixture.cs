using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Norvano.VW.RT.Web.Tests
{
    /// <summary>
    /// Starts the site with the README's start command (start.sh, on test ports) once for the
    /// tests of the "site" collection, and stops it by its process ids afterwards.
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        public static readonly string Root = FindRoot();
        public readonly string Url;

        public SiteFixture()
        {
            string output = Run("");
            string[] lines = output.Trim().Split('\n');
            Url = lines[lines.Length - 1].Trim();
            Assert.StartsWith("http://127.0.0.1:", Url);
        }

        public void Dispose()
        {
            Run("stop");
        }

        private static string Run(string argument)
        {
            ProcessStartInfo start = new ProcessStartInfo("bash", "start.sh " + argument)
            {
                WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true
            };
            start.EnvironmentVariables["PORT"] = Environment.GetEnvironmentVariable("TEST_PORT") ?? "18080";
            start.EnvironmentVariables["FASTCGI_PORT"] = Environment.GetEnvironmentVariable("TEST_FASTCGI_PORT") ?? "19000";
            start.EnvironmentVariables["RUN"] = Path.Combine(Root, "run", "test");
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, output);
                return output;
            }
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "start.sh")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }

    /// <summary>
    /// One browser session against the site: keeps the session cookie and sends requests the way
    /// the client does (query string, with the &lt;trqi&gt; document as the body).
    /// </summary>
    public sealed class Browser
    {
        private readonly CookieContainer _cookies = new CookieContainer();
        private readonly string _url;

        public Browser(SiteFixture site)
        {
            _url = site.Url;
        }

        /// <summary>Signs in as the sample user.</summary>
        public Browser SignedIn()
        {
            Assert.Equal("1", (string)Get("op=login&user=demo&password=demo").Root.Attribute("ok"));
            return this;
        }

        /// <summary>The sample screen's query.</summary>
        public const string Sample = "comp=SAMPLE&act=sampleact&ilbo=sampleilbo&type=2";

        /// <summary>The &lt;trqi&gt; body the client posts: the screen info with the controls' values.</summary>
        public static string Scri(string controls, string attributes = "") =>
            "<trqi><scri fc=\"\" ihsp=\"0\" ivsp=\"0\"" + attributes + "><ci>" + controls + "</ci></scri></trqi>";

        /// <summary>Launches the screen the query names (answered with no message), then sends its screen init.</summary>
        public Browser Opened(string query = Sample)
        {
            Assert.Empty(Send("tskstdlaunch", null, query).Root.Element("mi").Elements());
            Send("tskstdscreeninit", null, query);
            return this;
        }

        /// <summary>Sends an event for the sample screen (or the screen the query names).</summary>
        public XDocument Send(string evt, string body = null, string query = Sample)
        {
            return Get(query + "&event=" + evt, body);
        }

        public XDocument Get(string query, string body = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_url + "?" + query);
            request.CookieContainer = _cookies;
            request.Method = body == null ? "GET" : "POST";
            if (body != null)
            {
                request.ContentType = "text/xml";
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                using (Stream stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            try
            {
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    return XDocument.Parse(reader.ReadToEnd());
            }
            catch (WebException e) when (e.Response != null)
            {
                using (StreamReader reader = new StreamReader(e.Response.GetResponseStream()))
                    throw new Exception(((HttpWebResponse)e.Response).StatusCode + ": " + reader.ReadToEnd(), e);
            }
        }
    }
}
