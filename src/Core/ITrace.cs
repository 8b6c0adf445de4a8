/*
 * Controls tracing: turning it on or off, creating a trace for a user and task, reading its level
 * and flag, recording operation timings and handling a trace document string.
 */
using System;

namespace Norvano.VW.RT.Web.Core
{
    public interface ITrace
    {
        void Trace(Boolean bTraceON);
        void CreateTraceObject(String bsUser, String bsTask);
        Int64 GetTraceLevel();
        void RecordTiming(String bsOperation, Int64 bsTime);
        String GetTraceFlag();
        String GetTraceDocument();
        void SetTraceDocument(String bsTraceDoc);
        void SaveTraceDocument();
    }
}
