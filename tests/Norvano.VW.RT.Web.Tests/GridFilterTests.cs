using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Norvano.VW.RT.Web.Controls;
using Xunit;

namespace Norvano.VW.RT.Web.Tests
{
    /// <summary>
    /// A Multiline and a pivot grid driven as the screen code and the services drive them: rows
    /// written as a fetch writes them, a posted filter ("fid"), selection, deletion, paging and the
    /// reads a service makes of every row while a filter hides some.
    /// </summary>
    public class GridFilterTests
    {
        public static IEnumerable<object[]> Grids()
        {
            yield return new object[] { "Multiline", (Func<IGridControl>)(() => new Multiline()) };
            yield return new object[] { "PivotGrid", (Func<IGridControl>)(() => new PivotGrid()) };
        }

        /// <summary>A grid with a region column and a check-box column "done" (default Y, off N), one fetched row a region.</summary>
        static IGridControl Fill(Func<IGridControl> create, params string[] regions)
        {
            IGridControl grid = create();
            grid.SetIdentity("grdsales");
            grid.AddView("region", true, "char", string.Empty, string.Empty);
            grid.AddView("done", true, "char", string.Empty, string.Empty);
            grid.SetColumnProperties("done", "checkbox", string.Empty);
            grid.SetContextValue("CCT_DEFAULT_VALUE_done", "Y");
            grid.SetContextValue("CCT_OFF_STATE_VALUE_done", "N");
            grid.SetVisibleRowCount(3);
            grid.SetPageRowCount(3);
            for (int i = 1; i <= regions.Length; i++)
            {
                grid.SetRowStatus(i, "S");
                grid.SetControlValue("region", regions[i - 1], i);
            }
            return grid;
        }

        static XmlNode Filter(string view, string value)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<c n=\"grdsales\"><fid><v n=\"" + view + "\" v=\"" + value + "\" fcnd=\"eq\"/></fid></c>");
            return doc.DocumentElement;
        }

        static string[] Regions(IGridControl grid) =>
            Enumerable.Range(1, (int)grid.GetNumInstances()).Select(i => grid.GetControlValue("region", i)).ToArray();

        [Theory]
        [MemberData(nameof(Grids))]
        public void FilterKeepsTheHiddenRowsInStepWithSelectionAndDeletion(string type, Func<IGridControl> create)
        {
            IGridControl grid = Fill(create, "North", "South", "North", "South");

            // An empty filter value lets every row through.
            grid.SetAndApplyFilterData(Filter("region", string.Empty));
            Assert.Equal(4, grid.GetNumInstances());

            grid.SetAndApplyFilterData(Filter("region", "South"));
            Assert.Equal(new[] { "South", "South" }, Regions(grid));
            // A selection past the rows changes nothing; the last shown row is the last row of all.
            grid.SelectRow(7, true);
            grid.SelectRow(2, true);
            Assert.Equal(4, grid.GetNumInstancesEx());
            Assert.Equal(new[] { "S", "S", "S", "Z" }, Enumerable.Range(1, 4).Select(i => grid.GetControlValueEx("modeflag", i)));

            // A row deleted under the filter stays deleted once the filter is cleared.
            grid.SelectAll(false);
            grid.SelectRow(1, true);
            grid.DeleteSelectedRows();
            Assert.True(grid.TskStdClearFilter());
            Assert.Equal(new[] { "North", "North", "South" }, Regions(grid));
        }

        [Fact]
        public void MultilineFilterTakesAnUnsetCheckBoxAsItsDefault()
        {
            IGridControl grid = Fill(() => new Multiline(), "North", "South");
            grid.SetControlValue("done", "N", 2);
            grid.SetAndApplyFilterData(Filter("done", "Y"));
            Assert.Equal(new[] { "North" }, Regions(grid));
        }

        [Theory]
        [MemberData(nameof(Grids))]
        public void LastPageOfAnEmptyGridIsThePageOfRowOne(string type, Func<IGridControl> create)
        {
            IGridControl grid = Fill(create);
            grid.MoveLastPage();
            Assert.Equal(1, grid.GetCurrentPageIndex());
        }
    }
}
