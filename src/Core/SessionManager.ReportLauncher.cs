/*
 * Builds the URL that opens a report for the current request, and declares the serializable data
 * holders the session manager keeps. GetReportLauncherURL takes activity, screen and task from
 * either the request or a direct report task, and reads report settings from that screen's
 * context. It fetches custom report attributes through a ServiceExecutor and stores them in the
 * report manager. It then either launches a configured launcher screen, passing report details as
 * ICT_REP_* context values, or builds a report launcher page URL. The response is marked
 * lm="trans" or lm="report".
 */
namespace Norvano.VW.RT.Web.Core
{
	using Norvano.VW.RT.AsyncResult;
	using Norvano.VW.RT.Communicator;
	using Norvano.VW.RT.State;
	using Norvano.VW.RT.Web.Logger;
	using Norvano.VW.RT.Web.Utility;
	using System;
	using System.Collections;
	using System.Data;
	using System.Diagnostics;
	using System.Runtime.CompilerServices;
	using System.Security;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Security.Permissions;
	using System.Text;
	using System.Web;
	using System.Web.Security;
	using System.Web.SessionState;

	public partial class SessionManager : ISessionManager, IActionHandler, IScreenObjectLauncher, IContext, IObjectBroker, IDataBroker, IMessage, ISecurity, IAuthorizedActivitiesAndOULists, ITrace, IReportManager, IDisposable
	{
		/// <summary>
		/// Static, so one switch of each name is shared by every SessionManager.
		/// </summary>
		public static TraceSwitch m_ILASPTraceSwitch = new TraceSwitch("ILASPXSwitch", "ILASPXSwitch");
		public static TraceSwitch m_ILActTraceSwitch = new TraceSwitch("ILActSwitch", "ILActSwitch");
		private static TraceSwitch m_ILTraceSwitch = new TraceSwitch("ILSMSwitch", "ILSMSwitch");
		
		[Serializable]
		private class CActivityInfo
		{
			public long m_lActivitySeqNo;
			public string m_sActivityName;
			public string m_sStartILBOCode;
			public string m_sActivityDesc;
			public int ExtendedActivityType;
		}
		[Serializable]
		private class CComponentInfo
		{
			public string m_sComponentName;
			public string m_sComponentDesc;
			/// <summary>
			/// Created with each instance, so no two components share an activity table.
			/// </summary>
			public Hashtable m_htActivityInfo = new Hashtable();
		}
		[Serializable]
		private class CBPCInfo
		{
			public string m_sBPCName;
			public string m_sBPCDesc;
			public string m_sBPCType;
		}
		[Serializable]
		private class CFavoriteActivityInfo
		{
			public string m_sActivityName;
			public string m_sActivityDesc;
			public string m_sComponentName;
			public string m_sComponentDesc;
			public string m_sStartILBOCode;
			public int ExtendedActivityType;
			public string m_bstOuId;
			public string m_bstRole;
			public string m_IsRecentActivity;
			public string m_LangId;
		}

		/// <summary>
		/// Name : GetReportLauncherURL
		/// Purpose : This funcation returns the crystal launcher URL.
		/// </summary>
		private string GetReportLauncherURL(VWRequestState reqState, string ReportAspxName)
		{
			string launcherURL = string.Empty;
			string componentName = string.Empty;
			string activityName = string.Empty;
			string ILBOCode = string.Empty;
			string eventName = string.Empty;
			string reportType = string.Empty;
			string reportContext = string.Empty;
			string tabName = string.Empty;
			string LauncherActivityName = string.Empty;
			string LauncherUIName = string.Empty;
			string EDKUiName = string.Empty;
			string strZippedService = string.Empty;

			//WFE Changes

			string LaunchingOU = string.Empty;

			// An empty DirectReportTask takes the request's own activity, screen and event.
			// Otherwise the child activity and screen are used, and the task serves as the event
			// name.
			if (string.IsNullOrEmpty(reqState.DirectReportTask))
			{
				activityName = reqState.ActivityName;
				ILBOCode = reqState.ILBOCode;
				eventName = reqState.EventName;
				// This cast runs before the try block, so a request that is not a VWMsgRequest
				// throws without the L0001 message the catch adds.
				strZippedService = ((VWMsgRequest)reqState).ZippedService.ToString();
			}
			else
			{
				activityName = reqState.ChildActivityName;
				ILBOCode = reqState.ChildILBOCode;
				eventName = reqState.DirectReportTask;
				// Direct reports are always marked as not zipped.
				strZippedService = "false";
			}


			// Stores the screen object in the smpILBO field, which the rest of this method reads
			// from and writes context values to.
			this.smpILBO = this.GetScreenObject(activityName, ILBOCode);

			componentName = this.smpILBO.GetContextValue("ICT_COMPONENTNAME") as string;

			reportType = this.smpILBO.GetContextValue("ICT_REPORT_TYPE") as string;
			reportContext = this.smpILBO.GetContextValue("ICT_REPORT_CONTEXT") as string;
			tabName = reqState.TabName;
			//WFE Changes
			string ReportLaunchingOU = this.smpILBO.GetContextValue("ICT_LAUNCHINGOU") as string;
			string LaunchingRole = this.smpILBO.GetContextValue("ICT_LAUNCHINGROLE") as string;

			ISecurityBroker securityBroker = new ServiceExecutor();

			VWCustomReportAttributes pRptattributes = securityBroker.GetCustomReportAttributes(((VWMsgRequest)reqState).SessionToken
				, ReportLaunchingOU, LaunchingRole, ((VWMsgRequest)reqState).ComponentName, activityName, ILBOCode, eventName, ((VWMsgRequest)reqState).ServiceName);

			IReportManager objReportMgr = GetReportManager();
			objReportMgr.SetRPTContextValue("ReportAttributes", pRptattributes);

			string EDKFlag = string.Empty;
			// Read from this SessionManager's own context, not the screen's. When it equals
			// "true", the parent values saved there replace those taken from the request.
			EDKFlag = GetContextValue("ICT_DIRECT_REPORT_PARENT_UI_IS_EDK") as string;
			StringBuilder sbReportUrl = null;

			try
			{
				if ((EDKFlag == "true") && (EDKFlag != null))
				{
					componentName = GetContextValue("ICT_DIRECT_REPORT_PARENT_UI_Component") as string;
					activityName = GetContextValue("ICT_DIRECT_REPORT_PARENT_UI_Activity") as string;
					ILBOCode = GetContextValue("ICT_DIRECT_REPORT_PARENT_UI_ILBOCODE") as string;
					eventName = GetContextValue("ICT_DIRECT_REPORT_PARENT_UI_EVENTNAME") as string;
					reportType = GetContextValue("ICT_REPORT_TYPE") as string;
					// REPORT CUSTOMIZATION CHANGES
					reportContext = GetContextValue("ICT_REPORT_CONTEXT") as string;
					// END REPORT CUSTOMIZATION CHANGES
					tabName = GetContextValue("ICT_DIRECT_REPORT_PARENT_UI_TABNAME") as string;
					LaunchingOU = GetContextValue("ICT_DIRECT_REPORT_PARENT_UI_LAUNCHINGOU") as string;
				}
				ReportCustomisation rptCust = GetReportConfigurationDetails(pRptattributes);

				LauncherActivityName = rptCust.LauncherActivityName;
				LauncherUIName = rptCust.LauncherUIName;

				// The configured report type overwrites ICT_REPORT_TYPE on the screen. The
				// reportType passed on below keeps the value read earlier.
				smpILBO.SetContextValue("ICT_REPORT_TYPE", rptCust.ReportType);
				rptCust = null;

				//Launch Component preference is given for the report 
				if ((LauncherActivityName != string.Empty) && (LauncherUIName != string.Empty))
				{
					this.m_XMLResponseDocument.DocumentElement.SetAttribute("lm", "trans");

					smpILBO.SetContextValue("ICT_REP_COMPONENT", componentName);
					smpILBO.SetContextValue("ICT_REP_ACTIVITITY", activityName);
					smpILBO.SetContextValue("ICT_REP_UI", ILBOCode);
					smpILBO.SetContextValue("ICT_REP_ASPX", ReportAspxName);
					smpILBO.SetContextValue("ICT_REP_TASK", eventName);
					smpILBO.SetContextValue("ICT_REP_TYPE", reportType);
					smpILBO.SetContextValue("ICT_REP_CONTEXT", reportContext);
					smpILBO.SetContextValue("ICT_REP_TAB", tabName);
					smpILBO.SetContextValue("ICT_REP_OU", LaunchingOU);
					launcherURL = this.LaunchScreenObject(LauncherActivityName, LauncherUIName, activityName, ILBOCode, "");
				}
				else
				{						
					this.m_XMLResponseDocument.DocumentElement.SetAttribute("lm", "report");
					sbReportUrl = new StringBuilder();
					// Activity and screen codes go into the query as Base64 of their UTF-8 bytes;
					// for example, activity "ACT" becomes AC=QUNU.
					sbReportUrl.AppendFormat("../ilrt/crystal_report_launcher.aspx?AC={0}&IL={1}",
						Convert.ToBase64String(Encoding.UTF8.GetBytes(activityName)),
						Convert.ToBase64String(Encoding.UTF8.GetBytes(ILBOCode)));

					smpILBO.SetContextValue("ICT_ASPX_NAME", ReportAspxName);
					smpILBO.SetContextValue("ICT_TASK_NAME", eventName);
					smpILBO.SetContextValue("ICT_ZIP_SERVICE", strZippedService);
				
					// if the report is triggered from report tile in all apps, set direct report context value
					if (!string.IsNullOrEmpty(reqState.DirectReportTask))
					{
						smpILBO.SetContextValue("ICT_DIRECT_REPORT", "true");
					}

					launcherURL = sbReportUrl.ToString();					
					sbReportUrl = null;
				}

				//REPORT CUSTOMIZATION CHANGES
				if ((EDKFlag == "true") && (EDKFlag != null))
				{
					// After use, the EDK parent values are blanked in this SessionManager's
					// context. The next call then reads an empty EDKFlag and takes its values from
					// the request.
					componentName = string.Empty;
					activityName = string.Empty;
					ILBOCode = string.Empty;
					eventName = string.Empty;
					reportType = string.Empty;
					reportContext = string.Empty;
					tabName = string.Empty;
					LaunchingOU = String.Empty;
					EDKFlag = string.Empty;
					SetContextValue("ICT_REPORT_CONTEXT", "");
					SetContextValue("ICT_REPORT_TYPE", "");
					SetContextValue("ICT_DIRECT_REPORT_PARENT_UI_IS_EDK", "");
					SetContextValue("ICT_DIRECT_REPORT_PARENT_UI_Component", "");
					SetContextValue("ICT_DIRECT_REPORT_PARENT_UI_Activity", "");
					SetContextValue("ICT_DIRECT_REPORT_PARENT_UI_ILBOCODE", "");
					SetContextValue("ICT_DIRECT_REPORT_PARENT_UI_EVENTNAME", "");
					SetContextValue("ICT_DIRECT_REPORT_PARENT_UI_TABNAME", "");
					SetContextValue("ICT_DIRECT_REPORT_PARENT_UI_LAUNCHINGOU", "");

				}
				//END REPORT CUSTOMIZATION CHANGES
			}
			catch (Exception exception)
			{
				// Adds an L0001 message with source GetReportLauncherURL and severity "5". It then
				// rethrows with only the prefixed message text.
				m_IMessage.AddMessage("L0001", exception.Message, "GetReportLauncherURL", string.Empty, "5");
                throw new Exception("GetReportLauncherURL : " + exception.Message);
			}
			finally
			{
				//WFE Changes
                if (!string.IsNullOrEmpty(reqState.DirectReportTask))
                {
                    reqState.DirectReportTask = null;
                }
			}

			return launcherURL;
		}

		/// <summary>
		/// Report configuration details
		/// </summary>
		[Serializable]
		private class ReportCustomisation
		{
			/// <summary>
			/// The fields start empty, so an unset launcher leads to the report launcher page path.
			/// </summary>
			public string ReportType = string.Empty;
			public string LauncherName = string.Empty;
			public string LauncherActivityName = string.Empty;
			public string LauncherUIName = string.Empty;
		}

		[Serializable]
		public class ContextData
		{
			internal ContextData()
			{
				// ActiveCarouselItemName starts empty and OperationTimeout starts at 0.
				ActiveCarouselItemName = string.Empty; ;
			}
			internal int OperationTimeout { get; set; }
			internal string ActiveCarouselItemName { get; set; }
		}

		private class CRVWILMessage
		{
			public string m_sErrorCode;

			public string m_sErrorDesc;

			public string m_sErrorSource;

			public string m_sCorrectiveAction;

			public string m_sSeverity;

		}

		[Serializable]
		private class CAuthorizedOUInfo
		{
			public string m_sOUID;

			public string m_sOUName;

			public string m_sOUDesc;
		}		
	}
}
