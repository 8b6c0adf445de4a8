/*
 * Builds a request transaction document from screen controls, sends it to an application server or
 * runs a local callout, then parses the reply back into those controls. Callers first call
 * SetExecutionContext or SetCalloutContext, which clear all per-call state and register the
 * initiating screen. Then, for each segment, they call SetSegmentContext or SetCalloutSegment
 * followed by the data-source and property-source registrations, which attach to whichever segment
 * is current. BuildInTD walks the registered segments to write the request, and the parser calls
 * back GetContext, GetSegment, GetFieldValue and GetErrorDetails to fill controls, collect errors
 * and set the outcome flag. After parsing, errors become user messages, and on success deferred
 * view values and deleted-row removals are applied and a mail may be sent. The class also forwards
 * security, audit and passcode requests to the client communicator, and can cache reply documents
 * under a key taken from a control value or given directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using VirtualWorksRT.Cache;
using VirtualWorksRT.tp.CacheBuilder;
using com.norvano.vw.config;
using com.norvano.vw.tp;
using Norvano.VW.RT.AsyncResult;
using Norvano.VW.RT.IClientCommunicator;
using Norvano.VW.RT.Mail;
using Norvano.VW.RT.Mail.SecondFactor;
using Norvano.VW.RT.State;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.TaskCallout;
namespace Norvano.VW.RT.Web.Core
{
    /// <summary>
    /// ServiceExecutor - Provides all the Service Exectuion related functions.
    /// This class implements the Interface IServiceExecutor.
    /// </summary>
    internal sealed class ServiceExecutor : IServiceExecutor, IDisposable, ITaskCalloutExecutor, ISecurityBroker, Idochandler
    {
        /// <summary>
        /// Holds one value for a multi-valued control view so it can be applied later.
        /// GetFieldValue queues it while parsing a single-instance segment, and the post-parse loop
        /// writes it at instance 0 only when the transaction succeeded.
        /// </summary>
        private class CViewSyncData
        {
            public IMultiValuedControl cPtr;
            public string viewName;
            public string sViewValue;
        }

        #region Private Members Declaration & Defination

        /// <summary>
        /// Wraps the screen object for one ILBO code so m_htILBOs can store it; SetILBO creates
        /// each wrapper once and fills it from the object broker.
        /// </summary>
        private class CILBO
        {
            public IILBO m_IILBO;
        }

        /// <summary>
        /// Binds one data item of a segment to a control view on a given ILBO. BuildInTD sends the
        /// item unless its flow is flowOut, and GetFieldValue writes reply values through it. A
        /// non-empty precision type triggers a precision lookup.
        /// </summary>
        private class CDIViewMap
        {
            public FlowAttribute m_enumFlowDirection;
            public string m_sILBO;
            public string m_sControl;
            public string m_sView;
            public string m_sPrecisionType;
        }

        /// <summary>
        /// Binds a data item to a property of a control rather than to its value. PropertyType
        /// chooses row, cell or column handling in GetFieldValue, and ViewName is used for cell and
        /// column properties.
        /// </summary>
        private class CDIControlPropertyMap
        {
            public string ControlID;
            public string ViewName;
            public DIPropertyType PropertyType;
            public PropertyNames PropertyName;
            public string ExpressionID;
        }

        /// <summary>
        /// Binds a data item to a property of a layout control, resolved through the initiator
        /// screen when the reply is parsed.
        /// </summary>
        private class CDILayoutControlPropertyMap
        {
            public string ControlID;
            public DIPropertyType PropertyType;
            public PropertyNames PropertyName;
        }

        /// <summary>
        /// Binds a data item to a property of a tab control, resolved through the initiator screen
        /// when the reply is parsed.
        /// </summary>
        private class CDITabControlPropertyMap
        {
            public string ControlID;
            public DIPropertyType PropertyType;
            public PropertyNames PropertyName;
        }

        /// <summary>
        /// Per-segment configuration shared by request building and reply parsing. MultiInstance
        /// selects the grid path. Filling chooses between appending list items and overwriting
        /// values, and also decides whether GetSegment clears the grid first. FlowDirection flowOut
        /// keeps the whole segment out of the request.
        /// </summary>
        private class CSegment
        {
            public string SequenceNumber;
            public bool MultiInstance;
            public bool Filling;
            public FlowAttribute FlowDirection;
            public Hashtable m_htDIViewMapping = new Hashtable();
            public Dictionary<string, CDIControlPropertyMap> DIControlPropertyMapping = new Dictionary<string, CDIControlPropertyMap>();
            public Dictionary<string, CDILayoutControlPropertyMap> DILayoutControlPropertyMapping = new Dictionary<string, CDILayoutControlPropertyMap>();
            public Dictionary<string, CDITabControlPropertyMap> DITabControlPropertyMapping = new Dictionary<string, CDITabControlPropertyMap>();
        }

        /// <summary>
        /// Feature flags for the current call. Reset sets all three to false, SetServiceAttributes
        /// sets them, and CheckToDisableServiceFeatures forces them off when the
        /// DisableServiceAttributes setting is true.
        /// </summary>
        private class ServiceAttributes
        {
            public bool CacheIt;
            public bool ZipIt;
            public bool ReportingService;
        }

        /// <summary>
        /// Describes where the cache key for the current service comes from. It can name a control
        /// and view whose value is read at lookup time, or it can carry a literal key value.
        /// m_isInvalidateKey turns the key into an invalidation request instead of a cache entry.
        /// </summary>
        private class ServiceKey
        {
            public string m_sControl = string.Empty;
            public string m_sView = string.Empty;
            public bool m_isInvalidateKey;
            public string m_sKeyValue = string.Empty;

            /// <summary>
            /// True when both control and view are set; otherwise the literal m_sKeyValue is used.
            /// A null control or view does not equal string.Empty, so it counts as set here.
            /// </summary>
            public bool IsDataSourceAvailable()
            {
                if ((m_sControl != string.Empty) && (m_sView != string.Empty))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Context segment name; BuildInTD skips it as a data segment and GetSegment ignores it in
        /// the reply.
        /// </summary>
        private const string sConstContext_Seg_Name = "fw_context";
        /// <summary>
        /// Data item in the context segment whose mapped control value, if registered, supplies the
        /// OU instance sent with the request.
        /// </summary>
        private const string sConstOUInstance_Context_DI_Name = "ouinstance";
        /// <summary>
        /// Error segment name; GetSegment skips it because its fields arrive through
        /// GetErrorDetails.
        /// </summary>
        private const string sConstError_Seg_Name = "errordetails";

        /// <summary>
        /// Trace category used by every log line; only the constructors set it.
        /// </summary>
        private string _traceCategory = string.Empty;

        /// <summary>
        /// Current segment, shared by the registration methods, BuildInTD and the parse callbacks,
        /// each of which reassigns it. A registration call goes to whichever segment was last
        /// selected.
        /// </summary>
        CSegment m_cCurrentSeg = new CSegment();
        /// <summary>
        /// Segment name to CSegment. Error focus lookups lowercase the segment name from the reply,
        /// so segments that errors point at must be registered in lowercase.
        /// </summary>
        Hashtable m_htSegments = new Hashtable();
        /// <summary>
        /// Error record instance (boxed long) to a Hashtable of field name and value, filled by
        /// GetErrorDetails and read after parsing in ascending instance order.
        /// </summary>
        Hashtable m_htErrorSegment = new Hashtable();
        /// <summary>
        /// ILBO code to CILBO, filled by SetILBO and cleared by Reset.
        /// </summary>
        Hashtable m_htILBOs = new Hashtable();

        /// <summary>
        /// Deferred CViewSyncData entries, applied and cleared only after a successful transaction.
        /// </summary>
        ArrayList m_alViewsTobeSynchronised = new ArrayList();
        /// <summary>
        /// Grid controls of flowIn segments, collected by BuildInTD; their deleted rows are removed
        /// after a successful transaction.
        /// </summary>
        ArrayList m_alMultilinesMappedToINSeg = new ArrayList();

        /// <summary>
        /// Writer for the request document and parser for the reply. ParseMTD and ParseMTDBytes
        /// point its callback object at this instance before parsing.
        /// </summary>
        Cxmlta m_cSaxTA;

        /// <summary>
        /// Reply as text; it is used when the reply is not compressed.
        /// </summary>
        string m_sOutTD;
        /// <summary>
        /// Compressed reply bytes. When this is non-null, GetLastOutMTD decompresses it instead of
        /// returning m_sOutTD.
        /// </summary>
        byte[] outMTDInBytes;
        string m_sComponentName;
        string m_sActivityName;
        string m_sInitiatorILBO;
        string m_sServiceName;
        string m_sCurrentSegName;
        /// <summary>
        /// OU instance for the service, set by BuildContextSegment. The router key reads it, so the
        /// key must be formed after BuildInTD.
        /// </summary>
        string m_sServiceOUId;
        string _roleName;
        string m_sExtended;
        /// <summary>
        /// OU id and name from the current authorization record, held until its description field
        /// arrives in SetAuthorizationInfo.
        /// </summary>
        string m_sOUID;
        string m_sOUName;
        string _calloutName = string.Empty;

        /// <summary>
        /// Transaction outcome set by GetContext during parsing; Reset makes it false.
        /// </summary>
        bool m_bTranSucceeded;
        /// <summary>
        /// When true, GetSegment and GetFieldValue feed the authorization lists instead of
        /// controls. GetSecurityInfo sets it before parsing, and the service execution paths clear
        /// it.
        /// </summary>
        bool m_bCalledSecurityInfo;

        private ISessionManager m_ISessionManager;
        private IMessage m_IMessage;
        private IContext IContextObj;
        private IAuthorizedActivitiesAndOULists m_IAuthorizedActivitiesAndOULists;
        private IControl m_ICurrentControl;
        private ILayoutControl m_ICurrentLayoutControl;
        private ITabControl m_ICurrentTabControl;
        private ServiceKey m_serviceKey;
        /// <summary>
        /// Read from the DisableServiceAttributes app setting. A missing or unparsable value leaves
        /// it false.
        /// </summary>
        private bool m_disableServiceAttributeFeatures = false;
        private ICommunicator _clientCommunicator;

        //TD variables
        CDIViewMap tempCurrDIViewMap;
        /// <summary>
        /// Mappings found for the field currently passed to GetFieldValue. They are reset at the
        /// start of each call, so they only hold the latest field.
        /// </summary>
        CDIControlPropertyMap tempCurrDIContPropMap;
        CDILayoutControlPropertyMap tempCurrDILayoutContPropMap;
        CDITabControlPropertyMap tempCurrDITabContPropMap;

        /// <summary>
        /// Flags for the current call; Reset sets all of them false, so attributes must be set
        /// after the context call.
        /// </summary>
        ServiceAttributes m_serviceAttributes = new ServiceAttributes();
        
        /// <summary>
        /// Sent as "1" or "0" in the extended router key built by ExecuteService.
        /// </summary>
        private bool _isdynService;
        /// <summary>
        /// Deployment segmentation name captured by BuildContextSegment; it is reused for the
        /// router key and the request state.
        /// </summary>
        private string _segmentationKey;

        /// <summary>
        /// Marks the service as dynamic; only the extended router key in ExecuteService reads it.
        /// </summary>
        public bool IsDynService
        {
            get
            {
                return _isdynService;
            }
            set
            {
                _isdynService = value;
            }
        }
        #endregion
        #region Constructor & Delegates

        /// <summary>
        /// Session-bound constructor. It needs a current HTTP context whose session holds
        /// "SessionManager", and it takes the message, authorization and context objects from that
        /// manager. If the session is missing, the failure is traced and rethrown without a
        /// message, because m_IMessage is still null.
        /// </summary>
        public ServiceExecutor()
        {
            string traceMessage = string.Empty;
            try
            {
                _traceCategory = "ServiceExecutor()";
                traceMessage = "ctor()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                this.m_cSaxTA = new Cxmlta();
                _clientCommunicator = new Norvano.VW.RT.Communicator.ClientCommunicator().GetClientCommunicator();
                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Client Communicator Object Created Successfully.");
                this.m_ISessionManager = (ISessionManager)System.Web.HttpContext.Current.Session["SessionManager"];
                this.m_IMessage = this.m_ISessionManager.GetMessageObject();
                m_IAuthorizedActivitiesAndOULists = (IAuthorizedActivitiesAndOULists)m_ISessionManager.GetAuthorizedInfoObject();
                this.IContextObj = m_ISessionManager.GetContextObject();
                // TryParse leaves the flag false when the setting is absent or not a boolean.
                bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["DisableServiceAttributes"], out m_disableServiceAttributeFeatures);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "ctor", ex);
                throw;
            }
        }

        /// <summary>
        /// Constructor for calls that use only the client communicator. No session objects or
        /// document writer are created, so the execution and parsing methods cannot be used on this
        /// instance. The parameter is only traced.
        /// </summary>
        public ServiceExecutor(bool securityCalls)
        {
            string traceMessage = string.Empty;
            try
            {
                _traceCategory = "ServiceExecutor()";
                traceMessage = string.Format("ctor(securityCalls={0})", securityCalls);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                _clientCommunicator = new Norvano.VW.RT.Communicator.ClientCommunicator().GetClientCommunicator();
                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Client Communicator Object Created Successfully.");
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "ctor", ex);
                throw;
            }
        }

        #endregion

        #region IServiceExecutor Implementations

        /// <summary>
        /// Starts a new service call. Reset runs first so nothing from an earlier call leaks in.
        /// The names are set before SetILBO because SetILBO looks up the screen with
        /// m_sActivityName.
        /// </summary>
        public void SetExecutionContext(string sComponentName, string sServiceName, string sActivityName, string sILBOCode)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetExecutionContext(sComponentName={0}, sServiceName={1}, sActivityName={2}, sILBOCode={3})", sComponentName, sServiceName, sActivityName, sILBOCode);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                Reset();
                m_sComponentName = sComponentName;
                m_sServiceName = sServiceName;
                m_sActivityName = sActivityName;
                m_sInitiatorILBO = sILBOCode;
                SetILBO(m_sInitiatorILBO);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SEC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Sets the feature flags for the call; a reporting service always also zips its reply.
        /// Call this after SetExecutionContext, because Reset clears these flags.
        /// </summary>
        public void SetServiceAttributes(bool zipped, bool reporting, bool cacheServiceTD)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetServiceAttributes(zipped={0}, reporting={1}, cacheServiceTD={2})", zipped, reporting, cacheServiceTD);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                m_serviceAttributes.ZipIt = zipped;
                m_serviceAttributes.ReportingService = reporting;
                if (m_serviceAttributes.ReportingService)
                {
                    m_serviceAttributes.ZipIt = true;
                }
                m_serviceAttributes.CacheIt = cacheServiceTD;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SSA-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Makes the cache key come from a control view value at call time. It only takes effect
        /// once an initiator ILBO is set, and it must follow SetExecutionContext because Reset
        /// empties the key.
        /// </summary>
        public void SetServiceKeyDataSource(string sControlID, string sViewName, bool isInvalidateKey)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetServiceKeyDataSource(sControlID={0}, sViewName={1}, isInvalidateKey={2})", sControlID, sViewName, isInvalidateKey);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                if (m_sInitiatorILBO != null)
                {
                    m_serviceKey = new ServiceKey();
                    m_serviceKey.m_sControl = sControlID;
                    m_serviceKey.m_sView = sViewName;
                    m_serviceKey.m_sKeyValue = String.Empty;
                    m_serviceKey.m_isInvalidateKey = isInvalidateKey;
                }
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SSKDS-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Makes the cache key a literal value. Clearing control and view makes
        /// IsDataSourceAvailable false, so BuildServiceCacheKeyFromDataSource returns keyValue as
        /// is.
        /// </summary>
        public void SetServiceKeyData(string keyValue, bool isInvalidateKey)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetServiceKeyData(keyValue={0}, isInvalidateKey={1})", keyValue, isInvalidateKey);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                if (m_sInitiatorILBO != null)
                {
                    m_serviceKey = new ServiceKey();
                    m_serviceKey.m_sControl = string.Empty;
                    m_serviceKey.m_sView = string.Empty;
                    m_serviceKey.m_sKeyValue = keyValue;
                    m_serviceKey.m_isInvalidateKey = isInvalidateKey;
                }
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SSKD-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Selects the segment that later SetService*Source calls attach to. An existing segment
        /// keeps its earlier mappings and only has its attributes overwritten.
        /// </summary>
        public void SetSegmentContext(string sSegmentName, string sSequenceNumber, bool bMultipleInstance, FlowAttribute nFlowDirection, bool bFilling)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetSegmentContext(sSegmentName={0}, sSequenceNumber={1}, bMultipleInstance={2}, nFlowDirection={3}, bFilling={4})",
                    sSegmentName, sSequenceNumber, bMultipleInstance, nFlowDirection, bFilling);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);

                if (!m_htSegments.Contains(sSegmentName))
                    m_htSegments[sSegmentName] = new CSegment();

                m_cCurrentSeg = (CSegment)m_htSegments[sSegmentName];
                m_cCurrentSeg.SequenceNumber = sSequenceNumber;
                m_cCurrentSeg.MultiInstance = bMultipleInstance;
                m_cCurrentSeg.Filling = bFilling;
                m_cCurrentSeg.FlowDirection = nFlowDirection;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SSCtx-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Overload with an empty precision type, which skips the precision lookup in
        /// GetFieldValue.
        /// </summary>
        public void SetServiceDataSource(string sDataitemName, FlowAttribute nFlowAttribute, string sILBOCode, string sControlID, string viewName)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetServiceDataSource(sDataitemName={0}, nFlowAttribute={1}, sILBOCode={2}, sControlID={3}, viewName={4})",
                    sDataitemName, nFlowAttribute, sILBOCode, sControlID, viewName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                SetServiceDataSource(sDataitemName, nFlowAttribute, sILBOCode, sControlID, viewName, string.Empty);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SSDS-10", ex);
                throw;
            }
        }

        public void SetServiceDataSource(string sDataitemName, FlowAttribute nFlowAttribute, string sILBOCode, string sControlID, string viewName, string sPrecisionType)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetServiceDataSource(sDataitemName={0}, nFlowAttribute={1}, sILBOCode={2}, sControlID={3}, viewName={4}, sPrecisionType={5})",
                    sDataitemName, nFlowAttribute, sILBOCode, sControlID, viewName, sPrecisionType);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                // Registering the same data item again replaces its earlier mapping in the current
                // segment.
                m_cCurrentSeg.m_htDIViewMapping[sDataitemName] = new CDIViewMap();

                CDIViewMap oCDIViewMap = (CDIViewMap)m_cCurrentSeg.m_htDIViewMapping[sDataitemName];
                oCDIViewMap.m_enumFlowDirection = nFlowAttribute;
                oCDIViewMap.m_sILBO = sILBOCode;
                oCDIViewMap.m_sControl = sControlID;
                oCDIViewMap.m_sView = viewName;
                oCDIViewMap.m_sPrecisionType = sPrecisionType;
            }
            catch (System.Exception ex)
            {
                LogTraceException(traceMessage, "SE-SSDSx-10", ex);
                throw;
            }
        }


        /// <summary>
        /// Records a control property binding in the current segment; flowAttribute is only traced,
        /// because property bindings are only read from replies.
        /// </summary>
        public void SetServicePropertySource(string dataitemName, FlowAttribute flowAttribute, string controlID, string viewName, DIPropertyType propertyType, Web.Controls.PropertyNames propertyName)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetServicePropertySource(dataitemName={0}, flowAttribute={1}, controlID={2}, viewName={3}, propertyType={4}, propertyName={5})",
                    dataitemName, flowAttribute, controlID, viewName, propertyType, propertyName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                CDIControlPropertyMap cDIContPropDetails;
                cDIContPropDetails = m_cCurrentSeg.DIControlPropertyMapping[dataitemName] = new CDIControlPropertyMap();
                cDIContPropDetails.ControlID = controlID;
                cDIContPropDetails.ViewName = viewName;
                cDIContPropDetails.PropertyType = propertyType;
                cDIContPropDetails.PropertyName = propertyName;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SSPS-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Records a layout control property binding; GetFieldValue resolves the control through
        /// the initiator screen.
        /// </summary>
        public void SetServiceLayoutPropertySource(string dataitemName, FlowAttribute flowAttribute, string layoutControlID, DIPropertyType propertyType, Web.Controls.PropertyNames propertyName)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetServiceLayoutPropertySource(dataitemName={0}, flowAttribute={1}, layoutControlID={2}, propertyType={3}, propertyName={4})",
                    dataitemName, flowAttribute, layoutControlID, propertyType, propertyName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                CDILayoutControlPropertyMap cDILayoutContPropDetails;
                cDILayoutContPropDetails = m_cCurrentSeg.DILayoutControlPropertyMapping[dataitemName] = new CDILayoutControlPropertyMap();
                cDILayoutContPropDetails.ControlID = layoutControlID;
                cDILayoutContPropDetails.PropertyType = propertyType;
                cDILayoutContPropDetails.PropertyName = propertyName;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SSLPS-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Records a tab control property binding; GetFieldValue resolves the tab control through
        /// the initiator screen.
        /// </summary>
        public void SetServiceTabPropertySource(string dataitemName, FlowAttribute flowAttribute, string tabControlID, DIPropertyType propertyType, Web.Controls.PropertyNames propertyName)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetServiceTabPropertySource(dataitemName={0}, flowAttribute={1}, tabControlID={2}, propertyType={3}, propertyName={4})",
                    dataitemName, flowAttribute, tabControlID, propertyType, propertyName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                CDITabControlPropertyMap cDITabContPropDetails;
                cDITabContPropDetails = m_cCurrentSeg.DITabControlPropertyMapping[dataitemName] = new CDITabControlPropertyMap();
                cDITabContPropDetails.ControlID = tabControlID;
                cDITabContPropDetails.PropertyType = propertyType;
                cDITabContPropDetails.PropertyName = propertyName;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SSLPS-10", ex);
                throw;
            }
        }

        public void SetServiceDataSourceVariable(string sDataitemName, FlowAttribute nFlowAttribute, string sILBOCode, string sVariableName)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetServiceLayoutPropertySource(dataitemName={0}, flowAttribute={1}, sILBOCode={2}, sVariableName={3})",
                    sDataitemName, nFlowAttribute, sILBOCode, sVariableName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SSDSV-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronous start. Feature flags are checked first so that the cache lookup honours the
        /// disable setting. A cached reply returns an already completed result without building or
        /// sending a request.
        /// </summary>
        public IAsyncResult BeginExecuteService(AsyncCallback cb, VWRequestState reqState)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("BeginExecuteService(reqState.ServiceName={0})", reqState.ServiceName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                // Reset the extended reporting and zip attribute, if DisableServiceAttributes is true in Web.config
                // Reporting is a subset of Zip hence zip will also be true, if reporting is true.
                CheckToDisableServiceFeatures(reqState);

                // With caching on, this throws when no service key was set, because
                // BuildServiceCacheKeyFromDataSource requires one.
                VirtualWorksRT.tp.CacheBuilder.CacheItem cacheItem = IsServiceOutTDAvailableInCache();
                if (cacheItem != null)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Processing Service Request from Cached Data.");
                    return BeginExecuteServiceFromCache(cacheItem, cb, reqState);
                }
                else
                {
                    TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Processing Service Request thru App Server.");
                    return BeginExecuteServiceOnServer(cb, reqState);
                }
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-BExSe-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Completes an asynchronous call from either the server or the cache. It parses the reply,
        /// updates the cache, turns errors into messages and applies deferred changes on success.
        /// It returns the transaction outcome.
        /// </summary>
        public Boolean EndExecuteService(IAsyncResult ar)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = "EndExecuteService(ar)";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);

                //Get the response from the response state
                VWAsyncResult asyncResult = ar as VWAsyncResult;
                // The response state carries either text or compressed bytes; the request state
                // supplies the service name for tracing.
                VWResponseState resState = asyncResult.ResponseState;
                VWRequestState reqState = asyncResult.AsyncState as VWRequestState;
                // Get the Response out as string and initialize the property to default
                m_sOutTD = resState.OutMTD;
                outMTDInBytes = resState.OutMTDInBytes;
                // Cleared before parsing so the callbacks write to controls, not to the
                // authorization lists.
                m_bCalledSecurityInfo = false;

                // Parse the tweeted response and populate the controls with the data

                if (outMTDInBytes == null)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Received OutTD for the Service :\"{0}\" As String.", reqState.ServiceName));
                    TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format(" OutTD: \"{0}\" ", m_sOutTD));
                    ParseMTD(m_sOutTD);
                }
                else
                {
                    TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Received OutTD for the Service :\"{0}\" As Stream.", reqState.ServiceName));
                    ParseMTDBytes(outMTDInBytes, m_serviceAttributes.ReportingService);
                }
                // Invalidation and persistence run after parsing because both depend on the
                // outcome set by GetContext during the parse.
                CheckAndInvalidateCache();

                PersistServiceOutTDinCache(resState);

                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Parsing Error Segment from the OutTD.");
                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Error Segment Count :- {0}",m_htErrorSegment.Count));

                // SortedList orders the errors by record instance, so messages are added in
                // instance order.
                SortedList SortedHt = new SortedList(m_htErrorSegment); 
                foreach (DictionaryEntry de in SortedHt)
                {
                    // Errors without a focus segment or data item become plain messages; the
                    // others are tied to a control, view and row.
                    if (String.IsNullOrEmpty(((Hashtable)de.Value)["focusdatasegment"].ToString()) || String.IsNullOrEmpty(((Hashtable)de.Value)["focusdataitem"].ToString()))
                    {
                        m_IMessage.AddMessage(((Hashtable)de.Value)["errorno"].ToString(), ((Hashtable)de.Value)["errordesc"].ToString(), ((Hashtable)de.Value)["errorsource"].ToString(), ((Hashtable)de.Value)["correctiveaction"].ToString(), ((Hashtable)de.Value)["severity"].ToString());
                    }
                    else
                    {                           
                        string szTempSeg = ((Hashtable)de.Value)["focusdatasegment"].ToString().ToLower();
                        string szTempDI = ((Hashtable)de.Value)["focusdataitem"].ToString().ToLower();
                        string szFocusDI = ((Hashtable)de.Value)["focusdatainstance"].ToString();

                        // An empty or "0" instance becomes 1. For example, "0" gives 1 and "4"
                        // gives 4 before the deleted-row adjustment.
                        long FocusDI = Int64.Parse(((szFocusDI == null) || (szFocusDI == "") || (szFocusDI=="0")) ? "1" : szFocusDI);

                        // Looks up the mapping with lowercased names, so a segment or data item
                        // registered with capitals is not found here.
                        CDIViewMap tempCurrDIViewMap = (CDIViewMap)((CSegment)m_htSegments[szTempSeg]).m_htDIViewMapping[szTempDI];
                        IControl m_IControl = ((CILBO)m_htILBOs[tempCurrDIViewMap.m_sILBO]).m_IILBO.GetControl(tempCurrDIViewMap.m_sControl);
                        if (m_IControl is IMultiInstanceControl)
                        {
                            // The reply counts rows including deleted ones, while the grid shows
                            // them removed. For example, instance 5 with 2 deleted rows becomes
                            // row 3.
                            long numDeletedInst = ((IMultiInstanceControl)m_IControl).GetNumDeletedInst();
                            FocusDI -= numDeletedInst;
                        }
                        szFocusDI = FocusDI.ToString();

                        m_IMessage.AddMessageEx(((Hashtable)de.Value)["errorno"].ToString(), ((Hashtable)de.Value)["errordesc"].ToString(), ((Hashtable)de.Value)["errorsource"].ToString(), ((Hashtable)de.Value)["correctiveaction"].ToString(), ((Hashtable)de.Value)["severity"].ToString(), tempCurrDIViewMap.m_sControl, tempCurrDIViewMap.m_sView, szFocusDI);
                    }
                }
                // Passes the error count as the record instance to log, so only the error whose
                // instance equals the count is written.
                WriteErrorIntoLog(m_htErrorSegment.Count, "");
                bool transOutcome = GetTransactionOutcome();
                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Transaction Out Come for the Service :\"{0}\" is {1}.", reqState.ServiceName, transOutcome));
                // Deferred view values and deleted-row removal are applied only on success, so a
                // failed call leaves the grid and lists as the user had them.
                if (transOutcome)
                {
                    // Sync all the View With Update Status as Yes
                    try
                    {
                        IEnumerator it = m_alViewsTobeSynchronised.GetEnumerator();
                        while (it.MoveNext())
                        {
                            CViewSyncData oCViewSyncData = (CViewSyncData)it.Current;
                            // Deferred values are always written to instance 0.
                            oCViewSyncData.cPtr.SetControlValue(oCViewSyncData.viewName, oCViewSyncData.sViewValue, 0);
                        }
                        // Cleared so a later call on this instance does not apply these values
                        // again.
                        m_alViewsTobeSynchronised.Clear();
                        TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Remove Deleted Rows for all the Grid Controls mapped to IN Segment.");
                        // Each grid registered by BuildInTD for a flowIn segment now drops its
                        // rows marked deleted.
                        it = m_alMultilinesMappedToINSeg.GetEnumerator();
                        while (it.MoveNext())
                        {
                            IMultiInstanceControl oIMultiInstanceControl = it.Current as IMultiInstanceControl;
                            TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Remove Deleted Rows For the IMultiInstanceControl :\"{0}\".", oIMultiInstanceControl.GetControlName()));
                            oIMultiInstanceControl.RemoveDeletedRows();
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to Sync View/Remove Deleted Rows. Error- {0}", ex.Message));
                        TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, ex.Message);
                        throw new Exception("Failed to Sync View/Remove Deleted Rows.", ex);
                    }

                    // Send a mail if it is TRNS and LINK type
                    try
                    {
                        // A null task type makes ToLower throw; the catch below only traces it, so
                        // mail problems never change the returned outcome.
                        string strTaskType = IContextObj.GetContextValue("SCT_LASTTASK_TYPE") as string;
                        strTaskType = strTaskType.ToLower();
                        // Only "trans", "submit" and "link" tasks (after lowercasing) can send
                        // mail.
                        if ((String.CompareOrdinal(strTaskType, "trans") == 0) || (String.CompareOrdinal(strTaskType, "submit") == 0) || (String.CompareOrdinal(strTaskType, "link") == 0))
                        {
                            string szRoleName = ((string)IContextObj.GetContextValue("SCT_LOGINROLE")).ToLower();
                            string szOuId = ((string)IContextObj.GetContextValue("SCT_LOGINOU")).ToLower();
                            // SendMail starts the send on another thread and returns at once.
                            SendMail(m_sOutTD, szRoleName, szOuId, m_sServiceName);
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to Send Mail. Error- {0}", ex.Message));
                    }
                }
                return transOutcome;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-EExSe-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronous execution: build the request, form the router key, send, parse the reply and
        /// apply the outcome. It returns the transaction outcome. A CRVWException from any step is
        /// added as a message and rethrown wrapped in Exception.
        /// </summary>
        public bool ExecuteService()
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = "ExecuteService()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                string sTD = null;
                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Building INTD..");
                // BuildInTD must come first because it sets m_sServiceOUId, _roleName and
                // _segmentationKey, which the router key reads.
                BuildInTD();

                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Forming Rounter Key..");
                // For component "C", OU "2" and service "S", the key starts as "C::2::0::S::" and
                // gets one more digit below.
                string routerKey = m_sComponentName + "::" + m_sServiceOUId + "::0::" + m_sServiceName + "::";
                try
                {
                    IObjectBroker oIObjectBroker = m_ISessionManager.GetObjectBroker();
                    IILBO oScrTemp = oIObjectBroker.GetScreenObject(m_sActivityName, m_sInitiatorILBO);
                    m_sExtended = (string)oScrTemp.GetContextValue("ICT_EDKSCREEN");

                    // Only an extended-screen value of exactly "TRUE" appends "0"; null or any
                    // other value appends "1", giving "C::2::0::S::1" in the example above.
                    if (m_sExtended == null)
                    {
                        routerKey += "1";
                    }
                    else if (m_sExtended == "TRUE")
                    {
                        routerKey += "0";
                    }
                    else
                    {
                        routerKey += "1";
                    }

                    // When CommunicatorType is "1", audit state, EDK version, user, role,
                    // language, dynamic flag, segmentation key and operation timeout are appended,
                    // each after "::".
                    if (System.Configuration.ConfigurationManager.AppSettings["CommunicatorType"] == "1")
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Forming Additional Rounter Key for WCF Service..");
                        Cwebconfig wConfig = new Cwebconfig();
                        string AuditState = wConfig.GetAppSettings("AuditState");
                        string strEDKVersion = wConfig.GetAppSettings("EDKVersion");
                        // An empty AuditState is sent as "0"; a null one appends nothing after the
                        // separator.
                        routerKey += "::" + (AuditState == "" ? "0" : AuditState);
                        // An initiator screen flagged ICT_iEDKSCREEN "TRUE" sends "IEDK";
                        // otherwise the EDKVersion setting is sent in upper case, or nothing if it
                        // is missing.
                        routerKey += "::" + (((string)((CILBO)m_htILBOs[m_sInitiatorILBO]).m_IILBO.GetContextValue("ICT_iEDKSCREEN")) == "TRUE" ? "IEDK" : (strEDKVersion == null ? "" : strEDKVersion.ToUpperInvariant()));
                        routerKey += "::" + (string)IContextObj.GetContextValue("SCT_LOGINUSER");
                        routerKey += "::" + _roleName;
                        routerKey += "::" + (string)IContextObj.GetContextValue("SCT_LOGINLANGID");
                        routerKey += "::" + ((_isdynService) ? "1" : "0");
                        routerKey += "::" + _segmentationKey;
                        routerKey += "::" + m_ISessionManager.Context.OperationTimeout;
                    }
                }
                catch (Exception ex)
                {
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to form Router Key. Error- {0}", ex.Message));
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, ex.Message);
                    throw new Exception("Failed to form Router Key.", ex);
                }

                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Rounter Key : {0}", routerKey));
                try
                {
                    // Returns the document that BuildInTD assembled in the writer.
                    sTD = m_cSaxTA.MTAGetBOD();
                }
                catch (Exception ex)
                {
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to call MTAGetBOD. Error- {0}", ex.Message));
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, ex.Message);
                    throw new Exception("Failed to call MTAGetBOD.", ex);
                }
                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("GetBOD = {0}", sTD));

                try
                {
                    // In zipped mode the reply arrives as bytes; otherwise the bytes are nulled so
                    // GetLastOutMTD returns the text reply.
                    if (!m_disableServiceAttributeFeatures && m_serviceAttributes.ZipIt)
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Sending data to Transport Layer in Zipped Service Mode.");
                        _clientCommunicator.ProcessMTDWTRWZip(sTD, routerKey, (string)IContextObj.GetContextValue("SCT_SESSIONTOKEN"), ref outMTDInBytes);
                    }
                    else
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Sending data to Transport Layer.");
                        outMTDInBytes = null;
                        _clientCommunicator.ProcessMTDWTR(sTD, routerKey, (string)IContextObj.GetContextValue("SCT_SESSIONTOKEN"), ref m_sOutTD);
                    }
                }
                catch (CRVWException rvwExc)
                {
                    // Rethrown as a new CRVWException so the generic catch below does not wrap it;
                    // the outer CRVWException handler turns it into a message.
                    throw new CRVWException(rvwExc.GetErrorCode, rvwExc.Message);
                }
                catch (Exception ex)
                {
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to process Transaction Document. Error- {0}", ex.Message));
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, ex.Message);
                    // -999 tells WriteErrorIntoLog that this is a transport failure, so
                    // sErrorMessage is logged instead of an error record.
                    WriteErrorIntoLog(-999, ex.Message);
                    throw new Exception("Failed to process Transaction Document.", ex);
                }

                m_bCalledSecurityInfo = false;

                // Parse the tweeted response and populate the controls with the data
                if (!m_disableServiceAttributeFeatures && m_serviceAttributes.ZipIt)
                {
                    ParseMTDBytes(outMTDInBytes, m_serviceAttributes.ReportingService);
                }
                else
                {
                    ParseMTD(m_sOutTD);
                }

                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Parsing Error Segment from the OutTD.");
                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Error Segment Count :- {0}", m_htErrorSegment.Count));
                SortedList SortedHt = new SortedList(m_htErrorSegment);
                foreach (DictionaryEntry de in SortedHt)
                {
                    if (String.IsNullOrEmpty(((Hashtable)de.Value)["focusdatasegment"].ToString()) || String.IsNullOrEmpty(((Hashtable)de.Value)["focusdataitem"].ToString()))
                    {
                        m_IMessage.AddMessage(((Hashtable)de.Value)["errorno"].ToString(), ((Hashtable)de.Value)["errordesc"].ToString(), ((Hashtable)de.Value)["errorsource"].ToString(), ((Hashtable)de.Value)["correctiveaction"].ToString(), ((Hashtable)de.Value)["severity"].ToString());
                    }
                    else
                    {
                        string szTempSeg = ((Hashtable)de.Value)["focusdatasegment"].ToString().ToLower();
                        string szTempDI = ((Hashtable)de.Value)["focusdataitem"].ToString().ToLower();
                        string szFocusDI = ((Hashtable)de.Value)["focusdatainstance"].ToString();

                        long FocusDI = Int64.Parse(((szFocusDI == null) || (szFocusDI == "") || (szFocusDI=="0")) ? "1" : szFocusDI);

                        CDIViewMap tempCurrDIViewMap = (CDIViewMap)((CSegment)m_htSegments[szTempSeg]).m_htDIViewMapping[szTempDI];
                        IControl m_IControl = ((CILBO)m_htILBOs[tempCurrDIViewMap.m_sILBO]).m_IILBO.GetControl(tempCurrDIViewMap.m_sControl);
                        if (m_IControl is IMultiInstanceControl)
                        {
                            long numDeletedInst = ((IMultiInstanceControl)m_IControl).GetNumDeletedInst();
                            FocusDI -= numDeletedInst;
                        }
                        szFocusDI = FocusDI.ToString();

                        m_IMessage.AddMessageEx(((Hashtable)de.Value)["errorno"].ToString(), ((Hashtable)de.Value)["errordesc"].ToString(), ((Hashtable)de.Value)["errorsource"].ToString(), ((Hashtable)de.Value)["correctiveaction"].ToString(), ((Hashtable)de.Value)["severity"].ToString(), tempCurrDIViewMap.m_sControl, tempCurrDIViewMap.m_sView, szFocusDI);
                    }
                }
                WriteErrorIntoLog(m_htErrorSegment.Count, "");
                bool transOutcome = GetTransactionOutcome();
                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Transaction Out Come for the Service :\"{0}\" is {1}.", m_sServiceName, transOutcome));
                if (transOutcome)
                {
                    // Sync all the View With Update Status as Yes
                    try
                    {
                        IEnumerator it = m_alViewsTobeSynchronised.GetEnumerator();
                        while (it.MoveNext())
                        {
                            CViewSyncData oCViewSyncData = (CViewSyncData)it.Current;
                            oCViewSyncData.cPtr.SetControlValue(oCViewSyncData.viewName, oCViewSyncData.sViewValue, 0);
                        }
                        m_alViewsTobeSynchronised.Clear();
                        TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Remove Deleted Rows for all the Grid Controls mapped to IN Segment.");
                        it = m_alMultilinesMappedToINSeg.GetEnumerator();
                        while (it.MoveNext())
                        {
                            IMultiInstanceControl oIMultiInstanceControl = it.Current as IMultiInstanceControl;
                            TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Remove Deleted Rows For the IMultiInstanceControl :\"{0}\".", oIMultiInstanceControl.GetControlName()));
                            oIMultiInstanceControl.RemoveDeletedRows();
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to Sync View/Remove Deleted Rows. Error- {0}", ex.Message));
                        TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, ex.Message);
                        throw new Exception("Failed to Sync View/Remove Deleted Rows.", ex);
                    }

                    // Send a mail if it is TRNS and LINK type
                    string sServiceName = m_sServiceName;
                    try
                    {
                        string strTaskType = IContextObj.GetContextValue("SCT_LASTTASK_TYPE") as string;
                        strTaskType = strTaskType.ToLower();
                        if ((String.CompareOrdinal(strTaskType, "trans") == 0) || (String.CompareOrdinal(strTaskType, "submit") == 0) || (String.CompareOrdinal(strTaskType, "link") == 0))
                        {
                            string szRoleName = ((string)IContextObj.GetContextValue("SCT_LOGINROLE")).ToLower();
                            string szOuId = ((string)IContextObj.GetContextValue("SCT_LOGINOU")).ToLower();
                            SendMail(m_sOutTD, szRoleName, szOuId, sServiceName);
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to Send Mail. Error- {0}", ex.Message));
                    }
                }
                return transOutcome;
            }
            catch (CRVWException rvwEx)
            {
                // The error is reported with source "APP" and severity "5", then rethrown wrapped
                // so callers get a plain Exception with the CRVWException inside.
                m_IMessage.AddMessage(rvwEx.Source, rvwEx.GetMessage, "APP", string.Empty, "5");
                throw new Exception(rvwEx.Message, rvwEx);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-ExSe-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the flag set by GetContext; it is false unless the last parsed reply carried the
        /// success outcome.
        /// </summary>
        public bool GetTransactionOutcome()
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = "GetTransactionOutcome()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                return m_bTranSucceeded;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-GTOC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the last reply as text. Compressed replies are decompressed with GZip and
        /// decoded as UTF-8 each time this is called.
        /// </summary>
        public string GetLastOutMTD()
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = "GetLastOutMTD()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                if (outMTDInBytes == null)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Non Zipped Service.");
                    return m_sOutTD; // Non Zipped Service
                }
                else
                {
                    TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Zipped Service.");
                    string outData = string.Empty;
                    using (MemoryStream zippedFile = new MemoryStream(outMTDInBytes))
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Converting Bytes to String.");
                        using (GZipStream unZipStream = new GZipStream(zippedFile, CompressionMode.Decompress))
                        {
                            using (MemoryStream outStream = new MemoryStream())
                            {
                                InternalCopyTo(unZipStream, outStream);
                                outData = Encoding.UTF8.GetString(outStream.ToArray());
                            }
                        }
                    }
                    return outData;
                }
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-GLOTD-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the raw compressed bytes, or null after an uncompressed call.
        /// </summary>
        public byte[] GetLastOutMTDBytes()
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = "GetLastOutMTDBytes()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                return outMTDInBytes;

            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-GLOTDB-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds and sends the request like ExecuteService, but always in uncompressed form and
        /// without the extended router fields. It returns the raw reply without parsing it, and it
        /// leaves m_sOutTD and the outcome unchanged.
        /// </summary>
        public string GetServicePacket()
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = "GetServicePacket()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                string sTD = null, outMTD = null;
                BuildInTD();
                string routerKey = m_sComponentName + "::" + m_sServiceOUId + "::0::" + m_sServiceName + "::";
                try
                {
                    IObjectBroker oIObjectBroker = m_ISessionManager.GetObjectBroker();
                    IILBO oScrTemp = oIObjectBroker.GetScreenObject(m_sActivityName, m_sInitiatorILBO);
                    m_sExtended = (string)oScrTemp.GetContextValue("ICT_EDKSCREEN");

                    if (m_sExtended == null)
                    {
                        routerKey += "1";
                    }
                    else if (m_sExtended == "TRUE")
                    {
                        routerKey += "0";
                    }
                    else
                    {
                        routerKey += "1";
                    }
                }
                catch (Exception ex)
                {
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to form Router Key. Error- {0}", ex.Message));
                    throw new Exception("Failed to form Router Key.", ex);
                }

                try
                {
                    sTD = m_cSaxTA.MTAGetBOD();
                }
                catch (Exception ex)
                {
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to call MTAGetBOD. Error- {0}", ex.Message));
                    throw new Exception("Failed to call MTAGetBOD.", ex);
                }

                try
                {
                    _clientCommunicator.ProcessMTDWTR(sTD, routerKey, (string)IContextObj.GetContextValue("SCT_SESSIONTOKEN"), ref outMTD);
                }
                catch (Exception ex)
                {
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to process Transaction Document. Error- {0}", ex.Message));
                    throw new Exception("Failed to process Transaction Document.", ex);
                }
                return outMTD;

            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-GSP-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Starts a local callout call. Like SetExecutionContext it resets state, sets the activity
        /// before SetILBO and registers the initiator screen. It leaves m_sServiceName as it is.
        /// </summary>
        public void SetCalloutContext(string componentName, string activityName, string ilboCode, string calloutName)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetCalloutContext(componentName={0}, calloutMethodName={1}, activityName={2}, ilboCode={3})", componentName, calloutName, activityName, ilboCode);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                Reset();
                m_sComponentName = componentName;
                this._calloutName = calloutName;
                m_sActivityName = activityName;
                m_sInitiatorILBO = ilboCode;
                SetILBO(m_sInitiatorILBO);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SCOC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Callout counterpart of SetSegmentContext with the same reuse and selection behaviour.
        /// </summary>
        public void SetCalloutSegment(string segmentName, string sequenceNumber, bool multipleInstance, FlowAttribute flowDirection, bool filling)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetCalloutSegment(segmentName={0}, sequenceNumber={1}, multipleInstance={2}, flowDirection={3}, filling={4})", segmentName, sequenceNumber, multipleInstance, flowDirection, filling);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                if (!m_htSegments.Contains(segmentName))
                    m_htSegments[segmentName] = new CSegment();

                m_cCurrentSeg = (CSegment)m_htSegments[segmentName];
                m_cCurrentSeg.SequenceNumber = sequenceNumber;
                m_cCurrentSeg.MultiInstance = multipleInstance;
                m_cCurrentSeg.Filling = filling;
                m_cCurrentSeg.FlowDirection = flowDirection;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SSCtx-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Overload with an empty precision type, which skips the precision lookup.
        /// </summary>
        public void SetCalloutDataSource(string dataitemName, FlowAttribute flowAttribute, string controlID, string viewName)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetCalloutDataSource(dataitemName={0}, flowAttribute={1}, controlID={2}, viewName={3})", dataitemName, flowAttribute, controlID, viewName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                SetCalloutDataSource(dataitemName, flowAttribute, controlID, viewName, string.Empty);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SCODS-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Callout bindings always use the initiator ILBO, so callout data items cannot point at
        /// another screen.
        /// </summary>
        public void SetCalloutDataSource(string dataitemName, FlowAttribute flowAttribute, string controlID, string viewName, string precisionType)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetCalloutDataSource(dataitemName={0}, flowAttribute={1}, controlID={2}, viewName={3}, precisionType={4})",
                    dataitemName, flowAttribute, controlID, viewName, precisionType);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                CDIViewMap cDIDetails = new CDIViewMap();
                m_cCurrentSeg.m_htDIViewMapping[dataitemName] = cDIDetails;
                cDIDetails.m_enumFlowDirection = flowAttribute;
                cDIDetails.m_sControl = controlID;
                cDIDetails.m_sView = viewName;
                cDIDetails.m_sILBO = m_sInitiatorILBO;
                cDIDetails.m_sPrecisionType = precisionType;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SCODSx-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Records a control property binding for a callout in the current segment.
        /// </summary>
        public void SetCalloutPropertySource(string dataitemName, FlowAttribute flowAttribute, string controlID, string viewName, DIPropertyType propertyType, Web.Controls.PropertyNames propertyName)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetCalloutPropertySource(dataitemName={0}, flowAttribute={1}, controlID={2}, viewName={3}, propertyType={4}, propertyName={5})", dataitemName, flowAttribute, controlID, viewName, propertyType, propertyName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                CDIControlPropertyMap cDIContPropDetails;
                cDIContPropDetails = m_cCurrentSeg.DIControlPropertyMapping[dataitemName] = new CDIControlPropertyMap();
                cDIContPropDetails.ControlID = controlID;
                cDIContPropDetails.ViewName = viewName;
                cDIContPropDetails.PropertyType = propertyType;
                cDIContPropDetails.PropertyName = propertyName;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SCOPS-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Records a layout control property binding for a callout.
        /// </summary>
        public void SetCalloutLayoutPropertySource(string dataitemName, FlowAttribute flowAttribute, string layoutControlID, DIPropertyType propertyType, Web.Controls.PropertyNames propertyName)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetCalloutLayoutPropertySource(dataitemName={0}, flowAttribute={1}, layoutControlID={2}, propertyType={3}, propertyName={4})", dataitemName, flowAttribute, layoutControlID, propertyType, propertyName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                CDILayoutControlPropertyMap cds;
                cds = m_cCurrentSeg.DILayoutControlPropertyMapping[dataitemName] = new CDILayoutControlPropertyMap();
                cds.ControlID = layoutControlID;
                cds.PropertyType = propertyType;
                cds.PropertyName = propertyName;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SCOLPS-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Records a tab control property binding for a callout.
        /// </summary>
        public void SetCalloutTabPropertySource(string dataitemName, FlowAttribute flowAttribute, string tabControlID, DIPropertyType propertyType, Web.Controls.PropertyNames propertyName)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("SetCalloutTabPropertySource(dataitemName={0}, flowAttribute={1}, tabControlID={2}, propertyType={3}, propertyName={4})", dataitemName, flowAttribute, tabControlID, propertyType, propertyName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                CDITabControlPropertyMap cDITabContPropDetails;
                cDITabContPropDetails = m_cCurrentSeg.DITabControlPropertyMapping[dataitemName] = new CDITabControlPropertyMap();
                cDITabContPropDetails.ControlID = tabControlID;
                cDITabContPropDetails.PropertyType = propertyType;
                cDITabContPropDetails.PropertyName = propertyName;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-SCOTP-10", ex);
                throw;
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread through SendMailDelegate. It looks up the service in
        /// RT_ServiceMail.xml and sends the configured mails through CallMailObj. It returns false
        /// when the file or the reply cannot be loaded or an error occurs, and true otherwise,
        /// including when nothing matched.
        /// </summary>
        private bool SendMailAsync(string szMailType, string szOutTD, string szRoleName, string szOuId, string szServiceName, string szToAddress, string szToDispName)
        {
            try
            {
                XmlDocument objXmlDoc = new XmlDocument();
                // With no resolver, neither document fetches external DTDs or entities while
                // loading.
                objXmlDoc.XmlResolver = null;
                XmlDocument objXmlDocMTD = new XmlDocument();
                objXmlDocMTD.XmlResolver = null;
                string szMailFilePath = string.Empty;
                string szFieldChange1 = string.Empty;
                bool bSendEmail = false;
                string szTemp = string.Empty;

                szTemp = szToAddress;
                // The config folder is "ilrt" beside the directory that holds the assembly. For an
                // assembly in X\bin, the file read is X\ilrt\RT_ServiceMail.xml.
                string appBasePath = System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                szMailFilePath = System.IO.Path.GetDirectoryName(appBasePath) + @"\ilrt";
                // Without the file, no mail is sent and the method still returns true.
                if (System.IO.File.Exists(szMailFilePath + "/RT_ServiceMail.xml"))
                {
                    try
                    {
                        objXmlDoc.Load(szMailFilePath + "/RT_ServiceMail.xml");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.DefaultTraceListener oTrace = new System.Diagnostics.DefaultTraceListener();
                        oTrace.WriteLine("ServiceExecutor::SendMailAsync -- Couldnot load RT_ServiceMail.xml. Error : " + ex.Message);
                        oTrace = null;
                        return false;
                    }

                    // Lowercased, so service names in the file must be lowercase to match.
                    szServiceName = szServiceName.ToLower();
                    XmlElement objXmlService;

                    // Search the Service in the RT_ServiceMail.xml with ALL ROLE and ALL OU
                    objXmlService = (XmlElement)objXmlDoc.SelectSingleNode("servicemail/role[@name='']/ou[@id='']/service[@name='" + szServiceName + "']");

                    // Search the Service in the RT_ServiceMail.xml with Specified ROLE and ALL OU
                    if (objXmlService == null)
                    {
                        objXmlService = (XmlElement)objXmlDoc.SelectSingleNode("servicemail/role[@name='" + szRoleName + "']/ou[@id='']/service[@name='" + szServiceName + "']");
                    }

                    // Search the Service in the RT_ServiceMail.xml with Specified ROLE and Specified OU
                    if (objXmlService == null)
                    {
                        objXmlService = (XmlElement)objXmlDoc.SelectSingleNode("servicemail/role[@name='" + szRoleName + "']/ou[@id='" + szOuId + "']/service[@name='" + szServiceName + "']");
                    }

                    //  Now the mail has to be sent
                    if (objXmlService != null)
                    {
                        // Get the Server Name for the Mail Client
                        XmlElement objXmlClientDetails;
                        // A missing mailclient element throws here; the outer catch traces it and
                        // returns false.
                        objXmlClientDetails = (XmlElement)objXmlDoc.SelectSingleNode("servicemail/mailclient");

                        string szClientServer = string.Empty;
                        string szMailFile = string.Empty;
                        string szPassword = string.Empty;
                        szClientServer = objXmlClientDetails.GetAttribute("servername");
                        szMailFile = objXmlClientDetails.GetAttribute("mailfile");
                        szPassword = objXmlClientDetails.GetAttribute("password");

                        // Field-change checking is on only when the attribute is "yes" in any
                        // letter case; then mail depends on flagged records in the reply.
                        szFieldChange1 = objXmlService.GetAttribute("fieldchangechk").ToLower();
                        if (szFieldChange1 != null && szFieldChange1 != "" && szFieldChange1 == "yes")
                        {
                            //Load the OutTD to the XML Document
                            try
                            {
                                objXmlDocMTD.LoadXml(szOutTD);
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.DefaultTraceListener oTrace = new System.Diagnostics.DefaultTraceListener();
                                oTrace.WriteLine("ServiceExecutor::SendMailAsync -- Couldnot load the OutTD. Error : " + ex.Message);
                                oTrace = null;
                                return false;
                            }

                            // Now do the field Change for the Service
                            XmlElement objXmlSegments;
                            objXmlSegments = (XmlElement)objXmlService.SelectSingleNode("segments");

                            bool bSendMailToEachDI = false;
                            if (objXmlSegments != null)
                            {
                                // With "yes", each matching segment that has its own maildetails
                                // gets a separate mail.
                                if (objXmlSegments.GetAttribute("mailtoeachdi").ToLower() == "yes")
                                {
                                    bSendMailToEachDI = true;
                                }

                                XmlNodeList objSegmentNodes = objXmlSegments.SelectNodes("segment");
                                IEnumerator it = objSegmentNodes.GetEnumerator();
                                while (it.MoveNext())
                                {
                                    XmlElement objXmlSegmentConfig = (XmlElement)it.Current;

                                    // Segments are found under the VW-TD root by the configured
                                    // name, lowercased.
                                    XmlElement objXmlSegment = (XmlElement)objXmlDocMTD.SelectSingleNode("VW-TD/" + objXmlSegmentConfig.GetAttribute("name").ToLower());
                                    if (objXmlSegment != null)
                                    {
                                        // Records are elements named "I" plus the segment's seq
                                        // attribute. With seq "2" and dataitemname "Changed", the
                                        // query is I2[@changed='yes'].
                                        if (objXmlSegment.SelectNodes("I" + objXmlSegment.GetAttribute("seq") + "[@" + objXmlSegmentConfig.GetAttribute("dataitemname").ToLower() + "='yes']").Count > 0)
                                        {
                                            // Per-data-item mail uses that segment's maildetails
                                            // instead of the service's.
                                            if (bSendMailToEachDI && objXmlSegmentConfig.SelectSingleNode("maildetails") != null)
                                            {
                                                CallMailObj(szMailType, szClientServer, szMailFile, szPassword, szToAddress, szToDispName, "", (XmlElement)objXmlSegmentConfig.SelectSingleNode("maildetails"));
                                            }
                                            else
                                            {
                                                //email should be sent to multiple users - changePassword with Send Email option enabled

                                                if (szServiceName == "adm_user_userdtls_savesrv")
                                                {
                                                    XmlNodeList objsegmentitems = objXmlSegment.SelectNodes("I" + objXmlSegment.GetAttribute("seq") + "[@" + objXmlSegmentConfig.GetAttribute("dataitemname").ToLower() + "='yes']");

                                                    foreach (XmlElement objXmlElements in objsegmentitems)
                                                    {
                                                        szToAddress = objXmlElements.GetAttribute("email");
                                                        CallMailObj(szMailType, szClientServer, szMailFile, szPassword, szToAddress, "", szTemp, objXmlService);
                                                    }
                                                }
                                                else
                                                {
                                                    // Any other service mails once, after the first
                                                    // segment with a flagged record, so the loop stops
                                                    // there.
                                                    bSendEmail = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without field-change checking, this service mails the address in the
                            // first child of changepwd_segment in the reply; a missing segment or
                            // child sends nothing.
                            if (szServiceName == "changepwd_userdisable")
                            {
                                try
                                {
                                    objXmlDocMTD.LoadXml(szOutTD);
                                }
                                catch (Exception ex)
                                {
                                    System.Diagnostics.DefaultTraceListener oTrace = new System.Diagnostics.DefaultTraceListener();
                                    oTrace.WriteLine("ServiceExecutor::SendMailAsync -- Couldnot load the OutTD. Error : " + ex.Message);
                                    oTrace = null;
                                    return false;
                                }

                                XmlElement objXmlSegment = (XmlElement)objXmlDocMTD.SelectSingleNode("VW-TD/changepwd_segment");
                                if (objXmlSegment != null)
                                {
                                    if (objXmlSegment.FirstChild != null)
                                    {
                                        XmlElement objXmlElements1 = (XmlElement)objXmlSegment.FirstChild;
                                        szToAddress = objXmlElements1.GetAttribute("email");
                                        CallMailObj(szMailType, szClientServer, szMailFile, szPassword, szToAddress, "", "", objXmlService);
                                    }
                                }
                            }
                            else
                            {
                                bSendEmail = true;
                            }
                        }

                        // The single mail uses the service element's own mail details.
                        if (bSendEmail == true)
                        {
                            CallMailObj(szMailType, szClientServer, szMailFile, szPassword, szToAddress, szToDispName, "", objXmlService);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.DefaultTraceListener oTrace = new System.Diagnostics.DefaultTraceListener();
                oTrace.WriteLine("ServiceExecutor::SendMail -- Sending mail failed for the service: '" + szServiceName + "' and to the emailid: '" + szToAddress + "', due to the following error: " + ex.Message);
                oTrace = null;
                return false;
            }
        }

        /// <summary>
        /// Signature that matches SendMailAsync, so SendMail can start it with BeginInvoke.
        /// </summary>
        private delegate bool SendMailDelegate(string szMailType, string szOutTD, string szRoleName, string szOuId, string szServiceName, string szToEmailId, string szToEmailDispName);

        /// <summary>
        /// Delegate of the latest SendMail call; SendMailCallback ends the invocation through it.
        /// </summary>
        private SendMailDelegate asyncSendMail;

        /// <summary>
        /// Builds a servicemail XML envelope and hands it to the configured mail layer. Every value
        /// placed in it is escaped with SecurityElement.Escape. All failures are traced, not
        /// thrown.
        /// </summary>
        private void CallMailObj(string szMailType, string szClient, string szMailFile, string szPassword, string szToAddress, string szToDispName, string szToCCAddress, XmlElement objXmlMailDetailsElem)
        {
            try
            {
                string szSubject = string.Empty;
                string szBody = string.Empty;
                string szMailLayersApp = string.Empty;
                string szMailFromAddress = string.Empty;
                string szMailFromName = string.Empty;
                string szMailCCAddress = string.Empty;
                string szMailBCCAddress = string.Empty;
                string szSendMailChain = string.Empty;
                string szSendMailChainResult = string.Empty;

                Cwebconfig objConfig = new Cwebconfig();
                // An empty server name in the file falls back to the configured server name; if
                // that is also empty, only a trace line is written and the build continues.
                if (szClient == "")
                {
                    szClient = objConfig.GetServerName();
                    if (szClient == "")
                    {
                        System.Diagnostics.DefaultTraceListener oTrace = new System.Diagnostics.DefaultTraceListener();
                        oTrace.WriteLine("ServiceExecutor::CallMailObj -- MailServerName cannot be blank in RT_ServiceMail.xml");
                        oTrace = null;
                    }
                }

                // The details element must contain a from element; without it the next line throws
                // and the mail is not sent.
                XmlElement objXmlEmailSectionElem = (XmlElement)objXmlMailDetailsElem.SelectSingleNode("from");
                szMailFromAddress = objXmlEmailSectionElem.GetAttribute("id");
                szMailFromName = objXmlEmailSectionElem.GetAttribute("name");


                // The CC address passed in by the caller comes first, then any ccid attributes of
                // the children of the to element.
                if (szToCCAddress != "")
                {
                    szMailCCAddress = "<cc id=\"" + SecurityElement.Escape(szToCCAddress) + "\"/>";
                }

                XmlElement objToListElem;
                objXmlEmailSectionElem = (XmlElement)objXmlMailDetailsElem.SelectSingleNode("to");
                objToListElem = (XmlElement)objXmlEmailSectionElem.FirstChild;

                // Each child of the to element can add one cc and one bcc entry; its own recipient
                // attributes are not read.
                while (objToListElem != null)
                {
                    if (objToListElem.GetAttribute("ccid") != null && objToListElem.GetAttribute("ccid") != "")
                    {
                        szMailCCAddress = szMailCCAddress + "<cc id=\"" + SecurityElement.Escape(objToListElem.GetAttribute("ccid")) + "\"/>";
                    }

                    if (objToListElem.GetAttribute("bccid") != null && objToListElem.GetAttribute("bccid") != "")
                    {
                        szMailBCCAddress = szMailBCCAddress + "<bcc id=\"" + SecurityElement.Escape(objToListElem.GetAttribute("bccid")) + "\"/>";
                    }
                    objToListElem = (XmlElement)objToListElem.NextSibling;
                }

                szSubject = objXmlMailDetailsElem.SelectSingleNode("subject").InnerText;
                szBody = objXmlMailDetailsElem.SelectSingleNode("body").InnerText;

                // The envelope has the shape servicemail(from, to(ccid, bccid), subject, body),
                // with the mail type, server, mail file and password as attributes of the root.
                szSendMailChain = "<servicemail mailtype=\"" + SecurityElement.Escape(szMailType) + "\" servername=\"" + SecurityElement.Escape(szClient) + "\" mailfile=\"" + SecurityElement.Escape(szMailFile) + "\" password=\"" + SecurityElement.Escape(szPassword) + "\">";

                szSendMailChain = szSendMailChain + "<from id=\"" + SecurityElement.Escape(szMailFromAddress) + "\" name=\"" + SecurityElement.Escape(szMailFromName) + "\"/>";

                szSendMailChain = szSendMailChain + "<to id=\"" + SecurityElement.Escape(szToAddress) + "\" name=\"" + SecurityElement.Escape(szToDispName) + "\">";
                szSendMailChain = szSendMailChain + "<ccid>" + szMailCCAddress + "</ccid>";
                szSendMailChain = szSendMailChain + "<bccid>" + szMailBCCAddress + "</bccid>";
                szSendMailChain = szSendMailChain + "</to>";
                szSendMailChain = szSendMailChain + "<subject>" + SecurityElement.Escape(szSubject) + "</subject>";
                szSendMailChain = szSendMailChain + "<body>" + SecurityElement.Escape(szBody) + "</body>";

                szSendMailChain = szSendMailChain + "</servicemail>";

                // MailLayer picks the sender, in upper case. It defaults to "APP" when missing or
                // empty.
                string szMailAppLayer = objConfig.GetAppSettings("MailLayer");
                if (szMailAppLayer != null && szMailAppLayer != "")
                {
                    szMailLayersApp = szMailAppLayer.ToUpper();
                }

                if (szMailLayersApp == "")
                {
                    szMailLayersApp = "APP";
                }

                switch (szMailLayersApp)
                {
                    // "WEB" sends from this process through CVWMail.
                    case "WEB":
                        CVWMail objWebMail;
                        objWebMail = new CVWMail();
                        objWebMail.SendMail(szSendMailChain, ref szSendMailChainResult);
                        objWebMail = null;
                        break;

                    // "APP" sends the envelope through the client communicator.
                    case "APP":
                        _clientCommunicator.SendMail(szSendMailChain, ref szSendMailChainResult);
                        break;

                    // Any other layer value only writes a trace line, and no mail is sent.
                    default:
                        System.Diagnostics.DefaultTraceListener oTrace = new System.Diagnostics.DefaultTraceListener();
                        oTrace.WriteLine("ServiceExecutor::CallMailObj -- Mail layer specified in web.config is invalid");
                        oTrace = null;
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.DefaultTraceListener oTrace = new System.Diagnostics.DefaultTraceListener();
                oTrace.WriteLine("ServiceExecutor::CallMailObj -- Sending mail failed for the emailid: '" + szToAddress + "', due to the following error: " + ex.Message);
                oTrace = null;
            }
        }

        /// <summary>
        /// Ends the asynchronous SendMailAsync call; its boolean result is discarded.
        /// </summary>
        private void SendMailCallback(IAsyncResult ar)
        {
            asyncSendMail.EndInvoke(ar);
        }


        /// <summary>
        /// Callout execution. It builds the request, runs CalloutService with the component and
        /// callout name, and parses the reply into the controls. It reports errors and, on success,
        /// applies deferred changes. It sends no mail and returns true whenever no exception
        /// occurs; the real outcome is read with GetTransactionOutcome.
        /// </summary>
        public bool ExecuteCalloutService()
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = "ExecuteCalloutService()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                string sTD = null;
                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Building INTD..");

                BuildInTD();

                try
                {
                    sTD = m_cSaxTA.MTAGetBOD();
                }
                catch (Exception ex)
                {
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("ExecuteCalloutService - Failed to call MTAGetBOD. Error- {0}", ex.Message));
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, ex.Message);
                    throw new Exception("ExecuteCalloutService() - Failed to call MTAGetBOD.", ex);
                }
                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("GetBOD = {0}", sTD));

                // Call Execute from the CalloutService Class
                CalloutService objCalloutService = new CalloutService();
                // The callout fills m_sOutTD directly; compressed replies are not used on this
                // path.
                objCalloutService.ProcessCallout(m_sComponentName, _calloutName, sTD, out m_sOutTD);

                //Parse the tweeted response and populate the controls with the data
                this.ParseMTD(m_sOutTD);

                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Parsing Error Segment from the OutTD.");
                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Error Segment Count :- {0}", m_htErrorSegment.Count));
                SortedList SortedHt = new SortedList(m_htErrorSegment);
                foreach (DictionaryEntry de in SortedHt)
                {
                    if (String.IsNullOrEmpty(((Hashtable)de.Value)["focusdatasegment"].ToString()) || String.IsNullOrEmpty(((Hashtable)de.Value)["focusdataitem"].ToString()))
                    {
                        m_IMessage.AddMessage(((Hashtable)de.Value)["errorno"].ToString(), ((Hashtable)de.Value)["errordesc"].ToString(), ((Hashtable)de.Value)["errorsource"].ToString(), ((Hashtable)de.Value)["correctiveaction"].ToString(), ((Hashtable)de.Value)["severity"].ToString());
                    }
                    else
                    {
                        string szTempSeg = ((Hashtable)de.Value)["focusdatasegment"].ToString().ToLower();
                        string szTempDI = ((Hashtable)de.Value)["focusdataitem"].ToString().ToLower();
                        string szFocusDI = ((Hashtable)de.Value)["focusdatainstance"].ToString();

                        long FocusDI = Int64.Parse(((szFocusDI == null) || (szFocusDI == "") || (szFocusDI=="0")) ? "1" : szFocusDI);

                        CDIViewMap tempCurrDIViewMap = (CDIViewMap)((CSegment)m_htSegments[szTempSeg]).m_htDIViewMapping[szTempDI];
                        IControl m_IControl = ((CILBO)m_htILBOs[tempCurrDIViewMap.m_sILBO]).m_IILBO.GetControl(tempCurrDIViewMap.m_sControl);
                        if (m_IControl is IMultiInstanceControl)
                        {
                            long numDeletedInst = ((IMultiInstanceControl)m_IControl).GetNumDeletedInst();
                            FocusDI -= numDeletedInst;
                        }
                        szFocusDI = FocusDI.ToString();

                        m_IMessage.AddMessageEx(((Hashtable)de.Value)["errorno"].ToString(), ((Hashtable)de.Value)["errordesc"].ToString(), ((Hashtable)de.Value)["errorsource"].ToString(), ((Hashtable)de.Value)["correctiveaction"].ToString(), ((Hashtable)de.Value)["severity"].ToString(), tempCurrDIViewMap.m_sControl, tempCurrDIViewMap.m_sView, szFocusDI);
                    }
                }

                WriteErrorIntoLog(m_htErrorSegment.Count, "");
                bool transOutcome = GetTransactionOutcome();
                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Transaction Out Come for the Service :\"{0}\" is {1}.", m_sServiceName, transOutcome));
                if (transOutcome)
                {
                    // Sync all the View With Update Status as Yes
                    try
                    {
                        IEnumerator it = m_alViewsTobeSynchronised.GetEnumerator();
                        while (it.MoveNext())
                        {
                            CViewSyncData oCViewSyncData = (CViewSyncData)it.Current;
                            oCViewSyncData.cPtr.SetControlValue(oCViewSyncData.viewName, oCViewSyncData.sViewValue, 0);
                        }
                        m_alViewsTobeSynchronised.Clear();
                        TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Remove Deleted Rows for all the Grid Controls mapped to IN Segment.");
                        it = m_alMultilinesMappedToINSeg.GetEnumerator();
                        while (it.MoveNext())
                        {
                            IMultiInstanceControl oIMultiInstanceControl = it.Current as IMultiInstanceControl;
                            TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Remove Deleted Rows For the IMultiInstanceControl :\"{0}\".", oIMultiInstanceControl.GetControlName()));
                            oIMultiInstanceControl.RemoveDeletedRows();
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to Sync View/Remove Deleted Rows. Error- {0}", ex.Message));
                        TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, ex.Message);
                        throw new Exception("Failed to Sync View/Remove Deleted Rows.", ex);
                    }
                }

                // True here only means the callout ran; a failed transaction still returns true.
                return true;
            }
            catch (CRVWException crvwEx)
            {
                m_IMessage.AddMessage(crvwEx.Source, crvwEx.GetMessage, "APP", string.Empty, "5");
                throw new Exception(crvwEx.Message, crvwEx);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-ECOS-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Fetches authorized sub-activities and OUs and stores them in the session's authorization
        /// lists. Setting m_bCalledSecurityInfo before parsing sends the callbacks to
        /// SetAuthorizationInfo instead of to controls.
        /// </summary>
        public void GetSecurityInfo(string sSessionToken, string sComponentName, string sActivityName, string sOUId, bool bNeedOUList)
        {
            string traceMessage = string.Empty;
            try
            {
                // The session token is masked in the trace.
                traceMessage = string.Format("GetSecurityInfo(sSessionToken={0}, sComponentName={1}, sActivityName={2}, sOUId={3}, bNeedOUList={4})", "***", sComponentName, sActivityName, sOUId, bNeedOUList);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                string outTD = null;

                try
                {
                    // The language comes from the session context, not from a parameter.
                    _clientCommunicator.GetAuthorizedLinks(sSessionToken, sOUId, (string)m_ISessionManager.GetContextObject().GetContextValue("SCT_LOGINLANGID"), sComponentName, sActivityName, bNeedOUList, ref outTD);
                    m_sOutTD = outTD;
                }
                catch (CRVWException rvwExc)
                {
                    m_IMessage.AddMessage(rvwExc.Source, rvwExc.GetMessage, "APP", string.Empty, "5");
                    throw new Exception(rvwExc.Message, rvwExc);
                }
                catch (Exception ex)
                {
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("GetAuthorizedLinks() failed. Error- {0}", ex.Message));
                    throw new Exception("GetAuthorizedLinks() failed.", ex);
                }

                // Set before parsing because ClearAuthorizationInfo and SetAuthorizationInfo store
                // their lists under m_sActivityName.
                m_sActivityName = sActivityName;
                m_bCalledSecurityInfo = true;
                this.ParseMTD(outTD);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-GSI-10", ex);
                throw;
            }
        }
        /// <summary>
        /// Creates a time-based one-time passcode from the session's two-factor settings and sends
        /// it by the configured channel. CommunicationMode "3" returns without sending.
        /// </summary>
        public void GenerateAndSendPasscode(int msgtype)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("GenerateAndSendPasscode(msgtype={0})", msgtype);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                string szMailFilePath = string.Empty;
                IDictionary<string, string> attrs = (IDictionary<string, string>)IContextObj.GetContextValue("SCT_2FACOLLECTION");
                if (attrs["CommunicationMode"] == "3")
                    return;
                Base32Encoder encoder = new Base32Encoder();
                // The decoded secret, time to live and key length give the code. Formatting with
                // KeyLength zeros pads it, so 4213 with KeyLength 6 becomes "004213".
                string code = Convert.ToInt64(TimeBasedOneTimeCode.GetPasscode(encoder.Decode(attrs["SecretKey"].ToString()),
                              Convert.ToInt32(attrs["TimetoLive"]), Convert.ToInt32(attrs["KeyLength"]))).ToString(new string('0', Convert.ToInt32(attrs["KeyLength"])));
                CSendOneTimePasscode sendOTP = new CSendOneTimePasscode();
                IDictionary<string, string> receiverDetails = new Dictionary<string, string>();
                // Email and mobile number both come from the settings; CC and BCC are left empty.
                receiverDetails.Add("receiverToIDs", attrs["EmailId"].ToString());
                receiverDetails.Add("receiverCCIDs", string.Empty);
                receiverDetails.Add("receiverBCCIDs", string.Empty);
                receiverDetails.Add("receiverMobileID", attrs["MobileNo"].ToString());
                string segment = m_ISessionManager.GetDeploymentSegmentationName();
                // The sender implementation is chosen by CommunicationType and the deployment
                // segment.
                ISendOneTimePasscode sendPasscodeType = sendOTP.GetSendOneTimePasscodeType(attrs["CommunicationType"].ToString(), segment);
                sendPasscodeType.SendPassCode((string)IContextObj.GetContextValue("SCT_LOGINUSER"), receiverDetails, code, msgtype, segment, Convert.ToInt32(IContextObj.GetContextValue("SCT_LOGINLANGID")));

            }
            catch (System.Exception ex)
            {
                LogTraceException(traceMessage, "SE-GASP-10", ex);
                throw;
            }
        }
        /// <summary>
        /// Checks a user-entered passcode against the session's two-factor settings. Non-numeric
        /// input returns false at once. Parsing as int drops leading zeros, so "004213" is checked
        /// as 4213.
        /// </summary>
        public bool IsValid(string inputValue)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("IsValid(inputcode={0})", "***");
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                IDictionary<string, string> attrs = (IDictionary<string, string>)IContextObj.GetContextValue("SCT_2FACOLLECTION");
                Base32Encoder encoder = new Base32Encoder();
                int code;
                bool value = int.TryParse(inputValue, out code);
                if (!value)
                    return false;
                return TimeBasedOneTimeCode.IsValid(encoder.Decode(attrs["SecretKey"].ToString()), code, 1,
                    Convert.ToInt32(attrs["TimetoLive"]), Convert.ToInt32(attrs["KeyLength"]));
            }
            catch (System.Exception ex)
            {
                LogTraceException(traceMessage, "SE-ISV-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Draws 10 bytes from the cryptographic random generator and Base32-encodes them. Any
        /// character outside A–Z, a–z and 0–7 is replaced with "=".
        /// </summary>
        private string GenerateSecretKey()
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = "GenerateSecretKey()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                byte[] bytes = new byte[10];
                RandomNumberGenerator random = RandomNumberGenerator.Create();
                random.GetBytes(bytes);
                Base32Encoder encoder = new Base32Encoder();
                return Regex.Replace(encoder.Encode(bytes), "[^A-Za-z0-7]", "=");
            }
            catch (System.Exception ex)
            {
                LogTraceException(traceMessage, "SE-ISV-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Forwards the user, role, OU, activity and ILBO check to the communicator; note that
        /// langId is passed last there.
        /// </summary>
        public bool AssertUserRoleOUActIlbo(string userName, string roleName, string ouId, string langId, string activityName, string ilboName)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("AssertUserRoleOUActIlbo(userName={0}, roleName={1}, ouId={2}, langId={3}, activityName={4}, ilboName={5})", userName, roleName, ouId, langId, activityName, ilboName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                return _clientCommunicator.AssertUserRoleOUActIlbo(userName, roleName, ouId, activityName, ilboName, langId);
            }
            catch (CRVWException rvwEx)
            {
                throw rvwEx;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-AUROUAI-10", ex);
                throw;
            }
        }

        /// <summary>
        /// The result starts true and is overwritten by the communicator through the ref argument.
        /// </summary>
        public bool IsActivityAuthorized(string sComponentName, string sActivityName, string szOUID)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("IsActivityAuthorized(sComponentName={0}, sActivityName={1}, szOUID={2})", sComponentName, sActivityName, szOUID);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                bool boolResult = true;
                _clientCommunicator.IsActivityAuthorized((string)IContextObj.GetContextValue("SCT_SESSIONTOKEN"), szOUID, (string)IContextObj.GetContextValue("SCT_LOGINLANGID"), sComponentName, sActivityName, ref boolResult);
                return boolResult;
            }
            catch (CRVWException rvwEx)
            {
                m_IMessage.AddMessage(rvwEx.Source, rvwEx.GetMessage, "APP", string.Empty, "5");
                throw new Exception(rvwEx.Message, rvwEx);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-IsAA-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Same pattern as IsActivityAuthorized, narrowed to one ILBO task.
        /// </summary>
        public bool IsActivityTaskAuthorized(string sComponentName, string sActivityName, string sOUID, string sILBOCode, string sTaskName)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("IsActivityTaskAuthorized(sComponentName={0}, sActivityName={1}, sOUID={2}, sILBOCode={3}, sTaskName={4})", sComponentName, sActivityName, sOUID, sILBOCode, sTaskName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                bool boolResult = true;
                _clientCommunicator.IsActivityTaskAuthorized((string)IContextObj.GetContextValue("SCT_SESSIONTOKEN"), sOUID, (string)IContextObj.GetContextValue("SCT_LOGINLANGID"), sComponentName, sActivityName, sILBOCode, sTaskName, ref boolResult);
                return boolResult;
            }
            catch (CRVWException rvwEx)
            {
                m_IMessage.AddMessage(rvwEx.Source, rvwEx.GetMessage, "APP", string.Empty, "5");
                throw new Exception(rvwEx.Message, rvwEx);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-IsATA-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Records an activity event. It is skipped when the session request id or the token is
        /// missing, and every failure is only traced, so auditing never breaks the caller.
        /// </summary>
        public void AuditActivitySession(string sActivityName, string sEventName, DateTime dtStartTime, DateTime dtEndTime, string sTskStatus)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("AuditActivitySession(sActivityName={0}, sEventName={1}, dtStartTime={2}, dtEndTime={3}, sTskStatus={4})", sActivityName, sEventName, dtStartTime, dtEndTime, sTskStatus);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);

                string szReqID = (string)System.Web.HttpContext.Current.Session["RequestID"];
                string szToken = (string)IContextObj.GetContextValue("SCT_SESSIONTOKEN");

                if (szToken != null && szReqID != null)
                {
                    _clientCommunicator.AuditActivitySession(szToken, szReqID, sActivityName, sEventName, dtStartTime, dtEndTime, sTskStatus);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("ILRT - Error :: - AuditActivityFailed :: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Returns the communicator's string answer as is; it starts empty.
        /// </summary>
        public string IsILBOGridImpExpAuthorized(string sComponentName, string sActivityName, string sILBOCode, string sOUID, string sGridName)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("IsILBOGridImpExpAuthorized(sComponentName={0}, sActivityName={1}, sILBOCode={2}, sOUID={3}, sGridName={4})", sComponentName, sActivityName, sILBOCode, sOUID, sGridName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                string boolResult = string.Empty;
                _clientCommunicator.IsILBOGridImpExpAuthorized((string)IContextObj.GetContextValue("SCT_SESSIONTOKEN"), sOUID, (string)IContextObj.GetContextValue("SCT_LOGINLANGID"), sComponentName, sActivityName, sILBOCode, sGridName, ref boolResult);
                return boolResult;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-IsIGIEA-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the details document for a business process component in the session's language.
        /// </summary>
        public string GetBPCDetails(string bpcName)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("GetBPCDetails(bpcName={0})", bpcName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                string outTD = string.Empty;
                _clientCommunicator.GetBPCDetails((string)IContextObj.GetContextValue("SCT_SESSIONTOKEN"),
                    (string)IContextObj.GetContextValue("SCT_LOGINLANGID"),
                    bpcName, ref outTD);
                return outTD;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-GBPCDet-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Tells the server the session timed out; failures are only traced.
        /// </summary>
        public void TimeOut(string sessionToken)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("TimeOut(sessionToken={0})", "***");
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                _clientCommunicator.TimeOut(sessionToken);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Service Executor - Exception - TimeOut : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Forwards the security state context and returns the communicator's answer.
        /// </summary>
        public string GetSecurityState(VWSecurityStateContext secStateCtxt)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = "GetSecurityState()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                return _clientCommunicator.GetSecurityState(secStateCtxt);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-GSP-10", ex);
                throw;
            }
        }

        /// <summary>
        /// GetCustomReportAttributes - retrieves custom report attributes to check report authorization
        /// </summary>
        /// <param name="sessionToken"></param>
        /// <param name="ouinstanceId"></param>
        /// <param name="roleName"></param>
        /// <param name="componentName"></param>
        /// <param name="activityName"></param>
        /// <param name="ilboCode"></param>
        /// <param name="taskName"></param>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public VWCustomReportAttributes GetCustomReportAttributes(string sessionToken, string ouinstanceId, string roleName, string componentName, string activityName, string ilboCode, string taskName, string serviceName)
        {
            string traceMessageLog = string.Empty;
            try
            {
                // serviceName is passed to Format but has no placeholder, so it is not traced.
                traceMessageLog = string.Format("GetCustomReportAttributes(componentName={0}, activityName={1}, ilboName={2}, taskName={3},)", componentName, activityName, ilboCode, taskName, serviceName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessageLog);
                return _clientCommunicator.GetCustomReportAttributes(sessionToken, ouinstanceId, roleName, componentName, activityName, ilboCode, taskName, serviceName);
            }
            catch (CRVWException rvwEx)
            {
                // A CRVWException is reported as message SE026 before being rethrown.
                m_IMessage.AddMessage("SE026", rvwEx.Message, "APP", "Callup RVW Support Engineer", "5");
                throw rvwEx;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessageLog, "SE-GCRP-10", ex);
                throw;
            }
        }

        /// <summary>
        /// UIChangeContext - retrieves uimetadata key to check for cache key
        /// </summary>
        /// <param name="sessionToken"></param>
        /// <param name="langId"></param>
        /// <param name="componentName"></param>
        /// <param name="activityName"></param>
        /// <param name="ilboCode"></param>
        /// <returns></returns>
        public string UIChangeContext(string sessionToken, string langId, string componentName, string activityName, string ilboCode)
        {
            string traceMessageLog = string.Empty;
            try
            {
                traceMessageLog = string.Format("UIChangeContext(sessionToken={0}, langId={1}, ComponentName={2}, activityName={3}, ilboCode={4})", "***", langId, componentName, activityName, ilboCode);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessageLog);
                // Returns the communicator's key string unchanged.
                return _clientCommunicator.UIChangeContext(sessionToken, langId, componentName, activityName, ilboCode);
            }
            catch (CRVWException rvwEx)
            {
                m_IMessage.AddMessage("SE026", rvwEx.Message, "APP", "Callup RVW Support Engineer", "5");
                throw rvwEx;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessageLog, "SE-GCRP-10", ex);
                throw;
            }
        }

        #endregion

        #region ITaskCalloutExecutor Members

        public void GetContext(string sContextName, string sContextValue)
        {
            string traceMessage = string.Empty;
            try
            {
                // Context names other than txnoutcome are traced and ignored.
                traceMessage = string.Format("GetContext(sContextName={0}, sContextValue={1})", sContextName, sContextValue);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);

                // Only a txnoutcome of "105" marks success; any other value marks failure. Reset
                // clears m_bTranSucceeded, so a reply without txnoutcome counts as failed.
                if (sContextName == "txnoutcome")
                {
                    if (sContextValue == "105")
                    {
                        m_bTranSucceeded = true;
                    }
                    else
                    {
                        m_bTranSucceeded = false;
                    }
                }

            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-GCtxt-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Called by the parser at the start of each reply segment. In security mode it clears the
        /// matching authorization list. Otherwise it selects the mapped segment and, for grids that
        /// are being refreshed, clears them and marks the incoming rows.
        /// </summary>
        public void GetSegment(string sSegmentName, string sSequenceNumber, long lRecordCount)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("GetSegment(sSegmentName={0}, sSequenceNumber={1}, lRecordCount={2})", sSegmentName, sSequenceNumber, lRecordCount);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                if (m_bCalledSecurityInfo)
                {
                    ClearAuthorizationInfo(sSegmentName);
                }

                // Context and error segments do not change the current segment; their data arrives
                // through GetContext and GetErrorDetails.
                if ((sSegmentName == sConstContext_Seg_Name) || (sSegmentName == sConstError_Seg_Name))
                {
                    return;
                }

                // Set before the mapping check, so for an unmapped segment GetFieldValue sees a
                // missing segment and ignores its fields, even though m_cCurrentSeg still points
                // at the previous one.
                m_sCurrentSegName = sSegmentName;
                if (m_htSegments[m_sCurrentSegName] == null)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Segment Name \"{0}\" doesn't have Control View Mapping", sSegmentName));
                    return;
                }
                m_cCurrentSeg = m_htSegments[m_sCurrentSegName] as CSegment;

                try
                {
                    // In case of Multiinstance Segment (Table) 
                    if (m_cCurrentSeg.MultiInstance)
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Segment Name \"{0}\" is of type Multiinstance. ", sSegmentName));

                        // The control of the first mapping is taken as the segment's control, so
                        // all data items of a multi-instance segment should map to the same
                        // control.
                        IDictionaryEnumerator it = m_cCurrentSeg.m_htDIViewMapping.GetEnumerator();
                        if (it.MoveNext())
                        {
                            m_ICurrentControl = ((CILBO)m_htILBOs[((CDIViewMap)it.Value).m_sILBO]).m_IILBO.GetControl(((CDIViewMap)it.Value).m_sControl);
                        }

                        if (m_ICurrentControl is IMultiInstanceControl)
                        {
                            TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Segment Name \"{0}\" is Mapped to Grid Control :\"{1}\".", sSegmentName, m_ICurrentControl.GetControlName()));
                            IMultiInstanceControl objMulti = (IMultiInstanceControl)m_ICurrentControl;
                            // Clear if this is the refresh segment     //GetFieldValue
                            if (!m_cCurrentSeg.Filling)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Segment Name \"{0}\" is of Grid Refresh Segment.", sSegmentName));
                                // A refresh replaces the grid contents. For lRecordCount 3, rows 1
                                // to 3 get status "S" before their values arrive.
                                objMulti.Clear();
                                // Initialize all the earlier rows to "S" - it will be updated with other status when GetFieldValue is called
                                for (long recInst = 1; recInst <= lRecordCount; recInst++)
                                {
                                    objMulti.SetRowStatus(recInst, "S");
                                }
                            }
                        }

                        // In case of MultiValuedControl
                        else
                        {
                            TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Segment Name \"{0}\" is Mapped to Grid Control :\"{1}\".", sSegmentName, m_ICurrentControl.GetControlName()));
                            // A multi-valued control that is not a grid is cleared whether or not
                            // the segment is filling.
                            IMultiValuedControl objMulti = (IMultiValuedControl)m_ICurrentControl;
                            // Clear if this is the refresh segment     //GetFieldValue
                            objMulti.Clear();
                        }
                    }
                }
                catch (Exception ex)
                {
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to add the control into the list. Error- {0}", ex.Message));
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, ex.Message);
                    throw new Exception("Failed to add the control into the list.", ex);
                }
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-GSeg-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Called by the parser for each field of a reply record. In security mode the value goes
        /// to the authorization lists. Otherwise it is routed to the mapped control value, control
        /// property, tab property or layout property, and unmapped fields are ignored.
        /// </summary>
        public void GetFieldValue(string sSegmentName, string sSequenceNumber, string sFieldName, string sFieldValue, long lRecordInst)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("GetFieldValue(sSegmentName={0}, sSequenceNumber={1}, sFieldName={2}, sFieldValue={3}, lRecordInst={4})", sSegmentName, sSequenceNumber, sFieldName, sFieldValue, lRecordInst);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                string szTemp = sFieldValue;

                if (m_bCalledSecurityInfo)
                {
                    SetAuthorizationInfo(sSegmentName, sFieldName, szTemp);
                }
                else
                {
                    // Reset so that a field with no mapping cannot reuse the previous field's
                    // mapping.
                    tempCurrDIViewMap = null;
                    tempCurrDIContPropMap = null;
                    tempCurrDILayoutContPropMap = null;
                    tempCurrDITabContPropMap = null;
                    tempCurrDIViewMap = m_cCurrentSeg.m_htDIViewMapping[sFieldName] as CDIViewMap;
                    if (tempCurrDIViewMap != null)
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Dataitem Name \"{0}\" is Mapped to Control Value.", sFieldName));
                    }
                    // A data item can carry a value mapping and also one property mapping; control
                    // properties take precedence over tab, and tab over layout.
                    if (m_cCurrentSeg.DIControlPropertyMapping.ContainsKey(sFieldName))
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Dataitem Name \"{0}\" is Mapped to Control Property.", sFieldName));
                        tempCurrDIContPropMap = m_cCurrentSeg.DIControlPropertyMapping[sFieldName];
                    }
                    else if (m_cCurrentSeg.DITabControlPropertyMapping.ContainsKey(sFieldName))
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Dataitem Name \"{0}\" is Mapped to Tab Control Property.", sFieldName));
                        tempCurrDITabContPropMap = m_cCurrentSeg.DITabControlPropertyMapping[sFieldName];
                    }
                    else if (m_cCurrentSeg.DILayoutControlPropertyMapping.ContainsKey(sFieldName))
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Dataitem Name \"{0}\" is Mapped to Layout Control Property.", sFieldName));
                        tempCurrDILayoutContPropMap = m_cCurrentSeg.DILayoutControlPropertyMapping[sFieldName];
                    }

                    if ((m_htSegments[m_sCurrentSegName] == null) || ((tempCurrDIViewMap == null) && (tempCurrDIContPropMap == null) && (tempCurrDILayoutContPropMap == null) && (tempCurrDITabContPropMap == null)))
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Segment Name \"{0}\" / Dataitem Name \"{1}\" is not mapped to Control/View Value/Property.", sSegmentName, sFieldName));
                        return; //Ignore the data coming from server which is not part of the mapping
                    }

                    // Trim the value for pointo format in View
                    if (tempCurrDIViewMap != null)
                    {
                        // For a non-empty value with a precision type T, the context value
                        // "SCT_T_PRECISION" is read. A positive precision is stored on the control
                        // as "CCT_<view>_PRECISION"; for type AMOUNT, view price and "2",
                        // CCT_price_PRECISION becomes "2".
                        if ((szTemp != string.Empty) && (tempCurrDIViewMap.m_sPrecisionType != string.Empty))
                        {
                            IContext oIContext = m_ISessionManager.GetContextObject();
                            string sPrecision = (string)oIContext.GetContextValue("SCT_" + tempCurrDIViewMap.m_sPrecisionType + "_PRECISION");
                            if (sPrecision == null)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Precision for SCT_{0}_PRECISION is null", ((CDIViewMap)m_cCurrentSeg.m_htDIViewMapping[sFieldName]).m_sPrecisionType));
                            }
                            else
                            {
                                string sView = tempCurrDIViewMap.m_sView;
                                // int.Parse throws when the context precision is not a number, and
                                // the whole callback fails.
                                if (int.Parse(sPrecision) > 0)
                                {
                                    // Single-instance segments look up the control here; grids
                                    // reuse the control chosen in GetSegment.
                                    if (!m_cCurrentSeg.MultiInstance)
                                    {
                                        m_ICurrentControl = ((CILBO)m_htILBOs[tempCurrDIViewMap.m_sILBO]).m_IILBO.GetControl(tempCurrDIViewMap.m_sControl);
                                    }
                                    m_ICurrentControl.SetContextValue("CCT_" + sView + "_PRECISION", sPrecision);
                                }
                            }
                        }
                    }

                    if (m_cCurrentSeg.MultiInstance)
                    {
                        if (tempCurrDIViewMap != null)
                        {
                            // A filling segment appends list entries for the row; otherwise the
                            // row's view value is overwritten.
                            if (m_cCurrentSeg.Filling)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Adding List Data \"{0}\" to the Control \"{1}\" - View \"{2}\".", szTemp, m_ICurrentControl.GetControlName(), tempCurrDIViewMap.m_sView));
                                ((IMultiValuedControl)m_ICurrentControl).AddListItem(tempCurrDIViewMap.m_sView, lRecordInst, szTemp);
                            }
                            else
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Set Value \"{0}\" to the Control \"{1}\" - View \"{2}\".", szTemp, m_ICurrentControl.GetControlName(), tempCurrDIViewMap.m_sView));
                                m_ICurrentControl.SetControlValue(tempCurrDIViewMap.m_sView, szTemp, lRecordInst);
                            }
                        }
                        else if ((tempCurrDIContPropMap != null) && (String.CompareOrdinal(tempCurrDIContPropMap.ControlID, m_ICurrentControl.GetControlName()) == 0))
                        {
                            switch (tempCurrDIContPropMap.PropertyType)
                            {
                                case DIPropertyType.Row:
                                    TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Set Row Prpoerty \"{0}\" Value \"{1}\" to the Grid Control \"{2}\" - lRecordInst \"{3}\". ", tempCurrDIContPropMap.PropertyName, szTemp, m_ICurrentControl.GetControlName(), lRecordInst));
                                    ((IMultiInstanceControl)m_ICurrentControl).SetRowProperty(PropertySetter.Application, tempCurrDIContPropMap.PropertyName, szTemp, lRecordInst);
                                    break;
                                case DIPropertyType.Cell:
                                    TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Set Cell Prpoerty \"{0}\" Value \"{1}\" to the Grid Control \"{2}\" - View\"{3}\" - lRecordInst \"{4}\".", tempCurrDIContPropMap.PropertyName, szTemp, m_ICurrentControl.GetControlName(), tempCurrDIContPropMap.ViewName, lRecordInst));
                                    ((IMultiInstanceControl)m_ICurrentControl).SetCellProperty(PropertySetter.Application, tempCurrDIContPropMap.PropertyName, szTemp, tempCurrDIContPropMap.ViewName, lRecordInst);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Cleared so a failed lookup below cannot write to the control from the
                        // previous field.
                        m_ICurrentControl = null;

                        if (tempCurrDIViewMap != null)
                        {
                            m_ICurrentControl = ((CILBO)m_htILBOs[tempCurrDIViewMap.m_sILBO]).m_IILBO.GetControl(tempCurrDIViewMap.m_sControl);
                            // Multi-valued control values are queued and written only after a
                            // successful outcome; other controls are set at once.
                            if (m_ICurrentControl is IMultiValuedControl)
                            {
                                CViewSyncData oCViewSyncData = new CViewSyncData();
                                oCViewSyncData.cPtr = (IMultiValuedControl)m_ICurrentControl;
                                oCViewSyncData.viewName = tempCurrDIViewMap.m_sView;
                                oCViewSyncData.sViewValue = szTemp;
                                m_alViewsTobeSynchronised.Add(oCViewSyncData);
                            }
                            else
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Set Value \"{0}\" to the Control \"{1}\" - View \"{2}\".", szTemp, m_ICurrentControl.GetControlName(), tempCurrDIViewMap.m_sView));
                                m_ICurrentControl.SetControlValue(tempCurrDIViewMap.m_sView, szTemp, 0);
                            }
                        }
                        else if (tempCurrDIContPropMap != null)
                        {
                            // Property bindings always resolve their control on the initiator
                            // screen.
                            m_ICurrentControl = ((CILBO)m_htILBOs[m_sInitiatorILBO]).m_IILBO.GetControl(tempCurrDIContPropMap.ControlID);
                            // Column properties apply only to grids; for any other control, or a
                            // non-column type, the value is set as a plain control property.
                            if ((m_ICurrentControl is IMultiInstanceControl) && (tempCurrDIContPropMap.PropertyType == DIPropertyType.Column))
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Set Column Prpoerty \"{0}\" Value \"{1}\" to the Grid Control \"{2}\" - View\"{3}\".", tempCurrDIContPropMap.PropertyName, szTemp, m_ICurrentControl.GetControlName(), tempCurrDIContPropMap.ViewName));
                                ((IMultiInstanceControl)m_ICurrentControl).SetColumnProperty(PropertySetter.Application, tempCurrDIContPropMap.PropertyName, szTemp, tempCurrDIContPropMap.ViewName);
                            }
                            else
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Set Control Prpoerty \"{0}\" Value \"{1}\" to the Control \"{2}\" - View\"{3}\".", tempCurrDIContPropMap.PropertyName, szTemp, m_ICurrentControl.GetControlName(), tempCurrDIContPropMap.ViewName));
                                m_ICurrentControl.SetControlProperty(PropertySetter.Application, tempCurrDIContPropMap.PropertyName, szTemp);
                            }
                        }
                        else if (tempCurrDITabContPropMap != null)
                        {
                            // Tab and layout properties need an IAsyncILBO screen; on any other
                            // screen the value is skipped without a trace.
                            IAsyncILBO m_IILBO = ((CILBO)m_htILBOs[m_sInitiatorILBO]).m_IILBO as IAsyncILBO;
                            if (m_IILBO != null)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Set Tab Control Prpoerty \"{0}\" Value \"{1}\" to the Tab Control \"{2}\".", tempCurrDITabContPropMap.PropertyName, szTemp, tempCurrDITabContPropMap.ControlID));
                                m_ICurrentTabControl = m_IILBO.GetTabControl(tempCurrDITabContPropMap.ControlID);
                                if (m_ICurrentTabControl != null)
                                {
                                    m_ICurrentTabControl.SetControlProperty(PropertySetter.Application, tempCurrDITabContPropMap.PropertyName, szTemp);
                                }
                                else
                                {
                                    TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Tab Control \"{0}\" is not available.", tempCurrDITabContPropMap.ControlID));
                                }
                            }
                        }
                        else if (tempCurrDILayoutContPropMap != null)
                        {
                            IAsyncILBO m_IILBO = ((CILBO)m_htILBOs[m_sInitiatorILBO]).m_IILBO as IAsyncILBO;
                            if (m_IILBO != null)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Set Layout Control Prpoerty \"{0}\" Value \"{1}\" to the Layout Control \"{2}\".", tempCurrDILayoutContPropMap.PropertyName, szTemp, tempCurrDILayoutContPropMap.ControlID));
                                m_ICurrentLayoutControl = m_IILBO.GetLayoutControl(tempCurrDILayoutContPropMap.ControlID);
                                if (m_ICurrentLayoutControl != null)
                                {
                                    m_ICurrentLayoutControl.SetControlProperty(PropertySetter.Application, tempCurrDILayoutContPropMap.PropertyName, szTemp);
                                }
                                else
                                {
                                    TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("Layout Control \"{0}\" is not available.", tempCurrDILayoutContPropMap.ControlID));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-GFV-10", ex);
                throw;
            }
        }

        private void ExecuteSetControlProperty(IControl m_IPropertyControl, string sFieldName, string propertyValue)
        {
            m_IPropertyControl.SetControlProperty(PropertySetter.Application, m_cCurrentSeg.DIControlPropertyMapping[sFieldName].PropertyName, propertyValue);
        }

        private string ExecuteValidateExpression(string sFieldName, string sFieldValueTmp)
        {
            string sExpresID = m_cCurrentSeg.DIControlPropertyMapping[sFieldName].ExpressionID;
            return "n";
        }

        /// <summary>
        /// Creates the screen wrapper once per code, using the current activity name; later calls
        /// with the same code keep the first screen.
        /// </summary>
        private void SetILBO(string sILBOCode)
        {
            if (m_htILBOs[sILBOCode] == null)
            {
                m_htILBOs[sILBOCode] = new CILBO();
                IObjectBroker m_IObjectBroker = m_ISessionManager.GetObjectBroker();
                ((CILBO)m_htILBOs[sILBOCode]).m_IILBO = m_IObjectBroker.GetScreenObject(m_sActivityName, sILBOCode);
            }
        }

        /// <summary>
        /// Collects error fields by record instance. A repeated field name in the same record
        /// overwrites the earlier value.
        /// </summary>
        public void GetErrorDetails(long lRecordInst, string sFieldName, string sFieldValue)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("GetErrorDetails(lRecordInst={0}, sFieldName={1}, sFieldValue={2})", lRecordInst, sFieldName, sFieldValue);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);

                string szTemp = sFieldValue;

                if (m_htErrorSegment[lRecordInst] == null)
                {
                    m_htErrorSegment[lRecordInst] = new Hashtable();
                }

                ((Hashtable)m_htErrorSegment[lRecordInst])[sFieldName] = szTemp;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-GED-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Parser callback for the end of the context part; only traced.
        /// </summary>
        public void EndContext()
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = "EndContext()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-ECtxt-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Parser callback for the end of a segment; only traced, and m_cCurrentSeg stays selected.
        /// </summary>
        public void EndSegment(string sSegmentName)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = "EndSegment()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-ESeg-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Parser callback for the end of the error details; only traced, and errors are processed
        /// after parsing returns.
        /// </summary>
        public void EndErrorDetails()
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = "EndErrorDetails()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-EED-10", ex);
                throw;
            }
        }
        #endregion
        /// <summary>
        /// Returns the segmentation attributes the communicator resolves for the host name.
        /// </summary>
        public CustomerDeploymentSegment GetCustomerDeploymentSegment(string customerHostName)
        {
            return _clientCommunicator.GetDeploymentSegmentationAttributes(customerHostName);
        }

        /// Clean up the resources used and break cyclic links
        public void Dispose()
        {
            // The communicator is the only member actually disposed; the other references are just
            // dropped.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <param name="disposing"></param>
        /// Setting explicit null can be redundant
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_serviceAttributes = null;
                m_serviceKey = null;
                if (this.m_cSaxTA != null)
                {
                    this.m_cSaxTA = null;
                }
                if (this.m_ISessionManager != null)
                {
                    this.m_ISessionManager = null;
                }
                if (this.IContextObj != null)
                {
                    this.IContextObj = null;
                }
                if (this.m_IMessage != null)
                {
                    this.m_IMessage = null;
                }
                if (this.m_IAuthorizedActivitiesAndOULists != null)
                {
                    this.m_IAuthorizedActivitiesAndOULists = null;
                }
                if (_clientCommunicator != null)
                {
                    ((IDisposable)_clientCommunicator).Dispose();
                }
            }
        }

        #region Private Methods

        private void LogTraceException(string traceMessage, string errorCode, Exception ex)
        {
            // The failure is always traced with the call description and the exception text.
            TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("{0} - {1}", traceMessage, ex.Message));

            // Add the Message to the Message Collection Object only if the MessageCollection Object exists already.
            // This is for the Background Service calls, wherein the ClassofActive only exists and the SessionManager & MessageObject is not instantiated
            if (this.m_IMessage != null)
            {
                // The message uses the given error code, severity "5" and the trace category as
                // its source.
                this.m_IMessage.AddMessage(errorCode, string.Format("{0} - {1}", traceMessage, ex.Message), _traceCategory, "Contact Runtime Support", "5");
            }
        }

        /// <summary>
        /// Writes errors to the system event log according to the EventLog app setting. Missing
        /// means 4, which writes nothing. 1 writes APP errors, 2 writes UNK errors, and 3 writes
        /// APP errors as audits and all others as errors. Failures, including a non-numeric
        /// setting, are only traced.
        /// </summary>
        private void WriteErrorIntoLog(long nCount, string sErrorMessage)
        {
            try
            {
                int nFlag = 4;
                if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EventLog"]))
                        nFlag = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["EventLog"]);
                else
                    {
                        nFlag = 4;
                        TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Event log Entry Not found in the Web.Config");
                    }


                if (nFlag == 4)
                {
                    return; //Neither App nor Business error are written
                }
                string strErrDesc;
                // For transport failures only sErrorMessage is logged, and only when the setting
                // is 2 or 3.
                if (nCount == -999) //Transport Error Scenario
                {
                    if ((nFlag == 2) || (nFlag == 3)) //Unexpected Error or App and Unexpected Error
                    {
                        System.Diagnostics.EventLog.WriteEntry("VirtualWorks", sErrorMessage, System.Diagnostics.EventLogEntryType.Error);
                    }
                }
                else if (m_htErrorSegment.Count >= 1) //Logging to be done for each error
                {
                    // nCount is used as the record instance, so a missing entry makes these
                    // lookups throw, which the catch only traces.
                    string szErrorNo = (string)((Hashtable)m_htErrorSegment[nCount])["errorno"];
                    strErrDesc = (string)((Hashtable)m_htErrorSegment[nCount])["errordesc"];
                    string szErrorFrom = (string)((Hashtable)m_htErrorSegment[nCount])["errorsource"];
                    string szSeverity = (string)((Hashtable)m_htErrorSegment[nCount])["severity"];

                    if (nFlag == 1) //Application Error
                    {
                        if (szErrorFrom == "APP")
                        {


                            // APP errors with severity "6" are written as success audits; other
                            // severities are written as failure audits.
                            if (szSeverity == "6")
                            {
                                System.Diagnostics.EventLog.WriteEntry("VirtualWorks", "Error No :  " + szErrorNo + " Error Desc :  " + strErrDesc, System.Diagnostics.EventLogEntryType.SuccessAudit);
                            }
                            else
                            {
                                System.Diagnostics.EventLog.WriteEntry("VirtualWorks", "Error No :  " + szErrorNo + " Error Desc :  " + strErrDesc, System.Diagnostics.EventLogEntryType.FailureAudit);
                            }

                        }
                    }
                    else if (nFlag == 2) //Unexpected Error
                    {
                        if (szErrorFrom == "UNK")
                        {

                            System.Diagnostics.EventLog.WriteEntry("VirtualWorks", "Error No :  " + szErrorNo + " Error Desc :  " + strErrDesc, System.Diagnostics.EventLogEntryType.Error);
                        }


                    }
                    //Both Application and Unexpected Error
                    else if (nFlag == 3)
                    {
                        if (szErrorFrom == "APP")
                        {


                            if (szSeverity == "6")
                            {
                                System.Diagnostics.EventLog.WriteEntry("VirtualWorks", "Error No :  " + szErrorNo + " Error Desc :  " + strErrDesc, System.Diagnostics.EventLogEntryType.SuccessAudit);
                            }
                            else
                            {
                                System.Diagnostics.EventLog.WriteEntry("VirtualWorks", "Error No :  " + szErrorNo + " Error Desc :  " + strErrDesc, System.Diagnostics.EventLogEntryType.FailureAudit);
                            }

                        }
                        else
                        {
                            System.Diagnostics.EventLog.WriteEntry("VirtualWorks", "Error No :  " + szErrorNo + " Error Desc :  " + strErrDesc, System.Diagnostics.EventLogEntryType.Error);
                        }

                    }
                }
            }
            catch (Exception exp)
            {
                TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Error occured while log Entry in EventLog. Error - {0}", exp.Message));
            }
        }

        /// <summary>
        /// Rebuilds a completed response from a cached entry so EndExecuteService handles it like a
        /// server reply. The unboxing casts need the exact stored types: int status, DateTime times
        /// and long elapsed time.
        /// </summary>
        private IAsyncResult BeginExecuteServiceFromCache(VirtualWorksRT.tp.CacheBuilder.CacheItem cacheItem, AsyncCallback cb, VWRequestState reqState)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("BeginExecuteService_2(reqState.ServiceName={0}, reqState.InMTD={1})", reqState.ServiceName, reqState.InMTD);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                IDictionary<string, object> item = (IDictionary<string, object>)cacheItem.Item;

                VWResponseState resState = new VWResponseState();
                resState.ATMAStatus = (int)item["ATMAStatus"];
                resState.OutMTD = item["OutMTD"] != null ? item["OutMTD"].ToString() : null;
                resState.OutMTDInBytes = item["OutMTDInBytes"] != null ? (byte[])item["OutMTDInBytes"] : null;
                resState.TransEndTime = (DateTime)item["TransEndTime"];
                resState.TransStartTime = (DateTime)item["TransStartTime"];
                resState.ServiceElapsedTimeinms = (long)item["ServiceElapsedTimeinms"];
                // Marked as cached so PersistServiceOutTDinCache does not store it again.
                resState.DataFromtheCache = true;
                item.Clear();

                //Return dummy result which will be used in EndExecuteService method.
                VWAsyncResult result = new VWAsyncResult(cb, reqState);
                result.Complete(resState);
                return result;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-BExSe_2-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds the request, fills the request state with EDK flags, user, role, OU, language,
        /// segmentation key and token, and starts the asynchronous send through the communicator.
        /// </summary>
        private IAsyncResult BeginExecuteServiceOnServer(AsyncCallback cb, VWRequestState reqState)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("BeginExecuteService_2(reqState.ServiceName={0})", reqState.ServiceName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                string sTD = null;
                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Building INTD..");
                BuildInTD();

                try
                {
                    Cwebconfig oWConfig = new Cwebconfig();
                    string strEDKVersion = oWConfig.GetAppSettings("EDKVersion");

                    // An initiator screen flagged ICT_iEDKSCREEN "TRUE" gives "IEDK"; otherwise
                    // the EDKVersion setting is used in upper case, or "" when it is missing.
                    reqState.EDKVersion = (((string)((CILBO)m_htILBOs[m_sInitiatorILBO]).m_IILBO.GetContextValue("ICT_iEDKSCREEN")) == "TRUE" ? "IEDK" : (strEDKVersion == null ? "" : strEDKVersion.ToUpperInvariant()));
                    m_sExtended = (string)((CILBO)m_htILBOs[m_sInitiatorILBO]).m_IILBO.GetContextValue("ICT_EDKSCREEN");

                    // Only an extended-screen value of exactly "TRUE" marks the request as an EDK
                    // service.
                    if (m_sExtended == null)
                    {
                        reqState.IsEDKService = false;
                    }
                    else if (m_sExtended == "TRUE")
                    {
                        reqState.IsEDKService = true;
                    }
                    else
                    {
                        reqState.IsEDKService = false;
                    }
                }
                catch (Exception ex)
                {
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to form Router Key. Error- {0}", ex.Message));
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, ex.Message);
                    throw new Exception("Failed to form Router Key.", ex);
                }

                try
                {
                    sTD = m_cSaxTA.MTAGetBOD();
                }
                catch (Exception ex)
                {
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to call MTAGetBOD. Error- {0}", ex.Message));
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, ex.Message);
                    throw new Exception("Failed to call MTAGetBOD.", ex);
                }
                TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("GetBOD = {0}", sTD));

                try
                {
                    // These values are set after BuildInTD, which fills _roleName, m_sServiceOUId
                    // and _segmentationKey.
                    reqState.InMTD = sTD;
                    reqState.ComponentName = m_sComponentName;
                    reqState.UserName = IContextObj.GetContextValue("SCT_LOGINUSER") as string;
                    reqState.Role = _roleName;
                    reqState.OU = m_sServiceOUId;
                    reqState.LangId = IContextObj.GetContextValue("SCT_LOGINLANGID") as string;
                    reqState.SegmentationKey = _segmentationKey;
                    reqState.SessionToken = IContextObj.GetContextValue("SCT_SESSIONTOKEN") as string;
                    TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, "Sending Following data to transport layer.");
                    TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format("ServiceName:\"{0}\", ComponentName:\"{1}\", UserName= {2}, Role={3}, OU={4}, LangId={5}, SegmentationKey={6}, SessionToken={7}",
                             reqState.ServiceName, reqState.ComponentName, reqState.UserName, reqState.Role, reqState.OU, reqState.LangId, reqState.SegmentationKey, "***"));
                    TraceLogger.WriteInfo(TraceLogger.ILSESwitch, _traceCategory, string.Format(" InTD:\"{0}\" ", reqState.InMTD));
                    return _clientCommunicator.ProcessMTDWTR(cb, reqState);
                }
                catch (Exception ex)
                {
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to process Transaction Document. Error- {0}", ex.Message));
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, ex.Message);
                    // Logged as a transport failure with code -999.
                    WriteErrorIntoLog(-999, ex.Message);
                    throw new Exception("Failed to process Transaction Document.", ex);
                }
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-BExSe_1-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Copies the decompressed stream in 4096-byte chunks until Read returns 0.
        /// </summary>
        private static void InternalCopyTo(GZipStream Source, MemoryStream destination)
        {
            byte[] bytes = new byte[4096];
            int count;
            while ((count = Source.Read(bytes, 0, bytes.Length)) != 0)
            {
                destination.Write(bytes, 0, count);
            }
        }

        /// <summary>
        /// When DisableServiceAttributes is true, zip, reporting and caching are forced off for
        /// this call; the zip and reporting flags are then copied into the request state.
        /// </summary>
        private void CheckToDisableServiceFeatures(VWRequestState reqState)
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = string.Format("CheckToDisableServiceFeatures(reqState.reqState={0})", reqState.ServiceName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                m_serviceAttributes.ZipIt = (!m_disableServiceAttributeFeatures) && m_serviceAttributes.ZipIt;
                m_serviceAttributes.ReportingService = (!m_disableServiceAttributeFeatures) && m_serviceAttributes.ReportingService;
                m_serviceAttributes.CacheIt = (!m_disableServiceAttributeFeatures) && m_serviceAttributes.CacheIt; ;

                reqState.ZippedService = m_serviceAttributes.ZipIt;
                reqState.ReportingService = m_serviceAttributes.ReportingService;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-CTDSF-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the cached reply for the current key, or null when caching is off, the key is
        /// empty, or the cache model is missing or not yet initialized; null sends the call to the
        /// server.
        /// </summary>
        private VirtualWorksRT.tp.CacheBuilder.CacheItem IsServiceOutTDAvailableInCache()
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = "IsServiceOutTDAvailableInCache()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                VirtualWorksRT.tp.CacheBuilder.CacheItem cacheItem = null;
                if (m_serviceAttributes.CacheIt)
                {
                    string szCacheKey = BuildServiceCacheKeyFromDataSource();
                    if (!string.IsNullOrEmpty(szCacheKey))
                    {
                        CacheModel cacheModel = CacheInitializer.Instance(com.norvano.vw.tp.CachingTechnique.OUTTDCaching);
                        if ((cacheModel != null) && (cacheModel.CompletedInitilization))
                        {
                            cacheItem = (VirtualWorksRT.tp.CacheBuilder.CacheItem)cacheModel.Get(szCacheKey, false);
                        }
                    }
                }
                return cacheItem;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-ISOTDAIC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the cache key: the current value of the registered control view on the initiator
        /// screen, or the literal key value. It throws when no service key was set.
        /// </summary>
        private string BuildServiceCacheKeyFromDataSource()
        {
            string traceMessage = string.Empty;
            try
            {
                traceMessage = "BuildServiceCacheKeyFromDataSource()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMessage);
                string szCacheKey = string.Empty;
                if (m_serviceKey != null)
                {
                    if (m_serviceKey.IsDataSourceAvailable())
                    {
                        szCacheKey = ((CILBO)m_htILBOs[m_sInitiatorILBO]).m_IILBO.GetControl(m_serviceKey.m_sControl).GetControlValue(m_serviceKey.m_sView);
                    }
                    else
                    {
                        szCacheKey = m_serviceKey.m_sKeyValue;
                    }
                }
                else
                {
                    throw new Exception("ServiceKey for cache enbled service has not been set");
                }
                return szCacheKey;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMessage, "SE-BSCKFDS-10", ex);
                throw;
            }
        }

        /// <summary>
        /// After a successful call with an invalidation key, removes cached entries. The key may
        /// list several keys separated by ';'; for "a;b", entries "a" and "b" are removed.
        /// </summary>
        private void CheckAndInvalidateCache()
        {
            string traceMsg = string.Empty;
            try
            {
                traceMsg = "CheckAndInvalidateCache()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMsg);

                if ((GetTransactionOutcome() == true) && (!m_disableServiceAttributeFeatures) && (m_serviceKey != null) && (m_serviceKey.m_isInvalidateKey))
                {
                    string szCacheKey = BuildServiceCacheKeyFromDataSource();
                    char Delim = ';';
                    if (!string.IsNullOrEmpty(szCacheKey))
                    {
                        CacheModel cacheModel = CacheInitializer.Instance(com.norvano.vw.tp.CachingTechnique.OUTTDCaching);

                        //check cache service is available                            
                        if ((cacheModel != null) && (cacheModel.CompletedInitilization))
                        {
                            string[] cacheKeys = szCacheKey.Split(Delim);

                            foreach (string key in cacheKeys)
                            {
                                cacheModel.Remove(key, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogTraceException(traceMsg, "SE-CAIVC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Stores a successful server reply under the current key. It is skipped when caching is
        /// off, the call failed, the reply came from the cache, or the key is an invalidation key.
        /// </summary>
        private void PersistServiceOutTDinCache(VWResponseState resState)
        {
            string traceMsg = string.Empty;
            try
            {
                traceMsg = "CheckAndInvalidateCache()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMsg);

                if ((!m_serviceAttributes.CacheIt) || (GetTransactionOutcome() == false) || (resState.DataFromtheCache) || (m_serviceKey.m_isInvalidateKey))
                {
                    return;
                }

                // Uses the same key construction as the lookup, so a later call with the same
                // control value or literal key finds this entry.
                string szCacheKey = BuildServiceCacheKeyFromDataSource();

                if (szCacheKey != string.Empty)
                {
                    CacheModel cacheModel = CacheInitializer.Instance(CachingTechnique.OUTTDCaching);

                    //Check for the cache service availability
                    if ((cacheModel != null) && (cacheModel.CompletedInitilization))
                    {
                        //Creating the Cache Item.
                        VirtualWorksRT.tp.CacheBuilder.CacheItem cacheItem = new VirtualWorksRT.tp.CacheBuilder.CacheItem();
                        // These key names must match the ones BeginExecuteServiceFromCache reads back. A
                        // renamed or missing entry makes the cached read throw.
                        IDictionary<string, object> item = new Dictionary<string, object>();
                        item.Add("OutMTD", resState.OutMTD);
                        item.Add("OutMTDInBytes", resState.OutMTDInBytes);
                        item.Add("ATMAStatus", resState.ATMAStatus);
                        item.Add("TransStartTime", resState.TransStartTime);
                        item.Add("TransEndTime", resState.TransEndTime);
                        item.Add("ServiceElapsedTimeinms", resState.ServiceElapsedTimeinms);
                        cacheItem.Item = item;
                        cacheItem.Context.ActivityName = m_sActivityName;
                        cacheItem.Context.ComponentName = m_sComponentName;
                        cacheItem.Context.ServiceName = m_sServiceName;
                        // The context records which activity, component and service produced the
                        // entry.
                        cacheModel.Add(szCacheKey, cacheItem, false);
                        item.Clear();
                        cacheItem.Item = null;//Release large object memory for GC
                    }
                }
            }
            catch (Exception ex)
            {
                LogTraceException(traceMsg, "SE-PSOTDIC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Clears per-call state: segments, errors, screens, deferred work, outcome, replies and
        /// feature flags. The service key object is kept but emptied, so keys must be set after the
        /// context call. Names and the security-mode flag are not touched.
        /// </summary>
        private void Reset()
        {
            string traceMsg = string.Empty;
            try
            {
                traceMsg = "Reset()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMsg);
                // Clear all segments, controls and mappings for controls and views
                m_htSegments.Clear();
                m_htErrorSegment.Clear();
                m_htILBOs.Clear();
                m_alViewsTobeSynchronised.Clear();
                m_alMultilinesMappedToINSeg.Clear();
                m_bTranSucceeded = false;
                m_sOutTD = null;
                outMTDInBytes = null;

                //Disable Service Attribute Details
                m_serviceAttributes.ZipIt = false;
                m_serviceAttributes.ReportingService = false;
                m_serviceAttributes.CacheIt = false;
                //Clear the m_serviceKey as well
                if (m_serviceKey != null)
                {
                    m_serviceKey.m_sControl = string.Empty;
                    m_serviceKey.m_sView = string.Empty;
                    m_serviceKey.m_isInvalidateKey = false;
                    m_serviceKey.m_sKeyValue = string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogTraceException(traceMsg, "SE-GSP-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Writes the request's context part: component, service, a security token, OU instance,
        /// language, request and session ids, optional device info, the segmentation key and the
        /// propertydi flag.
        /// </summary>
        private void BuildContextSegment()
        {
            string traceMsg = string.Empty;
            try
            {
                traceMsg = "BuildContextSegment()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMsg);
                m_cSaxTA.MTAAddContext("Component", m_sComponentName);
                m_cSaxTA.MTAAddContext("Service", m_sServiceName);
                m_cSaxTA.MTAAddContext("ComponentInstance", "0");


                // The role comes from the screen's launching role, falling back to the login role
                // when that is empty; the router key and request state reuse it.
                _roleName = (string)((CILBO)m_htILBOs[m_sInitiatorILBO]).m_IILBO.GetContextValue("ICT_LAUNCHINGROLE");
                _roleName = String.IsNullOrEmpty(_roleName) ? (string)IContextObj.GetContextValue("SCT_LOGINROLE") : _roleName;
                // The token has the form user:role:language, for example "u1:r1:1".
                string SecToken = (string)IContextObj.GetContextValue("SCT_LOGINUSER") + ":";
                SecToken += _roleName + ":";
                SecToken += (string)IContextObj.GetContextValue("SCT_LOGINLANGID");
                m_cSaxTA.MTAAddContext("SecToken", SecToken);

                // A registered ouinstance mapping in the context segment overrides the screen's
                // launching OU with that control's current value.
                if ((m_htSegments[sConstContext_Seg_Name] != null) && (((CSegment)m_htSegments[sConstContext_Seg_Name]).m_htDIViewMapping[sConstOUInstance_Context_DI_Name] != null))
                {
                    CDIViewMap oCDIViewMap = (CDIViewMap)((CSegment)m_htSegments[sConstContext_Seg_Name]).m_htDIViewMapping[sConstOUInstance_Context_DI_Name];
                    m_sServiceOUId = ((CILBO)m_htILBOs[oCDIViewMap.m_sILBO]).m_IILBO.GetControl(oCDIViewMap.m_sControl).GetControlValue(oCDIViewMap.m_sView, 0);
                }
                else
                {
                    m_sServiceOUId = (string)((CILBO)m_htILBOs[m_sInitiatorILBO]).m_IILBO.GetContextValue("ICT_LAUNCHINGOU");
                }
                m_cSaxTA.MTAAddContext("OUInstance", m_sServiceOUId);
                m_cSaxTA.MTAAddContext("Language", (string)IContextObj.GetContextValue("SCT_LOGINLANGID"));
                // The session must hold "RequestID"; without it ToString throws and the request
                // build fails.
                m_cSaxTA.MTAAddContext("RequestID", System.Web.HttpContext.Current.Session["RequestID"].ToString());
                m_cSaxTA.MTAAddContext("UserCtxtSessionID", (string)IContextObj.GetContextValue("SCT_USERCTXTSESSIONID"));

                if (IContextObj.GetContextValue("SCT_DEVICEINFO") != null)
                {
                    m_cSaxTA.MTAAddContext("DeviceInfo", (string)IContextObj.GetContextValue("SCT_DEVICEINFO"));
                }

                _segmentationKey = m_ISessionManager.GetDeploymentSegmentationName();
                
                // A null segmentation key is sent as an empty string.
                m_cSaxTA.MTAAddContext("SegmentationKey", string.IsNullOrEmpty(_segmentationKey) ? string.Empty : _segmentationKey );

                //Used this flag to get propertydi is 1 in the JSON response.
                m_cSaxTA.MTAAddContext("propertydi", "1");

                m_cSaxTA.MTAEndContext();
            }
            catch (Exception ex)
            {
                LogTraceException(traceMsg, "SE-BCSeg-10", ex);
                throw;
            }
        }



        /// <summary>
        /// Writes the full request document. It resets the writer, adds the context, then writes
        /// each registered segment except the context segment and flowOut segments, then closes the
        /// document. Hashtable order means segments and fields need not appear in registration
        /// order.
        /// </summary>
        private void BuildInTD()
        {
            string traceMsg = string.Empty;
            try
            {
                traceMsg = "BuildInTD()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMsg);

                try
                {
                    m_cSaxTA.MTARefreshMTD();
                    m_cSaxTA.MTABeginBODInst();
                }
                catch (Exception ex)
                {
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to initializeTA. Error- {0}", ex.Message));
                    throw new Exception("Failed to initializeTA.", ex);
                }

                try
                {
                    BuildContextSegment();
                }
                catch (Exception ex)
                {
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to build InTD. Error- {0}", ex.Message));
                    throw new Exception("Failed to build InTD.", ex);
                }

                try
                {
                    IMultiInstanceControl objMulti = null;
                    string sTmp = null;
                    long lCount;

                    // In case there is no grids
                    if (m_htSegments.Count == 0)
                    {
                        try
                        {
                            m_cSaxTA.MTAEndBODInst();
                        }
                        catch (Exception ex)
                        {
                            TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to call EndBODInst of SaxTA. Error- {0}", ex.Message));
                            throw new Exception("Failed to call EndBODInst of SaxTA.", ex);
                        }

                        return;
                    }

                    foreach (object testKey in m_htSegments.Keys)
                    {

                        try
                        {
                            m_cCurrentSeg = (CSegment)m_htSegments[testKey];
                            // The context segment is written by BuildContextSegment, so it is
                            // skipped here.
                            if (testKey.ToString() == sConstContext_Seg_Name)
                                continue;
                            if (m_cCurrentSeg.FlowDirection == FlowAttribute.flowOut)
                                continue;
                        }                        
                        catch (Exception ex)
                        {
                            TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to get the Flow Direction of the Segment. Error- {0}", ex.Message));
                            throw new Exception("Failed to get the Flow Direction of the Segment.", ex);
                        }

                        // In case of Multiinstance Segment (Grid)
                        if (m_cCurrentSeg.MultiInstance)
                        {
                            try
                            {
                                CDIViewMap tempCurrDIViewMap = null;
                                IDictionaryEnumerator it = m_cCurrentSeg.m_htDIViewMapping.GetEnumerator();
                                if (it.MoveNext())
                                {
                                    tempCurrDIViewMap = (CDIViewMap)it.Value;
                                }
                                // A multi-instance segment reads from the control of its first
                                // mapping, which must be a grid, or the cast throws.
                                objMulti = (IMultiInstanceControl)((CILBO)m_htILBOs[tempCurrDIViewMap.m_sILBO]).m_IILBO.GetControl(tempCurrDIViewMap.m_sControl);
                                // The record count comes from GetNumInstancesEx, the same kind of
                                // count that GetControlValueEx reads below.
                                lCount = objMulti.GetNumInstancesEx();
                                m_cSaxTA.MTABeginSegment(testKey.ToString(), lCount, m_cCurrentSeg.SequenceNumber);
                            }
                            catch (Exception ex)
                            {
                                TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to call BeginSegment for the MultiInstance segment. Error- {0}", ex.Message));
                                throw new Exception("Failed to call BeginSegment for the MultiInstance segment.", ex);
                            }

                            // Add MultiValued Controls, only if the Direction is IN
                            try
                            {
                                // Only segments whose FlowAttribute is flowIn
                                // register their grid for deleted-row removal after a successful
                                // transaction.
                                if (m_cCurrentSeg.FlowDirection == FlowAttribute.flowIn)
                                {
                                    m_alMultilinesMappedToINSeg.Add(objMulti);
                                }
                            }
                            catch (Exception ex)
                            {
                                TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to add multiline name to the MultilinesMappedToINSeg List. Error- {0}", ex.Message));
                                throw new Exception("Failed to add multiline name to the MultilinesMappedToINSeg List.", ex);
                            }

                            try
                            {
                                // One record per row. For a grid with 3 rows and mappings a (in)
                                // and b (out), three records each carry only a.
                                for (long recInst = 1; recInst <= lCount; recInst++)
                                {
                                    m_cSaxTA.MTAAddRecord();
                                    foreach (object objtemp in m_cCurrentSeg.m_htDIViewMapping.Keys)
                                    {
                                        if (((CDIViewMap)m_cCurrentSeg.m_htDIViewMapping[objtemp]).m_enumFlowDirection != FlowAttribute.flowOut)
                                        {
                                            sTmp = objMulti.GetControlValueEx(((CDIViewMap)m_cCurrentSeg.m_htDIViewMapping[objtemp]).m_sView, recInst);
                                            m_cSaxTA.MTAAddFieldToRecord(objtemp.ToString(), sTmp);
                                        }
                                    }
                                    m_cSaxTA.MTAEndRecord();
                                }
                                m_cSaxTA.MTAEndSegment();
                            }
                            catch (Exception ex)
                            {
                                TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to build INTD for multiline. Error- {0}", ex.Message));
                                throw new Exception("Failed to build INTD for multiline.", ex);
                            }
                        }

                        // In case of Single Segment
                        else
                        {
                            //Begin Segment
                            try
                            {
                                // A single-instance segment sends one record with each control's
                                // value at instance 0.
                                m_cSaxTA.MTABeginSegment(testKey.ToString(), 1, m_cCurrentSeg.SequenceNumber);
                                m_cSaxTA.MTAAddRecord();

                                foreach (object testKey1 in m_cCurrentSeg.m_htDIViewMapping.Keys)
                                {
                                    if (((CDIViewMap)m_cCurrentSeg.m_htDIViewMapping[testKey1]).m_enumFlowDirection != FlowAttribute.flowOut)
                                    {
                                        IControl oCont = ((CILBO)m_htILBOs[((CDIViewMap)m_cCurrentSeg.m_htDIViewMapping[testKey1]).m_sILBO]).m_IILBO.GetControl(((CDIViewMap)m_cCurrentSeg.m_htDIViewMapping[testKey1]).m_sControl);
                                        sTmp = oCont.GetControlValue(((CDIViewMap)m_cCurrentSeg.m_htDIViewMapping[testKey1]).m_sView, 0);
                                        m_cSaxTA.MTAAddFieldToRecord(testKey1.ToString(), sTmp);
                                    }
                                }

                                m_cSaxTA.MTAEndRecord();
                                m_cSaxTA.MTAEndSegment();
                            }
                            catch (Exception ex)
                            {
                                TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to form InTD for the single segment. Error- {0}", ex.Message));
                                throw new Exception("Failed to form InTD for the single segment.", ex);
                            }
                        }
                    }

                    try
                    {
                        m_cSaxTA.MTAEndBODInst();
                    }
                    catch (Exception ex)
                    {
                        TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to call MTAEndBODInst. Error- {0}", ex.Message));
                        throw new Exception("Failed to call MTAEndBODInst.", ex);
                    }
                }
                catch (Exception ex)
                {
                    TraceLogger.WriteError(TraceLogger.ILSESwitch, _traceCategory, string.Format("Failed to build InTD. Error- {0}", ex.Message));
                    throw new Exception("Failed to build InTD.", ex);
                }
            }
            catch (Exception ex)
            {
                LogTraceException(traceMsg, "SE-BITD-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Points the parser's callbacks at this instance, then parses the text reply; the
        /// callbacks run during MTAParseMTD.
        /// </summary>
        private void ParseMTD(string sTD)
        {
            string traceMsg = string.Empty;
            try
            {
                traceMsg = "ParseMTD()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMsg);
                m_cSaxTA.callbackObj = this;
                m_cSaxTA.MTAParseMTD(sTD);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMsg, "SE-PMTD-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Parses a compressed reply; the reporting flag is passed on to the parser.
        /// </summary>
        private void ParseMTDBytes(byte[] sTD, bool reportingService)
        {
            string traceMsg = string.Empty;
            try
            {
                traceMsg = "ParseMTDBytes()";
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMsg);
                m_cSaxTA.callbackObj = this;
                m_cSaxTA.MTAParseMTDBytes(sTD, reportingService);
            }
            catch (Exception ex)
            {
                LogTraceException(traceMsg, "SE-PMTDb-10", ex);
                throw;
            }
        }

        /// <summary>
        /// At the start of an authorization segment, empties the matching list for the current
        /// activity so the reply replaces earlier entries.
        /// </summary>
        private void ClearAuthorizationInfo(string sSegmentName)
        {
            string traceMsg = string.Empty;
            try
            {
                traceMsg = string.Format("ClearAuthorizationInfo(sSegmentName={0})", sSegmentName);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMsg);
                if (sSegmentName == "rvw-subactivity")
                {
                    m_IAuthorizedActivitiesAndOULists.ClearAuthorizedActivityList(m_sActivityName);

                }
                else if (sSegmentName == "rvw_authorized_ou")
                {
                    m_IAuthorizedActivitiesAndOULists.ClearAuthorizedOUList(m_sActivityName);
                }

            }
            catch (Exception ex)
            {
                LogTraceException(traceMsg, "SE-CAI-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Adds authorized sub-activities, and builds OU entries from three fields. The id and name
        /// are held in fields until the description arrives, so each record must list id and name
        /// before desc; "10", "Main", "Head office" add OU 10 named Main.
        /// </summary>
        private void SetAuthorizationInfo(string sSegmentName, string sFieldName, string sFieldValue)
        {
            string traceMsg = string.Empty;
            try
            {
                traceMsg = string.Format("SetAuthorizationInfo(sSegmentName={0}, sFieldName={1}, sFieldValue={2})", sSegmentName, sFieldName, sFieldValue);
                TraceLogger.Write(TraceLogger.ILSESwitch, _traceCategory, traceMsg);
                if (sSegmentName == "rvw-subactivity")
                {
                    if (sFieldName == "rvw-activityname")
                    {
                        // Added Authorized Activity
                        m_IAuthorizedActivitiesAndOULists.AddAuthorizedActivity(m_sActivityName, sFieldValue);
                    }
                }
                else if (sSegmentName == "rvw_authorized_ou")
                {
                    if (sFieldName == "rvw_authorized_ou_id")
                    {
                        // Added Authorized Ou
                        m_sOUID = sFieldValue;
                    }
                    if (sFieldName == "rvw_authorized_ou_name")
                    {
                        // Added Authorized Ou
                        m_sOUName = sFieldValue;
                    }
                    if (sFieldName == "rvw_authorized_ou_desc")
                    {
                        // Added Authorized Ou
                        m_IAuthorizedActivitiesAndOULists.AddAuthorizedOU(m_sActivityName, m_sOUID, m_sOUName, sFieldValue);
                    }
                }
            }
            catch (Exception ex)
            {
                LogTraceException(traceMsg, "SE-GSP-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Checks the mail type and the recipient, then starts SendMailAsync on a thread-pool
        /// thread and returns without waiting. It never throws; every failure is only traced.
        /// </summary>
        private void SendMail(string szOutTD, string szRoleName, string szOuId, string szServiceName)
        {
            string content = string.Empty;
            string szLoginUser = string.Empty;
            try
            {
                string sClientCommLayer = string.Empty;
                Cwebconfig objConfig = new Cwebconfig();
                string szMailType = objConfig.GetAppSettings("MailType");
                if (szMailType != null && szMailType != "")
                {
                    sClientCommLayer = szMailType.ToUpper();
                }
                // An empty or missing MailType turns mail off without a trace line.
                if (sClientCommLayer == "")
                {
                    return;
                }

                // Check for the Mail Type specified in the configuration file
                if ((sClientCommLayer != "SMTP") && (sClientCommLayer != "OUTLOOK") && (sClientCommLayer != "NOTES"))
                {
                    System.Diagnostics.DefaultTraceListener oTrace = new System.Diagnostics.DefaultTraceListener();
                    oTrace.WriteLine("ServiceExecutor::SendMail -- The specified mail type in web.config is invalid");
                    oTrace = null;
                    return;
                }

                try
                {
                    content = (string)IContextObj.GetContextValue("SCT_LOGINUSEREMAILID");
                    szLoginUser = (string)IContextObj.GetContextValue("SCT_LOGINUSER");
                }
                catch (Exception ex)
                {
                    System.Diagnostics.DefaultTraceListener oTrace = new System.Diagnostics.DefaultTraceListener();

                    oTrace.WriteLine("ServiceExecutor::SendMail -- Error while getting ContextObject :- " + ex.Message);
                    oTrace = null;
                    return;
                }

                //email should be sent to all the reports/administartiors configured in the appsettings of the Web.config file for changepassword (Send Email enabled) service
                if (szServiceName == "changepwd_userdisable" || szServiceName == "adm_user_userdtls_savesrv" || (content != null && content != ""))
                {
                    asyncSendMail = new SendMailDelegate(SendMailAsync);
                    AsyncCallback rcvCallbackMsg = new AsyncCallback(SendMailCallback);
                    asyncSendMail.BeginInvoke(sClientCommLayer, szOutTD, szRoleName, szOuId, szServiceName, content, szLoginUser, rcvCallbackMsg, 1234567890);
                }
                else
                {
                    System.Diagnostics.DefaultTraceListener oTrace = new System.Diagnostics.DefaultTraceListener();
                    oTrace.WriteLine("ServiceExecutor::SendMail -- To email recipient is empty, for the user : " + szLoginUser);
                    oTrace = null;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.DefaultTraceListener oTrace = new System.Diagnostics.DefaultTraceListener();
                oTrace.WriteLine("ServiceExecutor::SendMail -- Sending mail failed for the service: '" + szServiceName + "' and to the emailid: '" + content + "', due to the following error: " + ex.Message);
                oTrace = null;
            }
        }
        #endregion
    }
}
