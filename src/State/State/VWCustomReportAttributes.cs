using System;

namespace Norvano.VW.RT.State
{
    /// <summary>Customisation items of a report (report type, launcher and its details).</summary>
    [Serializable]
    public class VWCustomReportAttributes
    {
        public VWCustomReportAttribute[] Items { get; set; } = new VWCustomReportAttribute[0];
    }

    /// <summary>One customisation item, e.g. type "report_launcher", value "default".</summary>
    [Serializable]
    public class VWCustomReportAttribute
    {
        public string CustomizationType { get; set; }
        public string CustomizationSubType { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
