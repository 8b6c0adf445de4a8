using System;

namespace com.norvano.vw.tp
{
    /// <summary>An error reported by the application or security server, with its code.</summary>
    [Serializable]
    public class CRVWException : Exception
    {
        private readonly long _errorCode = -1;

        public CRVWException(string message)
            : base(message)
        {
        }

        public CRVWException(long errorCode, string message)
            : base(message)
        {
            _errorCode = errorCode;
        }

        /// <summary>The server's error code, -1 when none was given.</summary>
        public long GetErrorCode
        {
            get { return _errorCode; }
        }

        /// <summary>The error text.</summary>
        public string GetMessage
        {
            get { return Message; }
        }
    }
}
