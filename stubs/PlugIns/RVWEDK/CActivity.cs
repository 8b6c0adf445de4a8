// Stand-in for the extension kit's activity (RVWEDK.CActivity): gives out the screens of one
// extension-kit activity. The program creates it by name and names its component through
// SetLaunchContext; the broker (EDKBroker.cs) does the same.
using System;
using System.Collections.Generic;
using Norvano.VW.RT.Web.Core;

namespace RVWEDK
{
    [Serializable]
    public class CActivity : IActivity
    {
        private readonly Dictionary<string, object> _context = new Dictionary<string, object>();
        private readonly Dictionary<string, IILBO> _screens = new Dictionary<string, IILBO>();
        private string _componentName, _activityName;

        public void SetLaunchContext(string componentName, string activityName)
        {
            _componentName = componentName;
            _activityName = activityName;
        }

        public IILBO GetILBO(string ilboCode)
        {
            return _screens[ilboCode] = new EDKScreen(_componentName, _activityName, ilboCode);
        }

        public void DisposeILBO(string ilboCode)
        {
            if (!_screens.Remove(ilboCode))
                throw new Exception("RVWEDK: no open screen " + ilboCode);
        }

        public void SetContextValue(string contextName, object contextValue)
        {
            _context[contextName] = contextValue;
        }

        public object GetContextValue(string contextName)
        {
            object value;
            return _context.TryGetValue(contextName, out value) ? value : null;
        }
    }
}
