/*
 * Supports client-extension execution for a screen object by applying state and rule templates,
 * creating extension controls from UI metadata and rendering tab contents into an XML response.
 * ProcessApplicationExtnState, ApplyTemplateContent and ProcessTaskRules each fetch an XML
 * template and run its statements through iRuleXmlParser against the shared request state
 * _reqState. DetermineILBOBehaviors fills _behavioralAttribs and AppStateControlEx, which
 * ProcessApplicationExtnState and IsiEDKEIAvailable read later, and CreateControls must fill
 * _iEDKControls before AddViewInfo looks grid controls up there by name. SetTabPageModifiedFlag
 * raises TabPageModified on tabs that have something to render, and RenderModifiedDataAsXml then
 * lists those tabs through RenderDirtyTabInfo and clears the flag of the tab it renders. Every
 * method writes an entry trace, and on an exception it logs a method-specific code and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Norvano.VW.RT.State;
using Norvano.VW.RT.Web;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.IClientCommunicator;
using Norvano.VW.RT.Expression;
using Norvano.VW.RT.iRule;
using Norvano.VW.RT.iRule.Engine;
using Norvano.VW.RT.Portlet;
using System.IO;
using Norvano.VW.RT.Web.IEDK;
using Norvano.VW.RT.Web.UIMetaData;
using Norvano.VW.RT.Web.UIMetaDataTypes;

namespace Norvano.VW.RT.Web.Core
{
    /// <summary>
    /// This partial class holds Methods require to support Client Extension execution
    /// </summary>
    public partial class CILBO : IAsyncILBO, IILBOControls, IILBO, IContext
    {
        /// <summary>
        /// Process's the Client AppStateControl State
        /// </summary>
        /// <param name="taskName"></param>
        /// <returns></returns>
        private bool ProcessApplicationExtnState(string taskName)
        {
            // Declared before the try so the catch block can pass the frame description to
            // LogTraceException.
            string frameInfo = string.Empty;
            try
            {
                frameInfo = string.Format("ProcessApplicationExtnState(taskName={0})", taskName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, frameInfo);
                // When no state control name was set by DetermineILBOBehaviors, nothing is applied
                // and the method falls through to return true.
                if (!String.IsNullOrEmpty(AppStateControlEx))
                {
                    IControl stateControl = GetControl(AppStateControlEx);
                    if (stateControl != null)
                    {
                        string stateId = stateControl.GetControlValue(AppStateControlEx);
                        // A value equal to the literal "~#~" is handled exactly like an empty id,
                        // so no template lookup happens for it.
                        if (!String.IsNullOrEmpty(stateId) && String.CompareOrdinal(stateId, "~#~") != 0)
                        {
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "ApplicationExtn State ID:" + stateId);
                            // The state id read from the control is the key used to pick the
                            // template out of the application-extension state file.
                            XElement internalDataElement = GetTemplateData(GetApplicationExtnStateFilePath(), stateId, TemplateType.ApplicationState);
                            if (internalDataElement != null)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Applying ApplicationExtn State..");
                                // The template is applied with PropertySetter.Application, and the
                                // parser's result, not an exception, reports whether its
                                // statements had errors.
                                var ret = ApplyTemplateContent(internalDataElement, PropertySetter.Application, GetApplicationExtnStateFilePath());
                                // The control is cleared only after a template was found and
                                // applied, whether the result was true or false, so its id is not
                                // used on a later call; on the error paths below the value stays
                                // in the control.
                                stateControl.Clear();
                                return ret;
                            }
                            else
                            {
                                // A missing template is only logged and the method still returns
                                // true, so callers cannot tell this case from having nothing to
                                // apply.
                                TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, "No Template available for the State Id:" + stateId);
                            }
                        }
                        else
                        {
                            // Reached for both an empty id and the "~#~" value; as with the other
                            // branches, the result is still true.
                            TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, "ApplicationExtn State Control template id is empty.");
                        }
                    }
                    else
                    {
                        TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, "ApplicationExtn State Control not defined.");
                    }
                }
                // True means either nothing was configured or a lookup failed without throwing;
                // only the applied-template path can return false.
                return true;
            }
            catch (Exception ex)
            {
                this.LogTraceException(frameInfo, "CILBO-PAExS-10", ex);
                // A bare throw keeps the original stack trace after the exception has been logged
                // with this method's code.
                throw;
            }
        }

        /// <summary>
        /// Runs the statements of an already-loaded template against _reqState, with this object as
        /// the parser's context, and returns the parser's success flag; ProcessApplicationExtnState
        /// calls it after looking up the template.
        /// </summary>
        private bool ApplyTemplateContent(XElement templateContent, PropertySetter propertySetter, string fileName)
        {
            string frameInfo = string.Empty;
            try
            {
                frameInfo = "ApplyTemplateContent()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, frameInfo);
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Applying Template Content..");
                iRuleXmlParser parser = new iRuleXmlParser(this, templateContent, propertySetter,fileName);
                // ExecuteStatements reports statement errors through its return value, so a false
                // result is logged as info and returned rather than thrown.
                bool ok = parser.ExecuteStatements(_reqState);
                if (ok)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Template Content Applied.");
                }
                else
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Template Content applied with error.");
                }
                // The caller decides what a false result means; this method does no recovery of
                // its own.
                return ok;
            }
            catch (Exception ex)
            {
                this.LogTraceException(frameInfo, "CILBO-ATC-11", ex);
                throw;
            }
        }
        /// <summary>
        /// Executes Task's Execution Rules
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="taskName"></param>
        /// <returns></returns>
        private bool ProcessTaskRules(string fileName, string taskName, TemplateType templateType, PropertySetter propertySetter)
        {
            string frameInfo = string.Empty;
            try
            {
                // The template is selected by taskName and templateType inside fileName; unlike
                // ApplyTemplateContent, the lookup happens here.
                frameInfo = string.Format("ProcessTaskRules(fileName={0}, taskName={1}, ruleType={2})", fileName, taskName, templateType);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, frameInfo);
                // A null result means there are no rules for this task, which is treated as
                // success at the final return.
                XElement internalDataElement = GetTemplateData(fileName, taskName, templateType);
                if (internalDataElement != null)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, String.Format("Executing {0} Task Execution Rules..", templateType));
                    // Same parsing and execution path as ApplyTemplateContent, with the caller's
                    // PropertySetter passed through.
                    iRuleXmlParser parser = new iRuleXmlParser(this, internalDataElement, propertySetter,fileName);
                    bool ok = parser.ExecuteStatements(_reqState);
                    if (ok)
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, String.Format("{0} Task Execution Rules Applied.", templateType));
                    }
                    else
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, String.Format("{0} Task Execution Rules applied with error.", templateType));
                    }
                    return ok;
                }
               // No rules for the task counts as success, so a task without a rule template never
               // blocks the caller.
               return true;
            }
            catch (Exception ex)
            {
                this.LogTraceException(frameInfo, "CILBO-PTR-10", ex);
                throw;
            }
        }
        /// <summary>
        /// Render the Complete Data as XML
        /// </summary>
        /// <param name="tabName">Tab Name</param>
        /// <param name="nodeScreenInfo">XML Node</param>
        private void RenderCompleteDataAsXml(string tabName, XmlNode nodeScreenInfo)
        {
            string frameInfo = string.Empty;
            try
            {
                frameInfo = string.Format("RenderCompleteDataAsXml(tabName={0})", tabName);

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, frameInfo);
                // New elements are created from the owner document of the supplied node so they
                // can be appended under it.
                XmlDocument xmlDom = nodeScreenInfo.OwnerDocument;
                XmlElement eltIlboInfo = GetIlboInfoElement(xmlDom, nodeScreenInfo);
                // An unknown tab name leaves the response untouched apart from the info trace in
                // the else branch.
                ITabControl tabCtrl = GetTabControl(tabName);
                if (tabCtrl != null)
                {
                    // Only the main page, named "mainpage" or given as an empty name, carries the
                    // launching OU and role context values, written as the attributes lou, loun,
                    // lro and lrod.
                    if (String.CompareOrdinal(tabName, "mainpage") == 0 || String.IsNullOrEmpty(tabName))
                    {
                        eltIlboInfo.SetAttribute("lou", GetContextValue("ICT_LAUNCHINGOU") as string);
                        eltIlboInfo.SetAttribute("loun", GetContextValue("ICT_LAUNCHINGOUName") as string);
                        eltIlboInfo.SetAttribute("lro", GetContextValue("ICT_LAUNCHINGROLE") as string);
                        eltIlboInfo.SetAttribute("lrod", GetContextValue("ICT_LAUNCHINGROLEDesc") as string);
                    }
                    // The flag is cleared because this tab's full content is going out in this
                    // response.
                    tabCtrl.TabPageModified = false;
                    XmlElement eltCtrlInfo = GetControlInfoElement(xmlDom, nodeScreenInfo);
                    // Each form control on the tab writes its full state into the shared
                    // control-info element.
                    foreach (string name in tabCtrl.GetControls())
                    {
                        IControl ctrl = GetControl(name);
                        ctrl.RenderAsXML(RenderType.renderComplete,eltCtrlInfo);
                    }
                    // Layout controls that GetLayoutControl cannot resolve are skipped silently.
                    XmlElement eltLayoutCtrlInfo = GetLayoutControlInfoElement(xmlDom, nodeScreenInfo);
                    foreach (string name in tabCtrl.GetLayoutControls())
                    {
                        ILayoutControl layoutCtrl = GetLayoutControl(name);
                        if (layoutCtrl != null)
                        {
                           layoutCtrl.RenderAsXML(RenderType.renderComplete,eltLayoutCtrlInfo); 
                        }
                    }
                    /* 
                     * Verify whether all tab layoutControls Rendered As XML
                     */
                    if (String.IsNullOrEmpty(tabName) || String.CompareOrdinal(tabName, "mainpage") == 0)
                    {
                        foreach (ITabControl tab in _tabControls.Values)
                        {
                            if (String.CompareOrdinal(tab.Name, "mainpage") != 0)
                            {
                                tab.RenderAsXML(RenderType.renderComplete, eltLayoutCtrlInfo);
                            }
                        }
                    }
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, String.Format("Completed Data Rendered as XML for the TabName:\"{0}\" ...", tabName));
                }
                else
                {
                    // The tab was not found, so the response is left without tab data and no
                    // exception is raised.
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, String.Format("Old Activity DLL Source or The Tab \"{0}\" is null.", tabName));
                }
            }
            catch (Exception ex)
            {
                this.LogTraceException(frameInfo, "CILBO-RCDAsXML-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Render the Modified Data as XML
        /// </summary>
        /// <param name="tabName">Tab Name</param>
        /// <param name="nodeScreenInfo">XML Node</param>
        private void RenderModifiedDataAsXml(string tabName, XmlNode nodeScreenInfo)
        {
            string frameInfo = string.Empty;
            try
            {
                frameInfo = string.Format("RenderModifiedDataAsXml(tabName={0})", tabName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, frameInfo);
                // Unlike the complete render, the ILBO info element is only fetched when the tab
                // exists.
                ITabControl tabCtrl = GetTabControl(tabName);
                if (tabCtrl != null)
                {
                    XmlDocument xmlDom = nodeScreenInfo.OwnerDocument;
                    XmlElement eltIlboInfo = GetIlboInfoElement(xmlDom, nodeScreenInfo);
                    // Cleared before RenderDirtyTabInfo runs; that method excludes the main page
                    // and the active tab by name anyway.
                    tabCtrl.TabPageModified = false;
                    //Logic to get the Modified Tab List
                    if (String.CompareOrdinal(tabName, "mainpage") == 0 || String.IsNullOrEmpty(tabName))
                    {                        
                        // The active tab and the list of other modified tabs are written only when
                        // the main page is rendered.
                        RenderDirtyTabInfo(xmlDom, eltIlboInfo);
                    }
                    #region Render Form control
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, String.Format("Render Form control information. Count({0})",tabCtrl.GetControls().Count));
                    XmlElement eltCtrlInfo = GetControlInfoElement(xmlDom, nodeScreenInfo);
                    foreach (string name in tabCtrl.GetControls())
                    {
                        IControl ctrl = GetControl(name);
                        // Uses the RenderAsXML overload without a RenderType, whereas
                        // RenderCompleteDataAsXml passes renderComplete.
                        ctrl.RenderAsXML(eltCtrlInfo);
                    }
                    #endregion
                    #region Render Layout control
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, String.Format("Render Layout control information. Count({0})",tabCtrl.GetLayoutControls().Count));
                    XmlElement eltLayoutCtrlInfo = GetLayoutControlInfoElement(xmlDom, nodeScreenInfo);
                    foreach (string name in tabCtrl.GetLayoutControls())
                    {
                        ILayoutControl layoutCtrl = GetLayoutControl(name);
                        if (layoutCtrl != null)
                        {
                            // Layout controls use the same overload without a RenderType;
                            // unresolved names are skipped.
                            layoutCtrl.RenderAsXML(eltLayoutCtrlInfo);
                        }
                    }
                    #region Render Tab Control
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Render Tab control information.");
                    /* 
                      * Verify whether all tab layoutControl has been Rendered As XML
                      */
                    if (String.IsNullOrEmpty(tabName) || String.CompareOrdinal(tabName, "mainpage") == 0)
                    {
                        foreach (ITabControl tab in _tabControls.Values)
                        {
                            if (String.CompareOrdinal(tab.Name, "mainpage") != 0)
                            {
                                // Even in this modified-data path, each non-main tab renders
                                // itself with renderComplete.
                                tab.RenderAsXML(RenderType.renderComplete, eltLayoutCtrlInfo);
                            }
                        }
                    }
                    #endregion
                    #endregion
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, String.Format("Rendered Modified Control Data as XML for the TabName:\"{0}\" ...", tabName));
                }
                else
                {
                    // A missing tab produces no output and no error, only this info trace.
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, String.Format("TabName \"{0}\" is not available.", tabName)); 
                }
            }
            catch (Exception ex)
            {
                this.LogTraceException(frameInfo, "CILBO-RMDAsXML-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Adds the Dirty tab.
        /// </summary>
        /// <param name="xmlDom">The XML dom.</param>
        /// <param name="eltDTabs">The element DTabs.</param>
        /// <param name="tabName">Name of the tab.</param>
        private void AddDirtyTab(XmlDocument xmlDom, XmlElement eltDTabs, string tabName)
        {
            string frameInfo = string.Empty;
            try
            {
                frameInfo = "AddDirtyTab(xmlDom,eltDTabs,tabName)";

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, frameInfo);
                //Ensure Unique Tab Name
                if (eltDTabs.SelectSingleNode("t[@n=\"" + tabName + "\"]") == null)
                {
                    // Each dirty tab is a t element whose n attribute holds the tab name.
                    XmlElement eltTab = xmlDom.CreateElement("t");
                    eltTab.SetAttribute("n", tabName);
                    eltDTabs.AppendChild(eltTab);
                }
            }
            catch (Exception ex)
            {
                this.LogTraceException(frameInfo, "CILBO-ADT-10", ex);
                throw;
            }
        }
        /// <summary>
        /// Sets the tab page modified flag.
        /// </summary>
        private void SetTabPageModifiedFlag()
        {
            string frameInfo = string.Empty;

            try
            {
                frameInfo = "SetTabPageModifiedFlag()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, frameInfo);

                // The main page is excluded by name, so its flag is never raised here.
                var lstTabs = _tabControls.Values.Where(withoutmain => withoutmain.Name != "mainpage").ToList();

                foreach (ITabControl tab in lstTabs)
                {
                    //Verify for dirty Form Controls
                    var lstControl = tab.GetControls();
                    // The first form control whose RenderTypeAs is not renderNone marks the tab as
                    // modified and ends the scan; for example, controls a (renderNone) and b (any
                    // other value) raise the flag at b.
                    foreach (string s in lstControl)
                    {
                        var ctrl = GetControl(s);

                        if (ctrl != null && ctrl.RenderTypeAs != RenderType.renderNone)
                        {
                            // The flag is only ever set to true here; flags are cleared by the
                            // render methods, so a tab stays marked until it is rendered.
                            tab.TabPageModified = true;
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, String.Format("Tab Page \"{0}\" got Modified...", tab.Name));
                            break;
                        }
                    }
                    // Layout controls are checked only when no form control has already marked the
                    // tab, and a tab marked on an earlier call also skips this check.
                    if (!tab.TabPageModified)
                    {
                        //Verify for dirty Layout Controls
                        var lstLayoutControl = tab.GetLayoutControls();
                        foreach (string s in lstLayoutControl)
                        {
                            var ctrl = GetLayoutControl(s);
                            // Unresolved layout control names are ignored, as in the form-control
                            // loop.
                            if (ctrl != null && ctrl.RenderTypeAs != RenderType.renderNone)
                            {
                                tab.TabPageModified = true;
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, String.Format("Tab Page \"{0}\" got Modified...", tab.Name));
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogTraceException(frameInfo, "CILBO-STPMF-10", ex);
                throw;
            }
        }
        /// <summary>
        /// Render the Dirty Tab Info
        /// </summary>
        /// <param name="xmlDom">XML Document</param>
        /// <param name="eltIlboInfo">XML Element</param>
        private void RenderDirtyTabInfo(XmlDocument xmlDom, XmlElement eltIlboInfo)
        {
            string frameInfo = string.Empty;

            try
            {
                frameInfo = "RenderDirtyTabInfo(xmlDom,eltIlboInfo)";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, frameInfo);
                //Get the Current Activate Tab 
                string activetab = GetActiveTab();

                //Insert Active Tab Node
                if (!String.IsNullOrEmpty(activetab))
                {
                    eltIlboInfo.SetAttribute("at", activetab);

                    // The dirty list holds the tabs that are not the main page, have
                    // TabPageModified set and are not the active tab; for example, with active tab
                    // t1 and t1 and t2 modified, at="t1" and only t2 is listed.
                    var lstTabs = _tabControls.Values.Where(tab => tab.Name != "mainpage" && tab.TabPageModified && String.CompareOrdinal(tab.Name, activetab) != 0).ToList();
                    // The dirty-tab container element is created only when at least one tab
                    // qualifies.
                    if (lstTabs.Count > 0)
                    {
                        XmlElement eltDTabs = GetDirtyTabElement(xmlDom, eltIlboInfo);
                        foreach (ITabControl tab in lstTabs)
                        {
                            AddDirtyTab(xmlDom, eltDTabs, tab.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogTraceException(frameInfo, "CILBO-RDTI-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Determine the  ILBO Behaviors.
        /// </summary>
        private void DetermineILBOBehaviors()
        {
            string frameInfo = string.Empty;

            try
            {
                frameInfo = "DetermineILBOBehaviors()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, frameInfo);

                // Cached in _behavioralAttribs, which IsiEDKEIAvailable reads later, so this
                // method must run first.
                _behavioralAttribs = _UI.GetBehavioralAttributes();

                //IF Init && Not Disjoint Task then Pre-process-2
                if (_behavioralAttribs.LinkPublished || !String.IsNullOrEmpty(_behavioralAttribs.InitService))
                {
                    _isPreProcess2 = true;
                }

                //IF Fetch/LU && Not Disjoint Task then Pre-process-3
                if (!String.IsNullOrEmpty(_behavioralAttribs.FetchService))
                {
                    _isPreProcess3 = true;
                }

                // The inline-tab setting can only be raised from metadata; once true it stays
                // true.
                if (!_isInlineTab)
                {
                    _isInlineTab = _behavioralAttribs.InlineTab;
                }

                /* Check For AppStateControl (one metadata attribute serves both the modelled and the extension state) */
                AppStateControl = AppStateControlEx = _behavioralAttribs.AppStateControl;
            }
            catch (Exception ex)
            {
                this.LogTraceException(frameInfo, "CILBO-DILBOB-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Create's the Controls.
        /// </summary>
        private void CreateControls()
        {
            string frameInfo = String.Empty;
            try
            {
                
                frameInfo = "CreateControls()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, frameInfo);
                // A null metadata array leaves the extension control collection unchanged.
                ControlAttributes[] ctlAtrList = _UI.GetControls();
                if (ctlAtrList != null)
                {
                    int length = ctlAtrList.Length;
                    IControl ctrl;
                    for (int i = 0; i < length; i++)
                    {
                      // Base-artifact controls get no extension object, which is why AddViewInfo
                      // only looks up non-base grids in _iEDKControls.
                      if (!ctlAtrList[i].BaseArtifact)
                        {
                            // Edit, RichTextBox and File all map to the Edit control, and Grid
                            // maps to Multiline.
                            switch (ctlAtrList[i].ControlType)
                            {
                                case CONTROLTYPE.Edit:
                                case CONTROLTYPE.RichTextBox:
                                case CONTROLTYPE.File:
                                    ctrl = new Norvano.VW.RT.Web.Controls.Edit();
                                    break;
                                case CONTROLTYPE.Combo:
                                    ctrl = new Norvano.VW.RT.Web.Controls.Combo();
                                    break;
                                case CONTROLTYPE.Grid:
                                    ctrl = new Norvano.VW.RT.Web.Controls.Multiline();
                                    break;
                                case CONTROLTYPE.TreeGrid:
                                    ctrl = new Norvano.VW.RT.Web.Controls.TreeGrid();
                                    break;
                                case CONTROLTYPE.PivotGrid:
                                    ctrl = new Norvano.VW.RT.Web.Controls.PivotGrid();
                                    break;
                                case CONTROLTYPE.StackedLinks:
                                    ctrl = new Norvano.VW.RT.Web.Controls.StackedLinks();
                                    break;
                                case CONTROLTYPE.CheckBox:
                                    ctrl = new Norvano.VW.RT.Web.Controls.Check();
                                    break;
                                case CONTROLTYPE.Group:
                                    ctrl = new Norvano.VW.RT.Web.Controls.Group();
                                    break;
                                case CONTROLTYPE.ListEdit:
                                    ctrl = new Norvano.VW.RT.Web.Controls.ListEdit();
                                    break;
                                default:
                                    // Any other control type stops the loop; controls created
                                    // earlier in the loop stay in the collection, and the
                                    // exception is logged and rethrown.
                                    throw new Exception("Invalid Control Type");
                            }
                            //Add Control Object 
                            _iEDKControls[ctlAtrList[i].ControlName] = ctrl;
                            if (ctrl != null)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, String.Format(" \"{0}\" Control Name: \"{1}\"  Object created and added in Extended Controls collection",ctlAtrList[i].ControlType,ctlAtrList[i].ControlName));
                            }
                            ctrl = null;
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogTraceException(frameInfo, "CILBO-CC-10", ex);
                throw;
            }
        }
        /// <summary>
        /// Create's the layout Controls.
        /// </summary>
        private void CreateLayoutControls()
        {
            string frameInfo = String.Empty;
            try
            {
                
                frameInfo = "CreateLayoutControls()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, frameInfo);
                // Same pattern as CreateControls, but for layout metadata and the layout-control
                // collection.
                LayoutControlAttributes[] ctlAtrList = _UI.GetLayoutControls();
                if (ctlAtrList != null)
                {
                    int length = ctlAtrList.Length;
                    ILayoutControl ctrl;
                    for (int i = 0; i < length; i++)
                    {
                        if (!ctlAtrList[i].BaseArtifact)
                        {
                            // Only Section, Button and Link are supported; any other type throws
                            // and is logged and rethrown.
                            switch (ctlAtrList[i].ControlType)
                            {
                                case LAYOUTCONTROLTYPE.Section:
                                    ctrl = new Controls.LayoutControls.Section();
                                    break;
                                case LAYOUTCONTROLTYPE.Button:
                                    ctrl = new Controls.LayoutControls.Button();
                                    break;
                                case LAYOUTCONTROLTYPE.Link:
                                    ctrl = new Controls.LayoutControls.Link();
                                    break;
                                default:
                                    throw new Exception("Invalid Control Type");
                            }
                            // Layout controls receive their name through SetIdentity before being
                            // stored, a step the form controls in CreateControls do not take.
                            ctrl.SetIdentity(ctlAtrList[i].ControlName);
                            //Add Control Object 
                            _iEDKLayoutControls[ctlAtrList[i].ControlName] = ctrl;
                            if (ctrl != null)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, String.Format(" \"{0}\"  Control name: \"{1}\"  Object created and added in Extended Layout Controls collection",ctlAtrList[i].ControlType,ctlAtrList[i].ControlName));
                            }
                            ctrl = null;
                        }
                       
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogTraceException(frameInfo, "CILBO-CLC-10", ex);
                throw;
            }
        }

        private ILBOContext GetILBOContext()
        {
            string frameInfo = String.Empty;
            try
            {
                frameInfo = "GetILBOContext()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, frameInfo);
                // Returns the context object supplied by the UI metadata.
                return _UI.GetILBOContext();
            }
            catch (Exception ex)
            {
                this.LogTraceException(frameInfo, "CILBO-GILBOC-10", ex);
                throw;
            }
        }

        internal bool IsiEDKEIAvailable(string tabName)
        {
            string frameInfo = String.Empty;
            try
            {

                // tabName only appears in the trace; the result does not depend on it.
                frameInfo = string.Format("IsiEDKEIAvailable(tabName=\"{0}\")",tabName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, frameInfo);
                // When no extension implementation exists, the result is false whatever the
                // metadata says.
                if (!_iEDKEIExists)
                {
                    return false;
                }
                // Otherwise the ClientExtension metadata flag decides, so DetermineILBOBehaviors
                // must have set _behavioralAttribs before this call.
                return _behavioralAttribs.ClientExtension;
            }
            catch (Exception ex)
            {
                this.LogTraceException(frameInfo, "CILBO-IsiEDKEIA-10", ex);
                throw;
            }
        }
        protected void AddViewInfo()
        {
            string frameInfo = String.Empty;
            try
            {
                frameInfo = "AddViewInfo()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, frameInfo);

                // A null name list only logs an info message and adds no view information.
                string[] lstControls = _UI.GetControlNames();
                if (lstControls != null)
                {
                    int size = lstControls.Length;
                    int pageIndex, controlIndex;
                    for (int i = 0; i < size; i++)
                    {
                        string cName = lstControls[i];

                        // The out parameters give the page and control position used by all later
                        // metadata lookups for this control.
                        ControlAttributes cAttributes = _UI.GetControlDetails(cName, out pageIndex, out controlIndex);
                        // addView is true here, so each view is registered on the control before
                        // its column properties are set.
                        SetViewAttributes(cName, cAttributes.ControlType, pageIndex, controlIndex, true);
                        // Only non-base grid, tree-grid and pivot-grid controls are looked up in
                        // _iEDKControls, because CreateControls skips base artifacts; the objects
                        // it creates for these types are cast to IGridControl.
                        if ((cAttributes.ControlType == CONTROLTYPE.Grid || cAttributes.ControlType == CONTROLTYPE.TreeGrid || cAttributes.ControlType == CONTROLTYPE.PivotGrid) && !cAttributes.BaseArtifact)
                        {
                            ((IGridControl)_iEDKControls[cName]).SetPageRowCount(cAttributes.RowCount * 3);
                            ((IGridControl)_iEDKControls[cName]).SetVisibleRowCount(cAttributes.RowCount);
                        }

                        // Column properties are set after the views, again with addView true.
                        SetColumnProperties(cName,pageIndex,controlIndex,true);
                      
                    }
                }
                else
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Controls Metadata deos not found to Add View Informations");
                }
            }
            catch(Exception ex)
            {
                this.LogTraceException(frameInfo, "CILBO-AVInf-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Set's the View Attributes
        /// </summary>
        /// <param name="controlName">Control Name.</param>
        /// <param name="controlType">Control Type.</param>
        /// <param name="addView">Add View.</param>
        private void SetViewAttributes(string controlName, CONTROLTYPE controlType, int pageIndex, int controlIndex, bool addView)
        {
            string frameInfo = string.Empty;
            try
            {
                frameInfo = string.Format("SetViewAttributes(controlName=\"{0}\", controlType=\"{1}\", pageIndex=\"{2}\", controlIndex=\"{3}\",addView=\"{4}\")",controlName, controlType, pageIndex, controlIndex, addView.ToString());
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, frameInfo);

                // Each returned ViewAttributes entry describes one view of the control, and its
                // index i is reused for enumeration lookups below.
                ViewAttributes[] viewAttrs = _UI.GetViewDetails(controlName, controlType, pageIndex, controlIndex);
                int size = viewAttrs.Length;
                IContext ctxSessionMgr;
                // The session manager is read from the current HTTP session under the key
                // "SessionManager", so this needs a live request context.
                ISessionManager sessionMgr = (ISessionManager)HttpContext.Current.Session["SessionManager"];
                ctxSessionMgr = sessionMgr.GetContextObject();
                // Synchronized-view pairs are fetched up front and applied after all views are
                // processed.
                SynchronizeViewAttributes[] lstSynchronizeView = _UI.GetSynchronizeViewDetails(controlName, controlType, pageIndex, controlIndex);

                IControl ctrl = GetControl(controlName);
                for (int i = 0; i < size; i++)
                {
                    string vName = viewAttrs[i].ViewName;
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Updating View Information for the {0} ControlName:\"{1}\" ViewName:\"{2}\" ", controlType, controlName, vName));

                    if (addView)
                    {
                        string dataType = GetDataType(viewAttrs[i].DataType);
                        string precisionLength = string.Empty;
                        // Numeric views get a precision from the session context under "SCT_" +
                        // the upper-cased PrecisionValue + "_PRECISION"; for example,
                        // PrecisionValue "amount" reads SCT_AMOUNT_PRECISION, and when no value
                        // exists precisionLength stays empty.
                        if (dataType == "numeric")
                        {
                            if (ctxSessionMgr.GetContextValue("SCT_" + viewAttrs[i].PrecisionValue.ToUpperInvariant() + "_PRECISION") != null)
                                precisionLength = ctxSessionMgr.GetContextValue("SCT_" + viewAttrs[i].PrecisionValue.ToUpperInvariant() + "_PRECISION") as string;
                        }
                        // Registers the view with its visibility, mapped data type, help view and
                        // precision.
                        ctrl.AddView(vName, viewAttrs[i].Visible, dataType, viewAttrs[i].HelpView, precisionLength);

                    }

                    // Check boxes store their on, off and default values as control context
                    // values; with several views, the last view's values overwrite the earlier
                    // ones.
                    if (controlType == CONTROLTYPE.CheckBox)
                    {
                        ctrl.SetContextValue("CCT_ON_STATE_VALUE", viewAttrs[i].OnStateValue);
                        ctrl.SetContextValue("CCT_OFF_STATE_VALUE", viewAttrs[i].OffStateValue);
                        ctrl.SetContextValue("CCT_DEFAULT_VALUE", viewAttrs[i].DefaultValue);
                    }
                    else if (viewAttrs[i].DataType == DATATYPE.ENUMERATION)
                    {
                        // Enumeration views are only handled for controls that are not check
                        // boxes, and the control is cast to IMultiValuedControl to take the list
                        // items.
                        string[] aEnumVals = _UI.GetEnumValues(vName, true, pageIndex, controlIndex, i);
                        if (aEnumVals != null && aEnumVals.Length > 0)
                        {
                            // List items are numbered from 1 in metadata order; for example,
                            // values ["A","B"] are added as 1:A and 2:B.
                            int cnt = 1;
                            foreach (string cTxt in aEnumVals)
                            {
                                ((IMultiValuedControl)ctrl).AddListItem(vName, cnt, cTxt);
                                cnt++;
                            }
                            // The default value is set only when at least one enumeration value
                            // exists.
                            ctrl.SetContextValue("CCT_DEFAULT_VALUE", viewAttrs[i].DefaultValue);
                        }
                    }
                }

                if (lstSynchronizeView != null)
                {
                    foreach (var syncView in lstSynchronizeView)
                    {
                        // Synchronized views are applied only to controls that are Multiline
                        // objects; any other IGridControl is skipped by the null check.
                        if (ctrl is IGridControl)
                        {
                            Multiline ml = ctrl as Multiline;
                            if (ml != null)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Setting Synchronized View. View Name : '{0}' Synchronize View Name : '{1}'", syncView.ViewName, syncView.SynchronizeView));
                                // Each pair links a view to the view it is synchronized with.
                                ml.SetSynchronizeView(syncView.ViewName, syncView.SynchronizeView);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogTraceException(frameInfo, "CILBO-SVA-10", ex);
                throw;
            }
        }
        
    }
}
