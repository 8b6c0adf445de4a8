/*
 * Drives the site through two separate signed-in browsers. The first launches and quits an
 * activity. The second opens the favourites screen and reads its hidden table to find the entry
 * that the quit recorded.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Norvano.VW.RT.Web.Tests
{
    /// <summary>Recent activities and the favourites screen, over HTTP through the handler.</summary>
    [Collection("site")]
    public class FavouriteTests
    {
        private const string Favourites = "comp=SECURITY&act=organizefavorites&ilbo=organizefavorites&type=0";
        private readonly SiteFixture _site;

        public FavouriteTests(SiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void QuitSavesTheLaunchedActivityAndTheFavouritesScreenListsIt()
        {
            Browser first = new Browser(_site).SignedIn();
            first.Send("tskstdlaunch");
            first.Send("tskstdquit");

            Browser next = new Browser(_site).SignedIn();
            // An empty mi element means the favourites launch raised no message. The screen init
            // then answers with exactly one hidden-table row.
            Assert.Empty(next.Send("tskstdlaunch", null, Favourites).Root.Element("mi").Elements());
            XElement grid = next.Send("tskstdscreeninit", null, Favourites).Descendants("c").Single(c => (string)c.Attribute("n") == "hiddentable");
            // List length, language, OU, role, entry id, user, activity.
            Assert.Equal(new[] { "5", "1", "1", "manager", "13", "demo", "sampleact" },
                grid.Element("id").Elements("r").Single().Elements("vw").Select(v => (string)v.Attribute("v")));
        }
    }
}
