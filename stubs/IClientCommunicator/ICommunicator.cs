// Stands for the client library interface of the application and security server (the members the
// runtime calls). The implementation here is the in-process stand-in from ClientCommunicator.
using System;
using Norvano.VW.RT.State;

namespace Norvano.VW.RT.IClientCommunicator
{
    public interface ICommunicator : IDisposable
    {
        /// <summary>Runs a service request packet and returns the reply packet in outTD.</summary>
        void ProcessMTDWTR(string inTD, string routerKey, string sessionToken, ref string outTD);

        /// <summary>Runs reqState.InMTD; the result is a VWAsyncResult completed with a VWResponseState.</summary>
        IAsyncResult ProcessMTDWTR(AsyncCallback callback, VWRequestState reqState);

        /// <summary>As ProcessMTDWTR; the reply is the GZip of the UTF-8 reply packet.</summary>
        void ProcessMTDWTRWZip(string inTD, string routerKey, string sessionToken, ref byte[] outTD);

        /// <summary>Reply packet: rvw-subactivity (rvw-activityname) and, if asked, rvw_authorized_ou.</summary>
        void GetAuthorizedLinks(string sessionToken, string ouId, string langId, string componentName, string activityName, bool needOUList, ref string outTD);

        /// <summary>True when the user's role in the OU may use the activity and ilbo; a role/OU the user lacks throws.</summary>
        bool AssertUserRoleOUActIlbo(string userName, string roleName, string ouId, string activityName, string ilboName, string langId);

        void IsActivityAuthorized(string sessionToken, string ouId, string langId, string componentName, string activityName, ref bool result);

        void IsActivityTaskAuthorized(string sessionToken, string ouId, string langId, string componentName, string activityName, string ilboCode, string taskName, ref bool result);

        /// <summary>Three characters Y/N: export, import, view all.</summary>
        void IsILBOGridImpExpAuthorized(string sessionToken, string ouId, string langId, string componentName, string activityName, string ilboCode, string gridName, ref string result);

        void AuditActivitySession(string sessionToken, string requestId, string activityName, string eventName, DateTime startTime, DateTime endTime, string taskStatus);

        /// <summary>Reply packet listing the components (BPCs) of the user; "$@ALL@$" asks for all.</summary>
        void GetBPCDetails(string sessionToken, string langId, string bpcName, ref string outTD);

        /// <summary>Ends the session of the token.</summary>
        void TimeOut(string sessionToken);

        /// <summary>The state id set for the role on the screen, or empty.</summary>
        string GetSecurityState(VWSecurityStateContext context);

        VWCustomReportAttributes GetCustomReportAttributes(string sessionToken, string ouId, string roleName, string componentName, string activityName, string ilboCode, string taskName, string serviceName);

        /// <summary>Reply packet with the user's rvw-language, rvw-role and rvw-ou records.</summary>
        string UIChangeContext(string sessionToken, string langId, string componentName, string activityName, string ilboCode);

        /// <summary>The deployment segment for a host name, or null.</summary>
        CustomerDeploymentSegment GetDeploymentSegmentationAttributes(string hostName);

        /// <summary>Sends a &lt;servicemail&gt; request.</summary>
        void SendMail(string sendMailXml, ref string result);
    }
}
