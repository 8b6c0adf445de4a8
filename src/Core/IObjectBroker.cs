/*
 * Hands out screen objects as IILBO, keyed either by activity and ILBO code or by component,
 * activity, ILBO and extended activity type, and disposes or rearranges them. The held screen
 * objects are counted and described by Int64 index through out parameters.
 */
using System;


namespace Norvano.VW.RT.Web.Core
{
    /// Description:  Defines the methods exposed by the Object Broker.
    public interface IObjectBroker
    {
        IILBO GetScreenObject(String sActivityName, String sILBOCode);
        IILBO GetScreenObject(string componentName, string activityName,
            string ilboCode, int extendedActivityType);
        String DisposeScreenObject(String sActivityName, String sILBOCode);		
        void Rearrange(String sActivityName, String sILBOCode);
        void ResetObjectBroker();
        Int64 GetNumScreenObjects();
        void GetScreenObjInfo(Int64 lScreenObjectIndex, 
                out String sComponentName, out String sComponentDesc, 
                out String sActiviyName, out String sActivityDesc,
                out String sILBOCode, out String sILBODesc);

        /// <summary>
        /// Takes the parent activity and ILBO besides the child's, as IEDKBroker.SetLaunchContext
        /// and IScreenObjectLauncher.LaunchEDKScreenObject also do.
        /// </summary>
        IILBO GetEDKScreenObject(String sActivityName, String sILBOCode,
                        String bsParentActivityName, String bsParentILBOCode);
    }
}
