/*
 * Configures a pivot by view name through separate row, column and fact field lists; each fact is
 * paired with a VWAggregatorType.
 */
using Norvano.VW.RT.Web.Core;
namespace Norvano.VW.RT.Web.Controls.Data
{
    public interface IPivotDataModel
    {
        void AddRowsField(string viewName);
        void AddColumnsField(string viewName);
        void AddFactsField(string viewName, VWAggregatorType aggregatorType);
        void ClearRowsField();
        void ClearColumnsField();
        void ClearFactsField();
    }
}
