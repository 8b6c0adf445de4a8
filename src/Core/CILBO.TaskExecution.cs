/*
 * Runs the task-execution part of the screen object: the later pre-processing stages, user-defined
 * tasks, service calls, stacked link launches, system tasks and application-state loading.
 * BeginPerformTask reads task metadata from _UI and then either finishes at once through the
 * session manager, starts a screen launch, or starts a service through BeginExecuteService. The
 * result must go back to the matching End method, and EndPerformTask picks its End call from the
 * request's LinkID first, then its ServiceName. BeginExecuteService copies the service's segment
 * and data-item metadata into a service executor before starting it, and EndExecuteService always
 * ends the call on the executor that the session manager returns. Shared objects (context, data
 * broker, screen launcher, service executor, report manager) all come from the "SessionManager"
 * entry of the current HTTP session.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;

using Norvano.VW.RT.State;
using Norvano.VW.RT.Portlet;
using Norvano.VW.RT.AsyncResult;
using Norvano.VW.RT.Web;
using Norvano.VW.RT.Web.Controls;

using UIMD=Norvano.VW.RT.Web.IEDK;
using Norvano.VW.RT.Web.Logger;
using System.Diagnostics;

using System.Linq;
using Norvano.VW.RT.Web.TaskCallout;
using VWMail;

namespace Norvano.VW.RT.Web.Core
{
    public partial class CILBO : IAsyncILBO, IILBOControls, IILBO, IContext
    {
        #region PreProcessing

        /// <summary>
        /// Third pre-processing stage: writes the fetch service name from the behavioral attributes
        /// into the request and starts that service. The returned IAsyncResult must be handed to
        /// EndPreProcess3. As in the other traced methods here, any exception is logged with its
        /// own error code and then rethrown unchanged.
        /// </summary>
        public virtual IAsyncResult BeginPreProcess3(AsyncCallback cb, VWRequestState reqState)
        {
            // methodName starts empty so that the catch block still has a value to log if the
            // failure happens before it is assigned; the same pattern is used in each traced
            // method below.
            string methodName = string.Empty;
            try
            {
                methodName = "EndPreProcess2(IAsyncResult)";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("3rd stage of Pre Processing started for the ServiceName:\"{0}\" ...", _behavioralAttribs.FetchService));
                ((VWMsgRequest)reqState).ServiceName = _behavioralAttribs.FetchService;
                return BeginExecuteService(cb, reqState);
            }
            catch (Exception ex)
            {
                LogTraceException(methodName, "CILBO-BPP3-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Completes the service started by BeginPreProcess3 through EndExecuteService and returns
        /// its status unchanged. The success message is only traced when the status is true; a
        /// false status is returned without any trace.
        /// </summary>
        public virtual bool EndPreProcess3(IAsyncResult ar)
        {
            string methodName = string.Empty;
            try
            {
                methodName = "EndPreProcess3(IAsyncResult)";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);

                bool status = EndExecuteService(ar);
                if (status)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("3rd stage of Pre Processing Completed Succussfully for ServiceName:\"{0}\" ...", _behavioralAttribs.FetchService));
                }

                return status;
            }
            catch (Exception ex)
            {
                LogTraceException(methodName, "CILBO-EPP3-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Fourth pre-processing stage, run synchronously. App state, extended app state and the
        /// grid visible-row adjustment always run first and their outcome does not affect the
        /// result. System state, enterprise personalization, user personalization ("default") and
        /// the "screeninitialize" post-task step then run as a chain: each runs only if the
        /// previous one returned true, and the first false skips the rest and is returned.
        /// </summary>
        public bool PreProcess4()
        {
            string methodName = string.Empty;
            try
            {
                methodName = "PreProcess4()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);

                // Starts true, so ProcessSystemState always runs; only the chained steps below can
                // turn it false.
                bool lb_prePro4 = true;

                // ProcessAppState runs before ProcessAppStateEx, so the extended application state
                // is applied second.
                ProcessAppState();
                ProcessAppStateEx();

                ReFactorMLVisibleRowsCount();

                if (lb_prePro4)
                    lb_prePro4 = ProcessSystemState();

                if (lb_prePro4)
                    lb_prePro4 = ProcessEnterprisePersonalization();

                if (lb_prePro4)
                    lb_prePro4 = ProcessUserPersonalization("default");

                if (lb_prePro4)
                    lb_prePro4 = PostTaskExecution("screeninitialize");

                return lb_prePro4;
            }
            catch (Exception ex)
            {
                LogTraceException(methodName, "CILBO-PP4-10", ex);
                throw;
            }
        }
        /// <summary>
        /// Walks every control listed by every tab control and, for each one that is a grid, reads
        /// "SCT_NOOFVISIBLEROWS" from the session context and passes it to the grid when it parses
        /// as an integer above 1. For example "15" passes 15 to each grid; "1", "0", "abc" or a
        /// null value leave the grids unchanged. The context value is read again for every grid
        /// found.
        /// </summary>
        public void ReFactorMLVisibleRowsCount()
        {
            string methodName = string.Empty;
            try
            {
                methodName = "ApplyMultilineVisibleRows(AsyncCallback, VWRequestState)";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                // With no tab controls, or an empty collection, the method does nothing.
                if (this._tabControls != null && this._tabControls.Count > 0)
                {
                    foreach (ITabControl tabCon in this._tabControls.Values)
                    {
                        List<string> tabControls = tabCon.GetControls();
                        foreach (string controlID in tabControls)
                        {
                            IControl conObj = GetControl(controlID);
                            // The "as" cast yields null for controls that are not grids and for a
                            // null GetControl result, so both are skipped.
                            IGridControl contGridObj = conObj as IGridControl;
                            if (contGridObj != null)
                            {
                                ISessionManager sessionManager = (ISessionManager)System.Web.HttpContext.Current.Session["SessionManager"];
                                IContext context = sessionManager.GetContextObject();
                                int toMLVisibleRows;
                                // A null context value casts to a null string, and int.TryParse
                                // then returns false; a non-string value makes the cast throw,
                                // which is logged and rethrown below.
                                bool tolValue = int.TryParse((string)context.GetContextValue("SCT_NOOFVISIBLEROWS"), out toMLVisibleRows);
                                if (tolValue && toMLVisibleRows > 1)
                                {
                                    contGridObj.ReFactorMLVisibleRowsCount(toMLVisibleRows);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogTraceException(methodName, "CILBO-AMVR-10", ex);
                throw;
            }
        }

        #endregion

        #region Task Execition

        /// <summary>
        /// Starts a user-defined task. For a non-default extension type it runs the pre-task hook
        /// (iEDKILBO only), looks up the task's metadata, records HELP/LINK follow-up tasks, and
        /// for a task with a link may run the link's service synchronously, subscribe the link and
        /// its data items with the data broker, and launch the child screen. Otherwise it may start
        /// the task's service asynchronously. If none of these return, a request carrying a LinkID
        /// or ChildILBOCode launches a screen, and anything else completes at once with no response
        /// state.
        /// </summary>
        public virtual IAsyncResult BeginPerformTask(AsyncCallback cb, VWRequestState reqState)
        {
            string methodName = string.Empty;
            try
            {
                methodName = "BeginPerformTask(AsyncCallback, VWRequestState)";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);

                // Holds the id returned by SubscribeLink; every SubscribeData call for that link
                // is made under this id.
                long iSubscribeID = 0;
                // Set when the link's service has already run synchronously, so the asynchronous
                // service start further down is skipped for the same task.
                bool isServiceExecuted = false;
                ISessionManager sessionManager = (ISessionManager)HttpContext.Current.Session["SessionManager"];
                bool lb_preTask = true;
                IContext context = sessionManager.GetContextObject();
                IDataBroker dataBroker = sessionManager.GetDataBroker();
                IScreenObjectLauncher screenObjectLauncher = sessionManager.GetScreenObjectLauncher();

                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Processing the User Defined TaskName:\"{0}\" ", reqState.TaskName));

                #region Extended
                if (extensionType != ExtensionType.Default)
                {
                    if (extensionType == ExtensionType.iEDKILBO)
                    {
                        // Only the iEDKILBO extension runs the pre-task hook; other non-default
                        // types keep lb_preTask true.
                        lb_preTask = PreTaskExecution(reqState);
                    }
                    if (!lb_preTask)
                    {
                        // A false pre-task result ends the task here with SetAsyncException(null);
                        // no task metadata is read and nothing is launched.
                        return sessionManager.SetAsyncException(null);
                    }

                    //Get Task Attributes //
                    UIMD.TaskAttributes taskAttributes = _UI.GetTaskAttributes(reqState.TaskName);
                    if (taskAttributes != null)
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Metadata found for the Extended User Defined TaskName:\"{0}\" ", reqState.TaskName));
                        // The task type is compared by its string form: HELP stores PostHelpTask
                        // and LINK stores PostLinkTask, and any other type stores neither.
                        if (taskAttributes.TaskType.ToString() == "HELP")
                        {
                            SetContextValue("ICT_POSTHELPTASK", taskAttributes.PostHelpTask);
                        }
                        else if (taskAttributes.TaskType.ToString() == "LINK")
                        {
                            SetContextValue("ICT_POSTLINKTASK", taskAttributes.PostLinkTask);
                        }
                        // Written on the session context object, whereas the HELP and LINK values
                        // above go through this instance's SetContextValue; it is set for every
                        // task type found in metadata.
                        context.SetContextValue("SCT_LASTTASK_TYPE", taskAttributes.TaskType.ToString());

                        #region Link

                        if (taskAttributes.LinkID != string.Empty)
                        {
                            #region Service

                            if (taskAttributes.ServiceName != string.Empty)
                            {
                                // The link's service runs synchronously before anything is
                                // subscribed; on failure the task ends with a "Service failed"
                                // exception result and no link is subscribed or launched.
                                isServiceExecuted = ExecuteService(taskAttributes.ServiceName);
                                if (!isServiceExecuted)
                                {
                                    return sessionManager.SetAsyncException(new Exception("Service failed"));
                                }
                            }
                            #endregion

                            int iLinkCnt = 0;
                            // iLinkCnt comes back as an out value and is passed on to pick the
                            // subscriber data attributes for this link. When the returned LinkID
                            // is empty, no subscription or launch happens and control falls to the
                            // checks after this block, where isServiceExecuted may already be
                            // true.
                            UIMD.SubscriberLinkAttributes subscriberLinkAttributes = _UI.GetSubscriberLinkAttributes(reqState.TaskName, out iLinkCnt);
                            if (!string.IsNullOrEmpty(subscriberLinkAttributes.LinkID))
                            {
                                // Registers the parent/child activity and ILBO pair for the link;
                                // the returned id ties the data subscriptions below to it.
                                iSubscribeID = dataBroker.SubscribeLink(subscriberLinkAttributes.ParentActivityName,
                                                                        subscriberLinkAttributes.ParentILBOName,
                                                                        subscriberLinkAttributes.ChildActivityName,
                                                                        subscriberLinkAttributes.ChildILBOName,
                                                                        subscriberLinkAttributes.LinkID);

                                UIMD.SubscriberDataAttributes[] subscriberDataAttributes = _UI.GetSubscriberDataAttributes(subscriberLinkAttributes.LinkID, iLinkCnt);
                                if (subscriberDataAttributes != null)
                                {
                                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Metadata found for Subscriber LinkID:\"{0}\"", subscriberLinkAttributes.LinkID));

                                    foreach (UIMD.SubscriberDataAttributes subscriberDA in subscriberDataAttributes)
                                    {
                                        // Maps the metadata direction to the broker's: Input to
                                        // Input, Output to Output, and every other value to Both.
                                        // The same mapping is used for segments and data items in
                                        // BeginExecuteService.
                                        FlowAttribute flowDirection = subscriberDA.FlowDirection == FLOWDIRECTION.Input ? FlowAttribute.Input
                                                                    : subscriberDA.FlowDirection == FLOWDIRECTION.Output ? FlowAttribute.Output : FlowAttribute.Both;

                                        // Each data item is bound to this screen's _ilboCode
                                        // together with its control and view names, so the broker
                                        // knows where to read or write it.
                                        dataBroker.SubscribeData(iSubscribeID, subscriberDA.DataItemName, flowDirection, subscriberDA.RetrieveMultiple, _ilboCode, subscriberDA.ControlName, subscriberDA.ViewName);
                                    }
                                }

                                // The child's extension type selects how it is launched. Type 1
                                // gets a URL synchronously and completes at once; type 2 uses the
                                // traversal overload that also carries component names and the
                                // value 2; any other type uses the four-name traversal. Only the
                                // last two start an asynchronous launch.
                                if (subscriberLinkAttributes.ChildActivityExtentionType == 1)
                                {
                                    string url = screenObjectLauncher.LaunchEDKScreenObject(subscriberLinkAttributes.ChildActivityName,
                                                                                            subscriberLinkAttributes.ChildILBOName,
                                                                                            subscriberLinkAttributes.ParentActivityName,
                                                                                            subscriberLinkAttributes.ParentILBOName,
                                                                                            reqState.Control);

                                    // A new response state is built because no asynchronous launch
                                    // takes place; it carries only the target URL, and
                                    // reqState.LinkID is not set on this path.
                                    VWResponseState resState = new VWResponseState();
                                    resState.TargetURL = url;

                                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Processing ChldActExtnType:\"{0}\" LinkID:\"{1}\" to Launch the TargetURL :\"{2}\"   ", subscriberLinkAttributes.ChildActivityExtentionType, subscriberLinkAttributes.LinkID, url));
                                    return sessionManager.SetAsyncCompleted(resState);
                                }
                                else if (subscriberLinkAttributes.ChildActivityExtentionType == 2)
                                {
                                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Processing ChldActExtnType:\"{0}\" LinkID:\"{1}\" to Launch the Screen CN:\"{2}\" AN:\"{3}\" IN:\"{4}\" ", subscriberLinkAttributes.ChildActivityExtentionType, taskAttributes.LinkID, subscriberLinkAttributes.ChildComponentName, subscriberLinkAttributes.ChildActivityName, subscriberLinkAttributes.ChildILBOName));
                                    // Copying the task's LinkID onto the request is what makes
                                    // EndPerformTask end this call with EndLaunchScreenObject.
                                    reqState.LinkID = taskAttributes.LinkID;
                                    reqState.SetTraversal(subscriberLinkAttributes.ChildComponentName, subscriberLinkAttributes.ChildActivityName, subscriberLinkAttributes.ChildILBOName, 2, subscriberLinkAttributes.ParentComponentName, subscriberLinkAttributes.ParentActivityName, subscriberLinkAttributes.ParentILBOName);

                                    return screenObjectLauncher.BeginLaunchScreenObject(cb, reqState);
                                }
                                else
                                {
                                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Processing ChldActExtnType:\"{0}\" LinkID:\"{1}\" to Launch the Screen CN:\"{2}\" AN:\"{3}\" IN:\"{4}\" ", subscriberLinkAttributes.ChildActivityExtentionType, taskAttributes.LinkID, subscriberLinkAttributes.ChildComponentName, subscriberLinkAttributes.ChildActivityName, subscriberLinkAttributes.ChildILBOName));
                                    reqState.LinkID = taskAttributes.LinkID;
                                    reqState.SetTraversal(subscriberLinkAttributes.ChildActivityName, subscriberLinkAttributes.ChildILBOName, subscriberLinkAttributes.ParentActivityName, subscriberLinkAttributes.ParentILBOName);

                                    return screenObjectLauncher.BeginLaunchScreenObject(cb, reqState);
                                }
                            }
                        }
                        #endregion

                        // A service runs asynchronously only when the task did not already launch
                        // a child screen or run it above for its link. A non-empty ChildILBOCode
                        // sends the request to the launcher below instead.
                        if (taskAttributes.ServiceName != string.Empty && !isServiceExecuted && string.IsNullOrEmpty(reqState.ChildILBOCode))
                        {
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Processing the Service Name:\"{0}\" for the User Defined TaskName:\"{1}\" ", taskAttributes.ServiceName, reqState.TaskName));
                            ((VWMsgRequest)reqState).ServiceName = taskAttributes.ServiceName;
                            return BeginExecuteService(cb, reqState);
                        }
                    }
                }
                #endregion
                // Reached for the default extension type, for tasks without metadata, and for
                // tasks that neither launched a child nor started a service above. A LinkID or
                // ChildILBOCode already on the request still launches a screen.
                if (!string.IsNullOrEmpty(reqState.LinkID) || !string.IsNullOrEmpty(reqState.ChildILBOCode))
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Processing LinkID:\"{0}\" to Launch the ILBOCode:\"{1}\"  ", reqState.LinkID, reqState.ChildILBOCode));
                    return screenObjectLauncher.BeginLaunchScreenObject(cb, reqState);
                }

                // Nothing to execute: the task completes at once with a null response state.
                return sessionManager.SetAsyncCompleted(null);
            }
            catch (Exception ex)
            {
                LogTraceException(methodName, "CILBO-BPT-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Completes a task started by BeginPerformTask. A non-empty LinkID ends a screen launch
        /// and stores the resulting URL; otherwise a non-empty ServiceName ends the service. With
        /// neither, the status stays true. Then, for non-default extensions, a REPORT task prepares
        /// the report and returns true, and otherwise the iEDKILBO post-task hook decides the
        /// result.
        /// </summary>
        public virtual bool EndPerformTask(IAsyncResult ar)
        {
            string methodName = string.Empty;
            try
            {
                methodName = "EndPerformTask(IAsyncResult)";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                // The result must be a VWAsyncResult whose AsyncState is the request; the task
                // name and routing fields are read from that request.
                VWAsyncResult asyncResult = ar as VWAsyncResult;
                VWRequestState reqState = asyncResult.AsyncState as VWRequestState;
                VWResponseState resState = null;
                bool lb_postTask = true;
                ISessionManager sessionManager = (ISessionManager)HttpContext.Current.Session["SessionManager"];
                resState = asyncResult.ResponseState;

                // LinkID is checked first, so a request with both a LinkID and a ServiceName is
                // treated as a screen launch.
                if (!string.IsNullOrEmpty(reqState.LinkID))
                {
                    IScreenObjectLauncher screenObjectLauncher = sessionManager.GetScreenObjectLauncher();
                    resState.TargetURL = screenObjectLauncher.EndLaunchScreenObject(ar);
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Completed the process to launch the TargetURL:\"{0}\" ", resState.TargetURL));
                }
                else if (!string.IsNullOrEmpty(((VWMsgRequest)reqState).ServiceName))
                {
                    lb_postTask = EndExecuteService(ar);
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Completed to process the Service Name:\"{0}\" for the User Defined TaskName:\"{1}\" ", ((VWMsgRequest)reqState).ServiceName, reqState.TaskName));
                }

                if (lb_postTask && extensionType != ExtensionType.Default)
                {
                    // The task metadata is looked up by TaskName, as in BeginPerformTask.
                    UIMD.TaskAttributes taskAttributes = _UI.GetTaskAttributes(reqState.TaskName);
                    // For a REPORT task, the report's context and type go into this screen's
                    // context, the service's output metadata is handed to the report manager under
                    // that context, and the target URL becomes the report name plus ".aspx" (a
                    // report named "SalesRpt" gives "SalesRpt.aspx"). It returns true without
                    // running the post-task hook.
                    if (taskAttributes != null && taskAttributes.TaskType == TASKTYPE.REPORT)
                    {
                        UIMD.ReportAttributes reportAttributes = _UI.GetReportAttributes(taskAttributes.ReportName);
                        SetContextValue("ICT_REPORT_CONTEXT", reportAttributes.RPTContext);
                        SetContextValue("ICT_REPORT_TYPE", reportAttributes.RPTType);
                        IReportManager reportManager = sessionManager.GetReportManager();
                        reportManager.SetRPTContextValue(reportAttributes.RPTContext, ((VWMsgResponse)resState).OutMTD);
                        resState.TargetURL = taskAttributes.ReportName + ".aspx";
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Processing the Report:\"{0}\" ", resState.TargetURL));
                        return true;
                    }
                    // lb_postTask is already true inside this block; the post-task hook runs with
                    // the task name and its result becomes the return value.
                    if (lb_postTask && extensionType == ExtensionType.iEDKILBO)
                    {
                        lb_postTask = PostTaskExecution(reqState.TaskName);
                    }
                }

                return lb_postTask;
            }
            catch (Exception ex)
            {
                LogTraceException(methodName, "CILBO-EPT-10", ex);
                throw;
            }
        }

        #endregion

        #region TaskCallOut

        /// <summary>
        /// Traces the task name and callout mode and returns true for every input; no callout work
        /// is done here.
        /// </summary>
        public virtual bool PerformTaskCallout(string taskName, TaskCalloutMode mode)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("PerformCallOutTask(taskName={0}, mode={1})", taskName, mode.ToString());
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);

                return true;
            }
            catch (Exception ex)
            {
                LogTraceException(methodName, "CILBO-PCOT-10", ex);
                throw;
            }
        }

        #endregion

        #region Stacked Link Methods

        /// <summary>
        /// Sets targetURL to an empty string and returns true without launching anything.
        /// </summary>
        protected bool StackedLinkLaunch(string controlID, out string targetURL)
        {
            targetURL = string.Empty;
            return true;
        }

        /// <summary>
        /// Starts a launch from the stacked-links control named in reqState.Control. The control
        /// must exist, have component, activity and ILBO names, and a ModelType of 0 or more.
        /// ModelType 1 gets an EDK screen URL synchronously with empty parent names and completes
        /// at once. Any other model type sets a traversal from the current screen to the target,
        /// marks the last task as LINK, and starts an asynchronous launch. It returns null when the
        /// control is missing or incomplete, so a caller must check for null before ending the
        /// call.
        /// </summary>
        protected IAsyncResult BeginStackedLinkLaunch(AsyncCallback cb, VWRequestState reqState)
        {

            ISessionManager sessionManager = (ISessionManager)HttpContext.Current.Session["SessionManager"];

            IContext context = sessionManager.GetContextObject();
            IDataBroker dataBroker = sessionManager.GetDataBroker();
            IScreenObjectLauncher screenObjectLauncher = sessionManager.GetScreenObjectLauncher();

            StackedLinks stackedLinks = GetControlX(reqState.Control) as StackedLinks;
            if (stackedLinks != null && !string.IsNullOrEmpty(stackedLinks.ComponentName) && !string.IsNullOrEmpty(stackedLinks.ActivityName)
                && !string.IsNullOrEmpty(stackedLinks.ILBOName) && stackedLinks.ModelType > -1)
            {
                if (stackedLinks.ModelType == 1)
                {
                    VWResponseState resState = new VWResponseState();
                    resState.TargetURL = screenObjectLauncher.LaunchEDKScreenObject(stackedLinks.ActivityName, stackedLinks.ILBOName, string.Empty, string.Empty, string.Empty);
                    return sessionManager.SetAsyncCompleted(resState);
                }

                // Gives the request a non-empty LinkID before the traversal; the current
                // component, activity and ILBO code become the parent side of the traversal.
                reqState.LinkID = "0";
                reqState.SetTraversal(stackedLinks.ComponentName, stackedLinks.ActivityName, stackedLinks.ILBOName, stackedLinks.ModelType,
                                      ((VWMsgRequest)reqState).ComponentName, reqState.ActivityName, reqState.ILBOCode, true);

                SetContextValue("SCT_LASTTASK_TYPE", "LINK");
                return screenObjectLauncher.BeginLaunchScreenObject(cb, reqState);
            }

            return null;
        }

        /// <summary>
        /// Ends a stacked-link launch by looking up the same control again. EndLaunchScreenObject
        /// is called only when the model type is not 1, because type 1 completed synchronously and
        /// its URL is already in the response state. Always returns true.
        /// </summary>
        protected bool EndStackedLinkLaunch(IAsyncResult ar)
        {
            ISessionManager sessionManager = (ISessionManager)HttpContext.Current.Session["SessionManager"];

            IContext context = sessionManager.GetContextObject();
            IDataBroker dataBroker = sessionManager.GetDataBroker();
            IScreenObjectLauncher screenObjectLauncher = sessionManager.GetScreenObjectLauncher();

            VWAsyncResult asyncResult = ar as VWAsyncResult;
            VWRequestState reqState = asyncResult.AsyncState as VWRequestState;
            VWResponseState resState = asyncResult.ResponseState;

            StackedLinks stackedLinks = GetControlX(reqState.Control) as StackedLinks;
            if (stackedLinks != null && !string.IsNullOrEmpty(stackedLinks.ComponentName) && !string.IsNullOrEmpty(stackedLinks.ActivityName)
                && !string.IsNullOrEmpty(stackedLinks.ILBOName) && stackedLinks.ModelType != 1)
            {
                resState.TargetURL = screenObjectLauncher.EndLaunchScreenObject(ar);
            }

            return true;
        }

        #endregion

        #region PrivateProtectedCommon Methods

        /// <summary>
        /// Passes a null executor, which makes the main overload take the session's service
        /// executor and set its execution context itself.
        /// </summary>
        protected virtual IAsyncResult BeginExecuteService(AsyncCallback cb, VWRequestState reqState)
        {
            string methodName = string.Empty;
            try
            {
                methodName = "BeginExecuteService(AsyncCallback,reqState )";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);

                return BeginExecuteService(cb, reqState, null);
            }
            catch (Exception ex)
            {
                LogTraceException(methodName, "CILBO-BES-11", ex);
                throw;
            }
        }

        /// <summary>
        /// Prepares and starts the service named in the request. If the service is in metadata,
        /// IsDynService becomes the opposite of BaseArtifact, and each segment is registered on the
        /// executor, followed by that segment's data items as data or property sources. When no
        /// executor is passed, the session's executor is used, given the transaction scope and an
        /// execution context built from the metadata's component name. A passed executor keeps its
        /// own context and only IsDynService is changed on the request.
        /// </summary>
        protected IAsyncResult BeginExecuteService(AsyncCallback cb, VWRequestState reqState, IServiceExecutor serviceExecutor)
        {
            string methodName = string.Empty;
            try
            {
                methodName = "BeginExecuteService(AsyncCallback, reqState, IServiceExecutor)";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);

                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Processing User defined Service Name:\"{0}\" ", ((VWMsgRequest)reqState).ServiceName));
                ((VWMsgRequest)reqState).IsDynService = false;
                int ServiceIndex;
                bool securityInd = true;
                // When the service is not found in metadata, no segments or data sources are
                // registered, yet the call below is still made, on the session executor when none
                // was passed.
                if (_UI.IsServiceExist(((VWMsgRequest)reqState).ServiceName, out ServiceIndex, out securityInd))
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Metadata found for the Service Name:\"{0}\" ", ((VWMsgRequest)reqState).ServiceName));

                    UIMD.ServiceAttributes serviceAttributes = _UI.GetServiceAttributes(ServiceIndex);
                    if (serviceExecutor == null)
                    {
                        ((VWMsgRequest)reqState).IsDynService = !serviceAttributes.BaseArtifact;
                        ((VWMsgRequest)reqState).TransactionScope = (int)serviceAttributes.TransScope;
                        ISessionManager sessionManager = (ISessionManager)HttpContext.Current.Session["SessionManager"];

                        serviceExecutor = sessionManager.GetServiceExecutor();
                        serviceExecutor.SetExecutionContext(serviceAttributes.ComponentName, ((VWMsgRequest)reqState).ServiceName, _activityName, _ilboCode);
                    }
                    else
                    {
                        ((VWMsgRequest)reqState).IsDynService = !serviceAttributes.BaseArtifact;
                    }

                    string[] segments = serviceAttributes.SegmentNames;
                    // A service with no segments is only traced, and the loop below registers
                    // nothing.
                    int iCountService = segments.Length;
                    if (iCountService > 0)
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("\"{0}\" Segment(s) available in Service Name:\"{1}\"", iCountService, ((VWMsgRequest)reqState).ServiceName));
                    }
                    else
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Segment does not found in Service Name:\"{0}\"", ((VWMsgRequest)reqState).ServiceName));
                    }

                    for (int seg = 0; seg < iCountService; seg++)
                    {
                        // Filled by GetSegmentAttributes through ref and then passed to the
                        // data-item lookups for the same segment.
                        int iCount = default(int);
                        UIMD.SegmentAttributes segmentAttributes = _UI.GetSegmentAttributes(((VWMsgRequest)reqState).ServiceName, segments[seg], ServiceIndex, ref iCount);
                        FlowAttribute segFlow = segmentAttributes.FlowDirection == FLOWDIRECTION.Input ? FlowAttribute.Input
                                                : segmentAttributes.FlowDirection == FLOWDIRECTION.Output ? FlowAttribute.Output : FlowAttribute.Both;
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Updating Data for SegmentName:\"{0}\" SeqNo:\"{1}\"", segmentAttributes.Name, segmentAttributes.SeqNo.ToString()));
                        // Each segment's context is set before its own data items are registered,
                        // and segments are handled in the order SegmentNames lists them.
                        serviceExecutor.SetSegmentContext(segmentAttributes.Name, segmentAttributes.SeqNo.ToString(), segmentAttributes.MultiInstance, segFlow, segmentAttributes.bFilling);
                        string[] DIs = _UI.GetSegmentDataItems(((VWMsgRequest)reqState).ServiceName, segments[seg], ServiceIndex, iCount);
                        int iCountDI = DIs.Length;
                        if (iCountDI > 0)
                        {
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("\"{0}\" DataItem(s) available in SegmentName:\"{1}\" ", iCountDI, segmentAttributes.Name));
                        }
                        else
                        {
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("DataItem does not found in SegmentName:\"{0}\" ", segmentAttributes.Name));
                        }

                        for (int d = 0; d < iCountDI; d++)
                        {
                            UIMD.DIAttributes diAttributes = _UI.GetSegmentDIAttributes(((VWMsgRequest)reqState).ServiceName, segments[seg], DIs[d], ServiceIndex, iCount);
                            FlowAttribute flowDirection = diAttributes.FlowDirection == FLOWDIRECTION.Input ? FlowAttribute.Input
                            : diAttributes.FlowDirection == FLOWDIRECTION.Output ? FlowAttribute.Output : FlowAttribute.Both;
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Updating Data for DataItemName:\"{0}\" ", diAttributes.Name));
                            // Non-property items become data sources with control, view and
                            // precision. Property items go by element type: Layout and Tab have
                            // their own property sources, and every other element type uses the
                            // general property source, which also takes the view name.
                            if (!diAttributes.PropDI)
                            {
                                serviceExecutor.SetServiceDataSource(diAttributes.Name, flowDirection, _ilboCode, diAttributes.ControlName, diAttributes.ViewName
                                    , diAttributes.PrecisionType);
                            }
                            else if (diAttributes.PropDI && diAttributes.ElementType == ELEMENTTYPE.Layout)
                            {
                                serviceExecutor.SetServiceLayoutPropertySource(diAttributes.Name, flowDirection, diAttributes.ControlName, diAttributes.PropType,
                                                                               diAttributes.PropName);
                            }
                            else if (diAttributes.PropDI && diAttributes.ElementType == ELEMENTTYPE.Tab)
                            {
                                serviceExecutor.SetServiceTabPropertySource(diAttributes.Name, flowDirection, diAttributes.ControlName, diAttributes.PropType,
                                                                            diAttributes.PropName);
                            }
                            else if (diAttributes.PropDI)
                            {
                                serviceExecutor.SetServicePropertySource(diAttributes.Name, flowDirection, diAttributes.ControlName, diAttributes.ViewName,
                                                                            diAttributes.PropType, diAttributes.PropName);
                            }
                        }
                    }
                }
                else
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Metadata does not found for the Service Name:\"{0}\" ", ((VWMsgRequest)reqState).ServiceName));
                    if (serviceExecutor == null)
                    {
                        // Without metadata, no segments or data items are registered; a session
                        // executor is given this screen's own _componentName, while a passed
                        // executor is used as it is.
                        serviceExecutor = ((ISessionManager)HttpContext.Current.Session["SessionManager"]).GetServiceExecutor();
                        serviceExecutor.SetExecutionContext(_componentName, ((VWMsgRequest)reqState).ServiceName, _activityName, _ilboCode);
                    }
                }
                return serviceExecutor.BeginExecuteService(cb, reqState);
            }
            catch (Exception ex)
            {
                LogTraceException(methodName, "CILBO-BES-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Ends the service call on the session's executor. For a user task with a successful
        /// service, PostServiceProcess runs with the task and service names, and its result
        /// replaces the status; otherwise the executor's status is returned.
        /// </summary>
        protected virtual bool EndExecuteService(IAsyncResult ar)
        {
            string methodName = string.Empty;
            try
            {
                VWAsyncResult asyncResult = ar as VWAsyncResult;
                VWRequestState reqState = asyncResult.AsyncState as VWRequestState;
                methodName = "EndExecuteService()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);

                bool status = true;
                ISessionManager sessionManager = (ISessionManager)HttpContext.Current.Session["SessionManager"];
                IServiceExecutor serviceExecutor = sessionManager.GetServiceExecutor();

                status = serviceExecutor.EndExecuteService(ar);

                if (reqState.UserTask)
                {
                    if (status)
                    {
                        status = PostServiceProcess(reqState.TaskName, ((VWMsgRequest)reqState).ServiceName);
                    }
                }

                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Completed Processing User defined Service Name:\"{0}\" ", ((VWMsgRequest)reqState).ServiceName));

                return status;
            }
            catch (Exception ex)
            {
                LogTraceException(methodName, "CILBO-EES-10", ex);
                throw;
            }
        }

        #endregion

        public void CreateSmartLinkNavigator(string gridName, long numberofInstances, long currentInstance)
        {
            // Creates the navigator only if none exists; later calls, even with a different grid
            // or instance counts, keep the first one.
            SmartLinkNavigator = SmartLinkNavigator ?? new SmartLinkNavigator(gridName, numberofInstances, currentInstance);
        }

        /// <summary>
        /// Runs a built-in system task chosen by exact task name. Unknown names do nothing and,
        /// like every known name, return true. "tsksysapplydefaults" applies user defaults from the
        /// event details, then renders the changed data of "mainpage" and, if there is one, the
        /// active tab into nodeScreenInfo.
        /// </summary>
        public bool PerformSystemTask(VWRequestState reqState,XmlNode nodeScreenInfo)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("PerformSystemTask(reqState.TaskName={0})", reqState.TaskName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                switch (reqState.TaskName)
                {
                    case "tsksysuictxtswinit":
                        ContextSwitchInitialize(nodeScreenInfo);
                        break;
                    case "tsksysuictxtsrolchg":
                        ContextSwitchRoleChange(nodeScreenInfo);
                        break;
                    case "tsksysuictxtswapply":
                        ApplyContextSwitch();
                        break;
                    case "tsksysapplydefaults":
                        ApplyUserDefaults(reqState.EventDetails, nodeScreenInfo);
                        RenderModifiedDataAsXml("mainpage", nodeScreenInfo);
                        string activeTab = GetActiveTab();
                        if (!string.IsNullOrEmpty(activeTab))
                        {
                            RenderModifiedDataAsXml(activeTab, nodeScreenInfo);
                        }
                        break;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogTraceException(methodName, "CILBO-PST-11", ex);
                throw;
            }
        }

        /// <summary>
        /// Reads a state id from the control named by AppStateControl and applies it as application
        /// state. An undefined control name or an empty value only writes a diagnostic line, and a
        /// control that cannot be found is skipped without a message. The trace listener is closed
        /// in the finally block on every path.
        /// </summary>
        protected void ProcessAppState()
        {
            DefaultTraceListener traceListener = new DefaultTraceListener();
            try
            {
                if (!string.IsNullOrEmpty(AppStateControl))
                {
                    IControl controlObj = GetControl(AppStateControl);
                    if (controlObj != null)
                    {
                        string stateID = controlObj.GetControlValue(AppStateControl);
                        if (!string.IsNullOrEmpty(stateID))
                        {
                            ProcessState(stateID, PropertySetter.Application);
                        }
                        else
                        {
                            traceListener.WriteLine("StateProcessing: No state id returned from the DB");
                        }
                    }
                }
                else
                {
                    traceListener.WriteLine("StateProcessing: Application state is not defined");
                }
            }
            finally
            {
                traceListener.Close();
            }
        }

        /// <summary>
        /// Works like ProcessAppState but reads AppStateControlEx; its state is also applied with
        /// the Application setter, after the base application state in PreProcess4.
        /// </summary>
        protected void ProcessAppStateEx()
        {
            DefaultTraceListener traceListener = new DefaultTraceListener();
            try
            {
                if (!string.IsNullOrEmpty(AppStateControlEx))
                {
                    IControl controlObj = GetControl(AppStateControlEx);
                    if (controlObj != null)
                    {
                        string stateID = controlObj.GetControlValue(AppStateControlEx);
                        if (!string.IsNullOrEmpty(stateID))
                        {
                            ProcessState(stateID, PropertySetter.Application);
                        }
                        else
                        {
                            traceListener.WriteLine("StateProcessing: No application extension state id returned from the DB");
                        }
                    }
                }
                else
                {
                    traceListener.WriteLine("StateProcessing: Application extension state is not defined");
                }
            }
            finally
            {
                traceListener.Close();
            }
        }
    }
}
