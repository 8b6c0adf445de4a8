// Stand-in for a custom-launch plug-in: names the screen to open from the request document's
// <launch component="" activity="" ilbo="" type=""/> element (type: 0 compiled, 1 extension kit,
// 4 metadata screen, as tskstdcustomlaunch reads it).
using System.Xml;
using Norvano.VW.RT.Web.Core;

namespace samplelaunch
{
    public class CustomLaunch : ICustomLaunch
    {
        public ILBODetail SetupCustomLaunch(XmlDocument requestXml)
        {
            XmlElement launch = (XmlElement)requestXml.SelectSingleNode("trqi/launch");
            return new ILBODetail
            {
                ComponentName = launch.GetAttribute("component"),
                ActivityName = launch.GetAttribute("activity"),
                ILBOName = launch.GetAttribute("ilbo"),
                ExtendedActivityType = int.Parse(launch.GetAttribute("type"))
            };
        }
    }
}
