using System;
using System.Linq;
using Norvano.VW.RT.Web.Controls.Data;
using Norvano.VW.RT.Web.Controls.Data.Pivot;
using Norvano.VW.RT.Web.Core;
using Xunit;

namespace Norvano.VW.RT.Web.Tests
{
    /// <summary>
    /// Pivot of grid rows by region (rows) and product (columns) with sum, average and count of
    /// the amount, set up the way PivotGrid fills its model.
    /// </summary>
    public class PivotDataModelTests
    {
        static CPivotDataModel NewPivot()
        {
            var model = new CPivotDataModel();
            model.AddViewInfo("region", true, "char", string.Empty, string.Empty);
            model.AddViewInfo("product", true, "char", string.Empty, string.Empty);
            model.AddViewInfo("amount", true, "numeric", string.Empty, "2");
            string[,] rows =
            {
                { "North", "Pen", "10" },
                { "North", "Pen", "20" },
                { "North", "Ink", "5" },
                { "South", "Pen", "7" },
                { "south", "Ink", "3" },
            };
            for (int i = 0; i < rows.GetLength(0); i++)
            {
                // As PivotGrid.SetControlValue: 1-based instance appended, 0-based row written.
                model.AddNewInstance(i + 1);
                model.SetViewData(i, "region", rows[i, 0]);
                model.SetViewData(i, "product", rows[i, 1]);
                model.SetViewData(i, "amount", rows[i, 2]);
            }
            model.AddRowsField("region");
            model.AddColumnsField("product");
            model.AddFactsField("amount", VWAggregatorType.Sum);
            model.AddFactsField("amount", VWAggregatorType.Average);
            model.AddFactsField("amount", VWAggregatorType.Count);
            return model;
        }

        static object[] Facts(CPivotDataModel model, object region, object product) =>
            (object[])model.GetPivotData(new[] { region, product }).Value;

        [Fact]
        public void GivesSumAverageAndCountPerCellSubtotalAndGrandTotal()
        {
            CPivotDataModel model = NewPivot();
            model.ProcessPivotData();
            // Processing again must rebuild, not add to, the previous result.
            model.ProcessPivotData();
            object empty = DimensionKeyHelper.Empty;

            Assert.Equal(new[] { "NORTH", "SOUTH" }, model.RowDimensionsData.Childrens.Select(d => d.DataKey));
            Assert.Equal(new[] { "INK", "PEN" }, model.ColumnDimensionsData.Childrens.Select(d => d.DataKey));
            // North/Pen: 10 + 20.
            Assert.Equal(new object[] { 30m, 15m, 2m }, Facts(model, "NORTH", "PEN"));
            // "south" groups with "South": only row 5.
            Assert.Equal(new object[] { 3m, 3m, 1m }, Facts(model, "SOUTH", "INK"));
            // North subtotal: 10 + 20 + 5 = 35 over 3 rows, average 11.67 (not the mean of 15 and 5).
            Assert.Equal(new object[] { 35m, 11.67m, 3m }, Facts(model, "NORTH", empty));
            // Ink column total: 5 + 3.
            Assert.Equal(new object[] { 8m, 4m, 2m }, Facts(model, empty, "INK"));
            // Grand total: 45 over 5 rows.
            Assert.Equal(new object[] { 45m, 9m, 5m }, Facts(model, empty, empty));
        }

        [Fact]
        public void RejectsNonNumericFactAndViewInBothRowsAndColumns()
        {
            CPivotDataModel model = NewPivot();

            Assert.Throws<Exception>(() => model.AddFactsField("region", VWAggregatorType.Sum));
            Assert.Throws<Exception>(() => model.AddColumnsField("region"));
        }
    }
}
