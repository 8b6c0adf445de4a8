using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using System.Web;
using System.Web.Security;
using System.Xml;
using Norvano.VW.RT.State;
using Norvano.VW.RT.Web;
using Norvano.VW.RT.Web.Controls;
namespace Norvano.VW.RT.Web.Core
{
    //<summary>
    // Description:  This interface defines methods and properties in addition to the IILBO interface.
    //               This is the interface between the application logic of a task element and the RT runtime which is the object that is passed into the Loader Class.
    //</summary>
    public interface IAsyncILBO : IILBOControls
    {
        /// <summary>
        /// The IsPreProcess flags go with the staged pre-process steps; PreProcess2, PreProcess3
        /// and PerformTask have Begin/End forms.
        /// </summary>
        SmartLinkNavigator SmartLinkNavigator { get; set; }
        Boolean IsPreProcess1 { get; set; }
        Boolean IsPreProcess2 { get; set; }
        Boolean IsPreProcess3 { get; set; }

        /// <summary>
        /// Each Begin call must be matched by its End call with the same IAsyncResult to get the
        /// result.
        /// </summary>
        IAsyncResult BeginPreProcess2(AsyncCallback cb,
                                       VWRequestState reqState);
        bool EndPreProcess2(IAsyncResult ar);
        IAsyncResult BeginPreProcess3(AsyncCallback cb,
                                    VWRequestState reqState);
        bool EndPreProcess3(IAsyncResult ar);
        Boolean PreProcess4();
        IAsyncResult BeginPerformTask(AsyncCallback cb,
                                VWRequestState reqState);
        bool EndPerformTask(IAsyncResult ar);
        /// <summary>
        /// Mode chooses whether the callout runs before or after the task.
        /// </summary>
        bool PerformTaskCallout(string taskName, TaskCalloutMode mode);
        bool ProcessState(string stateId, PropertySetter stateType);
        /// <summary>
        /// The navigator steps through grid rows, starting from currentInstance out of
        /// numberofInstances.
        /// </summary>
        void CreateSmartLinkNavigator(string gridName, long numberofInstances, long currentInstance);
        bool SmartLinkExecuteService(string serviceName);

        /// <summary>
        /// Perform web param based system task
        /// </summary>
        bool PerformSystemTask(VWRequestState reqState, XmlNode nodeScreenInfo);

    }


}
