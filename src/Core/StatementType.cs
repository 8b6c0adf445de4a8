/*
 * Lists the statement kinds: assignment, set-property, conditional, loop and message.
 */
namespace Norvano.VW.RT.Web.Core
{
    public enum StatementType
    {
 
        AssignmentStatement ,
        SetPropertyStatement,
        ConditionalStatement,
        LoopStatement,
        MessageStatement
      
    }
}
