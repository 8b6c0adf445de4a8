using System;using System.Collections.Generic;using System.Linq;

namespace Norvano.VW.RT.Web.Core
{
    /// <summary>
    /// An activity gives out screen objects by code and holds context values.
    /// </summary>
    public interface IActivity : IContext
    {
        IILBO GetILBO(string sILBOCode);
        void DisposeILBO(string sILBOCode);
    }

    //<summary>
    //The IActivityEx interface is the interface between the application logic in the process
    //space and the RT runtime. The RT runtime creates an object of type IActivity as a result
    //of BeginLaunchScreenObject/LaunchScreenObject call. This object can be obtained using the GetScreenObject method.
    //</summary>
    public interface IActivityEx : IActivity
    {
        /// <summary>
        /// The Ex forms add an index, so one code can have more than one live screen object.
        /// </summary>
        IILBO GetILBOEx(string sILBOCode, long lILBOIndex);
        void DisposeILBOEx(string sILBOCode,long lILBOIndex);
    }

}
