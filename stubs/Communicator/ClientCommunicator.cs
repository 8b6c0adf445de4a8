// Stands for the client library of the application and security server: GetClientCommunicator()
// hands out an in-process stand-in that answers from the data file (StandInData) and runs services
// against its in-memory record store (ServiceStore).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using com.norvano.vw.tp;
using Norvano.VW.RT.AsyncResult;
using Norvano.VW.RT.IClientCommunicator;
using Norvano.VW.RT.Mail;
using Norvano.VW.RT.State;

namespace Norvano.VW.RT.Communicator
{
    public class ClientCommunicator
    {
        /// <summary>A new connection to the (stand-in) server; the caller disposes it.</summary>
        public ICommunicator GetClientCommunicator()
        {
            return new StandInServer();
        }

        private sealed class StandInServer : ICommunicator
        {
            public void ProcessMTDWTR(string inTD, string routerKey, string sessionToken, ref string outTD)
            {
                outTD = Run(inTD, sessionToken);
            }

            public IAsyncResult ProcessMTDWTR(AsyncCallback callback, VWRequestState reqState)
            {
                VWAsyncResult result = new VWAsyncResult(callback, reqState);
                VWResponseState response = new VWResponseState();
                try
                {
                    response.TransStartTime = DateTime.Now;
                    string outTD = Run(reqState.InMTD, reqState.SessionToken);
                    response.TransEndTime = DateTime.Now;
                    response.ServiceElapsedTimeinms = (long)(response.TransEndTime - response.TransStartTime).TotalMilliseconds;
                    response.Success = true;
                    if (reqState.ZippedService)
                        response.OutMTDInBytes = Zip(outTD);
                    else
                        response.OutMTD = outTD;
                }
                catch (Exception e)
                {
                    result.HandleException(e, response);
                    return result;
                }
                result.Complete(response);
                return result;
            }

            public void ProcessMTDWTRWZip(string inTD, string routerKey, string sessionToken, ref byte[] outTD)
            {
                outTD = Zip(Run(inTD, sessionToken));
            }

            public void GetAuthorizedLinks(string sessionToken, string ouId, string langId, string componentName, string activityName, bool needOUList, ref string outTD)
            {
                XElement data = StandInData.Load();
                XElement user = StandInData.SessionUser(data, sessionToken);
                PacketSegment links = new PacketSegment("rvw-subactivity", "1");
                foreach (string name in StandInData.Activities(data, user, ouId).Select(a => StandInData.Attr(a, "name")).Distinct())
                    links.Add("rvw-activityname", name);
                PacketSegment ous = new PacketSegment("rvw_authorized_ou", "2");
                if (needOUList)
                {
                    foreach (XElement ou in data.Elements("ou").Where(o => StandInData.Activities(data, user, StandInData.Attr(o, "id")).Any(a => Is(a, componentName, activityName, null))))
                        ous.Add("rvw_authorized_ou_id", StandInData.Attr(ou, "id"), "rvw_authorized_ou_name", StandInData.Attr(ou, "name"), "rvw_authorized_ou_desc", StandInData.Attr(ou, "desc"));
                }
                outTD = needOUList ? ServiceStore.Reply(links, ous) : ServiceStore.Reply(links);
            }

            public bool AssertUserRoleOUActIlbo(string userName, string roleName, string ouId, string activityName, string ilboName, string langId)
            {
                XElement data = StandInData.Load();
                XElement user = StandInData.User(data, userName);
                if (user == null || !StandInData.HasAccess(user, roleName, ouId))
                    throw new CRVWException(403, string.Format("User '{0}' has no role '{1}' in OU '{2}'.", userName, roleName, ouId));
                return StandInData.RoleActivities(data, roleName).Any(a => Is(a, null, activityName, ilboName));
            }

            public void IsActivityAuthorized(string sessionToken, string ouId, string langId, string componentName, string activityName, ref bool result)
            {
                XElement data = StandInData.Load();
                result = StandInData.Activities(data, StandInData.SessionUser(data, sessionToken), ouId).Any(a => Is(a, componentName, activityName, null));
            }

            public void IsActivityTaskAuthorized(string sessionToken, string ouId, string langId, string componentName, string activityName, string ilboCode, string taskName, ref bool result)
            {
                XElement data = StandInData.Load();
                result = StandInData.Activities(data, StandInData.SessionUser(data, sessionToken), ouId)
                    .Where(a => Is(a, componentName, activityName, ilboCode))
                    .Select(a => StandInData.Attr(a, "tasks").Split(' '))
                    .Any(tasks => tasks.Contains("*") || tasks.Contains(taskName, StringComparer.OrdinalIgnoreCase));
            }

            public void IsILBOGridImpExpAuthorized(string sessionToken, string ouId, string langId, string componentName, string activityName, string ilboCode, string gridName, ref string result)
            {
                XElement data = StandInData.Load();
                char[] flags = "NNN".ToCharArray();
                foreach (XElement activity in StandInData.Activities(data, StandInData.SessionUser(data, sessionToken), ouId).Where(a => Is(a, componentName, activityName, ilboCode)))
                {
                    string granted = StandInData.Attr(activity, "gridflags").ToUpperInvariant();
                    for (int i = 0; i < flags.Length && i < granted.Length; i++)
                        if (granted[i] == 'Y')
                            flags[i] = 'Y';
                }
                result = new string(flags);
            }

            public void AuditActivitySession(string sessionToken, string requestId, string activityName, string eventName, DateTime startTime, DateTime endTime, string taskStatus)
            {
                XElement user = StandInData.SessionUser(StandInData.Load(), sessionToken);
                Trace.TraceInformation("Audit: user={0} request={1} activity={2} event={3} start={4:o} end={5:o} status={6}",
                    StandInData.Attr(user, "name"), requestId, activityName, eventName, startTime, endTime, taskStatus);
            }

            public void GetBPCDetails(string sessionToken, string langId, string bpcName, ref string outTD)
            {
                XElement data = StandInData.Load();
                PacketSegment bpcs = new PacketSegment("rvw-bpc", "1");
                foreach (XElement component in StandInData.Activities(data, StandInData.SessionUser(data, sessionToken), null)
                    .Where(a => bpcName == "$@ALL@$" || StandInData.Same(StandInData.Attr(a, "component"), bpcName))
                    .GroupBy(a => StandInData.Attr(a, "component").ToUpperInvariant()).Select(g => g.First()))
                    bpcs.Add("rvw-bpcname", StandInData.Attr(component, "component"), "rvw-bpcdesc", StandInData.Attr(component, "componentdesc"));
                outTD = ServiceStore.Reply(bpcs);
            }

            public void TimeOut(string sessionToken)
            {
                StandInData.EndSession(sessionToken);
            }

            public string GetSecurityState(VWSecurityStateContext context)
            {
                XElement data = StandInData.Load();
                XElement user = StandInData.SessionUser(data, context.SessionToken);
                if (!StandInData.HasAccess(user, context.Role, context.OU))
                    return string.Empty;
                XElement activity = StandInData.RoleActivities(data, context.Role).FirstOrDefault(a => Is(a, context.ComponentName, context.ActivityName, context.ILBOCode));
                return activity == null ? string.Empty : StandInData.Attr(activity, "state");
            }

            public VWCustomReportAttributes GetCustomReportAttributes(string sessionToken, string ouId, string roleName, string componentName, string activityName, string ilboCode, string taskName, string serviceName)
            {
                XElement data = StandInData.Load();
                StandInData.SessionUser(data, sessionToken);
                XElement report = data.Elements("report").FirstOrDefault(r => Is(r, componentName, null, ilboCode)
                    && StandInData.Same(StandInData.Attr(r, "activity"), activityName) && StandInData.Same(StandInData.Attr(r, "task"), taskName));
                VWCustomReportAttributes attributes = new VWCustomReportAttributes();
                attributes.Items = (report == null ? Enumerable.Empty<XElement>() : report.Elements("item")).Select(i => new VWCustomReportAttribute
                {
                    CustomizationType = StandInData.Attr(i, "type"),
                    CustomizationSubType = StandInData.Attr(i, "subtype"),
                    Name = StandInData.Attr(i, "name"),
                    Value = StandInData.Attr(i, "value")
                }).ToArray();
                return attributes;
            }

            public string UIChangeContext(string sessionToken, string langId, string componentName, string activityName, string ilboCode)
            {
                XElement data = StandInData.Load();
                XElement user = StandInData.SessionUser(data, sessionToken);
                PacketSegment languages = new PacketSegment("rvw-language", "1");
                foreach (XElement language in user.Elements("language"))
                {
                    XElement known = data.Elements("language").FirstOrDefault(l => StandInData.Attr(l, "id") == StandInData.Attr(language, "id"));
                    languages.Add("rvw-langid", StandInData.Attr(language, "id"), "rvw-langdesc", known == null ? string.Empty : StandInData.Attr(known, "desc"));
                }
                PacketSegment roles = new PacketSegment("rvw-role", "2");
                PacketSegment ous = new PacketSegment("rvw-ou", "3");
                foreach (XElement access in user.Elements("access"))
                {
                    string role = StandInData.Attr(access, "role");
                    if (!StandInData.RoleActivities(data, role).Any(a => Is(a, componentName, activityName, ilboCode)))
                        continue;
                    XElement roleElement = data.Elements("role").First(r => StandInData.Same(StandInData.Attr(r, "name"), role));
                    XElement ou = data.Elements("ou").FirstOrDefault(o => StandInData.Attr(o, "id") == StandInData.Attr(access, "ou"));
                    roles.Add("rvw-rolename", role, "rvw-roledesc", StandInData.Attr(roleElement, "desc"));
                    ous.Add("rvw-ouinstid", StandInData.Attr(access, "ou"), "rvw-ouinstname", ou == null ? string.Empty : StandInData.Attr(ou, "name"), "rvw-rolename", role);
                }
                return ServiceStore.Reply(languages, roles, ous);
            }

            public CustomerDeploymentSegment GetDeploymentSegmentationAttributes(string hostName)
            {
                XElement data = StandInData.Load();
                XElement segment = data.Elements("segment").FirstOrDefault(s => StandInData.Same(StandInData.Attr(s, "host"), hostName))
                    ?? data.Elements("segment").FirstOrDefault(s => StandInData.Attr(s, "host") == "*");
                if (segment == null)
                    return null;
                CustomerDeploymentSegment result = new CustomerDeploymentSegment();
                result.Segmentkey = StandInData.Attr(segment, "key");
                return result;
            }

            public void SendMail(string sendMailXml, ref string result)
            {
                new CVWMail().SendMail(sendMailXml, ref result);
            }

            public void Dispose()
            {
            }

            /// <summary>Runs a service for a session the server issued; any other token gets an error reply.</summary>
            private static string Run(string inTD, string sessionToken)
            {
                if (StandInData.SessionUser(sessionToken) == null)
                    return ServiceStore.ErrorReply("The session is not valid or has expired. Please sign in again.", "Security");
                return ServiceStore.Process(inTD);
            }

            private static byte[] Zip(string packet)
            {
                using (MemoryStream output = new MemoryStream())
                {
                    using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(packet);
                        zip.Write(bytes, 0, bytes.Length);
                    }
                    return output.ToArray();
                }
            }

            /// <summary>Whether an element names the component, activity and ilbo; a null argument matches any.</summary>
            private static bool Is(XElement element, string componentName, string activityName, string ilboCode)
            {
                return (componentName == null || StandInData.Same(StandInData.Attr(element, "component"), componentName))
                    && (activityName == null || StandInData.Same(StandInData.Attr(element, "name"), activityName))
                    && (ilboCode == null || StandInData.Same(StandInData.Attr(element, "ilbo"), ilboCode));
            }
        }
    }
}
