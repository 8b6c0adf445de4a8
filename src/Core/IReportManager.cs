/*
 * Gets, sets and clears untyped report context values by name.
 */
using System;


namespace Norvano.VW.RT.Web.Core
{

    public interface IReportManager
    {
        object GetRPTContextValue(string sContextName);
        void SetRPTContextValue(string sContextName, Object ContextValue);
        void ClearRPTContextValue(string sContextName);
    }
}
