/*
 * Produces average aggregators for one named view: the constructor stores the view name,
 * AggregatorType always reports Average, and Create passes the stored name to a new
 * VWAvgAggregator on every call.
 */
using Norvano.VW.RT.Web.Core;

namespace Norvano.VW.RT.Web.Controls.Data.Pivot
{
    // Average Aggregator Factory..
    internal sealed class VWAvgAggregatorFactory : IVWAggregatorFactory
    {
        string _viewName = string.Empty;

        public VWAggregatorType AggregatorType
        {
            get
            {
                return VWAggregatorType.Average;
            }
        }

        public string ViewName
        {
            get
            {
                return this._viewName;
            }
        }

        public VWAvgAggregatorFactory(string viewName)
        {
            this._viewName = viewName;
        }

        public IVWAggregator Create()
        {
            return new VWAvgAggregator(this._viewName);
        }
    }
}
