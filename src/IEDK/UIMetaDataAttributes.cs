namespace Norvano.VW.RT.Web.IEDK
{
    using System;
    using System.Collections.Generic;

    using Norvano.VW.RT.Web.Controls;
    using Norvano.VW.RT.Web.Core;
    using Norvano.VW.RT.Web.UIMetaDataTypes;

    /// <summary>Names and descriptions of a screen, and the tab it opens on.</summary>
    [Serializable]
    public class ILBOContext
    {
        public string ComponentName { get; set; }
        public string ComponentDesc { get; set; }
        public string ActivityName { get; set; }
        public string ActivityDesc { get; set; }
        public string ILBOName { get; set; }
        public string ILBODesc { get; set; }
        public string DefaultTabName { get; set; }
    }

    /// <summary>Services run while the screen loads, and how it behaves.</summary>
    [Serializable]
    public class BehavioralAttributes
    {
        public string InitService { get; set; }
        public string FetchService { get; set; }
        public bool LinkPublished { get; set; }
        public bool InlineTab { get; set; }
        public string AppStateControl { get; set; }
        public bool ClientExtension { get; set; }
    }

    /// <summary>A control of a page.</summary>
    [Serializable]
    public class ControlAttributes
    {
        public string ControlName { get; set; }
        public CONTROLTYPE ControlType { get; set; }
        public bool BaseArtifact { get; set; }
        /// <summary>Visible rows of a grid.</summary>
        public int RowCount { get; set; }

        internal List<GridColumnAttributes> Views = new List<GridColumnAttributes>();
    }

    /// <summary>A layout element (section, button, link) of a page.</summary>
    [Serializable]
    public class LayoutControlAttributes
    {
        public string ControlName { get; set; }
        public LAYOUTCONTROLTYPE ControlType { get; set; }
        public bool BaseArtifact { get; set; }
    }

    /// <summary>A view of a control.</summary>
    [Serializable]
    public class ViewAttributes
    {
        public string ViewName { get; set; }
        public bool Visible { get; set; }
        public DATATYPE DataType { get; set; }
        /// <summary>Precision name of a numeric view (SCT_&lt;name&gt;_PRECISION).</summary>
        public string PrecisionValue { get; set; }
        public string HelpView { get; set; }
        public string OnStateValue { get; set; }
        public string OffStateValue { get; set; }
        public string DefaultValue { get; set; }

        internal string[] EnumValues;
        internal string SynchronizeView;
    }

    /// <summary>A view of a grid, seen as a column.</summary>
    [Serializable]
    public class GridColumnAttributes : ViewAttributes
    {
        public VIEWTYPE ViewType { get; set; }
        public string LinkedView { get; set; }
    }

    /// <summary>A grid view kept in step with another view.</summary>
    [Serializable]
    public class SynchronizeViewAttributes
    {
        public string ViewName { get; set; }
        public string SynchronizeView { get; set; }
    }

    /// <summary>A user task.</summary>
    [Serializable]
    public class TaskAttributes
    {
        public TASKTYPE TaskType { get; set; }
        /// <summary>Service the task runs, or "".</summary>
        public string ServiceName { get; set; }
        /// <summary>Link the task follows, or "".</summary>
        public string LinkID { get; set; }
        public string PostHelpTask { get; set; }
        public string PostLinkTask { get; set; }
        public string ReportName { get; set; }

        internal TaskDataAttributes Data;
        internal SubscriberLinkAttributes Link;
        internal SubscriberDataAttributes[] LinkData;
    }

    /// <summary>Controls to render after a task: in full (RC) or modified only (RM).</summary>
    [Serializable]
    public class TaskDataAttributes
    {
        public List<string> RCTaskData { get; set; }
        public List<string> RMTaskData { get; set; }
        /// <summary>Other tabs the task changes, each followed by ";".</summary>
        public string dirtyTabs { get; set; }
    }

    /// <summary>The screen a task's link opens.</summary>
    [Serializable]
    public class SubscriberLinkAttributes
    {
        public string LinkID { get; set; }
        public string ParentComponentName { get; set; }
        public string ParentActivityName { get; set; }
        public string ParentILBOName { get; set; }
        public string ChildComponentName { get; set; }
        public string ChildActivityName { get; set; }
        public string ChildILBOName { get; set; }
        /// <summary>1 opens the child as an EDK screen, 2 as a metadata screen.</summary>
        public int ChildActivityExtentionType { get; set; }
    }

    /// <summary>A data item a link carries, bound to a control view of this screen.</summary>
    [Serializable]
    public class SubscriberDataAttributes
    {
        public string DataItemName { get; set; }
        public FLOWDIRECTION FlowDirection { get; set; }
        public bool RetrieveMultiple { get; set; }
        public string ControlName { get; set; }
        public string ViewName { get; set; }
    }

    /// <summary>The control view behind a published data item; ControlName is null when none.</summary>
    [Serializable]
    public class PublisherDataAttributes
    {
        public string ControlName { get; set; }
        public string ViewName { get; set; }
        public CONTROLTYPE ControlType { get; set; }

        internal string LinkID;
        internal string DataItemName;
        internal FLOWDIRECTION FlowDirection;
    }

    /// <summary>A service the screen calls.</summary>
    [Serializable]
    public class ServiceAttributes
    {
        public string ComponentName { get; set; }
        public bool BaseArtifact { get; set; }
        public int TransScope { get; set; }
        public string[] SegmentNames { get; set; }

        internal string Name;
        internal List<SegmentAttributes> Segments = new List<SegmentAttributes>();
    }

    /// <summary>A segment of a service.</summary>
    [Serializable]
    public class SegmentAttributes
    {
        public string Name { get; set; }
        public int SeqNo { get; set; }
        public bool MultiInstance { get; set; }
        public FLOWDIRECTION FlowDirection { get; set; }
        public bool bFilling { get; set; }

        internal List<DIAttributes> DataItems = new List<DIAttributes>();
    }

    /// <summary>A data item of a segment, bound to a control view or to a property.</summary>
    [Serializable]
    public class DIAttributes
    {
        public string Name { get; set; }
        public string ControlName { get; set; }
        public string ViewName { get; set; }
        public FLOWDIRECTION FlowDirection { get; set; }
        public string PrecisionType { get; set; }
        /// <summary>True when the item is bound to a property (PropType, PropName) of ControlName.</summary>
        public bool PropDI { get; set; }
        public ELEMENTTYPE ElementType { get; set; }
        public DIPropertyType PropType { get; set; }
        public PropertyNames PropName { get; set; }
    }

    /// <summary>A report a REPORT task opens.</summary>
    [Serializable]
    public class ReportAttributes
    {
        public string RPTContext { get; set; }
        public string RPTType { get; set; }

        internal string Name;
    }

    /// <summary>A user-defined-screen extension entry of the base screen.</summary>
    [Serializable]
    public class UDSExtensionInfo
    {
    }

    /// <summary>A quick-view entry of the screen.</summary>
    [Serializable]
    public class UDSEzeeViewInfo
    {
    }
}
