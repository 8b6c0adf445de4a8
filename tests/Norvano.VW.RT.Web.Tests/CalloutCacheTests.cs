using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using Norvano.VW.RT.State;
using Norvano.VW.RT.Web.Core;
using Xunit;

namespace Norvano.VW.RT.Web.Tests
{
    /// <summary>Task callouts and the reply cache: public calls of a screen extension, run in process on the sample screen.</summary>
    public class CalloutCacheTests
    {
        /// <summary>
        /// The SessionManager that the handler stores under "SessionManager" during sign-in. The
        /// tests get their executors, context and report manager from it.
        /// </summary>
        private SessionManager _session;
        /// <summary>
        /// The sampleilbo screen of sampleact, taken from the object broker after the screen-init
        /// request.
        /// </summary>
        private IILBO _screen;

        /// <summary>
        /// Signs in, launches and opens the sample screen through the handler, in hand-made requests of this
        /// process: .appPath/.appVPath make the site folder the application (its web.config applies, and
        /// SimpleWorkerRequest maps paths into it); the stand-in server reads its data file below the base
        /// folder of this process, so the site's file is copied there.
        /// </summary>
        private void OnSample()
        {
            AppDomain.CurrentDomain.SetData(".appPath", Path.Combine(SiteFixture.Root, "site") + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // File.Copy does not create the target folder, so the folder is made first. This does
            // nothing if the folder already exists.
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data"));
            // Overwrite is true, so a copy left by an earlier test in the same process is replaced
            // instead of making File.Copy throw.
            File.Copy(Path.Combine(SiteFixture.Root, "site", "App_Data", "StandInServer.xml"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "StandInServer.xml"), true);
            // Signs in as demo, then launches sampleact/sampleilbo as type 2, then raises its
            // screen init. The screen is looked up only after all three requests.
            foreach (string query in new[] { "op=login&user=demo&password=demo", "comp=SAMPLE&act=sampleact&ilbo=sampleilbo&type=2&event=tskstdlaunch", "comp=SAMPLE&act=sampleact&ilbo=sampleilbo&type=2&event=tskstdscreeninit" })
                Send(query);
            // The session manager is read from the shared item collection, not from a context,
            // because every Send builds a new HttpContext around these same items.
            _session = (SessionManager)_items["SessionManager"];
            _screen = _session.GetObjectBroker().GetScreenObject("sampleact", "sampleilbo");
        }

        /// <summary>
        /// One collection backs every request of a test. xUnit makes a new class instance for each
        /// test, so sessions never carry over between tests.
        /// </summary>
        private readonly SessionStateItemCollection _items = new SessionStateItemCollection();

        /// <summary>Runs one request through the handler in the session of this test (it stays HttpContext.Current).</summary>
        private void Send(string query)
        {
            HttpContext context = new HttpContext(new Request(query));
            // The last argument, false, makes the session writable, which lets the handler store
            // the session manager in _items.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s", _items, new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            // The EDKBroker stub reads its session through HttpContext.Current.Session, so the
            // current context must be this request's.
            HttpContext.Current = context;
            new RuntimeHandler().ProcessRequest(context);
        }

        /// <summary>A request for ilrt/rt.ashx (Mono's SimpleWorkerRequest would take "/rt.ashx" as path info).</summary>
        private sealed class Request : SimpleWorkerRequest
        {
            /// <summary>
            /// TextWriter.Null throws the response text away, so the tests check session and screen
            /// state rather than output.
            /// </summary>
            public Request(string query) : base("rt.ashx", query, TextWriter.Null) { }
            public override string GetFilePath() { return "/ilrt/rt.ashx"; }
        }

        /// <summary>
        /// Reads and writes the "code" view of txtcode, the same view that the service and callout
        /// data sources map.
        /// </summary>
        private string Code
        {
            get { return _screen.GetControl("txtcode").GetControlValue("code"); }
            set { _screen.GetControl("txtcode").SetControlValue("code", value); }
        }

        [Fact]
        public void CalloutSendsAndMapsItsReplyIntoTheControls()
        {
            OnSample();
            ITaskCalloutExecutor callout = _session.GetTaskCalloutExecutor();
            // The first run sends "C3" as input only.
            Code = "C3";
            callout.SetCalloutContext("SAMPLE", "sampleact", "sampleilbo", "samplecallout");
            callout.SetCalloutSegment("sample_callout", "1", false, FlowAttribute.Input, false);
            callout.SetCalloutDataSource("code", FlowAttribute.Input, "txtcode", "code");
            Assert.True(callout.ExecuteCalloutService());

            Code = "";
            callout.SetCalloutContext("SAMPLE", "sampleact", "sampleilbo", "samplecallout");
            callout.SetCalloutSegment("sample_callout", "1", false, FlowAttribute.Output, false);
            callout.SetCalloutDataSource("code", FlowAttribute.Output, "txtcode", "code");
            callout.ExecuteCalloutService();
            Assert.Equal("C3", Code);
        }

        [Fact]
        public void IsValidTakesTheMailedCodeOfTheUsersSecretAndNoOther()
        {
            OnSample();
            // The default pickup folder that MailDrop uses when no MailPickupFolder setting is
            // given.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "MailPickup");
            // Counts the files already present (0 if the folder is missing), so the loop below
            // waits for a new one.
            int known = Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;
            Send("comp=SAMPLE&act=sampleact&ilbo=sampleilbo&type=2&event=tsksendcode");
            // Polls up to 50 times at 100 ms, about five seconds, then goes on whether or not a
            // file has appeared.
            for (int i = 0; i < 50 && (!Directory.Exists(folder) || Directory.GetFiles(folder).Length <= known); i++)
                System.Threading.Thread.Sleep(100);     // mail is sent in the background
            // Takes the file written last, so an older .eml or .sms.txt file in the same folder is
            // not read.
            string mail = File.ReadAllText(new DirectoryInfo(folder).GetFiles().OrderBy(f => f.LastWriteTimeUtc).Last().FullName);
            // Matches the text PickupPasscodeSender writes. For example, "passcode for user demo:
            // 042913" parses to 42913, and ToString("000000") below puts the leading zero back.
            int code = int.Parse(Regex.Match(mail, "passcode for user demo: (\\d{6})").Groups[1].Value);
            _session.InitializeServiceExecutor();
            Assert.True(_session.GetServiceExecutor().IsValid(code.ToString("000000")));
            // Adding 500000 mod 1000000 always gives a different six-digit code. For example,
            // 042913 becomes 542913 and 731000 becomes 231000.
            Assert.False(_session.GetServiceExecutor().IsValid(((code + 500000) % 1000000).ToString("000000")));
        }

        [Fact]
        public void IsolatedReportValuesGoThroughTheSessionCache()
        {
            OnSample();
            Code = "R7";
            // PIR carries the Base64 of "true". The assertions expect the report value in the
            // report manager's context, not in the session context.
            Send("comp=SAMPLE&act=sampleact&ilbo=sampleilbo&type=2&event=samplereport&PIR=" + Convert.ToBase64String(Encoding.UTF8.GetBytes("true")));
            Assert.Null(_session.GetContextValue("samplerptdata"));     // not kept in process
            Assert.Contains("R7", Convert.ToString(_session.GetReportManager().GetRPTContextValue("samplerptdata")));
        }

        /// <summary>Runs samplesave (sends txtcode) or samplefetch (fills txtcode) as a screen extension does.</summary>
        private IServiceExecutor Call(bool save, string key = null, bool invalidate = false, bool zipped = false)
        {
            IServiceExecutor se = _session.GetServiceExecutor();
            string service = save ? "samplesave" : "samplefetch";
            se.SetExecutionContext("SAMPLE", service, "sampleact", "sampleilbo");
            // The third argument is true only for a keyed call that does not invalidate.
            // Call(false, key) gives true; Call(true) and Call(true, key, invalidate: true) give
            // false.
            se.SetServiceAttributes(zipped, false, key != null && !invalidate);
            if (key != null)
                se.SetServiceKeyData(key, invalidate);
            // A save sends txtcode as Input through segment sample_hdr. A fetch maps the same view
            // back into txtcode as Output.
            se.SetSegmentContext("sample_hdr", "1", false, save ? FlowAttribute.Input : FlowAttribute.Output, false);
            se.SetServiceDataSource("code", save ? FlowAttribute.Input : FlowAttribute.Output, "sampleilbo", "txtcode", "code");
            VWRequestState request = new VWRequestState("SAMPLE", "sampleact", "sampleilbo", "", 2, "", "", service, "", false, 0) { ServiceName = service };
            // Starts the call with no callback, waits for it through EndExecuteService and
            // requires it to succeed.
            Assert.True(se.EndExecuteService(se.BeginExecuteService(null, request)));
            return se;
        }

        [Fact]
        public void CachedReplyIsUsedUntilInvalidatedAndAZippedReplyIsParsed()
        {
            OnSample();
            _session.InitializeServiceExecutor();
            // A fresh key on every run, so a reply cached by another test in this process cannot
            // be hit.
            string key = "cache-" + Guid.NewGuid();
            Code = "A1";
            Call(true);
            Code = "";
            Call(false, key);
            Assert.Equal("A1", Code);

            Code = "B2";
            Call(true);
            Code = "";
            Call(false, key);
            Assert.Equal("A1", Code);      // from the cache: the server now holds B2

            // Saving with the key and invalidate drops the cached reply. The next fetch, zipped
            // this time, reaches the server, gets B2 and leaves its reply bytes in
            // GetLastOutMTDBytes.
            Code = "B2";
            Call(true, key, invalidate: true);
            Code = "";
            Assert.NotNull(Call(false, key, zipped: true).GetLastOutMTDBytes());
            Assert.Equal("B2", Code);
        }
    }
}
