#region System Imports

using System;
using System.Xml;

#endregion System Imports
#region Norvano.VW.RT.Web Imports

using Norvano.VW.RT.Web.Core;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.Controls.Data;
#endregion Norvano.VW.RT.Web Imports

namespace Norvano.VW.RT.Web.Controls
{
    /// <summary>
    /// Implements States for Check UI Control.
    /// </summary>
    [Serializable]
    public sealed class Check : IMultiValuedControl
    {
        private string _controlName, _controlType;
        private string _traceCategory = string.Empty;
        private CMultiValuedDataModel _dataModel = new CMultiValuedDataModel();
        private RenderType _renderType = RenderType.renderNone;

        /// <summary>
        /// Constructor
        /// </summary>
        public Check()
        {
            // The name is not yet set when the constructor runs, so this category holds no name
            // until SetIdentity(name, controlType) replaces it.
            _traceCategory = string.Format("Check({0})", _controlName);
        }

        #region Context

        /// <summary>
        /// Gets Control Context. 
        /// </summary>
        /// <param name="contextName">Context name (BLANK/CID).</param>
        /// <returns>Returns control context.</returns>
        public object GetContextValue(string contextName)
        {
            string sTrace = string.Empty;
            try
            {
                sTrace = string.Format("GetContextValue(contextName={0})", contextName);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                // Lookup by context name goes straight to the data model. Any error from a missing
                // key is wrapped with the trace text, so the message shows which name was asked
                // for.
                return _dataModel.ContextData[contextName];
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        /// <summary>
        /// Sets Control Context.
        /// </summary>
        /// <param name="contextName">Context name (BLANK/CID).</param>
        /// <param name="contextValue">Context value.</param>
        public void SetContextValue(string contextName, object contextValue)
        {
            string sTrace = string.Empty;
            try
            {
                sTrace = string.Format("SetContextValue(contextName={0}, contextValue={1})", contextName, contextValue);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                // Assigning through the indexer adds a new entry or overwrites an existing one for
                // the same name.
                _dataModel.ContextData[contextName] = contextValue;
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }
        #endregion Context

        #region Control Property

        /// <summary>
        /// Gets/Sets Render Type.
        /// </summary>
        public RenderType RenderTypeAs
        {
            get { return _renderType; }
            set
            {
                TraceLogger.WriteInfo(TraceLogger.ILCheckSwitch, _traceCategory, string.Format("Setting Render Type \"{0}\" over \"{1}\"", value, _renderType));
                // Once renderComplete is stored, later assignments are ignored, so a weaker
                // request cannot downgrade a pending full render. RenderAsXML resets the field
                // directly to renderNone, which is the only way shown to clear it.
                if (_renderType == RenderType.renderComplete)
                {
                    // Can't override complete initialization!
                    return;
                }
                _renderType = value;
            }
        }

        /// <summary>
        ///  Sets the control property value at run time.
        /// </summary>
        /// <param name="setterType">Setter type.</param>
        /// <param name="propertyName">Property name.</param>
        /// <param name="value">Property value.</param>
        public void SetControlProperty(PropertySetter setterType, PropertyNames propertyName, string value)
        {
            string sTrace = string.Empty;
            try
            {
                sTrace = string.Format("SetControlProperty(setterType={0}, propertyName={1}, value={2})", setterType, propertyName, value);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                // Validation and storage of the property are left to the data model. This method
                // only traces and wraps errors.
                _dataModel.SetControlProperty(setterType, propertyName, value);
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        /// <summary>
        /// Sets Identity. This is called where no control type is available.
        /// </summary>
        /// <param name="name">Control name.</param>
        public void SetIdentity(string name)
        {
            string sTrace = string.Empty;
            // No Implementation yet.
        }

        #endregion Control Property

        #region Server Data

        /// <summary>
        /// Updates client data.
        /// </summary>
        /// <param name="controlNode">Control xml node.</param>
        public void UpdateControlData(XmlNode controlNode)
        {
            string sTrace = string.Empty, sValue = string.Empty;
            try
            {
                sTrace = "UpdateControlData()";
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                // Posted data is ignored entirely when the model is not updatable, and the stored
                // value keeps its previous content.
                if (!_dataModel.Updatable)
                {
                    return;
                }

                // A missing or empty "v" attribute is treated as the unchecked state. For example,
                // if CCT_OFF_STATE_VALUE is "N", an empty post stores "N" rather than an empty
                // string.
                if (controlNode.Attributes["v"] != null)
                {
                    sValue = controlNode.Attributes["v"].Value;
                    // The off-state lookup throws if CCT_OFF_STATE_VALUE was never set in the
                    // context. That happens only when the posted value is empty or absent.
                    sValue = string.IsNullOrEmpty(sValue) ? _dataModel.ContextData["CCT_OFF_STATE_VALUE"].ToString() : sValue;

                }
                else
                {
                    sValue = _dataModel.ContextData["CCT_OFF_STATE_VALUE"].ToString();
                }
                // update data
                SetControlValue(_dataModel.GetViewInfo().ViewName, sValue);
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }
        #endregion Server Data

        #region Rendering

        /// <summary>
        /// Renders as client XML.
        /// </summary>
        /// <param name="renderType">Render Type</param>
        /// <param name="controlInfoNode">Node to update XML.</param>
        public void RenderAsXML(RenderType renderType, XmlNode controlInfoNode)
        {
            XmlDocument xmlDoc;
            XmlElement xmlElem;
            string sTrace = string.Empty;
            try
            {
                sTrace = string.Format("RenderAsXML(renderType={0})", renderType);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                // The stored render type is reset before any early return, so a pending render
                // request is used up once this method runs, even when nothing is written. The
                // parameterless RenderAsXML then returns at once until RenderTypeAs is set again.
                _renderType = RenderType.renderNone;

                // A modified render writes the element only when the data model reports it as both
                // initializable and re-renderable. Otherwise any existing element for this control
                // is left untouched.
                if (renderType == RenderType.renderModified)
                {
                    if (!_dataModel.Initializable)
                    {
                        return;
                    }
                    else if (!_dataModel.ReRenderable)
                    {
                        return;
                    }
                }

                ViewInfo viewInfo = _dataModel.GetViewInfo();

                // Without a view there is no value or data type to write, so no element is added
                // and any existing element is kept.
                if (viewInfo == null)
                {
                    return;
                }
                xmlDoc = controlInfoNode.OwnerDocument;

                // Check and remove control element if exists.
                XmlNode xmlOldControlNode = controlInfoNode.SelectSingleNode("c[@n=\"" + _controlName + "\"]");
                if (xmlOldControlNode != null)
                {
                    controlInfoNode.RemoveChild(xmlOldControlNode);
                }

                // Add new control element.
                xmlElem = xmlDoc.CreateElement("c");
                // The element is appended before its attributes are set. It stays in the document
                // even if a later step throws or returns early.
                controlInfoNode.AppendChild(xmlElem);
                xmlElem.SetAttribute("n", _controlName);
                _dataModel.AddControlPropertiesToXml(xmlElem, renderType);

                if (renderType == RenderType.renderComplete)
                {
                    // The control type attribute is written even when the control is not
                    // initializable. A complete render of such a control then carries name,
                    // properties and "ct" but no data type, on-state value or value.
                    xmlElem.SetAttribute("ct", _controlType);

                    if (!_dataModel.Initializable)
                    {
                        return;
                    }

                    xmlElem.SetAttribute("dt", GetDataType(viewInfo.ViewName));
                    // "ht" is always written empty on a complete render.
                    xmlElem.SetAttribute("ht", string.Empty);
                    // This throws if the CCT_ON_STATE_VALUE context entry is missing or null. The
                    // error is wrapped with this method's trace text.
                    xmlElem.SetAttribute("osv", _dataModel.ContextData["CCT_ON_STATE_VALUE"].ToString());
                }

                // The value attribute depends only on Renderable. A modified render that passed
                // the checks above can still omit "v".
                if (!_dataModel.Renderable)
                {
                    return;
                }
                // Reading the value can also write to the model: an empty stored value is replaced
                // by "0" as a side effect of GetControlValue.
                xmlElem.SetAttribute("v", GetControlValue(viewInfo.ViewName));
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        /// <summary>
        /// Renders as client XML.
        /// </summary>
        /// <param name="controlInfoNode">Node to update XML.</param>
        public void RenderAsXML(XmlNode controlInfoNode)
        {
            string sTrace = string.Empty;
            try
            {
                sTrace = "RenderAsXML()";
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                // Nothing is written unless a render type was requested through RenderTypeAs.
                // renderNone means no request is pending.
                if (RenderTypeAs == RenderType.renderNone)
                {
                    return;
                }
                // The call goes through the two-argument overload, which resets the stored render
                // type. A second call in the same cycle therefore writes nothing.
                RenderAsXML(RenderTypeAs, controlInfoNode);
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        #endregion Rendering

        #region Control Data

        /// <summary>
        /// The method creates a ViewInfo instance from the values passed in and adds the this ViewInfo instance to the list of ViewInfo.
        /// </summary>
        /// <param name="viewName">The name of the view in VW.</param>
        /// <param name="visible">Indicates if the control is visible or not.</param>
        /// <param name="dataType">VW data type.</param>
        /// <param name="helpView">Unused.</param>
        /// <param name="precisionValue">Used in numeric types.</param>
        public void AddView(string viewName, bool visible, string dataType, string helpView, string precisionValue)
        {
            string sTrace = string.Empty;
            try
            {
                sTrace = string.Format("AddView(viewName={0}, visible={1}, dataType={2}, helpView={3}, precisionValue={4})", viewName, visible, dataType, helpView,
                            precisionValue);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                _dataModel.AddViewInfo(viewName, visible, dataType, helpView, precisionValue);
                // The view is registered first so that the synchronization call can find it by
                // name.
                _dataModel.SynchronizeLinkedView(viewName);
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        /// <summary>
        /// Gets VW defined data type for the passed view.
        /// </summary>
        /// <param name="viewName">View for which the data type is required.</param>
        /// <returns>VW defined data type string.</returns>
        public string GetDataType(string viewName)
        {
            string sTrace = string.Empty;
            try
            {
                sTrace = string.Format("GetDataType(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                return _dataModel.GetDataType(viewName);
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        /// <summary>
        /// Gets the precision value defined in VW.
        /// </summary>
        /// <param name="viewName">View for which the precision value is required.</param>
        /// <returns>Precision value.</returns>
        public string GetPrecision(string viewName)
        {
            string sTrace = string.Empty;
            try
            {
                sTrace = string.Format("GetPrecision(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                return _dataModel.GetPrecision(viewName);
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        /// <summary>
        /// Sets the Control Name and Control Type.
        /// Control Type can be one of 
        /// CT_SEARCHBOX - Box with a Search Icon, CT_CHECKBOX - For a standard VW Check Box, CT_NUMERIC - VW Numeric TB Control,
        /// CT_TEXTBOX - Normal TextBox Control, CT_VERTICALTEXT - For displaying Vertical Text, CT_HORIZONTALTEXT - For displaying Horizontal Text,
        /// CT_DROPDOWN - For displaying a Drop down with values (static - for constant values and dynamic from VW script), 
        /// SCHEMACTRLTYPE_MULTIVALUED_AUTOPOPULATE - Implies a Search Control that displays values as a dorp down, 
        /// RSCHECK - A Checkbox that renders Off and On state values based on the VW flags, CT_TILE - Tile Control, CT_ACTIONITEMS - This maps to Rollup,
        /// CT_TABCTRL - This maps to Tab Page Control with Tabs and Rows as its components.
        /// The Notes Icon is internally handled based on the value of StartRow and EndRow flags.
        /// </summary>
        /// <param name="name">Name of the control.</param>
        /// <param name="controlType">One of the types defined.</param>
        public void SetIdentity(string name, ControlType controlType)
        {
            string sTrace = string.Empty;
            try
            {
                // The trace category is rebuilt here because it depends on the name. Tracing
                // before this call carries no control name.
                _traceCategory = string.Format("Check({0})", name);
                sTrace = string.Format("SetIdentity(name={0}, ControlType={1})", name, controlType);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                _controlName = name;
                // Only ControlType.RSCheck sets the control type string. For any other type it
                // keeps its earlier value, which is null on a new instance, and the "ct" attribute
                // is then written from that.
                if (controlType == ControlType.RSCheck)
                    _controlType = "RSCheck";
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        /// <summary>
        /// Sets the control value for the passed view.
        /// Sets data for all instances.
        /// </summary>
        /// <param name="viewName">View name for which the value is passed.</param>
        /// <param name="value">Value against the view.</param>
        public void SetControlValue(string viewName, string value)
        {
            string sTrace = string.Empty;
            try
            {
                sTrace = string.Format("SetControlValue(viewName={0}, value={1})", viewName, value);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                SetControlValue(viewName, value, 0);
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        /// <summary>
        /// Sets the control value for the passed view and instance.
        /// </summary>
        /// <param name="viewName">View name for which the value is passed.</param>
        /// <param name="value">Value against the view.</param>
        /// <param name="instance">The instance for a multi valued control.</param>
        public void SetControlValue(string viewName, string value, long instance)
        {
            string sTrace = string.Empty;
            try
            {
                sTrace = string.Format("SetControlValue(viewName={0}, value={1}, instance={2})", viewName, value, instance);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);

                // If the value is blank set value to "0".
                if (string.IsNullOrEmpty(value))
                {
                    value = "0";
                }

                // The value is always stored under instance 0. A check box holds a single value,
                // consistent with GetNumInstances returning 1.
                _dataModel.SetViewData(0, viewName, value);
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        /// <summary>
        /// Gets the value set for a view.
        /// </summary>
        /// <param name="viewName">View name.</param>
        /// <returns>Value set for the view.</returns>
        public string GetControlValue(string viewName)
        {
            string sTrace = string.Empty;
            try
            {
                sTrace = string.Format("GetControlValue(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                return GetControlValue(viewName, 0);
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        /// <summary>
        /// Gets the value set for a view with the instance.
        /// </summary>
        /// <param name="viewName">View name.</param>
        /// <param name="instance">Instance</param>
        /// <returns>Value set for view.</returns>
        public string GetControlValue(string viewName, long instance)
        {
            string sTrace = string.Empty;
            try
            {
                sTrace = string.Format("GetControlValue(viewName={0}, instance={1})", viewName, instance);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);

                // Set the value to "0" if no value is set.
                if (_dataModel.GetViewData(viewName) == string.Empty)
                {
                    SetControlValue(viewName, "0", instance);
                    return "0";
                }
                else
                    return _dataModel.GetViewData(0, viewName);
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }


        #endregion Control Data

        #region Methods
        /// <summary>
        /// Method clears all the data set for all the instances.
        /// </summary>
        public void Clear()
        {
            string sTrace = string.Empty;
            try
            {
                sTrace = "Clear()";
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                _dataModel.ClearData();
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        public void ClearAll()
        {
            string sTrace = string.Empty;
            try
            {
                sTrace = "ClearAll()";
                // This trace goes to a different switch from the rest of the class, so it is
                // enabled independently.
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sTrace);
                Clear();
                // Instance data is cleared first through Clear, and then the model's own ClearAll
                // runs. Both clear steps happen inside the same try, so an error in either one is
                // wrapped with this trace text.
                _dataModel.ClearAll();
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        /// <summary>
        /// Method returns the minimum number of instances set in all the views for a control.
        /// </summary>
        /// <returns>Number of instances set.</returns>
        public long GetNumInstances()
        {
            string sTrace = string.Empty;
            try
            {
                sTrace = "GetNumInstances()";
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                // The count is fixed at 1 regardless of the views or data held.
                return 1;
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        /// <summary>
        /// Gets the control name.
        /// </summary>
        /// <returns>Name of the control.</returns>
        public string GetControlName()
        {
            return _controlName;
        }

        /// <summary>
        /// Add value to the LIST context object
        /// </summary>
        /// <param name="viewName">View name.</param>
        /// <param name="instance">Instance</param>
        /// <param name="value">A string</param>
        public void AddListItem(string viewName, long instance, string value)
        {
            string sTrace = string.Empty;
            try
            {
                sTrace = string.Format("AddListItem(viewName={0}, instance={1}, value={2})", viewName, instance, value);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                // List data is kept per view and instance, unlike the control value, which only
                // uses instance 0.
                _dataModel.SetListData(viewName, instance, value);
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        /// <summary>
        /// Retrieves the value from the LIST context object corresponding to the instance passed.
        /// </summary>
        /// <param name="viewName">View name.</param>
        /// <param name="instance">Instance number.</param>
        /// <returns>Value corresponding to the instance.</returns>
        public string GetListItemValue(string viewName, long instance)
        {
            string sTrace = string.Empty;
            try
            {
                sTrace = string.Format("GetListItemValue(viewName={0}, instance={1})", viewName, instance);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                return _dataModel.GetListData(viewName, instance);
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        /// <summary>
        /// Gets the number of items set in the LIST context object.
        /// </summary>
        /// <param name="viewName">View name for which the number of items are required.</param>
        /// <returns>Number of items set in the LIST context object.</returns>
        public long GetNumberOfListItems(string viewName)
        {
            string sTrace = string.Empty;
            try
            {
                // The trace text names GetListItemValue, so log entries from this method appear
                // under that name.
                sTrace = string.Format("GetListItemValue(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTrace);
                return _dataModel.GetNumberOfListData(viewName);
            }
            catch (Exception ex)
            {
                // Catch and wrap the original exception.
                throw new Exception(string.Format("{0}-{1}", sTrace, ex.Message), ex);
            }
        }

        /// <summary>
        /// Synchronizes all the Views of this control with the passed view.
        /// </summary>
        /// <param name="sRefViewName"></param>
        public void SynchronizeViews(string sRefViewName)
        {
        }

        /// <summary>
        /// First step of disposing of the ILMultiValued Control.
        /// </summary>
        public void Dispose()
        {
            // There is no finalizer, so the disposing=false branch is never taken here.
            Dispose(true);
        }

        /// <summary>
        /// The Dispose(bool) method actually frees the resources.
        /// </summary>
        /// <param name="disposing">
        /// If the disposing parameter is true, the method has been called directly or indirectly by a user's code.
        /// Managed resources should be disposed of at this point by firing dispose on the data model and the other properties.
        /// If disposing equals false, the method has been called by the runtime from inside the finalizer and should not reference other objects.
        /// Only unmanaged resources should be disposed of at this point.
        /// </param>
        private void Dispose(bool disposing)
        {
            // Only the managed data model is released. Nothing is done when disposing is false.
            if (disposing)
            {
                if (_dataModel != null)
                {
                    // Dropping the model reference leaves it to the garbage collector. Any later
                    // call that reaches the model after Dispose will throw a
                    // NullReferenceException, which the callers wrap with their trace text.
                    _dataModel = null;
                }
            }
        }
        #endregion IDisposable member

    }
}
