/*
 * Sets a parent activity and ILBO as launch context, and looks up activities by name.
 */
using System;

namespace Norvano.VW.RT.Web.Core
{
    public interface IEDKBroker
    {
        void SetLaunchContext(String ParentActivity, string ParentILBO);
        IActivity GetActivity(String ActivityName);
    }
}
