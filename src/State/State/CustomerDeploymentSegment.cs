using System;

namespace Norvano.VW.RT.State
{
    /// <summary>Deployment segment a customer's host name belongs to (kept in the session).</summary>
    [Serializable]
    public class CustomerDeploymentSegment
    {
        /// <summary>Key of the segment, sent with every service call.</summary>
        public string Segmentkey { get; set; }
    }
}
