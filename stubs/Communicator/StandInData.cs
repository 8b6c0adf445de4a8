// Part of the stand-in for the application and security server: its data file (users, roles, OUs,
// languages, role activities, report attributes, deployment segments, services that fail) and the
// session tokens it has issued.
//
// File (appSettings "StandInServerData", relative to the application base folder; default
// App_Data\StandInServer.xml), root <standinserver>:
//   <segment host="*|hostname" key="..."/>          deployment segment by request host
//   <language id="1" desc="English"/>
//   <ou id="1" name="..." desc="..."/>
//   <role name="..." desc="..."><activity component="" componentdesc="" name="" desc="" ilbo="" type="2"
//         seq="1" tasks="t1 t2|*" gridflags="YYN" state=""/>...</role>   (one element per activity and ilbo)
//   <user name="" password="" email="" mobile="" secretkey="BASE32" communicationtype="EMAIL|SMS|BOTH"
//         communicationmode="1|3" timetolive="30" keylength="6"><access role="" ou=""/>...<language id=""/>...</user>
//   <report component="" activity="" ilbo="" task=""><item type="" subtype="" name="" value=""/>...</report>
//   <failservice component="" service="" message=""/>  a service that always answers with this error
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using com.norvano.vw.tp;

namespace Norvano.VW.RT.Communicator
{
    internal static class StandInData
    {
        private static readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();

        /// <summary>The data file, read afresh on every call so edits apply at once.</summary>
        public static XElement Load()
        {
            string path = ConfigurationManager.AppSettings["StandInServerData"];
            if (string.IsNullOrEmpty(path))
                path = "App_Data\\StandInServer.xml";
            if (!Path.IsPathRooted(path))
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            return XDocument.Load(path).Root;
        }

        public static string Attr(XElement element, string name)
        {
            return (string)element.Attribute(name) ?? string.Empty;
        }

        public static XElement User(XElement data, string userName)
        {
            return data.Elements("user").FirstOrDefault(u => string.Equals(Attr(u, "name"), userName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The activity elements of the user's roles in an OU (every OU when ou is null).</summary>
        public static IEnumerable<XElement> Activities(XElement data, XElement user, string ou)
        {
            return from access in user.Elements("access")
                   where ou == null || Attr(access, "ou") == ou
                   from activity in RoleActivities(data, Attr(access, "role"))
                   select activity;
        }

        /// <summary>Whether the user has the role in the OU.</summary>
        public static bool HasAccess(XElement user, string roleName, string ou)
        {
            return user.Elements("access").Any(a => Same(Attr(a, "role"), roleName) && Attr(a, "ou") == ou);
        }

        /// <summary>The activity elements of a role.</summary>
        public static IEnumerable<XElement> RoleActivities(XElement data, string roleName)
        {
            return data.Elements("role").Where(r => Same(Attr(r, "name"), roleName)).Elements("activity");
        }

        public static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public static string NewSession(string userName)
        {
            byte[] bytes = new byte[18];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            string token = Convert.ToBase64String(bytes);
            lock (Sessions)
                Sessions[token] = userName;
            return token;
        }

        public static void EndSession(string token)
        {
            lock (Sessions)
                Sessions.Remove(token ?? string.Empty);
        }

        /// <summary>The user of a token issued and not yet timed out, else null.</summary>
        public static string SessionUser(string token)
        {
            string user;
            lock (Sessions)
                return Sessions.TryGetValue(token ?? string.Empty, out user) ? user : null;
        }

        /// <summary>The user element of a valid session token; an unknown token throws CRVWException.</summary>
        public static XElement SessionUser(XElement data, string token)
        {
            XElement user = User(data, SessionUser(token) ?? string.Empty);
            if (user == null)
                throw new CRVWException(401, "The session is not valid or has expired. Please sign in again.");
            return user;
        }
    }
}
