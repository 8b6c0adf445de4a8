using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.Core;

namespace Norvano.VW.RT.Web.iRule.Engine.ControlStatements
{
    /// <summary>
    /// ForEachStatement
    /// 
    /// Represents a foreach statement
    /// </summary>
    public class ForEachStatement : Statement
    {
        /// <summary>
        /// ForEachType
        /// 
        /// Gets/Sets the ForEachType of grid
        /// </summary>
        public ForEachType ForEachType
        { get; set; }

        /// <summary>
        /// GridName
        /// 
        /// Gets/Sets the grid name
        /// </summary>
        public string GridName
        { get; set; }

        /// <summary>
        /// ForEachStatement
        /// 
        /// Default Constructor
        /// </summary>
        public ForEachStatement(ForEachType foreachType, string gridName)
            : base(StatementType.LoopStatement, string.Empty)
        {
            // Stored as given; the statement type is always LoopStatement and the base gets an
            // empty second argument.
            ForEachType = foreachType;
            GridName = gridName;
        }
    }
}
