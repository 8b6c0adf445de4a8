/*
 * Handles one incoming screen request for the session and turns its event name into work on screen
 * objects, answering through an IAsyncResult. BeginProcessRequest builds a fresh "trpi" response
 * document with a "sysi" element, rotates the request ID, and clears or restores messages. For
 * some events it also saves recent activities or replays a role, OU and language switch through
 * the "switchcontexts" screen object. A switch on the exact event name then either starts an
 * asynchronous launch, initialization or task on a screen object and returns that result, or does
 * the work synchronously and completes the result with no state at the end.
 * InitializeServiceExecutor and DisposeServiceExecutor bracket each piece of service work, and any
 * exception becomes messages, an optional failure audit and an exceptional async result.
 */
using System;
using System.Security.Permissions;

using System.Xml;

using System.Diagnostics;

using System.Configuration;
using System.Resources;

using System.Web;
using System.Web.UI.WebControls;

using Norvano.VW.RT.State;
using Norvano.VW.RT.AsyncResult;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.UIMetaData;
using Norvano.VW.RT.Web.Utility;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.Core;

using com.norvano.vw.config;

namespace Norvano.VW.RT.Web.Core
{
    public partial class SessionManager : 	ISessionManager,IActionHandler,IScreenObjectLauncher, 
                                            IContext,IObjectBroker,IDataBroker,IMessage,ISecurity, 
                                            IAuthorizedActivitiesAndOULists,ITrace,IReportManager, IDisposable
    {
        /// <summary>
        /// Reads the request fields, prepares the shared request state and response document, then
        /// dispatches on the event name. Some cases begin asynchronous work and return that
        /// IAsyncResult; the rest finish in-line and fall through to SetAsyncCompleted(null). The
        /// outer catch turns any failure into SetAsyncException.
        /// </summary>
        public IAsyncResult BeginProcessRequest(ReqParams reqParams, AsyncCallback cb, Object state)
        {
            // The request fields are copied into locals once. Every trace line and message string
            // below reads these locals, and the custom launch case lower-cases sActivityName and
            // sILBOCode in place, so later messages show the lower-cased values.
            string sComponentName = reqParams.ComponentName;
            string sActivityName = reqParams.ActivityName;
            string sILBOCode = reqParams.ILBOName;
            string sTabName = reqParams.TabName;
            string sControl = reqParams.ControlName;
            string sView = reqParams.ViewName;
            string sEventName = reqParams.EventName;
            string sEventDetails = reqParams.EventDetails;
            string sRoleName = reqParams.RoleName;
            string sOuId = reqParams.OuID;
            int nExtendedActivityType = reqParams.ExtendedActivityType;
            // The window name is stored upper-cased with the invariant culture, so "main" and
            // "Main" both become "MAIN" whatever the server culture is. This runs before the try,
            // so a failure here reaches the caller directly.
            _windowModel.WindowName = reqParams.WindowName.ToUpperInvariant();
            bool bTrace = reqParams.TraceFlag;
            XmlDocument oXmlRequest = reqParams.XmlTaskRequest;

            // Separator used only by the custom launch case to split a child ILBO code into two
            // parts. For example "rptmain#runrpt" splits into "rptmain" and "runrpt".
            char m_cILBOSeparator = '#';

            // This one state object is passed to every Begin* call below and is read again in the
            // catch for its AuditState.
            VWRequestState oVWRequestState = InitRequestState(reqParams);

            int nAuditState = 0;
            Cwebconfig wc = new Cwebconfig();
            // TryParse sets nAuditState to 0 when the "AuditState" setting is missing or not
            // numeric. A value of 0 means the catch only reports the exception and writes no audit
            // record.
            int.TryParse(wc.GetAppSettings("AuditState"), out nAuditState);
            oVWRequestState.AuditState = nAuditState;

            // The async result is stored in the _asyncRequest field before any branch runs and
            // carries both the caller's callback and the request state.
            _asyncRequest = new VWAsyncResult(cb, oVWRequestState);

            IAsyncResult result = null;

            #region Activity Audit

            // Both timestamps stay at DateTime.MinValue until they are set. dtLaunch is set after
            // the pre-processing below, and dtExit is assigned only in the catch.
            DateTime dtLaunch = DateTime.MinValue;
            DateTime dtExit = DateTime.MinValue;
            // Decides in the catch whether a "FAILURE" audit call is made. It is set by the
            // event-name checks before the switch and overridden in the default case.
            bool bAuditActivitySession = false;
            string serverType = null;
            // The value "CENTRALSQL" selects a different favourites task name and different
            // control and task names for the context switch further down. Any other value,
            // including null, takes the other spelling.
            serverType = ConfigurationManager.AppSettings["ServerType"];
            string strmenuType = wc.GetAppSettings("MenuType");
            #endregion

            // Everything from here on is guarded by the catch at the end. Failures in the setup
            // above are not turned into messages.
            try
            {
                // Written only when the trace switch is at Info level or higher.
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "BeginProcessRequest(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\", sTabName = \"" + sTabName + "\", sControl = \"" + sControl + "\", sView = \"" + sView + "\", sEventName = \"" + sEventName + "\", sEventDetails = \"" + sEventDetails + "\", bTrace = \"" + bTrace + "\")", "SessionManager ");

                // A new response document is made for each request. Later cases add "url" or
                // "posthlptsk" attributes to its "trpi" root and append "scri" and "tbi" children
                // to it.
                m_XMLResponseDocument = new XmlDocument();
                XmlElement oTRPElement = m_XMLResponseDocument.CreateElement("trpi");
                m_XMLResponseDocument.AppendChild(oTRPElement);

                // The "sysi" element is built first and appended after the request-ID step. It is
                // added even when that step fails and leaves it without an "rid" attribute.
                XmlElement sysInfoTag = m_XMLResponseDocument.CreateElement("sysi");
                // Using "as string" stores null when the context value is missing or is not a
                // string.
                oVWRequestState.SessionToken = GetContextValue("SCT_SESSIONTOKEN") as string;

                // A "FocusTask" request keeps the current request ID. Every other request rotates
                // it.
                if (sEventDetails != "FocusTask")
                {
                    try
                    {
                        // The order matters: the old SCT_REQID is copied into the session and the
                        // request state before a new lower-case GUID replaces it. The new value is
                        // then returned to the client as the "rid" attribute.
                        System.Web.HttpContext.Current.Session["RequestID"] = (string)GetContextValue("SCT_REQID");
                        oVWRequestState.ReqID = GetContextValue("SCT_REQID") as string;
                        SetContextValue("SCT_REQID", Guid.NewGuid().ToString().ToLower());
                        sysInfoTag.SetAttribute("rid", (string)GetContextValue("SCT_REQID"));
                    }
                    catch (Exception exp)
                    {
                        // Failures while rotating the ID go only to the default trace listener and
                        // are swallowed, so the request goes on.
                        DefaultTraceListener oListener = new DefaultTraceListener();
                        oListener.WriteLine("ILRT - Error :: - Security Validation ::" + exp.Message);
                        oListener.Dispose();
                    }
                }
                m_XMLResponseDocument.DocumentElement.AppendChild(sysInfoTag);

                // The stored request document is the source for the "trqi/scri" screen data that
                // many cases below pass to UpdateScreenData.
                m_XMLRequestDocument = oXmlRequest;

                // Every event except screen init starts with an empty message list.
                if (sEventName != "tskstdscreeninit")
                {
                    ClearMessages();
                }
                else
                {
                    // For screen init the message document is rebuilt from _lastMessageXml when
                    // that string is non-empty. Otherwise it starts as an empty XmlDocument.
                    m_XMLMessageDocument = new XmlDocument();
                    if (!string.IsNullOrEmpty(_lastMessageXml))
                    {
                        m_XMLMessageDocument.LoadXml(_lastMessageXml);
                    }
                }

                // Stays 0 for the login activity and for events not listed below. A value of 0
                // disables the recent-activity saving in the favourites, activity-list,
                // screen-init and quit paths.
                long fetchrecent = 0;

                if (sActivityName != "login")
                {
                    // This comparison lower-cases and trims the event name, so " TskStdQuit "
                    // matches here. The switch further down compares the raw name exactly.
                    if (sEventName.ToLower().Trim() == "tskstdquit"
                        || sEventName.ToLower().Trim() == "getuserfavourites"
                        || sEventName.ToLower().Trim() == "fetchactivitylist"
                        || sEventName.ToLower().Trim() == "tskstdscreeninit")
                    {
                        string recentActCount = (string)GetContextValue("SCT_RECENTACTCOUNT");
                        // An empty or null count leaves fetchrecent at 0. A non-numeric value
                        // makes long.Parse throw, and the outer catch ends the request.
                        if ((recentActCount != null) && (recentActCount != string.Empty))
                            fetchrecent = long.Parse(recentActCount);
                    }
                }
                // "secmainsrok1tr" saves recent activities even when fetchrecent is 0.
                // "getuserfavourites" saves only when a positive count is configured.
                if ((sEventName == "getuserfavourites" && fetchrecent > 0) || sEventName == "secmainsrok1tr")
                {
                    string recentOU = (string)GetContextValue("SCT_LOGINOU");
                    // The executor is created for SaveRecentActivity alone and disposed right
                    // after it.
                    InitializeServiceExecutor();
                    if (serverType == "CENTRALSQL")
                    {
                        SaveRecentActivity("organizefavourites", "organizefavourites", recentOU);
                    }
                    else
                    {
                        SaveRecentActivity("organizefavorites", "organizefavorites", recentOU);
                    }
                    DisposeServiceExecutor();
                }
                // Replays a saved role, OU and language for the activity list when recent launch
                // is on. Any exception is handled by the local catch, and the request then goes
                // on.
                if (sEventName == "fetchactivitylist" && fetchrecent > 0)
                {
                    try
                    {
                        string strRecentLaunch = (string)GetContextValue("SCT_RECENTLAUNCH");
                        string role = (string)GetContextValue("SCT_RECENTROLE");
                        string RecentOU = (string)GetContextValue("SCT_RECENTOU");
                        string RecentLang = (string)GetContextValue("SCT_RECENTLANG");
                        string LoginOu = (string)GetContextValue("SCT_LOGINOU");
                        // SCT_RECENTLAUNCH is compared trimmed and case-insensitively, so "yes" or
                        // " Yes " also pass.
                        if (strRecentLaunch != string.Empty && strRecentLaunch.ToUpper().Trim() == "YES")
                        {
                            // All three of role, OU and language must be non-empty. Otherwise only
                            // a trace line is written and no context switch happens.
                            if ((role != null) && (role != string.Empty)
                                && (RecentOU != null) && (RecentOU != string.Empty)
                                && (RecentLang != null) && (RecentLang != string.Empty))
                            {
                                #region Save the current searched activities..
                                // Recent activities are saved under the login OU before the
                                // context is switched.
                                InitializeServiceExecutor();
                                if (serverType == "CENTRALSQL")
                                {
                                    SaveRecentActivity("organizefavourites", "organizefavourites", LoginOu);
                                }
                                else
                                {
                                    SaveRecentActivity("organizefavorites", "organizefavorites", LoginOu);
                                }
                                #endregion

                                #region Switch user context activity invocation 
                                // The "switchcontexts" screen object is held in the shared smpILBO
                                // field and disposed again at the end of this block or in its
                                // catch.
                                smpILBO = GetScreenObject("switchcontexts", "switchcontexts");

                                // The launching OU is set before PreProcess2 and PreProcess3 so
                                // that pre-processing runs with it. It is set again before the
                                // second task.
                                smpILBO.SetContextValue("ICT_LAUNCHINGOU", LoginOu);
                                smpILBO.PreProcess2();
                                smpILBO.PreProcess3();

                                IControl icl;
                                string strResponse;
                                bool bTranStatus;
                                // First step: pick the role and run the role task. CENTRALSQL uses
                                // control "cmbrolename" and task "secmainsrrolenaui". Other
                                // servers use the "cmbrolehdnvw" view of "cmbrole" and task
                                // "fetchousvalidforrole".
                                if (serverType == "CENTRALSQL")
                                {
                                    icl = smpILBO.GetControl("cmbrolename");
                                    icl.SetControlValue("cmbrolename", role, 0);
                                    bTranStatus = smpILBO.PerformTask("", "secmainsrrolenaui", "", out strResponse);
                                }
                                else
                                {
                                    icl = smpILBO.GetControl("cmbrole");
                                    icl.SetControlValue("cmbrolehdnvw", role, 0);
                                    bTranStatus = smpILBO.PerformTask("", "fetchousvalidforrole", "", out strResponse);
                                }

                                // The OU and language are applied only when the role step
                                // succeeds. The role is set again because the first task may have
                                // changed the controls.
                                if (bTranStatus)
                                {
                                    bTranStatus = false;
                                    IControl ic;
                                    IControl ic1;

                                    if (serverType == "CENTRALSQL")
                                    {
                                        icl = smpILBO.GetControl("cmbrolename");
                                        icl.SetControlValue("cmbrolename", role, 0);

                                        ic = smpILBO.GetControl("cmbouinstance");
                                        ic.SetControlValue("houinstid", RecentOU, 0);

                                        ic1 = smpILBO.GetControl("cmblanguage");
                                        ic1.SetControlValue("hlangid", RecentLang, 0);
                                        smpILBO.SetContextValue("ICT_LAUNCHINGOU", LoginOu);
                                        // The CENTRALSQL path runs "secmainsrok1tr" with views
                                        // "houinstid" and "hlangid". The other path runs
                                        // "getuserfavourites" with the "...hdnvw" views.
                                        bTranStatus = smpILBO.PerformTask("", "secmainsrok1tr", "", out strResponse);
                                    }
                                    else
                                    {
                                        icl = smpILBO.GetControl("cmbrole");
                                        icl.SetControlValue("cmbrolehdnvw", role, 0);

                                        ic = smpILBO.GetControl("cmbouinstance");
                                        ic.SetControlValue("cmbouhdnvw", RecentOU, 0);

                                        ic1 = smpILBO.GetControl("cmblanguage");
                                        ic1.SetControlValue("langidhdnvw", RecentLang, 0);
                                        smpILBO.SetContextValue("ICT_LAUNCHINGOU", LoginOu);
                                        bTranStatus = smpILBO.PerformTask("", "getuserfavourites", "", out strResponse);
                                    }

                                    // A failed second step is only traced. The request is not
                                    // stopped and no message is added.
                                    if (!bTranStatus)
                                    {
                                        DefaultTraceListener oListener = new DefaultTraceListener();
                                        oListener.WriteLine("\nSessionManager::BeginProcessRequest:- Fails security context switch");
                                        oListener.Dispose();
                                    }
                                }

                                // The screen object and executor are disposed whether or not the
                                // tasks succeeded. strResponse is reused to hold the dispose
                                // result.
                                strResponse = DisposeScreenObject("switchcontexts", "switchcontexts");
                                DisposeServiceExecutor();
                                #endregion
                            }
                            else
                            {
                                // Written when role, OU or language is missing for the context
                                // switch.
                                DefaultTraceListener oListener = new DefaultTraceListener();
                                oListener.WriteLine("\nSessionManager::BeginProcessRequest:- Faile to initialize the activity - 'switchcontext'");
                                oListener.Dispose();
                            }
                        }
                    }
                    catch (Exception expd)
                    {
                        // Cleanup is repeated here because the exception may occur after the
                        // executor or screen object was created. Two messages, SM-BPR-0001 and
                        // SM-BPR-0002, record the failure, and the request still goes on to the
                        // event switch.
                        DisposeServiceExecutor();
                        string strResponse1 = DisposeScreenObject("switchcontexts", "switchcontexts");
                        DefaultTraceListener oListener = new DefaultTraceListener();
                        oListener.WriteLine("\nSessionManager::BeginProcessRequest:- Exception security context switch \nError Message :- " + expd.Message);
                        oListener.Dispose();
                        m_IMessage.AddMessage("SM-BPR-0001", "Exception", "SessionManager : BeginProcessRequest(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\", sTabName = \"" + sTabName + "\", sControl = \"" + sControl + "\", sView = \"" + sView + "\", sEventName = \"" + sEventName + "\", sEventDetails = \"" + sEventDetails + "\", bTrace = \"" + bTrace + "\")", "Callup Support Engineer", "Error");
                        m_IMessage.AddMessage("SM-BPR-0002", expd.Message, "SessionManager : BeginProcessRequest(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\", sTabName = \"" + sTabName + "\", sControl = \"" + sControl + "\", sView = \"" + sView + "\", sEventName = \"" + sEventName + "\", sEventDetails = \"" + sEventDetails + "\", bTrace = \"" + bTrace + "\")", "Callup Support Engineer", "Error");
                    }
                }

                // Runs for every request after pre-processing. dtLaunch is taken only now, so the
                // audited start time does not include the recent-activity work above.
                SetILBORequestIndex();
                dtLaunch = DateTime.Now;

                // These four standard events count as auditable sessions. The default case sets
                // its own value for user tasks.
                if (sEventName == "tskstdlaunch" || sEventName == "tskstdscreeninit" || sEventName == "tskstdquit" || sEventName == "tskstdtabinit")
                {
                    bAuditActivitySession = true;
                }

                // Only a few cases assign these locals. strUrl collects URLs returned by launch
                // helpers, and linkurl holds the EDK URL for stacked-link launches.
                IAsyncILBO oiAsyncILBO = null;

                String strUrl = string.Empty;
                String linkurl = string.Empty;               

                // Each case either assigns result from an asynchronous Begin* call or does its
                // work synchronously and leaves result null. A "break" taken early inside a case
                // also leaves result null. Both are completed after the switch.
                switch (sEventName)
                {
                    #region tskstdstlinklaunch
                    // Launches the screen that a StackedLinks control points to. The control is
                    // looked up by the request-state control name after the posted screen data is
                    // applied.
                    case "tskstdstlinklaunch":
                        {
                            smpILBO = GetScreenObject(sActivityName, sILBOCode);
                            oiAsyncILBO = smpILBO as IAsyncILBO;
                            smpILBO.UpdateScreenData(string.Empty, m_XMLRequestDocument.SelectSingleNode("trqi/scri"));

                            // If the control is missing or is not a StackedLinks, the cast gives
                            // null and nothing is launched.
                            StackedLinks oStack = oiAsyncILBO.GetControlX(oVWRequestState.Control) as StackedLinks;

                            if (oStack != null)
                            {
                                string compname = string.Empty;
                                string activityname = string.Empty;
                                string ilboname = string.Empty;
                                int ilbotype = -1;

                                compname = oStack.ComponentName;
                                activityname = oStack.ActivityName;
                                ilboname = oStack.ILBOName;
                                ilbotype = oStack.ModelType;

                                // Component, activity and ILBO names must all be non-empty and the
                                // model type must be 0 or more. Otherwise the case does nothing.
                                if (!string.IsNullOrEmpty(compname) && !string.IsNullOrEmpty(activityname) && !string.IsNullOrEmpty(ilboname) && ilbotype > -1)
                                {

                                    // EDK targets get a URL synchronously and set it on the
                                    // response. Other types start an asynchronous launch.
                                    if (ilbotype == (int)ILBOType.edk)
                                    {
                                        linkurl = LaunchEDKScreenObject(activityname.ToLowerInvariant(), ilboname.ToLowerInvariant(), string.Empty, string.Empty, sControl);
                                        m_XMLResponseDocument.DocumentElement.SetAttribute("url", linkurl);
                                        DisposeServiceExecutor();
                                    }
                                    else
                                    {
                                        // Link ID "0" is set before SetTraversal. The traversal
                                        // takes the lower-cased target as the child and the
                                        // current component, activity and ILBO from the request
                                        // state as the source.
                                        oVWRequestState.LinkID = "0";

                                        oVWRequestState.SetTraversal(compname.ToLowerInvariant(), activityname.ToLowerInvariant(), ilboname.ToLowerInvariant(), ilbotype, ((VWMsgRequest)oVWRequestState).ComponentName, oVWRequestState.ActivityName, oVWRequestState.ILBOCode);
                                        InitializeServiceExecutor();
                                        // SCT_LASTTASK_TYPE "LINK" marks the session's last task
                                        // as a link launch. The EDK-explorer launch clears the
                                        // same key to empty.
                                        SetContextValue("SCT_LASTTASK_TYPE", "LINK");
                                        result = BeginLaunchScreenObject(cb, oVWRequestState);
                                    }
                                }
                            }
                        }
                        break;
                    #endregion

                    #region tsksysuictxtswapply
                    // Applies the posted data and runs the screen's system task synchronously,
                    // since it is called with a null callback. The screen is then re-initialized
                    // asynchronously with its parent as the traversal source.
                    case "tsksysuictxtswapply":
                        {
                            smpILBO = GetScreenObject(sActivityName, sILBOCode);
                            smpILBO.UpdateScreenData(string.Empty, m_XMLRequestDocument.SelectSingleNode("trqi/scri"));
                            oiAsyncILBO = smpILBO as IAsyncILBO;

                            oiAsyncILBO.PerformSystemTask(oVWRequestState, null);
                            String strParentActivity = smpILBO.GetContextValue("ICT_PARENTACTIVITY") as string;
                            String strParentILBO = smpILBO.GetContextValue("ICT_PARENTILBO") as string;

                            if (!string.IsNullOrEmpty(sTabName))
                            {
                                // A tab name is made the active tab only when one was posted.
                                oiAsyncILBO.SetActiveTab(sTabName);
                            }
                            smpILBO.ResetControls();

                            oVWRequestState.SetTraversal(sActivityName, sILBOCode, strParentActivity, strParentILBO);
                            InitializeServiceExecutor();
                            result = BeginInitializeILBO(smpILBO, cb, oVWRequestState);
                        }
                        break;
                    #endregion

                    #region tsklaunchudsexten
                    // The first linked screen-object entry (index 1) supplies the link attribute,
                    // ILBO name and control used as the traversal's source.
                    case "tsklaunchudsexten":
                        {
                            string strLinkedInfoAtt = string.Empty;
                            string strLinkedInfoActName = string.Empty;
                            string strLinkedInfoILBOName = string.Empty;
                            string strLinkedInfoDisplay = string.Empty;
                            string strLinkedInfoControl = string.Empty;
                            string strLinkedInfoData = string.Empty;
                            GetScreenObjInfo(1, out strLinkedInfoAtt, out strLinkedInfoActName, out strLinkedInfoILBOName, out strLinkedInfoDisplay, out strLinkedInfoControl, out strLinkedInfoData);

                            oVWRequestState.SetTraversal(sComponentName, sActivityName, sILBOCode, nExtendedActivityType, strLinkedInfoAtt, strLinkedInfoILBOName, strLinkedInfoControl);
                            InitializeServiceExecutor();

                            // Role and OU in the request state are replaced only when the request
                            // supplies them. Otherwise the values from InitRequestState stay.
                            if (!string.IsNullOrEmpty(sRoleName))
                            {
                                ((VWMsgRequest)oVWRequestState).Role = sRoleName;
                            }
                            if (!string.IsNullOrEmpty(sOuId))
                            {
                                ((VWMsgRequest)oVWRequestState).OU = sOuId;
                            }
                            result = BeginLaunchScreenObject(cb, oVWRequestState);
                        }
                        break;
                    #endregion

                    #region tskstdcustomlaunch
                    // Gets the launch target from a custom launch plugin stored in the session
                    // under the key given in sEventDetails. Both brokers are reset first.
                    case "tskstdcustomlaunch":
                        {
                            ResetDataBroker();
                            ResetObjectBroker();

                            ILBODetail oLBODtl;
                            // A missing or non-plugin session entry gives null here. The call
                            // below then throws, and the general catch wraps that exception.
                            ICustomLaunch oCustomLaunch = System.Web.HttpContext.Current.Session[sEventDetails] as ICustomLaunch;

                            try
                            {
                                oLBODtl = oCustomLaunch.SetupCustomLaunch(oXmlRequest);
                            }
                            catch (com.norvano.vw.tp.CRVWException excpObj)
                            {
                                // A plugin CRVWException is rethrown as a new CRVWException that
                                // carries only the original message. Any other exception is
                                // wrapped with a note naming the plugin.
                                throw new com.norvano.vw.tp.CRVWException(excpObj.Message);
                            }
                            catch (Exception exObj)
                            {
                                throw new Exception("Error while getting the ILBODetails from the CustomLaunch plugin. Please check with the plugin provider : " + exObj.Message);
                            }

                            InitializeServiceExecutor();

                            if (!string.IsNullOrEmpty(sRoleName))
                            {
                                ((VWMsgRequest)oVWRequestState).Role = sRoleName;
                            }
                            if (!string.IsNullOrEmpty(sOuId))
                            {
                                ((VWMsgRequest)oVWRequestState).OU = sOuId;
                            }
                            // Target and source names are lower-cased before SetTraversal, so
                            // names from the plugin in any case are handled the same way.
                            oLBODtl.ComponentName = oLBODtl.ComponentName.ToLower();
                            oLBODtl.ActivityName = oLBODtl.ActivityName.ToLower();
                            oLBODtl.ILBOName = oLBODtl.ILBOName.ToLower();
                            sActivityName = sActivityName.ToLower();
                            sILBOCode = sILBOCode.ToLower();
                            oVWRequestState.SetTraversal(oLBODtl.ComponentName, oLBODtl.ActivityName, oLBODtl.ILBOName, oLBODtl.ExtendedActivityType, String.Empty, sActivityName, sILBOCode);

                            // This is to handle direct report and presentation launch from indirect report.
                            String strChildILBOCode = oVWRequestState.ChildILBOCode.ToLower();
                            // Splits the child ILBO code on '#'. The first part is the child ILBO
                            // and the second is the direct report task, used by types 2 and 3.
                            String[] pArr = strChildILBOCode.Split(m_cILBOSeparator);
                            // The plugin's extended type selects the launch style: 0 is an
                            // asynchronous screen launch, 1 an EDK URL, 2 a direct report, 3 a
                            // screen-designer report with an EDK URL, and 4 a report launch. Any
                            // other value does nothing.
                            switch (oLBODtl.ExtendedActivityType)
                            {
                                case 0:
                                    result = BeginLaunchScreenObject(cb, oVWRequestState);
                                    break;
                                case 1:
                                    InitializeServiceExecutor();
                                    strUrl = LaunchEDKScreenObject(oLBODtl.ActivityName, oLBODtl.ILBOName, String.Empty, String.Empty, sControl);
                                    m_XMLResponseDocument.DocumentElement.SetAttribute("url", strUrl);
                                    DisposeServiceExecutor();
                                    break;
                                case 2:
                                    // A direct report needs the second '#' part. With
                                    // "rptmain#runrpt" the child becomes "rptmain" and the task
                                    // "runrpt", while "rptmain#" throws.
                                    if (String.IsNullOrEmpty(pArr[1]))
                                    {
                                        throw new Exception("Direct report task name is not available !");
                                    }
                                    // The plugin's type 2 is turned into child type 0 before the
                                    // asynchronous launch, as the inline comment notes.
                                    oLBODtl.ExtendedActivityType = 0;
                                    oVWRequestState.ExtendedChildActivityType = 0; //Cobol activity
                                    oVWRequestState.ChildILBOCode = pArr[0];
                                    oVWRequestState.DirectReportTask = pArr[1];
                                    result = BeginLaunchScreenObject(cb, oVWRequestState);
                                    break;
                                case 3:
                                    // Type 3 becomes child type 1, and the EDK URL is built from
                                    // the first '#' part as the ILBO name.
                                    oLBODtl.ExtendedActivityType = 1;
                                    oVWRequestState.ExtendedChildActivityType = 1; //Screen designer activity
                                    InitializeServiceExecutor();
                                    oLBODtl.ILBOName = pArr[0];
                                    oVWRequestState.ChildILBOCode = pArr[0];
                                    oVWRequestState.DirectReportTask = pArr[1];
                                    strUrl = LaunchEDKScreenObject(oLBODtl.ActivityName, oLBODtl.ILBOName, String.Empty, String.Empty, sControl);
                                    m_XMLResponseDocument.DocumentElement.SetAttribute("url", strUrl);
                                    DisposeServiceExecutor();
                                    break;
                                case 4:
                                    // Type 4 sets both the child and the request's extended type
                                    // to 2 and records the plugin's component as LComponentName
                                    // before launching.
                                    oLBODtl.ExtendedActivityType = 2;
                                    oVWRequestState.ExtendedChildActivityType = 2; //Report activity
                                    oVWRequestState.LComponentName = oLBODtl.ComponentName;
                                    oVWRequestState.ExtendedActivityType = 2;
                                    result = BeginLaunchScreenObject(cb, oVWRequestState);
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    #endregion

                    #region tskstdlaunch
                    // A standard launch first sets a blank page as the response URL. Launching the
                    // "homepage" activity and ILBO also resets the window model. Both brokers are
                    // reset, and the screen is launched asynchronously with no parent in the
                    // traversal.
                    case "tskstdlaunch":
                        {
                            m_XMLResponseDocument.DocumentElement.SetAttribute("url", "../ilrt/RVW_Blank.aspx");
                            // Ordinal comparison, so only the exact lower-case "homepage" for both
                            // activity and ILBO resets the window.
                            if (string.CompareOrdinal(reqParams.ActivityName, "homepage") == 0 && string.CompareOrdinal(reqParams.ILBOName, "homepage") == 0)
                            {
                                _windowModel.ResetWindow();
                            }
                            ResetDataBroker();
                            ResetObjectBroker();

                            InitializeServiceExecutor();

                            if (!string.IsNullOrEmpty(sRoleName))
                            {
                                ((VWMsgRequest)oVWRequestState).Role = sRoleName;
                            }
                            if (!string.IsNullOrEmpty(sOuId))
                            {
                                ((VWMsgRequest)oVWRequestState).OU = sOuId;
                            }
                            oVWRequestState.SetTraversal(sActivityName, sILBOCode, String.Empty, String.Empty);
                            result = BeginLaunchScreenObject(cb, oVWRequestState);
                        }
                        break;
                    #endregion

                    #region tskstdlaunchedk
                    case "tskstdlaunchedk":
                        {
                            // With the IEDK schema an EDK launch follows the same asynchronous
                            // path as tskstdlaunch.
                            if (Utility.CoreUtils.IsIEDKSchema())
                            {
                                #region IEDk Schema
                                m_XMLResponseDocument.DocumentElement.SetAttribute("url", "../ilrt/RVW_Blank.aspx");
                                if (string.CompareOrdinal(reqParams.ActivityName, "homepage") == 0 && string.CompareOrdinal(reqParams.ILBOName, "homepage") == 0)
                                {
                                    _windowModel.ResetWindow();
                                }
                                ResetDataBroker();
                                ResetObjectBroker();

                                InitializeServiceExecutor();

                                if (!string.IsNullOrEmpty(sRoleName))
                                {
                                    ((VWMsgRequest)oVWRequestState).Role = sRoleName;
                                }
                                if (!string.IsNullOrEmpty(sOuId))
                                {
                                    ((VWMsgRequest)oVWRequestState).OU = sOuId;
                                }
                                oVWRequestState.SetTraversal(sActivityName, sILBOCode, String.Empty, String.Empty);
                                result = BeginLaunchScreenObject(cb, oVWRequestState);
                                #endregion
                            }
                            else
                            {
                                #region MetaData Schema
                                m_XMLResponseDocument.DocumentElement.SetAttribute("url", "../ilrt/RVW_Blank.aspx");
                                // Under the metadata schema, EDK launches reject any role or OU.
                                // Otherwise the EDK URL is built synchronously and replaces the
                                // blank page URL.
                                if (!string.IsNullOrEmpty(sRoleName) || !string.IsNullOrEmpty(sOuId))
                                {
                                    throw new Exception("EDK screens are not compatible with Role based launch");
                                }
                                else
                                {
                                    ResetDataBroker();
                                    ResetObjectBroker();

                                    InitializeServiceExecutor();
                                    strUrl = LaunchEDKScreenObject(sActivityName, sILBOCode, String.Empty, String.Empty, sControl);
                                    m_XMLResponseDocument.DocumentElement.SetAttribute("url", strUrl);
                                    DisposeServiceExecutor();
                                }
                                #endregion
                            }
                        }
                        break;
                    #endregion

                    #region tskstdlistedk
                    // Applies the posted data and points the response at the EDK list page for
                    // this screen.
                    case "tskstdlistedk":
                        {
                            smpILBO = GetScreenObject(sActivityName, sILBOCode);
                            smpILBO.UpdateScreenData(string.Empty, m_XMLRequestDocument.SelectSingleNode("trqi/scri"));

                            // For activity "orders" and ILBO "ordlist" the URL is
                            // "../EDK/EDKList.aspx?RVWRTQS_ACTIVITY=orders&RVWRTQS_ILBO=ordlist".
                            strUrl = "../EDK/EDKList.aspx?RVWRTQS_ACTIVITY=" + sActivityName + "&RVWRTQS_ILBO=" + sILBOCode;
                            m_XMLResponseDocument.DocumentElement.SetAttribute("url", strUrl);
                        }
                        break;
                    #endregion

                    #region tskstdexplaunch
                    // Explorer launch runs synchronously. Only the data broker is reset, the URL
                    // comes from the EDK or normal launch helper, and the launched screen is then
                    // marked with ICT_ISEXPOSURE "TRUE".
                    case "tskstdexplaunch":
                        {
                            m_XMLResponseDocument.DocumentElement.SetAttribute("url", "../ilrt/RVW_Blank.aspx");
                            ResetDataBroker();
                            InitializeServiceExecutor();
                            // The request's own extended type picks the helper. Only the EDK path
                            // clears SCT_LASTTASK_TYPE.
                            if (nExtendedActivityType == (int)ILBOType.edk)
                            {
                                SetContextValue("SCT_LASTTASK_TYPE", ""); //Setting the Last Task Type as None 
                                strUrl = LaunchEDKScreenObject(sActivityName, sILBOCode, String.Empty, String.Empty, sControl);
                            }
                            else
                            {
                                strUrl = LaunchScreenObject(sActivityName, sILBOCode, String.Empty, String.Empty, sControl);
                            }
                            DisposeServiceExecutor();
                            m_XMLResponseDocument.DocumentElement.SetAttribute("url", strUrl);
                            // The screen object is fetched only after the launch, and the exposure
                            // flag is set on it.
                            smpILBO = GetScreenObject(sActivityName, sILBOCode);
                            smpILBO.SetContextValue("ICT_ISEXPOSURE", "TRUE");
                        }
                        break;
                    #endregion

                    #region transfer
                    // Applies the posted data, transfers it out of this screen, then runs any
                    // post-help task stored on the screen named by the window's subscribe-link
                    // parent fields.
                    case "transfer":
                        {
                            smpILBO = GetScreenObject(sActivityName, sILBOCode);
                            smpILBO.UpdateScreenData(string.Empty, m_XMLRequestDocument.SelectSingleNode("trqi/scri"));

                            Transfer(TransferDirection.transferOut, sActivityName, sILBOCode);

                            IILBO oiChildILBO = GetScreenObject(_windowModel.SubscribeLinkInfo.m_bstParentActivity, _windowModel.SubscribeLinkInfo.m_bstParentILBO);
                            String strPostHelpTask = (String)oiChildILBO.GetContextValue("ICT_POSTHELPTASK");

                            // Without a post-help task the transfer ends here with no extra
                            // response attributes.
                            if ((strPostHelpTask != null) && (strPostHelpTask != string.Empty))
                            {
                                InitializeServiceExecutor();
                                IAsyncILBO asyncilbo = oiChildILBO as IAsyncILBO;
                                String outputTargetUrl;

                                // Screens without IAsyncILBO run the task synchronously.
                                // Asynchronous screens get the task through the request state.
                                if (asyncilbo == null)
                                {
                                    oiChildILBO.PerformTask(string.Empty, strPostHelpTask, string.Empty, out outputTargetUrl);
                                }
                                else
                                {
                                    oVWRequestState.UserTask = true;
                                    oVWRequestState.PostHelpTask = strPostHelpTask;
                                    result = asyncilbo.BeginPerformTask(cb, oVWRequestState);
                                    // This break leaves the whole switch. The asynchronous path
                                    // therefore skips clearing ICT_POSTHELPTASK, disposing the
                                    // executor and adding the "posthlptsk" attribute below.
                                    break;
                                }

                                // On the synchronous path the task is cleared so it does not run
                                // again, and its name is returned in the "posthlptsk" response
                                // attribute.
                                oiChildILBO.SetContextValue("ICT_POSTHELPTASK", string.Empty);
                                DisposeServiceExecutor();
                                
                                m_XMLResponseDocument.DocumentElement.SetAttribute("posthlptsk", strPostHelpTask);
                            }
                        }
                        break;
                    #endregion

                    #region tskstdgo
                    // Rearranges the window for this screen, clears its post-help task, then runs
                    // the screen's own post-link task if it has one. The task runs synchronously
                    // for plain screens and asynchronously otherwise.
                    case "tskstdgo":
                        {
                            Rearrange(sActivityName, sILBOCode);
                            smpILBO = GetScreenObject(sActivityName, sILBOCode);
                            if (smpILBO != null)
                            {
                                smpILBO.SetContextValue("ICT_POSTHELPTASK", string.Empty);
                            }

                            String strPostLinkTask = smpILBO.GetContextValue("ICT_POSTLINKTASK") as string;

                            // With no post-link task the event completes without further work.
                            if (string.IsNullOrEmpty(strPostLinkTask))
                            {
                                break;
                            }

                            IAsyncILBO conIAsync = smpILBO as IAsyncILBO;

                            if (conIAsync == null)
                            {
                                InitializeServiceExecutor();
                                String outputTargetUrl;
                                smpILBO.PerformTask(string.Empty, strPostLinkTask, string.Empty, out outputTargetUrl);
                                DisposeServiceExecutor();
                                break;
                            }
                            // The asynchronous path passes the post-link task through the request
                            // state instead of naming it in the call.
                            oVWRequestState.PostLinkTask = strPostLinkTask; //Online/Offline Models - same work flow
                            InitializeServiceExecutor();
                            result = conIAsync.BeginPerformTask(cb, oVWRequestState);
                        }
                        break;
                    #endregion

                    #region tskstdcancel
                    // Cancelling runs the parent screen's post-link task, not this screen's. A
                    // screen with neither parent activity nor parent ILBO does nothing.
                    case "tskstdcancel":
                        {
                            smpILBO = GetScreenObject(sActivityName, sILBOCode);
                            String strParentActivity = smpILBO.GetContextValue("ICT_PARENTACTIVITY") as string;
                            String strParentILBO = smpILBO.GetContextValue("ICT_PARENTILBO") as string;

                            IILBO conIParent = null;
                            if (string.IsNullOrEmpty(strParentActivity) && string.IsNullOrEmpty(strParentILBO))
                            {
                                break;
                            }
                            else
                            {
                                conIParent = GetScreenObject(strParentActivity, strParentILBO);
                            }

                            // The task is read from the parent. An empty value ends the case, and
                            // otherwise it runs synchronously or asynchronously depending on the
                            // parent's type.
                            String strPostLinkTask = conIParent.GetContextValue("ICT_POSTLINKTASK") as string;

                            if (string.IsNullOrEmpty(strPostLinkTask))
                            {
                                break;
                            }

                            IAsyncILBO conIAsync = conIParent as IAsyncILBO;

                            if (conIAsync == null)
                            {
                                InitializeServiceExecutor();
                                String outputTargetUrl;
                                conIParent.PerformTask(string.Empty, strPostLinkTask, string.Empty, out outputTargetUrl);
                                DisposeServiceExecutor();
                                break;
                            }
                            oVWRequestState.PostLinkTask = strPostLinkTask; //Online/Offline Models - same work flow
                            InitializeServiceExecutor();
                            result = conIAsync.BeginPerformTask(cb, oVWRequestState);
                        }
                        break;
                    #endregion

                    #region tskstdnewwindowclose
                    // Closing a secondary window rearranges the window model and then disposes the
                    // screen object.
                    case "tskstdnewwindowclose":
                        {
                            Rearrange(sActivityName, sILBOCode);
                            strUrl = DisposeScreenObject(sActivityName, sILBOCode);
                        }
                        break;
                    #endregion

                    #region tskstdinstancenav
                    // Row instance navigation works only for IAsyncILBO screens. Others complete
                    // with no work.
                    case "tskstdinstancenav":
                        {
                            smpILBO = GetScreenObject(sActivityName, sILBOCode);

                            if (!(smpILBO is IAsyncILBO))
                            {
                                break;
                            }

                            // The posted tab becomes the active tab before navigation, even if the
                            // steps below stop early.
                            smpILBO.SetContextValue("ICT_ACTIVE_TAB", sTabName);

                            // Needs an "mtr" element with an "rn" attribute under "trqi/scri/nbi".
                            // Without it nothing moves.
                            XmlNode oMrNode = m_XMLRequestDocument.SelectSingleNode("trqi/scri/nbi/mtr");
                            if (oMrNode == null || oMrNode.Attributes["rn"] == null)
                            {
                                break;
                            }

                            // For <mtr rn="5"/> the target instance is 5. A non-numeric value
                            // throws, and the outer catch handles it.
                            long lnInstanceNum = Convert.ToInt64(oMrNode.Attributes["rn"].Value);

                            IAsyncILBO iAsyncILBO = (IAsyncILBO)smpILBO;

                            iAsyncILBO.SmartLinkNavigator.MoveToInstance = lnInstanceNum;
                            // When the navigator rejects the move, the case ends without
                            // re-initializing.
                            if (!ProcessRowInstanceNavigation(iAsyncILBO, lnInstanceNum))
                            {
                                break;
                            }

                            String strParentActivity = iAsyncILBO.GetContextValue("ICT_PARENTACTIVITY") as string;
                            String strParentILBO = iAsyncILBO.GetContextValue("ICT_PARENTILBO") as string;
                            IILBO iParentILBO = GetScreenObject(strParentActivity, strParentILBO);

                            IAsyncILBO iAsyncParentILBO = iParentILBO as IAsyncILBO;

                            bool bStatus = true;
                            // The parent's link service runs only when the parent is asynchronous
                            // and a service name is set. Otherwise bStatus stays true and the move
                            // is accepted.
                            if (iAsyncParentILBO != null && !string.IsNullOrEmpty(iAsyncILBO.SmartLinkNavigator.LinkServiceName))
                            {
                                InitializeServiceExecutor();
                                bStatus = iAsyncParentILBO.SmartLinkExecuteService(iAsyncILBO.SmartLinkNavigator.LinkServiceName);
                                DisposeServiceExecutor();
                            }

                            if (bStatus)
                            {
                                iAsyncILBO.ResetControls();

                                // Any non-empty overwrite flag is set to "FALSE". Screen init
                                // treats any non-empty value as set, so it keeps the stored active
                                // tab instead of taking the rendered one.
                                if (!string.IsNullOrEmpty(smpILBO.GetContextValue("ICT_OVERWRITE_ACTIVE_TAB") as string))
                                {
                                    smpILBO.SetContextValue("ICT_OVERWRITE_ACTIVE_TAB", "FALSE");
                                }
                                oVWRequestState.SetTraversal(sActivityName, sILBOCode, strParentActivity, strParentILBO);
                                InitializeServiceExecutor();
                                result = BeginInitializeILBO(iAsyncILBO, cb, oVWRequestState);
                                break;
                            }

                            // A failed link service undoes the row move, and no re-initialization
                            // is started.
                            RevertRowInstanceNavigation(string.Empty);
                        }
                        break;
                    #endregion

                    #region tskstdrefresh
                    // Refresh resets the controls and re-initializes the screen asynchronously
                    // with its parent as the traversal source.
                    case "tskstdrefresh":
                        {
                            smpILBO = GetScreenObject(sActivityName, sILBOCode);

                            IAsyncILBO objiAsyncILBO = smpILBO as IAsyncILBO;

                            String strParentActivity = smpILBO.GetContextValue("ICT_PARENTACTIVITY") as string;
                            String strParentILBO = smpILBO.GetContextValue("ICT_PARENTILBO") as string;

                            // For inline-tab screens (ICT_INLINE_TAB "1") the posted tab becomes
                            // active before re-initializing.
                            if (string.CompareOrdinal(smpILBO.GetContextValue("ICT_INLINE_TAB") as string, "1") == 0 && !string.IsNullOrEmpty(sTabName))
                            {
                                smpILBO.SetContextValue("ICT_ACTIVE_TAB", sTabName);
                            }

                            // Asynchronous screens get the overwrite flag "FALSE", so the next
                            // screen init keeps ICT_ACTIVE_TAB rather than the tab in the rendered
                            // data.
                            if (smpILBO is IAsyncILBO)
                            {
                                smpILBO.SetContextValue("ICT_OVERWRITE_ACTIVE_TAB", "FALSE");
                            }

                            smpILBO.ResetControls();

                            oVWRequestState.SetTraversal(sActivityName, sILBOCode, strParentActivity, strParentILBO);
                            InitializeServiceExecutor();
                            result = BeginInitializeILBO(smpILBO, cb, oVWRequestState);
                        }
                        break;
                    #endregion

                    #region tskstdzoomhome/tskstdzoomprev/tskstdzoomnext/tskstdzoomend
                    // All four zoom navigation events go to one handler with the full request
                    // detail.
                    case "tskstdzoomhome":
                    case "tskstdzoomprev":
                    case "tskstdzoomnext":
                    case "tskstdzoomend":
                        ProcessZoomRequest(sActivityName, sILBOCode, sControl, sView, sEventName, sEventDetails);
                        break;
                    #endregion

                    #region tskstdhome/tskstdprev/tskstdnext/tskstdend/tskstdinsert/tskstdsearch/tskstddelete/tskstdsort/tskstdselectall/tskstdunselectall/tskstdmovetorow
                    // Grid and pivot events share one handler. Only the two pivot events apply the
                    // posted screen data first.
                    case "tskstdhome":
                    case "tskstdprev":
                    case "tskstdnext":
                    case "tskstdend":
                    case "tskstdinsert":
                    case "tskstdsearch":
                    case "tskstddelete":
                    case "tskstdsort":
                    case "tskstdselectall":
                    case "tskstdunselectall":
                    case "tskstdmovetorow":
                    case "tskstdcopyappend":
                    case "tskstdimportdata":
                    case "tskstdcutappend":
                    case "tskstdchkall":
                    case "tskstdfiltergrid":
                    case "tskstdclearfilter":
                    case "tskstdgriddefault":
                    case "tskstdrenderpivot":
                    case "tskstdcleardefault":
                    case "tskstdpivotdrilldown":
                        {
                            strUrl = string.Empty;
                            if (string.CompareOrdinal(sEventName, "tskstdrenderpivot") == 0
                                || string.CompareOrdinal(sEventName, "tskstdpivotdrilldown") == 0)
                            {
                                smpILBO = GetScreenObject(sActivityName, sILBOCode);
                                smpILBO.UpdateScreenData(string.Empty, m_XMLRequestDocument.SelectSingleNode("trqi/scri"));
                            }
                            ProcessGridControlRequest(sActivityName, sILBOCode, sTabName, sControl, sView, sEventName, sEventDetails);
                        }
                        break;
                    #endregion

                    #region tskstdsavepersonalization/tskstdremovepersonalization/tskstdcancelpersonalization
                    // Personalization events apply the posted data first. Remove and cancel also
                    // set the screen's target URL with no tab, while save leaves the URL
                    // unchanged.
                    case "tskstdsavepersonalization":
                    case "tskstdremovepersonalization":
                    case "tskstdcancelpersonalization":
                        {
                            smpILBO = GetScreenObject(sActivityName, sILBOCode);
                            smpILBO.UpdateScreenData(string.Empty, m_XMLRequestDocument.SelectSingleNode("trqi/scri"));

                            if (sEventName != "tskstdsavepersonalization")
                            {
                                strUrl = Utility.CoreUtils.GetAbsoluteTargetURL(smpILBO, string.Empty, segmentName, m_XMLResponseDocument);
                                m_XMLResponseDocument.DocumentElement.SetAttribute("url", strUrl);
                            }

                            ProcessPersonalizationRequest(sActivityName, sILBOCode, sTabName, sEventName);
                        }
                        break;
                    #endregion

                    #region tskstdmessagecancel
                    // The message cancel event is handled entirely by GetReturnURL.
                    case "tskstdmessagecancel":
                        GetReturnURL();
                        break;
                    #endregion

                    #region tskstdtabupdate
                    // Applies the posted data for the current tab. When the event details name
                    // another tab, that tab becomes active and the response URL is set for it.
                    case "tskstdtabupdate":
                        smpILBO = GetScreenObject(sActivityName, sILBOCode);
                        smpILBO.UpdateScreenData(sTabName, m_XMLRequestDocument.SelectSingleNode("trqi/scri"));

                        if (sEventDetails != string.Empty && sEventDetails != null)
                        {
                            smpILBO.SetContextValue("ICT_ACTIVE_TAB", sEventDetails);
                            strUrl = Utility.CoreUtils.GetAbsoluteTargetURL(smpILBO, sEventDetails, segmentName, m_XMLResponseDocument);
                            m_XMLResponseDocument.DocumentElement.SetAttribute("url", strUrl);
                        }
                        break;
                    #endregion

                    #region tskstdscreenupdate
                    // Only applies the posted data for the given tab. No response content is
                    // added.
                    case "tskstdscreenupdate":
                        {
                            smpILBO = GetScreenObject(sActivityName, sILBOCode);
                            smpILBO.UpdateScreenData(sTabName, m_XMLRequestDocument.SelectSingleNode("trqi/scri"));
                        }
                        break;
                    #endregion

                    #region tskstdtabinit,tskstdtabdata
                    // Applies the posted tab data, makes the tab active and returns its data in a
                    // new "scri" element. Asynchronous screens also render their layout controls
                    // for that tab.
                    case "tskstdtabinit":
                    case "tskstdtabdata":
                        {
                            smpILBO = GetScreenObject(sActivityName, sILBOCode);
                            smpILBO.UpdateScreenData(sTabName, m_XMLRequestDocument.SelectSingleNode("trqi/scri"));
                            smpILBO.SetContextValue("ICT_ACTIVE_TAB", sTabName);

                            XmlElement oScriTag = m_XMLResponseDocument.CreateElement("scri");
                            m_XMLResponseDocument.DocumentElement.AppendChild(oScriTag);
                            smpILBO.GetScreenData(sTabName, oScriTag);

                            if (smpILBO is IAsyncILBO) (smpILBO as CILBO).RenderLayoutControlAsXML(RenderType.renderComplete, oScriTag, sTabName);

                            // On tab init of any non-login activity, entity preferences and user
                            // personalization are applied for the tab. Tab data requests skip
                            // this.
                            if (sActivityName != "login")
                            {
                                if (sEventName == "tskstdtabinit")
                                {
                                    processEntPrefRequest(sActivityName, sILBOCode, sTabName, sEventName);
                                    GetUserPersonalization(sActivityName, sILBOCode, sTabName, sEventName);
                                }
                            }
                        }
                        break;
                    #endregion

                    #region tskstdscreeninit
                    // Builds the full initial screen response. Nothing is added when either the
                    // activity or the ILBO name is empty.
                    case "tskstdscreeninit":
                        {
                            if (sActivityName != string.Empty && sILBOCode != string.Empty)
                            {
                                XmlElement oScriTag = m_XMLResponseDocument.CreateElement("scri");
                                m_XMLResponseDocument.DocumentElement.AppendChild(oScriTag);
                                smpILBO = GetScreenObject(sActivityName, sILBOCode);
                                smpILBO.GetScreenData(sTabName, oScriTag);
                                oiAsyncILBO = smpILBO as IAsyncILBO;

                                // Asynchronous screens also render the smart-link navigator and
                                // layout controls, and they settle which tab is active.
                                if (oiAsyncILBO != null)
                                {
                                    
                                    if (oiAsyncILBO.SmartLinkNavigator != null)
                                    {
                                        oiAsyncILBO.SmartLinkNavigator.RenderAsXml(RenderType.renderComplete, oScriTag);
                                    }

                                    // "ii" under the response's "scri" holds the active tab in its
                                    // "at" attribute. Without it layout is rendered for the posted
                                    // tab.
                                    XmlElement oScriBaseTag = (XmlElement)m_XMLResponseDocument.SelectSingleNode("trpi/scri/ii");
                                    XmlElement oScri = (XmlElement)m_XMLResponseDocument.SelectSingleNode("trpi/scri");
                                    
                                    if (String.IsNullOrEmpty(oScriBaseTag.GetAttribute("at")))
                                    {
                                        (smpILBO as CILBO).RenderLayoutControlAsXML(RenderType.renderComplete, oScri, sTabName);
                                    }

                                    // With "at" set and no overwrite flag, the rendered tab
                                    // becomes ICT_ACTIVE_TAB. With any overwrite flag, the stored
                                    // tab replaces "at". For example, "at"="tab2" with
                                    // ICT_ACTIVE_TAB "tab1" and the flag "FALSE" renders "tab1".
                                    if (!String.IsNullOrEmpty(oScriBaseTag.GetAttribute("at")))
                                    {
                                        if (string.IsNullOrEmpty(smpILBO.GetContextValue("ICT_OVERWRITE_ACTIVE_TAB") as string))
                                        {
                                            smpILBO.SetContextValue("ICT_ACTIVE_TAB", oScriBaseTag.GetAttribute("at"));
                                        }
                                        else
                                        {
                                            oScriBaseTag.SetAttribute("at", smpILBO.GetContextValue("ICT_ACTIVE_TAB") as string);
                                        }

                                        (smpILBO as CILBO).RenderLayoutControlAsXML(RenderType.renderComplete, oScri, oScriBaseTag.GetAttribute("at"));
                                    }

                                    // The overwrite flag is cleared to null after one use, so the
                                    // next screen init takes "at" again.
                                    if (!string.IsNullOrEmpty(smpILBO.GetContextValue("ICT_OVERWRITE_ACTIVE_TAB") as string))
                                    {
                                        smpILBO.SetContextValue("ICT_OVERWRITE_ACTIVE_TAB", null);
                                    }
                                }

                                // Event details "INLINETAB" in any case mark the screen as
                                // inline-tab. When no tab was posted, the active tab's data is
                                // also added to the response.
                                if (!String.IsNullOrEmpty(sEventDetails) && sEventDetails.ToUpperInvariant() == "INLINETAB")
                                {
                                    if (string.IsNullOrEmpty(sTabName) && !string.IsNullOrEmpty(smpILBO.GetContextValue("ICT_ACTIVE_TAB") as string))
                                    {
                                        smpILBO.GetScreenData(smpILBO.GetContextValue("ICT_ACTIVE_TAB") as string, oScriTag);
                                    }
                                    
                                    smpILBO.SetContextValue("ICT_INLINE_TAB", "1");
                                }

                                // When "ExpImpAuthentication" is "1", each RSGrid control in the
                                // response gets export, import and view-all flags from the
                                // security broker.
                                if (wc.GetAppSettings("ExpImpAuthentication") == "1")
                                {
                                    DefaultTraceListener oAuthListener = new DefaultTraceListener();
                                    try
                                    {
                                        // The XPath starts with "/", so it searches the whole
                                        // response document from "trpi" rather than only below
                                        // oScriTag.
                                        XmlNodeList oXnodelist = oScriTag.SelectNodes("/trpi/scri/ci/c[@ct=\"RSGrid\"]");

                                        foreach (XmlElement gridNode in oXnodelist)
                                        {
                                            string strGridName;
                                            strGridName = gridNode.GetAttribute("n");
                                            oAuthListener.WriteLine("Grid Name " + strGridName);

                                            // A new ServiceExecutor is created for each grid and
                                            // used through its ISecurityBroker interface.
                                            IServiceExecutor serviceExecutor = new ServiceExecutor();
                                            ISecurityBroker secBroker = (ISecurityBroker)serviceExecutor;
                                            string exp_imp_flag = secBroker.IsILBOGridImpExpAuthorized(
                                                (string)smpILBO.GetContextValue("ICT_COMPONENTNAME"),
                                                sActivityName,
                                                sILBOCode,
                                                (string)smpILBO.GetContextValue("ICT_LAUNCHINGOU"),
                                                strGridName);

                                            // The first three characters of the answer become the
                                            // flags. "yny" gives expflag "Y", impflag "N" and
                                            // viewallflag "Y". A shorter answer throws, which is
                                            // logged, and grids already done keep their flags.
                                            gridNode.SetAttribute("expflag", exp_imp_flag.Substring(0, 1).ToUpper());
                                            gridNode.SetAttribute("impflag", exp_imp_flag.Substring(1, 1).ToUpper());
                                            gridNode.SetAttribute("viewallflag", exp_imp_flag.Substring(2, 1).ToUpper());
                                            oAuthListener.WriteLine("Authentication Value Added for Grid :" + strGridName);
                                        }
                                    }
                                    catch (Exception expAuth)
                                    {
                                        oAuthListener.WriteLine("Error Occured While getting information for Excel Export/Import" + expAuth.Message);
                                    }
                                    oAuthListener.Dispose();
                                }

                                // Recent activity is recorded only when a positive count is
                                // configured, for non-"security" components whose parent activity
                                // is exactly the empty string.
                                if (fetchrecent > 0)
                                {
                                    long recentUptoCount = 0;
                                    string strCompName = (String)smpILBO.GetContextValue("ICT_COMPONENTNAME");
                                    string strParentAct = (String)smpILBO.GetContextValue("ICT_PARENTACTIVITY");

                                    if (strCompName.ToLower().Trim() != "security" && strParentAct == string.Empty)
                                    {
                                        // The recent ILBO type must be numeric. Root, maintain,
                                        // online and stack types are recorded with
                                        // SCT_RECENTACTDESC, and only when that is non-empty.
                                        // Other types are recorded with an empty description.
                                        string ILBOtype = GetContextValue("SCT_RECENTILBOTYPE").ToString();

                                        if (ILBOtype != string.Empty)
                                        {
                                            recentUptoCount = long.Parse(ILBOtype);
                                            if (recentUptoCount == (long)ILBOType.root || recentUptoCount == (long)ILBOType.maintain || recentUptoCount == (long)ILBOType.online || recentUptoCount == (long)ILBOType.stack)
                                            {
                                                string strRecentActDesc = (string)GetContextValue("SCT_RECENTACTDESC");
                                                if (strRecentActDesc != string.Empty)
                                                {
                                                    SetRecentActivity("", "", sActivityName, strRecentActDesc, sILBOCode, 0);
                                                }
                                            }
                                            else
                                            {
                                                SetRecentActivity("", "", sActivityName, "", sILBOCode, 0);
                                            }
                                        }
                                    }
                                }
                                // Userpersonalization callback!! Used to restore saved personalization states for each control!
                                try
                                {
                                    // Runs after the tab logic above, so preferences and
                                    // personalization apply to the tab the screen settled on in
                                    // ICT_ACTIVE_TAB.
                                    if (sActivityName != "login")
                                    {
                                        // Entity Preferences
                                        string strActiveTab = (string)smpILBO.GetContextValue("ICT_ACTIVE_TAB");
                                        processEntPrefRequest(sActivityName, sILBOCode, strActiveTab, sEventName);
                                        GetUserPersonalization(sActivityName, sILBOCode, strActiveTab, sEventName);
                                    }
                                }
                                catch (Exception)
                                {
                                    // failed to restore personalization!! Just silently go away
                                }

                                // return dynamic tab as part of response document [tabindex,text]
                                if (sActivityName != "login")
                                {
                                    // Dynamic tab links are returned only when no tab was posted,
                                    // as a "tbi" element with one "trl" child for each linked
                                    // screen object.
                                    if (sTabName == string.Empty)
                                    {
                                        XmlElement oTabInfoElement = m_XMLResponseDocument.CreateElement("tbi");
                                        m_XMLResponseDocument.DocumentElement.AppendChild(oTabInfoElement);
                                        long Count = GetNumScreenObjects();
                                        // Screen-object indexes are 1-based, so a count of 3 reads
                                        // entries 1, 2 and 3.
                                        for (long i = 1; i <= Count; i++)
                                        {
                                            string debug_strLinkedInfoAtt;
                                            string debug_strLinkedInfoActName;
                                            string debug_strLinkedInfoILBOName;
                                            string debug_strLinkedInfoDisplay;
                                            string debug_strLinkedInfoControl;
                                            string debug_strLinkedInfoData;
                                            GetScreenObjInfo(i, out debug_strLinkedInfoAtt, out debug_strLinkedInfoActName, out debug_strLinkedInfoILBOName, out debug_strLinkedInfoDisplay, out debug_strLinkedInfoControl, out debug_strLinkedInfoData);
                                            // Entries without an ILBO name or control are skipped.
                                            // "an", "ic" and "id" carry the ILBO name, the control
                                            // and the linked data.
                                            if (!string.IsNullOrEmpty(debug_strLinkedInfoILBOName) && !string.IsNullOrEmpty(debug_strLinkedInfoControl))
                                            {
                                                XmlElement oTRElement = m_XMLResponseDocument.CreateElement("trl");
                                                oTabInfoElement.AppendChild(oTRElement);
                                                oTRElement.SetAttribute("an", debug_strLinkedInfoILBOName);
                                                oTRElement.SetAttribute("ic", debug_strLinkedInfoControl);
                                                oTRElement.SetAttribute("id", debug_strLinkedInfoData);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    #endregion

                    #region tskstdquit
                    // On quit, recent activities are saved under the login OU when a positive
                    // count is configured. Otherwise nothing is done.
                    case "tskstdquit":
                        {
                            if (fetchrecent > 0)
                            {
                                string strRecentLogOu = (string)GetContextValue("SCT_LOGINOU");
                                InitializeServiceExecutor();
                                if (serverType == "CENTRALSQL")
                                {
                                    SaveRecentActivity("organizefavourites", "organizefavourites", strRecentLogOu);
                                }
                                else
                                {
                                    SaveRecentActivity("organizefavorites", "organizefavorites", strRecentLogOu);
                                }
                                DisposeServiceExecutor();
                            }
                        }
                        break;
                    #endregion

                    #region tskstdgettaskdata
                    // Returns task data for the given tab and event details in a new "scri"
                    // element.
                    case "tskstdgettaskdata":
                        {
                            smpILBO = GetScreenObject(sActivityName, sILBOCode);

                            XmlElement oSCRI = m_XMLResponseDocument.CreateElement("scri");
                            m_XMLResponseDocument.DocumentElement.AppendChild(oSCRI);

                            smpILBO.GetTaskData(sTabName, sEventDetails, oSCRI);
                        }
                        break;
                    #endregion

                    #region tsksendcode
                    case "tsksendcode":
                        {
                            // Passes code type 1 to a new ServiceExecutor made directly here, not
                            // through InitializeServiceExecutor. The screen object is fetched
                            // afterwards.
                            int codeType = 1;
                            ServiceExecutor serviceExecutor = new ServiceExecutor();
                            serviceExecutor.GenerateAndSendPasscode(codeType);
                            smpILBO = GetScreenObject(sActivityName, sILBOCode);
                        }
                        break;
                    #endregion

                    #region user task
                    // Every other event name is treated as a user task on the screen: posted data
                    // is applied, security and layout authorization are checked, and the task runs
                    // synchronously or asynchronously.
                    default:
                        {
                            // Login, activity-list, login-fetch and audit events are not audited
                            // on failure. Every other user task is.
                            if (sEventName == "tskstdlogin"
                                || sEventName == "fetchactivitylist"
                                || sEventName == "tskfetchlogin"
                                || sEventName == "tskclearaudit"
                                || sEventName == "tskauditactivitydtls"
                                || sEventName == "tskfetchactivity")
                            {
                                bAuditActivitySession = false;
                            }
                            else
                            {
                                bAuditActivitySession = true;
                            }

                            smpILBO = GetScreenObject(sActivityName, sILBOCode);
                            // Posted screen data is applied only when the request has a
                            // "trqi/scri" node.
                            if (m_XMLRequestDocument.SelectSingleNode("trqi/scri") != null)
                            {
                                smpILBO.UpdateScreenData(string.Empty, m_XMLRequestDocument.SelectSingleNode("trqi/scri"));
                            }
                            if ((string)GetContextValue("SCT_SECURITYON") == "TRUE")
                            {
                                // This assignment makes the audit flag true exactly when
                                // ICT_HELPTASK_TYPE is "NOTHELP", replacing the value chosen
                                // above. Only such tasks get the task authorization check.
                                if ((bAuditActivitySession = (string)smpILBO.GetContextValue("ICT_HELPTASK_TYPE") == "NOTHELP") == true)
                                {
                                    IServiceExecutor serviceExecutor = new ServiceExecutor();
                                    ISecurityBroker secBroker = (ISecurityBroker)serviceExecutor;
                                    // Check for Task Security
                                    if (!secBroker.IsActivityTaskAuthorized(
                                        (string)smpILBO.GetContextValue("ICT_COMPONENTNAME"),
                                        sActivityName,
                                        (string)smpILBO.GetContextValue("ICT_LAUNCHINGOU"),
                                        sILBOCode,
                                        sEventName))
                                    {
                                        // An unauthorized task adds message SM00123. The break
                                        // leaves the switch with result null, so the request
                                        // completes without running the task.
                                        m_IMessage.AddMessage("SM00123", "User does not have the permission to perform this task", "APP", "RVWILSessionManager", "5");
                                        break;
                                    }

                                    secBroker = null;
                                    serviceExecutor = null;
                                }
                            }

                            // "tskdummy" in any case skips the layout check and the task itself.
                            // It still records the parent control, view and event details on the
                            // screen.
                            if (sEventName.ToLower() != "tskdummy")
                            {
                                CILBO cILBO = smpILBO as CILBO;
                                if (cILBO != null)
                                {
                                    // For CILBO screens a task the layout does not authorize ends
                                    // the switch silently, with no message.
                                    if (!cILBO.IsLayoutAuthorized(sEventName)) break;
                                }
                            }

                            // These context values are set before the task runs.
                            smpILBO.SetContextValue("ICT_PARENTCONTROL", sControl);
                            smpILBO.SetContextValue("ICT_PARENTVIEW", sView);
                            smpILBO.SetContextValue("ICT_EVENTDETAILS", sEventDetails);

                            if (sEventName.ToLower() != "tskdummy")
                            {
                                InitializeServiceExecutor();

                                oVWRequestState.StartTime = dtLaunch;
                                oVWRequestState.UserTask = bAuditActivitySession;
                                IAsyncILBO asyncILBO = smpILBO as IAsyncILBO;

                                // Screens without IAsyncILBO run the task synchronously. Its
                                // target URL and success flag become a completed VWResponseState.
                                if (asyncILBO == null)
                                {
                                    bool bTranStatus = smpILBO.PerformTask(sControl, sEventName, sEventDetails, out strUrl);

                                    oVWRequestState.UserTask = true;

                                    VWResponseState oVWResponsestate = new VWResponseState();
                                    oVWResponsestate.TargetURL = strUrl;
                                    oVWResponsestate.Success = bTranStatus;
                                    result = SetAsyncCompleted(oVWResponsestate);
                                }
                                else
                                {
                                    oVWRequestState.UserTask = true;

                                    // Inline-tab screens make the posted tab active before the
                                    // asynchronous task starts, as refresh does.
                                    if (string.CompareOrdinal(smpILBO.GetContextValue("ICT_INLINE_TAB") as string, "1") == 0 && !string.IsNullOrEmpty(sTabName))
                                    {
                                        smpILBO.SetContextValue("ICT_ACTIVE_TAB", sTabName);
                                    }

                                    result = asyncILBO.BeginPerformTask(cb, oVWRequestState);
                                }
                            }
                        }
                        break;
                    #endregion
                }

                // Any case that did not start asynchronous work, or left the switch early, is
                // completed here with a null state.
                if (result == null)
                {
                    result = SetAsyncCompleted(null);
                }
            }
            catch (Exception exp)
            {

                // The executor is disposed because the failure may have happened while one was
                // open.
                DisposeServiceExecutor();
                // An exception whose message is exactly "TSK_APP_ERROR" adds no SM-BPR messages.
                // Any other message adds three: SM-BPR-0003, 0004 and 0005.
                if (exp.Message != "TSK_APP_ERROR")
                {
                    m_IMessage.AddMessage("SM-BPR-0003", "Exception", "SessionManager : BeginProcessRequest(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\", sTabName = \"" + sTabName + "\", sControl = \"" + sControl + "\", sView = \"" + sView + "\", sEventName = \"" + sEventName + "\", sEventDetails = \"" + sEventDetails + "\", bTrace = \"" + bTrace + "\")", "Callup Support Engineer", "Error");
                    m_IMessage.AddMessage("SM-BPR-0004", exp.Message, "SessionManager : BeginProcessRequest(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\", sTabName = \"" + sTabName + "\", sControl = \"" + sControl + "\", sView = \"" + sView + "\", sEventName = \"" + sEventName + "\", sEventDetails = \"" + sEventDetails + "\", bTrace = \"" + bTrace + "\")", "Callup Support Engineer", "Error");
                    m_IMessage.AddMessage("SM-BPR-0005", "BeginProcessRequest() failed", "SessionManager : BeginProcessRequest(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\", sTabName = \"" + sTabName + "\", sControl = \"" + sControl + "\", sView = \"" + sView + "\", sEventName = \"" + sEventName + "\", sEventDetails = \"" + sEventDetails + "\", bTrace = \"" + bTrace + "\")", "Callup Support Engineer", "Error");
                }

                // Every branch ends in SetAsyncException. Only AuditState 2 or higher together
                // with an auditable event also records a failure. For example, AuditState 2 with
                // "tskstdlaunch" audits, while AuditState 1 never does.
                if (oVWRequestState.AuditState == 0)
                {
                    result = SetAsyncException(exp);
                }
                else
                {
                    if (oVWRequestState.AuditState >= 2)
                    {
                        if (bAuditActivitySession)
                        {
                            // dtExit is only set here, so it is always taken as the time of the
                            // failure.
                            if (dtExit == DateTime.MinValue)
                            {
                                dtExit = DateTime.Now;
                            }
                            // The "FAILURE" status is written to the sTskStatus field before the
                            // audit call that receives it.
                            sTskStatus = "FAILURE";
                            AuditActivitySession_Call(sActivityName, sEventName, dtLaunch, dtExit, sTskStatus);
                            result = SetAsyncException(exp);
                        }
                        else
                        {
                            result = SetAsyncException(exp);
                        }
                    }
                    else
                    {
                        result = SetAsyncException(exp);
                    }
                }
             }
            // Returns either the started asynchronous operation or a result already completed
            // normally or with the exception.
            return result;
        }
    }
}
