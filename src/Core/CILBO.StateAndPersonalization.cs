/*
 * Applies UI state and personalization data to the screen's controls and layout controls
 * (sections, tabs, tasks as buttons, links), and writes modified properties into a screen-info XML
 * node. ProcessState loads a state definition through UIStateXmlParser, and SetUIState sends each
 * category element to SetControlProperty or SetLayoutControlProperty<T>. Those create layout
 * controls on demand through AddLayoutControl<T> and pass each non-identity attribute to
 * SetProperty, which sets it on the control and marks the control renderModified. The private
 * GetAppStateData loads the same kind of state but renders matching controls under "ci" and "lci"
 * children of the screen-info node instead of applying it. The personalization methods fetch
 * templates with GetTemplateData and apply them with ApplyTemplateContent at a PropertySetter
 * level, and all layout-control work shares the lazily created _iEDKLayoutControls dictionary,
 * whose keys are lowercased names.
 */
using System;
using System.Collections.Generic;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.Utility;
using Norvano.VW.RT.Web.Logger;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using Norvano.VW.RT.Web.Core.UIStateProcessing;
using Norvano.VW.RT.Web.Core.Controls.LayoutControls;

namespace Norvano.VW.RT.Web.Core
{
    /// <summary>
    /// UI Meta data processing class for the RT Web Processing
    /// </summary>
    public partial class CILBO : IAsyncILBO
    {
        #region ILayoutControls Members
        /// <summary>
        /// Adds the layout control.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="layoutControlName">Name of the layout control.</param>
        /// <returns></returns>
        private ILayoutControl AddLayoutControl<T>(string layoutControlName, string bearerTabName) where T : ILayoutControl, new()
        {
            // Every failure inside is rethrown as a plain Exception that carries only the inner
            // message, so nested calls build a chain of prefixes such as
            // "CILBO::SetLayoutControlState : Problem in assigning state values :
            // CILBO::AddLayoutControl : Error in Processing State : ...".
            try
            {
                //layout control names converted to lower for making it case-insensitive
                if (!string.IsNullOrEmpty(layoutControlName))
                    layoutControlName = layoutControlName.ToLowerInvariant();

                // The dictionary is created here on first use, which is why IsLayoutAuthorized and
                // RenderLayoutControlAsXML check it for null before reading it.
                if (_iEDKLayoutControls == null)
                    _iEDKLayoutControls = new Dictionary<string, ILayoutControl>();

                // The lookup uses the lowercased name. When a control is returned, nothing below
                // runs, so a second call for "Sec1" or "sec1" neither adds a duplicate nor moves
                // the control to a different bearer tab.
                ILayoutControl layoutControl = GetLayoutControl(layoutControlName);
                if (layoutControl == null)
                {
                    #region Set the bearer tab to mainpage if it is null or string.empty

                    // Only an exact empty string becomes "mainpage". CompareOrdinal treats null as
                    // different from "", so a null bearer tab name is passed on unchanged.
                    if (string.CompareOrdinal(bearerTabName, string.Empty) == 0)
                        bearerTabName = "mainpage";

                    #endregion

                    layoutControl = new T();
                    // The parent tab must exist before the layout control is registered, so a
                    // missing tab is created, given the bearer tab name as its identity and added
                    // to the tab collection.
                    ITabControl objParent = GetTabControl(bearerTabName);

                    if (objParent == null)
                    {
                        objParent = new Tab();
                        objParent.SetIdentity(bearerTabName);
                        this.AddTabControl(objParent);
                    }

                    // The identity records both the name and the bearer tab.
                    // RenderLayoutControlAsXML later filters on BearerTab, so this value decides
                    // which tab the control is rendered with.
                    layoutControl.SetIdentity(layoutControlName, bearerTabName);

                    // The tab keeps the child's name and the dictionary keeps the object, both
                    // under the same lowercased key.
                    objParent.AddLayoutControl(layoutControlName);
                    // Dictionary.Add throws on an existing key, and the catch below converts that
                    // into the wrapped exception.
                    _iEDKLayoutControls.Add(layoutControlName, layoutControl);
                }
                return layoutControl;
            }
            catch (Exception ex)
            {
                throw new Exception("CILBO::AddLayoutControl : " + "Error in Processing State : " + ex.Message);
            }

        }

        #endregion

        #region ProcessState

        /// <summary>
        /// Processes the state.
        /// </summary>
        /// <param name="stateId">The state id.</param>
        public bool ProcessState(string stateId, PropertySetter setter)
        {
            // Both locals are declared outside the try so the finally block can release the parser
            // on every path.
            UIStateXmlParser uiStateProcessor = null;
            XElement stateContent = null;
            try
            {
                uiStateProcessor = new UIStateXmlParser();
                // The state is located by component, activity, ilbo code, the component's state
                // XML path and the state id. A null result means no state exists for that id.
                stateContent = uiStateProcessor.LoadStateDefinition(_componentName,
                        _activityName, _ilboCode, GetStateXMLPath(_componentName), stateId, setter);
                // False tells the caller that nothing was applied. True means every category
                // element was processed without an exception.
                if (stateContent == null)//no user state is found
                    return false;
                SetUIState(stateContent, setter);
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("CILBO::ProcessState : " + "Error in Processing State : " + ex.Message);
            }
            finally
            {
                // This runs for both return paths and for thrown exceptions, so the parser is
                // always disposed once it has been created.
                stateContent = null; // Destroy the xml element
                if (uiStateProcessor != null)
                {
                    uiStateProcessor.Dispose(); // Clear the resources occupied by the UIStateXmlParser
                    uiStateProcessor = null;
                }
            }
        }

        /// <summary>
        /// Sets the UI Meta data state
        /// </summary>
        /// <param name="stateContent">Content of the state.</param>
        private void SetUIState(XElement stateContent, PropertySetter setter)
        {
            // The listener writes progress messages to the debug output and is disposed in the
            // finally block.
            System.Diagnostics.DefaultTraceListener trace = new System.Diagnostics.DefaultTraceListener();
            try
            {
                // Categories are applied in document order. Each direct child of the state root
                // names a category, and only the expected child element name inside each category
                // is read.
                foreach (XElement stateData in stateContent.Elements())
                {
                    string stateDataCategory = stateData.Name.ToString();
                    switch (stateDataCategory)
                    {
                        // Only "ctrl" children are read. Each one is dispatched by its catgry
                        // attribute in SetControlProperty.
                        case "ctrls":
                            trace.WriteLine("StateProcessing : Updating Controls Data Structure...");
                            foreach (XElement controlData in stateData.Elements("ctrl"))
                            {
                                SetControlProperty(controlData, setter);
                            }
                            trace.WriteLine("StateProcessing : Controls Data Structure updation is over");
                            break;

                        // Sections become Section layout controls under the tab named in their t
                        // attribute, or under "mainpage".
                        case "secs":
                            trace.WriteLine("StateProcessing : Updating Sections Data Structure...");
                            foreach (XElement controlData in stateData.Elements("sec"))
                            {
                                SetLayoutControlProperty<Section>(controlData, setter);
                            }
                            trace.WriteLine("StateProcessing : Sections Data Structure updation is over");
                            break;

                        // Tabs become Tab layout controls. SetLayoutControlProperty always places
                        // them under "mainpage" and handles the active-tab flag.
                        case "tabs":
                            trace.WriteLine("StateProcessing : Updating Tabs Data Structure...");
                            foreach (XElement controlData in stateData.Elements("tab"))
                            {
                                SetLayoutControlProperty<Tab>(controlData, setter);
                            }
                            trace.WriteLine("StateProcessing : Tabs Data Structure updation is over");
                            break;

                        // Tasks are stored as Button layout controls.
                        case "tasks":
                            trace.WriteLine("StateProcessing : Updating Tasks Data Structure...");
                            foreach (XElement controlData in stateData.Elements("task"))
                            {
                                SetLayoutControlProperty<Button>(controlData, setter);
                            }
                            trace.WriteLine("StateProcessing : Tasks Data Structure updation is over");
                            break;

                        // Links are stored as Link layout controls.
                        case "links":
                            trace.WriteLine("StateProcessing : Updating Links Data Structure...");
                            foreach (XElement controlData in stateData.Elements("link"))
                            {
                                SetLayoutControlProperty<Link>(controlData, setter);
                            }
                            trace.WriteLine("StateProcessing : Updating Links Data Structure...");
                            break;

                        // A "tabdata" category is accepted but has no effect on the controls.
                        case "tabdata":
                            break;

                        // Any other category name stops processing. Categories earlier in the
                        // document stay applied, because earlier iterations have already changed
                        // the controls.
                        default:
                            //Explict to ensure schema( if changed in the State XML generator tool ) iteration and make UIML Data processor in sync
                            throw new Exception("State Xml is wrong");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("CILBO::SetUIState : " + "Error in Processing State : " + ex.Message);
            }
            finally
            {
                if (trace != null)
                    trace.Dispose();
                trace = null;
            }
        }

        /// <summary>
        /// Sets the control state
        /// </summary>
        /// <param name="ctrl">The CTRL element from State Xml.</param>
        private void SetControlProperty(XElement ctrl, PropertySetter setter)
        {
            try
            {
                // A ctrl element without catgry or n fails with a NullReferenceException, which
                // the catch below wraps.
                switch (ctrl.Attribute("catgry").Value)//Category
                {
                    // A header control is looked up by its n attribute.
                    case "hdr":
                        {
                            IControl control = GetControl(ctrl.Attribute("n").Value);
                            // An element such as <ctrl n="x" catgry="hdr"/> has two attributes,
                            // carries no values and is skipped. Adding any third attribute makes
                            // the count 3, so the properties are applied.
                            if (ctrl.Attributes().Count() > 2)//to avoid only id and name tags - it's a useless element role in properties
                                SetProperty(ctrl.Attributes(), setter, control);
                        }
                        break;
                    case "grd":
                        {
                            // The grid's own attributes are applied first. Its per-view column
                            // settings follow from the optional "vws" element.
                            IGridControl grd = GetControl(ctrl.Attribute("n").Value) as IGridControl;
                            if (ctrl.Attributes().Count() > 2) //for identity duplication
                                SetProperty(ctrl.Attributes(), setter, grd);
                            XElement views = ctrl.Element("vws");
                            // A grid without "vws" has no column settings, and the break leaves
                            // the switch.
                            if (views == null)
                                break;
                            IEnumerable<XElement> gridViews = views.Elements("vw");
                            foreach (XElement view in gridViews)
                            {
                                // A "vw" that holds only its n attribute carries no column values
                                // and is skipped.
                                if (view.Attributes().Count() > 1)//for identity duplication
                                    SetProperty(view.Attributes(), setter, grd, view.Attribute("n").Value);
                            }
                            break;
                        }
                    case "tsk":
                        {
                            // A task listed among controls is handled like a "tasks" entry, as a
                            // Button layout control created on demand.
                            SetLayoutControlProperty<Button>(ctrl, setter);
                            break;
                        }
                    default:
                        // An unknown category stops processing. The message quotes the value, for
                        // example Invalid Control Category : "xyz".
                        throw new Exception("Invalid Control Category : \"" + ctrl.Attribute("catgry").Value + "\"");
                }

            }
            catch (Exception ex)
            {
                throw new Exception("CILBO::SetControlState : Error in  assigning state values : " + ex.Message);
            }

        }

        /// <summary>
        /// Sets the layout control property.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="layoutCtrlElem">The ctrl element.</param>
        private void SetLayoutControlProperty<T>(XElement layoutCtrlElem, PropertySetter setter) where T : ILayoutControl, new()
        {
            try
            {
                ILayoutControl control;

                // Tabs are always parented to "mainpage", whatever their t attribute says.
                if (layoutCtrlElem.Name.LocalName == "tab")
                {
                    control = AddLayoutControl<T>(layoutCtrlElem.Attribute("n").Value, "mainpage");

                    // The sat attribute is compared case-insensitively, so "Y" and "y" both mark
                    // the active tab.
                    if (layoutCtrlElem.Attribute("sat") != null && string.CompareOrdinal(layoutCtrlElem.Attribute("sat").Value.ToLowerInvariant(), "y") == 0)
                    {
                        // The tab name is stored as the ICT_ACTIVE_TAB context value. The sv="y"
                        // attribute is then added to the element before its attributes are read
                        // below, so SetProperty applies sv like any other attribute.
                        this.SetContextValue("ICT_ACTIVE_TAB", layoutCtrlElem.Attribute("n").Value);
                        layoutCtrlElem.SetAttributeValue("sv", "y");
                    }
                }
                else
                {
                    // A missing t attribute means "mainpage". An empty t is turned into "mainpage"
                    // by AddLayoutControl.
                    control = AddLayoutControl<T>(layoutCtrlElem.Attribute("n").Value, 
                        layoutCtrlElem.Attribute("t") == null? "mainpage" : layoutCtrlElem.Attribute("t").Value);
                }

                // An element that holds only n is skipped. SetProperty also ignores n, catgry and
                // t, so only the remaining attributes change the control.
                if (layoutCtrlElem.Attributes().Count() > 1)//for identity duplication
                    SetProperty(layoutCtrlElem.Attributes(), setter, control);
            }
            catch (Exception ex)
            {
                throw new Exception("CILBO::SetLayoutControlState : " + "Problem in assigning state values : " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the property.
        /// </summary>
        /// <param name="attribs">The attributes holding the property values.</param>
        /// <param name="control">The control object</param>
        private void SetProperty<T>(IEnumerable<XAttribute> attribs, PropertySetter setter, T control, string viewName = "")
        {
            try
            {
                // Each attribute name is one property name and its value is the property value.
                // Attributes are applied in document order, so a later attribute can overwrite the
                // effect of an earlier one.
                foreach (XAttribute prop in attribs)
                {
                    switch (prop.Name.ToString())
                    {
                        //skip identity and category (identity already set)
                        case "n":
                        // Identity and category were already used to find or create the control,
                        // so they are not treated as properties.
                        case "catgry":
                        case "t":
                            break;
                        default:
                            {
                                // The attribute name is mapped to a PropertyNames value by
                                // PropertyUtil before it is handed to the control.
                                PropertyNames enumProperty = PropertyUtil.GetPropertyName(prop.Name.ToString());
                                // An empty viewName, the default, selects control-level
                                // properties. Only the grid view loop in SetControlProperty passes
                                // a view name.
                                if (string.IsNullOrEmpty(viewName))//Control setter
                                {
                                    // Layout controls are tested first. Anything that is not an
                                    // ILayoutControl is treated as an IControl.
                                    ILayoutControl layoutControl = control as ILayoutControl;
                                    if (layoutControl != null)
                                    {
                                        layoutControl.SetControlProperty(setter, enumProperty, prop.Value);
                                        // Each applied property also sets RenderTypeAs to
                                        // renderModified on the control that received it.
                                        layoutControl.RenderTypeAs = RenderType.renderModified;
                                    }
                                    else
                                    {
                                        (control as IControl).SetControlProperty(setter, enumProperty, prop.Value);
                                        (control as IControl).RenderTypeAs = RenderType.renderModified;
                                    }
                                }
                                else//Grid Column Setter
                                {
                                    (control as IGridControl).SetColumnProperty(setter, enumProperty, prop.Value, viewName);
                                    (control as IGridControl).RenderTypeAs = RenderType.renderModified;
                                }
                                // The break ends this attribute's case only. The loop continues
                                // with the next attribute.
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("CILBO::SetProperty : Updating Property failed : " + ex.Message);
            }

        }

        #endregion ProcessState

        #region Auto Personalization
        /// <summary>
        /// Gets the application state data and applies, if any for the current activity
        /// </summary>
        /// <param name="stateId">The state id.</param>
        private void GetAppStateData(string stateId, string tabName, PropertySetter setter, XmlNode nodeScreenInfo)
        {
            // The state is loaded the same way as in ProcessState but not applied. Matching
            // entries are rendered into nodeScreenInfo instead, and a missing state returns
            // without writing anything.
            UIStateXmlParser uiStateProcessor = null;
            XElement stateContent = null;
            try
            {
                uiStateProcessor = new UIStateXmlParser();
                stateContent = uiStateProcessor.LoadStateDefinition(_componentName,
                        _activityName, _ilboCode, GetStateXMLPath(_componentName), stateId, setter);
                if (stateContent == null)//no user state is found
                    return;

                // Controls are rendered before layout controls, and both passes are filtered to
                // tabName plus "mainpage" and untargeted entries.
                RenderControlProperties(stateContent, tabName, nodeScreenInfo);
                RenderLayoutControlProperties(stateContent, tabName, nodeScreenInfo);

                // Each "tab" element found under a non-ctrls category starts a further layout pass
                // that uses that tab's own name as the filter. Names already present under lci at
                // secs/cs or tabs/c are skipped by the filter, so the repeated passes do not add
                // the same entry twice.
                foreach (XElement tab in stateContent.Elements().Where(elmt => string.CompareOrdinal(elmt.Name.ToString(), "ctrls") != 0)
                                                                .Elements().Where(elmt => string.CompareOrdinal(elmt.Name.ToString(), "tab") == 0))
                    RenderLayoutControlProperties(stateContent, tab.Attribute("n").Value, nodeScreenInfo);
            }
            catch (Exception ex)
            {
                // The inner message is kept and prefixed with this method's name. The finally
                // block still disposes the parser.
                throw new Exception("CILBO::GetAppStateData : " + "Error in Rendering State : " + ex.Message);
            }
            finally
            {
                stateContent = null; // Destroy the xml element
                if (uiStateProcessor != null)
                {
                    uiStateProcessor.Dispose(); // Clear the resources occupied by the UIStateXmlParser
                    uiStateProcessor = null;
                }
            }
        }

        /// <summary>
        /// Renders the UI Meta data state
        /// </summary>
        /// <param name="stateContent">Content of the state.</param>
        private void RenderControlProperties(XElement stateContent, string tabName, XmlNode nodeScreenInfo)
        {
            try
            {
                // New elements must be created by the document that owns nodeScreenInfo before
                // they can be appended to it.
                XmlDocument xmlDoc = nodeScreenInfo.OwnerDocument;
                // The "lci" and "ci" children are reused when present and appended when missing,
                // so repeated calls write into the same two containers.
                var eltLayoutControlInfo = nodeScreenInfo.SelectSingleNode("lci") as XmlElement;
                if (eltLayoutControlInfo == null)
                {
                    eltLayoutControlInfo = xmlDoc.CreateElement("lci");
                    nodeScreenInfo.AppendChild(eltLayoutControlInfo);
                }

                var eltControlInfo = nodeScreenInfo.SelectSingleNode("ci") as XmlElement;
                if (eltControlInfo == null)
                {
                    eltControlInfo = xmlDoc.CreateElement("ci");
                    nodeScreenInfo.AppendChild(eltControlInfo);
                }

                // A state without a "ctrls" category renders no controls here.
                if (stateContent.Element("ctrls") != null)
                {
                    // An entry is kept when its t is missing, empty, "mainpage" or equal to
                    // tabName ignoring case, and it is not yet rendered. For hdr and grd that
                    // means no ci/c with the same n exists, and for tsk and lnk no lci/tasks/c
                    // with that n exists. For example, with tabName "Tab2", <ctrl n="x"
                    // catgry="hdr" t="tab2"/> is kept when ci holds no c[@n="x"].
                    var controls = stateContent.Element("ctrls").Elements().Where(elmt => (elmt.Attribute("t") != null && (string.CompareOrdinal(elmt.Attribute("t").Value, "mainpage") == 0 || string.CompareOrdinal(elmt.Attribute("t").Value, string.Empty) == 0 || string.CompareOrdinal(elmt.Attribute("t").Value.ToUpperInvariant(), tabName.ToUpperInvariant()) == 0) || elmt.Attribute("t") == null)
                                       && ((string.CompareOrdinal(elmt.Attribute("catgry").Value, "hdr") == 0 || string.CompareOrdinal(elmt.Attribute("catgry").Value, "grd") == 0) && eltControlInfo.SelectSingleNode("c[@n=\"" + elmt.Attribute("n").Value + "\"]") == null || ((string.CompareOrdinal(elmt.Attribute("catgry").Value, "tsk") == 0 || string.CompareOrdinal(elmt.Attribute("catgry").Value, "lnk") == 0) && eltLayoutControlInfo.SelectSingleNode("tasks/c[@n=\"" + elmt.Attribute("n").Value + "\"]") == null))
                                   );
                    if (controls != null)
                    {
                        foreach (XElement ctrl in controls)
                        {
                            // The category decides the target container: header and grid controls
                            // go to "ci", and tasks go to "lci".
                            switch (ctrl.Attribute("catgry").Value)//Category
                            {
                                case "hdr":
                                case "grd":
                                    // The control's current values are rendered as modified into
                                    // "ci".
                                    GetControl(ctrl.Attribute("n").Value).RenderAsXML(RenderType.renderModified, eltControlInfo);
                                    break;
                                case "tsk":
                                    // Tasks were registered as layout controls, so they are
                                    // fetched from the layout collection and rendered into "lci".
                                    GetLayoutControl(ctrl.Attribute("n").Value).RenderAsXML(RenderType.renderModified, eltLayoutControlInfo);
                                    break;                                      
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("CILBO::RenderControlProperties : " + "Error in Rendering State : " + ex.Message);
            }
        }

        /// <summary>
        /// Renders the UI Meta layout control properties.
        /// </summary>
        /// <param name="stateContent">Content of the state.</param>
        private void RenderLayoutControlProperties(XElement stateContent, string tabName, XmlNode nodeScreenInfo)
        {
            try
            {
                // Only "lci" is needed here, and it is created and appended when missing, as in
                // RenderControlProperties.
                XmlDocument xmlDoc = nodeScreenInfo.OwnerDocument;
                var eltLayoutControlInfo = nodeScreenInfo.SelectSingleNode("lci") as XmlElement;
                if (eltLayoutControlInfo == null)
                {
                    eltLayoutControlInfo = xmlDoc.CreateElement("lci");
                    nodeScreenInfo.AppendChild(eltLayoutControlInfo);
                }


                // This covers every category except "ctrls". Their children are filtered below, so
                // only "sec" and "tab" elements are rendered.
                var layoutControls = stateContent.Elements().Where(elmt => string.CompareOrdinal(elmt.Name.ToString(), "ctrls") != 0);

                if (layoutControls == null)
                    return;

                // The tab filter is the same as for controls. A sec is dropped when lci already
                // holds secs/cs with its n, and a tab is dropped when lci holds tabs/c with its n.
                var layoutControlsMatched = layoutControls.Elements().Where(elmt => (elmt.Attribute("t") != null && (string.CompareOrdinal(elmt.Attribute("t").Value, "mainpage") == 0 || string.CompareOrdinal(elmt.Attribute("t").Value, string.Empty) == 0 || string.CompareOrdinal(elmt.Attribute("t").Value.ToUpperInvariant(), tabName.ToUpperInvariant()) == 0) || elmt.Attribute("t") == null) 
                                                                         && (string.CompareOrdinal(elmt.Name.ToString(), "sec") == 0 && eltLayoutControlInfo.SelectSingleNode("secs/cs[@n=\"" + elmt.Attribute("n").Value + "\"]") == null || string.CompareOrdinal(elmt.Name.ToString(), "tab") == 0 && eltLayoutControlInfo.SelectSingleNode("tabs/c[@n=\"" + elmt.Attribute("n").Value + "\"]") == null)
                                                                    );

                if (layoutControlsMatched == null)
                    return;

                foreach (XElement layoutCtrl in layoutControlsMatched)
                {
                    // Each matching section or tab is rendered as modified into "lci".
                    GetLayoutControl(layoutCtrl.Attribute("n").Value).RenderAsXML(RenderType.renderModified, eltLayoutControlInfo);
                }                
            }
            catch (Exception ex)
            {
                throw new Exception("CILBO::RenderLayoutControlProperties : " + "Error in Rendering State : " + ex.Message);
            }
        }
        #endregion

        #region Render Content
        /// <summary>
        /// With this method called from processuis to check if layout is authorized - ed extention point which is not removed for back compatibility
        /// </summary>
        /// <param name="layoutName"></param>
        /// <returns></returns>
        internal bool IsLayoutAuthorized(string layoutName)
        {
            //In App services, layout controls are not presented(None) 
            //Render event is not defined
            //dictionary contains key-value
            //check control authorization
            if (_iEDKLayoutControls == null || !_iEDKLayoutControls.ContainsKey(layoutName) || _iEDKLayoutControls[layoutName].IsAuthorized)
                return true;
            // False is returned only for a registered control that is not authorized. Keys are
            // stored lowercased in a case-sensitive dictionary, so a mixed-case name is not found
            // and counts as authorized.
            return false;
        }
        /// <summary>
        /// Processes Application State
        /// </summary>
        protected void GetAppStateData(string tabName, XmlNode nodeScreenInfo)
        {
            // AppStateControlEx serves both as the name of the control and as the key of the value
            // read from it. An empty value means there is no application state to render.
            if (!string.IsNullOrEmpty(AppStateControlEx))//Non-before event - hide/show controls etc
            {
                IControl appStateControl = GetControl(AppStateControlEx);
                if (appStateControl != null)
                {
                    // The control's value is the state id to render. An empty value leaves the
                    // screen-info node unchanged.
                    string appStateId = appStateControl.GetControlValue(AppStateControlEx);
                    if (!string.IsNullOrEmpty(appStateId))
                    {
                        // The state is rendered with the Application setter, and the control value
                        // is cleared only afterwards. If rendering throws, the id stays in the
                        // control for the next call.
                        GetAppStateData(appStateId, tabName, PropertySetter.Application, nodeScreenInfo);
                        //reset application state
                        appStateControl.SetControlValue(AppStateControlEx, string.Empty);
                    }
                }
            }
        }
        /// <summary>
        /// Renders the layout control as XML.
        /// </summary>
        /// <param name="nodeScreenInfo">The screen info node.</param>
        internal void RenderLayoutControlAsXML(RenderType renderType, XmlNode nodeScreenInfo, string bearerTab)
        {
            // The "lci" container is reused or created, as in the state-rendering methods.
            XmlDocument xmlDoc = nodeScreenInfo.OwnerDocument ;
            XmlNode layoutControlsNode = nodeScreenInfo.SelectSingleNode("lci");
            if (layoutControlsNode == null)
            {
                layoutControlsNode = xmlDoc.CreateElement("lci");
                nodeScreenInfo.AppendChild(layoutControlsNode);
            }

            // Nothing is written when no layout controls are registered.
            if (_iEDKLayoutControls != null && _iEDKLayoutControls.Count > 0)
            {
                // A control is kept when its bearer tab is "mainpage" or equals bearerTab by
                // case-sensitive ordinal comparison. This differs from the case-insensitive tab
                // match used when rendering state.
                var matchedLayoutControls = _iEDKLayoutControls.Where(ctrl => string.CompareOrdinal(ctrl.Value.BearerTab, "mainpage") == 0 || string.CompareOrdinal(ctrl.Value.BearerTab, bearerTab) == 0);

                foreach(var layoutCtrl in matchedLayoutControls)
                {
                    // Each matching layout control is rendered complete into "lci".
                    GetLayoutControl(layoutCtrl.Key).RenderAsXML(RenderType.renderComplete, layoutControlsNode);
                }                
            }
        }


        #endregion Render content

        #region Personalization Processing

        /// <summary>
        /// Processes the enterprise personalization.
        /// </summary>
        /// <returns></returns>
        private bool ProcessEnterprisePersonalization()
        {
            // traceContext is set before any work, so the catch block can log which call failed.
            // The bare throw then rethrows the original exception.
            string traceContext = string.Empty;
            try
            {
                traceContext = "ProcessEnterprisePersonalization()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceContext);

                // Enterprise personalization always uses the template id "default" from the
                // enterprise personalization file.
                XElement personalizationData = GetTemplateData(GetEnterprisePersonalizationFilePath(), "default", TemplateType.Personalization);
                if (personalizationData != null)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Applying Enterprise Personalization..");
                    // The template is applied at System setter level, and its result becomes this
                    // method's result.
                    bool ret = this.ApplyTemplateContent(personalizationData, PropertySetter.System, GetEnterprisePersonalizationFilePath());
                    return ret;
                }
                else
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "No Enterprise Personalization Template available.");
                    // A missing template is not a failure, so the method returns true.
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.LogTraceException(traceContext, "CILBO-PEP-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Processes the user personalization.
        /// </summary>
        /// <param name="templateId">The template id.</param>
        /// <returns></returns>
        private bool ProcessUserPersonalization(string templateId)
        {
            string traceContext = string.Empty;
            try
            {
                // The template id is included in the trace context, so failures for different
                // users' templates can be told apart in the log.
                traceContext = string.Format("ProcessUserPersonalization(templateId={0})", templateId);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceContext);

                // The caller's template id is looked up in the user personalization file.
                XElement personalizationData = GetTemplateData(GetUserPersonalizationFilePath(), templateId, TemplateType.Personalization);
                if (personalizationData != null)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Applying User Personalization..");
                    // User personalization is applied at User setter level.
                    bool ret = this.ApplyTemplateContent(personalizationData, PropertySetter.User, GetUserPersonalizationFilePath());
                    return ret;
                }
                else
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "No User Personalization Template available for the Id : " + templateId);
                    // A missing user template is logged and treated as success.
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.LogTraceException(traceContext, "CILBO-PUP-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Processes system state.
        /// </summary>
        /// <returns></returns>
        private bool ProcessSystemState()
        {
            string traceContext = string.Empty;
            try
            {
                traceContext = "ProcessSystemState()";
                // The session manager comes from the current HTTP session under "SessionManager"
                // and is used as an ISecurity. This method therefore needs an HTTP context whose
                // session holds that object.
                ISessionManager objSM = System.Web.HttpContext.Current.Session["SessionManager"] as ISessionManager;
                ISecurity security = objSM as ISecurity;
                // The launching OU and role come from context values and, with component, activity
                // and ilbo code, select the security state.
                string OU = this.GetContextValue("ICT_LAUNCHINGOU") as string;
                string RoleId = this.GetContextValue("ICT_LAUNCHINGROLE") as string;

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceContext);

                string systemStateId = security.GetSecurityState(this._componentName, this._activityName, this._ilboCode, RoleId, OU);

                // An empty state id means no system state applies, and the method returns true.
                if (!string.IsNullOrEmpty(systemStateId))
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "System State ID:" + systemStateId);

                    // The same id is used twice: first as a UI state with the System setter, whose
                    // true or false result is not used, then as a template from the system state
                    // file.
                    ProcessState(systemStateId, PropertySetter.System);

                    // The template found here is applied at Application setter level, and its
                    // result is returned.
                    XElement systemStateData = GetTemplateData(GetSystemStateFilePath(), systemStateId, TemplateType.SystemState);
                    if (systemStateData != null)
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Applying System State..");
                        bool ret = this.ApplyTemplateContent(systemStateData, PropertySetter.Application, GetSystemStateFilePath());
                        return ret;
                    }
                    else
                        TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, String.Format("No Template available for the Id ::\"{0}\"", systemStateId));
                }
                return true;
            }
            catch (Exception ex)
            {
                this.LogTraceException(traceContext, "CILBO-PSS-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Processes application state.
        /// </summary>
        /// <param name="taskName">The task name.</param>
        /// <returns></returns>
        protected bool ProcessApplicationState(string taskName)
        {
            string traceContext = string.Empty;
            try
            {
                traceContext = string.Format("ProcessApplicationState(taskName={0})", taskName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceContext);

                if (!String.IsNullOrEmpty(this.AppStateControl))
                {
                    IControl ctrlAppState = this.GetControl(this.AppStateControl);
                    if (ctrlAppState != null)
                    {
                        // The id is lowercased before comparison and lookup, so "ABC" and "abc"
                        // select the same template.
                        string appStateId = ctrlAppState.GetControlValue(this.AppStateControl).ToLowerInvariant();

                        // An empty id or the "~#~" value means no application state is requested,
                        // which is logged and treated as success.
                        if (!string.IsNullOrEmpty(appStateId) && string.CompareOrdinal(appStateId, "~#~") != 0)
                        {
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Application State ID:" + appStateId);

                            // The template is read from the application state file by that
                            // lowercased id.
                            XElement appStateData = GetTemplateData(GetApplicationStateFilePath(), appStateId, TemplateType.ApplicationState);
                            if (appStateData != null)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Applying Application State..");
                                // The template is applied at Application setter level, and the
                                // control value is cleared only after it has been applied.
                                bool ret = this.ApplyTemplateContent(appStateData, PropertySetter.Application, GetApplicationStateFilePath());

                                //reset application state
                                ctrlAppState.SetControlValue(this.AppStateControl, string.Empty);

                                // The apply result is returned. When no template is found, the
                                // control keeps its id and the method returns true.
                                return ret;
                            }
                            else
                                TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, "No Template available for the State Id:" + appStateId);
                        }
                        else
                            TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, "Application State Control template id is empty.");
                    }
                    else
                        TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, "Application State Control not defined.");
                }
                // Every path without an exception that does not apply a template returns true.
                return true;
            }
            catch (Exception ex)
            {
                // The failure is logged with this method's code and then rethrown with its
                // original stack.
                this.LogTraceException(traceContext, "CILBO-PAS-10", ex);
                throw;
            }
        }

    }
    #endregion
}
