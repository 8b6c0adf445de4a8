/*
 * Launches, looks up, rearranges and disposes the screen objects (IILBO instances) held by the
 * session, and keeps the session's own name-value context. Almost every public method here hands
 * the real bookkeeping to _windowModel and wraps the call the same way: it traces when
 * m_ILTraceSwitch.TraceInfo is on, and on failure it adds numbered messages to m_IMessage and
 * rethrows with the original exception as the inner one. Launching is split in two.
 * BeginLaunchScreenObject creates the child ILBO, copies the launching OU, role and parent details
 * into its context and starts BeginInitializeILBO. EndLaunchScreenObject finds the same ILBO
 * again, fetches security data, records a recent activity and returns the target URL.
 * LaunchEDKScreenObject does the same steps synchronously for EDK screens, and disposing the last
 * screen object chooses a fallback page from the MenuType setting and the SCT_SWITCHCTXFROM
 * context value.
 */
using System;
using Norvano.VW.RT.Web;
using Norvano.VW.RT.State;
using Norvano.VW.RT.AsyncResult;
using System.IO.Compression;
using com.norvano.vw.config;
using Norvano.VW.RT.Web.Utility;
using Norvano.VW.RT.Portlet;
using System.Web;
using System.Security.Cryptography;
using System.Linq;

#region Norvano namespaces
using System.Web.UI.WebControls;
#endregion

namespace Norvano.VW.RT.Web.Core
{
	///<summary>
	///This class represents the  component representing virtual works server state and user session information.
	///</summary>	
    public partial class SessionManager : ISessionManager, IActionHandler, IScreenObjectLauncher, IContext, IObjectBroker, IDataBroker, IMessage, ISecurity, IAuthorizedActivitiesAndOULists, ITrace, IReportManager, IDisposable
    {

		#region Implementation Of ISessionManager

		///<summary>This method launches Screen Object</summary>
		///<param name="cb"> reference to delegate AsyncCallBack which provides the callback method, that has to be invoked when the asynch operation completes.</param> 
		///<param name="reqState">An object containing information about the web request</param>
		///<returns>An instance of IAsyncResult</returns>
		///<remarks></remarks>
        
         
		public IAsyncResult BeginLaunchScreenObject(AsyncCallback cb, VWRequestState reqState)
		{
			// The outer try covers creation, context setup and the start of initialization, so any
			// failure in these steps reaches the single catch below. That catch logs three SM-LSO
			// messages, except for TSK_APP_ERROR, which it passes on without logging.
			try
			{

                // Set to null if role or ou is empty or string
                string sLaunchRole = string.IsNullOrEmpty(reqState.Role) ? null : reqState.Role;
                // Turning empty values into null lets the later IsNullOrEmpty checks treat both
                // the same way. A request with OU "" therefore ends up with the login OU or the
                // parent's OU, never with an empty launching OU.
                string sLaunchOU = string.IsNullOrEmpty(reqState.OU) ? null : reqState.OU;

				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "BeginLaunchScreenObject(sActivityName = \"" + reqState.ChildActivityName + "\", sILBOCode = \"" + reqState.ChildILBOCode + "\", sParentActivityName = \"" + reqState.ParentActivityName + "\", sParentILBOCode = \"" + reqState.ParentILBOCode + "\", sControlID = \"" + reqState.Control + "\")", "SessionManager ");

				//Launch the screen object.Also build the ILBO instance
                IILBO oILBO;
                // A top-level launch needs both parent fields to be exactly the empty string. A
                // null parent value does not equal "", so such a request takes the child branch
                // and looks up a parent screen object.
                if (reqState.ParentActivityName == "" && reqState.ParentILBOCode == "")
                {
                    // The four-argument overload is used only when LComponentName is non-empty and
                    // ExtendedActivityType is positive. For example, a type of 0 falls through to
                    // the two-argument overload, which passes an empty component name and type 0
                    // to _windowModel.
                    if (!string.IsNullOrEmpty(reqState.LComponentName) && reqState.ExtendedActivityType > 0)
                        oILBO = GetScreenObject(reqState.LComponentName, reqState.ChildActivityName, reqState.ChildILBOCode, reqState.ExtendedActivityType);
                    else
                        oILBO = GetScreenObject(reqState.ChildActivityName, reqState.ChildILBOCode);
                    // A top-level screen has no parent component. The parent activity and ILBO
                    // written next are the same empty strings that chose this branch.
                    oILBO.SetContextValue("ICT_PARENTCOMPONENT", string.Empty);
                    oILBO.SetContextValue("ICT_PARENTACTIVITY", reqState.ParentActivityName);
                    oILBO.SetContextValue("ICT_PARENTILBO", reqState.ParentILBOCode);
                    // The launching OU and role fall back to the session's login values. For
                    // example, a request with OU "" and role "R1" gets SCT_LOGINOU as its OU and
                    // keeps "R1" as its role.
                    oILBO.SetContextValue("ICT_LAUNCHINGOU", string.IsNullOrEmpty(sLaunchOU) ? GetContextValue("SCT_LOGINOU") : sLaunchOU);
                    oILBO.SetContextValue("ICT_LAUNCHINGROLE", string.IsNullOrEmpty(sLaunchRole) ? GetContextValue("SCT_LOGINROLE") : sLaunchRole);
                    // "0" is stored as the parent OU of a top-level screen. The child branch
                    // stores the parent's launching OU here instead.
                    oILBO.SetContextValue("ICT_PARENTOU", "0");
                }
                else
                {
                    // Child screens are created through the Ex overloads. The extended one is
                    // chosen only when ExtendedChildActivityType is positive, and it uses
                    // ChildComponentName, not LComponentName.
                    if (reqState.ExtendedChildActivityType > 0)
                        oILBO = GetScreenObjectEx(reqState.ChildComponentName, reqState.ChildActivityName, reqState.ChildILBOCode, reqState.ExtendedChildActivityType);
                    else
                        oILBO = GetScreenObjectEx(reqState.ChildActivityName, reqState.ChildILBOCode);
                    // The parent is looked up through the plain two-argument GetScreenObject, so
                    // it is always requested with an empty component name and type 0, whatever
                    // kind of screen it is.
                    IILBO oILBOParent = GetScreenObject(reqState.ParentActivityName, reqState.ParentILBOCode);
                    // When the request gives no OU or role, the child takes the parent's launching
                    // values. A chain of child screens therefore keeps the OU and role of the
                    // screen that started the chain.
                    sLaunchOU = string.IsNullOrEmpty(sLaunchOU) ? oILBOParent.GetContextValue("ICT_LAUNCHINGOU") as string : sLaunchOU;
                    sLaunchRole = string.IsNullOrEmpty(sLaunchRole) ? oILBOParent.GetContextValue("ICT_LAUNCHINGROLE") as string : sLaunchRole;
                    oILBO.SetContextValue("ICT_PARENTCOMPONENT", oILBOParent.GetContextValue("ICT_COMPONENTNAME"));
                    oILBO.SetContextValue("ICT_PARENTACTIVITY", reqState.ParentActivityName);
                    oILBO.SetContextValue("ICT_PARENTILBO", reqState.ParentILBOCode);
                    oILBO.SetContextValue("ICT_LAUNCHINGROLE", sLaunchRole);
                    oILBO.SetContextValue("ICT_LAUNCHINGOU", sLaunchOU);
                    // The parent OU is the parent's launching OU. It is read from the parent, not
                    // from the possibly overridden sLaunchOU.
                    oILBO.SetContextValue("ICT_PARENTOU", oILBOParent.GetContextValue("ICT_LAUNCHINGOU"));
                }

                // The check compares with string.Empty only. A null Control is not equal to it, so
                // null is written to ICT_PARENTCONTROL.
                if (reqState.Control != string.Empty)
                {
                    oILBO.SetContextValue("ICT_PARENTCONTROL", reqState.Control);
                }
                // This inner try limits the clean-up to initialization failures. If creating the
                // screen object above fails, control goes straight to the outer catch and nothing
                // is disposed.
                try
                {

                    // The returned IAsyncResult must later be given to EndLaunchScreenObject,
                    // which casts its AsyncState back to the VWRequestState passed in here.
                    return BeginInitializeILBO(oILBO, cb, reqState);
                }
                catch (Exception excpt)
                {
                    //when an exception occurs in the BeginInitializeILBO.
                    //At this point, the ILBO instance that has been created should be removed.
                    //once the exception has been thrown to the control, the control creates ILBO instance in some cases.
                    //this results in duplicate ILBO instances in the heap which are never disposed :(
                    //so dispose the current ILBO
                    DisposeScreenObject(reqState.ChildActivityName, reqState.ChildILBOCode);
                    //throw the message back
                    throw new Exception(excpt.Message, excpt);
                }
			}
			catch(Exception excpt) 
			{
                // TSK_APP_ERROR is rethrown as a new exception with exactly that message and no
                // inner exception, and the three log messages are skipped. EndLaunchScreenObject
                // tests for the same text.
                if (excpt.Message == "TSK_APP_ERROR")
                {
                    throw new Exception("TSK_APP_ERROR");
                }
				
				// Every other failure adds three messages that share one call description: a
				// generic "Exception" entry, the exception text, and a summary line.
				m_IMessage.AddMessage("SM-LSO-0001", "Exception" , "SessionManager : BeginLaunchScreenObject(sActivityName = \"" + reqState.ChildActivityName + "\", sILBOCode = \"" + reqState.ChildILBOCode + "\", sParentActivityName = \"" + reqState.ParentActivityName + "\", sParentILBOCode = \"" + reqState.ParentILBOCode + "\", sControlID = \"" + reqState.Control + "\")"			,"Callup Support Engineer","Error");
				m_IMessage.AddMessage("SM-LSO-0002",excpt.Message          ,"SessionManager : BeginLaunchScreenObject(sActivityName = \"" + reqState.ChildActivityName + "\", sILBOCode = \"" + reqState.ChildILBOCode + "\", sParentActivityName = \"" + reqState.ParentActivityName + "\", sParentILBOCode = \"" + reqState.ParentILBOCode + "\", sControlID = \"" + reqState.Control + "\")","Callup Support Engineer","Error");
				m_IMessage.AddMessage("SM-LSO-0003","BeginLaunchScreenObject() failed","SessionManager : BeginLaunchScreenObject(sActivityName = \"" + reqState.ChildActivityName + "\", sILBOCode = \"" + reqState.ChildILBOCode + "\", sParentActivityName = \"" + reqState.ParentActivityName + "\", sParentILBOCode = \"" + reqState.ParentILBOCode + "\", sControlID = \"" + reqState.Control + "\")"			,"Callup Support Engineer","Error");
				// The rethrown exception keeps the original message and carries the original
				// exception as InnerException.
				throw new Exception(excpt.Message,excpt);
			}
		}

		/// <summary>
		/// Runs the named report task on the request's child screen object and returns the report
		/// path that the task produces. An empty string is returned when there is no child object
		/// or no task name.
		/// </summary>
		public string PerformDirectReportTask(VWRequestState reqState)
		{
            // These defaults are what the method returns when the guard below skips the task.
            IILBO oILBO = null;
            string reportPath = string.Empty;
            try
            {
                // The child screen object is found through the same GetChildILBO helper that
                // EndLaunchScreenObject uses.
                oILBO = GetChildILBO(reqState);
                // A missing screen object or an empty DirectReportTask is not an error. The method
                // just returns the empty reportPath.
                if (null != oILBO && !string.IsNullOrEmpty(reqState.DirectReportTask))
                {
                    //Execute the report task.
                    oILBO.PerformTask(string.Empty, reqState.DirectReportTask, string.Empty, out reportPath);
                    // An empty path after PerformTask is taken to mean the task name is unknown.
                    // The screen object is disposed before the throw, so it does not stay open in
                    // _windowModel.
                    if (string.IsNullOrEmpty(reportPath))
                    {
                        DisposeScreenObject(oILBO.GetContextValue("ICT_ACTIVITYNAME") as string, oILBO.GetContextValue("ICT_ILBOCODE") as string);
                        throw new Exception(string.Format("Direct Report task name \"{0}\" is not available.  Please provide the correct report task name.", reqState.DirectReportTask));
                    }
                    // A path alone is not enough: the task must also have set ICT_REPORT_CONTEXT.
                    // If it did not, the task is rejected as not being a report task, and the
                    // screen object is again disposed first.
                    if (string.IsNullOrEmpty(oILBO.GetContextValue("ICT_REPORT_CONTEXT") as string))
                    {
                        DisposeScreenObject(oILBO.GetContextValue("ICT_ACTIVITYNAME") as string, oILBO.GetContextValue("ICT_ILBOCODE") as string);
                        throw new Exception(string.Format("Task name \"{0}\" used for direct report is not a report task type.  Please provide the correct report task name.", reqState.DirectReportTask));
                    }
                }
            }
            catch (Exception excpt)
            {
                // These codes are the same SM-ELSO codes used by EndLaunchScreenObject; only the
                // third argument, which names the method, tells the two apart.
                m_IMessage.AddMessage("SM-ELSO-0001", "Exception", "SessionManager : PerformDirectReportTask(sActivityName = \"" + reqState.ChildActivityName + "\", sILBOCode = \"" + reqState.ChildILBOCode + "\", sParentActivityName = \"" + reqState.ParentActivityName + "\", sParentILBOCode = \"" + reqState.ParentILBOCode + "\", sControlID = \"" + reqState.Control + "\")", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-ELSO-0002", excpt.Message, "SessionManager : PerformDirectReportTask(sActivityName = \"" + reqState.ChildActivityName + "\", sILBOCode = \"" + reqState.ChildILBOCode + "\", sParentActivityName = \"" + reqState.ParentActivityName + "\", sParentILBOCode = \"" + reqState.ParentILBOCode + "\", sControlID = \"" + reqState.Control + "\")", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-ELSO-0003", "PerformDirectReportTask() failed", "SessionManager : PerformDirectReportTask(sActivityName = \"" + reqState.ChildActivityName + "\", sILBOCode = \"" + reqState.ChildILBOCode + "\", sParentActivityName = \"" + reqState.ParentActivityName + "\", sParentILBOCode = \"" + reqState.ParentILBOCode + "\", sControlID = \"" + reqState.Control + "\")", "Callup Support Engineer", "Error");
                throw new Exception(excpt.Message, excpt);
            }
            // The path is returned only when both checks passed or when the guard skipped the
            // task.
            return reportPath;
		}

		///<summary>This method retrieves the activity name from the Asynchronous result</summary>
		///<param name="ar">An IAsynchronous result which has the callback information to create ILBO.</param>
		///<returns>A string containing the absolute URI or a blank string</returns>
        ///<remarks></remarks>   
        public string EndLaunchScreenObject(IAsyncResult ar)
        {


            // ar must be a VWAsyncResult whose AsyncState is the VWRequestState from
            // BeginLaunchScreenObject. Both casts use "as", so a different object gives null and
            // fails with a NullReferenceException outside the try.
            VWAsyncResult vwResult = ar as VWAsyncResult;
            VWRequestState reqState = ar.AsyncState as VWRequestState;

            var respState = vwResult.ResponseState;
            try
            {

                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "EndLaunchScreenObject(sActivityName = \"" + reqState.ChildActivityName + "\", sILBOCode = \"" + reqState.ChildILBOCode + "\", sParentActivityName = \"" + reqState.ParentActivityName + "\", sParentILBOCode = \"" + reqState.ParentILBOCode + "\", sControlID = \"" + reqState.Control + "\")", "SessionManager ");


                // The screen object is looked up again from the request instead of being carried
                // over from the Begin call.
                IILBO oILBO = GetChildILBO(reqState);


                #region Calling Security Service

                // Security data is fetched only when SCT_SECURITYON is exactly "TRUE"; the
                // comparison is case-sensitive. A non-string value there makes the cast throw, and
                // the catch below handles that.
                if (((string)GetContextValue("SCT_SECURITYON")) == "TRUE")
                {
                    // m_smpIServiceExecutor must also implement ISecurityBroker. If it does not,
                    // the cast throws and is logged as a launch failure.
                    ISecurityBroker securityBroker = (ISecurityBroker)m_smpIServiceExecutor;
                    // The launching OU passed here is the one BeginLaunchScreenObject stored,
                    // whether it came from the request, the login or the parent.
                    securityBroker.GetSecurityInfo((string)GetContextValue("SCT_SESSIONTOKEN"), (string)oILBO.GetContextValue("ICT_COMPONENTNAME"), reqState.ChildActivityName, (string)oILBO.GetContextValue("ICT_LAUNCHINGOU"), false);
                }

                #endregion



                #region updating recent activity in session

                // The component name is lowercased once and used both for the security check and
                // for SetRecentActivity. Recent activities recorded through this path therefore
                // carry a lowercase component name.
                string sComponentName = (oILBO.GetContextValue("ICT_COMPONENTNAME") as string).ToLower();
                // Only top-level launches, those with an empty ParentActivityName, are recorded,
                // and never for the "security" component.
                if (sComponentName.Trim() != "security" && reqState.ParentActivityName == string.Empty)
                {

                    string sComponentDesc = (string)oILBO.GetContextValue("ICT_COMPONENTDESCRIPTION");
                    string sActivityName = (string)oILBO.GetContextValue("ICT_ACTIVITYNAME");
                    string sActivityDesc = (string)oILBO.GetContextValue("ICT_ACTIVITYDESCRIPTION");
                    string sILBOCode = (string)oILBO.GetContextValue("ICT_ILBOCODE");
                    string iEDKScreen = oILBO.GetContextValue("ICT_iEDKSCREEN") as string;
                    string sEDKScreen = oILBO.GetContextValue("ICT_EDKSCREEN") as string;

                    // set activity type
                    int iActivityType;
                    // The activity type is 2 when ICT_iEDKSCREEN is "true" in any case, 1 when
                    // only ICT_EDKSCREEN is, and 0 otherwise. The i-flag is checked first, so when
                    // both are "true" the type is 2.
                    if (!string.IsNullOrEmpty(iEDKScreen) && iEDKScreen.ToLowerInvariant() == "true")
                        iActivityType = 2;
                    else if (!string.IsNullOrEmpty(sEDKScreen) && sEDKScreen.ToLowerInvariant() == "true")
                        iActivityType = 1;
                    else
                        iActivityType = 0;

                    this.SetRecentActivity(sComponentName, sComponentDesc, sActivityName, sActivityDesc, sILBOCode, iActivityType);

                }

                #endregion


                // The URL is built from the initialized screen object together with the session's
                // segmentName and m_XMLResponseDocument.
                return CoreUtils.GetAbsoluteTargetURL(oILBO, string.Empty, segmentName, m_XMLResponseDocument);

            }
            catch (Exception excpt)
            {

                // As in BeginLaunchScreenObject, TSK_APP_ERROR is passed up as a bare exception
                // with no log messages.
                if (excpt.Message == "TSK_APP_ERROR")
                {
                    throw new Exception("TSK_APP_ERROR");
                }
                
                m_IMessage.AddMessage("SM-ELSO-0001", "Exception", "SessionManager : EndLaunchScreenObject(sActivityName = \"" + reqState.ChildActivityName + "\", sILBOCode = \"" + reqState.ChildILBOCode + "\", sParentActivityName = \"" + reqState.ParentActivityName + "\", sParentILBOCode = \"" + reqState.ParentILBOCode + "\", sControlID = \"" + reqState.Control + "\")", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-ELSO-0002", excpt.Message, "SessionManager : EndLaunchScreenObject(sActivityName = \"" + reqState.ChildActivityName + "\", sILBOCode = \"" + reqState.ChildILBOCode + "\", sParentActivityName = \"" + reqState.ParentActivityName + "\", sParentILBOCode = \"" + reqState.ParentILBOCode + "\", sControlID = \"" + reqState.Control + "\")", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-ELSO-0003", "EndLaunchScreenObject() failed", "SessionManager : EndLaunchScreenObject(sActivityName = \"" + reqState.ChildActivityName + "\", sILBOCode = \"" + reqState.ChildILBOCode + "\", sParentActivityName = \"" + reqState.ParentActivityName + "\", sParentILBOCode = \"" + reqState.ParentILBOCode + "\", sControlID = \"" + reqState.Control + "\")", "Callup Support Engineer", "Error");
                throw new Exception(excpt.Message, excpt);
            }

        }

		/// <summary>
		/// This is the synchronous counterpart of the Begin/End pair for EDK screens. It creates,
		/// sets up and initializes the screen object, checks security and records the recent
		/// activity in one call, then returns the target URL.
		/// </summary>
		public string LaunchEDKScreenObject(string sChildActivityName, string sChildILBOCode, string sParentActivityName, string sParentILBOCode, string sParentControl)
		{
			IILBO oILBOParent;
			try
			{

				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "LaunchEDKScreenObject(sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\", sParentActivityName = \"" + sParentActivityName + "\", sParentILBOCode = \"" + sParentILBOCode + "\", sParentControl = \"" + sParentControl + "\")", "SessionManager ");

				// Unlike GetScreenObject, the EDK lookup also receives the parent activity and
				// ILBO code.
				IILBO oILBO = GetEDKScreenObject(sChildActivityName, sChildILBOCode, sParentActivityName, sParentILBOCode);
				oILBO.SetContextValue("ICT_PARENTACTIVITY", sParentActivityName);
				oILBO.SetContextValue("ICT_PARENTILBO", sParentILBOCode);
				// As in BeginLaunchScreenObject, only string.Empty is skipped here, so a null
				// control is still stored.
				if (sParentControl != string.Empty)
				{
					oILBO.SetContextValue("ICT_PARENTCONTROL", sParentControl);
				}

			
                // Top-level EDK screens always take the login OU and role, because this method has
                // no request-level override.
                if (sParentActivityName == string.Empty && sParentILBOCode == string.Empty)
                {
                    oILBO.SetContextValue("ICT_LAUNCHINGOU", GetContextValue("SCT_LOGINOU"));
                    oILBO.SetContextValue("ICT_LAUNCHINGROLE", GetContextValue("SCT_LOGINROLE"));
                    oILBO.SetContextValue("ICT_PARENTOU", "0");
                    oILBO.SetContextValue("ICT_PARENTCOMPONENT", string.Empty);
                }
                else
                {
                    // Only edk screens are browser screens, so edk, so parents also should be edk
                    oILBOParent = GetEDKScreenObject(sParentActivityName, sParentILBOCode, string.Empty, string.Empty);
                    // Default variables
                    oILBO.SetContextValue("ICT_LAUNCHINGOU", oILBOParent.GetContextValue("ICT_LAUNCHINGOU"));
                    // The role comes from the parent's launching role, and the parent is itself
                    // looked up as an EDK screen with empty parent fields of its own.
                    oILBO.SetContextValue("ICT_LAUNCHINGROLE", oILBOParent.GetContextValue("ICT_LAUNCHINGROLE"));
                    // The parent OU is the parent's launching OU, the same value just written as
                    // this screen's launching OU.
                    oILBO.SetContextValue("ICT_PARENTOU", oILBOParent.GetContextValue("ICT_LAUNCHINGOU"));
                    oILBO.SetContextValue("ICT_PARENTCOMPONENT", oILBOParent.GetContextValue("ICT_COMPONENTNAME"));
                }
                
				// Only an initialization failure disposes the new screen object. Failures in the
				// lookups above go straight to the outer catch.
				try
				{
					// Initialization runs synchronously here, so security and the URL below always
					// see a fully initialized screen object.
					InitializeILBO(sChildActivityName, sChildILBOCode, oILBO);
				   
				}
				catch (Exception excp)
				{
					//when an exception occurs in the InitializeILBO, the ILBO instance that has been created should be removed,
					//otherwise this results in duplicate ILBO instances in the heap which are never disposed :(
					//throw the message back...somebody gotta handle it!
					DisposeScreenObject(sChildActivityName, sChildILBOCode);
					// The wrapped exception keeps the message, and the outer catch then logs it
					// with the SM-LESO codes.
					throw new Exception(excp.Message, excp);
				}

				
				#region Calling Security Service
				// Security runs after initialization, the same order that the Begin/End pair
				// follows.
				if(((string)GetContextValue("SCT_SECURITYON")) == "TRUE")
				{
					ISecurityBroker securityBroker = (ISecurityBroker)m_smpIServiceExecutor;
                    securityBroker.GetSecurityInfo((string)GetContextValue("SCT_SESSIONTOKEN"), (string)oILBO.GetContextValue("ICT_COMPONENTNAME"), sChildActivityName, (string)oILBO.GetContextValue("ICT_LAUNCHINGOU"), false);
				}
				#endregion

                // The target URL is computed before the recent activity is recorded. A failure
                // while recording still discards it, because the catch rethrows.
                string strTargetUrl = CoreUtils.GetAbsoluteTargetURL(oILBO, string.Empty, segmentName, m_XMLResponseDocument);

				string sComponentName = (string)oILBO.GetContextValue("ICT_COMPONENTNAME");
                // The comparison uses a lowercased, trimmed copy, but the component name is
                // recorded with its original case. This differs from EndLaunchScreenObject.
                if (sComponentName.ToLower().Trim() != "security" && sParentActivityName == string.Empty)
                {
                    string activityDesc = (string)oILBO.GetContextValue("ICT_ACTIVITYDESCRIPTION");
                    string sComponentDesc = (string)oILBO.GetContextValue("ICT_COMPONENTDESCRIPTION");
                    string activityName = (string)oILBO.GetContextValue("ICT_ACTIVITYNAME");
                    string iLBOId = (string)oILBO.GetContextValue("ICT_ILBOCODE");
                    string eDKScreen = (string)oILBO.GetContextValue("ICT_EDKSCREEN");

                    // Only types 1 and 0 are possible here; ICT_iEDKSCREEN is not consulted.
                    SetRecentActivity(sComponentName, sComponentDesc, activityName, activityDesc, iLBOId, eDKScreen.ToLowerInvariant() == "true" ? 1 : 0);

                }

				return strTargetUrl;
				
			}
			catch(Exception excpt)
			{
				// This catch has no TSK_APP_ERROR case, so every failure is logged with three
				// SM-LESO messages before it is rethrown.
				m_IMessage.AddMessage("SM-LESO-0004","Exception"            ,"SessionManager : LaunchEDKScreenObject(sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\", sParentActivityName = \"" + sParentActivityName + "\", sParentILBOCode = \"" + sParentILBOCode + "\", sParentControl = \"" + sParentControl + "\")","Callup Support Engineer","Error");
				m_IMessage.AddMessage("SM-LESO-0005",excpt.Message                  ,"SessionManager : LaunchEDKScreenObject(sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\", sParentActivityName = \"" + sParentActivityName + "\", sParentILBOCode = \"" + sParentILBOCode + "\", sParentControl = \"" + sParentControl + "\")","Callup Support Engineer","Error");
				m_IMessage.AddMessage("SM-LESO-0006","LaunchEDKScreenObject() failed","SessionManager : LaunchEDKScreenObject(sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\", sParentActivityName = \"" + sParentActivityName + "\", sParentILBOCode = \"" + sParentILBOCode + "\", sParentControl = \"" + sParentControl + "\")"	,"Callup Support Engineer","Error");
				throw new Exception(excpt.Message,excpt);
			}
		}
		///<summary>This method sets the context value (which is a name-value pair) in a hashtable(which can be accessed across the application).</summary>
		///<param name="sContextName">Name (Value inside the attribute "name") in a Context XML Tag in XML Frame work.</param> 
		///<param name="ContextValue">Value (Value inside the attribute "value") in a Context XML Tag in XML Frame work.</param>
		public void SetContextValue(string sContextName ,object ContextValue)
		{
			
			// A null name is not treated as a hard error. Two messages are logged and the method
			// returns without storing anything or throwing.
			if( sContextName == null)
			{
				m_IMessage.AddMessage("SM-SCV-0002","ContextName cannot be Null" 	     ,"SessionManager : SetContextValue(sContextName = \"" + sContextName + "\", ContextValue = \""  + ContextValue + "\")","Callup Support Engineer","Error");
				m_IMessage.AddMessage("SM-SCV-0003","Failed to set Context Value"			     ,"SessionManager : SetContextValue(sContextName = \"" + sContextName + "\", ContextValue = \"" + ContextValue + "\")"	     ,"Callup Support Engineer","Error");
				return;
			}

			System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "SetContextValue(sContextName = \"" + sContextName + "\", ContextValue = \"" + ContextValue + "\")", "SessionManager ");
			// Setting an existing name replaces its value.
			m_htContext[sContextName] = ContextValue;

			//This is to take care of history window
			//Track the current active UIINstance Id.
			if(string.Compare("SCT_ACTIVEUIID", sContextName, true) == 0)
			{
				// SCT_ACTIVEUIID is matched case-insensitively and mirrored into
				// m_ActiveUiInstanceId as a string. A null value becomes string.Empty rather than
				// null, for example.
				if(ContextValue == null)
					m_ActiveUiInstanceId = string.Empty;
				else
					m_ActiveUiInstanceId = ContextValue.ToString();
			}
		}
		
		///<summary>This method gets the context value which is a name-value pair.</summary>
		///<param name="sContextName">Name (Value inside the attribute "name") in a Context XML Tag in XML Frame work.</param> 
		///<returns>The value inside a Context XML Tag (Content inside the attribute "value") in XML Frame work.</returns>
		public object GetContextValue(string sContextName)
		{
			
			// A null name gives null after two messages are logged, so a caller cannot tell it
			// apart from a name that holds null.
			if( sContextName == null)
			{
				m_IMessage.AddMessage("SM-GCV-0002",  "ContextName Cannot be Null"				,"SessionManager : GetContextValue(sContextName = \"" + sContextName + "\")","Callup Support Engineer","Error");
				m_IMessage.AddMessage("SM-GCV-0003","Failed to get context value for the given context name","SessionManager : GetContextValue(sContextName = \"\")"						 ,"Callup Support Engineer","Error");
				return null; 
			}
			System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetContextValue(sContextName = \"" + sContextName + "\")", "SessionManager ");
			// The value is returned exactly as SetContextValue stored it; callers cast it
			// themselves.
			return m_htContext[sContextName];
		}

		///<summary>This method returns the ILBO associated with the session for extended screen file types.</summary>	
		///<param name="activityName">Activity Name.</param> 
		///<param name="ilboCode">ILBO Code. IF ILBO Instance is not present then it creates new one.</param>
		///<returns>Instance of IILBO.</returns>
		public IILBO GetScreenObject(string componentName, string activityName, string ilboCode, int extendedActivityType)
		{
			// Any failure from _windowModel is logged with three SM-GSO messages and rethrown with
			// the original as the inner exception.
			try
			{

				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetScreenObject(activityName = \"" + activityName + "\", ilboCode = \"" + ilboCode + "\")", "SessionManager ");
				// The component name and extended type are passed through unchanged.
				return _windowModel.GetScreenObject(componentName, activityName, ilboCode, extendedActivityType);
			}
			catch(Exception excpt)
			{
				m_IMessage.AddMessage("SM-GSO-0001","Exception"               ,"SessionManager : GetScreenObject(activityName = \"" + activityName + "\", ilboCode = \"" + ilboCode + "\")","Callup Support Engineer","Error");
				m_IMessage.AddMessage("SM-GSO-0002",excpt.Message              ,"SessionManager : GetScreenObject(activityName = \"" + activityName + "\", ilboCode = \"" + ilboCode + "\")","Callup Support Engineer","Error");
				m_IMessage.AddMessage("SM-GSO-0003","Getting Screen Object failed","SessionManager : GetScreenObject(activityName = \"" + activityName + "\", ilboCode = \"" + ilboCode + "\")" ,"Callup Support Engineer","Error");
				throw new Exception(excpt.Message,excpt);
			}
		}
		
		///<summary>This method returns the ILBO associated with the session.</summary>
		///<param name="sActivityName"> Activity Name.</param> 
		///<param name="sILBOCode">ILBO Code. IF ILBO Instance is not present then it creates new one.</param>
		///<returns>Instance of IILBO.</returns>
		public IILBO GetScreenObject(string sActivityName,string sILBOCode)
		{
			try
			{

				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetScreenObject(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\")", "SessionManager ");
				// The short form is the extended call with an empty component name and type 0.
				return _windowModel.GetScreenObject(string.Empty, sActivityName, sILBOCode, 0);
			}
			catch(Exception excpt)
			{
				m_IMessage.AddMessage("SM-GSO-0001","Exception"               ,"SessionManager : GetScreenObject(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\")","Callup Support Engineer","Error");
				m_IMessage.AddMessage("SM-GSO-0002",excpt.Message              ,"SessionManager : GetScreenObject(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\")","Callup Support Engineer","Error");
				m_IMessage.AddMessage("SM-GSO-0003","Getting Screen Object failed","SessionManager : GetScreenObject(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\")" ,"Callup Support Engineer","Error");
				throw new Exception(excpt.Message,excpt);
			}
		}

		///<summary>This method disposes the ILBO instance associated with one screen object.</summary>
		///<param name="sActivityName">Activity Name.</param>
		///<param name="sILBOCode">ILBO Code. IF ILBO Instance is not present then it creates new one.</param>
		///<returns> Absolute URI that has to be loaded into the Web Browser.</returns>
		public string DisposeScreenObject(string sActivityName, string sILBOCode)
		{
			try
			{
                // The MenuType setting is read fresh on each dispose, before the screen object is
                // removed.
                com.norvano.vw.config.Cwebconfig cwebconfig = new com.norvano.vw.config.Cwebconfig();
                string strMenuType = cwebconfig.GetAppSettings("MenuType");

                
                string sCallupUri = string.Empty;
                string strSwitchCtxFrom = string.Empty;

                // When SCT_SWITCHCTXFROM is unset, strSwitchCtxFrom stays empty and so never
                // matches "homepage" below.
                if (this.GetContextValue("SCT_SWITCHCTXFROM") != null)
                {
                    strSwitchCtxFrom = this.GetContextValue("SCT_SWITCHCTXFROM").ToString();
                }

                // _windowModel removes the screen object and returns the URI to show next. The
                // code below replaces that URI only when no screen objects remain.
                sCallupUri = _windowModel.DisposeScreenObject(sActivityName, sILBOCode, segmentName, m_XMLResponseDocument);

                // The fallback page is chosen only after the last screen object has been disposed.
                if (_windowModel.GetNumScreenObjects() == 0)
                {
                    // Closing the homepage itself always leads to the blank page, so it is never
                    // relaunched right after being closed. The match is ordinal and case-sensitive
                    // on both names.
                    if (sActivityName.Equals("homepage", StringComparison.Ordinal) && sILBOCode.Equals("homepage", StringComparison.Ordinal))
                    { 
                        sCallupUri = "../ilrt/RVW_Blank.aspx";
                    }
                    else if (strMenuType == "DLXMENU" || strSwitchCtxFrom.Equals("homepage", StringComparison.Ordinal))
                    {
                        // The homepage is relaunched when MenuType is "DLXMENU" or the session
                        // switched context from the homepage. SCT_SWITCHCTXFROM is then cleared,
                        // so the switch-context trigger applies once.
                        sCallupUri = LaunchScreenObject("homepage", "homepage", "", "", "");
                        this.SetContextValue("SCT_SWITCHCTXFROM", string.Empty);
                    }
                    else
                    {
                        // Any other menu type with no remaining screens shows the blank page.
                        sCallupUri = "../ilrt/RVW_Blank.aspx";
                    }                          
                }
				
				return sCallupUri;
			}
			catch(Exception excpt)
			{
				m_IMessage.AddMessage("SM-DSO-0001","Exception"            ,"SessionManager : DisposeScreenObject(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\")","Callup RVW Support Engineer","Error");
				m_IMessage.AddMessage("SM-DSO-0002",excpt.Message           ,"SessionManager : DisposeScreenObject(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\")","Callup RVW Support Engineer","Error");
				m_IMessage.AddMessage("SM-DSO-0003","Dispose Screen Object Failed ",  "SessionManager : DisposeScreenObject(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\")"					  ,"Callup RVW Support Engineer","Error");
				throw new Exception(excpt.Message,excpt);
			}      	
		}
		

		///<summary>This method rearranges the screen object.</summary>
		///<param name="sActivityName">Activity Name.</param>
		///<param name="sILBOCode">ILBO Code. IF ILBO Instance is not present then it creates new one.</param>
		public void Rearrange(string sActivityName , string sILBOCode)
		{
			try
			{
				
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "Rearrange(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\")", "SessionManager ");
                // The actual reordering is done by _windowModel.
                _windowModel.Rearrange(sActivityName, sILBOCode);
			}
			catch(Exception excpt)
			{
				m_IMessage.AddMessage("SM-R-0001","Exception"                     ,"SessionManager : RearrangeEx(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\")","Callup RVW Support Engineer","Error");
				m_IMessage.AddMessage("SM-R-0002",excpt.Message                   ,"SessionManager : RearrangeEx(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\")","Callup RVW Support Engineer","Error");
				m_IMessage.AddMessage("SM-R-0003","Rearrange Failed "             , "SessionManager : RearrangeEx(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\")"					   ,"Callup RVW Support Engineer","Error");
				throw new Exception(excpt.Message,excpt);
			}      	
		}
		///<summary>This method resets Object Broker..</summary>
		public void ResetObjectBroker()
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "ResetObjectBroker()", "SessionManager ");
				// Failures are logged with three SM-ROB messages and rethrown.
				_windowModel.ResetObjectBroker();
			}
			catch(Exception excpt)
			{
				m_IMessage.AddMessage("SM-ROB-0001","Exception"         , "SessionManager :ResetObjectBroker()","Callup RVW Support Engineer","Error");
				m_IMessage.AddMessage("SM-ROB-0002",excpt.Message       , "SessionManager : ResetObjectBroker()","Callup RVW Support Engineer","Error");
				m_IMessage.AddMessage("SM-ROB-0003","Failed to Reset the Object Broker" , "SessionManager : ResetObjectBroker()","Callup RVW Support Engineer","Error");
				throw new Exception(excpt.Message,excpt);
			}
		}
		///<summary>This method returns number of Instances</summary>
		///<returns>Number of Instances of Screen Object</returns>
		public long GetNumScreenObjects()
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetNumScreenObjects()", "SessionManager ");
				// This count reflects disposals as they happen; DisposeScreenObject reads the same
				// count from _windowModel.
				return _windowModel.GetNumScreenObjects();
			}
			catch(Exception excpt)
			{
				m_IMessage.AddMessage("SM-GNSO-0001","Exception"                       , "SessionManager :GetNumScreenObjects()","Callup RVW Support Engineer","Error");
				m_IMessage.AddMessage("SM-GNSO-0002",excpt.Message                     , "SessionManager : GetNumScreenObjects()","Callup RVW Support Engineer","Error");
				m_IMessage.AddMessage("SM-GNSO-0003","Failed to Get Number of Screen Objects" , "SessionManager : GetNumScreenObjects()","Callup RVW Support Engineer","Error");
				throw new Exception(excpt.Message,excpt);
			}
		}
		/// <summary>
		/// The index is passed straight to _windowModel, which decides which range is valid; the
		/// six out values are all filled by that call.
		/// </summary>
		public void GetScreenObjInfo(long lScreenObjectIndex, out string sComponentName, out string sComponentDesc, out string sActiviyName, out string sActivityDesc, out string sILBOCode, out string sILBODesc)
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetScreenObjInfo(lScreenObjectIndex = " + lScreenObjectIndex + ")", "SessionManager ");
				_windowModel.GetScreenObjInfo(lScreenObjectIndex, out sComponentName, out sComponentDesc, out sActiviyName, out sActivityDesc, out sILBOCode, out sILBODesc);
			}
			catch(Exception excpt)
			{
				m_IMessage.AddMessage("SM-GSOI-0001","Exception"                        ,"SessionManager : GetScreenObjInfo(lScreenObjectIndex = " + lScreenObjectIndex + ")","Callup RVW Support Engineer","Error");
				m_IMessage.AddMessage("SM-GSOI-0002",excpt.Message                      ,"SessionManager : GetScreenObjInfo(lScreenObjectIndex = " + lScreenObjectIndex + ")","Callup RVW Support Engineer","Error");
				m_IMessage.AddMessage("SM-GSOI-0003","Failed to Get Screen Object Info" ,"SessionManager : GetScreenObjInfo(lScreenObjectIndex = " + lScreenObjectIndex + ")","Callup RVW Support Engineer","Error");
				throw new Exception(excpt.Message,excpt);
			}
		}
		#endregion	

		#region Siebel Import -  This has been introduced for dock screens
		///<summary>This method returns the ILBO associated with the session for extended screen file types.</summary>	
        ///<param name="componentName">Component Name.</param>	
		///<param name="activityName">Activity Name.</param> 
		///<param name="ilboCode">ILBO Code. IF ILBO Instance is not present then it creates new one.</param>
		///<returns>Instance of IILBO.</returns>
		public IILBO GetScreenObjectEx(string componentName, string activityName, string ilboCode, int extendedActivityType)
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetScreenObjectEx(sActivityName = \"" + activityName + "\", sILBOCode = \"" + ilboCode + "\")", "SessionManager ");
				// Unlike the plain GetScreenObject overloads, this one logs only two messages on
				// failure.
				return _windowModel.GetScreenObjectEx(componentName, activityName, ilboCode, extendedActivityType);
			}
			catch(Exception excpt)
			{
				m_IMessage.AddMessage("SM-GSOE-00101","Exception"                 ,"SessionManager : GetScreenObjectEx(sActivityName = \"" + activityName + "\", sILBOCode = \"" + ilboCode + "\")","Callup Support Engineer","Error");
				m_IMessage.AddMessage("SM-GSOE-00102",excpt.Message                ,"SessionManager : GetScreenObjectEx(sActivityName = \"" + activityName + "\", sILBOCode = \"" + ilboCode + "\")","Callup Support Engineer","Error");
				throw new Exception(excpt.Message,excpt);
			}
		}
		
		///<summary>This method returns the ILBO associated with the session.</summary>
		///<param name="sActivityName"> Activity Name.</param> 
		///<param name="sILBOCode">ILBO Code. IF ILBO Instance is not present then it creates new one.</param>
		///<returns>Instance of IILBO.</returns>
		public IILBO GetScreenObjectEx(string sActivityName,string sILBOCode)
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetScreenObjectEx(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\")", "SessionManager ");
				// The two-argument form calls its own _windowModel overload instead of filling in
				// default component and type values.
				return _windowModel.GetScreenObjectEx(sActivityName, sILBOCode);
			}
			catch(Exception excpt)
			{
				m_IMessage.AddMessage("SM-GSOE-00101","Exception"                 ,"SessionManager : GetScreenObjectEx(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\")","Callup Support Engineer","Error");
				m_IMessage.AddMessage("SM-GSOE-00102",excpt.Message                ,"SessionManager : GetScreenObjectEx(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\")","Callup Support Engineer","Error");
				throw new Exception(excpt.Message,excpt);
			}
		}
		#endregion
		#region IDataBroker Members

		/// <remarks>
		/// Returns Number of Screen Instance opened for the given screen
		/// Number of Screen Vs Screen Instance: If in a session one find action is opened 
		/// on the same screen two times means then there will be two find screen instances displayed as a separte screen. 
		/// For these two screens there will be a single ILBO.
		/// </remarks>
		/// <param name="sActivityName"></param>
		/// <param name="sILBOCode"></param>
		/// <returns></returns>
		public long GetNumScreenInstance(string sActivityName,string sILBOCode)
		{
			try
			{
				// No trace is written here, unlike the neighbouring methods, but failures are
				// still logged and rethrown.
				return _windowModel.GetNumScreenInstance(sActivityName,sILBOCode);
			}
			catch(Exception excpt)
			{
				m_IMessage.AddMessage("SM-GNSI-10101","Exception"                 ,"SessionManager : GetNumScreenInstance(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\")","Callup Support Engineer","Error");
				m_IMessage.AddMessage("SM-GSOE-10102",excpt.Message                ,"SessionManager : GetNumScreenInstance(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\")","Callup Support Engineer","Error");
				throw new Exception(excpt.Message,excpt);
			}
		}

		#endregion

        public void CloseCarouselItem(string carouselItemName, string activeCarouselItemName)
        {
        }
        
    }
}
