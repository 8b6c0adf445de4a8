/*
 * Launches a screen object (ILBO) and handles grid and zoom events inside the session manager.
 * BeginInitializeILBO copies launch context into the request state and checks authorization when
 * the session security flag is on. It then runs the ILBO's preprocessing, either inline or as a
 * chain of asynchronous steps: BeginPreProcess2, then CallBackInitializeILBO, then
 * BeginPreProcess3, then EndInitializeILBO, then InitializeILBOCompleted, skipping steps whose
 * IsPreProcess flags are false. Each async step finds the same ILBO again through GetChildILBO
 * from the request state it carries. ProcessZoomRequest and ProcessGridControlRequest apply posted
 * request XML to a screen, act on a grid, and append rendered XML to the response document.
 */
using System;
using System.Xml;
using System.Web;
using System.Web.Configuration;
using System.Web.SessionState;
using System.Diagnostics;
using Norvano.VW.RT.Web;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.State;
using Norvano.VW.RT.AsyncResult;
using Norvano.VW.RT.Communicator;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.TaskCallout;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using asp = DocumentFormat.OpenXml.Office2010.ExcelAc;
using Outside = DocumentFormat.OpenXml.Office2013.PowerPoint;
using iTextSharp.text;
using iTextSharp.text.pdf;
using com.norvano.vw.tp;


namespace Norvano.VW.RT.Web.Core
{
    public partial class SessionManager : ISessionManager
    {
        /// <summary>
        /// Returns either a result already finished by SetAsyncCompleted or SetAsyncException, or
        /// the pending _asyncRequest field when an async preprocessing step was started; in that
        /// case a later callback finishes it. Refused launches fault the result rather than
        /// throwing, while synchronous step failures throw.
        /// </summary>
        private IAsyncResult BeginInitializeILBO(IILBO smpILBO, AsyncCallback cb, VWRequestState reqState)
        {
            Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "BeginInitializeILBO(sCurrentActivityName = \"" + reqState.ActivityName + "\", sCurrentILBOCode = \"" + reqState.ILBOCode + "\", smpILBO = \" smpILBO + \")", "SessionManager ");
            try
            {
                // Role, OU and component name stored here are later read by ProcessState to build
                // the security state context, so this method must run before ProcessState; "as
                // string" leaves them null when the context value is missing or not a string.
                reqState.OU = smpILBO.GetContextValue("ICT_LAUNCHINGOU") as string;
                reqState.Role = smpILBO.GetContextValue("ICT_LAUNCHINGROLE") as string;
                reqState.ComponentName = smpILBO.GetContextValue("ICT_COMPONENTNAME") as string;
                // PreProcess1 runs before any authorization check, so it has already run even when
                // the launch is refused below.
                smpILBO.PreProcess1();

                #region Authorizing user for the activities - Begin
                // Authorization runs only when the session value equals exactly "TRUE", an ordinal
                // case-sensitive comparison, so "true" or "True" skip all checks.
                if ((string)GetContextValue("SCT_SECURITYON") == "TRUE")
                {
                    ISecurityBroker securityExecutor;
                    // If the service executor does not implement ISecurityBroker, the cast throws
                    // and the outer catch logs SM-BIILBO-0005 and rethrows.
                    securityExecutor = (ISecurityBroker)m_smpIServiceExecutor;
                    // The full user, role, OU, activity and ILBO check applies when the request
                    // enforces security or is a top-level launch with no parent activity and ILBO.
                    // It also needs launching role, launching OU and login user all non-empty and
                    // a component other than SECURITY in any letter case.
                    if ((reqState.EnforceSecurity
                        || (string.IsNullOrEmpty(reqState.ParentActivityName) && string.IsNullOrEmpty(reqState.ParentILBOCode)))
                        && !string.IsNullOrEmpty(smpILBO.GetContextValue("ICT_LAUNCHINGROLE") as string) && !string.IsNullOrEmpty(smpILBO.GetContextValue("ICT_LAUNCHINGOU") as string) && !string.IsNullOrEmpty(GetContextValue("SCT_LOGINUSER") as string) && reqState.ComponentName.ToUpperInvariant() != "SECURITY")
                    {
                        try
                        {
                            // A false answer from the broker records SM-BIILBO-0002 and returns a
                            // faulted result carrying a launch exception with "TSK_APP_ERROR"
                            // instead of throwing to the caller.
                            if (!securityExecutor.AssertUserRoleOUActIlbo(GetContextValue("SCT_LOGINUSER") as string, smpILBO.GetContextValue("ICT_LAUNCHINGROLE") as string, smpILBO.GetContextValue("ICT_LAUNCHINGOU") as string, "1", reqState.ChildActivityName, reqState.ChildILBOCode))
                            {
                                m_IMessage.AddMessage("SM-BIILBO-0002", "User does not have the permission to launch this page", "APP", "SessionManager", "5");
                                return SetAsyncException(new Norvano.VW.RT.Web.Core.VWException.VWLaunchException("TSK_APP_ERROR"));
                            }
                        }
                        catch (CRVWException e)
                        {
                            // A CRVWException from the broker is reported with its own message
                            // under the same code and ends the launch the same way as a refusal.
                            m_IMessage.AddMessage("SM-BIILBO-0002", e.Message, "APP", "SessionManager", "5");
                            return SetAsyncException(new Norvano.VW.RT.Web.Core.VWException.VWLaunchException("TSK_APP_ERROR"));
                        }
                    }
                    else if (!string.IsNullOrEmpty(smpILBO.GetContextValue("ICT_LAUNCHINGOU") as string) && !string.IsNullOrEmpty(smpILBO.GetContextValue("ICT_PARENTOU") as string) && smpILBO.GetContextValue("ICT_LAUNCHINGOU").ToString() != smpILBO.GetContextValue("ICT_PARENTOU").ToString())
                    {
                        // This branch is reached when the full check above did not apply, and only
                        // if the launching OU is set, the parent OU is set and the two differ;
                        // only the component's activity is checked against the launching OU,
                        // without user or role.
                        if (!securityExecutor.IsActivityAuthorized((string)smpILBO.GetContextValue("ICT_COMPONENTNAME"), reqState.ChildActivityName, (string)smpILBO.GetContextValue("ICT_LAUNCHINGOU")))
                        {
                            m_IMessage.AddMessage("SM-BIILBO-0001", "User does not have the permission to launch this page", "APP", "SessionManager", "5");
                            return SetAsyncException(new Norvano.VW.RT.Web.Core.VWException.VWLaunchException("TSK_APP_ERROR"));
                        }
                    }
                }
                #endregion
                // ILBOs that do not implement IAsyncILBO take the synchronous branch; PreProcess4
                // runs only on the async path, through InitializeILBOCompleted.
                IAsyncILBO smpAsyncILBO = smpILBO as IAsyncILBO;
                if (smpAsyncILBO == null)
                {
                    // A false from PreProcess2 or PreProcess3 throws the "TSK_APP_ERROR" sentinel,
                    // which the catch below rethrows unlogged; PreProcess3 is not reached when
                    // PreProcess2 fails.
                    if (!smpILBO.PreProcess2())
                        throw new System.Exception("TSK_APP_ERROR");

                    if (!smpILBO.PreProcess3())
                        throw new System.Exception("TSK_APP_ERROR");
                    else
                        return SetAsyncCompleted(new VWResponseState());
                }
                else
                {
                    // A smart-link navigator with no service name yet gets the request's service
                    // and task names; a name already set is kept along with its task.
                    if (smpAsyncILBO.SmartLinkNavigator != null && string.IsNullOrEmpty(smpAsyncILBO.SmartLinkNavigator.LinkServiceName))
                    {
                        smpAsyncILBO.SmartLinkNavigator.LinkServiceName = reqState.ServiceName;
                        smpAsyncILBO.SmartLinkNavigator.LinkTaskName = reqState.TaskName;
                    }
                    // Picks the first async step. Example: IsPreProcess2 false and IsPreProcess3
                    // true starts PreProcess3 with EndInitializeILBO as continuation, which then
                    // calls InitializeILBOCompleted; both flags false completes at once.
                    if (smpAsyncILBO.IsPreProcess2)
                    {
                        AsyncCallback ac = new AsyncCallback(CallBackInitializeILBO);
                        // reqState travels as the async state, and both callbacks read it back
                        // from ar.AsyncState to look the child ILBO up again.
                        smpAsyncILBO.BeginPreProcess2(ac, reqState);
                    }
                    else if (smpAsyncILBO.IsPreProcess3)
                    {
                        AsyncCallback ac = new AsyncCallback(EndInitializeILBO);
                        smpAsyncILBO.BeginPreProcess3(ac, reqState);
                    }
                    else
                    {
                        return InitializeILBOCompleted(reqState);
                    }
                }
                // Reached only after a step was started; the returned result stays pending until a
                // callback calls SetAsyncCompleted or SetAsyncException.
                return _asyncRequest;
            }
            catch (Exception ex)
            {
                // The "TSK_APP_ERROR" message marks failures that need no further logging, so they
                // are rethrown bare. Any other exception is logged as SM-BIILBO-0005 and rethrown
                // with the original as inner exception.
                if (ex.Message == "TSK_APP_ERROR")
                {
                    throw new System.Exception("TSK_APP_ERROR");
                }
                else
                {
                    m_IMessage.AddMessage("SM-BIILBO-0005", "BeginInitializeILBO ILBO Failed" + ex.Message, "SessionManager : BeginInitializeILBO(sCurrentActivityName = \"" + reqState.ActivityName + "\", sCurrentILBOCode = \"" + reqState.ILBOCode + "\", smpILBO = \" smpILBO + \")", "Callup Support Engineer", "Error");
                    throw new Exception(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Callback
        /// </summary>
        private void CallBackInitializeILBO(IAsyncResult ar)
        {
            // With a null result nothing is done, so no completion or fault is recorded from this
            // callback.
            if (ar != null)
            {
                VWAsyncResult _localresult;
                _localresult = ar as VWAsyncResult;

                // The request state passed to BeginPreProcess2 comes back here and identifies the
                // child ILBO to resume.
                VWRequestState reqState = ar.AsyncState as VWRequestState;

                VWResponseState responseState = (VWResponseState)_localresult.ResponseState;
                try
                {
                    // An exception captured by the async step is rethrown so it goes through the
                    // same catch handling as one raised in this method.
                    if (_localresult.Exception != null)
                    {
                        throw _localresult.Exception;
                    }
                    // Restores the HTTP context saved in the async result, so code run from this
                    // callback sees the request's context rather than whatever the callback thread
                    // holds.
                    HttpContext.Current = _localresult.CurrentContext;
                    IAsyncILBO of_smpAsyncILBO = GetChildILBO(reqState) as IAsyncILBO;
                    // A false from EndPreProcess2 faults the result with "TSK_APP_ERROR". A true
                    // result continues to PreProcess3 when flagged, otherwise it goes straight to
                    // PreProcess4 through InitializeILBOCompleted.
                    if (of_smpAsyncILBO.EndPreProcess2(ar))
                    {
                        if (of_smpAsyncILBO.IsPreProcess3)
                        {
                            AsyncCallback ac = new AsyncCallback(EndInitializeILBO);
                            of_smpAsyncILBO.BeginPreProcess3(ac, reqState);
                        }
                        else
                        {
                            // The returned IAsyncResult is not used here; the outcome is recorded
                            // by the Set call made inside InitializeILBOCompleted.
                            InitializeILBOCompleted(reqState);
                        }
                    }
                    else
                    {

                        SetAsyncException(new Norvano.VW.RT.Web.Core.VWException.VWLaunchException("TSK_APP_ERROR"));
                    }
                }
                catch (CRVWException ex)
                {
                    // CRVWException messages are logged as SM-CBIILBO-0004 and the caller sees
                    // only the generic "TSK_APP_ERROR" launch exception.
                    m_IMessage.AddMessage("SM-CBIILBO-0004", ex.Message, "APP", "", "5");
                    SetAsyncException(new Norvano.VW.RT.Web.Core.VWException.VWLaunchException("TSK_APP_ERROR"));
                }
                catch (System.Exception ex)
                {
                    // The sentinel becomes a launch exception without another log entry. Other
                    // errors are logged as SM-CBIILBO-0003 and wrapped, keeping the original as
                    // inner exception.
                    if (ex.Message == "TSK_APP_ERROR")
                    {
                        SetAsyncException(new Norvano.VW.RT.Web.Core.VWException.VWLaunchException("TSK_APP_ERROR"));
                    }
                    else
                    {
                        m_IMessage.AddMessage("SM-CBIILBO-0003", "CallBackInitializeILBO ILBO Failed\n" + ex.Message, "SessionManager : CallBackInitializeILBO(sCurrentActivityName = \"" + reqState.ActivityName + "\", sCurrentILBOCode = \"" + reqState.ILBOCode + "\", smpILBO = \" smpILBO + \")", "Callup Support Engineer", "Error");

                        SetAsyncException(new Norvano.VW.RT.Web.Core.VWException.VWLaunchException(ex, ex.Message));
                    }
                }
            }
        }
        /// <summary>
        /// EndInvoke callback.
        /// </summary>
        private void EndInitializeILBO(IAsyncResult ar)
        {
            // Final callback of the async chain; it mirrors CallBackInitializeILBO for
            // PreProcess3, but restores the HTTP context before checking for a captured exception.
            IAsyncILBO of_smpAsyncILBO = null;

            if (ar != null)
            {
                VWAsyncResult _localresult;
                _localresult = ar as VWAsyncResult;

                VWRequestState reqState = ar.AsyncState as VWRequestState;

                VWResponseState responseState = (VWResponseState)_localresult.ResponseState;

                HttpContext.Current = _localresult.CurrentContext;
                try
                {
                    if (_localresult.Exception != null)
                    {
                        throw _localresult.Exception;
                    }
                    of_smpAsyncILBO = GetChildILBO(reqState) as IAsyncILBO;

                    // Every failure path returns early, so InitializeILBOCompleted below runs only
                    // after EndPreProcess3 returned true without an exception.
                    if (!of_smpAsyncILBO.EndPreProcess3(ar))
                    {
                        SetAsyncException(new Norvano.VW.RT.Web.Core.VWException.VWLaunchException("TSK_APP_ERROR"));
                        return;
                    }
                }
                catch (CRVWException ex)
                {
                    // CRVWException messages are logged as SM-EIILBO-0004 and surface as the
                    // generic "TSK_APP_ERROR" launch exception.
                    m_IMessage.AddMessage("SM-EIILBO-0004", ex.Message, "APP", "", "5");
                    SetAsyncException(new Norvano.VW.RT.Web.Core.VWException.VWLaunchException("TSK_APP_ERROR"));
                    return;
                }
                catch (System.Exception ex)
                {
                    // Same split as the other callback: the sentinel faults the result unlogged,
                    // anything else is logged as SM-EIILBO-0003 and wrapped.
                    if (ex.Message == "TSK_APP_ERROR")
                    {
                        SetAsyncException(new Norvano.VW.RT.Web.Core.VWException.VWLaunchException("TSK_APP_ERROR"));
                        return;
                    }
                    else
                    {
                        m_IMessage.AddMessage("SM-EIILBO-0003", "EndInitializeILBO ILBO Failed\n" + ex.Message, "SessionManager : EndInitializeILBO(sCurrentActivityName = \"" + reqState.ActivityName + "\", sCurrentILBOCode = \"" + reqState.ILBOCode + "\", smpILBO = \" smpILBO + \")", "Callup Support Engineer", "Error");
                        SetAsyncException(new Norvano.VW.RT.Web.Core.VWException.VWLaunchException(ex, ex.Message));
                        return;
                    }
                }
                // Reached only on success, this hands the child ILBO to PreProcess4 and completes
                // the launch.
                InitializeILBOCompleted(reqState);
            }
        }
        /// <summary>
        /// Last step of every async launch path: it runs PreProcess4 and completes with an empty
        /// VWResponseState. Any exception is returned as a faulted result, never thrown, with
        /// message "&lt;_traceCategory&gt;-InitializeILBOCompleted()-&lt;original message&gt;".
        /// </summary>
        private IAsyncResult InitializeILBOCompleted(VWRequestState reqState)
        {
            string sCurrentMethodName = string.Empty;
            try
            {
                // The name is set before anything that can throw, so the catch always has it for
                // the composed message.
                sCurrentMethodName = "InitializeILBOCompleted()";
                IAsyncILBO of_smpAsyncILBO = GetChildILBO(reqState) as IAsyncILBO;
                of_smpAsyncILBO.PreProcess4();
                return SetAsyncCompleted(new VWResponseState());
            }
            catch (System.Exception ex)
            {
                return SetAsyncException(new Norvano.VW.RT.Web.Core.VWException.VWLaunchException(ex, string.Format("{0}-{1}-{2}", _traceCategory, sCurrentMethodName, ex.Message)));
            }

        }
        /// <summary>
        /// Returns false only when an exception was caught and logged as SM-PROSTA-0001; every
        /// skipped case, including a null ILBO, security off, the SECURITY component or a state
        /// type other than Security, returns true.
        /// </summary>
        private bool ProcessState(VWRequestState reqState, IAsyncILBO asyncILBO, PropertySetter stateType)
        {
            try
            {
                if (null != asyncILBO)
                {
                    if ((string)GetContextValue("SCT_SECURITYON") == "TRUE")
                    {
                        // The security component is exempt from state processing in any letter
                        // case.
                        if (String.CompareOrdinal((asyncILBO.GetContextValue("ICT_COMPONENTNAME") as string).ToUpperInvariant(), "SECURITY") == 0)
                        {
                            DefaultTraceListener traceListener = new DefaultTraceListener();
                            traceListener.WriteLine("StateProcessing : State is not applicable for Security component");
                            return true;
                        }
                        if (stateType == PropertySetter.Security)
                        {
                            ISecurityBroker securityExecutor;
                            securityExecutor = (ISecurityBroker)m_smpIServiceExecutor;

                            // Uses the role, OU and component that BeginInitializeILBO copied into
                            // the request state, plus the session token, login language and child
                            // activity and ILBO code.
                            VWSecurityStateContext secStateContext = new Norvano.VW.RT.State.VWSecurityStateContext(GetContextValue("SCT_SESSIONTOKEN") as string, reqState.Role, reqState.OU, GetContextValue("SCT_LOGINLANGID") as string, reqState.ComponentName, reqState.ChildActivityName, reqState.ChildILBOCode);

                            string securityState = securityExecutor.GetSecurityState(secStateContext);

                            // A null or empty state from the broker is only traced; the ILBO is
                            // left unchanged.
                            if (!string.IsNullOrEmpty(securityState))
                            {
                                DefaultTraceListener traceListener = new DefaultTraceListener();
                                traceListener.WriteLine(string.Format("StateProcessing : System State Id for the Activity '{0}' and ILBO '{1}' : '{2}'", reqState.ChildActivityName, reqState.ChildILBOCode, securityState));
                                // The broker's state string and the requested state type are
                                // passed to the ILBO unchanged.
                                asyncILBO.ProcessState(securityState, stateType);
                                traceListener.Dispose();
                            }
                            else
                            {
                                DefaultTraceListener traceListener = new DefaultTraceListener();
                                traceListener.WriteLine(string.Format("StateProcessing : No System State is defined for the Activity '{0}' and ILBO '{1}'", reqState.ChildActivityName, reqState.ChildILBOCode));
                                traceListener.Dispose();
                            }
                        }

                    }
                    else
                    {
                        DefaultTraceListener traceListener = new DefaultTraceListener();
                        traceListener.WriteLine("StateProcessing : As security is not enabled, System State processing is not applicable");
                        traceListener.Dispose();
                    }
                }
                else
                {
                    DefaultTraceListener traceListener = new DefaultTraceListener();
                    traceListener.WriteLine(string.Format("StateProcessing : As the ILBO generated for the Activity '{0}' and ILBO '{1}' is not Async ILBO, State processing is not applicable", reqState.ChildActivityName, reqState.ChildILBOCode));
                    traceListener.Dispose();
                }
                return true;
            }
            catch (Exception ex)
            {
                m_IMessage.AddMessage("SM-PROSTA-0001", "Problem in processing State : " + ex.Message, "SessionManager::ProcessState", "Callup Support Engineer", "Error");
                return false;
            }
        }
        /// <summary>
        /// Every async step resolves the ILBO through this lookup, so the child activity name and
        /// ILBO code in the request state must stay the same across the chain.
        /// </summary>
        private IILBO GetChildILBO(VWRequestState reqState)
        {
            return GetScreenObject(reqState.ChildActivityName, reqState.ChildILBOCode);
        }
        private IILBO GetParentILBO(VWRequestState reqState)
        {
            // Only the empty string counts as missing here; a null parent name fails the != check
            // and is passed on to GetScreenObject.
            if (reqState.ParentActivityName != string.Empty && reqState.ParentILBOCode != string.Empty)
            {
                return GetScreenObject(reqState.ParentActivityName, reqState.ParentILBOCode);
            }
            else
                throw new System.Exception("Parent Activity is Empty");
        }
        /// <summary>
        /// Handles zoom navigation: posted data goes into the zoom screen, its data is transferred
        /// out, and the parent grid's current row moves per the event. The screen is then
        /// initialized again and its full data is written to a new scri element in the response.
        /// </summary>
        private void ProcessZoomRequest(string sCurrentActivityName, string sCurrentILBOCode, string sParentControl, string sParentControlView, string sEventName, string sEventDetails)
        {
            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "ProcessZoomRequest(sCurrentActivityName = \"" + sCurrentActivityName + "\", sCurrentILBOCode = \"" + sCurrentILBOCode + "\", sParentControl = \"" + sParentControl + "\", sParentControlView = \"" + sParentControlView + "\", sEventName = \"" + sEventName + "\", sEventDetails = \"" + sEventDetails + "\")", "SessionManager ");
                IILBO smpILBO = GetScreenObject(sCurrentActivityName, sCurrentILBOCode);
                // Posted screen data under trqi/scri is applied with an empty tab name.
                smpILBO.UpdateScreenData(string.Empty, m_XMLRequestDocument.SelectSingleNode("trqi/scri"));
                XmlNode xnCIControls = m_XMLRequestDocument.SelectSingleNode("trqi/scri/ci");

                // The transfer runs while the controls still hold the posted values, before
                // ResetControls.
                Transfer(TransferDirection.transferOut, sCurrentActivityName, sCurrentILBOCode);
                smpILBO.ResetControls();

                // The parent screen comes from the zoom screen's own context values, not from the
                // method's parameters.
                IILBO parentILBO = GetScreenObject((string)smpILBO.GetContextValue("ICT_PARENTACTIVITY"), (string)smpILBO.GetContextValue("ICT_PARENTILBO"));
                IGridControl parentControl;
                // ICT_PARENTCONTROL wins when not null; otherwise ICT_GRID_CONTROL names the grid,
                // and a control that is not an IGridControl throws an invalid cast caught below.
                if (smpILBO.GetContextValue("ICT_PARENTCONTROL") != null)
                    parentControl = (IGridControl)parentILBO.GetControl((string)smpILBO.GetContextValue("ICT_PARENTCONTROL"));
                else
                    parentControl = (IGridControl)parentILBO.GetControl((string)smpILBO.GetContextValue("ICT_GRID_CONTROL"));

                // Any event name other than the four zoom events leaves the row where it is, but
                // the screen is still initialized and rendered.
                switch (sEventName)
                {
                    case "tskstdzoomhome":
                        parentControl.MoveFirstRow();
                        break;
                    case "tskstdzoomprev":
                        parentControl.MovePrevRow();
                        break;
                    case "tskstdzoomnext":
                        parentControl.MoveNextRow();
                        break;
                    case "tskstdzoomend":
                        parentControl.MoveLastRow();
                        break;
                }

                // Initialization runs after the row move and before rendering, so the screen data
                // written below reflects the new position.
                InitializeILBO(sCurrentActivityName, sCurrentILBOCode, smpILBO);

                // The response gets a new scri element under its root element, filled by
                // GetScreenData with an empty tab name.
                XmlNode xn = m_XMLResponseDocument.CreateElement("scri");
                m_XMLResponseDocument.DocumentElement.AppendChild(xn);
                smpILBO.GetScreenData(string.Empty, xn);

            }
            catch (Exception ex)
            {
                // Three messages are logged with the full call arguments, then the error is
                // rethrown with the original as inner exception.
                m_IMessage.AddMessage("SM-PZR-0001", "Exception", "SessionManager : ProcessZoomRequest(sCurrentActivityName = \"" + sCurrentActivityName + "\", sCurrentILBOCode = \"" + sCurrentILBOCode + "\", sParentControl = \"" + sParentControl + "\", sParentControlView = \"" + sParentControlView + "\", sEventName = \"" + sEventName + "\", sEventDetails = \"" + sEventDetails + "\")", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-PZR-0002", ex.Message, "SessionManager : ProcessZoomRequest(sCurrentActivityName = \"" + sCurrentActivityName + "\", sCurrentILBOCode = \"" + sCurrentILBOCode + "\", sParentControl = \"" + sParentControl + "\", sParentControlView = \"" + sParentControlView + "\", sEventName = \"" + sEventName + "\", sEventDetails = \"" + sEventDetails + "\")", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-PZR-0003", "ProcessZoomRequest() failed", "SessionManager : ProcessZoomRequest(sCurrentActivityName = \"" + sCurrentActivityName + "\", sCurrentILBOCode = \"" + sCurrentILBOCode + "\", sParentControl = \"" + sParentControl + "\", sParentControlView = \"" + sParentControlView + "\", sEventName = \"" + sEventName + "\", sEventDetails = \"" + sEventDetails + "\")", "Callup Support Engineer", "Error");
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Applies posted data for one tab, records the parent control, view and event details in
        /// the ILBO context, and runs the grid event. It then renders the control into a new
        /// scri/ci element in the response, except for select-all events or when the event reports
        /// false.
        /// </summary>
        private void ProcessGridControlRequest(string sCurrentActivityName, string sCurrentILBOCode, string sCurrentTabName, string sParentControl, string sParentControlView, string sEventName, string sEventDetails)
        {
            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "ProcessGridControlRequest(sCurrentActivityName = \"" + sCurrentActivityName + "\", sCurrentILBOCode = \"" + sCurrentILBOCode + "\", sCurrentTabName = \"" + sCurrentTabName + "\", sParentControl = \"" + sParentControl + "\", sParentControlView = \"" + sParentControlView + "\", sEventName = \"" + sEventName + "\", sEventDetails = \"" + sEventDetails + "\")", "SessionManager ");
                IILBO smpILBO = GetScreenObject(sCurrentActivityName, sCurrentILBOCode);
                smpILBO.UpdateScreenData(sCurrentTabName, m_XMLRequestDocument.SelectSingleNode("trqi/scri"));

                // These context values are set before the event runs; a search miss clears all
                // three afterwards, and sorting clears the event details.
                smpILBO.SetContextValue("ICT_PARENTCONTROL", sParentControl);
                smpILBO.SetContextValue("ICT_PARENTVIEW", sParentControlView);
                smpILBO.SetContextValue("ICT_EVENTDETAILS", sEventDetails);
                IControl smpControl = smpILBO.GetControl(sParentControl);
                // smpGridControl is null when the control is not a grid; only the pivot cases use
                // smpControl directly, and other events would then fail and be caught below.
                IGridControl smpGridControl = smpControl as IGridControl;
                // Modified-only rendering is the default; the pivot cases switch to pivot-data or
                // complete rendering.
                RenderType enRenderFlag = RenderType.renderModified;
                // Only the clear-filter and clear-default events can set this false, which
                // suppresses the render block at the end.
                bool bRetVal = true;
                switch (sEventName)
                {
                    case "tskstdhome":
                        smpGridControl.MoveFirstPage();
                        break;
                    case "tskstdprev":
                        smpGridControl.MovePrevPage();
                        break;
                    case "tskstdnext":
                        smpGridControl.MoveNextPage();
                        break;
                    case "tskstdend":
                        smpGridControl.MoveLastPage();
                        break;
                    case "tskstdinsert":
                        smpGridControl.MoveBeyondLastPage();
                        break;
                    case "tskstddelete":
                        smpGridControl.DeleteSelectedRows();
                        break;
                    case "tskstdselectall":
                        smpGridControl.SelectAll(true);
                        break;
                    case "tskstdunselectall":
                        smpGridControl.SelectAll(false);
                        break;
                    case "tskstdcopyappend":
                        smpGridControl.AppendSelectedRows(false);
                        break;
                    case "tskstdcutappend":
                        smpGridControl.AppendSelectedRows(true);
                        break;
                    case "tskstdmovetorow":
                        // Event details must parse as a 64-bit integer, e.g. "12" moves to row 12;
                        // non-numeric text throws and is logged and rethrown below.
                        smpGridControl.MoveToRow(Convert.ToInt64(sEventDetails));
                        break;
                    case "tskstdsearch":
                        long lRecordId;
                        // Searches for the event details in the given view. On a hit, the response
                        // root gets an sci element; for example, "ABC" found at record 42 in view
                        // "v1" of grid "g1" gives sp="ABC" scol="v1" sc="g1" srr="42".
                        bool bRecFound = smpGridControl.SearchData(sEventDetails, sParentControlView, out lRecordId);
                        if (!bRecFound)
                        {
                            smpILBO.SetContextValue("ICT_PARENTCONTROL", string.Empty);
                            smpILBO.SetContextValue("ICT_PARENTVIEW", string.Empty);
                            smpILBO.SetContextValue("ICT_EVENTDETAILS", string.Empty);
                        }
                        else
                        {
                            XmlElement xmlInterRequest = m_XMLResponseDocument.CreateElement("sci");
                            m_XMLResponseDocument.DocumentElement.AppendChild(xmlInterRequest);
                            xmlInterRequest.SetAttribute("sp", sEventDetails);
                            xmlInterRequest.SetAttribute("scol", sParentControlView);
                            xmlInterRequest.SetAttribute("sc", sParentControl);
                            xmlInterRequest.SetAttribute("srr", lRecordId.ToString());
                        }
                        break;
                    case "tskstdfiltergrid":
                        // Filter values come from the posted c element whose n attribute equals
                        // the control name.
                        System.Xml.XmlNode node = m_XMLRequestDocument.SelectSingleNode("trqi/scri/ci/c[@n='" + sParentControl + "']");
                        smpGridControl.SetAndApplyFilterData(node);
                        break;
                    case "tskstdclearfilter":
                        bRetVal = smpGridControl.TskStdClearFilter();
                        break;
                    case "tskstdcleardefault":
                        bRetVal = smpGridControl.ClearDefaultText();
                        break;
                    case "tskstdgriddefault":
                        XmlNode xmlGridNode = m_XMLRequestDocument.SelectSingleNode("trqi/scri/ci/c[@n='" + sParentControl + "']");
                        smpGridControl.SetAndApplyDefaultData(xmlGridNode);
                        break;
                    case "tskstdsort":
                        // Details exactly "0" pass true to SortData and any other value passes
                        // false.
                        if (sEventDetails == "0")
                        {
                            smpGridControl.SortData(sParentControlView, true);
                        }
                        else
                        {
                            smpGridControl.SortData(sParentControlView, false);
                        }
                        smpILBO.SetContextValue("ICT_EVENTDETAILS", string.Empty);
                        break;
                    case "tskstdrenderpivot":
                        // The pivot render flag is set even when the control is not a pivot
                        // control; ProcessPivotData runs only when it is one.
                        IPivotControl smpPivotControl = smpControl as IPivotControl;
                        enRenderFlag = RenderType.renderPivotData;
                        if (smpPivotControl != null)
                        {
                            smpPivotControl.ProcessPivotData();
                        }
                        break;
                    case "tskstdpivotdrilldown":
                        // Drill-down does no grid action and only asks for a complete render of
                        // the control.
                        enRenderFlag = RenderType.renderComplete;
                        break;
                }
                // Select and unselect events never append rendered XML; other events do so only
                // when bRetVal stayed true, so a clear filter returning false adds no scri
                // element.
                if (sEventName != "tskstdselectall" && sEventName != "tskstdunselectall")
                {
                    if (bRetVal)
                    {
                        XmlNode xnInter = m_XMLResponseDocument.CreateElement("scri");
                        m_XMLResponseDocument.DocumentElement.AppendChild(xnInter);
                        XmlNode xNodeControls = m_XMLResponseDocument.CreateElement("ci");
                        xnInter.AppendChild(xNodeControls);
                        smpControl.RenderAsXML(enRenderFlag, xNodeControls);
                    }
                }
            }
            catch (Exception ex)
            {
                // Three messages are logged with the full call arguments, then the error is
                // rethrown with the original as inner exception.
                m_IMessage.AddMessage("SM-PGCR-0001", "Exception", "SessionManager : ProcessGridControlRequest(sCurrentActivityName = \"" + sCurrentActivityName + "\", sCurrentILBOCode = \"" + sCurrentILBOCode + "\", sCurrentTabName = \"" + sCurrentTabName + "\", sParentControl = \"" + sParentControl + "\", sParentControlView = \"" + sParentControlView + "\", sEventName = \"" + sEventName + "\", sEventDetails = \"" + sEventDetails + "\")", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-PGCR-0002", ex.Message, "SessionManager : ProcessGridControlRequest(sCurrentActivityName = \"" + sCurrentActivityName + "\", sCurrentILBOCode = \"" + sCurrentILBOCode + "\", sCurrentTabName = \"" + sCurrentTabName + "\", sParentControl = \"" + sParentControl + "\", sParentControlView = \"" + sParentControlView + "\", sEventName = \"" + sEventName + "\", sEventDetails = \"" + sEventDetails + "\")", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-PGCR-0003", "ProcessGridControlRequest() failed", "SessionManager : ProcessGridControlRequest(sCurrentActivityName = \"" + sCurrentActivityName + "\", sCurrentILBOCode = \"" + sCurrentILBOCode + "\", sCurrentTabName = \"" + sCurrentTabName + "\", sParentControl = \"" + sParentControl + "\", sParentControlView = \"" + sParentControlView + "\", sEventName = \"" + sEventName + "\", sEventDetails = \"" + sEventDetails + "\")", "Callup Support Engineer", "Error");
                throw new System.Exception(ex.Message, ex);
            }
        }
    }
}
