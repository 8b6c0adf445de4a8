using System;

namespace Norvano.VW.RT.State
{
    /// <summary>
    /// One user request to the session manager: the screen, control and event it came from, and
    /// the screen it leads to (the traversal), carried through the asynchronous stages.
    /// </summary>
    [Serializable]
    public class VWRequestState : VWMsgRequest
    {
        public VWRequestState(string componentName, string activityName, string ilboCode, string tabName, int extendedActivityType,
            string control, string view, string eventName, string eventDetails, bool trace, int operationTimeout)
        {
            ComponentName = componentName;
            LComponentName = componentName;
            ActivityName = activityName;
            ILBOCode = ilboCode;
            TabName = tabName;
            ExtendedActivityType = extendedActivityType;
            Control = control;
            View = view;
            EventName = eventName;
            EventDetails = eventDetails;
            Trace = trace;
            OperationTimeout = operationTimeout;
        }

        public string ActivityName { get; set; }
        public string ILBOCode { get; set; }
        public string TabName { get; set; }
        public int ExtendedActivityType { get; set; }
        /// <summary>Component of the request as launched; service calls overwrite ComponentName.</summary>
        public string LComponentName { get; set; }
        public string Control { get; set; }
        public string View { get; set; }
        public string EventName { get; set; }
        /// <summary>The task being run: the pending post-help or post-link task, else EventName.</summary>
        public string TaskName
        {
            get { return !string.IsNullOrEmpty(PostHelpTask) ? PostHelpTask : !string.IsNullOrEmpty(PostLinkTask) ? PostLinkTask : EventName; }
            set { EventName = value; }
        }
        public string EventDetails { get; set; }
        public bool Trace { get; set; }
        /// <summary>Timeout for the server call.</summary>
        public int OperationTimeout { get; set; }

        public string ChildComponentName { get; set; }
        public string ChildActivityName { get; set; }
        public string ChildILBOCode { get; set; }
        public int ExtendedChildActivityType { get; set; }
        public string ParentComponentName { get; set; }
        public string ParentActivityName { get; set; }
        public string ParentILBOCode { get; set; }
        /// <summary>Check the user's rights on the child screen even though it has a parent.</summary>
        public bool EnforceSecurity { get; set; }

        public string LinkID { get; set; }
        public string DirectReportTask { get; set; }
        public string PostHelpTask { get; set; } = string.Empty;
        public string PostLinkTask { get; set; } = string.Empty;
        /// <summary>True for a task the user started (audited, post-processed).</summary>
        public bool UserTask { get; set; }
        /// <summary>AuditState setting: 0 off, 2 and above audits user tasks.</summary>
        public int AuditState { get; set; }
        public string ReqID { get; set; }
        public DateTime StartTime { get; set; }

        /// <summary>Sets the screen to open and its parent screen.</summary>
        public void SetTraversal(string childActivityName, string childILBOCode, string parentActivityName, string parentILBOCode)
        {
            ChildActivityName = childActivityName;
            ChildILBOCode = childILBOCode;
            ParentActivityName = parentActivityName;
            ParentILBOCode = parentILBOCode;
        }

        /// <summary>Sets the screen to open with its component and extension type, and its parent.</summary>
        public void SetTraversal(string childComponentName, string childActivityName, string childILBOCode, int extendedChildActivityType,
            string parentComponentName, string parentActivityName, string parentILBOCode)
        {
            SetTraversal(childActivityName, childILBOCode, parentActivityName, parentILBOCode);
            ChildComponentName = childComponentName;
            ExtendedChildActivityType = extendedChildActivityType;
            ParentComponentName = parentComponentName;
        }

        /// <summary>As the 7-argument form; enforceSecurity asks for the rights check on the child.</summary>
        public void SetTraversal(string childComponentName, string childActivityName, string childILBOCode, int extendedChildActivityType,
            string parentComponentName, string parentActivityName, string parentILBOCode, bool enforceSecurity)
        {
            SetTraversal(childComponentName, childActivityName, childILBOCode, extendedChildActivityType, parentComponentName, parentActivityName, parentILBOCode);
            EnforceSecurity = enforceSecurity;
        }
    }
}
