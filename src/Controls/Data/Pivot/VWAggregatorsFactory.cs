/*
 * Collects aggregator factories for sum, count and average, each bound to a view name, and builds
 * a new VWAggregators set from them on demand. AddAggregator is called once per wanted aggregate.
 * Each later call to Create asks every registered factory for a fresh aggregator, in the order the
 * factories were added.
 */
namespace Norvano.VW.RT.Web.Controls.Data.Pivot
{
    using System;
    using System.Collections.Generic;
    using Norvano.VW.RT.Web.Core;

    /// <summary>
    /// Class VWAggregatorsFactory
    /// </summary>
    public sealed class VWAggregatorsFactory
    {
        /// <summary>
        /// The _vwaggregatorfactory
        /// </summary>
        private List<IVWAggregatorFactory> _vwaggregatorfactory = new List<IVWAggregatorFactory>();

        /// <summary>
        /// Gets the aggregator factory.
        /// </summary>
        /// <value>The aggregator factory.</value>
        public IVWAggregatorFactory[] AggregatorFactory
        {
            get
            {
                // Returns a copy of the list, so changes made to the returned array leave the
                // registered factories as they are.
                return _vwaggregatorfactory.ToArray();
            }
        }

        /// <summary>
        /// Adds the aggregator.
        /// </summary>
        /// <param name="viewName">Name of the view.</param>
        /// <param name="aggregatorType">Type of the aggregator.</param>
        public void AddAggregator(string viewName, VWAggregatorType aggregatorType)
        {
            // Adding the same type for the same view twice registers two factories, so Create will
            // build two aggregators for it.
            switch (aggregatorType)
            {
                case VWAggregatorType.Sum:

                    _vwaggregatorfactory.Add(new VWSumAggregatorFactory(viewName));

                    break;
                case VWAggregatorType.Count:

                    _vwaggregatorfactory.Add(new VWCountAggregatorFactory(viewName));

                    break;
                case VWAggregatorType.Average:

                    _vwaggregatorfactory.Add(new VWAvgAggregatorFactory(viewName));

                    break;
                default:

                    // Any other type value throws here, before the list changes.
                    throw new Exception("Invalid Aggregator Type or Missing Implementation");
            }
        }

        /// <summary>
        /// Creates this instance.
        /// </summary>
        /// <returns>VWAggregators.</returns>
        public VWAggregators Create()
        {
            VWAggregators vwagrregators = new VWAggregators();

            foreach (IVWAggregatorFactory vwaggregatorfactory in _vwaggregatorfactory)
            {
                // Factories are asked in registration order, so the aggregators in the set keep
                // that order.
                vwagrregators.Add(vwaggregatorfactory.Create());
            }

            return vwagrregators;
        }
    }
}
