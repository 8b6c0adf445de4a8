// Enums of the screen metadata (UIMetaData). Each lives in the namespace its callers import;
// where callers spell a member two ways, both names carry the same value.
namespace Norvano.VW.RT.Web
{
    /// <summary>Direction of a segment, data item or link data item.</summary>
    public enum FLOWDIRECTION
    {
        /// <summary>Into the service (sent to the server).</summary>
        InFlow = 0, Input = 0,
        /// <summary>Out of the service (written to the screen).</summary>
        OutFlow = 1, Output = 1,
        TWOWAY = 2,
        NONE = 3,
        publisher = 4,
        subscriber = 5
    }

    /// <summary>What a property data item is bound to.</summary>
    public enum ELEMENTTYPE
    {
        CONTROL = 0,
        LAYOUT = 1, Layout = 1,
        TABCONTROL = 2, Tab = 2
    }

    /// <summary>Kind of a user task; ToString() is stored as SCT_LASTTASK_TYPE.</summary>
    public enum TASKTYPE
    {
        FETCH,
        TRANS,
        SUBMIT,
        HELP,
        LINK,
        REPORT
    }
}

namespace Norvano.VW.RT.Web.IEDK
{
    /// <summary>
    /// Control kinds. Each name CreateControls switches on shares its value with the name
    /// InitializeControls switches on, so one metadata type passes both.
    /// </summary>
    public enum CONTROLTYPE
    {
        RSEdit = 0, Edit = 0,
        RSTextArea = 1, RichTextBox = 1,
        RSGroup = 2, Group = 2,
        RSDisplayOnly = 3, File = 3,
        RSCheck = 4, CheckBox = 4,
        RSCombo = 5, Combo = 5,
        RSGrid = 6, Grid = 6, multiLine = 6,
        /// <summary>Identified as a plain edit (ListEdit renders as RSEdit).</summary>
        iEDK_CT = 7, ListEdit = 7,
        /// <summary>Same values as ControlType.RSTreeGrid, RSStackedLinks and RSPivotGrid.</summary>
        TreeGrid = 8, StackedLinks = 9, PivotGrid = 10
    }

    /// <summary>Data type of a view.</summary>
    public enum DATATYPE
    {
        ILB_CHAR,
        ILB_INT,
        ILB_NUMERIC,
        ILB_DATE,
        ILB_TIME,
        ILB_DATE_TIME,
        ILB_ENUMERATED, ENUMERATION = ILB_ENUMERATED
    }

    /// <summary>How a grid column is shown.</summary>
    public enum VIEWTYPE
    {
        VW_EDITBOX,
        VW_DISPLAYONLY,
        VW_COMBOBOX,
        VW_CHECKBOX,
        VW_LISTEDITBOX
    }
}

namespace Norvano.VW.RT.Web.UIMetaDataTypes
{
    /// <summary>Layout element kinds.</summary>
    public enum LAYOUTCONTROLTYPE
    {
        Section,
        Button,
        Link
    }
}

namespace Norvano.VW.RT.Web.UIMetaData
{
    /// <summary>Screen kinds a link or recent-activity entry names.</summary>
    public enum ILBOType
    {
        edk = 1,
        root,
        maintain,
        online,
        stack
    }

    /// <summary>Extended activity kinds; DOCUMENT activities are built from screen metadata.</summary>
    public enum CExtendedActivityType
    {
        DOCUMENT = 2
    }
}
