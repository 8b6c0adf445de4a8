namespace Norvano.VW.RT.Web.Core
{
    /// <summary>
    /// Informations required to fetch a ILBO data
    /// </summary>
    public class ILBOReqParams
    {
        string _componentName;
        string _activityName;
        string _ilboName;
        string _tabName;
        int _extendedActivityType;

        /// <summary>
        /// ComponentName corresponding to a ILbo
        /// </summary>
        public string ComponentName
        {
            get { return _componentName; }
            // The setters are protected so that these three identifiers are only ever assigned by
            // a derived class, here through the ReqParams constructor.
            protected set { _componentName = value; }
        }

        /// <summary>
        /// ActivityName corresponding to a ILbo
        /// </summary>
        public string ActivityName
        {
            get { return _activityName; }
            protected set { _activityName = value; }
        }
        /// <summary>
        /// ILBO name which is currently being processed
        /// </summary>
        public string ILBOName
        {
            get { return _ilboName; }
            protected set { _ilboName = value; }
        }
        /// <summary>
        /// Gets/sets TabName 
        /// </summary>
        public string TabName
        {
            // Tab name and extended activity type stay publicly settable and may change after
            // construction.
            get { return _tabName; }
            set { _tabName = value; }
        }

        /// <summary>
        /// Gets/Sets the Extended Activity Type
        /// </summary>
        public int ExtendedActivityType
        {
            get { return _extendedActivityType; }
            set { _extendedActivityType = value; }
        }
    }

    /// <summary>
    /// Contains the actual request data for an IlBO
    /// </summary>
    public sealed class ReqParams : ILBOReqParams
    {
        private  System.Xml.XmlDocument _xmlTaskRequest;
        string _eventName;
        /// <summary>
        /// The window name is readonly and only readable inside this assembly, and it is fixed for
        /// the life of the request.
        /// </summary>
        private readonly string _windowName;

        /// <summary>
        /// Task request that is serialized along with the data request
        /// </summary>
        public System.Xml.XmlDocument XmlTaskRequest
        {
            get { return _xmlTaskRequest; }
            // The task request and event name have private setters, so after construction they
            // stay as given to the constructor.
            private set { _xmlTaskRequest = value; }
        }
        /// <summary>
        /// Event that triggered the ILBO fetch
        /// </summary>
        public string EventName
        {
            get { return _eventName; }
            private set { _eventName = value; }
        }
        internal string WindowName
        {
            get { return _windowName ; }
        }

        public  string EventDetails{ get; set; }

        public string ControlName { get; set; }
        public string ViewName { get; set; }
        public string RoleName { get; set; }
        public string OuID { get; set; }
        public bool TraceFlag { get; set; }

           /// <summary>
           /// The timeout is stored with no range check, so zero or a negative value is passed on
           /// unchanged.
           /// </summary>
           public int OperationTimeout { get; set; }

        /// <summary>
        /// No argument is validated, so any of these can be null; the XmlDocument reference is
        /// stored as passed, not cloned.
        /// </summary>
        public ReqParams(string componentName, string activtiyName, string ilboName, string tabName,
                        int extendedActType, string eventName, int operationTimeout,
                     System.Xml.XmlDocument xmlTaskRequest, string windowName)
        {
            ComponentName = componentName;
            ActivityName = activtiyName;
            ILBOName = ilboName;
            TabName = tabName;
            ExtendedActivityType = extendedActType;
            EventName = eventName;
            XmlTaskRequest = xmlTaskRequest;
            OperationTimeout = operationTimeout;
            _windowName = windowName;
           
        }
    }
}
