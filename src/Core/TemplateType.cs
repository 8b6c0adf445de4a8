/*
 * Enumerations shared by rules and data binding: property targets, row iteration scope, template
 * and rule kinds, transfer direction and callout timing.
 */
namespace Norvano.VW.RT.Web.Core
{        //<summary>
        //           Enumerator for Property Types for Control and Column
        //</summary>
    public enum DIPropertyType
    {
        Control,
        Column,
        Row,
        Cell,
        /// <summary>
        /// None is -1, outside the 0 to 3 range that Control through Cell take.
        /// </summary>
        None = -1
    }

    public enum ForEachType
    {
        Row,
        SelectedRow
    }


    public enum TemplateType
    {
        DefaultRule,
        /// <summary>
        /// DefaultRule is 0 and PreTaskRule is fixed at 2, so no member has the value 1, and
        /// PostTaskRule through ScreenDefaults run from 3 to 7.
        /// </summary>
        PreTaskRule = 2,
        PostTaskRule,
        ApplicationState,
        SystemState,
        Personalization,
        ScreenDefaults
    }
    public enum RuleType
    {
        Pre,
        Post,
        None
    }

    public enum TransferDirection
    {
        transferIn,
        transferOut,
        /// <summary>
        /// enForward is an alias carrying transferIn's value, 0.
        /// </summary>
        enForward = transferIn
    }

    public enum TaskCalloutMode
    {
        /// <summary>
        /// The values are single bits, 1 and 2.
        /// </summary>
        PreTask=0x0001,
        PostTask=0x0002,
    }
}
