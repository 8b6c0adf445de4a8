/*
 * Holds a user's permitted components and activities, BPC entries and favorite activities as
 * indexed lists. Entries are added through AddPermittedActivity, AddBPC and the
 * AddFavoriteActivity methods, counted by GetNum methods and read one at a time at an Int64 index
 * through out parameters. Clear methods empty them. Activities are counted and read per component
 * name. GetSecurityState returns a string for a component, activity, ILBO, role and OU.
 */
using System;
using Norvano.VW.RT.State;

namespace Norvano.VW.RT.Web.Core
{
    public interface ISecurity
	{
        /// <summary>
        /// The component name and description arrive with each activity; no member here adds a
        /// component on its own.
        /// </summary>
        void AddPermittedActivity(String sComponentName, String sComponentDesc, String sActivityname, Int64 lActivitySeqNo,
            String sActivityDesc, String sStartILBOCode, int extendedActivityType);

        Int64 GetNumPermittedComponents();

        void GetPermittedComponent(Int64 lComponentIndex, out String sComponentName, out String sComponentDesc);

        /// <summary>
        /// The count is per component name, and GetPermittedActivity takes the same component name
        /// together with the index it reads.
        /// </summary>
        Int64 GetNumPermittedActivities(String sComponentName);

        void GetPermittedActivity(String sComponentName, Int64 lActivityIndex, out String sActivityName,
                                    out Int64 lActivitySeqNo, out String sActivityDesc, out String sStartILBOCode,
                                    out int extendedActivityType);
        void ClearActivityList(String sComponentName);

        void ClearComponentList();

        void AddBPC(String sBPCName, String sBPCDesc, String sBPCType);

        Int64 GetNumBPCs();

        void GetBPC(Int64 lBPCIndex, out String sBPCName, out String sBPCDesc, out String sBPCType);

        void ClearBPCs();

        void AddFavoriteActivity(String sComponentName, String sComponentDesc, String sActivityname,
                                String sActivityDesc, String sStartILBOCode, int extendedActivityType);

        Int64 GetNumFavoriteActivities();

        void GetFavoriteActivity(Int64 lFavoriteIndex, out String sComponentName, out String sComponentDesc,
                                out String sActivityName, out String sActivityDesc, out String sStartILBOCode, out int extendedActivityType);

        void ClearFavoriteActivities();

        /// <summary>
        /// The Ex form returns four more strings than GetFavoriteActivity: a recent-activity
        /// marker, an OU id, a role name and a language id; AddFavoriteActivityEx takes the same
        /// four.
        /// </summary>
        void GetFavoriteActivityEx(Int64 lFavoriteIndex, out String sComponentName, out String sComponentDesc,
                                out String sActivityName, out String sActivityDesc, out String sStartILBOCode,
                                out int extendedActivityType, out string sIsRecentActivity, out string sOUID, 
                                out string sRoleName, out string sLangId);

        void AddFavoriteActivityEx(String sComponentName, String sComponentDesc, String sActivityname,
                                String sActivityDesc, String sStartILBOCode, int extendedActivityType,
            string sRecentActivity, string sOUInstance, string sRoleName, string sLangId);

        /// <summary>
        /// Returns all BPC information as one string through an out parameter, unlike GetBPC, which
        /// reads a single entry by index.
        /// </summary>
        void GetAllBPCInfo(out string sBPCList);

        void ClearAllBPCInfo();

        /// <summary>
        /// The Try members take the same out parameters as GetPermittedActivity,
        /// GetFavoriteActivityEx and GetPermittedComponent, and also return a bool.
        /// </summary>
        bool TryGetPermittedActivity(String sComponentName, Int64 lActivityIndex, out String sActivityName,
            out Int64 lActivitySeqNo, out String sActivityDesc, out String sStartILBOCode, out int extendedActivityType);

        bool TryGetFavoriteActivityEx(Int64 lFavoriteIndex, out String sComponentName, out String sComponentDesc,
            out String sActivityName, out String sActivityDesc, out String sStartILBOCode,
            out int extendedActivityType, out string sIsRecentActivity, out string sOUID, 
            out string sRoleName, out string sLangId);

        bool TryGetPermittedComponent(Int64 lComponentIndex, out String sComponentName, out String sComponentDesc);

        string GetSecurityState(string componentName, string activityName, string ilboName, string roleName, string ouId);
    }
}
