using System;
using Norvano.VW.RT.State;
using Norvano.VW.RT.Portlet;

namespace Norvano.VW.RT.Web.Core
{
    /// <summary>
    /// Hands out the brokers and services for one session.
    /// </summary>
    public interface ISessionManager
    {
        /// <summary>
        /// Returns a reference to the Object Broker instance for the session.
        /// </summary>
        /// <remarks>LaunchScreenObject call must have been made before this method is called. 
        /// Otherwise this method will return null.</remarks>
        IObjectBroker GetObjectBroker();

        /// <summary>
        /// Returns a reference to the Data Broker instance for the session.
        /// </summary>
        /// <remarks>LaunchScreenObject call must have been made before this method is called. 
        /// Otherwise this method will return null.</remarks>
        IDataBroker GetDataBroker();
        /// <summary>
        /// The other getters have no stated condition about LaunchScreenObject.
        /// </summary>
        IMessage GetMessageObject();
        IActionHandler GetActionHandler();
        IScreenObjectLauncher GetScreenObjectLauncher();
        IContext GetContextObject();

        /// <summary>
        /// The service executor has its own setup and dispose steps, called around its use.
        /// </summary>
        void InitializeServiceExecutor();
        IServiceExecutor GetServiceExecutor();
        void DisposeServiceExecutor();

        /// <summary>
        /// Dispose the callout executor when it is no longer needed.
        /// </summary>
        ITaskCalloutExecutor GetTaskCalloutExecutor();
        void DisposeTaskCalloutExecutor();

        IAuthorizedActivitiesAndOULists GetAuthorizedInfoObject();
        ISecurity GetSecurityObject();
        ITrace GetTraceObject();
        IReportManager GetReportManager();

        IVWTimeZoneManipulator GetTimeZoneManipulator();

        /// <summary>
        /// These calls finish the session's async request either with a response or with an
        /// exception.
        /// </summary>
        IAsyncResult SetAsyncCompleted(VWResponseState resState);
        IAsyncResult SetAsyncException(Exception e);
        IAsyncResult SetAsyncException(Exception e, VWResponseState resState);
        Boolean IsUserAuthenticated();
        PortalContext GetAuthenticatedUserContext();
        /// <summary>
        /// Initialises deployment segmentation; the bool gives the outcome.
        /// </summary>
        bool InitializeDeploymentationSegmentation();
        string GetDeploymentSegmentationName();
        SessionManager.ContextData Context { get; set; }
    }
}
