/*
 * Holds one message statement for the rule engine: its ID, set at construction with the
 * MessageStatement type, plus settable text, severity, and the control, view and instance to
 * focus.
 */
namespace Norvano.VW.RT.Web.iRule.Engine.ControlStatements {
    public class MessageStatement : Statement {
        public string MessageID { get; set; }
        public string Message { get; set; }
        public int Severity { get; set; }
        public string FocusControl { get; set; }
        public string FocusView { get; set; }
        public long FocusInstance { get; set; }

        public MessageStatement(string messageID)
            : base(RT.Web.Core.StatementType.MessageStatement, string.Empty) {
            MessageID = messageID;
        }
    }
}
