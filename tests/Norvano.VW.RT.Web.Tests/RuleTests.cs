/*
 * Drives the rule screen over HTTP against the shared running site and checks the XML answers the
 * server sends back. Each test starts a fresh Browser, which is a separate cookie session,
 * launches the screen with tskstdlaunch and then sends tskstdscreeninit. Further events are posted
 * as trqi bodies built by Body and Save. Values saved through rulesave and the preferences file
 * persist on the server across sessions, so the tests that change them restore or delete them
 * before they end. Answers are read by walking scri/ci/c elements by their n attribute through
 * Control and Items.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Norvano.VW.RT.Web.Tests
{
    /// <summary>
    /// Rules, state and personalisation on the rule screen SAMPLE/ruleact/ruleilbo, whose
    /// rule, state and preference files are in site/Personalization, site/State and site/Preferences.
    /// </summary>
    [Collection("site")]
    public class RuleTests
    {
        /// <summary>
        /// Every Send in this class passes this query, so events go to the rule screen instead of
        /// Browser's default sample screen.
        /// </summary>
        private const string Screen = "comp=SAMPLE&act=ruleact&ilbo=ruleilbo&type=2";
        /// <summary>
        /// An empty ci body, for events that need a trqi document but no control values; unlike
        /// Body, it carries no TaskType attribute.
        /// </summary>
        private static readonly string Empty = Browser.Scri("");
        /// <summary>
        /// All tests in the "site" collection share this fixture, so they hit the same running site
        /// and the same files under the site root.
        /// </summary>
        private readonly SiteFixture _site;

        public RuleTests(SiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void TaskRulesChangeControlsAndSeverityFiveStopsTheTask()
        {
            Browser browser = Open();
            // The body posts code A1 with two grid rows whose qty values are 2 and 3, and the
            // answer's ci holds the controls as they stand after the rules ran.
            XElement ci = Save(browser, "A1", "", "<c n=\"grdlines\"><id><r rn=\"1\"><v n=\"qty\" v=\"2\"/></r><r rn=\"2\"><v n=\"qty\" v=\"3\"/></r></id></c>")
                .Root.Element("scri").Element("ci");
            XElement code = Control(ci, "txtcode");
            Assert.Equal("A1-saved", (string)code.Attribute("v"));     // the post rule ran once, ExecuteGroup did not re-run it
            Assert.Equal("checked", (string)code.Attribute("stp"));    // pre rule
            Assert.Equal("green", (string)code.Attribute("sbc"));      // group
            Assert.Equal("no date", (string)Control(ci, "txtwhen").Attribute("stp"));   // date-time view read in a condition
            // The grid's total column is read from each row's vw elements in document order,
            // giving one value per posted row, so the expected pair follows the row order.
            Assert.Equal(new[] { "20", "30" }, Control(ci, "grdlines").Element("id").Descendants("vw")
                .Where(v => (string)v.Attribute("n") == "total").Select(v => (string)v.Attribute("v")));
            Assert.Equal("6", (string)Control(ci, "grdlines").Element("md").Attribute("vr"));    // SetVisibleRows renders the grid in full

            // Saving with code STOP makes the answer carry no scri at all, only a message in mi.
            XDocument stopped = Save(browser, "STOP", "");
            Assert.Null(stopped.Root.Element("scri"));
            XElement msg = stopped.Root.Element("mi").Element("msg");
            Assert.Equal("RULE-1", (string)msg.Attribute("cd"));
            Assert.Equal("5", (string)msg.Attribute("sv"));
        }

        [Fact]
        public void OpeningAppliesScreenInitSystemAndApplicationState()
        {
            Browser saver = Open();
            // The saver session stores B1 with state open1, and a different session then opens the
            // screen to see what that stored state applies.
            XElement saved = Control(Save(saver, "B1", "open1").Root.Element("scri").Element("ci"), "txtcode");
            Assert.Equal("red", (string)saved.Attribute("sfc"));       // application state template after the service
            // The stored state is kept on the server for every session, so the finally block saves
            // B1 again with an empty state; without it, later openings in the collection would
            // still get open1 applied.
            try
            {
                // A brand-new session with its own cookies opens the screen, so whatever it sees
                // comes from the server and not from the saver's session.
                XElement scri = OpenScreen(new Browser(_site).SignedIn());
                XElement code = Control(scri.Element("ci"), "txtcode");
                Assert.Equal("n", (string)code.Attribute("se"));                       // application state (appstate open1)
                Assert.Equal("Enter a code", (string)code.Attribute("sph"));           // screeninitialize rule
                Assert.Equal("Code (system)", (string)code.Attribute("scc"));          // system state sys1
                Assert.Equal("Save (system)", (string)scri.Element("lci").Element("buttons").Element("c").Attribute("scc"));
            }
            finally
            {
                Save(saver, "B1", "");
            }
        }

        [Fact]
        public void PersonalisationAndUiStateApplyOnOpen()
        {
            // A fresh session whose first screen init carries only the site's personalisation and
            // UI state.
            Browser browser = new Browser(_site).SignedIn();
            XElement scri = OpenScreen(browser);
            Assert.Equal("wide", (string)Control(scri.Element("ci"), "txtcode").Attribute("css"));      // user personalisation
            // lci groups controls under secs, buttons, links and tabs, and each check below reads
            // only the first c of its group.
            XElement lci = scri.Element("lci");
            Assert.Equal("y", (string)lci.Element("secs").Element("c").Attribute("sc"));
            Assert.Equal("blue", (string)lci.Element("buttons").Element("c").Attribute("sfc"));
            Assert.Equal("n", (string)lci.Element("links").Element("c").Attribute("sv"));
            Assert.Equal("Extra details", (string)lci.Element("tabs").Element("c").Attribute("stp"));
            // Single requires exactly one total vw among the grid's descendants.
            Assert.Equal("n", (string)Control(scri.Element("ci"), "grdlines").Descendants("vw").Single(v => (string)v.Attribute("n") == "total").Attribute("se"));

            // Screen init with tab=extra renders that tab, where txtnote gets its enterprise
            // personalisation.
            XElement tab = browser.Send("tskstdscreeninit", null, Screen + "&tab=extra").Root.Element("scri");
            Assert.Equal("Enterprise note", (string)Control(tab.Element("ci"), "txtnote").Attribute("scc"));   // enterprise personalisation
        }

        [Fact]
        public void ContextSwitchListsChangesAndAppliesRoleAndOU()
        {
            Browser browser = new Browser(_site).SignedIn();
            OpenScreen(browser);
            // Context-switch init fills the three list controls; Items returns their options in
            // order, so the expected arrays are order-sensitive.
            XElement ci = browser.Send("tsksysuictxtswinit", Empty, Screen).Root.Element("scri").Element("ci");
            Assert.Equal(new[] { "Manager", "Clerk" }, Items(ci, "ctxtswrole"));
            Assert.Equal(new[] { "HQ" }, Items(ci, "ctxtswouinstance"));
            Assert.Equal(new[] { "English" }, Items(ci, "ctxtswlanguage"));

            // Changing the role to Clerk reloads the OU list, which then holds only BRANCH instead
            // of HQ.
            ci = browser.Send("tsksysuictxtsrolchg", Body("<c n=\"ctxtswrole\" v=\"Clerk\"/>"), Screen).Root.Element("scri").Element("ci");
            Assert.Equal(new[] { "BRANCH" }, Items(ci, "ctxtswouinstance"));

            // Applying role and OU changes the session's context, and the next screen init reports
            // it through the lro and lou attributes of ii.
            browser.Send("tsksysuictxtswapply", Body("<c n=\"ctxtswrole\" v=\"Clerk\"/><c n=\"ctxtswouinstance\" v=\"BRANCH\"/>"), Screen);
            XElement ii = browser.Send("tskstdscreeninit", null, Screen).Root.Element("scri").Element("ii");
            Assert.Equal("clerk", (string)ii.Attribute("lro"));
            Assert.Equal("2", (string)ii.Attribute("lou"));

            // Defaults named by details=mydefaults are applied in the Clerk/BRANCH context just
            // chosen, and they come back as txtcode's value.
            XElement code = Control(browser.Send("tsksysapplydefaults", Empty, Screen + "&details=mydefaults").Root.Element("scri").Element("ci"), "txtcode");
            Assert.Equal("D-demo", (string)code.Attribute("v"));
        }

        [Fact]
        public void RefusedContextSwitchKeepsTheLaunchingRole()
        {
            Browser browser = new Browser(_site).SignedIn();
            OpenScreen(browser);
            // Init is sent before apply, in the same order as the accepted switch in the test
            // above.
            browser.Send("tsksysuictxtswinit", Empty, Screen);
            // demo has no Clerk role in HQ: the server refuses.
            Assert.ThrowsAny<Exception>(() => browser.Send("tsksysuictxtswapply", Body("<c n=\"ctxtswrole\" v=\"Clerk\"/><c n=\"ctxtswouinstance\" v=\"HQ\"/>"), Screen));
            // After the refused apply, lro and lou still hold the values from launch.
            XElement ii = browser.Send("tskstdscreeninit", null, Screen).Root.Element("scri").Element("ii");
            Assert.Equal("manager", (string)ii.Attribute("lro"));
            Assert.Equal("1", (string)ii.Attribute("lou"));
        }

        [Fact]
        public void PreferencesAreSavedLoadedAndRemoved()
        {
            Browser browser = new Browser(_site).SignedIn();
            browser.Send("tskstdlaunch", null, Screen);
            XDocument opened = browser.Send("tskstdscreeninit", null, Screen);
            // Screen init also returns the user's preferences under epi, with the first tab named
            // Main.
            Assert.Equal("Main", (string)opened.Root.Element("epi").Element("Preferences").Element("Tabs").Element("Tab").Attribute("Name"));

            // The pi part sets column qty of grid grdlines to width 80, and the save writes it
            // into demo's preferences file.
            const string width = "<trqi><scri fc=\"\" ihsp=\"0\" ivsp=\"0\"><ci/></scri><pi><ci><c n=\"grdlines\" ct=\"RSGrid\"><vws><vw n=\"qty\" wi=\"80\"/></vws></c></ci></pi></trqi>";
            browser.Send("tskstdsavepersonalization", width, Screen);
            // The test reads the stored file directly, so it checks what the server wrote and not
            // only what it answers.
            string file = Path.Combine(SiteFixture.Root, "site", "Preferences", "Norvano", "demo_preferences.xml");
            Assert.Equal("80", (string)XDocument.Load(file).Descendants("vw").Single().Attribute("wi"));
            XElement pi = browser.Send("tskstdscreeninit", null, Screen).Root.Element("pi");
            Assert.Equal("80", (string)pi.Descendants("vw").Single().Attribute("wi"));

            // Remove leaves the file with no vw entries, and the next screen init has no pi
            // element at all.
            browser.Send("tskstdremovepersonalization", Empty, Screen);
            Assert.Empty(XDocument.Load(file).Descendants("vw"));
            Assert.Null(browser.Send("tskstdscreeninit", null, Screen).Root.Element("pi"));

            // A preferences file that does not parse is reported and kept as it is.
            File.WriteAllText(file, "<pi><ai>");
            // The unparsable file produces messages in mi, and its text stays byte for byte as
            // written.
            Assert.NotEmpty(browser.Send("tskstdsavepersonalization", width, Screen).Root.Element("mi").Elements());
            Assert.Equal("<pi><ai>", File.ReadAllText(file));
            // Removed so that later runs start with no preferences file for demo.
            File.Delete(file);
        }

        /// <summary>
        /// A signed-in session with the rule screen already launched, for the tests that save.
        /// </summary>
        private Browser Open()
        {
            Browser browser = new Browser(_site).SignedIn();
            OpenScreen(browser);
            return browser;
        }

        /// <summary>Launches the rule screen and returns its screen-init &lt;scri&gt;.</summary>
        private static XElement OpenScreen(Browser browser)
        {
            browser.Send("tskstdlaunch", null, Screen);
            return browser.Send("tskstdscreeninit", null, Screen).Root.Element("scri");
        }

        /// <summary>
        /// The code and state are placed into the XML exactly as given, and more is appended raw,
        /// for example grid rows, so callers must pass text that keeps the body well-formed.
        /// </summary>
        private static XDocument Save(Browser browser, string code, string state, string more = "")
        {
            return browser.Send("rulesave", Body(string.Format("<c n=\"txtcode\" v=\"{0}\"/><c n=\"txtstate\" v=\"{1}\"/>{2}", code, state, more)), Screen);
        }

        /// <summary>
        /// Wraps the controls in the trqi document with TaskType="trans", which the save,
        /// context-switch and defaults events here are sent with.
        /// </summary>
        private static string Body(string controls)
        {
            return Browser.Scri(controls, " TaskType=\"trans\"");
        }

        /// <summary>
        /// Single throws when the name is missing or appears twice, so an absent control fails the
        /// test at lookup.
        /// </summary>
        private static XElement Control(XElement ci, string name)
        {
            return ci.Elements("c").Single(c => (string)c.Attribute("n") == name);
        }

        /// <summary>
        /// Reads each option's v from the control's ld/r elements in document order.
        /// </summary>
        private static string[] Items(XElement ci, string name)
        {
            return Control(ci, name).Element("ld").Elements("r").Select(r => (string)r.Attribute("v")).ToArray();
        }
    }
}
