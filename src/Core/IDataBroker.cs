using System;


namespace Norvano.VW.RT.Web.Core
{
    //<summary>Defines the methods exposed by the Data Broker object in the RT Web Client. The RT Web Client creates an instance of this
    //interface and passes this instance to the OE during the loading of the ILBO.The Data Broker object encapsulates functionality like
    //subscribing to data items of the parent ILBO during link execution and invocation of the View and Maintene modes of the child ILBO.
    //</summary>

    public interface IDataBroker
    {
        //<summary>Creates a link between the parent activity and a child activity. This method explicitly establishes a link with given id between the activities.
        //</summary>
        //<param name="sParentActivityName">The element name of the parent activity.
        //</param>
        //<param name="sParentILBOCode">The ILBO code of the parent ILBO.
        //</param>
        //<param name="sChildActivityName">The element name of the child activity.
        //</param>
        //<param name="sChildILBOCode">The ILBO code of the child ILBO.
        //</param>
        //<param name="sLinkId">The lnk_id of the selected lnk.
        //</param>
        long SubscribeLink(String sParentActivityName, String sParentILBOCode,
                          String sChildActivityName, String sChildILBOCode, String sLinkId);

        //<summary>Subscribes to dataitems of the parent. This method allocates data items of type INPUT and INPUT OUTPUT and binds them to the
        // controls of the child activity
        //</summary>
        //<param name="lSubscriptionID">The subscription ID of the child ILBO
        //</param>
        //<param name="sDataItemName">The name of the data item in the parent ILBO
        //</param>
        //<param name="flowDir">FlowDirection of the dataitem
        //</param>
        //<param name="bRetrieveMultiple">Whether the data item on the grid should be populated with multiple instances or the current instance
        //</param>
        //<param name="sILBOCode">The ILBO code of the parent ILBO
        //</param>
        //<param name="sControlID">The ID of the control in the child ILBO
        //</param>

        void SubscribeData(long lSubscriptionID, String sDataItemName, FlowAttribute flowDir, bool bRetrieveMultiple, 
                            String sILBOCode, String sControlID, string viewName);
        /// <summary>
        /// Same as SubscribeData, but the parent item is bound to a variable in place of a control
        /// view.
        /// </summary>
        void SubscribeDataToVariable(long lSubscriptionID, string sDataItemName, FlowAttribute flowDir, bool bRetrieveMultiple,
                            String sILBOCode, String sVariableName);
        /// <summary>
        /// Moves subscribed data into or out of the child according to the direction given.
        /// </summary>
        void Transfer(TransferDirection transferDir, String sChildActivityName, String sChildILBOCode);
        /// <summary>
        /// Drops the subscriptions of one child screen object.
        /// </summary>
        void RemoveSubscription(String sChildActivityName, String sChildILBOCode);
        void ResetDataBroker();

    }
}
