/*
 * Opens screens from plug-in assemblies over HTTP and checks three things: the page URL each
 * launch returns, the trail of open activities, and that screen init and a save task work on the
 * opened screen. The local Send wraps every event with an assertion that the answer's mi element
 * is empty, so any message fails the test. Trail and InitAndSave both go through Send. The tests
 * cover type 1 extension kit launches, compiled activities, custom launch from a request body, UDS
 * extensions and exposure launch.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static Norvano.VW.RT.Web.Tests.Browser;

namespace Norvano.VW.RT.Web.Tests
{
    /// <summary>Screens from plug-in assemblies (stubs/PlugIns), over HTTP through the handler.</summary>
    [Collection("site")]
    public class PlugInTests
    {
        /// <summary>
        /// Query for the type 1 extension kit screen, whose page is answered under ../edk.
        /// </summary>
        private const string Edk = "comp=SAMPLEPLUGIN&act=edkact&ilbo=edkilbo&type=1";
        /// <summary>
        /// Query for the compiled activity at model type 0, whose page is answered under
        /// ../SAMPLEPLUGIN.
        /// </summary>
        private const string Compiled = "comp=SAMPLEPLUGIN&act=compiledact&ilbo=compiledilbo&type=0";
        private readonly SiteFixture _site;

        public PlugInTests(SiteFixture site)
        {
            _site = site;
        }

        /// <summary>Sends an event and checks that the answer carries no message.</summary>
        private static XDocument Send(Browser browser, string query, string evt, string body = null)
        {
            XDocument answer = browser.Send(evt, body, query);
            Assert.Empty(answer.Root.Element("mi").Elements());
            return answer;
        }

        private static string Url(XDocument answer)
        {
            return (string)answer.Root.Attribute("url");
        }

        private static string[] Trail(Browser browser, string query)
        {
            // Reads the an attribute of each trl, so the trail lists activity names such as
            // sampleact then compiledact, not screen names.
            return Send(browser, query, "tskstdscreeninit").Root.Element("tbi").Elements("trl").Select(t => (string)t.Attribute("an")).ToArray();
        }

        /// <summary>Opens the screen, checks its control on screen init and runs its save task.</summary>
        private static void InitAndSave(Browser browser, string query, string task)
        {
            // Expects the first control under scri/ci to be txtname. The save then posts Ann as a
            // trans task, and the answer must echo Ann back in that same control.
            XElement control = Send(browser, query, "tskstdscreeninit").Root.Element("scri").Element("ci").Element("c");
            Assert.Equal("txtname", (string)control.Attribute("n"));
            XDocument saved = Send(browser, query, task, Scri("<c n=\"txtname\" v=\"Ann\"/>", " TaskType=\"trans\""));
            Assert.Equal("Ann", (string)saved.Root.Element("scri").Element("ci").Element("c").Attribute("v"));
        }

        [Fact]
        public void ExtensionKitScreenOpensThroughLaunchEdkAndTypeOneLaunch()
        {
            Browser browser = new Browser(_site).SignedIn();
            // The edk launch event and a plain launch of the same type 1 query both answer with
            // the same page. The screen each one opens must also save.
            Assert.Equal("../edk/edkact_edkilbo.htm", Url(Send(browser, Edk, "tskstdlaunchedk")));
            InitAndSave(browser, Edk, "edksave");
            Assert.Equal("../edk/edkact_edkilbo.htm", Url(Send(browser, Edk, "tskstdlaunch")));
            InitAndSave(browser, Edk, "edksave");
        }

        [Fact]
        public void TypeOneScreenIsDisposedOnTheNextLaunch()
        {
            Browser browser = new Browser(_site).SignedIn();
            Send(browser, Edk, "tskstdlaunch");
            // Launching the sample after the type 1 screen must still answer with the sample page
            // and raise no message.
            Assert.EndsWith("sampleact_sampleilbo.htm", Url(Send(browser, Sample, "tskstdlaunch")));
        }

        [Fact]
        public void CompiledActivityLoadsItsAssemblyAndOpensItsScreen()
        {
            Browser browser = new Browser(_site).SignedIn();
            Assert.Equal("../SAMPLEPLUGIN/compiledact_compiledilbo.htm", Url(Send(browser, Compiled, "tskstdlaunch")));
            InitAndSave(browser, Compiled, "compiledsave");
        }

        [Fact]
        public void CustomLaunchOpensTheScreenThePlugInNames()
        {
            Browser browser = new Browser(_site).SignedIn();
            // The query carries only details. The component, activity, screen and type all come
            // from the launch element in the body.
            XDocument launch = Send(browser, "details=samplelaunch", "tskstdcustomlaunch",
                "<trqi><launch component=\"SAMPLEPLUGIN\" activity=\"compiledact\" ilbo=\"compiledilbo\" type=\"0\"/></trqi>");
            Assert.Equal("../SAMPLEPLUGIN/compiledact_compiledilbo.htm", Url(launch));
            Assert.Equal(new[] { "compiledact" }, Trail(browser, Compiled));

            // A metadata screen (type 4) opens from the body alone: no comp or type in the query.
            launch = Send(browser, "details=samplelaunch", "tskstdcustomlaunch",
                "<trqi><launch component=\"SAMPLE\" activity=\"ruleact\" ilbo=\"ruleilbo\" type=\"4\"/></trqi>");
            // A type 4 launch answers with a page under ../iEDK. Its screen is then reached with
            // type 2 in the query.
            Assert.Equal("../iEDK/Norvano/SAMPLE/Client/ruleact_ruleilbo.htm", Url(launch));
            XElement control = Send(browser, "comp=SAMPLE&act=ruleact&ilbo=ruleilbo&type=2", "tskstdscreeninit").Root.Element("scri").Element("ci").Element("c");
            Assert.Equal("txtcode", (string)control.Attribute("n"));
        }

        [Fact]
        public void UdsExtensionOpensAsChildOfTheFirstScreen()
        {
            Browser browser = new Browser(_site).SignedIn();
            Send(browser, Sample, "tskstdlaunch");
            // The extension launched after the sample joins the sample's trail, so both activity
            // names appear in order.
            Send(browser, Compiled, "tsklaunchudsexten");
            Assert.Equal(new[] { "sampleact", "compiledact" }, Trail(browser, Compiled));
            InitAndSave(browser, Compiled, "compiledsave");
        }

        [Fact]
        public void SecondCopyOfAMetadataScreenHasItsOwnScreen()
        {
            Browser browser = new Browser(_site).SignedIn();
            Send(browser, Sample, "tskstdlaunch");
            Send(browser, Sample, "tsklaunchudsexten");
            // The second copy adds sampleact to the trail a second time. A further launch of the
            // sample must still answer without a message.
            Assert.Equal(new[] { "sampleact", "sampleact" }, Trail(browser, Sample));
            Send(browser, Sample, "tskstdlaunch");
        }

        [Fact]
        public void ExposureLaunchOpensOnTopOfTheOpenScreens()
        {
            Browser browser = new Browser(_site).SignedIn();
            Send(browser, Sample, "tskstdlaunch");
            Assert.Equal("../SAMPLEPLUGIN/compiledact_compiledilbo.htm", Url(Send(browser, Compiled, "tskstdexplaunch")));
            Assert.Equal("../edk/edkact_edkilbo.htm", Url(Send(browser, Edk, "tskstdexplaunch")));
            // Each exposure launch is added to the end of the trail, after the screens already
            // open.
            Assert.Equal(new[] { "sampleact", "compiledact", "edkact" }, Trail(browser, Edk));
        }
    }
}
