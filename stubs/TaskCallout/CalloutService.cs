// Stands for the task callout host: a callout is run like a service of the stand-in application
// server (same record store), so it answers with the records it is sent.
using Norvano.VW.RT.Communicator;

namespace Norvano.VW.RT.Web.TaskCallout
{
    public class CalloutService
    {
        /// <summary>Runs the callout request packet <paramref name="inTD"/>; outTD is the reply packet.</summary>
        public void ProcessCallout(string componentName, string calloutName, string inTD, out string outTD)
        {
            outTD = ServiceStore.Process(inTD);
        }
    }
}
