/*
 * Keeps per-session lists and answers lookups against them: the current component's permitted
 * activities, numbered BPC and favorites lists, and per-activity lists of authorized child
 * activities and operating units. The numbered lists share one scheme: a counter is
 * pre-incremented on each add and used as the Hashtable key, so entries sit at keys 1 to N, and
 * the matching Clear resets the counter to 0. Authorization only applies when the context value
 * SCT_SECURITYON is exactly "TRUE". GetAllBPCInfo, GetSecurityState and InitializeILBO reach a
 * security broker through a service executor.
 */
using System;
using System.Collections;
using System.Web;
using System.Diagnostics;
using Norvano.VW.RT.Expression;
using Norvano.VW.RT.AsyncResult;
using Norvano.VW.RT.Portlet;
using Norvano.VW.RT.IClientCommunicator;
using Norvano.VW.RT.State;
using Norvano.VW.RT.Web.TaskCallout;
namespace Norvano.VW.RT.Web.Core
{
	public partial class SessionManager
	{
		/// <summary>
		/// Copies the fields of one activity record into the out parameters. The lookup reads
		/// m_htActivityInfo of m_pCurrComponent with a boxed long key, so it matches only entries
		/// stored under a long key. sComponentName appears only in the trace and error texts. A
		/// missing index yields null from the Hashtable, and the first field read then throws into
		/// the catch.
		/// </summary>
		public void GetPermittedActivity(string sComponentName, long lActivityIndex, out string sActivityName, out long lActivitySeqNo, out string sActivityDesc, out string sStartILBOCode, out int extendedActivityType)
		{
			try
			{
				// Written only when m_ILTraceSwitch is at Info level or above; the same trace
				// pattern opens most methods here.
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetPermittedActivity(sComponentName = \""+sComponentName+"\", lActivityIndex = "+lActivityIndex+")", "SessionManager ");
				CActivityInfo	pActivityInfo ;
				pActivityInfo = (CActivityInfo)m_pCurrComponent.m_htActivityInfo[lActivityIndex];
				sActivityName = pActivityInfo.m_sActivityName;
				lActivitySeqNo = pActivityInfo.m_lActivitySeqNo;
				sActivityDesc = pActivityInfo.m_sActivityDesc;
				extendedActivityType = pActivityInfo.ExtendedActivityType;
				sStartILBOCode = pActivityInfo.m_sStartILBOCode;
			}
			catch(Exception e)
			{
				// Each failure records four messages under codes 0001 to 0004 of the method's own
				// prefix, here SM-GPA, naming the call and its arguments. It then rethrows with
				// the same message and the original as the inner exception.
				m_IMessage.AddMessage("SM-GPA-0001", "Exception", "SessionManager : GetPermittedActivity(sComponentName = \""+sComponentName+"\", lActivityIndex = "+lActivityIndex+")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-GPA-0002", e.Message, "SessionManager : GetPermittedActivity(sComponentName = \""+sComponentName+"\", lActivityIndex = "+lActivityIndex+")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-GPA-0003", "Unexpected Error", "SessionManager : GetPermittedActivity(sComponentName = \""+sComponentName+"\", lActivityIndex = "+lActivityIndex+")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-GPA-0004", "Failed to get details of permitted activity instance", "SessionManager : GetPermittedActivity(sComponentName = \""+sComponentName+"\", lActivityIndex = "+lActivityIndex+")", "Callup RVW Support Engineer", "Error");
				throw new Exception(e.Message, e);
			}
		}
		/// <summary>
		/// Releases the Activity List for an Component.
		/// </summary>
		public void ClearActivityList(string sComponentName)
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "ClearActivityList(sComponentName = \""+sComponentName+"\")", "SessionManager ");
				// Enumerates the component keys and compares names with ordinal string equality.
				// Only the inner activity table is cleared, not m_htComponents itself, so the
				// enumeration stays valid.
				foreach(long lIndex in m_htComponents.Keys)
				{
					if(((CComponentInfo)m_htComponents[lIndex]).m_sComponentName == sComponentName)
					{
						((CComponentInfo)m_htComponents[lIndex]).m_htActivityInfo.Clear();
						// Stops at the first match. If two components share a name, Hashtable
						// enumeration order decides which one is cleared. No match leaves
						// everything untouched.
						break;
					}
				}
			}
			catch(Exception e)
			{
				m_IMessage.AddMessage("SM-CAL-0001", "Exception", "SessionManager : ClearActivityList(sComponentName = \""+sComponentName+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CAL-0002", e.Message, "SessionManager : ClearActivityList(sComponentName = \""+sComponentName+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CAL-0003", "Unexpected Error", "SessionManager : ClearActivityList(sComponentName = \""+sComponentName+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CAL-0004", "Failed to clear Activity list for the given Component", "SessionManager : ClearActivityList(sComponentName = \""+sComponentName+"\")", "Callup RVW Support Engineer", "Error");
				throw new Exception(e.Message, e);
			}
		}

		/// <summary>
		/// Releases the Component List for
		/// </summary>
		public void ClearComponentList()
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "ClearComponentList()", "SessionManager ");
				// The count, the last component name and the table are reset together, so none of
				// the three still refers to components that were removed.
				m_lComponentCount = 0;
				m_sLastComponentName = string.Empty;
				m_htComponents.Clear();
			}
			catch(Exception e)
			{
				m_IMessage.AddMessage("SM-CCL-0001", "Exception", "SessionManager : ClearComponentList()", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CCL-0002", e.Message, "SessionManager : ClearComponentList()", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CCL-0003", "Unexpected Error", "SessionManager : ClearComponentList()", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CCL-0004", "Failed to clear Component List", "SessionManager : ClearComponentList()", "Callup RVW Support Engineer", "Error");
				throw new Exception(e.Message, e);
			}
		}

		/// <summary>
		/// Adds a BPC to the List
		/// </summary>
		/// <param name="sBPCName">Name of the BPC</param>
		/// <param name="sBPCDesc">BPC Description</param>
		/// <param name="sBPCType">Type of the BPC</param>
		public void AddBPC(string sBPCName, string sBPCDesc, string sBPCType)
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "AddBPC(sBPCName = \""+sBPCName+"\", sBPCDesc = \""+sBPCDesc+"\", sBPCType = \""+sBPCType+"\")", "SessionManager ");
				// Pre-increment makes the first BPC key 1. After three adds the keys are 1, 2 and
				// 3, and m_lBPCCount is 3. The counter only grows between clears, so an add never
				// overwrites an existing entry.
				m_lBPCCount++;
				m_htBPCs[m_lBPCCount] = new CBPCInfo();
				// The new item is read back from the table and filled in place; the table holds
				// the same reference, so the assignments below update the stored entry.
				CBPCInfo bpcItem = ((CBPCInfo)m_htBPCs[m_lBPCCount]);
				bpcItem.m_sBPCName = sBPCName;
				bpcItem.m_sBPCDesc = sBPCDesc;
				bpcItem.m_sBPCType = sBPCType;
			}
			catch(Exception e)
			{
				m_IMessage.AddMessage("SM-ABPC-0001", "Exception", "SessionManager : AddBPC(sBPCName = \""+sBPCName+"\", sBPCDesc = \""+sBPCDesc+"\", sBPCType = \""+sBPCType+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-ABPC-0002", e.Message, "SessionManager : AddBPC(sBPCName = \""+sBPCName+"\", sBPCDesc = \""+sBPCDesc+"\", sBPCType = \""+sBPCType+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-ABPC-0003", "Unexpected Error", "SessionManager : AddBPC(sBPCName = \""+sBPCName+"\", sBPCDesc = \""+sBPCDesc+"\", sBPCType = \""+sBPCType+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-ABPC-0004", "Failed to add a BPC to the list", "SessionManager : AddBPC(sBPCName = \""+sBPCName+"\", sBPCDesc = \""+sBPCDesc+"\", sBPCType = \""+sBPCType+"\")", "Callup RVW Support Engineer", "Error");
				throw new Exception(e.Message, e);
			}
		}

		/// <summary>
		/// Gets the number of BPCs in the current BPC list
		/// </summary>
		/// <returns>Number of BPCs in the Current Hashtable</returns>
		public long GetNumBPCs()
		{
			System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetNumBPCs()", "SessionManager ");
			// Returns 0 instead of throwing when the table is null. Otherwise it returns Count,
			// which equals m_lBPCCount while entries are added only through AddBPC.
			return m_htBPCs!=null?m_htBPCs.Count:0;
		}

		/// <summary>
		/// Gets the details of a Index Addressable BPC Instance.
		/// </summary>
		/// <param name="lBPCIndex">Sequence Id Addressing the BPC Instance</param>
		/// <param name="sBPCName">BPC Name, Out Value Returned</param>
		/// <param name="sBPCDesc">BPC Description, Out Value Returned</param>
		/// <param name="sBPCType">BPC Type, Out Value Returned</param>
		public void GetBPC(long lBPCIndex, out string sBPCName, out string sBPCDesc, out string sBPCType)
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetBPC(lBPCIndex = "+lBPCIndex+")", "SessionManager ");
				// Indices are 1-based to match AddBPC. Index 0, or one past the count, returns
				// null, and the field read throws into the catch.
				CBPCInfo bpcItem = (CBPCInfo)m_htBPCs[lBPCIndex];
				sBPCName = bpcItem.m_sBPCName;
				sBPCDesc = bpcItem.m_sBPCDesc;
				sBPCType = bpcItem.m_sBPCType;
			}
			catch(Exception e)
			{
				m_IMessage.AddMessage("SM-GBPC-0001", "Exception", "SessionManager : GetBPC(lBPCIndex = "+lBPCIndex+")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-GBPC-0002", e.Message, "SessionManager : GetBPC(lBPCIndex = "+lBPCIndex+")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-GBPC-0003", "Unexpected Error", "SessionManager : GetBPC(lBPCIndex = "+lBPCIndex+")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-GBPC-0004", "Failed to get the details of BPC", "SessionManager : GetBPC(lBPCIndex = "+lBPCIndex+")", "Callup RVW Support Engineer", "Error");
				throw new Exception(e.Message, e);
			}
		}

		/// <summary>
		/// Releases the BPC List 
		/// </summary>
		public void ClearBPCs()
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "ClearBPCs()", "SessionManager ");
				// Resetting the counter to 0 makes the next AddBPC use key 1 again.
				m_lBPCCount = 0;
				m_htBPCs.Clear();
			}
			catch(Exception e)
			{
				m_IMessage.AddMessage("SM-CBPC-0001", "Exception", "SessionManager : ClearBPCs()", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CBPC-0002", e.Message, "SessionManager : ClearBPCs()", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CBPC-0003", "Unexpected Error", "SessionManager : ClearBPCs()", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CBPC-0004", "Failed to clear BPC List", "SessionManager : ClearBPCs()", "Callup RVW Support Engineer", "Error");
				throw new Exception(e.Message, e);
			}
		}


		/// <summary>
		/// Adds a Permitted Activity to Favorite List
		/// </summary>
		/// <param name="sActivityname">Action Name</param>
		/// <param name="sActivityDesc">Action Description</param>
		/// <param name="sStartILBOCode">ILBO Code to Execute when Action Selected</param>
		/// <param name="extendedActivityType">Extended Activity Type to be executed when Action Selected</param>
		public void AddFavoriteActivity(string sComponentName, string sComponentDesc, string sActivityname, string sActivityDesc, string sStartILBOCode, int extendedActivityType)
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "AddFavoriteActivity(sComponentName = \""+sComponentName+"\", sComponentDesc = \""+sComponentDesc+"\", sActivityname = \""+sActivityname+"\", sActivityDesc = \""+sActivityDesc+"\", sStartILBOCode = \""+sStartILBOCode+"\", extendedActivityType = "+extendedActivityType+")", "SessionManager ");
				// Same 1-based keying as AddBPC: the first favorite is stored under key 1 and the
				// third under key 3.
				m_lFavoriteCount++;
				m_htFavorites[m_lFavoriteCount] = new CFavoriteActivityInfo();
				CFavoriteActivityInfo pFavActivity = (CFavoriteActivityInfo)m_htFavorites[m_lFavoriteCount];
				pFavActivity.m_sActivityName				= sActivityname;
				pFavActivity.m_sActivityDesc					= sActivityDesc;
				pFavActivity.ExtendedActivityType				= extendedActivityType;
				pFavActivity.m_sComponentName					= sComponentName;
				pFavActivity.m_sComponentDesc					= sComponentDesc;
				pFavActivity.m_sStartILBOCode				= sStartILBOCode;
			}
			catch(Exception e)
			{
				m_IMessage.AddMessage("SM-AFA-0001", "Exception", "SessionManager : AddFavoriteActivity(sComponentName = \""+sComponentName+"\", sComponentDesc = \""+sComponentDesc+"\", sActivityname = \""+sActivityname+"\", sActivityDesc = \""+sActivityDesc+"\", sStartILBOCode = \""+sStartILBOCode+"\", extendedActivityType = "+extendedActivityType+")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-AFA-0002", e.Message, "SessionManager : AddFavoriteActivity(sComponentName = \""+sComponentName+"\", sComponentDesc = \""+sComponentDesc+"\", sActivityname = \""+sActivityname+"\", sActivityDesc = \""+sActivityDesc+"\", sStartILBOCode = \""+sStartILBOCode+"\", extendedActivityType = "+extendedActivityType+")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-AFA-0003", "Unexpected Error", "SessionManager : AddFavoriteActivity(sComponentName = \""+sComponentName+"\", sComponentDesc = \""+sComponentDesc+"\", sActivityname = \""+sActivityname+"\", sActivityDesc = \""+sActivityDesc+"\", sStartILBOCode = \""+sStartILBOCode+"\", extendedActivityType = "+extendedActivityType+")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-AFA-0004", "Failed to add a permitted activity to the Favorite List", "SessionManager : AddFavoriteActivity(sComponentName = \""+sComponentName+"\", sComponentDesc = \""+sComponentDesc+"\", sActivityname = \""+sActivityname+"\", sActivityDesc = \""+sActivityDesc+"\", sStartILBOCode = \""+sStartILBOCode+"\", extendedActivityType = "+extendedActivityType+")", "Callup RVW Support Engineer", "Error");
				throw new Exception(e.Message, e);
			}
		}

		/// <summary>
		/// Gets the number of Favorite Activities in the Favorite List
		/// </summary>
		public long GetNumFavoriteActivities()
		{
			System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetNumFavoriteActivities()", "SessionManager ");
			// Like GetNumBPCs, this returns 0 for a null table instead of throwing.
			return m_htFavorites != null ? m_htFavorites.Count : 0;
		}

        /// <summary>
        /// Reads the favorite stored at lFavoriteIndex, valid from 1 to GetNumFavoriteActivities(),
        /// into the out parameters. Any other index returns null from the table, and the field read
        /// throws; the error is logged and rethrown.
        /// </summary>
        public void GetFavoriteActivity(long lFavoriteIndex, out string sComponentName, out string sComponentDesc, out string sActivityName, out string sActivityDesc, out string sStartILBOCode, out int extendedActivityType)
		{
			try
			{
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetFavoriteActivity(lFavoriteIndex = " + lFavoriteIndex + ")", "SessionManager ");
				CFavoriteActivityInfo pFavoriteInfo = (CFavoriteActivityInfo)m_htFavorites[lFavoriteIndex];
				sComponentName = pFavoriteInfo.m_sComponentName;
				sComponentDesc = pFavoriteInfo.m_sComponentDesc;
				sActivityName = pFavoriteInfo.m_sActivityName;
				sActivityDesc = pFavoriteInfo.m_sActivityDesc;
				sStartILBOCode = pFavoriteInfo.m_sStartILBOCode;
				extendedActivityType = pFavoriteInfo.ExtendedActivityType;
			}
			catch(Exception e)
			{
				m_IMessage.AddMessage("SM-GFA-0001", "Exception", "SessionManager : GetFavoriteActivity(lFavoriteIndex = "+lFavoriteIndex+")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-GFA-0002", e.Message, "SessionManager : GetFavoriteActivity(lFavoriteIndex = "+lFavoriteIndex+")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-GFA-0003", "Unexpected Error", "SessionManager : GetFavoriteActivity(lFavoriteIndex = "+lFavoriteIndex+")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-GFA-0004", "Failed to get details of Favorite activity instance", "SessionManager : GetFavoriteActivity(lFavoriteIndex = "+lFavoriteIndex+")", "Callup RVW Support Engineer", "Error");
				throw new Exception(e.Message, e);
			}
		}

		/// <summary>
		/// Resets the favorite counter and empties the table, so favorite indices restart at 1 on
		/// the next add.
		/// </summary>
		public void ClearFavoriteActivities()
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "ClearFavoriteActivities()", "SessionManager ");
				m_lFavoriteCount = 0;
				m_htFavorites.Clear();
			}
			catch(Exception e)
			{
				m_IMessage.AddMessage("SM-CFA-0001", "Exception", "SessionManager : ClearFavoriteActivities()", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CFA-0002", e.Message, "SessionManager : ClearFavoriteActivities()", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CFA-0003", "Unexpected Error", "SessionManager : ClearFavoriteActivities()", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CFA-0004", "Failed to clear Favorite Activity List", "SessionManager : ClearFavoriteActivities()", "Callup RVW Support Engineer", "Error");
				throw new Exception(e.Message, e);
			}
		}
		/// <summary>
		/// Returns the Entire BPC List
		/// </summary>
		/// <param name="sBPCList">All BPC List</param>
		public void GetAllBPCInfo(out string sBPCList)
		{
			// Assigned first because an out parameter must be set on every path.
			sBPCList = null;
            // m_sAllBPC acts as a cache. The broker is called only while it is null, so repeated
            // calls reuse the first reply until ClearAllBPCInfo resets it.
            if (m_sAllBPC == null)
            {
                try
                {
                    using (IServiceExecutor serviceExecutor = new ServiceExecutor())
                    {
                        // The executor is cast to ISecurityBroker to reach the BPC query. A failed
                        // cast throws InvalidCastException, which the catch below absorbs.
                        ISecurityBroker iSecurityBroker = (ISecurityBroker)serviceExecutor;
                        // Passes a fixed selector string to the broker and keeps the whole reply
                        // as one string.
                        m_sAllBPC = iSecurityBroker.GetBPCDetails("$@ALL@$");
                    }
                }
                catch(Exception ex)
                {
                    // Failures are written to a trace listener and are not rethrown. m_sAllBPC
                    // stays null, so the caller receives null and the next call tries the broker
                    // again.
                    DefaultTraceListener traceListener = new DefaultTraceListener();
                    traceListener.WriteLine("Error GetAllBPCInfo::" + ex.Message);
                    traceListener.Dispose();
                }
            }
            sBPCList = m_sAllBPC;
		}

		/// <summary>
		/// Releases the entire BPC info
		/// </summary>
		public void ClearAllBPCInfo()
		{
			// Dropping the cached string makes the next GetAllBPCInfo query the broker.
			m_sAllBPC = null;
		}

		/// <summary>
		/// Releases the Activity List
		/// </summary>
		/// <param name="sActivityName">Parent Activity Name</param>
		public void ClearAuthorizedActivityList(string sActivityName)
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "ClearAuthorizedActivityList(sActivityName = \""+sActivityName+"\")", "SessionManager ");
				// The list is emptied, but its key stays in the table. A later
				// IsNavigationAuthorized for this parent therefore finds an empty list and returns
				// false while security is on. A null activity name makes the Hashtable indexer
				// throw, which is logged and rethrown.
				if(m_htAuthorizedActivities[sActivityName] != null)
					((ArrayList)m_htAuthorizedActivities[sActivityName]).Clear();
			}
			catch(Exception e)
			{
				m_IMessage.AddMessage("SM-CAAL-0001", "Exception", "SessionManager : ClearAuthorizedActivityList(sActivityName = \""+sActivityName+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CAAL-0002", e.Message, "SessionManager : ClearAuthorizedActivityList(sActivityName = \""+sActivityName+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CAAL-0003", "Unexpected Error", "SessionManager : ClearAuthorizedActivityList(sActivityName = \""+sActivityName+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CAAL-0004", "Failed to clear Authorized Activity List", "SessionManager : ClearAuthorizedActivityList(sActivityName = \""+sActivityName+"\")", "Callup RVW Support Engineer", "Error");
				throw new Exception(e.Message, e);
			}
		}

		/// <summary>
		/// Releases the Operating Unit List
		/// </summary>
		/// <param name="sActivityName">Parent Activity Name</param>
		public void ClearAuthorizedOUList(string sActivityName)
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "ClearAuthorizedOUList(sActivityName = \""+sActivityName+"\")", "SessionManager ");
				// Works like the activity list: the OU list is emptied in place and its key is
				// kept.
				if(m_htAuthorizedOUs[sActivityName] != null)
					((ArrayList)m_htAuthorizedOUs[sActivityName]).Clear();
			}
			catch(Exception e)
			{
				m_IMessage.AddMessage("SM-CAOL-0001", "Exception", "SessionManager : ClearAuthorizedOUList(sActivityName = \""+sActivityName+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CAOL-0002", e.Message, "SessionManager : ClearAuthorizedOUList(sActivityName = \""+sActivityName+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CAOL-0003", "Unexpected Error", "SessionManager : ClearAuthorizedOUList(sActivityName = \""+sActivityName+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-CAOL-0004", "Failed to clear Authorized OU List", "SessionManager : ClearAuthorizedOUList(sActivityName = \""+sActivityName+"\")", "Callup RVW Support Engineer", "Error");
				throw new Exception(e.Message, e);
			}
		}

		/// <summary>
		/// Adds an Authorized Activity for an Activity
		/// </summary>
		/// <param name="sParentActivity">Parent Activity</param>
		/// <param name="sChildActivity">Child Activity</param>
		public void AddAuthorizedActivity(string sParentActivity, string sChildActivity)
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "AddAuthorizedActivity(sParentActivity = \""+sParentActivity+"\", sChildActivity = \""+sChildActivity+"\")", "SessionManager ");
				// The list for a parent is created on first use. Duplicates are not checked, so
				// adding the same child twice stores it twice. IsNavigationAuthorized still
				// returns true on the first hit.
				if(m_htAuthorizedActivities[sParentActivity] == null)
					m_htAuthorizedActivities[sParentActivity] = new ArrayList();
				((ArrayList)m_htAuthorizedActivities[sParentActivity]).Add(sChildActivity);
			}
			catch(Exception e)
			{
				m_IMessage.AddMessage("SM-AAA-0001", "Exception", "SessionManager : AddAuthorizedActivity(sParentActivity = \""+sParentActivity+"\", sChildActivity = \""+sChildActivity+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-AAA-0002", e.Message, "SessionManager : AddAuthorizedActivity(sParentActivity = \""+sParentActivity+"\", sChildActivity = \""+sChildActivity+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-AAA-0003", "Unexpected Error", "SessionManager : AddAuthorizedActivity(sParentActivity = \""+sParentActivity+"\", sChildActivity = \""+sChildActivity+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-AAA-0004", "Failed to add Authorized Activity", "SessionManager : AddAuthorizedActivity(sParentActivity = \""+sParentActivity+"\", sChildActivity = \""+sChildActivity+"\")", "Callup RVW Support Engineer", "Error");
				throw new Exception(e.Message, e);
			}
		}

		/// <summary>
		/// Adds a Authorized Operating Unit to OU List for an Activity
		/// </summary>
		/// <param name="sActivity">Activity Name</param>
		/// <param name="sOUID">OU Id</param>
		/// <param name="sOUName">OU Name</param>
		/// <param name="sOUDesc">OU Description</param>
		public void AddAuthorizedOU(string sActivity, string sOUID, string sOUName, string sOUDesc)
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "AddAuthorizedOU(sActivity = \""+sActivity+"\", sOUID = \""+sOUID+"\", sOUName = \""+sOUName+"\", sOUDesc = \""+sOUDesc+")", "SessionManager ");
				// The OU record is built before the list lookup, so each call appends a new object
				// even when the same OU ID is already in the list.
				CAuthorizedOUInfo pOUInfo = new CAuthorizedOUInfo();
				pOUInfo.m_sOUID = sOUID;
				pOUInfo.m_sOUName = sOUName;
				pOUInfo.m_sOUDesc = sOUDesc;
				if(m_htAuthorizedOUs[sActivity] == null)
					m_htAuthorizedOUs[sActivity] = new ArrayList();	
				((ArrayList)m_htAuthorizedOUs[sActivity]).Add(pOUInfo);
			}
			catch(Exception e)
			{
				m_IMessage.AddMessage("SM-AAOU-0001", "Exception", "SessionManager : AddAuthorizedOU(sActivity = \""+sActivity+"\", sOUID = \""+sOUID+"\", sOUName = \""+sOUName+"\", sOUDesc = \""+sOUDesc+")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-AAOU-0002", e.Message, "SessionManager : AddAuthorizedOU(sActivity = \""+sActivity+"\", sOUID = \""+sOUID+"\", sOUName = \""+sOUName+"\", sOUDesc = \""+sOUDesc+")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-AAOU-0003", "Unexpected Error", "SessionManager : AddAuthorizedOU(sActivity = \""+sActivity+"\", sOUID = \""+sOUID+"\", sOUName = \""+sOUName+"\", sOUDesc = \""+sOUDesc+")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-AAOU-0004", "Failed to add Authorized OU", "SessionManager : AddAuthorizedOU(sActivity = \""+sActivity+"\", sOUID = \""+sOUID+"\", sOUName = \""+sOUName+"\", sOUDesc = \""+sOUDesc+")", "Callup RVW Support Engineer", "Error");
				throw new Exception(e.Message, e);
			}
		}

		/// <summary>
		/// Determines if a Navigation is Authorized
		/// </summary>
		/// <param name="sParentActivity">Parent Activity Name</param>
		/// <param name="sChildActivity">Child Activity Name</param>
		/// <returns>True on Success, False on Failure</returns>
		public bool IsNavigationAuthorized(string sParentActivity, string sChildActivity)
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "IsNavigationAuthorized(sParentActivity = \""+sParentActivity+"\", sChildActivity = \""+sChildActivity+"\")", "SessionManager ");
				// The flag must be exactly the string "TRUE". A null, missing or differently cased
				// value takes the else branch, and every navigation is allowed.
				if ((string)GetContextValue("SCT_SECURITYON") == "TRUE")
				{
					// With security on, a parent that never had children added is denied outright.
					if(m_htAuthorizedActivities[sParentActivity] == null)return false;
					// Scans the list in order with string equality. Example: parent A has children
					// [B, C]. Asking for C matches the second item and returns true. Asking for D
					// scans both items and falls through to false.
					foreach(string sAuthorized in (ArrayList)m_htAuthorizedActivities[sParentActivity])
					{
						if(sAuthorized == sChildActivity)
							return true;
					}
				}
				else
					return true;
				return false;
			}
			catch(Exception e)
			{
				m_IMessage.AddMessage("SM-INA-0001", "Exception", "SessionManager : IsNavigationAuthorized(sParentActivity = \""+sParentActivity+"\", sChildActivity = \""+sChildActivity+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-INA-0002", e.Message, "SessionManager : IsNavigationAuthorized(sParentActivity = \""+sParentActivity+"\", sChildActivity = \""+sChildActivity+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-INA-0003", "Unexpected Error", "SessionManager : IsNavigationAuthorized(sParentActivity = \""+sParentActivity+"\", sChildActivity = \""+sChildActivity+"\")", "Callup RVW Support Engineer", "Error");
				m_IMessage.AddMessage("SM-INA-0004", "Failed to check the Authorisation of the child activity", "SessionManager : IsNavigationAuthorized(sParentActivity = \""+sParentActivity+"\", sChildActivity = \""+sChildActivity+"\")", "Callup RVW Support Engineer", "Error");
				throw new Exception(e.Message, e);
			}
		}

		/// <summary>
		/// Constructs and returns a SecurityState context for the User
		/// </summary>
		/// <param name="componentName">Component Name</param>
		/// <param name="activityName">Activity Name</param>
		/// <param name="ilboName">ILBO Name</param>
		/// <param name="roleName">Role Name</param>
		/// <param name="ouId">OU Id</param>
		/// <returns>Security State</returns>
        public string GetSecurityState(string componentName, string activityName, string ilboName, string roleName, string ouId)
		{
			// Holds a text description of the call, built first in the try. The exception message
			// below uses it to show which arguments failed.
			string securityState = string.Empty;
			try
			{
                securityState = string.Format("GetSecurityState(componentName={0}, activityName={1}, ilboName={2}, roleName={3}, ouId={4})", componentName, activityName, ilboName, roleName, ouId);
                // The as-cast turns a non-string or missing value into null. CompareOrdinal of
                // null with "TRUE" is non-zero, so only an exact "TRUE" fetches a state.
                string securityCheckValue = GetContextValue("SCT_SECURITYON") as string;
                if (string.CompareOrdinal(securityCheckValue, "TRUE") == 0)
                {
                    // The context combines the session token and login language from the session
                    // context with the caller's role, OU, component, activity and ILBO names.
                    VWSecurityStateContext context = new VWSecurityStateContext(this.GetContextValue("SCT_SESSIONTOKEN") as string, roleName, ouId, this.GetContextValue("SCT_LOGINLANGID") as string, componentName, activityName, ilboName);
                    // This executor is disposed by the using block, as in GetAllBPCInfo.
                    using (IServiceExecutor serviceExecutor = new ServiceExecutor())
                    {
                        ISecurityBroker securityBroker = (ISecurityBroker)serviceExecutor;
                        string state = securityBroker.GetSecurityState(context); 
                        return state;
                    }
                }

                // With security off, no broker call is made, and the result is an empty string
                // rather than null.
                return string.Empty; 
			}
			catch (Exception ex)
			{
                // This method records no messages. The rethrown message joins _traceCategory, the
                // call description and the original message with hyphens, and keeps the original
                // as the inner exception.
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory,securityState, ex.Message), ex);
			}
		}

		#region ITrace Interface Implementation

		/// <summary>
		/// These ITrace members keep no trace state. The void members return at once, and the
		/// getters return fixed values.
		/// </summary>
		void ITrace.Trace(bool bTraceON)
		{
		}

		public void CreateTraceObject(string bsUser, string bsTask)
		{
		}



		public long GetTraceLevel()
		{
			// Always returns 0, whatever the trace switch says.
			return 0;
		}
	

		public void RecordTiming(string bsOperation, long bsTime)
		{
		}

		public string GetTraceFlag()
		{
			// Returns null, as GetTraceDocument does; no trace document is held, so
			// SetTraceDocument and SaveTraceDocument have no effect.
			return null;
		}

		public string GetTraceDocument()
		{
			return null;
		}

		public void SetTraceDocument(string bsTraceDoc)
		{
		}
		public void SaveTraceDocument()
		{
		}
		#endregion


        /// <summary>
        /// Builds an absolute base address from the current request's scheme, host and port. It
        /// reads HttpContext.Current, so it needs an active web request.
        /// </summary>
        private string GetURL(string virtualDirectory)
        {
            string authority = System.Web.HttpContext.Current.Request.Url.GetLeftPart(System.UriPartial.Authority);
            string virtualFilePath = string.Empty;
            if (string.IsNullOrEmpty(virtualDirectory))
            {
                // Without a directory, appends the application root from
                // VirtualPathUtility.ToAbsolute("~"), which starts with a slash. For example,
                // authority A and an application rooted at /app/ give A/app/.
                virtualFilePath = string.Format("{0}{1}", authority, System.Web.VirtualPathUtility.ToAbsolute("~"));
            }
            else
            {
                // With a directory, the slash is inserted here. For example, authority A and
                // "docs" give A/docs. The directory is used exactly as given, so one that starts
                // with a slash produces a double slash.
                virtualFilePath = string.Format("{0}/{1}", authority, virtualDirectory);
            }


            return virtualFilePath;
        }


        /// <summary>
        /// Prepares a page object in a fixed order: PreProcess1, executor setup, the OU
        /// authorization check, then PreProcess2 and PreProcess3. Either of the last two aborts on
        /// a false return.
        /// </summary>
        private void InitializeILBO(string sCurrentActivityName, string sCurrentILBOCode, IILBO smpILBO)
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "InitializeILBO(sCurrentActivityName = \""+sCurrentActivityName+"\", sCurrentILBOCode = \""+sCurrentILBOCode+"\", smpILBO = \" smpILBO + \")", "SessionManager ");
				// Runs before the executor is created and before any authorization check.
				smpILBO.PreProcess1();
				// The executor is created only when missing and is kept in m_smpIServiceExecutor
				// for the steps below.
				if(m_smpIServiceExecutor == null)
					InitializeServiceExecutor();
				// The broker is consulted only when security is on and the launching OU differs
				// from the parent OU. Both sides are compared as strings by value, so two nulls
				// count as equal and skip the check.
				if((string)GetContextValue("SCT_SECURITYON") == "TRUE" && smpILBO.GetContextValue("ICT_LAUNCHINGOU") as string != smpILBO.GetContextValue("ICT_PARENTOU") as string)
				{
					ISecurityBroker iSecurityBroker = (ISecurityBroker)m_smpIServiceExecutor;
					// If the cast produced null, the executor is initialized again and cast once
					// more.
					if (iSecurityBroker == null)
					{
						this.InitializeServiceExecutor();
						iSecurityBroker = (ISecurityBroker)m_smpIServiceExecutor; 
					}
					// Asks whether this component's activity may run in the launching OU. A denial
					// records a user-facing message and aborts with the TSK_APP_ERROR marker.
					if(!iSecurityBroker.IsActivityAuthorized((string)smpILBO.GetContextValue("ICT_COMPONENTNAME"), sCurrentActivityName ,(string)smpILBO.GetContextValue("ICT_LAUNCHINGOU")))
					{
						m_IMessage.AddMessage("SM-IILBO-0001", "User does not have the permission to launch this page", "APP", "SessionManager", "5");
						throw new Exception("TSK_APP_ERROR");
					}
				}
				// A false return from this step or the next one aborts with the same marker
				// message.
				if(!smpILBO.PreProcess2())
				{
					throw new Exception("TSK_APP_ERROR");
				}
				if(!smpILBO.PreProcess3())
				{
					throw new Exception("TSK_APP_ERROR");
				}
			}
			catch(Exception e)
			{
				// Every failure path releases the service executor before the exception leaves.
				DisposeServiceExecutor();
				// The marker is rethrown as a new exception carrying only that message, with no
				// diagnostic messages, so callers can recognise it by Message. Other failures get
				// three messages and are wrapped with the original as the inner exception.
				if(e.Message == "TSK_APP_ERROR"){
					throw new Exception("TSK_APP_ERROR");
				}
				m_IMessage.AddMessage("SM-IILBO-0003", "Exception", "SessionManager : InitializeILBO(sCurrentActivityName = \""+sCurrentActivityName+"\", sCurrentILBOCode = \""+sCurrentILBOCode+"\", smpILBO = \" smpILBO + \")", "Callup Support Engineer", "Error");
				m_IMessage.AddMessage("SM-IILBO-0004", e.Message, "SessionManager : InitializeILBO(sCurrentActivityName = \""+sCurrentActivityName+"\", sCurrentILBOCode = \""+sCurrentILBOCode+"\", smpILBO = \" smpILBO + \")", "Callup Support Engineer", "Error");
				m_IMessage.AddMessage("SM-IILBO-0005", "Initialize ILBO Failed", "SessionManager : InitializeILBO(sCurrentActivityName = \""+sCurrentActivityName+"\", sCurrentILBOCode = \""+sCurrentILBOCode+"\", smpILBO = \" smpILBO + \")", "Callup Support Engineer", "Error");
				throw new Exception(e.Message, e);
			}
		}
	}
}
