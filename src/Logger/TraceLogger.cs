namespace Norvano.VW.RT.Web.Logger
{
    #region Using Directives

    using System;
    using System.Diagnostics;

    #endregion

    /// <summary>
    /// The runtime's trace writer. Each part of the runtime traces under its own switch; the switch
    /// levels come from the configuration's system.diagnostics/switches section (0 off, 1 error,
    /// 2 warning, 3 info, 4 verbose). Writing never throws: a failing listener is ignored.
    /// </summary>
    public static class TraceLogger
    {
        public static readonly TraceSwitch ILActSwitch = new TraceSwitch("ILActSwitch", "Screen (ILBO) and activity");
        public static readonly TraceSwitch ILWMSwitch = new TraceSwitch("ILWMSwitch", "Window model");
        public static readonly TraceSwitch ILSESwitch = new TraceSwitch("ILSESwitch", "Service executor");
        public static readonly TraceSwitch ILEditSwitch = new TraceSwitch("ILEditSwitch", "Edit control");
        public static readonly TraceSwitch ILComboSwitch = new TraceSwitch("ILComboSwitch", "Combo control");
        public static readonly TraceSwitch ILCheckSwitch = new TraceSwitch("ILCheckSwitch", "Check control");
        public static readonly TraceSwitch ILGroupSwitch = new TraceSwitch("ILGroupSwitch", "Group control");
        public static readonly TraceSwitch ILListEditSwitch = new TraceSwitch("ILListEditSwitch", "List edit control");
        public static readonly TraceSwitch ILSliderSwitch = new TraceSwitch("ILSliderSwitch", "Slider control");
        public static readonly TraceSwitch ILMLSwitch = new TraceSwitch("ILMLSwitch", "Grid controls");
        public static readonly TraceSwitch ILDataModelSwitch = new TraceSwitch("ILDataModelSwitch", "Control data models");

        /// <summary>Writes a verbose trace line when the switch is at Verbose.</summary>
        public static void Write(TraceSwitch traceSwitch, string category, string message)
        {
            WriteAt(traceSwitch, TraceLevel.Verbose, category, message);
        }

        /// <summary>Writes an information trace line when the switch is at Info or above.</summary>
        public static void WriteInfo(TraceSwitch traceSwitch, string category, string message)
        {
            WriteAt(traceSwitch, TraceLevel.Info, category, message);
        }

        /// <summary>Writes an error trace line when the switch is at Error or above.</summary>
        public static void WriteError(TraceSwitch traceSwitch, string category, string message)
        {
            WriteAt(traceSwitch, TraceLevel.Error, category, message);
        }

        private static void WriteAt(TraceSwitch traceSwitch, TraceLevel level, string category, string message)
        {
            try
            {
                if (traceSwitch != null && traceSwitch.Level >= level)
                    Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message), category);
            }
            catch
            {
                // tracing must never break the request that traces
            }
        }
    }
}
