/*
 * Defines plain statement holders for the rule engine: a Statement with a type, expression and
 * value, and a ConditionalStatement built from an evaluation ID.
 */
namespace Norvano.VW.RT.Web.iRule.Engine.ControlStatements
{
    using Norvano.VW.RT.Web.Core;

    public class Statement : IStatement
    {
        public StatementType StatementType { get; set; }

        public string Expression { get; set; }

        public string Value { get; set; }

        public Statement() { }

        public Statement(StatementType statementType, string expression)
        {
            this.StatementType = statementType;
            this.Expression = expression;
        }
    }

    public class ConditionalStatement : Statement
    {
        public string EvalID { get; set; }

        /// <summary>
        /// The evalID is stored both as the base Expression and as EvalID, with the type fixed to
        /// ConditionalStatement.
        /// </summary>
        public ConditionalStatement(string evalID)
            : base(StatementType.ConditionalStatement, evalID)
        {
            this.EvalID = evalID;
        }
    }
}
