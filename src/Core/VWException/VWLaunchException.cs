using System;

namespace Norvano.VW.RT.Web.Core.VWException
{
    /// <summary>
    /// This exception is used for manipulating Launch managers.
    /// </summary>
    internal sealed class VWLaunchException : Exception
    {
        #region MemberVariables

        private string ErrorMsg = "";
        private long ErrorNo = -1;
        #endregion MemberVariables

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        internal VWLaunchException()
        {

        }
        /// <summary>
        /// The base message joins both texts as "ErrMsg-inner message", while GetMessage returns
        /// ErrMsg alone. The inner exception is not kept as InnerException.
        /// </summary>
        internal VWLaunchException(Exception e, string ErrMsg)
            : base(ErrMsg + "-" + e.Message)
        {
            ErrorMsg = ErrMsg;
        }
        internal VWLaunchException(string ErrMsg)
            : base(ErrMsg)
        {
            ErrorMsg = ErrMsg;
        }
        internal VWLaunchException(long ErrNo, string ErrMsg)
            : base(ErrMsg)
        {
            ErrorNo = ErrNo;
            ErrorMsg = ErrMsg;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// String property, which returns exception message.
        /// </summary>
        /// <value>String is returned as exceptions message.</value>
        internal string GetMessage
        {
            get { return ErrorMsg; }
        }
        internal long GetErrorCode
        {
            get { return ErrorNo; }
        }
        #endregion Properties
    }
}
