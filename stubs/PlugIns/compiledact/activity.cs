// Stand-in for a compiled activity: the program loads the assembly named after the activity
// (compiledact) and creates its "compiledact.activity" type, which gives out the activity's
// screens by code.
using System;
using System.Collections.Generic;
using Norvano.VW.RT.Web.Core;

namespace compiledact
{
    [Serializable]
    public class activity : IActivity
    {
        private readonly Dictionary<string, object> _context = new Dictionary<string, object>();
        private readonly Dictionary<string, IILBO> _screens = new Dictionary<string, IILBO>();

        public IILBO GetILBO(string ilboCode)
        {
            if (ilboCode != "compiledilbo")
                throw new Exception("compiledact: no screen " + ilboCode);
            return _screens[ilboCode] = new compiledilbo();
        }

        public void DisposeILBO(string ilboCode)
        {
            if (!_screens.Remove(ilboCode))
                throw new Exception("compiledact: no open screen " + ilboCode);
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
