/*
 * Builds and drives a screen object from metadata held in a UIMetaData instance. The constructor
 * reads the segmentation key and login user from the session's SessionManager and sets up seven
 * context edit controls. iEDKILBOInitialize then loads the definition from a folder under the
 * application root and stores the component, activity and ILBO names as context values. It then
 * sets up tabs, then layout controls, then controls. extensionType, set during loading, gates most
 * of these passes. ExecuteService walks a service's segments and data items to configure an
 * executor before running it, and PreTaskExecution applies pre-task rules from four file levels in
 * turn.
 */
namespace Norvano.VW.RT.Web.Core
{
    using System;
    using System.Collections.Generic;
    using System.Web;
	using System.Web.UI;

    using Norvano.VW.RT.Expression;
    using Norvano.VW.RT.Web.Controls;
    using Norvano.VW.RT.Web.IEDK;
    using Norvano.VW.RT.Web.Logger;
    using Norvano.VW.RT.Web.UIMetaData;

    [Serializable]
    public partial class CILBO : IAsyncILBO, IILBOControls, IILBO, IContext
    {
        /// <summary>
        /// Used as the category of each trace write in this file, so trace lines from this class
        /// can be grouped together.
        /// </summary>
        private string _traceCategory = "CILBO()";
        /// <summary>
        /// Controls keyed by control name. InitializeControls reads entries through the indexer, so
        /// each non-base control name must already be present before that pass runs; a missing name
        /// throws KeyNotFoundException, which is logged and rethrown.
        /// </summary>
        private Dictionary<string, IControl> _iEDKControls = new Dictionary<string, IControl>();
        /// <summary>
        /// Layout elements keyed by name. InitializeLayoutControls indexes into it the same way, so
        /// each non-base layout name must already have an entry.
        /// </summary>
        private IDictionary<string, ILayoutControl> _iEDKLayoutControls = new Dictionary<string, ILayoutControl>();
        /// <summary>
        /// Stays null until AddTabControl creates it on first use, so code reading it must allow
        /// for null when no non-base tab has been added.
        /// </summary>
        private IDictionary<string, ITabControl> _tabControls = null;

        private string _sysStateId = string.Empty;

        /// <summary>
        /// Set from the result of each LoadUIDefinition call in LoadILBODefinition and exposed
        /// read-only through iEDKEIExists; false until a load succeeds.
        /// </summary>
        private bool _iEDKEIExists = false;

        /// <summary>
        /// These three names are the execution context for base services. LoadILBODefinition fills
        /// them from its arguments, with the component upper-cased, and iEDKILBOInitialize then
        /// overwrites them with the values from GetILBOContext.
        /// </summary>
        private string _componentName = "";
        private string _activityName = "";
        private string _ilboCode = "";

        /// <summary>
        /// The page, control, service, segment and data-item lookups in this file all go through
        /// this one instance.
        /// </summary>
        private Norvano.VW.RT.Web.IEDK.UIMetaData _UI =
            new Norvano.VW.RT.Web.IEDK.UIMetaData();

        /// <summary>
        /// Starts as Base. LoadILBODefinition raises it to ExtnILBO only while it is still Base,
        /// and iEDKILBOInitialize sets iEDKILBO after a successful load. InitializeTabControls,
        /// InitializeLayoutControls and ReInitializeControls do nothing while it is Base.
        /// </summary>
        private ExtensionType extensionType = CILBO.ExtensionType.Base;

        private Norvano.VW.RT.State.VWRequestState _reqState;
        private Norvano.VW.RT.Web.IEDK.BehavioralAttributes _behavioralAttribs;
        private bool _isPreProcess1;
        private bool _isPreProcess2;
        private bool _isPreProcess3;
        private bool _isInlineTab;
        private IMessage _iMessageObj;
        private Combo _ctxtswlanguage;
        private Combo _ctxtswouinstance;
        private Combo _ctxtswrole;
        private com.norvano.vw.tp.Cmtdstore uiCtxtSwData;

        /// <summary>
        /// This and the following members each forward to _UI and return its result unchanged.
        /// </summary>
        protected internal Norvano.VW.RT.Web.IEDK.UDSExtensionInfo[] UDSBaseExtensionInfo
        {
            get { return _UI.GetUDSBaseExtensionInfo(); }
        }

        protected internal Norvano.VW.RT.Web.IEDK.UDSEzeeViewInfo[] UDSEzeeViewInfo
        {
            get { return _UI.GetUDSEzeeViewInfo(); }
        }

        protected internal Norvano.VW.RT.Web.IEDK.TaskAttributes GetTaskAttributes(string TaskName)
        {
            return _UI.GetTaskAttributes(TaskName);
        }

        /// <summary>
        /// linkIndex is filled by the _UI lookup and handed back to the caller through the out
        /// parameter.
        /// </summary>
        protected internal Norvano.VW.RT.Web.IEDK.SubscriberLinkAttributes GetSubscriberLinkAttributes(
            string TaskName, out int linkIndex)
        {
            return _UI.GetSubscriberLinkAttributes(TaskName, out linkIndex);
        }

        protected internal Norvano.VW.RT.Web.IEDK.SubscriberDataAttributes[] GetSubscriberDataAttributes(
            string LinkId, int linkIndex)
        {
            return _UI.GetSubscriberDataAttributes(LinkId, linkIndex);
        }

        protected internal Norvano.VW.RT.Web.IEDK.SubscriberDataAttributes[] GetSubscriberDataAttributes(
            string LinkId)
        {
            return _UI.GetSubscriberDataAttributes(LinkId);
        }

        protected internal bool iEDKEIExists
        {
            get { return _iEDKEIExists; }
        }

        protected string AppStateControl { get; set; }

        private string AppStateControlEx { get; set; }

        /// <summary>
        /// Filled by the constructor and read by the three-argument LoadILBODefinition to pick the
        /// metadata folder.
        /// </summary>
        public string SegmentationKey { get; set; }

        /// <summary>
        /// Filled by the constructor from the SCT_LOGINUSER context value; it can be null.
        /// </summary>
        public string LoginUser { get; set; }

        public SmartLinkNavigator SmartLinkNavigator { get; set; }

        private Dictionary<string, object> _contextItems = new Dictionary<string, object>();

        /// <summary>
        /// Seven context edit controls. The constructor gives each an identity equal to its field
        /// name and one char view whose name is the field name without the leading "_con", e.g.
        /// _conrvwrt_cctxt_ou gets view rvwrt_cctxt_ou.
        /// </summary>
        private Edit _conrvwrt_cctxt_ou = new Edit();
        private Edit _conrvwrt_lctxt_ou = new Edit();
        private Edit _conrvwrt_cctxt_activity = new Edit();
        private Edit _conrvwrt_cctxt_ilbo = new Edit();

        private Edit _conrvwrt_cctxt_pcomponent = new Edit();
        private Edit _conrvwrt_cctxt_pactivity = new Edit();
        private Edit _conrvwrt_cctxt_pilbo = new Edit();

        public CILBO()
        {
            // Set before any work so that the catch block can report which method failed.
            string sFuncName = string.Empty;

            try
            {
                sFuncName = "ctor()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, sFuncName);

                // The session must hold an ISessionManager under "SessionManager". If
                // HttpContext.Current, the session or that entry is null, the next call throws
                // NullReferenceException, and an entry of another type throws
                // InvalidCastException. Either is logged and rethrown, so the object cannot be
                // built outside a request that has session state.
                ISessionManager oSessionMgr =
                    (ISessionManager) HttpContext.Current.Session["SessionManager"];
                this.SegmentationKey = oSessionMgr.GetDeploymentSegmentationName();
                // An empty segmentation name, or "depsecurityrm" in any letter case, falls back to
                // "Norvano", so metadata paths built from SegmentationKey always have a non-empty
                // segment folder.
                if (String.IsNullOrEmpty(this.SegmentationKey) || String.CompareOrdinal(this.SegmentationKey.ToLower(), "depsecurityrm") == 0)
                {
                    this.SegmentationKey = "Norvano";
                }

                // The as cast gives null instead of throwing when the value is null or is not a
                // string.
                this.LoginUser = oSessionMgr.GetContextObject().GetContextValue("SCT_LOGINUSER") as string;
                // Each context control gets its identity first and then its single view; the same
                // two steps repeat for all seven fields.
                this._conrvwrt_lctxt_ou.SetIdentity("_conrvwrt_lctxt_ou", ControlType.RSEdit);
                this._conrvwrt_lctxt_ou.AddView("rvwrt_lctxt_ou", false, "char", string.Empty, string.Empty);

                this._conrvwrt_cctxt_ou.SetIdentity("_conrvwrt_cctxt_ou", ControlType.RSEdit);
                this._conrvwrt_cctxt_ou.AddView("rvwrt_cctxt_ou", false, "char", string.Empty, string.Empty);

                this._conrvwrt_cctxt_activity.SetIdentity("_conrvwrt_cctxt_activity", ControlType.RSEdit);
                this._conrvwrt_cctxt_activity.AddView("rvwrt_cctxt_activity", false, "char", string.Empty, string.Empty);

                this._conrvwrt_cctxt_ilbo.SetIdentity("_conrvwrt_cctxt_ilbo", ControlType.RSEdit);
                this._conrvwrt_cctxt_ilbo.AddView("rvwrt_cctxt_ilbo", false, "char", string.Empty, string.Empty);

                this._conrvwrt_cctxt_pcomponent.SetIdentity(
                    "_conrvwrt_cctxt_pcomponent", ControlType.RSEdit);
                this._conrvwrt_cctxt_pcomponent.AddView(
                    "rvwrt_cctxt_pcomponent", false, "char", string.Empty, string.Empty);

                this._conrvwrt_cctxt_pactivity.SetIdentity("_conrvwrt_cctxt_pactivity", ControlType.RSEdit);
                this._conrvwrt_cctxt_pactivity.AddView(
                    "rvwrt_cctxt_pactivity", false, "char", string.Empty, string.Empty);

                this._conrvwrt_cctxt_pilbo.SetIdentity("_conrvwrt_cctxt_pilbo", ControlType.RSEdit);
                this._conrvwrt_cctxt_pilbo.AddView("rvwrt_cctxt_pilbo", false, "char", string.Empty, string.Empty);

                oSessionMgr = null;

                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "CILBO Object Initialized...");
            }
            catch (Exception ex)
            {
                // Logs with a site code, then uses a bare throw so the original stack trace is
                // kept for the caller.
                LogTraceException(sFuncName, "CILBO-ctor-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Loads the definition, then runs the setup steps in a fixed order: AddViewInfo, tabs,
        /// layout controls, controls. Tabs come first because the later passes attach their items
        /// to whatever GetTabControl returns for each page. Unlike the other methods here, any
        /// exception is logged and turned into a false return, so a missing definition and a thrown
        /// error both come back as false.
        /// </summary>
        internal bool iEDKILBOInitialize(string componentName, string activityName, string iLBOName)
        {
            string sFuncName = string.Empty;
            try
            {
                // The arguments are part of sFuncName so the trace shows which component, activity
                // and ILBO were requested.
                sFuncName = string.Format(
                    "iEDKILBOInitialize(CN={0}, AN={1}, IN={2})", componentName, activityName, iLBOName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, sFuncName);

                // On a false load none of the names, context values or passes below are applied,
                // although LoadILBODefinition has already stored the argument names.
                if (LoadILBODefinition(componentName, activityName, iLBOName))
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "iEDK ILBO Loaded...");
                    // Set after the load so it replaces the ExtnILBO value LoadILBODefinition may
                    // have chosen; the passes below skip their work while the value is Base.
                    extensionType = ExtensionType.iEDKILBO;

                    // The names are read again from the loaded context, replacing the ones
                    // LoadILBODefinition stored from the arguments, where the component had been
                    // upper-cased.
                    ILBOContext oILBOCtx = GetILBOContext();
                    _componentName = oILBOCtx.ComponentName;
                    _activityName = oILBOCtx.ActivityName;
                    _ilboCode = oILBOCtx.ILBOName;

                    // Stores the names and descriptions under six ICT_ keys through
                    // SetContextValue.
                    SetContextValue("ICT_COMPONENTNAME", _componentName);
                    SetContextValue("ICT_COMPONENTDESCRIPTION", oILBOCtx.ComponentDesc);
                    SetContextValue("ICT_ACTIVITYNAME", _activityName);
                    SetContextValue("ICT_ACTIVITYDESCRIPTION", oILBOCtx.ActivityDesc);
                    SetContextValue("ICT_ILBOCODE", _ilboCode);
                    SetContextValue("ICT_ILBODESCRIPTION", oILBOCtx.ILBODesc);

                    AddViewInfo();
                    InitializeTabControls();
                    InitializeLayoutControls();
                    InitializeControls();
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "iEDK ILBO Controls Initialized");
                    return true;
                }
                else
                {
                    TraceLogger.WriteInfo(
                        TraceLogger.ILActSwitch, _traceCategory, "iEDK ILBO does not found for the given Activity and ILBO");

                    return false;
                }
            }
            catch (Exception ex)
            {
                // Only the message is traced; the exception is not rethrown, and the method
                // reports false.
                TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds the relative folder iEDK\&lt;SegmentationKey&gt;\&lt;component&gt;\Web, e.g.
        /// "iEDK\Norvano\SALES\Web" for component "SALES", and loads from it under the application
        /// root.
        /// </summary>
        protected bool LoadILBODefinition(string componentName, string activityName, string iLBOName)
        {
            string sFuncName = string.Empty;
            string sWebXmlPath = string.Empty;

            try
            {
                sFuncName = string.Format(
                    "LoadILBODefinition(CN={0}, AN={1}, IN={2})", componentName, activityName, iLBOName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, sFuncName);

                sWebXmlPath = string.Format("iEDK\\{0}\\{1}\\Web", this.SegmentationKey, componentName);
                // Delegates to the four-argument overload, which makes the relative folder
                // absolute.
                return LoadILBODefinition(componentName, activityName, iLBOName, sWebXmlPath);
            }
            catch (Exception ex)
            {
                LogTraceException(sFuncName, "CILBO-LILBOD-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Resolves webXmlPath against the application root and loads it into _UI. On success it
        /// builds behaviors and controls from it and applies a default tab. The name fields are
        /// stored whether or not the load succeeds.
        /// </summary>
        protected bool LoadILBODefinition(
            string componentName, string activityName, string iLBOName, string webXmlPath)
        {
            string sFuncName = string.Empty;

            try
            {
                sFuncName = string.Format(
                    "LoadILBODefinition(CN={0}, AN={1}, IN={2})", componentName, activityName, iLBOName);
                TraceLogger.Write(
                    TraceLogger.ILActSwitch, _traceCategory, sFuncName);

                // MapPath("~") gives the physical application root, and the relative folder is
                // appended after a backslash, e.g. root C:\site with iEDK\Norvano\SALES\Web gives
                // C:\site\iEDK\Norvano\SALES\Web.
                string phyMapPath = HttpContext.Current.Server.MapPath("~");
                webXmlPath = string.Format("{0}\\{1}", phyMapPath, webXmlPath);

                // The result is kept in _iEDKEIExists and also decides whether the creation steps
                // below run.
                _iEDKEIExists = _UI.LoadUIDefinition(componentName, activityName, iLBOName, webXmlPath);

                // Upper-casing makes the stored component independent of the caller's casing, e.g.
                // sales becomes SALES; activity and ILBO code are kept as given.
                _componentName = componentName.ToUpper();
                _activityName = activityName;
                _ilboCode = iLBOName;

                if (_iEDKEIExists)
                {
                    TraceLogger.WriteInfo(
                        TraceLogger.ILActSwitch, _traceCategory,
                        "ILBO Extension Loaded ...");
                    // Only a Base value is raised to ExtnILBO; an iEDKILBO value that is already
                    // set is kept.
                    extensionType = extensionType == ExtensionType.Base ? ExtensionType.ExtnILBO : extensionType;

                    // These steps run only after a successful load, so nothing is created from a
                    // definition that was not found.
                    DetermineILBOBehaviors();
                    CreateLayoutControls();
                    CreateControls();

                    // The context's default tab is applied only when it is non-empty and no tab is
                    // active yet, so a tab that is already chosen is not overridden.
                    ILBOContext oILBOCtx = GetILBOContext();
                    if (!
                        string.IsNullOrEmpty(oILBOCtx.DefaultTabName) &&
                        string.IsNullOrEmpty(this.GetActiveTab()))
                    {
                        this.SetActiveTab(oILBOCtx.DefaultTabName);
                    }
                }

                return _iEDKEIExists;
            }
            catch (Exception ex)
            {
                LogTraceException(sFuncName, "CILBO-LILBOD-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Walks each page name from the metadata. For every non-base control on a found page, it
        /// maps its CONTROLTYPE to a ControlType and sets the control's identity. It also attaches
        /// the control to the page's tab when GetTabControl returns one. Pages that are not found
        /// and pages with no control list are only traced.
        /// </summary>
        protected void InitializeControls()
        {
            string sFuncName = string.Empty;

            try
            {
                sFuncName = "InitializeControls()";
                TraceLogger.Write(
                    TraceLogger.ILActSwitch, _traceCategory, sFuncName);

                string[] sPageNames = _UI.GetPageNames();

                foreach (string sPageName in sPageNames)
                {
                    int iPageIndex = _UI.LocatePage(sPageName);

                    // A negative index is treated as page not found; that page is traced and
                    // skipped.
                    if (iPageIndex >= 0)
                    {
                        TraceLogger.WriteInfo(
                            TraceLogger.ILActSwitch, _traceCategory, string.Format(
                                                                         "Initializing Tab \"{0}\" Controls...",
                                                                         sPageName));

                        // A null result leaves this page's controls with an identity but not
                        // attached to any tab.
                        ITabControl tabControl = GetTabControl(sPageName);

                        ControlAttributes[] sCtrlsInfo = _UI.GetControls(iPageIndex);

                        if (sCtrlsInfo != null)
                        {
                            TraceLogger.WriteInfo(
                                TraceLogger.ILActSwitch, _traceCategory, string.Format(
                                                                             "Control Extention found for the Tab \"{0}\" ...",
                                                                             sPageName));
                            int iCount = sCtrlsInfo.Length;

                            for (int iCtrlsCount = 0; iCtrlsCount < iCount; iCtrlsCount++)
                            {
                                // Base artifacts are skipped, so only extension controls get an
                                // identity here.
                                if (!sCtrlsInfo[iCtrlsCount].BaseArtifact)
                                {
                                    ControlAttributes oCtrlAttrs = sCtrlsInfo[iCtrlsCount];
                                    TraceLogger.WriteInfo(
                                        TraceLogger.ILActSwitch, _traceCategory,
                                        string.Format(
                                            "Processing {0} Control Name \"{1}\" ..",
                                            oCtrlAttrs.ControlType, oCtrlAttrs.ControlName));

                                    CONTROLTYPE enCtrlType = oCtrlAttrs.ControlType;
                                    // This starting value is always replaced in the switch, or the
                                    // default case throws.
                                    ControlType ctrlType = ControlType.RSEdit;

                                    switch (enCtrlType)
                                    {
                                        case CONTROLTYPE.RSEdit:
                                        // iEDK_CT controls are handled as plain edit controls.
                                        case CONTROLTYPE.iEDK_CT:
                                            {
                                                ctrlType = ControlType.RSEdit;
                                                break;
                                            }

                                        case CONTROLTYPE.RSCombo:
                                            {
                                                ctrlType = ControlType.RSCombo;
                                                break;
                                            }

                                        case CONTROLTYPE.RSGrid:
                                            {
                                                ctrlType = ControlType.RSGrid;
                                                break;
                                            }

                                        // Tree and pivot grids and stacked links share their values with ControlType.
                                        case CONTROLTYPE.TreeGrid:
                                        case CONTROLTYPE.PivotGrid:
                                        case CONTROLTYPE.StackedLinks:
                                            {
                                                ctrlType = (ControlType)enCtrlType;
                                                break;
                                            }

                                        case CONTROLTYPE.RSCheck:
                                            {
                                                ctrlType = ControlType.RSCheck;
                                                break;
                                            }

                                        case CONTROLTYPE.RSGroup:
                                            {
                                                ctrlType = ControlType.RSGroup;
                                                break;
                                            }

                                        case CONTROLTYPE.RSTextArea:
                                            {
                                                ctrlType = ControlType.RSTextArea;
                                                break;
                                            }

                                        case CONTROLTYPE.RSDisplayOnly:
                                            {
                                                ctrlType = ControlType.RSDisplayOnly;
                                                break;
                                            }
                                        // An unmapped type stops the whole pass: the exception
                                        // reaches the catch below and is logged and rethrown, so
                                        // later controls and pages are not processed.
                                        default:
                                            throw new Exception("Invalid Control Type");
                                    }

                                    // The entry must already exist in _iEDKControls; its identity
                                    // is the metadata's control name with the mapped type.
                                    _iEDKControls[oCtrlAttrs.ControlName].
                                                                          SetIdentity(
                                        oCtrlAttrs.ControlName,
                                        ctrlType);

                                    if (tabControl != null)
                                    {
                                        // The tab receives the control's name, not the control
                                        // object.
                                        tabControl.AddControl(oCtrlAttrs.ControlName);
                                        TraceLogger.WriteInfo(
                                            TraceLogger.ILActSwitch, _traceCategory, string.Format(
                                                                                         "Control Name:\"{0}\" is associated to the Tab :\"{1}\" ...",
                                                                                         oCtrlAttrs.ControlName, sPageName));
                                    }
                                }
                            }
                        }

                        else
                        {
                            TraceLogger.WriteInfo(
                                TraceLogger.ILActSwitch, _traceCategory, string.Format(
                                                                             "Control Extention does not found for the Tab Name:\"{0}\" ",
                                                                             sPageName));
                        }
                    }
                    else
                    {
                        TraceLogger.WriteInfo(
                            TraceLogger.ILActSwitch, _traceCategory, string.Format(
                                                                         "Tab Name:\"{0}\" does not found...",
                                                                         sPageName));
                    }
                }
            }
            catch (Exception ex)
            {
                LogTraceException(sFuncName, "CILBO-IC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Same walk as InitializeControls, for layout elements. As there, a non-base layout
        /// element on a base page gets an identity but is not attached to any tab.
        /// </summary>
        protected void InitializeLayoutControls()
        {
            string sFuncName = string.Empty;

            try
            {
                sFuncName = string.Format("InitializeLayoutControls()");
                TraceLogger.Write(
                    TraceLogger.ILActSwitch, _traceCategory, sFuncName);

                // Nothing is done for a Base ILBO; the walk runs only once an extension has been
                // loaded.
                if (extensionType != ExtensionType.Base)
                {
                    string[] sPageNames = _UI.GetPageNames();

                    foreach (string sPageName in sPageNames)
                    {
                        int iPageIndex = _UI.LocatePage(sPageName);

                        if (iPageIndex >= 0)
                        {
                            ITabControl tabControl = GetTabControl(sPageName);

                            LayoutControlAttributes[] layoutCtrlAttrs =
                                _UI.GetLayoutControls(iPageIndex);

                            if (layoutCtrlAttrs != null)
                            {
                                TraceLogger.WriteInfo(
                                    TraceLogger.ILActSwitch, _traceCategory, string.Format(
                                                                                 "Layout Controls Metadata found for the Tab Name:\"{0}\" ...",
                                                                                 sPageName));

                                int iCount = layoutCtrlAttrs.Length;
                                for (int iCtrlsCount = 0; iCtrlsCount < iCount; iCtrlsCount++)
                                {
                                    if (!layoutCtrlAttrs[iCtrlsCount].BaseArtifact)
                                    {
                                        LayoutControlAttributes sLytCtrlAttribs = layoutCtrlAttrs[iCtrlsCount];

                                        // As with controls, the name must already be a key in
                                        // _iEDKLayoutControls; the identity takes only the name,
                                        // with no type.
                                        _iEDKLayoutControls[sLytCtrlAttribs.ControlName].
                                                                                         SetIdentity(
                                            sLytCtrlAttribs.ControlName);

                                        if (tabControl != null)
                                        {
                                            tabControl.AddLayoutControl(sLytCtrlAttribs.ControlName);
                                        }
                                    }
                                }
                            }

                            else
                            {
                                TraceLogger.WriteInfo(
                                    TraceLogger.ILActSwitch, _traceCategory, string.Format(
                                                                                 "Layout Controls Metadata does not found for the Tab Name:\"{0}\" ...",
                                                                                 sPageName));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogTraceException(sFuncName, "CILBO-ILC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// For a non-Base ILBO, creates one Tab object for each non-base page, with the page name
        /// as identity and an empty second argument, and registers it through AddTabControl. Base
        /// pages produce only a trace line.
        /// </summary>
        protected void InitializeTabControls()
        {
            string sFuncName = string.Empty;

            try
            {
                sFuncName = "InitializeTabControls()";
                TraceLogger.Write(
                    TraceLogger.ILActSwitch, _traceCategory, sFuncName);

                if (extensionType != ExtensionType.Base)
                {
                    string[] sPageNames = _UI.GetPageNames();

                    foreach (string sPageName in sPageNames)
                    {
                        bool bBaseArtifact = _UI.GetPageBaseArtifact(sPageName);

                        if (!bBaseArtifact)
                        {
                            TraceLogger.WriteInfo(
                                TraceLogger.ILActSwitch, _traceCategory, string.Format(
                                                                             "Tab Name:\"{0}\" is Exntended Tab Control ...",
                                                                             sPageName));
                            Norvano.VW.RT.Web.Core.Controls.LayoutControls.Tab tabControl =
                                new Norvano.VW.RT.Web.Core.Controls.LayoutControls.Tab();

                            tabControl.SetIdentity(sPageName, string.Empty);

                            AddTabControl(tabControl);
                        }

                        else
                        {
                            TraceLogger.WriteInfo(
                                TraceLogger.ILActSwitch, _traceCategory, string.Format(
                                                                             "Tab Name:\"{0}\" is Base Tab Control ...",
                                                                             sPageName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogTraceException(sFuncName, "CILBO-ITC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Stores the tab under its Name and creates _tabControls on first use. Dictionary.Add
        /// throws ArgumentException for a name already present, so adding the same tab twice fails,
        /// and the error is logged and rethrown.
        /// </summary>
        protected void AddTabControl(ITabControl tabControl)
        {
            string sFuncName = string.Empty;

            try
            {
                sFuncName = "AddTabControl(ITabControl)";
                TraceLogger.Write(
                    TraceLogger.ILActSwitch, _traceCategory, sFuncName);

                _tabControls = _tabControls ?? new Dictionary<string, ITabControl>();

                _tabControls.Add(tabControl.Name, tabControl);

                TraceLogger.WriteInfo(
                    TraceLogger.ILActSwitch, _traceCategory, string.Format(
                                                                 "Added Tab Name:\"{0}\" in Tab Container...",
                                                                 tabControl.Name));
            }
            catch (Exception ex)
            {
                LogTraceException(sFuncName, "CILBO-ATC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Reapplies settings to controls by type. For RSCheck and RSCombo it sets view attributes.
        /// For the three grid types it sets column properties, using the page and position found
        /// for the name and false as the last argument. Edit, group, text area, display-only and
        /// stacked-link controls need no work. An unlisted type throws and stops the pass.
        /// </summary>
        protected void ReInitializeControls()
        {
            string sFuncName = string.Empty;

            try
            {
                sFuncName = "ReInitializeControls()";
                TraceLogger.Write(
                    TraceLogger.ILActSwitch, _traceCategory, sFuncName);

                if (extensionType != ExtensionType.Base)
                {
                    string[] sCtrlsInfo = _UI.GetControlNames();
                    if (sCtrlsInfo != null)
                    {
                        TraceLogger.WriteInfo(
                            TraceLogger.ILActSwitch, _traceCategory, "Controls Metadata found for ReInitializing ...");

                        int iPgIdx = 0;
                        int iCtrlIdx = 0;

                        int iCount = sCtrlsInfo.Length;
                        // Every name is processed, base artifacts included, because no
                        // BaseArtifact check is made here.
                        for (int iNameCount = 0; iNameCount < iCount; iNameCount++)
                        {
                            string sCtrlName = sCtrlsInfo[iNameCount];

                            // The lookup gives back the control's page and position in iPgIdx
                            // and iCtrlIdx.
                            ControlAttributes oCtrlAttrs = _UI.GetControlDetails(sCtrlName, out iPgIdx, out iCtrlIdx);
                            switch (oCtrlAttrs.ControlType)
                            {
                                case CONTROLTYPE.RSEdit:
                                case CONTROLTYPE.iEDK_CT:
                                    break;
                                case CONTROLTYPE.RSGroup:
                                    break;
                                case CONTROLTYPE.RSTextArea:
                                    break;
                                case CONTROLTYPE.RSDisplayOnly:
                                case CONTROLTYPE.StackedLinks:
                                    break;
                                case CONTROLTYPE.RSCheck:
                                case CONTROLTYPE.RSCombo:
                                    SetViewAttributes(sCtrlName, oCtrlAttrs.ControlType, iPgIdx, iCtrlIdx, false);
                                    break;
                                case CONTROLTYPE.RSGrid:
                                case CONTROLTYPE.TreeGrid:
                                case CONTROLTYPE.PivotGrid:
                                    SetColumnProperties(sCtrlName, iPgIdx, iCtrlIdx, false);
                                    break;
                                default:
                                    throw new Exception("Invalid Control Type");
                            }
                        }
                    }
                    else
                    {
                        TraceLogger.WriteInfo(
                            TraceLogger.ILActSwitch, _traceCategory, "Controls Metadata does not found for ReInitializing ...");
                    }
                }
            }
            catch (Exception ex)
            {
                LogTraceException(sFuncName, "CILBO-ReIC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Calls the virtual ExecuteService, so a subclass override of that method also applies to
        /// smart-link calls.
        /// </summary>
        public virtual bool SmartLinkExecuteService(string serviceName)
        {
            return ExecuteService(serviceName);
        }

        /// <summary>
        /// Passing null makes the two-argument overload take the executor from the session.
        /// </summary>
        protected virtual bool ExecuteService(string serviceName)
        {
            return ExecuteService(null, serviceName);
        }

        /// <summary>
        /// Configures an executor from the service's metadata and then runs it, returning the
        /// executor's result. If the service is found, a base service gets an execution context of
        /// component, service, activity and ILBO code, and IsDynService is set from the service's
        /// base flag. Each segment's context and each data item's source are then set in metadata
        /// order. A service not found in metadata is still executed, without any of this setup.
        /// </summary>
        protected bool ExecuteService(IServiceExecutor serviceExecutor, string serviceName)
        {
            string sFuncName = string.Empty;

            try
            {
                sFuncName = string.Format("ExecuteService(IServiceExecutor, serviceName={0})", serviceName);
                TraceLogger.Write(
                    TraceLogger.ILActSwitch, _traceCategory, sFuncName);

                // An executor passed in by the caller is used as is; only null falls back to the
                // session's SessionManager, which must be present as in the constructor.
                if (serviceExecutor == null)
                {
                    ISessionManager oSessionMgr =
                        (ISessionManager) HttpContext.Current.Session["SessionManager"];
                    serviceExecutor = oSessionMgr.GetServiceExecutor();
                }

                int iSvcIndex = 0;
                bool bBaseArtifact = false;

                // IsServiceExist also returns the service index and the base-artifact flag; that
                // index is reused by each later lookup for this service.
                if (_UI.IsServiceExist(serviceName, out iSvcIndex, out bBaseArtifact))
                {
                    TraceLogger.WriteInfo(
                        TraceLogger.ILActSwitch, _traceCategory, string.Format(
                                                                     "Metadata found for Service Name:\"{0}\" ...",
                                                                     serviceName));

                    // Segments are processed in the order of this array.
                    string[] sSegments = _UI.GetServiceSegments(serviceName, iSvcIndex);
                    int iCount = sSegments.Length;

                    if (bBaseArtifact)
                    {
                        TraceLogger.WriteInfo(
                            TraceLogger.ILActSwitch, _traceCategory, string.Format(
                                                                         "Service Name:\"{0}\" is Base Service ...",
                                                                         serviceName));

                        // Only base services get this execution context; extension services skip
                        // the call.
                        serviceExecutor.SetExecutionContext(_componentName, serviceName, _activityName, _ilboCode);
                    }
                    else
                    {
                        TraceLogger.WriteInfo(
                            TraceLogger.ILActSwitch, _traceCategory, string.Format(
                                                                         "Service Name:\"{0}\" is an Extenstion Service ...",
                                                                         serviceName));
                    }

                    ServiceAttributes svcAttrs = _UI.GetServiceAttributes(iSvcIndex);
                    // Read from the service attributes at the same index, so true means the
                    // service is not a base artifact.
                    serviceExecutor.IsDynService = !svcAttrs.BaseArtifact;

                    // Passed by ref to GetSegmentAttributes, so the value that call leaves in it
                    // is used for this segment's data-item lookups and is carried into the next
                    // segment's lookup.
                    int iSegIndex = 0;

                    for (int iNameCount = 0; iNameCount < iCount; iNameCount++)
                    {
                        SegmentAttributes sSegAttrs = _UI.GetSegmentAttributes(
                            serviceName, sSegments[iNameCount], iSvcIndex, ref iSegIndex);

                        TraceLogger.WriteInfo(
                            TraceLogger.ILActSwitch, _traceCategory, string.Format(
                                                                         "Processing Segment SeqNo:\"{0}\", Name:\"{1}\", FLowDir:\"{2}\", MultiInstance:\"{3}\", bFilling:\"{4}\" ...",
                                                                         sSegAttrs.SeqNo, sSegAttrs.Name,
                                                                         sSegAttrs.FlowDirection, sSegAttrs.MultiInstance,
                                                                         sSegAttrs.bFilling));

                        // Maps the metadata direction to FlowAttribute by number: InFlow to 0,
                        // OutFlow to 1, any other direction to 2. For example, an OutFlow segment
                        // is passed as (FlowAttribute)1.
                        FlowAttribute segFlowAttrib =
                            (FlowAttribute)
                            (sSegAttrs.FlowDirection == FLOWDIRECTION.InFlow ? 0 :
                             sSegAttrs.FlowDirection == FLOWDIRECTION.OutFlow ? 1 : 2);

                        // The sequence number is passed in its string form, e.g. 3 becomes "3".
                        serviceExecutor.SetSegmentContext(
                            sSegAttrs.Name, sSegAttrs.SeqNo.ToString(), sSegAttrs.MultiInstance,
                            segFlowAttrib, sSegAttrs.bFilling);

                        // Uses the same service index and the segment index left by
                        // GetSegmentAttributes.
                        string[] sDataItemNames = _UI.GetSegmentDataItems(serviceName, sSegments[iNameCount],
                                                                          iSvcIndex, iSegIndex);

                        int iCnt = sDataItemNames.Length;

                        for (int iDataCount = 0; iDataCount < iCnt; iDataCount++)
                        {
                            DIAttributes sDIAttrs = _UI.GetSegmentDIAttributes(serviceName, sSegments[iNameCount],
                                                                               sDataItemNames[iDataCount], iSvcIndex,
                                                                               iSegIndex);

                            TraceLogger.WriteInfo(
                                TraceLogger.ILActSwitch, _traceCategory, string.Format(
                                                                             "Processing Dataitem Name:\"{0}\", VwName:\"{1}\", CtrlName:\"{2}\", FlowDir:\"{3}\" ...",
                                                                             sDIAttrs.Name, sDIAttrs.ViewName,
                                                                             sDIAttrs.ControlName,
                                                                             sSegAttrs.FlowDirection));

                            // Each data item's own direction is mapped the same way as the
                            // segment's.
                            FlowAttribute diFlowAttrib =
                                (FlowAttribute)
                                (sDIAttrs.FlowDirection == FLOWDIRECTION.InFlow ? 0 :
                                 sDIAttrs.FlowDirection == FLOWDIRECTION.OutFlow ? 1 : 2);

                            // Plain items are bound to a control and view of this ILBO. Property
                            // items go to the layout, tab or general property setter according to
                            // ElementType. Only the general setter also takes the view name.
                            if (!sDIAttrs.PropDI)
                            {
                                serviceExecutor.SetServiceDataSource(
                                    sDIAttrs.Name, diFlowAttrib, _ilboCode, sDIAttrs.ControlName, sDIAttrs.ViewName,
                                    sDIAttrs.PrecisionType);
                            }
                            else if (sDIAttrs.PropDI && sDIAttrs.ElementType == ELEMENTTYPE.LAYOUT)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory,
                                                      "~~~~~~~~~~~~~~~" + sDIAttrs.ControlName);

                                serviceExecutor.SetServiceLayoutPropertySource(
                                    sDIAttrs.Name, diFlowAttrib, sDIAttrs.ControlName, sDIAttrs.PropType,
                                    sDIAttrs.PropName);
                            }
                            else if (sDIAttrs.PropDI && sDIAttrs.ElementType == ELEMENTTYPE.TABCONTROL)
                            {
                                serviceExecutor.SetServiceTabPropertySource(
                                    sDIAttrs.Name, diFlowAttrib, sDIAttrs.ControlName, sDIAttrs.PropType,
                                    sDIAttrs.PropName);
                            }
                            else if (sDIAttrs.PropDI)
                            {
                                serviceExecutor.SetServicePropertySource(
                                    sDIAttrs.Name, diFlowAttrib, sDIAttrs.ControlName,
                                    sDIAttrs.ViewName, sDIAttrs.PropType, sDIAttrs.PropName);
                            }
                        }
                    }
                }

                else
                {
                    // With no metadata no context is set, but the executor is still run below.
                    TraceLogger.WriteInfo(
                        TraceLogger.ILActSwitch, _traceCategory, string.Format("Metadata does not found for Service Name:\"{0}\" ...", serviceName));
                }

                // Reached for both found and unknown services; the executor's return value becomes
                // this method's result.
                return serviceExecutor.ExecuteService();
            }

            catch (Exception ex)
            {
                LogTraceException(sFuncName, "CILBO-ES-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Runs pre-task rules for taskName from four sources in order: enterprise personalization
        /// as System, application state and application extension state as Application, then user
        /// personalization as User. The first false result stops the chain, so later levels are not
        /// processed, and true is returned only when all four succeed.
        /// </summary>
        protected bool PreTaskExecution(string taskName)
        {
            string sFuncName = string.Empty;
            try
            {
                sFuncName = string.Format("PreTaskExecution(taskName={0})", taskName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, sFuncName);
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Pre Task Execution Steps..");
                bool isSuccess = true;

                //System level personalization files
                isSuccess = ProcessTaskRules(GetEnterprisePersonalizationFilePath(), taskName,
                                            TemplateType.PreTaskRule,
                                            PropertySetter.System);

                //application level personalization files
                if (isSuccess)
                    isSuccess = ProcessTaskRules(GetApplicationStateFilePath(), taskName,
                                                TemplateType.PreTaskRule,
                                                PropertySetter.Application);
                // Application extension state is processed after base application state, with the
                // same Application setter.
                if (isSuccess)
                    isSuccess = ProcessTaskRules(GetApplicationExtnStateFilePath(), taskName,
                                                TemplateType.PreTaskRule,
                                                PropertySetter.Application);

                //user level personalization files
                if (isSuccess)
                    isSuccess = ProcessTaskRules(GetUserPersonalizationFilePath(), taskName,
                                                TemplateType.PreTaskRule,
                                                PropertySetter.User);
                return isSuccess;
            }
            catch (Exception ex)
            {
                // An exception from any level is logged and rethrown rather than turned into
                // false.
                LogTraceException(sFuncName, "CILBO-PrTE-10", ex);
                throw;
            }
        }
    }
}
