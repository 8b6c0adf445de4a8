/*
 * Turns a request XmlDocument into an ILBODetail giving component, activity and ILBO names and an
 * integer extended activity type.
 */
using System;
using System.Xml;

namespace Norvano.VW.RT.Web.Core
{
    public interface ICustomLaunch
    {
        ILBODetail SetupCustomLaunch(XmlDocument requestXml);
    }

    public struct ILBODetail
    {
        public String ComponentName;
        public String ActivityName;
        public String ILBOName;
        public int ExtendedActivityType;
    }
}
