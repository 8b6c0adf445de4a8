using System;

namespace Norvano.VW.RT.State
{
    /// <summary>What the server sends back for a service call: the reply packet.</summary>
    [Serializable]
    public class VWMsgResponse
    {
        /// <summary>Reply packet (VW-TD) as text; null when it came as bytes.</summary>
        public string OutMTD { get; set; }
    }

    /// <summary>Outcome of a request: the reply, where to go next and the timings of the call.</summary>
    [Serializable]
    public class VWResponseState : VWMsgResponse
    {
        /// <summary>GZip-compressed reply packet of a zipped service; null otherwise.</summary>
        public byte[] OutMTDInBytes { get; set; }
        /// <summary>URL the client goes to next (a launched screen or report).</summary>
        public string TargetURL { get; set; }
        /// <summary>Outcome of the task.</summary>
        public bool Success { get; set; }
        /// <summary>Status the transport layer gave the call.</summary>
        public int ATMAStatus { get; set; }
        public DateTime TransStartTime { get; set; }
        public DateTime TransEndTime { get; set; }
        public long ServiceElapsedTimeinms { get; set; }
        /// <summary>True when the reply came from the reply cache, not the server.</summary>
        public bool DataFromtheCache { get; set; }
    }
}
