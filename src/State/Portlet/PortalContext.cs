/*
 * Immutable portal login context holding the organisation unit, language, user, role and session
 * token; only the constructor sets these values, and the private setters keep them fixed
 * afterward.
 */
using System;

namespace Norvano.VW.RT.Portlet
{
    /// <summary>The signed-in user's context as a portal sees it.</summary>
    [Serializable]
    public class PortalContext
    {
        /// <summary>
        /// Each argument is stored as given, with no null or empty check.
        /// </summary>
        public PortalContext(string ou, string languageId, string user, string role, string sessionToken)
        {
            OU = ou;
            LanguageId = languageId;
            User = user;
            Role = role;
            SessionToken = sessionToken;
        }

        public string OU { get; private set; }
        public string LanguageId { get; private set; }
        public string User { get; private set; }
        public string Role { get; private set; }
        public string SessionToken { get; private set; }
    }
}
