// Stand-in for the extension kit's broker (RVWEDK.EDKBroker): makes the activity for an
// extension-kit activity name, finding its component among the signed-in user's permitted
// activities, and hands it the screen it is launched from.
using System;
using System.Web;
using Norvano.VW.RT.Web.Core;

namespace RVWEDK
{
    [Serializable]
    public class EDKBroker : IEDKBroker
    {
        private string _parentActivity, _parentILBO;

        public void SetLaunchContext(string parentActivity, string parentILBO)
        {
            _parentActivity = parentActivity;
            _parentILBO = parentILBO;
        }

        public IActivity GetActivity(string activityName)
        {
            ISecurity security = ((ISessionManager)HttpContext.Current.Session["SessionManager"]).GetSecurityObject();
            string component, componentDesc, activity, activityDesc, ilbo;
            long seqNo;
            int type;
            for (long c = 1; c <= security.GetNumPermittedComponents(); c++)
            {
                security.GetPermittedComponent(c, out component, out componentDesc);
                for (long a = 1; a <= security.GetNumPermittedActivities(component); a++)
                {
                    security.GetPermittedActivity(component, a, out activity, out seqNo, out activityDesc, out ilbo, out type);
                    if (activity != activityName)
                        continue;
                    CActivity result = new CActivity();
                    result.SetLaunchContext(component, activityName);
                    result.SetContextValue("ICT_PARENTACTIVITY", _parentActivity);
                    result.SetContextValue("ICT_PARENTILBO", _parentILBO);
                    return result;
                }
            }
            throw new Exception("RVWEDK: activity not permitted: " + activityName);
        }
    }
}
