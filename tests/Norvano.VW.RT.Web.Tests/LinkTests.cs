/*
 * Exercises moving between screens by sending events from a signed-in browser with the sample
 * screen open, then reading the XML answers. Small helpers build the request markup. For example,
 * Grid("grdlines", 2, "item=Nut;qty=5") numbers its rows from 1, sets cr to 2 and adds an sri
 * block that marks row 2 selected, while a selected value of 0 leaves the sri block out. Value and
 * Trail read results back from an answer. Each test depends on the order of its events, because a
 * link, a save or a closed window changes what the next screen init returns.
 */
using System.Linq;
using System.Xml.Linq;
using Norvano.VW.RT.Web.Controls;
using Xunit;
using static Norvano.VW.RT.Web.Tests.Browser;

namespace Norvano.VW.RT.Web.Tests
{
    /// <summary>
    /// Moving between screens over HTTP: link, help and zoom tasks with their data, go, cancel,
    /// refresh and window close, row navigation and stacked links (screens SAMPLE/linkact/*).
    /// </summary>
    [Collection("site")]
    public class LinkTests
    {
        private const string Parent = Sample;
        private readonly SiteFixture _site;

        public LinkTests(SiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// Forms the query for a linkact screen as model type 2. The window defaults to DEFAULT, so
        /// Screen("childilbo", "w2") is needed to reach the second window.
        /// </summary>
        private static string Screen(string ilbo, string window = "DEFAULT") =>
            "comp=SAMPLE&act=linkact&ilbo=" + ilbo + "&type=2&window=" + window;

        /// <summary>
        /// Writes one control's value. The name and value go in unescaped, so they must not contain
        /// quotes or angle brackets.
        /// </summary>
        private static string Edit(string name, string value) => "<c n=\"" + name + "\" v=\"" + value + "\"/>";

        /// <summary>Rows of a grid (views name=value;...), with the given row current and selected.</summary>
        private static string Grid(string name, int selected, params string[] rows) =>
            "<c n=\"" + name + "\" cr=\"" + selected + "\"><id>" + string.Concat(rows.Select((r, i) => "<r rn=\"" + (i + 1) + "\">"
                + string.Concat(r.Split(';').Select(v => "<v n=\"" + v.Split('=')[0] + "\" v=\"" + v.Split('=')[1] + "\"/>")) + "</r>"))
            + "</id>" + (selected > 0 ? "<sri><r rn=\"" + selected + "\" sel=\"1\"/></sri>" : "") + "</c>";

        /// <summary>
        /// Takes the first c element with that name anywhere in the answer. It throws if there is
        /// no such element, or if that element has no v attribute.
        /// </summary>
        private static string Value(XDocument answer, string control) =>
            answer.Descendants("c").First(c => (string)c.Attribute("n") == control).Attribute("v").Value;

        /// <summary>
        /// Lists the open screens from the ic attribute of each trl under tbi, in the answer's
        /// order, with the parent first, for example sampleilbo then childilbo.
        /// </summary>
        private static string[] Trail(XDocument answer) =>
            answer.Root.Element("tbi").Elements("trl").Select(t => (string)t.Attribute("ic")).ToArray();

        [Fact]
        public void LinkTaskOpensTheChildWithItsDataAndGoRunsThePostLinkTask()
        {
            Browser browser = new Browser(_site).SignedIn().Opened();
            browser.Send("samplesave", Scri(Edit("txtcode", "P1")));
            // The link posts L1 and Closed, not the P1 saved just before. The child screen showing
            // these values shows that its data come from the link request itself.
            XDocument link = browser.Send("samplelink", Scri(Edit("txtcode", "L1") + Edit("cmbstatus", "Closed"), " TaskType=\"link\""));
            Assert.EndsWith("linkact_childilbo.htm", (string)link.Root.Attribute("url"));

            XDocument child = browser.Send("tskstdscreeninit", null, Screen("childilbo"));
            Assert.Equal("L1", Value(child, "txtchildcode"));
            Assert.Equal("Closed", Value(child, "txtchildstatus"));
            Assert.Equal(new[] { "sampleilbo", "childilbo" }, Trail(child));

            // Go back to the parent: the child leaves the trail and the post-link task refetches.
            Assert.EndsWith("sampleact_sampleilbo.htm", (string)browser.Send("tskstdgo").Root.Attribute("url"));
            // P1 is back because the post-link task refetched the saved record, replacing the L1
            // that was posted with the link.
            XDocument parent = browser.Send("tskstdscreeninit");
            Assert.Equal("P1", Value(parent, "txtcode"));
            Assert.Equal(new[] { "sampleilbo" }, Trail(parent));
        }

        [Fact]
        public void HelpTransfersTheChosenRowRunsThePostHelpTaskAndCancelChangesNothing()
        {
            Browser browser = new Browser(_site).SignedIn().Opened();
            // One saved line (the help lists the saved lines; other tests read them back).
            browser.Send("samplesave", Scri(Edit("txtcode", "P2") + Grid("grdlines", 0, "item=Nut;qty=5")));
            // The help screen's filter value B comes from the txtcode posted with the help task,
            // as the next screen init confirms.
            XDocument help = browser.Send("samplehelp", Scri(Edit("txtcode", "B"), " TaskType=\"help\""));
            Assert.EndsWith("linkact_helpilbo.htm", (string)help.Root.Attribute("url"));
            Assert.Equal("B", Value(browser.Send("tskstdscreeninit", null, Screen("helpilbo")), "txtfilter"));

            // Names the help task in details and selects row 1, the single saved line. The answer
            // names samplesave as the post-help task and puts the row's item into txtcode.
            XDocument transfer = browser.Send("transfer", Scri("<c n=\"grdhelp\" cr=\"1\"><sri><r rn=\"1\" sel=\"1\"/></sri></c>"), Screen("helpilbo") + "&details=samplehelp");
            Assert.Equal("samplesave", (string)transfer.Root.Attribute("posthlptsk"));
            Assert.Equal("Nut", Value(transfer, "txtcode"));
            // The post-help task saved the chosen value: a refresh fetches it back.
            browser.Send("tskstdrefresh");
            Assert.Equal("Nut", Value(browser.Send("tskstdscreeninit"), "txtcode"));

            browser.Send("samplehelp", Scri(Edit("txtcode", "Q"), " TaskType=\"help\""));
            // Cancel from a second help returns to the parent without transferring anything. So
            // txtcode keeps the Q posted with the help, and the help screen leaves the trail.
            XDocument cancel = browser.Send("tskstdcancel", Scri("<c n=\"grdhelp\" cr=\"1\"><sri><r rn=\"1\" sel=\"1\"/></sri></c>"), Screen("helpilbo"));
            Assert.EndsWith("sampleact_sampleilbo.htm", (string)cancel.Root.Attribute("url"));
            XDocument parent = browser.Send("tskstdscreeninit");
            Assert.Equal("Q", Value(parent, "txtcode"));
            Assert.Equal(new[] { "sampleilbo" }, Trail(parent));
        }

        [Fact]
        public void GoRefreshAndNewWindowCloseWorkInASecondWindow()
        {
            Browser browser = new Browser(_site).SignedIn().Opened();
            // Every event meant for the second window carries this query or a screen query with
            // w2, because each window keeps its own screens.
            string w2 = Parent + "&window=w2";
            browser.Opened(w2);
            browser.Send("samplesave", Scri(Edit("txtcode", "P3")), w2);
            browser.Send("samplelink", Scri(Edit("txtcode", "W2"), " TaskType=\"link\""), w2);
            Assert.Equal("W2", Value(browser.Send("tskstdscreeninit", null, Screen("childilbo", "w2")), "txtchildcode"));

            // Closing the child's window leaves the parent as it was; go then runs the post-link task.
            browser.Send("tskstdnewwindowclose", null, Screen("childilbo", "w2"));
            // Closing the child's window runs no post-link task, so the parent still holds W2, the
            // value posted with the link. Go then refetches P3.
            Assert.Equal("W2", Value(browser.Send("tskstdscreeninit", null, w2), "txtcode"));
            browser.Send("tskstdgo", null, w2);
            Assert.Equal("P3", Value(browser.Send("tskstdscreeninit", null, w2), "txtcode"));

            // Refresh throws away what was posted and fetches the screen again.
            browser.Send("tskstdscreenupdate", Scri(Edit("txtcode", "X")), w2);
            // Refresh answers with the parent's page. The following init shows P3 rather than the
            // X that screen update had just posted.
            Assert.EndsWith("sampleact_sampleilbo.htm", (string)browser.Send("tskstdrefresh", null, w2).Root.Attribute("url"));
            Assert.Equal("P3", Value(browser.Send("tskstdscreeninit", null, w2), "txtcode"));

            // Closing the last screen of the second window empties it; DEFAULT keeps its screen.
            browser.Send("tskstdnewwindowclose", null, w2);
            // Once its last screen is closed, init on w2 answers with a message, seen as a
            // non-empty mi element. DEFAULT keeps its single-screen trail.
            Assert.NotEmpty(browser.Send("tskstdscreeninit", null, w2).Root.Element("mi").Elements());
            Assert.Equal(new[] { "sampleilbo" }, Trail(browser.Send("tskstdscreeninit")));
        }

        [Fact]
        public void RowNavigationStepsThroughTheParentGridRows()
        {
            Browser browser = new Browser(_site).SignedIn().Opened();
            // Posts three rows with row 1 current, and the control parameter names the grid to
            // zoom on. The zoom screen therefore shows Bolt and reports noi as 3.
            browser.Send("samplezoom", Scri(Grid("grdlines", 1, "item=Bolt;qty=3", "item=Nut;qty=5", "item=Pin;qty=7"), " TaskType=\"link\""), Parent + "&control=grdlines");
            XDocument zoom = browser.Send("tskstdscreeninit", null, Screen("zoomilbo"));
            Assert.Equal("Bolt", Value(zoom, "txtitem"));
            Assert.Equal("3", (string)zoom.Descendants("inf").Single().Attribute("noi"));

            // An mtr with rn 3 jumps straight to the third row. The answer shows Pin and 7 and
            // reports ci as 3.
            XDocument step = browser.Send("tskstdinstancenav", "<trqi><scri fc=\"\" ihsp=\"0\" ivsp=\"0\"><ci/><nbi><mtr rn=\"3\"/></nbi></scri></trqi>", Screen("zoomilbo"));
            Assert.Equal("Pin", Value(step, "txtitem"));
            Assert.Equal("7", Value(step, "txtqty"));
            Assert.Equal("3", (string)step.Descendants("inf").Single().Attribute("ci"));

            // The previous page from the first one stays on the first.
            XDocument previous = browser.Send("tskstdinstancenav", "<trqi><scri fc=\"\" ihsp=\"0\" ivsp=\"0\"><ci/><nbi><mtr act=\"navprev\"/></nbi></scri></trqi>", Screen("zoomilbo"));
            // A navprev from the first page does not go below it, so psi stays 1.
            Assert.Equal("1", (string)previous.Descendants("inf").Single().Attribute("psi"));
        }

        [Fact]
        public void GridZoomOpensTheCurrentRowAndWritesEditsBack()
        {
            Browser browser = new Browser(_site).SignedIn().Opened();
            XDocument open = browser.Send("samplezoom", Scri(Grid("grdlines", 2, "item=Bolt;qty=3", "item=Nut;qty=5", "item=Pin;qty=7"), " TaskType=\"link\""), Parent + "&control=grdlines");
            Assert.EndsWith("linkact_zoomilbo.htm", (string)open.Root.Attribute("url"));
            Assert.Equal("Nut", Value(browser.Send("tskstdscreeninit", null, Screen("zoomilbo")), "txtitem"));

            // Moving on writes the zoom screen's values back into the row (edit publishers) and
            // shows the next row.
            XDocument next = browser.Send("tskstdzoomnext", Scri(Edit("txtqty", "9")), Screen("zoomilbo"));
            // Zoom next posted qty 9 for the current row, Nut (row 2), and moved on to row 3, Pin.
            Assert.Equal("Pin", Value(next, "txtitem"));
            browser.Send("tskstdcancel", null, Screen("zoomilbo"));
            // Tab init on the details tab returns the parent grid. ElementAt(1) is the second row,
            // Nut, which must now hold the 9 that was written back.
            XElement grid = browser.Send("tskstdtabinit", Scri(""), Parent + "&tab=details").Descendants("c").Single(c => (string)c.Attribute("n") == "grdlines");
            Assert.Equal("9", grid.Element("id").Elements("r").ElementAt(1).Elements("vw").Single(v => (string)v.Attribute("n") == "qty").Attribute("v").Value);
        }

        [Fact]
        public void StackedLinkLaunchOpensTheSelectedRowsScreen()
        {
            Browser browser = new Browser(_site).SignedIn().Opened(Screen("stackilbo"));
            // Saves two link rows and refreshes, so the stklinks control is rebuilt from them. The
            // second row points at sampleact's sampleilbo.
            browser.Send("stacksave", Scri(Grid("grdlinks", 0,
                "linkname=child;componentname=SAMPLE;activityname=linkact;ilboname=childilbo;modeltype=2",
                "linkname=sample;componentname=SAMPLE;activityname=sampleact;ilboname=sampleilbo;modeltype=2")), Screen("stackilbo"));
            browser.Send("tskstdrefresh", null, Screen("stackilbo"));
            // Selecting 2 launches the second saved row, which opens the sample page on top of the
            // stack screen.
            XDocument launch = browser.Send("tskstdstlinklaunch", Scri("<c n=\"stklinks\" sel=\"2\"/>"), Screen("stackilbo") + "&control=stklinks");
            Assert.EndsWith("sampleact_sampleilbo.htm", (string)launch.Root.Attribute("url"));
            Assert.Equal(new[] { "stackilbo", "sampleilbo" }, Trail(browser.Send("tskstdscreeninit", null, Sample)));
        }

        [Fact]
        public void StackedLinksReadTheRowTheyWrite()
        {
            // Uses StackedLinks directly, without HTTP. GetControlValue with no row number reads
            // row 1, and with a number it reads that row.
            StackedLinks links = new StackedLinks();
            links.SetIdentity("stklinks", ControlType.RSStackedLinks);
            links.AddView("linkname", true, "char", string.Empty, string.Empty);
            links.SetControlValue("linkname", "first", 1);
            links.SetControlValue("linkname", "second", 2);
            Assert.Equal("first", links.GetControlValue("linkname"));
            Assert.Equal("second", links.GetControlValue("linkname", 2));
        }
    }
}
