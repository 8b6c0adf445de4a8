/*
 * Completes a screen request in two steps and helps launch screens. ProcessRTRequest builds a new
 * response XML document with a "trpi" root and a "sysi" node carrying a fresh request id, keeps
 * the request document, and either closes a window or passes the request's screen data to the
 * screen object's PerformSystemTask. EndProcessRequest takes the finished async result and does
 * one of two things: it logs the failure, undoes a failed launch and rethrows, or it dispatches on
 * the event name to set "url" and other attributes, append "scri" data or dispose screen objects.
 * Before returning SetResponseDocument, it audits the task. The methods share
 * m_XMLResponseDocument, m_XMLRequestDocument, smpILBO, _windowModel and session context values.
 * LaunchScreenObject wires parent and launching context into a screen object, initializes it and
 * records recent activity; BindExposureData copies delimited control values into that object.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Web;
using System.Web.SessionState;
using System.Xml;
using System.Xml.XPath;

using Norvano.VW.RT.AsyncResult;
using Norvano.VW.RT.Portlet;
using Norvano.VW.RT.State;
using Norvano.VW.RT.Web.UIMetaData;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.Utility;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.Core.VWException;
using Norvano.VW.RT.Web.UIMetaDataTypes;

using com.norvano.vw.tp;
using Norvano.VW.RT.Expression;

#endregion

namespace Norvano.VW.RT.Web.Core
{
    /// <summary>
    /// Provides the functionality to handle the request
    /// </summary>
    public partial class SessionManager : ISessionManager, IActionHandler, IScreenObjectLauncher, IContext,
                                  IObjectBroker, IDataBroker, IMessage, ISecurity, 
                                  IAuthorizedActivitiesAndOULists, ITrace, IReportManager, IDisposable
    {
        #region IActionHandler Members

        /// <summary>
        /// Ends the process request.
        /// </summary>
        /// <param name="ar">The ar.</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public XmlDocument EndProcessRequest(IAsyncResult ar)
        {
            // The async result carries any exception from the task and the response state. The
            // AsyncState carries the request parameters captured when the request began.
            var result = ar as VWAsyncResult;
            var requestState = ar.AsyncState as VWRequestState;
            var responseState = result.ResponseState;

            // MinValue marks "not yet stamped". The catch block checks it, so a failure raised
            // before the success stamp below still gets a real end time for the audit.
            var timeAuditDateTime = DateTime.MinValue;
            try
            {
                // A failure recorded on the async result is always rethrown. The catch block then
                // logs it, audits it as FAILURE and still returns a response document instead of
                // letting the exception escape.
                if (result.Exception != null)
                {
                    // Cleanup runs only for a launch exception raised while a child was being
                    // launched, which needs both the child ILBO code and the child activity name.
                    // Instance navigation is rolled back with the error message. Any other event
                    // disposes the half-launched child, so it is not left registered in the
                    // session.
                    if (result.Exception is VWLaunchException && !string.IsNullOrEmpty(requestState.ChildILBOCode) && !string.IsNullOrEmpty(requestState.ChildActivityName))
                    {
                        // Roll back previous operation, if error occurred while navigation (RID)
                        if (requestState.TaskName == "tskstdinstancenav")
                        {
                            RevertRowInstanceNavigation(result.Exception.Message);
                        }
                        else
                        {
                            DisposeScreenObject(requestState.ChildActivityName, requestState.ChildILBOCode);
                        }
                    }
                    // An application exception is reported as a user message rather than as a
                    // support error. It is then turned into the "TSK_APP_ERROR" sentinel.
                    CRVWException vwEx = result.Exception as CRVWException;
                    if (vwEx != null)
                    {
                        // For "tskstdlogin" with a response state, the current screen object still
                        // finishes its task and the client is sent to the response state's
                        // TargetURL. For every other event, the exception's source and message are
                        // added as an "APP" message.
                        if (requestState.EventName == "tskstdlogin" && responseState != null)
                        {
                            var asyncILBO = smpILBO as IAsyncILBO;
                            asyncILBO.EndPerformTask(ar);
                            this.m_XMLResponseDocument.DocumentElement.SetAttribute("url", responseState.TargetURL);
                        }
                        else
                        {
                            m_IMessage.AddMessage(vwEx.Source, vwEx.GetMessage, "APP", String.Empty, "5");
                        }
                        // The sentinel message tells the catch block, and callers such as
                        // LaunchScreenObject, that the message is already recorded. This keeps the
                        // generic SM-EPR support messages from being added on top.
                        throw new Exception("TSK_APP_ERROR");
                    }
                    // A failure that is not the sentinel gets one SM-EPR-0001 message with every
                    // request parameter before it is rethrown.
                    if (result.Exception.Message != "TSK_APP_ERROR")
                    {
                        m_IMessage.AddMessage("SM-EPR-0001", "Exception", "SessionManager : EndProcessRequest(sActivityName = \"" + requestState.ActivityName + "\", sILBOCode = \"" + requestState.ILBOCode + "\", sTabName = \"" + requestState.TabName + "\", sControl = \"" + requestState.Control + "\", sView = \"" + requestState.View + "\", sEventName = \"" + requestState.EventName + "\", sEventDetails = \"" + requestState.EventDetails + "\", bTrace = \"" + requestState.Trace + "\")", result.Exception.Message, "Error");
                    }
                    throw result.Exception;
                }

                string redirectedURL = string.Empty;

                // Each case decides what the client does next: redirect through the "url"
                // attribute on the response root, render appended "scri" data, or both. Events
                // with no matching case fall to default.
                switch (requestState.EventName)
                {
                    // Launch events act only when both a child activity and a child ILBO code were
                    // requested. Without them, nothing is added to the response.
                    case "tsksysuictxtswapply":
                    case "tskstdstlinklaunch":
                    case "tskstdcustomlaunch":
                    case "tskstdlaunch":
                        {
                            if (!string.IsNullOrEmpty(requestState.ChildActivityName) && !string.IsNullOrEmpty(requestState.ChildILBOCode))
                            {
                                // An extended child activity type of 1 skips finishing the screen
                                // launch. Any other value completes it and redirects to the
                                // launched screen.
                                if (requestState.ExtendedChildActivityType != 1)
                                {
                                    redirectedURL = EndLaunchScreenObject(ar);

                                    m_XMLResponseDocument.DocumentElement.SetAttribute("url", redirectedURL);
                                }

                                // A direct report task overrides the launch redirect. Its result
                                // is wrapped by GetReportLauncherURL and written over any "url"
                                // set just above, so when both apply the client opens the report
                                // launcher.
                                if (!string.IsNullOrEmpty(requestState.DirectReportTask))
                                {
                                    redirectedURL = PerformDirectReportTask(requestState);

                                    redirectedURL = GetReportLauncherURL(requestState, redirectedURL);

                                    m_XMLResponseDocument.DocumentElement.SetAttribute("url", redirectedURL);
                                }
                            }
                            break;
                        }
                    case "tsklaunchudsexten":
                        {
                            // The launch is finished only when CoreUtils.IsIEDKSchema returns
                            // true. Otherwise no "url" attribute is set.
                            if (Norvano.VW.RT.Web.Utility.CoreUtils.IsIEDKSchema())
                            {
                                redirectedURL = EndLaunchScreenObject(ar);

                                m_XMLResponseDocument.DocumentElement.SetAttribute("url", redirectedURL);
                            }
                            break;
                        }                   
                    case "tskstdlaunchedk":
                        {
                            // Unlike the launch cases above, this checks the extended type of the
                            // requested activity itself, not the child's, and needs both type 1
                            // and the schema check. The direct report step below runs whether or
                            // not this one did.
                            if (requestState.ExtendedActivityType == 1 && Norvano.VW.RT.Web.Utility.CoreUtils.IsIEDKSchema())
                            {
                                redirectedURL = EndLaunchScreenObject(ar);

                                m_XMLResponseDocument.DocumentElement.SetAttribute("url", redirectedURL);
                            }

                            if (!string.IsNullOrEmpty(requestState.DirectReportTask))
                            {
                                redirectedURL = PerformDirectReportTask(requestState);

                                redirectedURL = GetReportLauncherURL(requestState, redirectedURL);

                                m_XMLResponseDocument.DocumentElement.SetAttribute("url", redirectedURL);
                            }
                            break;
                        }
                    case "transfer":
                        {
                            // The subscriber is the parent that the window model's link info
                            // records, not the screen that raised the event.
                            var subscribedObject = GetScreenObject(_windowModel.SubscribeLinkInfo.m_bstParentActivity, _windowModel.SubscribeLinkInfo.m_bstParentILBO);
                            var asyncILBO = subscribedObject as IAsyncILBO;
                            // A pending post-help task on an async subscriber is ended and then
                            // cleared from its context, so it is not picked up again. Its name is
                            // returned to the client as "posthlptsk".
                            if (asyncILBO != null && requestState.PostHelpTask != string.Empty)
                            {
                                asyncILBO.EndPerformTask(ar);
                                asyncILBO.SetContextValue(Constants.ICT_POSTHELPTASK, string.Empty);
                                m_XMLResponseDocument.DocumentElement.SetAttribute("posthlptsk", requestState.PostHelpTask);
                            }
                            // The current screen object stops being a subscriber and is disposed.
                            // DisposeScreenObject returns the URL to fall back to.
                            RemoveSubscription(requestState.ActivityName, requestState.ILBOCode);
                            redirectedURL = DisposeScreenObject(requestState.ActivityName, requestState.ILBOCode);
                            // With event details and an async subscriber, the client stays on the
                            // subscriber and gets its task data instead of a redirect. The
                            // event-details task is fetched first, then the post-help task, which
                            // is still read from the request state even though the context value
                            // was cleared.
                            if (!string.IsNullOrEmpty(requestState.EventDetails) && asyncILBO != null)
                            {
                                var tabName = string.Empty;
                                var activeTab = asyncILBO.GetContextValue("ICT_ACTIVE_TAB") as string;
                                var inlineTab = asyncILBO.GetContextValue("ICT_INLINE_TAB") as string;
                                // The subscriber's active tab is used only when its inline-tab
                                // flag is exactly "1". Otherwise task data is fetched with an
                                // empty tab name.
                                if (inlineTab == "1" && !string.IsNullOrEmpty(activeTab))
                                {
                                    tabName = activeTab;
                                }
                                GetTaskData(requestState, subscribedObject, tabName, requestState.EventDetails);
                                if (requestState.PostHelpTask != string.Empty)
                                {
                                    GetTaskData(requestState, subscribedObject, tabName, requestState.PostHelpTask);
                                }
                            }
                            else
                            {
                                m_XMLResponseDocument.DocumentElement.SetAttribute("url", redirectedURL);
                            }
                            break;
                        }
                    case "tskstdcancel":
                        {
                            //If the ILBO is subscribed by any other ILBO, then notification message should be sent to further Cancel Task procesing by the subscribing ILBO

                            smpILBO = GetScreenObject(requestState.ActivityName, requestState.ILBOCode);

                            // ICT_PARENTACTIVITY = Calling Activity
                            var parentActivNm = smpILBO.GetContextValue(Constants.ICT_PARENTACTIVITY) as string;

                            // ICT_PARENTILBO = Calling ILBO
                            var parentILBONm = smpILBO.GetContextValue(Constants.ICT_PARENTILBO) as string;

                            // A parent is looked up when either parent name is set, so a screen
                            // with only one of the two still reaches GetScreenObject.
                            if (!string.IsNullOrEmpty(parentActivNm) || !string.IsNullOrEmpty(parentILBONm))
                            {
                                var parentObject = GetScreenObject(parentActivNm, parentILBONm);

                                IAsyncILBO asyncILBO = parentObject as IAsyncILBO;

                                // The parent's task is ended only if it has a pending post-link
                                // task. The service executor is then released straight away,
                                // because the finally block would otherwise keep it until the end
                                // of the request.
                                if (asyncILBO != null
                                    && !string.IsNullOrEmpty(asyncILBO.GetContextValue(Constants.ICT_POSTLINKTASK) as string))
                                {
                                    asyncILBO.EndPerformTask(ar);
                                    this.DisposeServiceExecutor();

                                    // Reset Context "ICT_POSTLINKTASK" to string.Empty 
                                    // because child may be disposed before parent.
                                    asyncILBO.SetContextValue(Constants.ICT_POSTLINKTASK, string.Empty);
                                }
                            }

                            // The exposure flag is read here, before the screen object is disposed
                            // on the next line.
                            string isExposure = (string)smpILBO.GetContextValue(Constants.ICT_ISEXPOSURE);

                            redirectedURL = DisposeScreenObject(requestState.ActivityName, requestState.ILBOCode);
                            // Screens marked with exactly "TRUE" are sent to the blank page. All
                            // others go to the URL that disposal returned.
                            if (isExposure == "TRUE")
                            {
                                this.m_XMLResponseDocument.DocumentElement.SetAttribute("url", "../ilrt/RVW_Blank.aspx");
                            }
                            else
                            {
                                m_XMLResponseDocument.DocumentElement.SetAttribute("url", redirectedURL);
                            }

                            break;
                        }
                    case "tskstdgo":
                        //If the ILBO is subscribed by any other ILBO, then notification message should be sent to further Go Task procesing by the subscribing ILBO

                        IILBO returnILBO = GetScreenObject(requestState.ActivityName, requestState.ILBOCode);

                        var goILBO = returnILBO as IAsyncILBO;

                        // Same pending post-link handling as cancel, but on the screen object
                        // itself. That object is not disposed here, so the target URL below is
                        // computed from it.
                        if (goILBO != null && !string.IsNullOrEmpty(goILBO.GetContextValue(Constants.ICT_POSTLINKTASK) as string))
                        {
                            goILBO.EndPerformTask(ar);
                            this.DisposeServiceExecutor();
                            goILBO.SetContextValue(Constants.ICT_POSTLINKTASK, string.Empty);
                        }

                        redirectedURL = CoreUtils.GetAbsoluteTargetURL(returnILBO, string.Empty, this.segmentName, this.m_XMLResponseDocument);
                        m_XMLResponseDocument.DocumentElement.SetAttribute("url", redirectedURL);
                        break;
                    case "tskstdinstancenav":
                        {
                            var asyncILBO = smpILBO as IAsyncILBO;

                            // The "mtr" node of the request holds the tracked row values that the
                            // smart link navigator updates from.
                            var trackRowNode = this.m_XMLRequestDocument.SelectSingleNode("trqi/scri/nbi/mtr");

                            // The rendered instance data goes into a new "scri" element appended
                            // to the response root.
                            var nextScriNode = m_XMLResponseDocument.CreateElement("scri");
                            this.m_XMLResponseDocument.DocumentElement.AppendChild(nextScriNode);

                            // Update ValueRecordDelimiter values ...
                            asyncILBO.SmartLinkNavigator.UpdateControlData(trackRowNode);

                            // A non-zero MoveToInstance means navigation moved to a different
                            // instance. The default screen data is sent, and then the active tab's
                            // data is sent with "sadt" set to "1" on the first "trpi/scri/ii"
                            // node.
                            if (asyncILBO.SmartLinkNavigator.MoveToInstance != 0)
                            {
                                asyncILBO.GetScreenData(string.Empty, nextScriNode);

                                //Get the InfoNode
                                var infoNode = (XmlElement)this.m_XMLResponseDocument.SelectSingleNode("trpi/scri/ii");
                                var activeTabName = smpILBO.GetContextValue("ICT_ACTIVE_TAB") as string;
                                if (!string.IsNullOrEmpty(activeTabName))
                                {
                                    asyncILBO.GetScreenData(activeTabName, nextScriNode);
                                    infoNode.SetAttribute("sadt", "1");
                                }
                            }

                            //reset
                            asyncILBO.SmartLinkNavigator.MoveToInstance = 0;

                            // Only the navigator's modified values are rendered, whether or not
                            // the instance changed.
                            asyncILBO.SmartLinkNavigator.RenderAsXml(RenderType.renderModified, nextScriNode);

                            break;
                        }
                    case "tsksysapplyuictxt":
                    case "tskstdrefresh":
                        {
                            // The parent control is updated only when one was sent. View and event
                            // details are always overwritten, even with empty or null values.
                            if (requestState.Control != null && requestState.Control != string.Empty)
                            {
                                smpILBO.SetContextValue(Constants.ICT_PARENTCONTROL, requestState.Control);
                            }
                            smpILBO.SetContextValue(Constants.ICT_PARENTVIEW, requestState.View);
                            smpILBO.SetContextValue(Constants.ICT_EVENTDETAILS, requestState.EventDetails);
                            
                            redirectedURL = Norvano.VW.RT.Web.Utility.CoreUtils.GetAbsoluteTargetURL(smpILBO, string.Empty, this.segmentName, this.m_XMLResponseDocument);
                            this.m_XMLResponseDocument.DocumentElement.SetAttribute("url", redirectedURL);

                            break;
                        }
                    case "tskstdquit":
                        {
                            // Sets the logout URL on the response, abandons the HTTP session and
                            // disposes this manager.
                            this.DisposeSession();
                            break;
                        }
                    default:
                        {
                            // Only user tasks that came back with a response state are finished
                            // here. The two-factor check further down runs for every event that
                            // reaches default.
                            if (requestState.UserTask && responseState != null)
                            {
                                var asyncILBO = smpILBO as IAsyncILBO;
                                // The response state's success flag is the fallback. For an async
                                // screen object, the result of EndPerformTask replaces it.
                                bool success = responseState.Success;
                                if (asyncILBO != null && requestState.UserTask)
                                {
                                    success = asyncILBO.EndPerformTask(ar);
                                }
                                var lastTaskType = (string)this.GetContextValue(Constants.SCT_LASTTASK_TYPE);
                                if (lastTaskType == "REPORT")
                                {
                                    if (success)
                                    {
                                        redirectedURL = responseState.TargetURL;
                                        // Concatenating with "" turns a null launcher URL into an
                                        // empty string, so the "url" attribute is set to "" rather
                                        // than null.
                                        redirectedURL = "" + GetReportLauncherURL(requestState, redirectedURL);
                                        this.m_XMLResponseDocument.DocumentElement.SetAttribute("url", redirectedURL);
                                    }
                                }
                                var activityName = this.GetContextValue(Constants.SCT_FORCEDACTIVITY_ACTIVITY) as string;
                                var forcedActivityResult = this.GetContextValue(Constants.SCT_FORCEDACTIVITY_RESULT) as string;
                                // The forced-activity result is passed to the client whenever both
                                // context values are set. On "success", compared
                                // case-insensitively, the four forced-activity values are cleared,
                                // so later requests see no forced activity.
                                if (!string.IsNullOrEmpty(activityName) && !string.IsNullOrEmpty(forcedActivityResult))
                                {
                                    this.m_XMLResponseDocument.DocumentElement.SetAttribute("forcedactivity_result", forcedActivityResult);

                                    if (forcedActivityResult.ToLower() == "success") 
                                    {
                                        this.SetContextValue(Constants.SCT_FORCEDACTIVITY_COMPONENT, string.Empty);
                                        this.SetContextValue(Constants.SCT_FORCEDACTIVITY_ACTIVITY, string.Empty);
                                        this.SetContextValue(Constants.SCT_FORCEDACTIVITY_ILBO, string.Empty);
                                        this.SetContextValue(Constants.SCT_FORCEDACTIVITY_EXTENDED, string.Empty);
                                    }
                                }

                                // Link, help and zoom tasks that succeed with a target URL
                                // redirect. Any other successful task sends fresh task data for
                                // the active tab instead. A failed task adds neither.
                                if ((lastTaskType == "LINK" || lastTaskType == "HELP" || lastTaskType == "ZOOM") && success && !string.IsNullOrEmpty(responseState.TargetURL))
                                {
                                    redirectedURL = responseState.TargetURL;
                                    this.m_XMLResponseDocument.DocumentElement.SetAttribute("url", redirectedURL);
                                }
                                else if (success)
                                {
                                    var activeTabName = string.Empty;

                                    if (smpILBO.GetContextValue("ICT_ACTIVE_TAB") != null)
                                        activeTabName = (string)smpILBO.GetContextValue("ICT_ACTIVE_TAB");

                                    GetTaskData(requestState, smpILBO, activeTabName, requestState.EventName);

                                    // For async screen objects, the layout controls are also fully
                                    // rendered, for the requested tab, into the first "trpi/scri"
                                    // node.
                                    if (asyncILBO != null)
                                        (smpILBO as CILBO).RenderLayoutControlAsXML(RenderType.renderComplete, (XmlElement)this.m_XMLResponseDocument.SelectSingleNode("trpi/scri"), requestState.TabName);
                                }

                                // Personalization is fetched for every finished user task, whether
                                // or not it succeeded.
                                GetUserPersonalization(requestState.ActivityName, requestState.ILBOCode, requestState.TabName, requestState.TaskName);

                                asyncILBO = null;
                            }
                            // Both flags must be the exact strings "false" and "true". The
                            // session's two-factor collection must then hold "CommunicationType"
                            // and "TimetoLive", or the lookup throws and the catch path audits a
                            // failure.
                            if (smpILBO != null && (string)smpILBO.GetContextValue(Constants.ICT_2FATASKVERIFIED) == "false" &&
                                (string)smpILBO.GetContextValue(Constants.ICT_2FATASKENABLED) == "true")
                            {
                                IDictionary<string,string>  dicTwoFADetails =  (IDictionary<string, string>)GetContextValue(Constants.SCT_2FACOLLECTION);
                                XmlElement xmlData = this.m_XMLResponseDocument.CreateElement("tfi");
                                xmlData.SetAttribute("des", dicTwoFADetails["CommunicationType"].ToString());
                                xmlData.SetAttribute("ttl", dicTwoFADetails["TimetoLive"].ToString());
                                this.m_XMLResponseDocument.DocumentElement.AppendChild(xmlData);

                            }
                            break;
                        }
                }

                // End time for the success audit, taken after all event handling.
                timeAuditDateTime = DateTime.Now;
                // Audit state 0 means no audit. States of 2 or more audit only user tasks, so
                // state 1 and system tasks return without auditing.
                if (requestState.AuditState == 0)
                {
                    return this.SetResponseDocument();
                }
                if (requestState.AuditState >= 2 && requestState.UserTask)
                {
                    sTskStatus = "SUCCESS";
                    // The response document is built first, then the task is audited as SUCCESS
                    // with the stamped end time.
                    var responseDocument = this.SetResponseDocument();
                    AuditActivitySession_Call(requestState.ActivityName, requestState.EventName, requestState.StartTime, timeAuditDateTime, sTskStatus);
                    return responseDocument;
                }
                return this.SetResponseDocument();
            }
            catch (Exception ex)
            {
                // The sentinel skips these three support messages, because a more specific message
                // was already recorded.
                if (ex.Message != "TSK_APP_ERROR")
                {
                    m_IMessage.AddMessage("SM-EPR-0002", "Exception", "SessionManager : EndProcessRequest(sActivityName = \"" + requestState.ActivityName + "\", sILBOCode = \"" + requestState.ILBOCode + "\", sTabName = \"" + requestState.TabName + "\", sControl = \"" + requestState.Control + "\", sView = \"" + requestState.View + "\", sEventName = \"" + requestState.EventName + "\", sEventDetails = \"" + requestState.EventDetails + "\", bTrace = \"" + requestState.Trace + "\")", "Callup Support Engineer", "Error");
                    m_IMessage.AddMessage("SM-EPR-0003", ex.Message, "SessionManager : EndProcessRequest(sActivityName = \"" + requestState.ActivityName + "\", sILBOCode = \"" + requestState.ILBOCode + "\", sTabName = \"" + requestState.TabName + "\", sControl = \"" + requestState.Control + "\", sView = \"" + requestState.View + "\", sEventName = \"" + requestState.EventName + "\", sEventDetails = \"" + requestState.EventDetails + "\", bTrace = \"" + requestState.Trace + "\")", "Callup Support Engineer", "Error");
                    m_IMessage.AddMessage("SM-EPR-0004", "EndProcessRequest() failed", "SessionManager : EndProcessRequest(sActivityName = \"" + requestState.ActivityName + "\", sILBOCode = \"" + requestState.ILBOCode + "\", sTabName = \"" + requestState.TabName + "\", sControl = \"" + requestState.Control + "\", sView = \"" + requestState.View + "\", sEventName = \"" + requestState.EventName + "\", sEventDetails = \"" + requestState.EventDetails + "\", bTrace = \"" + requestState.Trace + "\")", "Callup Support Engineer", "Error");
                }
                // Same audit rules as the success path. The method always returns a response
                // document, which carries the recorded messages, instead of rethrowing.
                if (requestState.AuditState == 0)
                {
                    return this.SetResponseDocument();
                }
                if (requestState.AuditState >= 2 && requestState.UserTask)
                {
                    // If the failure happened before the success stamp, the end time is taken now.
                    if (timeAuditDateTime == DateTime.MinValue)
                    {
                        timeAuditDateTime = DateTime.Now;
                    }
                    sTskStatus = "FAILURE";
                    AuditActivitySession_Call(requestState.ActivityName, requestState.EventName, requestState.StartTime, timeAuditDateTime, sTskStatus);
                    return this.SetResponseDocument();
                }
                return this.SetResponseDocument();
            }
            finally
            {
                // Runs after every return above, so the service executor and the current screen
                // object never carry over to the next request.
                this.DisposeServiceExecutor();
                this.smpILBO = null;
            }
        }

        #endregion

        #region ISessionManager Members

        /// <summary>
        /// Receives the requests from RDF framework and redirects to specific task in IL layer.
        /// </summary>
        /// <param name="reqParams">The req params.</param>
        /// <returns></returns>
        public XmlDocument ProcessRTRequest(ReqParams reqParams)
        {
            // Each request starts a new response document, which replaces the previous one.
            // EndProcessRequest and GetTaskData later write into its "trpi" root.
            this.m_XMLResponseDocument = new XmlDocument();

            var responseNode = this.m_XMLResponseDocument.CreateElement("trpi");
            this.m_XMLResponseDocument.AppendChild(responseNode);

            var sysNode = this.m_XMLResponseDocument.CreateElement("sysi");
            this.m_XMLResponseDocument.DocumentElement.AppendChild(sysNode);

            //Set the new request ID for a request
            this.SetContextValue(Constants.SCT_REQID, Guid.NewGuid().ToString().ToLower());
            // A new lowercase GUID becomes the request id, stored in session context and echoed as
            // "rid" on "sysi".
            sysNode.SetAttribute("rid", (string)this.GetContextValue(Constants.SCT_REQID));


            // Stored before SetILBORequestIndex, which reads it, and kept for EndProcessRequest's
            // instance navigation.
            this.m_XMLRequestDocument = reqParams.XmlTaskRequest;

            this.ClearMessages();
            // Window names are upper-cased with the invariant culture, so the same window matches
            // whatever case the client sends.
            _windowModel.WindowName = reqParams.WindowName.ToUpperInvariant();

            this.SetILBORequestIndex();

            switch (reqParams.EventName)
            {
                case "tskstdclosewindow":
                    {
                        // Closing a window does no screen work. The response holds only "sysi".
                        _windowModel.DisposeWindow(reqParams.WindowName.ToUpperInvariant());
                        break;
                    }
                default:
                    {
                        var requestState = this.InitRequestState(reqParams);

                        var reqObject = this.GetScreenObject(reqParams.ActivityName, reqParams.ILBOName);
                        var asyncReqILBO = reqObject as IAsyncILBO;

                        // Posted screen values are applied with an empty tab name before the task
                        // runs, so the task sees what the user entered.
                        reqObject.UpdateScreenData(string.Empty, this.m_XMLRequestDocument.SelectSingleNode("trqi/scri"));

                        var scriNode = m_XMLResponseDocument.CreateElement("scri");
                        this.m_XMLResponseDocument.DocumentElement.AppendChild(scriNode);
                        // The async screen object receives the request state and the response
                        // "scri" node to run the system task.
                        asyncReqILBO.PerformSystemTask(requestState, scriNode);
                        break;
                    }
            }

            return this.SetResponseDocument();
        }

        /// <summary>
        /// Disposes the Request container object and redirects to the main login page.
        /// </summary>
        public void DisposeSession()
        {
                // Check whether m_XMLResponseDocument null for URLs which perform SingleSignOn 
                if (m_XMLResponseDocument != null)
                {
                    m_XMLResponseDocument.DocumentElement.SetAttribute("url", "../ilrt/RVW_Logout.htm");
                }

                HttpContext.Current.Session.Abandon();
                Dispose();          
        }
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Sets the ILBO request index.
        /// </summary>
        private void SetILBORequestIndex()
        {
            try
            {
                // The index defaults to 0 and stays 0 unless a non-empty TrailBarIndex attribute
                // parses as an int.
                this._windowModel.RequestedILBOIndex = 0;

                XmlNode scriNode = this.m_XMLRequestDocument.SelectSingleNode("trqi/scri");
                if (scriNode != null && scriNode.Attributes["TrailBarIndex"] != null)
                {
                    string trailBarIndex = scriNode.Attributes["TrailBarIndex"].Value;
                    if (trailBarIndex.Length > 0)
                    {
                        // For example, "3" gives 3. A non-numeric or overflowing value such as
                        // "abc" throws, and the catch resets the index to 0.
                        this._windowModel.RequestedILBOIndex = int.Parse(trailBarIndex);
                    }
                }
                else
                {
                    this._windowModel.RequestedILBOIndex = 0;
                }
            }
            catch (Exception)
            {
                this._windowModel.RequestedILBOIndex = 0;
            }
        }

        /// <summary>
        /// Gets the exposure task data.
        /// </summary>
        /// <param name="reqState">State of the req.</param>
        /// <param name="smpILBO">The SMP ILBO.</param>
        /// <param name="tabName">Name of the tab.</param>
        /// <param name="taskName">Name of the task.</param>
        private void GetTaskData(VWRequestState reqState, IILBO smpILBO, string tabName, string taskName)
        {
            // Each call appends its own "scri" element. The transfer case calls this twice, so the
            // response can hold two blocks of task data.
            var scriNode = this.m_XMLResponseDocument.CreateElement("scri");
            this.m_XMLResponseDocument.DocumentElement.AppendChild(scriNode);

            var infoNode = (XmlElement)scriNode.SelectSingleNode("trqi/scri/ii");
            if (infoNode == null)
            {
                infoNode = this.m_XMLResponseDocument.CreateElement("ii");
            }
            // The page status is sent as "dsts" and then reset to "0" at the end of this method.
            // Only the first call after the status is set reports a non-zero value.
            infoNode.SetAttribute("dsts", (string)this.GetContextValue(Constants.SCT_SETPAGE_STATUS));
            scriNode.AppendChild(infoNode);

            // If Request on Inactive Tab,
            // bind Active Tab controls to minimized ILBO as well. Otherwise, it results in HandlerError.
            if (tabName == null)
            {
                tabName = string.Empty;
            }
            // The tab name is dropped when the request's tab differs from the screen's active tab
            // under an exact ordinal match. For example, a request tab of "T1" with an active tab
            // of "T2" loads only default data, without active tab controls.
            if (string.CompareOrdinal(reqState.TabName, (string)smpILBO.GetContextValue("ICT_ACTIVE_TAB")) != 0)
            {
                tabName = string.Empty;
            }

            smpILBO.GetTaskData(tabName, taskName, scriNode);
            this.SetContextValue(Constants.SCT_SETPAGE_STATUS, "0");
        }

        /// <summary>
        /// Launches the screen object.
        /// </summary>
        /// <param name="sActivityName">Name of the s activity.</param>
        /// <param name="sILBOCode">The s ILBO code.</param>
        /// <param name="sParentActivityName">Name of the s parent activity.</param>
        /// <param name="sParentILBOCode">The s parent ILBO code.</param>
        /// <param name="sControlID">The s control ID.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public string LaunchScreenObject(
                                            string sActivityName,
                                            string sILBOCode,
                                            string sParentActivityName,
                                            string sParentILBOCode,
                                            string sControlID
                                        )
        {
            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo,
                    "LaunchScreenObject("
                    + "sActivityName = \"" + sActivityName + "\", "
                    + "sILBOCode = \"" + sILBOCode + "\", "
                    + "sParentActivityName = \"" + sParentActivityName + "\", "
                    + "sParentILBOCode = \"" + sParentILBOCode + "\", "
                    + "sControlID = \"" + sControlID + "\")", "SessionManager ");

                IILBO aILBO, parentILBO;
                // Both parent names empty means a top-level launch: the launching OU and role come
                // from the session login, and the parent OU is "0". A null parent name is not
                // equal to "", so it takes the child branch.
                if (sParentActivityName == "" && sParentILBOCode == "")
                {
                    aILBO = GetScreenObject(sActivityName, sILBOCode);
                    aILBO.SetContextValue(Constants.ICT_PARENTACTIVITY, sParentActivityName);
                    aILBO.SetContextValue(Constants.ICT_PARENTILBO, sParentILBOCode);
                    aILBO.SetContextValue(Constants.ICT_LAUNCHINGOU, this.GetContextValue(Constants.SCT_LOGINOU));
                    aILBO.SetContextValue(Constants.ICT_LAUNCHINGROLE, this.GetContextValue(Constants.SCT_LOGINROLE));
                    aILBO.SetContextValue(Constants.ICT_PARENTOU, "0");
                    // Portal Report Launch: Necessary to launch reports from the PORTAL (No parent ...)
                    aILBO.SetContextValue(Constants.ICT_PARENTCOMPONENT, string.Empty);

                    // Exposure data is bound only for top-level launches, and only when the
                    // session holds some.
                    if (!string.IsNullOrEmpty((string)this.GetContextValue(Constants.SCT_EXP_DATA)))
                    {
                        this.BindExposureData(aILBO);
                    }
                }
                else
                {
                    // A child inherits the parent's launching OU and role. Its parent OU is the
                    // parent's launching OU, and its parent component is the parent's component
                    // name.
                    aILBO = GetScreenObjectEx(sActivityName, sILBOCode);
                    parentILBO = GetScreenObject(sParentActivityName, sParentILBOCode);
                    aILBO.SetContextValue(Constants.ICT_PARENTACTIVITY, sParentActivityName);
                    aILBO.SetContextValue(Constants.ICT_PARENTILBO, sParentILBOCode);
                    aILBO.SetContextValue(Constants.ICT_LAUNCHINGOU, parentILBO.GetContextValue(Constants.ICT_LAUNCHINGOU));
                    aILBO.SetContextValue(Constants.ICT_LAUNCHINGROLE, parentILBO.GetContextValue(Constants.ICT_LAUNCHINGROLE));
                    aILBO.SetContextValue(Constants.ICT_PARENTOU, parentILBO.GetContextValue(Constants.ICT_LAUNCHINGOU));
                    aILBO.SetContextValue(Constants.ICT_PARENTCOMPONENT, parentILBO.GetContextValue(Constants.ICT_COMPONENTNAME));
                }

                if (sControlID != string.Empty)
                {
                    aILBO.SetContextValue(Constants.ICT_PARENTCONTROL, sControlID);
                }
                DefaultTraceListener aListener = new DefaultTraceListener();
                aListener.WriteLine(string.Format("StateProcessing : As the ILBO generated for the Activity '{0}' and ILBO '{1}' is not Async ILBO, State processing is not applicable", sActivityName, sILBOCode));

                aListener.Dispose();
                // Calling the method to initialize the Class
                try
                {
                    // If initialization fails, the screen object is disposed and the error is
                    // rethrown wrapped. The outer catch then adds the SM-LSO messages.
                    this.InitializeILBO(sActivityName, sILBOCode, aILBO);
                }
                catch (Exception e)
                {
                    this.DisposeScreenObject(sActivityName, sILBOCode);
                    throw new Exception(e.Message, e);
                }

                if ((string)GetContextValue(Constants.SCT_SECURITYON) == "TRUE")
                {
                    // With security switched on, the service executor is used as the security
                    // broker to load security information for the component, activity and
                    // launching OU.
                    ISecurityBroker securityBroker = (ISecurityBroker)m_smpIServiceExecutor;
                    securityBroker.GetSecurityInfo((string)GetContextValue(Constants.SCT_SESSIONTOKEN), (string)aILBO.GetContextValue(Constants.ICT_COMPONENTNAME), sActivityName, (string)aILBO.GetContextValue(Constants.ICT_LAUNCHINGOU), false);
                }
                
                // Set the recent activity
                // Except SecurityComponent
                string componentName = (string)aILBO.GetContextValue(Constants.ICT_COMPONENTNAME);
                // Recent activity is recorded only for top-level launches whose component name,
                // trimmed and lower-cased, is not "security".
                if (componentName.ToLower().Trim() != "security" && sParentActivityName == string.Empty)
                {
                    var componentDesc = (string)aILBO.GetContextValue(Constants.ICT_COMPONENTDESCRIPTION);
                    var activityName = (string)aILBO.GetContextValue(Constants.ICT_ACTIVITYNAME);
                    var activityDesc = (string)aILBO.GetContextValue(Constants.ICT_ACTIVITYDESCRIPTION);
                    var iLBOCode = (string)aILBO.GetContextValue(Constants.ICT_ILBOCODE);
                    var iEDKscreen = aILBO.GetContextValue(Constants.ICT_iEDKSCREEN) as string;
                    var eDKscreen = aILBO.GetContextValue(Constants.ICT_EDKSCREEN) as string;
                    var componentNm = componentName;
                    var componentDescription = componentDesc;
                    var activityNm = activityName;
                    var activityDescription = activityDesc;
                    var iLBOCd = iLBOCode;
                    var activityTyp = 0;

                    // The activity type is 2 for an iEDK screen and 1 for an EDK screen, and 0
                    // otherwise. A screen flagged as both gets 2.
                    if (!string.IsNullOrEmpty(iEDKscreen) 
                        && iEDKscreen.ToLowerInvariant() == "true")
                    {
                        activityTyp = 2;
                    }
                    else if (!string.IsNullOrEmpty(eDKscreen) 
                        && eDKscreen.ToLowerInvariant() == "true")
                    {
                        activityTyp = 1;
                    }
                    this.SetRecentActivity(componentNm, 
                                            componentDescription, 
                                            activityNm, 
                                            activityDescription, 
                                            iLBOCd, 
                                            activityTyp);
                }

                return Norvano.VW.RT.Web.Utility.CoreUtils.GetAbsoluteTargetURL(aILBO, string.Empty, segmentName, m_XMLResponseDocument);
            }
            catch (Exception ex)
            {
                // The sentinel is rethrown as a new exception with the same message, without
                // adding messages, so callers can still recognize it.
                if (ex.Message == "TSK_APP_ERROR")
                {
                    throw new Exception("TSK_APP_ERROR");
                }
                m_IMessage.AddMessage("SM-LSO-0001", "Exception", "SessionManager : LaunchScreenObject(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\", sParentActivityName = \"" + sParentActivityName + "\", sParentILBOCode = \"" + sParentILBOCode + "\", sControlID = \"" + sControlID + "\")", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-LSO-0002", ex.Message, "SessionManager : LaunchScreenObject(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\", sParentActivityName = \"" + sParentActivityName + "\", sParentILBOCode = \"" + sParentILBOCode + "\", sControlID = \"" + sControlID + "\")", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-LSO-0003", "LaunchScreenObject() failed", "SessionManager : LaunchScreenObject(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\", sParentActivityName = \"" + sParentActivityName + "\", sParentILBOCode = \"" + sParentILBOCode + "\", sControlID = \"" + sControlID + "\")", "Callup Support Engineer", "Error");
                throw new Exception(ex.Message, ex);
            }
        }


        /// <summary>
        /// Binds the portal exposure data to the controls of the child ILBO.
        /// </summary>
        /// <param name="smpChildILBO"></param>
        private void BindExposureData(IILBO smpChildILBO)
        {
            IControl aControl;
            string lsControlName = string.Empty, lsValue = string.Empty, controlNameValuePair = string.Empty;

            // Exposure data is a list of pairs separated by "##", with a control name and a value
            // separated by "@@". For example, "A@@1##B@@x" sets control A to "1" and control B to
            // "x".
            string ctrlValueDelim = "##";
            string ctlrValDelim = "@@";

            DefaultTraceListener aListener = new DefaultTraceListener();
            try
            {
                string exposureData = (string)GetContextValue(Constants.SCT_EXP_DATA);
                if (!string.IsNullOrEmpty(exposureData) && smpChildILBO != null)
                {
                    aListener.WriteLine("Bindind portal exposure data in " + smpChildILBO.ToString());                    
                    foreach (string s in exposureData.Split(new string[] { ctrlValueDelim }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        controlNameValuePair = s;                        

                        if (!string.IsNullOrEmpty(controlNameValuePair))
                        {
                            // A pair without "@@" makes Substring throw. The catch then skips that
                            // pair and every pair after it.
                            lsControlName = controlNameValuePair.Substring(0, controlNameValuePair.IndexOf(ctlrValDelim));                            
                            // The value is everything after the first "@@", so "A@@1@@2" sets A to
                            // "1@@2".
                            lsValue = controlNameValuePair.Substring(controlNameValuePair.IndexOf(ctlrValDelim) + ctlrValDelim.Length, controlNameValuePair.Length - (controlNameValuePair.IndexOf(ctlrValDelim) + ctlrValDelim.Length));
                            
                            aControl = smpChildILBO.GetControl(lsControlName);
                            aControl.SetControlValue(lsControlName, lsValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Binding errors are only written to the trace listener. The launch continues with
                // whatever controls were already set.
                aListener.WriteLine("Error While reading the exposure data" + ex.Message);
            }
            finally
            {
                aListener.Close();
                aListener.Dispose();
                // Reset Exposure Data 
                SetContextValue(Constants.SCT_IMPLICIT_LOGIN, null);
                SetContextValue(Constants.SCT_EXP_DATA, null);
            }
        }
        #endregion
    }
}
