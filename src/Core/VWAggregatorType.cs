/*
 * Aggregations a pivot fact field can use: Sum, Count and Average, numbered 0 to 2.
 */
namespace Norvano.VW.RT.Web.Core
{
    public enum VWAggregatorType
    {
        Sum,
        Count,
        Average
    }
}
