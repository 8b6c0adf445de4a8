/*
 * Declares how a service call is described and run. It takes an execution context, segment
 * contexts, and data item bindings to control views, variables, control, layout or tab properties,
 * or keys. The call then runs through ExecuteService or through BeginExecuteService and
 * EndExecuteService. Afterwards the transaction outcome, the last output as a string or bytes, and
 * the service packet can be read. It is IDisposable, and it also declares passcode generation and
 * checking.
 */
using System;
using Norvano.VW.RT.State;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.RetryPolicies;
using System.Net.Mail;
using System.Web;
using Norvano.VW.RT.Web.Controls;

namespace Norvano.VW.RT.Web.Core
{
    /// <summary>
    /// Description:  This interface defines methods to call Services
    /// </summary>
    public interface IServiceExecutor : IDisposable
    {
        void SetExecutionContext(string sComponentName, string sServiceName, string sActivityName, string sILBOCode);
        /// <summary>
        /// Each segment carries a sequence number, a multiple-instance flag, a FlowAttribute
        /// direction and a filling flag; FlowAttribute.Input, Output and Both are aliases for
        /// flowIn, flowOut and flowInOut.
        /// </summary>
        void SetSegmentContext(string sSegmentName, string sSequenceNumber, bool bMultipleInstance, FlowAttribute nFlowDirection, bool bFilling);
        void SetServiceDataSource(string sDataitemName, FlowAttribute nFlowAttribute, string sILBOCode, string sControlID, string viewName);
        /// <summary>
        /// Same binding as the overload above, with an added precision type string.
        /// </summary>
        void SetServiceDataSource(string sDataitemName, FlowAttribute nFlowAttribute, string sILBOCode, string sControlID, string viewName, string sPrecisionType);
        void SetServiceDataSourceVariable(string sDataitemName, FlowAttribute nFlowAttribute, string sILBOCode, string sVariableName);
        bool ExecuteService();
        bool GetTransactionOutcome();
        string GetLastOutMTD();
        string GetServicePacket();
        IAsyncResult BeginExecuteService(AsyncCallback cb, Norvano.VW.RT.State.VWRequestState reqState);
        bool EndExecuteService(IAsyncResult ar);
        byte[] GetLastOutMTDBytes();

        bool IsDynService { get; set; }

        /// <summary>
        /// Set Service Atttributes (Reporting, Zipped, ...)
        /// </summary>
        void SetServiceAttributes(bool zipped, bool reporting, bool cacheServiceTD);

        /// <summary>
        /// A key comes either from a control and view or directly as a string; both forms take an
        /// invalidate flag.
        /// </summary>
        void SetServiceKeyDataSource(string sControlID, string sViewName, bool isInvalidateKey);

        void SetServiceKeyData(string key, bool isInvalidateKey);

        CustomerDeploymentSegment GetCustomerDeploymentSegment(string customerHostName);

        /// <summary>
        /// Property sources split by target: control plus view here, then layout control, then tab
        /// control, each with a DIPropertyType and a PropertyNames entry.
        /// </summary>
        void SetServicePropertySource(string dataitemName, FlowAttribute flowAttribute, 
            string controlID, string viewName,    DIPropertyType propertyType,    PropertyNames propertyName);

        void SetServiceLayoutPropertySource(string dataitemName, FlowAttribute flowAttribute,
            string layoutControlID, DIPropertyType propertyType, PropertyNames propertyName);

        void SetServiceTabPropertySource(string dataitemName, FlowAttribute flowAttribute,
        string tabControlID, DIPropertyType propertyType, PropertyNames propertyName);

        void GenerateAndSendPasscode(int msgtype);
        bool IsValid(string inputcode);


    }
}
