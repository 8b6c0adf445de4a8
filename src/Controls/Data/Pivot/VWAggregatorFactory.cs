/*
 * Supplies sum aggregators bound to one view name, and counts rows whose view value parses as a
 * decimal. A count aggregator adds one to both its instance counter and its sum for each such row,
 * so merging adds the other aggregator's instance count to both.
 */
using System;

namespace Norvano.VW.RT.Web.Controls.Data.Pivot {
    internal sealed class VWSumAggregatorFactory : IVWAggregatorFactory {
        public RT.Web.Core.VWAggregatorType AggregatorType {
            get { return Core.VWAggregatorType.Sum; }
        }
        public string ViewName {
            get { return _viewName; }
        }

        private string _viewName = string.Empty;
        public VWSumAggregatorFactory(string viewName) {
            _viewName = viewName;
        }

        public IVWAggregator Create() {
            return new VWSumAggregator(_viewName);
        }
    }


    internal sealed class VWCountAggregator : VWAggregator {
        public VWCountAggregator(string viewName) {
            _viewName = viewName;
        }

        public override void MergeAggregator(IVWAggregator agg) {
            VWCountAggregator aggregator = agg as VWCountAggregator;
            if (aggregator == null) {
                throw new Exception("Aggregator is not Count Aggregator type.");
            }

            _noofInstance += agg.NoofInstance;
            _sumValue += agg.NoofInstance;
        }

        public override void PerformAggregation(RowInstanceData row) {
            string rowValue = row.GetViewValue(_viewName);
            decimal numValue = -1;
            // Rows whose value is missing or not numeric are skipped, and the parsed number itself
            // is never used: "12.5" and "0" each add one, while "abc" adds nothing.
            if (decimal.TryParse(rowValue, out numValue)) {
                _sumValue ++;
                _noofInstance ++;
            }
        }
    }
}
