using System;
using System.Xml;

using Norvano.VW.RT.Web;
using Norvano.VW.RT.Web.Controls;

namespace Norvano.VW.RT.Web.Core
{


    //<summary>
    // Description:  This interface defines methods and properties for the LBO.
    //               This is the interface between the process object and the application logic within the process defined by the developer. 
    //</summary>
    public interface IILBO : IContext
    {
        /// <summary>
        /// The screen-object contract: controls, staged pre-processing, task execution and data
        /// items reached through links.
        /// </summary>
        String GetDisplayURL(String sTabName);
        void ResetControls();

        Norvano.VW.RT.Web.Controls.IControl GetControl(String sControlID);
        Boolean PreProcess1();
        Boolean PreProcess2();
        Boolean PreProcess3();
        /// <summary>
        /// The target address comes back through the out parameter; the return value gives the
        /// outcome.
        /// </summary>
        Boolean PerformTask(String sControlID, String sEventName, String sEventDetails, out String sTargetURL);
        /// <summary>
        /// Data items are addressed by link id, item name and instance number.
        /// </summary>
        String GetDataItem(String sLinkID, String sDataItemName, Int64 nInstance);
        Int64 GetDataItemInstances(String sLinkID, String sDataItemName);
        void SetDataItem(String sLinkID, String sDataItemName, Int64 nInstance, String sValue);
        /// <summary>
        /// UpdateScreenData reads from a screen-info node and GetScreenData writes into one, one
        /// tab at a time.
        /// </summary>
        void UpdateScreenData(String sTabName, XmlNode pScreenInfoNode);
        void GetScreenData(String sTabName, XmlNode pScreenInfoNode);
        void GetTaskData(string sTabName, string sTaskName, XmlNode pScreenInfoNode);
        IGlobalVariable GetVariable(string sVariableName);
    }
}
