/*
 * Immutable request for one screen's security state: the login (session token, role, OU, language)
 * and the screen (component, activity, ILBO code). The constructor stores each argument unchecked,
 * and the private setters keep the values fixed afterward.
 */
using System;

namespace Norvano.VW.RT.State
{
    /// <summary>Who asks for the security state of which screen.</summary>
    [Serializable]
    public class VWSecurityStateContext
    {
        /// <summary>
        /// All seven parameters are strings, with the login values first and the screen values
        /// after, so swapped arguments still compile.
        /// </summary>
        public VWSecurityStateContext(string sessionToken, string role, string ou, string languageId, string componentName, string activityName, string ilboCode)
        {
            SessionToken = sessionToken;
            Role = role;
            OU = ou;
            LanguageId = languageId;
            ComponentName = componentName;
            ActivityName = activityName;
            ILBOCode = ilboCode;
        }

        public string SessionToken { get; private set; }
        public string Role { get; private set; }
        public string OU { get; private set; }
        public string LanguageId { get; private set; }
        public string ComponentName { get; private set; }
        public string ActivityName { get; private set; }
        public string ILBOCode { get; private set; }
    }
}
