// Stand-in for a compiled screen of the compiled activity: a CILBO whose controls, tasks and
// services come from its metadata file,
// iEDK\<segment>\SAMPLEPLUGIN\Web\compiledact_compiledilbo.xml.
using System;
using Norvano.VW.RT.Web.Core;

namespace compiledact
{
    [Serializable]
    public class compiledilbo : CILBO
    {
        public compiledilbo()
        {
            LoadILBODefinition("SAMPLEPLUGIN", "compiledact", "compiledilbo");
            SetContextValue("ICT_COMPONENTNAME", "SAMPLEPLUGIN");
            SetContextValue("ICT_ACTIVITYNAME", "compiledact");
            SetContextValue("ICT_ILBOCODE", "compiledilbo");
            AddViewInfo();
            InitializeTabControls();
            InitializeLayoutControls();
            InitializeControls();
        }
    }
}
