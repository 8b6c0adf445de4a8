using System;

namespace Norvano.VW.RT.State
{
    /// <summary>
    /// What a service call hands to the communicator: the service, the request packet and the
    /// login context the service runs under.
    /// </summary>
    [Serializable]
    public class VWMsgRequest
    {
        /// <summary>Service to run.</summary>
        public string ServiceName { get; set; }
        /// <summary>Component that owns the service (at first the component of the request).</summary>
        public string ComponentName { get; set; }
        /// <summary>Role the service runs under.</summary>
        public string Role { get; set; }
        /// <summary>Organisation unit the service runs under.</summary>
        public string OU { get; set; }
        /// <summary>Session token of the login.</summary>
        public string SessionToken { get; set; }
        /// <summary>Login user.</summary>
        public string UserName { get; set; }
        /// <summary>Login language id.</summary>
        public string LangId { get; set; }
        /// <summary>Deployment segmentation key.</summary>
        public string SegmentationKey { get; set; }
        /// <summary>The request packet (VW-TD).</summary>
        public string InMTD { get; set; }
        /// <summary>True for a service defined at run time rather than a base artifact.</summary>
        public bool IsDynService { get; set; }
        /// <summary>Transaction scope of the service.</summary>
        public int TransactionScope { get; set; }
        /// <summary>True when the reply travels GZip-compressed.</summary>
        public bool ZippedService { get; set; }
        /// <summary>True for a reporting service.</summary>
        public bool ReportingService { get; set; }
        /// <summary>True when the screen is an extended one.</summary>
        public bool IsEDKService { get; set; }
        /// <summary>"IEDK" for an iEDK screen, else the configured EDK version.</summary>
        public string EDKVersion { get; set; }
    }
}
