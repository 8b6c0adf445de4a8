/*
 * A factory bound to a view and a VWAggregatorType creates aggregators, which take rows one at a
 * time, merge another aggregator's partial result and expose an untyped value.
 */
using System;

namespace Norvano.VW.RT.Web.Controls.Data.Pivot
{
    public interface IVWAggregator
    {
        String ViewName { get; }
        long NoofInstance { get;}
        object Value { get; }
        void PerformAggregation(RowInstanceData row);
        void MergeAggregator(IVWAggregator aggr);
    }

    public interface IVWAggregatorFactory
    {
        String ViewName { get; }
        Core.VWAggregatorType AggregatorType { get; }
        IVWAggregator Create();
    }
}
