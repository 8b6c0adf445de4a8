namespace com.norvano.vw.tp
{
    /// <summary>
    /// Receives the parts of a reply packet while Cxmlta parses it, in document order:
    /// the context values, then each segment's records field by field, and the error records.
    /// </summary>
    public interface Idochandler
    {
        /// <summary>One context value (e.g. txnoutcome).</summary>
        void GetContext(string sContextName, string sContextValue);
        /// <summary>After the last context value.</summary>
        void EndContext();
        /// <summary>Start of a segment (also of the errordetails segment) with its record count.</summary>
        void GetSegment(string sSegmentName, string sSequenceNumber, long lRecordCount);
        /// <summary>One data item of record lRecordInst (from 1) of a segment.</summary>
        void GetFieldValue(string sSegmentName, string sSequenceNumber, string sFieldName, string sFieldValue, long lRecordInst);
        /// <summary>End of a data segment.</summary>
        void EndSegment(string sSegmentName);
        /// <summary>One field of error record lRecordInst (from 1).</summary>
        void GetErrorDetails(long lRecordInst, string sFieldName, string sFieldValue);
        /// <summary>End of the errordetails segment.</summary>
        void EndErrorDetails();
    }
}
