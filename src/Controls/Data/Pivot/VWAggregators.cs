/*
 * Bundles several aggregators for one pivot cell. Each row passed in is fed to all of them,
 * counted, and its instance number recorded, and Value returns their results in the order they
 * were added.
 */
using Norvano.VW.RT.Web.Utility;
using System.Collections.Generic;
namespace Norvano.VW.RT.Web.Controls.Data.Pivot
{
    public sealed class VWAggregators
    {
        public void Add(IVWAggregator vwAggregator)
        {
            _aggregators.Add(vwAggregator);
        }

        private List<IVWAggregator> _aggregators = new List<IVWAggregator>();
        private List<long> _aggInstances = new List<long>();
        private int _noofInstance = 0;

        public int NoofInstance
        {
            get
            {
                return _noofInstance;
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the recorded instances.
        /// </summary>
        public long[] RowInstances
        {
            get
            {
                return _aggInstances.ToArray();
            }
        }


        public object Value
        {
            get
            {
                object[] value = new object[_aggregators.Count];
                for (int index = 0; index < value.Length; index++)
                {
                    value[index] = _aggregators[index].Value;
                }
                return value;
            }
        }


        /// <summary>
        /// Merges aggregators by position, so both bundles must hold the same aggregators in the
        /// same order. The counts are added and the other bundle's row instances are appended.
        /// </summary>
        public void MergeAggregator(VWAggregators aggrs)
        {
            _noofInstance += aggrs._noofInstance;
            for (int index = 0; index < _aggregators.Count; index++)
            {

                _aggregators[index].MergeAggregator(aggrs._aggregators[index]);
            }
            long[] rowInstnace = aggrs.RowInstances;
            for (int index = 0; index < rowInstnace.Length; index++)
            {
                long rows = rowInstnace[index];
                _aggInstances.Add(rows);
            }
        }

        public void PerformAggregation(RowInstanceData row)
        {
            _noofInstance++;
            foreach (IVWAggregator aggregator in _aggregators)
            {
                aggregator.PerformAggregation(row);
            }
            _aggInstances.Add(row.Instance);
        }
    }
}
