/*
 * Launches a screen object from activity and ILBO codes plus the parent activity, parent ILBO and
 * control, returning a string; BeginLaunchScreenObject and EndLaunchScreenObject form the
 * asynchronous pair driven by a VWRequestState.
 */
using System;

namespace Norvano.VW.RT.Web.Core
{
    public interface IScreenObjectLauncher
    {
        String LaunchScreenObject(String sActivityName, String sILBOCode,
                String sParentActivityName, String sParentILBOCode, String sControlID);
        String LaunchEDKScreenObject(String bsChildActivityName, String bsChildILBOCode,
                        String bsParentActivityName, String bsParentILBOCode, String bsParentControl);
        IAsyncResult BeginLaunchScreenObject(AsyncCallback cb, Norvano.VW.RT.State.VWRequestState reqState);
        String EndLaunchScreenObject(IAsyncResult ar);
    }
}
