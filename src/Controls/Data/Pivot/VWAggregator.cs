/*
 * Aggregators that total or average the numeric values of one view across row instances. Rows are
 * fed in one at a time through PerformAggregation, which parses the view's value as a decimal and
 * skips rows whose value does not parse. MergeAggregator folds in another aggregator of the same
 * kind, so partial results can be combined. Value exposes the running result and NoofInstance
 * counts the rows that contributed.
 */
using System;
using System.Collections.Generic;

namespace Norvano.VW.RT.Web.Controls.Data.Pivot
{
    public abstract class VWAggregator : IVWAggregator
    {
        protected String _viewName = String.Empty;
        /// <summary>
        /// The reported result: a running sum in VWSumAggregator, a rounded average in
        /// VWAvgAggregator.
        /// </summary>
        protected Decimal _sumValue = 0;
        protected long _noofInstance = 0;

        #region IVWAggregator Members

        public long NoofInstance
        {
            get { return _noofInstance; }
        }

        public object Value
        {
            get { return _sumValue; }
        }

        public String ViewName
        {
            get { return _viewName; }
        }

        /// <summary>
        /// The base implementations of this method and PerformAggregation do nothing; the derived
        /// classes supply the behaviour.
        /// </summary>
        public virtual void MergeAggregator(IVWAggregator agg)
        {
        }

        public virtual void PerformAggregation(RowInstanceData row)
        {
        }

        #endregion
    }
    /// <summary>
    /// iRule Aggregator Class to perform Sum operation over the given view
    /// </summary>
    public sealed class VWSumAggregator : VWAggregator
    {
        public VWSumAggregator(String viewName)
        {
            _viewName = viewName;
        }

        #region IVWAggregator Members

        public override void MergeAggregator(IVWAggregator agg)
        {
            VWSumAggregator aggregator = agg as VWSumAggregator;
            if (aggregator == null)
            {
                throw new Exception("Aggregator is not Sum Aggregator type.");
            }
            // Merging adds both totals and both counts: 5.5 over 2 rows merged with 4 over 1 row
            // gives 9.5 over 3.
            this._sumValue += (Decimal)agg.Value;
            this._noofInstance += agg.NoofInstance;
        }

        public override void PerformAggregation(RowInstanceData row)
        {
            String viewValue = row.GetViewValue(_viewName);
            Decimal viewDecimalValue = -1;
            // Decimal.TryParse uses the current culture, and empty or non-numeric values are
            // skipped and not counted. For example, "3.5", "x" and "2" give Value 5.5 and
            // NoofInstance 2.
            if (Decimal.TryParse(viewValue, out viewDecimalValue))
            {
                _sumValue += viewDecimalValue;
                _noofInstance++;
            }
        }

        #endregion
    }
    /// <summary>
    /// iRule Aggregator Class to perform Average operation over the given view
    /// </summary>
    public sealed class VWAvgAggregator : VWAggregator
    {
        /// <summary>
        /// The unrounded running total, kept apart from the rounded average so the average is
        /// always recomputed from exact figures.
        /// </summary>
        private Decimal _totalSumValue = 0;

        public Object TotalSumValue
        {
            get
            {
                return _totalSumValue;
            }
        }

        List<long> _aggInstances = new List<long>();        

        public VWAvgAggregator(String viewName)
        {
            _viewName = viewName;
        }

        #region IVWAggregator Members

        public override void MergeAggregator(IVWAggregator agg)
        {
            VWAvgAggregator aggregator = agg as VWAvgAggregator;
            if (aggregator == null)
            {
                throw new Exception("Aggregator is not AvgAggregator type.");
            }
            _noofInstance += agg.NoofInstance;
            // Totals and counts are added instead of averaging the two averages, so the result is
            // weighted by row count: total 5 over 3 rows merged with total 4 over 1 row gives 9 /
            // 4 = 2.25.
            _totalSumValue += (Decimal)aggregator.TotalSumValue;
            if (_noofInstance > 0)
            {
                // Math.Round on a decimal rounds to 2 places, with midpoints going to the even
                // digit.
                _sumValue = Math.Round(_totalSumValue / _noofInstance, 2);
            }            
        }

        public override void PerformAggregation(RowInstanceData row)
        {
            String viewValue = row.GetViewValue(_viewName);
            Decimal viewDecimalValue = -1;
            if (Decimal.TryParse(viewValue, out viewDecimalValue))
            {                
                _totalSumValue += viewDecimalValue;
                _noofInstance++;
                if (_noofInstance > 0)
                {
                    // The average is recomputed after each counted row: values 1, 2 and 2 give 5 /
                    // 3, stored as 1.67.
                    _sumValue = Math.Round(_totalSumValue / _noofInstance, 2);
                }
            }
        }

        #endregion
    }
}
