/*
 * Checks sign-in, the activity list and a screen launch over HTTP against the shared running site,
 * with each test opening its own Browser sessions.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Norvano.VW.RT.Web.Tests
{
    /// <summary>The first jobs, over HTTP through the handler.</summary>
    [Collection("site")]
    public class StartTests
    {
        private readonly SiteFixture _site;

        public StartTests(SiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void SignInChecksThePassword()
        {
            // A wrong password is answered with ok=0 and a non-empty message rather than an HTTP
            // error.
            XDocument refused = new Browser(_site).Get("op=login&user=demo&password=wrong");
            Assert.Equal("0", (string)refused.Root.Attribute("ok"));
            Assert.False(string.IsNullOrEmpty((string)refused.Root.Attribute("msg")));
            // A new session, so the refused sign-in cannot affect this one.
            Assert.Equal("1", (string)new Browser(_site).Get("op=login&user=demo&password=demo").Root.Attribute("ok"));
        }

        [Fact]
        public void ListsThePermittedActivities()
        {
            XDocument list = new Browser(_site).SignedIn().Get("op=activities");
            // Single fails if sampleact is absent or listed twice; its parent element names the
            // component.
            XElement activity = list.Root.Descendants("activity").Single(a => (string)a.Attribute("name") == "sampleact");
            Assert.Equal("SAMPLE", (string)activity.Parent.Attribute("name"));
            Assert.Equal("sampleilbo", (string)activity.Attribute("ilbo"));
        }

        [Fact]
        public void LaunchThenScreenInitRendersEveryControl()
        {
            Browser browser = new Browser(_site).SignedIn();
            XDocument launch = browser.Send("tskstdlaunch");
            // The launch answers with the screen's page url and an empty message list.
            Assert.EndsWith("sampleact_sampleilbo.htm", (string)launch.Root.Attribute("url"));
            Assert.Empty(launch.Root.Element("mi").Elements());

            XDocument init = browser.Send("tskstdscreeninit");
            string[] controls = init.Root.Element("scri").Element("ci").Elements("c").Select(c => (string)c.Attribute("n")).ToArray();
            // Order matters: the controls must come back in exactly this sequence.
            Assert.Equal(new[] { "txtcode", "cmbstatus", "chkactive" }, controls);
        }
    }
}
