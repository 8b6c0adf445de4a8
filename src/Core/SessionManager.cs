/*
 * Holds one web user's session state: a context table of named values, bookkeeping tables for
 * components, BPCs and favorites, XML message and response documents, and handles to helper
 * services. The constructor seeds the XML roots, the session timeout and the transport mode, and
 * it creates the context data. Most accessors return this same instance cast to one of its
 * interfaces, so callers get narrow role views of one shared object. The service executor must be
 * created with InitializeServiceExecutor before GetServiceExecutor returns anything, and released
 * with DisposeServiceExecutor. Dispose releases the user's single-user-mode cache entry, times out
 * the session token and disposes the time zone and window helpers.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Threading;
using System.Xml;
using System.Web;
using System.Xml.Linq;
using System.Web.Caching;
using Norvano.VW.RT.State;
using Norvano.VW.RT.Portlet;
using Norvano.VW.RT.AsyncResult;
using Norvano.VW.RT.IClientCommunicator;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.UIMetaDataTypes;
using System.Web.UI.WebControls;
using VWMail;
using System.Diagnostics;
using Norvano.VW.RT.Web.TaskCallout;
using Norvano.VW.RT.Communicator;

namespace Norvano.VW.RT.Web.Core
{
    [Serializable]
    public partial class SessionManager : ISessionManager, IActionHandler, IScreenObjectLauncher, IContext, IObjectBroker, IDataBroker, IMessage, ISecurity, IAuthorizedActivitiesAndOULists, ITrace, IReportManager, IDisposable
    {
        /// <summary>
        /// Created as the last step of the constructor; InitRequestState writes OperationTimeout
        /// into it, so it must be set before any request state is built.
        /// </summary>
        public ContextData Context { get; set; }

        #region Private data declartions
        // XML structures used in SM.
        [NonSerialized]
        private XmlDocument m_XMLRequestDocument = new XmlDocument();
        [NonSerialized]
        private XmlDocument m_XMLResponseDocument = new XmlDocument();

        /// <summary>
        /// Named context values used through SetContextValue and GetContextValue, such as
        /// SCT_SESSIONTOKEN, SCT_LOGINUSER and SCT_TRANSPORT_MODE; the constructor and Dispose
        /// depend on these keys.
        /// </summary>
        private Hashtable m_htContext = new Hashtable();
        private Hashtable m_htBPCs = new Hashtable();
        private Hashtable m_htComponents = new Hashtable();
        private Hashtable m_htFavorites = new Hashtable();

        /// <summary>
        /// Points at this instance once the constructor sets it, so each catch block can record
        /// error messages through the IMessage interface.
        /// </summary>
        private IMessage m_IMessage = null;
        /// <summary>
        /// Session timeout in milliseconds, stored as text; computed from the session's timeout in
        /// minutes in the constructor.
        /// </summary>
        private string m_sSessionTimeOut;

        /// <summary>
        /// Guards Dispose(bool) so the token timeout and helper disposal run only on the first
        /// call.
        /// </summary>
        private bool disposed = false;

        private string m_sLastComponentName = string.Empty;
        /// <summary>
        /// These counters start at zero and are reset to zero again in the constructor.
        /// </summary>
        private long m_lComponentCount = 0;
        private long m_lActivityCount = 0;
        private long m_lBPCCount = 0;
        private long m_lFavoriteCount = 0;
        private CComponentInfo m_pCurrComponent = new CComponentInfo();
        private string m_sAllBPC = null;
        private string m_ActiveUiInstanceId = string.Empty;

        #endregion

        #region Serializable data
        /// <summary>
        /// Created only by InitializeServiceExecutor and cleared by DisposeServiceExecutor; it is
        /// not serialized with the session object.
        /// </summary>
        [NonSerialized]
        private IServiceExecutor m_smpIServiceExecutor;
        #endregion

        #region Asynchronous 
        /// <summary>
        /// Target of the SetAsync methods, which dereference it directly, so it must be assigned
        /// before any of them is called.
        /// </summary>
        [NonSerialized]
        private VWAsyncResult _asyncRequest = null;
        #endregion

        #region Messages
        /// <summary>
        /// Gets a single root element named mi in the constructor; messages are kept under that
        /// root.
        /// </summary>
        [NonSerialized]
        private XmlDocument m_XMLMessageDocument = new XmlDocument();
        #endregion

        #region IL interop objects and ILBO data.
        [NonSerialized]
        private IILBO smpILBO = null;
        #endregion

        #region Security
        /// <summary>
        /// Authorization tables kept for the IAuthorizedActivitiesAndOULists role of this object.
        /// </summary>
        private Hashtable m_htAuthorizedActivities = new Hashtable();
        private Hashtable m_htAuthorizedOUs = new Hashtable();
        #endregion

        private string _lastMessageXml = null;

        /// <summary>
        /// Task status text, starting as SUCCESS.
        /// </summary>
        private string sTskStatus = "SUCCESS";

        private string _traceCategory = "SessionManager()";

        #region Constructor, Destructor    
        /// <summary>
        /// Filled with the segment key only when InitializeDeploymentationSegmentation actually
        /// fetches a segment.
        /// </summary>
        private string segmentName = string.Empty;
        /// <summary>
        /// Created lazily by GetTimeZoneManipulator and disposed in Dispose(bool).
        /// </summary>
        private VWTiimeZoneInfoManipulator vwTiimeZoneInfoManipulator;
        /// <summary>
        /// Created in the constructor and disposed in Dispose(bool).
        /// </summary>
        private WindowModel _windowModel;

        /// <summary>
        /// Constructor for SessionManager
        /// </summary>
        public SessionManager()
        {
            // Any failure here is recorded as two messages and rethrown as a new exception that
            // keeps the original as its inner exception.
            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "SessionManager()", "SessionManager ");
                this._windowModel = new WindowModel();

                // Intialize Message System.
                m_IMessage = this;

                // Session.Timeout is in minutes, so it is multiplied by 60 and then by 1000; for
                // example, 20 minutes gives the string 1200000. This needs a current HTTP context
                // with a session.
                m_sSessionTimeOut = Convert.ToString(HttpContext.Current.Session.Timeout * 60 * 1000);

                // Initialize the SessionManager counts to zero.
                m_lComponentCount = 0;
                m_sLastComponentName = string.Empty;
                m_lBPCCount = 0;
                m_lFavoriteCount = 0;
                m_lActivityCount = 0;

                // Create Default Nodes.

                // Create <mi>
                XmlElement elem = m_XMLMessageDocument.CreateElement("mi");
                // The message document gets its mi root here, before any message can be added.
                m_XMLMessageDocument.AppendChild(elem);

                // Create <trpi>
                XmlElement elem1 = m_XMLResponseDocument.CreateElement("trpi");
                m_XMLResponseDocument.AppendChild(elem1);
                // Create <sys>
                XmlElement elem2 = m_XMLResponseDocument.CreateElement("sysi");
                m_XMLResponseDocument.DocumentElement.AppendChild(elem2);

                // The Edition app setting, when present, becomes SCT_TRANSPORT_MODE; otherwise the
                // mode defaults to ENTERPRISE.
                if (ConfigurationManager.AppSettings["Edition"] != null)
                {
                    SetContextValue("SCT_TRANSPORT_MODE", ConfigurationManager.AppSettings["Edition"]);
                }
                else
                {
                    SetContextValue("SCT_TRANSPORT_MODE", "ENTERPRISE");
                }

                // Context is created after the SetContextValue calls, so those calls do not use
                // this property.
                Context = new ContextData();
            }
            catch (Exception e)
            {
                m_IMessage.AddMessage("SM-SM-0001", "Exception", "SessionManager : SessionManager()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-SM-0002", e.Message, "SessionManager : SessionManager()", "Callup Support Engineer", "Error");
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Looks up the deployment segment for the request's host name and caches it in session
        /// state under CUSTOMERDEPLOYMENTSEGMENT, so later calls in the same session skip the
        /// service call. When a segment is already cached, segmentName is not touched. The only
        /// return statement returns true, and exceptions propagate to the caller.
        /// </summary>
        public bool InitializeDeploymentationSegmentation()
        {
            if (HttpContext.Current.Session["CUSTOMERDEPLOYMENTSEGMENT"] == null)
            {
                try
                {
                    CustomerDeploymentSegment customerDeploymentSegment = null;
                    // The executor is created with the argument true and disposed when the using
                    // block ends, right after the lookup.
                    using (IServiceExecutor svcExe = new ServiceExecutor(true))
                    {
                        customerDeploymentSegment = svcExe.GetCustomerDeploymentSegment(HttpContext.Current.Request.Url.Host);
                    }

                    // A null result leaves the session key unset, so the next call queries the
                    // service again.
                    if (customerDeploymentSegment != null)
                    {
                        HttpContext.Current.Session["CUSTOMERDEPLOYMENTSEGMENT"] = customerDeploymentSegment;
                        segmentName = customerDeploymentSegment.Segmentkey;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the key from session state, not from segmentName, and returns an empty string when
        /// no segment has been cached yet.
        /// </summary>
        public string GetDeploymentSegmentationName()
        {
            if (HttpContext.Current.Session["CUSTOMERDEPLOYMENTSEGMENT"] == null)
            {
                return string.Empty;
            }

            var customerDeploymentSegment = (CustomerDeploymentSegment)HttpContext.Current.Session["CUSTOMERDEPLOYMENTSEGMENT"];

            return customerDeploymentSegment.Segmentkey;
        }

        /// <summary>
        /// Clears BPC information first, then runs the disposal guarded by the disposed flag and
        /// suppresses finalization; ClearAllBPCInfo runs on every call.
        /// </summary>
        public void Dispose()
        {
            ClearAllBPCInfo();
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The managed cleanup runs only when disposing is true and only once. Without a current
        /// HTTP context the cache step is skipped, but the token timeout and helper disposal still
        /// run.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (HttpContext.Current != null)
                    {
                        object oSingleUserMode = GetContextValue("SCT_SINGLEUSERMODE");
                        // The cache bookkeeping applies only when SCT_SESSIONMODE... more
                        // precisely when SCT_SINGLEUSERMODE holds the string 1; any other value or
                        // null skips it.
                        if (oSingleUserMode as string == "1")
                        {
                            string sLoginUser = GetContextValue("SCT_LOGINUSER") as string;
                            sLoginUser = sLoginUser.ToUpper();
                            // The application cache is keyed by the upper-cased login user. Its
                            // value joins session ids, each written as a dollar sign, the id and a
                            // hash mark. A login user must be in context here, or ToUpper fails.
                            string sSessionAndUserOUJoinedName = HttpContext.Current.Cache[sLoginUser] as string;
                            if (sSessionAndUserOUJoinedName != null && sSessionAndUserOUJoinedName != string.Empty)
                            {
                                string sSession = "$" + GetContextValue("SCT_SESSIONID") + "#";
                                // Removes this session's marker from the joined string. For
                                // example, $A#$B# for session A leaves $B#, which is stored again;
                                // $A# alone leaves an empty string, and the entry is removed.
                                sSessionAndUserOUJoinedName = sSessionAndUserOUJoinedName.Replace(sSession, "");
                                if (sSessionAndUserOUJoinedName == string.Empty)
                                {
                                    HttpContext.Current.Cache.Remove(sLoginUser);
                                }
                                else
                                {
                                    // The TimeSpan takes days, hours, minutes, seconds and
                                    // milliseconds, so this is a sliding expiration equal to the
                                    // session timeout in minutes. The absolute expiration is
                                    // DateTime.MaxValue and the priority is NotRemovable.
                                    TimeSpan minutes = new System.TimeSpan(0, 0, HttpContext.Current.Session.Timeout, 0, 0);
                                    HttpContext.Current.Cache.Insert(sLoginUser, sSessionAndUserOUJoinedName, null, DateTime.MaxValue, minutes, System.Web.Caching.CacheItemPriority.NotRemovable, null);
                                }
                            }
                        }
                    }

                    string sSessionToken = GetContextValue("SCT_SESSIONTOKEN") as string;

                    // The security broker is called only for a non-empty token that, after
                    // trimming, differs from one fixed token value.
                    if (sSessionToken != null && sSessionToken != string.Empty && sSessionToken.Trim() != "0Q3V5MxpvQA=")
                    {
                        using (IServiceExecutor svcExe = new ServiceExecutor(true))
                        {
                            // The service executor is used through its ISecurityBroker interface
                            // to time out the session token on the server side.
                            ISecurityBroker hSecurityBroker = (ISecurityBroker)svcExe;
                            hSecurityBroker.TimeOut(sSessionToken);
                        }
                    }

                    // GetTimeZoneManipulator creates an instance if none exists, so there is
                    // always an object to dispose here.
                    GetTimeZoneManipulator().Dispose();
                    _windowModel.Dispose();
                }
            }
            // Set outside the guard, so the flag is true after the first call whatever path was
            // taken.
            this.disposed = true;
        }
        #endregion

        #region Returning BPC objects
        /// <summary>
        /// Returns this same session manager viewed as IObjectBroker; the other Get accessors below
        /// that cast this follow the same pattern with their own message codes.
        /// </summary>
        public IObjectBroker GetObjectBroker()
            {
            IObjectBroker hObjectBroker;

            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetObjectBroker()", "SessionManager ");
                hObjectBroker = (IObjectBroker)this;
            }
            catch (Exception e)
            {
                m_IMessage.AddMessage("SM-GOB-0001", "Exception", "SessionManager : GetObjectBroker()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GOB-0002", e.Message, "SessionManager : GetObjectBroker()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GOB-0003", "Unexpected Error", "SessionManager : GetObjectBroker()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GOB-0004", "GetObjectBroker() failed", "SessionManager : GetObjectBroker()", "Callup Support Engineer", "Error");
                throw new Exception(e.Message, e);
            }
            return (hObjectBroker);
        }

        /// <summary>
        /// Returns this instance as IDataBroker; data access goes through the same object that
        /// holds the context.
        /// </summary>
        public IDataBroker GetDataBroker()
        {
            IDataBroker hDataBroker;

            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetDataBroker()", "SessionManager ");
                hDataBroker = (IDataBroker)this;
            }
            catch (Exception e)
            {
                m_IMessage.AddMessage("SM-GDB-0001", "Exception", "SessionManager : GetDataBroker()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GDB-0002", e.Message, "SessionManager : GetDataBroker()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GDB-0003", "Unexpected Error", "SessionManager : GetDataBroker()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GDB-0004", "GetDataBroker() failed", "SessionManager : GetDataBroker()", "Callup Support Engineer", "Error");
                throw new Exception(e.Message, e);
            }
            return (hDataBroker);
        }

        /// <summary>
        /// Returns this instance as IMessage, the same object m_IMessage points to.
        /// </summary>
        public IMessage GetMessageObject()
        {
            IMessage hMessageObject;

            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetMessageObject()", "SessionManager ");
                hMessageObject = (IMessage)this;
            }
            catch (Exception e)
            {
                m_IMessage.AddMessage("SM-GMO-0001", "Exception", "SessionManager : GetMessageObject()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GMO-0002", e.Message, "SessionManager : GetMessageObject()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GMO-0003", "Unexpected Error", "SessionManager : GetMessageObject()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GMO-0004", "GetMessageObject() failed", "SessionManager : GetMessageObject()", "Callup Support Engineer", "Error");
                throw new Exception(e.Message, e);
            }
            return (hMessageObject);
        }

        public IActionHandler GetActionHandler()
        {
            IActionHandler hActionHandler;

            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetActionHandler()", "SessionManager ");
                hActionHandler = (IActionHandler)this;
            }
            catch (Exception e)
            {
                m_IMessage.AddMessage("SM-GAH-0001", "Exception", "SessionManager : GetActionHandler()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GAH-0002", e.Message, "SessionManager : GetActionHandler()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GAH-0003", "Unexpected Error", "SessionManager : GetActionHandler()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GAH-0004", "GetActionHandler() failed", "SessionManager : GetActionHandler()", "Callup Support Engineer", "Error");
                throw new Exception(e.Message, e);
            }
            return (hActionHandler);
        }

        public IScreenObjectLauncher GetScreenObjectLauncher()
        {
            IScreenObjectLauncher hScreenObjectLauncher;

            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetScreenObjectLauncher()", "SessionManager ");
                hScreenObjectLauncher = (IScreenObjectLauncher)this;
            }
            catch (Exception e)
            {
                m_IMessage.AddMessage("SM-GSOL-0001", "Exception", "SessionManager : GetScreenObjectLauncher()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GSOL-0002", e.Message, "SessionManager : GetScreenObjectLauncher()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GSOL-0003", "Unexpected Error", "SessionManager : GetScreenObjectLauncher()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GSOL-0004", "GetScreenObjectLauncher() failed", "SessionManager : GetScreenObjectLauncher()", "Callup Support Engineer", "Error");
                throw new Exception(e.Message, e);
            }
            return (hScreenObjectLauncher);
        }

        public IContext GetContextObject()
        {
            IContext hContext;

            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetContextObject()", "SessionManager ");
                hContext = (IContext)this;
            }
            catch (Exception e)
            {
                m_IMessage.AddMessage("SM-GCO-0001", "Exception", "SessionManager : GetContextObject()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GCO-0002", e.Message, "SessionManager : GetContextObject()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GCO-0003", "Unexpected Error", "SessionManager : GetContextObject()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GCO-0004", "GetContextObject() failed", "SessionManager : GetContextObject()", "Callup Support Engineer", "Error");
                throw new Exception(e.Message, e);
            }
            return (hContext);
        }

        /// <summary>
        /// Must run before GetServiceExecutor, which returns the stored field and gives null until
        /// this has run. Each call stores a new executor in the field.
        /// </summary>
        public void InitializeServiceExecutor()
        {
            try
            {
                this.m_smpIServiceExecutor = new ServiceExecutor();
            }
            catch (Exception e)
            {
                m_IMessage.AddMessage("SM-ISE-0001", "Exception", "SessionManager : InitializeServiceExecutor()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-ISE-0002", e.Message, "SessionManager : InitializeServiceExecutor()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-ISE-0003", "Unexpected Error", "SessionManager : InitializeServiceExecutor()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-ISE-0004", "InitializeServiceExecutor() failed", "SessionManager : InitializeServiceExecutor()", "Callup Support Engineer", "Error");
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Returns the executor stored by InitializeServiceExecutor without creating one, so
        /// callers must be ready for null.
        /// </summary>
        public IServiceExecutor GetServiceExecutor()
        {
            IServiceExecutor hServiceExecutor;

            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetServiceExecutor()", "SessionManager ");
                hServiceExecutor = this.m_smpIServiceExecutor;
            }
            catch (Exception e)
            {
                m_IMessage.AddMessage("SM-GSE-0001", "Exception", "SessionManager : GetServiceExecutor()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GSE-0002", e.Message, "SessionManager : GetServiceExecutor()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GSE-0003", "Unexpected Error", "SessionManager : GetServiceExecutor()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GSE-0004", "GetServiceExecutor() failed", "SessionManager : GetServiceExecutor()", "Callup Support Engineer", "Error");
                throw new Exception(e.Message, e);
            }

            return (hServiceExecutor);
        }

        /// <summary>
        /// Returns early when no executor is stored. Because the field is set to null after
        /// disposal, a second call does nothing.
        /// </summary>
        public void DisposeServiceExecutor()
        {
            if (this.m_smpIServiceExecutor == null)
            {
                return;
            }

            this.m_smpIServiceExecutor.Dispose();
            this.m_smpIServiceExecutor = null;
        }

        /// <summary>
        /// Creates a fresh ServiceExecutor on every call and does not store it, so the caller owns
        /// the returned object.
        /// </summary>
        public ITaskCalloutExecutor GetTaskCalloutExecutor()
        {
            ITaskCalloutExecutor hTempExecutor;

            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetTaskCalloutExecutor()", "SessionManager ");
                hTempExecutor = new ServiceExecutor();
            }
            catch (Exception e)
            {
                m_IMessage.AddMessage("SM-GTCOE-0001", "Exception", "SessionManager : GetTaskCalloutExecutor()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GTCOE-0002", e.Message, "SessionManager : GetTaskCalloutExecutor()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GTCOE-0003", "Unexpected Error", "SessionManager : GetTaskCalloutExecutor()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GTCOE-0004", "GetServiceExecutor() failed", "SessionManager : GetTaskCalloutExecutor()", "Callup Support Engineer", "Error");
                throw new Exception(e.Message, e);
            }
            return (hTempExecutor);
        }

        public void DisposeTaskCalloutExecutor()
        {
            return;
        }

        /// <summary>
        /// Returns this instance as IAuthorizedActivitiesAndOULists, backed by the two
        /// authorization hashtables.
        /// </summary>
        public IAuthorizedActivitiesAndOULists GetAuthorizedInfoObject()
        {
            IAuthorizedActivitiesAndOULists hAuthorizedInfoObject = null;

            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetAuthorizedInfoObject()", "SessionManager ");
                hAuthorizedInfoObject = (IAuthorizedActivitiesAndOULists)this;
            }
            catch (Exception e)
            {
                m_IMessage.AddMessage("SM-GAIO-0001", "Exception", "SessionManager : GetAuthorizedInfoObject()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GAIO-0002", e.Message, "SessionManager : GetAuthorizedInfoObject()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GAIO-0003", "Unexpected Error", "SessionManager : GetAuthorizedInfoObject()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GAIO-0004", "Failed to get pointer to IRVWILAuthorizedActivitiesAndOULists", "SessionManager : GetAuthorizedInfoObject()", "Callup Support Engineer", "Error");
                throw new Exception(e.Message, e);
            }
            return (hAuthorizedInfoObject);
        }

        public ISecurity GetSecurityObject()
        {
            ISecurity hSecurityObject = null;

            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetSecurityObject()", "SessionManager ");
                hSecurityObject = (ISecurity)this;
            }
            catch (Exception e)
            {
                m_IMessage.AddMessage("SM-GSO-0001", "Exception", "SessionManager : GetSecurityObject()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GSO-0002", e.Message, "SessionManager : GetSecurityObject()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GSO-0003", "Unexpected Error", "SessionManager : GetSecurityObject()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GSO-0004", "Failed to get pointer to IRVWILSecurity", "SessionManager : GetSecurityObject()", "Callup Support Engineer", "Error");
                throw new Exception(e.Message, e);
            }
            return (hSecurityObject);
        }


        public ITrace GetTraceObject()
        {
            ITrace hTraceObject;

            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetTraceObject()", "SessionManager ");
                hTraceObject = (ITrace)this;
            }
            catch (Exception e)
            {
                m_IMessage.AddMessage("SM-GTO-0001", "Exception", "SessionManager : GetTraceObject()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GTO-0002", e.Message, "SessionManager : GetTraceObject()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GTO-0003", "Unexpected Error", "SessionManager : GetTraceObject()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GTO-0004", "GetTraceObject() failed", "SessionManager : GetTraceObject()", "Callup Support Engineer", "Error");
                throw new Exception(e.Message, e);
            }
            return hTraceObject;
        }

        public IReportManager GetReportManager()
        {
            IReportManager hReportManager;

            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetReportManager()", "SessionManager ");
                hReportManager = (IReportManager)this;
            }
            catch (Exception e)
            {
                m_IMessage.AddMessage("SM-GSE-0001", "Exception", "SessionManager : GetReportManager()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GSE-0002", e.Message, "SessionManager : GetReportManager()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GSE-0003", "Unexpected Error", "SessionManager : GetReportManager()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GSE-0004", "GetServiceExecutor() failed", "SessionManager : GetReportManager()", "Callup Support Engineer", "Error");
                throw new Exception(e.Message, e);
            }
            return hReportManager;
        }

        /// <summary>
        /// Creates the manipulator on the first call and returns the same instance afterwards,
        /// until Dispose disposes it.
        /// </summary>
        public IVWTimeZoneManipulator GetTimeZoneManipulator()
        {
            try
            {
                Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetTimeZoneManipulator()", "SessionManager ");
                vwTiimeZoneInfoManipulator = vwTiimeZoneInfoManipulator ?? new VWTiimeZoneInfoManipulator();
                return vwTiimeZoneInfoManipulator;
            }
            catch (Exception e)
            {
                m_IMessage.AddMessage("SM-GSO-0001", "Exception", "SessionManager : GetTimeZoneManipulator()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GSO-0002", e.Message, "SessionManager : GetTimeZoneManipulator()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GSO-0003", "Unexpected Error", "SessionManager : GetTimeZoneManipulator()", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GSO-0004", "Failed to get pointer to IVWTimeZoneManipulator", "SessionManager : GetTimeZoneManipulator()", "Callup Support Engineer", "Error");
                throw new Exception(e.Message, e);
            }
        }

        #endregion

        /// <summary>
        /// Sets Asynchronous reuest state to completed and returns the async result object.
        /// </summary>
        /// <param name="resState"></param>
        /// <returns></returns>
        public IAsyncResult SetAsyncCompleted(VWResponseState resState)
        {
            // Completes the stored async request with the given response state and returns that
            // same object as IAsyncResult.
            this._asyncRequest.Complete(resState);
            return this._asyncRequest; 
        }

        public IAsyncResult SetAsyncException(Exception e)
        {
            // Passes the exception to the stored async request and returns that request; the
            // overload below also passes a response state.
            this._asyncRequest.HandleException(e);
            return this._asyncRequest;
        }

        public IAsyncResult SetAsyncException(Exception e, VWResponseState resState)
        {
            this._asyncRequest.HandleException(e, resState);
            return this._asyncRequest;
        }

        /// <summary>
        /// Counts a user as authenticated when both the session token and the login user are
        /// present in context; only null is checked, so empty strings still count.
        /// </summary>
        public bool IsUserAuthenticated()
        {
            bool status = false;
            if (GetContextValue("SCT_SESSIONTOKEN") != null && GetContextValue("SCT_LOGINUSER") != null)
            {
                status = true;
            }
            return status;
        }

        public PortalContext GetAuthenticatedUserContext()
        {
            PortalContext userContext = null;
            try
            {
                // Only the token and login user are checked; a null SCT_LOGINOU, SCT_LOGINLANGID
                // or SCT_LOGINROLE would make ToString throw, and that error is rethrown below.
                // The result is null when the user is not authenticated.
                if (IsUserAuthenticated())
                {
                    userContext = new PortalContext(GetContextValue("SCT_LOGINOU").ToString(),
                                   GetContextValue("SCT_LOGINLANGID").ToString(), GetContextValue("SCT_LOGINUSER").ToString(),
                                   GetContextValue("SCT_LOGINROLE").ToString(), GetContextValue("SCT_SESSIONTOKEN").ToString());
                }
                return userContext;
            }
            catch (Exception e)
            {
                // Rethrows as a new exception with the original kept as its inner exception.
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Copies the request's timeout into Context first, then builds the request state from the
        /// request parameters and that same timeout, so Context and the new state agree.
        /// </summary>
        private VWRequestState InitRequestState(ReqParams reqParams)
        {
            Context.OperationTimeout = reqParams.OperationTimeout;
            return new VWRequestState(reqParams.ComponentName, reqParams.ActivityName, reqParams.ILBOName, reqParams.TabName,
                       reqParams.ExtendedActivityType, reqParams.ControlName, reqParams.ViewName, reqParams.EventName, reqParams.EventDetails, reqParams.TraceFlag, Context.OperationTimeout);
        }
    }
}
