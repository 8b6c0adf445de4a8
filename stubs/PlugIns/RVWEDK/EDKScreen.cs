// Stand-in for a screen designed with the extension kit (RVWEDK): a CILBO built from the screen's
// metadata file, iEDK\<segment>\<component>\Web\<activity>_<ilbo>.xml under the site.
using System;
using Norvano.VW.RT.Web.Core;

namespace RVWEDK
{
    [Serializable]
    public class EDKScreen : CILBO
    {
        public EDKScreen(string componentName, string activityName, string ilboCode)
        {
            if (!LoadILBODefinition(componentName, activityName, ilboCode))
                throw new Exception(string.Format("RVWEDK: no screen {0}/{1}/{2}", componentName, activityName, ilboCode));
            SetContextValue("ICT_COMPONENTNAME", componentName);
            SetContextValue("ICT_ACTIVITYNAME", activityName);
            SetContextValue("ICT_ILBOCODE", ilboCode);
            AddViewInfo();
            InitializeTabControls();
            InitializeLayoutControls();
            InitializeControls();
        }
    }
}
