// Stands for the sign-in of the security server: checks a user's password against the stand-in
// server's data file and issues the session token that the stand-in server then accepts.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Norvano.VW.RT.Communicator
{
    /// <summary>An activity the signed-in user may start (the arguments of ISecurity.AddPermittedActivity).</summary>
    public class PermittedActivity
    {
        public string ComponentName;
        public string ComponentDesc;
        public string ActivityName;
        public long SequenceNo;
        public string ActivityDesc;
        public string StartILBOCode;
        public int ExtendedActivityType;
    }

    /// <summary>The answer to a sign-in; when Authenticated is false only Message is set.</summary>
    public class SignOnResult
    {
        public bool Authenticated;
        public string Message;
        public string SessionToken;
        public string UserName;
        public string Role;
        public string RoleDesc;
        public string OU;
        public string OUName;
        public string Language;
        public string EmailId;
        /// <summary>The default role's activities in the default OU, grouped by component.</summary>
        public List<PermittedActivity> Activities = new List<PermittedActivity>();
        /// <summary>Second-factor data under the keys SCT_2FACOLLECTION uses: CommunicationMode, SecretKey,
        /// TimetoLive, KeyLength, EmailId, MobileNo, CommunicationType.</summary>
        public Dictionary<string, string> SecondFactor = new Dictionary<string, string>();
    }

    public class SignOnService
    {
        /// <summary>
        /// Checks the password; on success issues a session token and returns the user's first
        /// access (role and OU), first language, permitted activities and second-factor data.
        /// </summary>
        public SignOnResult Authenticate(string userName, string password)
        {
            XElement data = StandInData.Load();
            XElement user = StandInData.User(data, userName);
            SignOnResult result = new SignOnResult();
            if (user == null || StandInData.Attr(user, "password") != (password ?? string.Empty))
            {
                result.Message = "The user name or password is incorrect.";
                return result;
            }
            XElement access = user.Elements("access").FirstOrDefault();
            if (access == null)
            {
                result.Message = "The user has no role.";
                return result;
            }
            result.Authenticated = true;
            result.UserName = StandInData.Attr(user, "name");
            result.Role = StandInData.Attr(access, "role");
            result.RoleDesc = data.Elements("role").Where(r => StandInData.Same(StandInData.Attr(r, "name"), result.Role)).Select(r => StandInData.Attr(r, "desc")).FirstOrDefault();
            result.OU = StandInData.Attr(access, "ou");
            result.OUName = data.Elements("ou").Where(o => StandInData.Attr(o, "id") == result.OU).Select(o => StandInData.Attr(o, "name")).FirstOrDefault();
            result.Language = user.Elements("language").Select(l => StandInData.Attr(l, "id")).FirstOrDefault();
            result.EmailId = StandInData.Attr(user, "email");
            foreach (XElement activity in StandInData.RoleActivities(data, result.Role)
                .GroupBy(a => StandInData.Attr(a, "component").ToUpperInvariant() + "\n" + StandInData.Attr(a, "name").ToUpperInvariant()).Select(g => g.First())
                .OrderBy(a => StandInData.Attr(a, "component").ToUpperInvariant()))
            {
                int type;
                result.Activities.Add(new PermittedActivity
                {
                    ComponentName = StandInData.Attr(activity, "component"),
                    ComponentDesc = StandInData.Attr(activity, "componentdesc"),
                    ActivityName = StandInData.Attr(activity, "name"),
                    SequenceNo = result.Activities.Count + 1,
                    ActivityDesc = StandInData.Attr(activity, "desc"),
                    StartILBOCode = StandInData.Attr(activity, "ilbo"),
                    ExtendedActivityType = int.TryParse(StandInData.Attr(activity, "type"), out type) ? type : 2
                });
            }
            result.SecondFactor["CommunicationMode"] = StandInData.Attr(user, "communicationmode");
            result.SecondFactor["SecretKey"] = StandInData.Attr(user, "secretkey");
            result.SecondFactor["TimetoLive"] = StandInData.Attr(user, "timetolive");
            result.SecondFactor["KeyLength"] = StandInData.Attr(user, "keylength");
            result.SecondFactor["EmailId"] = result.EmailId;
            result.SecondFactor["MobileNo"] = StandInData.Attr(user, "mobile");
            result.SecondFactor["CommunicationType"] = StandInData.Attr(user, "communicationtype");
            result.SessionToken = StandInData.NewSession(result.UserName);
            return result;
        }
    }
}
