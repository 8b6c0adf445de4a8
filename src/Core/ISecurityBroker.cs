/*
 * Answers security questions for a session and user. It loads security info for a component,
 * activity and OU, asserts a user, role, OU, language, activity and ILBO combination, and checks
 * activity and task authorization. It also checks grid import/export rights, which returns a
 * string rather than a bool. Other members audit activity events with start and end times, report
 * a session timeout by token, and return security state, BPC details, custom report attributes and
 * the result of a UI context change.
 */
using System;
using Norvano.VW.RT.State;
using Norvano.VW.RT.Web.Core;

namespace Norvano.VW.RT.Web.Core
{
    public interface ISecurityBroker
    {
        void GetSecurityInfo(string sSessionToken, String sComponentName, String sActivityName, String sOUId, bool bNeedOUList);
        bool AssertUserRoleOUActIlbo(String userName, String roleName, String ouId, String langId, String activityName, String ilboName);
        bool IsActivityAuthorized(String sComponentName, String sActivityName, String szOUID);
        bool IsActivityTaskAuthorized(String sComponentName, String sActivityName, String szOUID, String sILBOCode, String sTaskName);
        void AuditActivitySession(String sActivityName, String sEventName, DateTime dtStartTime, DateTime dtEndTime, String sTskStatus);
        String IsILBOGridImpExpAuthorized(string sComponentName, string sActivityName, string sILBOCode, string sOUID, string sGridName);
        string GetBPCDetails(string bpcName);
        void TimeOut(string sessionToken);

        string GetSecurityState(VWSecurityStateContext secStateCtxt);

        VWCustomReportAttributes GetCustomReportAttributes(string sessionToken, string ouinstanceId, string roleName, string componentName, string activityName, string ilboCode, string taskName, string serviceName);

        string UIChangeContext(string sessionToken, string langId, string componentName, string activityName, string ilboCode);
    }
}
