/*
 * Exercises sessions of the sample screen over HTTP through the shared site. Most tests start from
 * SignedIn().Opened(), which launches the screen and sends its screen init, then post trqi bodies
 * built by Browser.Scri. GridRows writes grid rows as item, qty and price, and Rows reads them
 * back in that same order, so the two round-trip. Saved values persist on the server, which is why
 * the save test uses a random code and reads it back from a second session.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static Norvano.VW.RT.Web.Tests.Browser;

namespace Norvano.VW.RT.Web.Tests
{
    /// <summary>A session's jobs over HTTP: tabs, posted values, tasks, windows and sign-out.</summary>
    [Collection("site")]
    public class SessionTests
    {
        /// <summary>
        /// The sample query with tab=details, sent with the tab events so that they address the
        /// details tab.
        /// </summary>
        private const string Details = Sample + "&tab=details";
        private readonly SiteFixture _site;

        public SessionTests(SiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// Each array is item, qty and price, and rn counts from 1, so two arrays give rn 1 and 2;
        /// the values are inserted into the XML unescaped.
        /// </summary>
        private static string GridRows(params string[][] rows) =>
            "<c n=\"grdlines\"><id>" + string.Concat(rows.Select((r, i) => "<r rn=\"" + (i + 1) + "\"><vw n=\"item\" v=\"" + r[0]
                + "\"/><vw n=\"qty\" v=\"" + r[1] + "\"/><vw n=\"price\" v=\"" + r[2] + "\"/></r>")) + "</id></c>";

        /// <summary>
        /// Single fails if the answer has no control by that name or has it twice.
        /// </summary>
        private static XElement Control(XDocument answer, string name) =>
            answer.Root.Element("scri").Element("ci").Elements("c").Single(c => (string)c.Attribute("n") == name);

        /// <summary>
        /// Returns each row's vw values in document order, matching the item, qty, price order
        /// GridRows writes.
        /// </summary>
        private static string[][] Rows(XElement grid) =>
            grid.Element("id").Elements("r").Select(r => r.Elements("vw").Select(v => (string)v.Attribute("v")).ToArray()).ToArray();

        [Fact]
        public void SignOutEndsTheSession()
        {
            Browser browser = new Browser(_site).SignedIn().Opened();
            Assert.Equal("../ilrt/RVW_Logout.htm", (string)browser.Send("tskstdquit").Root.Attribute("url"));
            // Get turns the error response into an Exception whose message starts with the status
            // code, so a refused session shows up as Forbidden.
            Exception refused = Assert.Throws<Exception>(() => browser.Send("tskstdscreeninit"));
            Assert.StartsWith("Forbidden", refused.Message);
        }

        [Fact]
        public void TabsRenderAndKeepPostedValues()
        {
            Browser browser = new Browser(_site).SignedIn().Opened();
            XDocument tab = browser.Send("tskstdtabinit", Scri(""), Details);
            // The grid renders in full: its type, columns and rows, not a bare element.
            XElement grid = Control(tab, "grdlines");
            Assert.Equal("RSGrid", (string)grid.Attribute("ct"));
            Assert.Equal(new[] { "item", "qty", "price" }, grid.Element("md").Element("vi").Elements("vw").Select(v => (string)v.Attribute("n")));
            Assert.NotNull(grid.Element("id"));
            Assert.Equal("enumerated", (string)Control(tab, "lstcity").Attribute("dt"));

            // City and one grid row are posted to the details tab, and then an update for the main
            // tab follows, to show that a later event on another tab does not drop them.
            browser.Send("tskstdtabupdate", Scri("<c n=\"lstcity\" v=\"Rome\"/>" + GridRows(new[] { "Nib", "7", "0.25" })), Details);
            browser.Send("tskstdscreenupdate", Scri("<c n=\"txtcode\" v=\"KEPT\"/>"), Sample + "&tab=mainpage");

            // Tab data returns what the session now holds for the details tab.
            XDocument data = browser.Send("tskstdtabdata", Scri(""), Details);
            Assert.Equal("Rome", (string)Control(data, "lstcity").Attribute("v"));
            Assert.Equal(new[] { "Nib", "7", "0.25" }, Rows(Control(data, "grdlines")).First());   // later rows are what the server held
            // A plain screen init with the default query returns the value posted on the main tab.
            Assert.Equal("KEPT", (string)Control(browser.Send("tskstdscreeninit"), "txtcode").Attribute("v"));
        }

        [Fact]
        public void SaveSendsTheValuesToTheServerAndAFreshSessionFetchesThem()
        {
            // Eight hex characters from a new GUID, so each run saves a code that no earlier run
            // left on the server.
            string code = "C" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Browser browser = new Browser(_site).SignedIn().Opened();
            XDocument saved = browser.Send("samplesave", Scri("<c n=\"txtcode\" v=\"" + code + "\"/><c n=\"cmbstatus\" v=\"Closed\"/><c n=\"chkactive\" v=\"1\"/>"
                + "<c n=\"lstcity\" v=\"Paris\"/>" + GridRows(new[] { "Pen", "3", "1.50" }, new[] { "Ink", "2", "4" }), " TaskType=\"trans\""));
            // An empty mi means the save produced no messages.
            Assert.Empty(saved.Root.Element("mi").Elements());

            // Another session's screen is filled by the fetch service from what the server keeps.
            Browser other = new Browser(_site).SignedIn().Opened();
            // A new cookie container, so nothing is shared with the saving session except what the
            // server keeps.
            XDocument init = other.Send("tskstdscreeninit");
            Assert.Equal(new[] { code, "Closed", "1" }, new[] { "txtcode", "cmbstatus", "chkactive" }.Select(n => (string)Control(init, n).Attribute("v")));
            XDocument tab = other.Send("tskstdtabinit", Scri(""), Details);
            Assert.Equal("Paris", (string)Control(tab, "lstcity").Attribute("v"));
            Assert.Equal(new[] { new[] { "Pen", "3", "1.50" }, new[] { "Ink", "2", "4" } }, Rows(Control(tab, "grdlines")));
        }

        [Fact]
        public void FailingServiceShowsItsErrorOnce()
        {
            Browser browser = new Browser(_site).SignedIn().Opened();
            XDocument answer = browser.Send("samplecheck", Scri("<c n=\"txtcode\" v=\"X\"/>", " TaskType=\"trans\""));
            // Assert.Single fails if the error is reported more than once.
            XElement message = Assert.Single(answer.Root.Element("mi").Elements("msg"));
            Assert.Equal("Code check failed.", (string)message.Attribute("ds"));
            // A service that the screen's metadata does not describe still runs, with no data.
            Assert.Empty(browser.Send("sampleping", Scri("", " TaskType=\"trans\"")).Root.Element("mi").Elements());
        }

        [Fact]
        public void ClosingAWindowDisposesOnlyItsScreens()
        {
            // One session opens the sample screen twice, once in the default window and once in
            // window W2.
            Browser browser = new Browser(_site).SignedIn().Opened().Opened(Sample + "&window=W2");
            const string query = Sample + "&window=";
            Assert.Empty(browser.Send("tskstdclosewindow", null, query + "W2").Root.Element("mi").Elements());
            // A second close right after the first must not trip over the window just closed.
            Assert.Empty(browser.Send("tskstdclosewindow", null, query + "W3").Root.Element("mi").Elements());

            // After W2 closes, its screen init has no ci, while the default window still renders
            // its controls with txtcode first.
            Assert.Null(browser.Send("tskstdscreeninit", null, query + "W2").Root.Element("scri").Element("ci"));
            Assert.Equal("txtcode", (string)browser.Send("tskstdscreeninit").Root.Element("scri").Element("ci").Element("c").Attribute("n"));
        }
    }
}
