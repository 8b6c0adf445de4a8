using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using System.Xml.XPath;
using Norvano.VW.RT.State;
using Norvano.VW.RT.Portlet;
using Norvano.VW.RT.AsyncResult;
using Norvano.VW.RT.IClientCommunicator;
using Norvano.VW.RT.Web.IEDK;
using Norvano.VW.RT.Web.UIMetaData;
using Norvano.VW.RT.Web.UIMetaDataTypes;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web;


namespace Norvano.VW.RT.Web.Core
{
    /// <summary>
    /// The Inline Card interactive logic business object(ILBO) will be the runtime instance of the ILBO's design time object and will encapsulates the implementation of actual business logic required by the ILBOs. It has been implemented as a partial class. This partial class has been realized as per the ILBO's that are being designed using the Studio. Synchronous processing will be communicated with businsess service endpoint--VW process.  An ILBO has an ILBO Container as its member to store its IEDK User Interface objects.
    /// </summary>
    /// <remarks>Norvano.VW.RT.Web.Core.CILBO handles a logic of UI MetaData with all its richness ie., UIMetaData itself handles a logic of EDKobjects.</remarks>
    public partial class CILBO : IILBO, IILBOControls, IAsyncILBO, IContext
    {
        #region IILBORenderer Public Methods

        /// <summary>
        /// This method gets the rendered xml based on the tab name passed and also from the ContextObject / UserSession. The rendered xml will be having the required data to update the ILBO corresponding screen/tab that is currently active. Xml will have both meta data and data that has to be updated in the screen. Data will be abstracted from the ContextObject / UserSession based on the instance ID of the control(s) for which the data has to be rendered. Renderer will also inspect the control dirtyness and can efficiently only render the modified portion (appStateData)of  the xml to the client interface.
        /// </summary>
        /// <param name="tabName">A tab name whose control data need to get rendered in XML file.</param>
        /// <param name="nodeScreenInfo">XML node to which all the control data to be rendered.</param>
        /// <example>"ctxt_swprogram" - CILBO interface context property is defined as (EnumIlboContext.ICT_REQUEST).
        /// It will search in the ContextObject for the corresponding property in the runtime dictionary element and will return the
        /// control property of an ILBO class and will be rendered to a XML node element. For example,
        /// A new nodeA is created in the XML(newdocument) -  &lt;ctxt_swprogram&gt; &lt;/ctxt_swprogram&gt; will be written in a new XML file.
        /// </example>
        public virtual void GetScreenData(string tabName, XmlNode nodeScreenInfo)
        {
            string signature = string.Empty;
            try
            {
                signature = string.Format("GetScreenData(tabName={0}, XmlNode )", tabName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);
                XmlDocument ownerDoc = nodeScreenInfo.OwnerDocument;
				
                #region IEDK9-0
                XmlElement ilboInfoElement;
                XmlNode controlInfoElement;

                IContext context;
                // This requires an active ASP.NET session holding a "SessionManager" entry.
                // Without one, the cast or the calls that follow throw and the error is logged as
                // CILBO-GSD-10.
                ISessionManager sessManager = (ISessionManager)HttpContext.Current.Session["SessionManager"];
                context = sessManager.GetContextObject();
                IAuthorizedActivitiesAndOULists appstate = sessManager.GetAuthorizedInfoObject();
                ilboInfoElement = GetIlboInfoElement(ownerDoc, nodeScreenInfo);
                controlInfoElement = GetControlInfoElement(ownerDoc, nodeScreenInfo);

                // For webVC screens all the extended rendering is skipped, and only focus, scroll
                // and complete data are written.
                if (extensionType != ExtensionType.webVC)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Getting the Data for the Extened Screen... ");  
                    
                    #region Data Saving Task
                    if (_UI.GetTaskNames() != null)
                    {
                        // The "dst" attribute is written only when the UI metadata defines tasks
                        // at all.
                        ilboInfoElement.SetAttribute("dst", _UI.IsDataSavingTaskExist());
                    }

                    #region HotKeys Related Information
                    // The page status is reset to "0" on every full render of an extended screen.
                    context.SetContextValue("SCT_SETPAGE_STATUS", "0");
                    #endregion

                    // Only a full-screen request (empty tab name) reports the active tab and the
                    // help task type. A tab-level request leaves those attributes off.
                    if (tabName == string.Empty)
                    {
                        ilboInfoElement.SetAttribute("at", GetActiveTab());

                        // When the last task was a "HELP" task and this screen has a parent ILBO,
                        // the help type is copied into this ILBO's own context once. It is copied
                        // only while no help type has been recorded yet, so a later screen refresh
                        // keeps the value.
                        if ((string)context.GetContextValue("SCT_LASTTASK_TYPE") == "HELP" && GetContextValue("ICT_PARENTILBO") != null && context.GetContextValue("ICT_HELPTASK_TYPE") == null)
                        {
                            this.SetContextValue("ICT_HELPTASK_TYPE", context.GetContextValue("SCT_LASTTASK_TYPE"));
                        }
                        if ((string)GetContextValue("ICT_HELPTASK_TYPE") == "HELP")
                        {
                            ilboInfoElement.SetAttribute("ttype", "HELP");
                            // The session-level last task type is cleared after use, so the next
                            // screen opened does not inherit the help state.
                            context.SetContextValue("SCT_LASTTASK_TYPE", "");
                        }
                        else
                        {
                            // Any non-help screen is explicitly marked "NOTHELP". This keeps the
                            // check above from treating the screen as unset on later calls.
                            this.SetContextValue("ICT_HELPTASK_TYPE", "NOTHELP");
                            ilboInfoElement.SetAttribute("ttype", "NOTHELP");
                        }
                        // From here on an empty tab name means the main page. Because of this, the
                        // "iedk" attribute below is never set for extended screens, and the focus
                        // and scroll handling further down takes the tab branch with "mainpage".
                        tabName = "mainpage";
                    }

                    XmlElement dataToolNode = ownerDoc.CreateElement("dti");
                    nodeScreenInfo.AppendChild(dataToolNode);

                    #endregion

                    if (tabName == string.Empty)
                    {
                        ilboInfoElement.SetAttribute("iedk", "1");
                    }

                    // The null check already handled with tabName reassigned above, so this
                    // fallback only matters if that block is changed.
                    string[] controlNames = _UI.GetNewControlNames(tabName == string.Empty ? "mainpage" : tabName);

                    #region ControlData from each Control.
                    if (controlNames != null)
                    {
                        int controlsCount = controlNames.Length;
                        if (controlsCount > 0)
                        {
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Controls Metadata found for the Tabname:\"{0}\"...", tabName));
                            for (int controlIndex = 0; controlIndex < controlsCount; controlIndex++)
                            {
                                // Every control on the page is rendered completely. A name with no
                                // matching control makes GetControl's result null here, and the
                                // call throws.
                                GetControl(controlNames[controlIndex] as string).RenderAsXML(RenderType.renderComplete, controlInfoElement);
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Data Rendered for the ControlName:\"{0}\" ...", controlNames[controlIndex]));
                            }
                        }
                    }
                    #endregion

                }
                // The focus control and the scroll positions are read for a full-screen render.
                // The scroll positions are then reset to "0", so they are applied once and a later
                // render starts at the top-left.
                if (string.IsNullOrEmpty(tabName))
                {
                    ilboInfoElement.SetAttribute("fc", (string)GetContextValue("ICT_FOCUSCONTROL"));
                    ilboInfoElement.SetAttribute("ihsp", (string)GetContextValue("ICT_ILBOHSP"));
                    //Reset the Rendering Screen's Horizontal scroll position..
                    SetContextValue("ICT_ILBOHSP", "0");
                    ilboInfoElement.SetAttribute("ivsp", (string)GetContextValue("ICT_ILBOVSP"));
                    SetContextValue("ICT_ILBOVSP", "0");
                }
                else
                {
                    // Each tab keeps its own focus control under the context key
                    // "ICT_<tab>_FOCUSCONTROL", for example "ICT_mainpage_FOCUSCONTROL".
                    ilboInfoElement.SetAttribute("fc", (string)GetContextValue("ICT_" + tabName + "_FOCUSCONTROL"));
                }
                #endregion

                // The complete data is rendered last, after all attributes and control elements
                // above have been appended to nodeScreenInfo.
                RenderCompleteDataAsXml(tabName, nodeScreenInfo);
            }
            catch (Exception ex)
            {
                // Every public method logs with its own error code and then rethrows the original
                // exception unchanged, so callers still receive the failure.
                LogTraceException(signature, "CILBO-GSD-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method gets rendered xml based on the task name and also from the ContextObject / UserSession. The rendered xml will be having the required data to update the ILBO corresponding screen/tab that is currently active. Xml will have both meta data and data that has to be updated in the screen. Data will be abstracted from the ContextObject / UserSession based on the instance ID of the control(s) for which the data has to be rendered. Renderer will also inspect the control dirtyness and can efficiently only render the modified portion (appStateData) of  the xml to the client interface.
        /// </summary>
        /// <param name="tabName">Tab Name</param>
        /// <param name="taskName">Task Name</param>
        /// <param name="nodeScreenInfo">XML node to which all the control data to be rendered.</param>
        /// <example>"ctxt_swprogram" - CILBO interface context property is defined as (EnumIlboContext.ICT_REQUEST).
        /// It will search in the ContextObject for the corresponding property in the runtime dictionary element and will return the
        /// control property of an ILBO class and will be rendered to a XML node element. For example,
        /// A new node A is created in the XML(newdocument) -  &lt;ctxt_swprogram&gt; &lt;/ctxt_swprogram&gt; will be written in a new XML file.
        /// </example>
        public virtual void GetTaskData(string tabName, string taskName, XmlNode nodeScreenInfo)
        {
            string signature = string.Empty;
            try
            {
                signature = string.Format("GetTaskData(tabName={0}, taskName={1}, XmlNode)", tabName, taskName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);
                XmlNode controlInfoElement;

                ISessionManager sessManager = (ISessionManager)HttpContext.Current.Session["SessionManager"];
                IContext context = sessManager.GetContextObject();
                XmlDocument ownerDoc = nodeScreenInfo.OwnerDocument;
                XmlElement ilboInfoElement = GetIlboInfoElement(ownerDoc, nodeScreenInfo);
                controlInfoElement = GetControlInfoElement(ownerDoc, nodeScreenInfo);
                XmlElement layoutControlInfoElement = GetLayoutControlInfoElement(ownerDoc, nodeScreenInfo);

                if (extensionType != ExtensionType.webVC)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Getting the Data for the Extened TaskName:\"{0}\" ...", taskName));
                    #region IEDK DataSelection and RenderType Decision Block
                    IEDK.TaskDataAttributes taskDataAttributes = _UI.GetTaskDataAttributes(taskName);
                    if (taskDataAttributes != null)
                    {
                        #region Actions to take after Saving Data
                        // When the requested tab differs from the tab recorded as active, the
                        // active tab's controls are rendered completely and "at" tells the client
                        // to switch to it. The task's RC/RM control lists are ignored on this
                        // path.
                        if (!string.IsNullOrEmpty(tabName) && !string.IsNullOrEmpty((string)GetContextValue("ICT_ACTIVE_TAB")) && string.CompareOrdinal(tabName, (string)GetContextValue("ICT_ACTIVE_TAB")) != 0)
                        {
                            ilboInfoElement.SetAttribute("at", (string)GetContextValue("ICT_ACTIVE_TAB"));
                            int numberOfPageControls;
                            List<string> controlNames = _UI.GetPageControlNames((string)GetContextValue("ICT_ACTIVE_TAB"), out numberOfPageControls);
                            if (controlNames == null)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Controls Metadata does not found for the Active TabName:\"{0}\" ...", (string)GetContextValue("ICT_ACTIVE_TAB")));
                                // With no control metadata for the tab, the method returns before
                                // the app state and modified-data rendering below it, so the
                                // response carries only the ilbo and control info elements built
                                // so far.
                                return;
                            }
                            IEnumerable<string> names = from c in controlNames select c;
                            foreach (string name in names)
                            {
                                GetControl(name as string).RenderAsXML(RenderType.renderComplete, controlInfoElement);
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Data Rendered for the ControlName:\"{0}\" in TabName:\"{1}\" ...", name, (string)GetContextValue("ICT_ACTIVE_TAB")));
                            }
                        }
                        #endregion

                        #region Data Rendering for ActiveTab
                        else
                        {
                            int numPagesInPage;
                            List<string> controlsInPage = _UI.GetPageControlNames(tabName == string.Empty ? "mainpage" : tabName, out numPagesInPage);
                            if (controlsInPage == null)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Controls Metadata doest not found for the TabName:\"{0}\" ...", tabName));
                                return;
                            }
                            // On inline-tab screens the main page controls are shown together with
                            // the tab, so they are added to the filter list. The task's controls
                            // on either page then get rendered.
                            if (string.CompareOrdinal(GetContextValue("ICT_INLINE_TAB") as string, "1") == 0 && !string.IsNullOrEmpty(tabName))
                            {
                                // The second call overwrites numPagesInPage, which is not read
                                // afterwards. If it returns null, AddRange throws
                                // ArgumentNullException.
                                controlsInPage.AddRange(_UI.GetPageControlNames("mainpage", out numPagesInPage));
                            }

                            if (taskDataAttributes.RCTaskData != null)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Getting the Task Data for the RenderType is RenderComplete...");
                                // Only task controls that are present on the current page list are
                                // rendered. Task controls belonging to other tabs are skipped
                                // here; they reach the client through the dirty-tab list instead.
                                foreach (string cn in from cn in taskDataAttributes.RCTaskData where controlsInPage.Contains(cn) select cn)
                                {
                                    GetControl(cn).RenderAsXML(RenderType.renderComplete, controlInfoElement);
                                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Data Rendered for the ControlName:\"{0}\" ...", cn));
                                }
                            }
                            else
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Task Data does not found for the RenderType is RenderComplete...");
                            }
                            if (taskDataAttributes.RMTaskData != null)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Getting the Task Data for the RenderType is RenderModified...");
                                // Render-modified controls are rendered after the render-complete
                                // ones. A control listed in both is written twice into
                                // controlInfoElement, first in full and then as modified data.
                                foreach (string cn in from cn in taskDataAttributes.RMTaskData where controlsInPage.Contains(cn) select cn)
                                {
                                    GetControl(cn).RenderAsXML(RenderType.renderModified, controlInfoElement);
                                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Data Rendered for the ControlName:\"{0}\" ...", cn));
                                }
                            }
                            else
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Task Data does not found for the RenderType is RenderModified...");
                            }
                        }
                        #endregion

                        #region Data Rendering for Other Tabs
                        // Dirty tabs are reported only for inline-tab screens ("ICT_INLINE_TAB"
                        // equal to "1") when a specific tab is being rendered. Otherwise the
                        // dirtyTabs list is left untouched.
                        if (!string.IsNullOrEmpty(taskDataAttributes.dirtyTabs) &&
                             string.CompareOrdinal(GetContextValue("ICT_INLINE_TAB") as string, "1") == 0 &&
                             !string.IsNullOrEmpty(tabName))
                        {
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Processing Dirty Tabs...");
                            // The dirtyTabs string on the shared task attributes object is
                            // modified in place. The current tab is therefore no longer listed for
                            // any later reader of the same attributes.
                            if (!string.IsNullOrEmpty(tabName) && taskDataAttributes.dirtyTabs.IndexOf(tabName, StringComparison.Ordinal) != -1)
                            {
                                // Removes the tab name plus one trailing character, the ";"
                                // separator, so "tab1;tab2;" becomes "tab2;" when tabName is
                                // "tab1". The removal takes the first ordinal substring match, so
                                // a tab whose name is contained in another name (for example "tab"
                                // inside "subtab;") would cut from the longer entry.
                                taskDataAttributes.dirtyTabs = taskDataAttributes.dirtyTabs.Remove(taskDataAttributes.dirtyTabs.IndexOf(tabName, StringComparison.Ordinal), tabName.Length + 1);
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("The TabName:\"{0}\" Removed form Dirty Tabs...", tabName));
                            }
                            if (!string.IsNullOrEmpty(taskDataAttributes.dirtyTabs))
                            {
                                XmlElement eleDirtyTabs = GetDirtyTabElement(ownerDoc, ilboInfoElement);
                                // Empty entries are dropped so that a trailing or doubled ";"
                                // never produces an empty dirty tab element.
                                string[] dirtyTabNames = taskDataAttributes.dirtyTabs.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string s in dirtyTabNames)
                                {
                                    AddDirtyTab(ownerDoc, eleDirtyTabs, s);
                                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Added the TabName:\"{0}\" as a Dirty Tabs...", s));
                                }
                            }
                            else
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "There is no Tab to Add as a Dirty Tab...");
                            }
                        }
                        #endregion
                    }


                    // App state data is added only when the requested tab is the active tab. An
                    // empty tabName never matches a non-null active tab, because CompareOrdinal
                    // treats null as less than "".
                    if (string.CompareOrdinal(tabName, (string)GetContextValue("ICT_ACTIVE_TAB")) == 0)
                    {
                        GetAppStateData(tabName, nodeScreenInfo);
                    }
                    #endregion
                }
                #region AppStateData

                // The main page's modified data is always sent, even for webVC screens. The tab's
                // modified data is sent only when that tab is the active one.
                RenderModifiedDataAsXml("mainpage", nodeScreenInfo);
                if (string.CompareOrdinal(tabName, (string)GetContextValue("ICT_ACTIVE_TAB")) == 0)
                {
                    RenderModifiedDataAsXml(tabName, nodeScreenInfo);
                }
                #endregion
            }
            catch (Exception ex)
            {
                LogTraceException(signature, "CILBO-GTD-10", ex);
                throw;
            }
        }
        #endregion

        #region IILBOControls methods

        /// <summary>
        /// This method retrieves the current publisher data available at the given linkID, dataItem and instance.
        /// </summary>
        /// <param name="linkID">Name of the data item publishing link(specified in Studio)</param>
        /// <param name="dataItemName">Name of the data item</param>
        /// <param name="instance">Current row index in the publisher.</param>
        /// <returns>Value of the specified publisher data item.</returns>
        /// <example>
        /// For Normal Controls, 
        /// 1. GetDataItem ('__null_linkid__', 'swinstcategory~~value', 1)
        /// Returns the value of the "swinstcategory" text field.
        /// 2. GetDataItem ('__null_linkid__', 'swinstcategory~~_edesc', 1)
        /// Returns the value of the label next to the text field. If the text field is 
        /// not in the tuple state, then system returns empty string.      
        /// 3. GetDataItem ('__null_linkid__', 'swframeprgmlogin.UserAuthHead~~visible', 1)
        /// Returns a string (that can be converted to a boolean) indicating visibility 
        /// state of the field. Valid return values - 0, 1 or "false", "true".
        /// 4. GetDataItem ('__null_linkid__', 'swframeprgmlogin.UserAuthHead~~custom', 1)
        /// Returns a XML-fragment (which will be parsed by system) that includes specified 
        /// attributes of a control. This helps component/solution developers to use custom
        /// properties for their components.
        /// For Multi line Controls, 
        /// 1. GetDataItem ('__null_linkid__', 'GRD_WPPRIORTY~~value', 1)
        /// Returns the value of the field "WPPRIORTY", of the selected row.
        /// 2. GetDataItem ('__null_linkid__', 'GRD_WPPRIORTY~~value', 0)
        /// The '0' as a third param indicates the method that row instance should be
        /// determined by methods outside IILBO interface, since this API is for single 
        /// instance data get. Most of the grid and template controls have API to determine
        /// the appropriate instance that needs to be considered.
        /// 3. GetDataItem ('__null_linkid__', 'GRD_WPPRIORTY~~_edesc', 1)
        /// The control type, interpreted by linkid, dataname, instance determines a valid
        /// view. As of now, only "value" view is supported for rendering grid/template controls.
        /// 4. GetDataItem ('__null_linkid__', 'GRD_WPPRIORTY~~visible', 1)
        /// The control type, interpreted by linkid, dataname, instance determines a valid
        /// view. As of now, only "value" view is supported for rendering grid/template control.
        ///</example>
        public virtual string GetDataItem(string linkID, string dataItemName, long instance)
        {
            string signature = string.Empty;
            try
            {
                signature = string.Format("GetDataItem(linkID={0}, dataItemName={1}, instance={2})", linkID, dataItemName, instance);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);
                IEDK.PublisherDataAttributes publisherDataAttributes = _UI.GetPublisherDataAttributes(linkID, dataItemName, FLOWDIRECTION.subscriber);
                long rowIndex;
                // For a grid, the instance is the nth selected row and is translated to an actual
                // row index. For any other control the row is always 1.
                if (publisherDataAttributes.ControlType == CONTROLTYPE.multiLine)
                {
                    rowIndex = ((Multiline)GetControl(publisherDataAttributes.ControlName)).GetNthSelectedRow(instance);
                }
                else
                {
                    rowIndex = 1L;
                }
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Getting the DataItem Value for the ControlName:\"{0}\" ViewName:\"{1}\" RowIndex:\"{2}\"", publisherDataAttributes.ControlName, publisherDataAttributes.ViewName, rowIndex));
                return GetControl(publisherDataAttributes.ControlName).GetControlValue(publisherDataAttributes.ViewName, rowIndex);
            }
            catch (Exception ex)
            {
                LogTraceException(signature, "CILBO-GDI-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method sets the publisher data value at a given instance.
        /// </summary>
        /// <param name="linkID">Name of the data item publishing link(specified in Studio)</param>
        /// <param name="dataItemName">Name of the data item</param>
        /// <param name="value">Value of the data item to be assigned to the field</param>
        /// <param name="instance">Row index in the publisher.</param>
        /// <example>
        /// For Normal Controls,
        /// 1. SetDataItem ('__null_linkid__', 'swinstcategory~~value', 1, 'default')
        /// Sets the value of the "swinstcategory" text field.
        /// 2. SetDataItem ('__null_linkid__', 'swinstcategory~~_edesc', 1, '')
        /// Sets the value of the label next to the text field.
        /// 3. SetDataItem ('__null_linkid__', 'swframeprgmlogin.UserAuthHead~~visible', 1, 1)
        /// Sets visibility state of the text field to true.
        /// 4. SetDataItem ('__null_linkid__', 'swframeprgmlogin.UserAuthHead~~custom', 1, 'value="default" _edesc="desc"')
        /// Assigns the neccessary attribute values based on the XML fragment passed as an argument.
        /// For Grid Controls, delete row operations, 
        /// 5. SetDataItem ('__null_linkid__', 'GrdUnAssignBuckets~~value', 1, '');
        /// Delete row operation, this API is just a passthrough to the appropriate grid control to handle this.
        /// 6. SetDataItem ('__null_linkid__', 'GrdUnAssignBuckets~~value', 1, '')
        /// As mentioned before for grid/templates, third value '0' could denote the control has
        ///  to determine row index.
        /// 7. SetDataItem ('__null_linkid__', 'GrdUnAssignBuckets~~value', 1, '')
        /// Since we determine this control to be a grid(as configured during Studio 
        /// Authoring), we have assumed the value has to be applied to the first row (logic to change via runtime XSL).
        /// 8.The control type, interpreted by linkid, dataname, instance determines a 
        /// valid view. As of now, only "value" view is supported for rendering grid/template control.
        /// SetDataItem ('__null_linkid__', 'GrdUnAssignBuckets~~_edesc', 1, '')
        /// Also linkid can be sent a valid name (without '__null_linkid__').
        /// </example>
        public virtual void SetDataItem(string linkID, string dataItemName, long instance, string value)
        {
            string signature = string.Empty;
            try
            {
                signature = string.Format("SetDataItem(linkID={0}, dataItemName={1}, instance={2}, value={3})", linkID, dataItemName, instance, value);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);
                IEDK.PublisherDataAttributes publisherDataAttributes = _UI.GetPublisherDataAttributes(linkID, dataItemName, FLOWDIRECTION.publisher);
                // When no control is mapped for the link and data item, the set is silently
                // skipped and only the trace is written.
                if (publisherDataAttributes.ControlName != null)
                {
                    GetControl(publisherDataAttributes.ControlName).SetControlValue(publisherDataAttributes.ViewName, value);
                }
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("DataItem:\"{0}\" Value:\"{1}\" set for the ControlName:\"{2}\" ViewName:\"{3}\"", dataItemName, value, publisherDataAttributes.ControlName, publisherDataAttributes.ViewName));
            }
            catch (Exception ex)
            {
                LogTraceException(signature, "CILBO-SDI-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method gets the number of instances available for the subscription given a linkid and dataitemname - if the control supports multi-instance view for the given subscription.
        /// </summary>
        /// <param name="linkID">Name of the publisher as specified by the Studio environment</param>
        /// <param name="dataItemName">Data item name of the view for which instance should be communicated</param>
        /// <returns>A long value containing the number of rows currently selected for the given publisher.</returns>
        /// <example>
        /// GetDataItemInstances ('__null_linkid__', 'swinstcategory~~value') 
        /// Returns 1 (normal controls return always 1).
        /// GetDataItemInstances ('__null_linkid__', 'GRD_WPPRIORTY~~value')
        /// Returns 5 if 5 rows have been selected in the control in able to 
        /// consume them by any other  control.
        /// </example>
        public virtual long GetDataItemInstances(string linkID, string dataItemName)
        {
            string signature = string.Empty;
            try
            {
                signature = string.Format("GetDataItemInstances(linkID={0}, dataItemName={1})", linkID, dataItemName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);
                IEDK.PublisherDataAttributes publisherDataAttributes = _UI.GetPublisherDataAttributes(linkID, dataItemName, FLOWDIRECTION.subscriber);
                // A grid returns its selected-row count, any other mapped control 1. When no
                // control is mapped, the result is 0.
                if (publisherDataAttributes.ControlName != null)
                {
                    if (!(GetControl(publisherDataAttributes.ControlName) is IGridControl))
                        return 1L;
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("ControlName :\"{0}\" has \"{1}\" Instance(s) for the Subscription of DataItemName:\"{2}\" ", publisherDataAttributes.ControlName, ((IGridControl)GetControl(publisherDataAttributes.ControlName)).GetNumSelectedRows(), dataItemName));
                    return ((IGridControl)GetControl(publisherDataAttributes.ControlName)).GetNumSelectedRows();
                }
                return 0L;
            }
            catch (Exception ex)
            {
                LogTraceException(signature, "CILBO-GDII-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method retrieves the global variable of the given name.
        /// </summary>
        /// <param name="variableName">Name of the global variable.</param>
        /// <returns>Always null.</returns>
        public virtual IGlobalVariable GetVariable(string variableName)
        {
            return null;
        }

        /// <summary>
        /// This method retrieves the tab control of the given name from the tab control container.
        /// </summary>
        /// <param name="tabName">Name of the tab.</param>
        /// <returns>Tab control if found; otherwise null.</returns>
        public virtual ITabControl GetTabControl(string tabName)
        {
            string signature = string.Empty;
            try
            {
                signature = string.Format("GetTabControl(tabName={0})", tabName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);
                // Lookups are case-insensitive because keys are stored in lower case. A null
                // tabName throws here.
                tabName = tabName.ToLowerInvariant();
                // The first call on an empty container only creates the dictionary and returns
                // null.
                if (_tabControls == null)
                {
                    _tabControls = new Dictionary<string, ITabControl>();
                    return null;
                }
                if (_tabControls.ContainsKey(tabName))
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("TabName:\"{0}\" found in  Tab Control Container...", tabName));
                    return _tabControls[tabName];
                }
                return null;
            }
            catch (Exception ex)
            {
                LogTraceException(signature, "CILBO-GTC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method clears all the tab controls in the tab control container.
        /// </summary>
        public virtual void ResetTabControls()
        {
            string signature = string.Empty;
            try
            {
                signature = "ResetTabControls()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);
                if (_tabControls != null && _tabControls.Count > 0)
                {
                    foreach (ITabControl tabControl in _tabControls.Values)
                    {
                        tabControl.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                LogTraceException(signature, "CILBO-RTC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method sets the given tab as the active tab of the ILBO.
        /// </summary>
        /// <param name="tabName">Name of the tab.</param>
        public void SetActiveTab(string tabName)
        {
            string signature = string.Empty;
            try
            {
                signature = string.Format("SetActiveTab(tabName={0})", tabName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);
                // A null or empty tab name leaves the current active tab unchanged, although the
                // trace still reports it as set.
                if (!string.IsNullOrEmpty(tabName))
                {
                    SetContextValue("ICT_ACTIVE_TAB", tabName);
                }
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("TabName:\"{0}\" set as Active Tab...", tabName));
            }
            catch (Exception ex)
            {
                LogTraceException(signature, "CILBO-SAT-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method gets the active tab of the ILBO.
        /// </summary>
        /// <returns>Name of the active tab.</returns>
        public string GetActiveTab()
        {
            string signature = string.Empty;
            try
            {
                signature = "GetActiveTab()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("TabName:\"{0}\" is Active Tab...", GetContextValue("ICT_ACTIVE_TAB") as string));
                return GetContextValue("ICT_ACTIVE_TAB") as string;
            }
            catch (Exception ex)
            {
                LogTraceException(signature, "CILBO-GAT-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method retrieves the layout control of the given name from the layout control container.
        /// </summary>
        /// <param name="layoutControlName">Name of the layout control.</param>
        /// <returns>Layout control if found; otherwise null.</returns>
        public virtual ILayoutControl GetLayoutControl(string layoutControlName)
        {
            string signature = string.Empty;
            try
            {
                signature = string.Format("GetLayoutControl(layoutControlName={0})", layoutControlName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);
                // The name is lowered only when it is non-empty. A null name then reaches
                // ContainsKey and throws ArgumentNullException.
                if (!string.IsNullOrEmpty(layoutControlName))
                {
                    layoutControlName = layoutControlName.ToLowerInvariant();
                }
                if (_iEDKLayoutControls != null && _iEDKLayoutControls.ContainsKey(layoutControlName))
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("layoutControlName :\"{0}\" available in the LayoutControls Container...", layoutControlName));
                    return _iEDKLayoutControls[layoutControlName];
                }
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("layoutControlName :\"{0}\" does not found in the LayoutControls Container...", layoutControlName));
                return null;
            }
            catch (Exception ex)
            {
                LogTraceException(signature, "CILBO-GLC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method clears all the layout controls in the layout control container.
        /// </summary>
        public virtual void ResetLayoutControls()
        {
            string signature = string.Empty;
            try
            {
                signature = "ResetLayoutControls()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);
                if (_iEDKLayoutControls != null && _iEDKLayoutControls.Count > 0)
                {
                    foreach (ILayoutControl layoutControl in _iEDKLayoutControls.Values)
                    {
                        layoutControl.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                LogTraceException(signature, "CILBO-RLC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This returns an interface to the cpmponent designed to represent a visual element. Everytime an ILBO file is loaded, for every control defined in the ILBO, the framework sync with the controls established in the studio. After sync, an object is created for each control and will stored in the runtime memory i.e. a container. This method retrieves the specified name of the control from the container. Component wrapper is configured at Studio environment uniquely because this type of controls(which has UI to display its visual elements) have methods/properties to process at the Client browser. 
        /// </summary>
        /// <param name="controlName">Name of the control as specified in the Studio</param>
        /// <returns>Object that acts like a proxy to the real visual object maintained in the actual GUI.</returns>
        /// <example>	
        /// GetControl('_conrvwor_frmone~~frame')
        /// Returns the presentational information (container(PAC) properties) to be applied to controls within the particulat container &lt;PAC&gt; &lt;/PAC&gt;  element. Frame configured at runtime can be used as a Pop up window.	
        /// GetControl('gvdefault')
        /// Return a control that acts as a repetitive view to present or query informational data. Grid control's different states will be rendered from this control and it is also a residue for storing grid info at the runtime memory. It can implement different methods and event to process the operations over other controls.
        /// </example>
        public virtual IControl GetControlX(string controlName)
        {
            string signature = string.Empty;
            try
            {
                signature = string.Format("GetControlX(controlName={0})", controlName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);
                // Fixed context controls are matched by exact name, some under two aliases. All
                // other names go to the extended controls container, which is looked up in lower
                // case.
                switch (controlName)
                {
                    case "_conrvwrt_cctxt_ou":
                    case "rvwrt_cctxt_ou":
                        return _conrvwrt_cctxt_ou;
                    case "_conrvwrt_lctxt_ou":
                    case "rvwrt_lctxt_ou":
                        return _conrvwrt_lctxt_ou;
                    case "_conrvwrt_cctxt_activity":
                        return _conrvwrt_cctxt_activity;
                    case "_conrvwrt_cctxt_ilbo":
                        return _conrvwrt_cctxt_ilbo;
                    case "_conrvwrt_cctxt_pcomponent":
                    case "rvwrt_cctxt_pcomponent":
                        return _conrvwrt_cctxt_pcomponent;
                    case "_conrvwrt_cctxt_pactivity":
                        return _conrvwrt_cctxt_pactivity;
                    case "_conrvwrt_cctxt_pilbo":
                        return _conrvwrt_cctxt_pilbo;
                    case "ctxtswrole":
                        if (_ctxtswrole != null) return _ctxtswrole;
                        // When these fields are null, the name does not fall through to the
                        // extended container and the method returns null.
                        break;
                    case "ctxtswouinstance":
                        if (_ctxtswouinstance != null) return _ctxtswouinstance;
                        break;
                    default:
                        // Extended controls exist only for screens that are not webVC. The lookup
                        // uses culture-sensitive ToLower, which must match how the keys were
                        // stored.
                        if (extensionType != ExtensionType.webVC && _iEDKControls != null && _iEDKControls.ContainsKey(controlName.ToLower()))
                        {
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("ControlName :\"{0}\" available in the Extended Controls Container...", controlName.ToLower(System.Globalization.CultureInfo.CurrentCulture)));
                            return _iEDKControls[controlName.ToLower()];
                        }
                        break;
                }
                return null;
            }
            catch (Exception ex)
            {
                LogTraceException(signature, "CILBO-GCX-10", ex);
                throw;
            }
        }


        /// <summary>
        /// The method retrieves the control object for a given grid control in the it's container.
        /// </summary> 
        /// <param name="gridName">Valid registered control(s) name corresponding to each grid in pagelet definition.</param> 
        /// <returns>Object that acts like a proxy to the real GUI control maintained in the GUI.</returns> 
        /// <remarks>
        /// This method is an API to retrieve a "grid" or "repetitive" control from it's IIEDKControl's subscribed. In 
        /// studio, PSCells are not designated as grids. V(x)T components may have the ability try to get grid instances
        /// from a generic V(x)T control (not necessarily grid)
        ///    GetGridControl ('__null_linkid__', 'someCellName')
        /// Returns an object that support interface IControl and maintained by V(x)T framework. It returns not only 
        /// pscell specified grid controls, but also other controls, if the client overloaded the method with additional 
        /// information.
        /// </remarks>
        /// <see cref="Norvano.VW.RT.Web.Controls.IControl"/>
        /// <see cref="Norvano.VW.RT.Web.Controls.Multiline"/>
        /// <example>This method is an API to retrieve a "grid" control from it's IIEDKControl's subscribed. In studio, PSCells are not designated as grids. V(x)T components may have the 
        /// ability try to get grid instances from a generic V(x)T control (not necessarily grid)
        /// GetGridControl ('__null_linkid__', 'someCellName')
        /// Returns an object that support interface IControl and maintained by V(x)T framework. It returns not only 
        /// pscell specified grid controls, but also other controls, if the client overloaded the method with additional 
        /// information.</example>
        public virtual IGridControl GetGridControl(string gridName)
        {
            string signature = string.Empty;
            // This trace runs before signature is assigned, so it always logs an empty signature.
            TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);
            try
            {
                signature = string.Format("GetGridControl(gridName={0})", gridName);
                // A control that exists but does not implement IGridControl is reported as not
                // found, and null is returned.
                IGridControl gridControl = GetControlX(gridName) as IGridControl;
                if (gridControl != null)
                {
                    return gridControl;
                }
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("GridName :\"{0}\" does not found in the Controls Container...", gridName));
                return null;
            }
            catch (Exception ex)
            {
                LogTraceException(signature, "CILBO-GCC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method sets an error message for the ILBO.
        /// </summary>
        /// <param name="errorCode">Error code.</param>
        /// <param name="errorDesc">Error description.</param>
        /// <param name="severity">Severity of the error.</param>
        /// <returns>Result of filling the message object.</returns>
        public bool SetErrorMessage(string errorCode, string errorDesc, int severity)
        {
            string signature = string.Empty;
            try
            {
                signature = string.Format("SetErrorMessage(errorCode={0}, errorDesc={1}, severity={2})", errorCode, errorDesc, severity);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);
                // Delegates with no focus target: empty control and view, instance 0.
                return SetErrorMessage(errorCode, errorDesc, severity, string.Empty, string.Empty, 0L);
            }
            catch (Exception ex)
            {
                LogTraceException(signature, "CILBO-SEM-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method sets an error message for the ILBO along with the control to be focused.
        /// </summary>
        /// <param name="errorCode">Error code.</param>
        /// <param name="errorDesc">Error description.</param>
        /// <param name="severity">Severity of the error.</param>
        /// <param name="focusedCtrl">Control to be focused.</param>
        /// <param name="focusedView">View of the control to be focused.</param>
        /// <param name="focusedInst">Instance of the control to be focused.</param>
        /// <returns>Result of filling the message object.</returns>
        public bool SetErrorMessage(string errorCode, string errorDesc, int severity, string focusedCtrl, string focusedView, long focusedInst)
        {
            string signature = string.Empty;
            try
            {
                signature = string.Format("SetErrorMessage(errorCode={0}, errorDesc={1}, severity={2}, focusedCtrl={3}, focusedView={4}, focusedInst={5})", errorCode, errorDesc, severity, focusedCtrl, focusedView, focusedInst);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);
                // The description is passed both as the message and as its detail, with "web" as
                // the source.
                return FillMessageObject(errorCode, errorDesc, "web", errorDesc, severity, focusedCtrl, focusedView, focusedInst);
            }
            catch (Exception ex)
            {
                LogTraceException(signature, "CILBO-SEM-11", ex);
                throw;
            }
        }
        #endregion

        public bool IsPreProcess1
        {
            get { return _isPreProcess1; }
            set { _isPreProcess1 = value; }
        }

        public bool IsPreProcess2
        {
            get { return _isPreProcess2; }
            set { _isPreProcess2 = value; }
        }

        public bool IsPreProcess3
        {
            get { return _isPreProcess3; }
            set { _isPreProcess3 = value; }
        }

        public bool IsInlineTab
        {
            get { return _isInlineTab; }
            set { _isInlineTab = value; }
        }

        #region  IAsyncILBO interface methods

        /// <summary>
        /// Asynchronous method. Begins execution of InitService (Service configured at Studio@BehavioralAttributes) which is used to perform pre processing and also stage 2 of Pre processing.
        /// </summary>
        /// <param name="cb">Callback method to be invoked after completion of the InitService.</param>
        /// <param name="reqState">VWRequestState which contain the ILBO,Service , Data to to executed in Producer.</param>
        public virtual IAsyncResult BeginPreProcess2(AsyncCallback cb, VWRequestState reqState)
        {
            string signature = string.Empty;
            try
            {
                signature = "BeginPreProcess2(AsyncCallback, VWRequestState)";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);

                #region If InitService is configured then stage-2 of IEDKPreProcess execution takes place
               // Stage two runs the configured init service on the request state. Without one, the
               // returned result is already completed with an empty response, so the callback runs
               // synchronously before this method returns.
               if (!string.IsNullOrEmpty(_behavioralAttribs.InitService))
                {
                    ((VWMsgRequest)reqState).ServiceName = _behavioralAttribs.InitService;
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("2nd stage of Pre Processing started for the ServiceName:\"{0}\" ...", _behavioralAttribs.InitService));
                    return BeginExecuteService(cb, reqState);
                }
                #endregion

                VWAsyncResult ar = new VWAsyncResult(cb, reqState);
                ar.Complete(new VWResponseState());
                return ar;
            }
            catch (Exception ex)
            {
                LogTraceException(signature, "CILBO-BPP2-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Ends execution of asynchronous method BeginExecuteService.
        /// </summary>
        /// <param name="ar">Represents the status of an asynchronous operation.</param>
         public virtual bool EndPreProcess2(IAsyncResult ar)
        {
            string signature = string.Empty;
            try
            {
                signature = "EndPreProcess2(IAsyncResult)";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, signature);
                bool result = true;
				
                #region Published Data Transfer In in the ILBO
                // The service result is read only when an init service was started in
                // BeginPreProcess2. That keeps both methods keyed to the same InitService value,
                // which must not change between the two calls.
                if (result && !string.IsNullOrEmpty(_behavioralAttribs.InitService))
                {
                    result = EndExecuteService(ar);
                }
                // Published link data is transferred into this ILBO only after the init service
                // succeeded, so a failed service never brings in data.
                if (result && _behavioralAttribs.LinkPublished)
                {
                    ISessionManager sessManager = (ISessionManager)HttpContext.Current.Session["SessionManager"];
                    IDataBroker datablkr = sessManager.GetDataBroker();
                    datablkr.Transfer(TransferDirection.transferIn, _activityName, _ilboCode);
                }
                #endregion
                if (result)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("2nd stage of Pre Processing Completed Succussfully for ServiceName:\"{0}\" ...", _behavioralAttribs.InitService));
                }
                return result;
            }
            catch (Exception ex)
            {
                LogTraceException(signature, "CILBO-EPP2-10", ex);
                throw;
            }
        }

        #endregion
    }
}
