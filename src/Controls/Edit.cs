/*
 * Wraps a CDataModel as a single-value edit control that takes input from client XML and writes
 * itself back out as XML. Views are registered with AddView, and SetIdentity gives the control its
 * name and type string. UpdateControlData stores a posted value under the current view's name.
 * RenderAsXML writes one "c" element holding the name, properties, type details and value. The
 * render mode set through RenderTypeAs stays pending until a render consumes it, and renderAll
 * cannot be lowered in between. Every public method that touches the data model logs a trace line
 * and rethrows failures with that line as a message prefix.
 */
using System;
using System.Xml;
using Norvano.VW.RT.Web.Core;
using VWEX = Norvano.VW.RT.Web.Core.VWException;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.Utility;
using Norvano.VW.RT.Web.Controls.Data;

namespace Norvano.VW.RT.Web.Controls
{
    /// <summary>
    /// Edit control class
    /// </summary>
    [Serializable]
    public sealed class Edit : IControl, IContext, IDisposable
    {
        #region Members

        /// <summary>
        /// Category string passed to every TraceLogger call. It reads "Edit()" until
        /// SetIdentity(name, type) rebuilds it with the control name, e.g. "Edit(txtCode)".
        /// </summary>
        private string _traceCategory       = string.Empty;
        /// <summary>
        /// Holds everything the control stores: properties, view information, view values and
        /// context values. It also holds the Initializable, ReRenderable, Renderable and Updatable
        /// flags that update and render check. Dispose sets it to null.
        /// </summary>
        private CDataModel _dataModel       = new CDataModel();        
        /// <summary>
        /// Written as the "n" attribute when rendering, and used as the key for finding an earlier
        /// "c" element to replace.
        /// </summary>
        private string _controlName         = string.Empty;
        /// <summary>
        /// Rendered as the "ct" attribute only for renderAll. It stays empty unless SetIdentity
        /// receives one of the three mapped control types.
        /// </summary>
        private string _controlType = string.Empty;
        /// <summary>
        /// Pending render mode read by the parameterless RenderAsXML; renderNone means there is
        /// nothing to render.
        /// </summary>
        private RenderType _renderType = RenderType.renderNone;        
                
        #endregion Members

        /// <summary>
        /// Class Constructor
        /// </summary>
        public Edit()
        {
            // _controlName is still empty at this point, so the category starts as "Edit()".
            _traceCategory = string.Format("{0}({1})", "Edit", _controlName);
        }

        #region IContext Members
        /// <summary>
        /// Returns the raw entry from the data model's context store. Any error is rethrown with
        /// the trace text as prefix, e.g. "GetContextValue(contextName=X)-&lt;inner message&gt;",
        /// and the original is kept as InnerException.
        /// </summary>
        public object GetContextValue(string contextName)
        {
            string sTraceMessage = string.Empty;

            try
            {
                sTraceMessage = string.Format("GetContextValue(contextName={0})", contextName);
                TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sTraceMessage);
                

                return _dataModel.ContextData[contextName];
                
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", sTraceMessage, ex.Message), ex);
            }
        }
        /// <summary>
        /// Writes through the context store's indexer, so setting an existing name replaces its
        /// value. The value itself appears in the trace line.
        /// </summary>
        public void SetContextValue(string contextName, object contextValue)
        {
            string strTraceMessage = string.Empty;
            try
            {
                strTraceMessage = string.Format("SetContextValue(contextName={0}, contextValue={1})", contextName, contextValue);
                TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, strTraceMessage);
                _dataModel.ContextData[contextName] = contextValue;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", strTraceMessage, ex.Message), ex);
            }
        }

        #endregion IContext Members

        #region IControlIntegration Members
        /// <summary>
        /// RenderType
        /// </summary>
        public RenderType RenderTypeAs
        {
            get
            {
                return _renderType;
            }
            set
            {
                TraceLogger.WriteInfo(TraceLogger.ILEditSwitch, _traceCategory, string.Format("Setting Render Type \"{0}\" over \"{1}\"", value, _renderType));
                // Once renderAll is pending, later requests cannot lower it. Setting
                // renderModified and then renderAll gives renderAll, and a following
                // renderModified is ignored. Only RenderAsXML, which resets the field to
                // renderNone, clears it.
                if (_renderType == RenderType.renderAll)
                {                                                            
                    return;
                }

                _renderType = value;
            }
        }

        /// <summary>
        /// Set control property.
        /// </summary>
        /// <param name="setterType"></param>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public void SetControlProperty(PropertySetter setterType, PropertyNames propertyName, string value)
        {
            string sTraceMessage = string.Empty;
            try
            {
                sTraceMessage = string.Format("SetControlProperty(setterType={0}, propertyName={1}, value={2})", 
                                                                setterType, propertyName, value);
                TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sTraceMessage);
                                
                // Property storage is left entirely to the data model; this wrapper adds only
                // tracing and error prefixing.
                _dataModel.SetControlProperty(setterType, propertyName, value);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", sTraceMessage, ex.Message), ex);
            }
        }

        public void SetIdentity(string name)
        {
            string strTraceMessage = string.Empty;
        }

        /// <summary>
        /// Update control data from client xml
        /// </summary>
        /// <param name="controlNode"></param>
        public void UpdateControlData(XmlNode controlNode)
        {
            string sTraceMessage = string.Empty;
            try
            {
                // The value is stored under GetViewInfo().ViewName. A null view info therefore
                // throws inside the try and comes back with this method's prefix.
                sTraceMessage = "UpdateControlData()";
                TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sTraceMessage);
                
                // A control whose data model is not Updatable ignores client input and keeps its
                // stored value.
                if (false == _dataModel.Updatable)
                    return;
                
                // read the input value from the client xml
                string strValue;
                // A missing "v" attribute counts as empty input, so the stored value becomes the
                // empty string rather than staying unchanged.
                if (controlNode.Attributes["v"] != null)
                {
                    // When "ed" is present, "v" is expected to hold two '~'-separated parts, each
                    // passed through CoreUtils.calcDecry, and only the second result becomes the
                    // value. A "v" without '~' splits into one element, so arrVal[1] throws and
                    // the catch rethrows it.
                    if (controlNode.Attributes["ed"] != null)
                    {
                        string val = controlNode.Attributes["v"].Value;
                        string[] arrVal = val.Split(new char[]{'~'});
                        string strTemp1 = CoreUtils.calcDecry(arrVal[0]);
                        strValue = CoreUtils.calcDecry(arrVal[1]);
                    }
                    else
                    {
                        // Without "ed", the attribute text is stored exactly as sent.
                        strValue = controlNode.Attributes["v"].Value;
                    }                   
                }
                else
                {
                    strValue = string.Empty;
                }

                // Finally set the value to control data using view name.                
                SetControlValue(_dataModel.GetViewInfo().ViewName, strValue);                                
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", sTraceMessage, ex.Message), ex);
            }
        }

        /// <summary>
        /// Render the control as XML -- render type override.
        /// </summary>
        /// <param name="controlNode"></param>
        public void RenderAsXML(RenderType renderType, XmlNode controlInfoNode)
        {
            string sTraceMessage = string.Empty;
            try
            {
                sTraceMessage = string.Format("RenderAsXML(renderType={0})", renderType);
                TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sTraceMessage);

                // Either overload consumes the pending mode here. After any render, the
                // parameterless RenderAsXML writes nothing until RenderTypeAs is set again.
                _renderType = RenderType.renderNone;

                // For renderModified, both Initializable and ReRenderable must be true. Otherwise
                // no element is written and any existing one stays in place.
                if (renderType == RenderType.renderModified)
                {
                    // If the view is not marked for Initializable & ReRenderable, no need to render.
                    if (false == _dataModel.Initializable || false == _dataModel.ReRenderable)
                        return;
                }                                               

                // get view information -- "If view information doesn't exist then exit"
                ViewInfo viewInfo = _dataModel.GetViewInfo();
                // Without view info nothing is written, so no "c" element is created or replaced.
                if (null == viewInfo)
                {
                    return;
                }

                // We have to add the control node in the xml
                XmlDocument ownerDoc = controlInfoNode.OwnerDocument;
                // Finds an earlier element for this control by its "n" attribute. Removing it
                // before appending keeps one "c" child per control name, placed after its
                // siblings.
                XmlNode existNode = controlInfoNode.SelectSingleNode("c[@n=\"" + _controlName + "\"]");
                if (null != existNode)
                {
                    controlInfoNode.RemoveChild(existNode);
                }
                
                XmlElement controlNode = ownerDoc.CreateElement("c");
                controlInfoNode.AppendChild(controlNode);
                controlNode.SetAttribute("n", _controlName);                

                // Add properties                
                _dataModel.AddControlPropertiesToXml(controlNode, renderType);

                // renderAll adds the control type. For Initializable controls it also adds data
                // type, an empty "ht" and precision. A non-Initializable control stops after "ct"
                // and never gets a value.
                if (RenderType.renderAll == renderType)                 
                {
                    controlNode.SetAttribute("ct", _controlType);

                    if (false == _dataModel.Initializable)
                        return;// Initializable.

                    // The data type comes through GetDataType, which adds its own trace line and
                    // error prefix.
                    controlNode.SetAttribute("dt", GetDataType(viewInfo.ViewName)); //CRM Changes
                    controlNode.SetAttribute("ht", string.Empty);
                    controlNode.SetAttribute("prec", viewInfo.PrecisionValue); //CRM Changes
                }

                // For every render type that reaches this check, a non-Renderable control gets its
                // name and properties but no "v".
                if (false == _dataModel.Renderable)
                    return;// Renderable

                // attach the value
                controlNode.SetAttribute("v", GetControlValue(viewInfo.ViewName));                
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", sTraceMessage, ex.Message), ex);
            }
            
        }

        /// <summary>
        /// Render the control as XML
        /// </summary>
        /// <param name="controlNode"></param>
        public void RenderAsXML(XmlNode controlInfoNode)
        {
            string sTraceMessage = string.Empty;
            try
            {
                // Renders with the pending mode from RenderTypeAs and writes nothing while that
                // mode is renderNone. The overload it calls resets the mode, so a second call
                // without a new RenderTypeAs set writes nothing.
                sTraceMessage = "RenderAsXML()";
                TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sTraceMessage);               

                // If render type is set to none, we don't have to render it.
                if (RenderType.renderNone == RenderTypeAs)
                    return;

                // Call render as with render type (override)
                RenderAsXML(RenderTypeAs, controlInfoNode);               
            }
            catch (Exception ex)
            {
                // An error from the inner overload carries both prefixes, e.g.
                // "RenderAsXML()-RenderAsXML(renderType=renderAll)-<inner message>".
                throw new Exception(string.Format("{0}-{1}", sTraceMessage, ex.Message), ex);
            }
        }

        #endregion IControlIntegration Members


        /// <summary>
        /// Adding view information with neccessary data for processing. 
        /// </summary>
        /// <param name="viewName"></param>
        /// <param name="visible"></param>
        /// <param name="dataType"></param>
        /// <param name="helpView"></param>
        /// <param name="precisionValue"></param>
        public void AddView(string viewName, bool visible, string dataType, string helpView, string precisionValue)
        {
            // Passes the view's name, visibility, data type, help view and precision to the data
            // model's AddViewInfo, adding only tracing and error prefixing.
            string sTraceMessage = string.Empty;
            try
            {
                sTraceMessage = string.Format("AddView(viewName={0}, visible={1}, dataType={2}, helpView={3}, precisionValue={4})",
                                                                viewName, visible, dataType, helpView, precisionValue);
                TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sTraceMessage);
                // Add View Information
                _dataModel.AddViewInfo(viewName, visible, dataType, helpView, precisionValue);                
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", sTraceMessage, ex.Message), ex);
            }
        }

        /// <summary>
        /// Get data content data type of the given view name.
        /// </summary>
        /// <param name="viewName"></param>
        /// <returns></returns>
        public string GetDataType(string viewName)
        {
            string sTraceMessage = string.Empty;
            try
            {
                sTraceMessage = string.Format("GetDataType(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sTraceMessage);
                // The returned string becomes the "dt" attribute during a renderAll render.
                return _dataModel.GetDataType(viewName);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", sTraceMessage, ex.Message), ex);
            }
        }

        /// <summary>
        /// Get precision value.
        /// </summary>
        /// <param name="viewName"></param>
        /// <returns></returns>
        public string GetPrecision(string viewName)
        {
            string sTraceMessage = string.Empty;
            try
            {
                sTraceMessage = string.Format("GetPrecision(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTraceMessage);
                // Returns the data model's precision for the view. Rendering instead reads
                // PrecisionValue straight from the view info and does not call this.
                return _dataModel.GetPrecision(viewName);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", sTraceMessage, ex.Message), ex);
            }
        }

        
        /// <summary>
        /// SetIdentity
        /// </summary>
        /// <param name="name"></param>
        /// <param name="contentType"></param>
        public void SetIdentity(string name, ControlType controlType)
        {
            string strTraceMessage = string.Empty;
            try
            {
                // The category is rebuilt before tracing, so this call's own trace line already
                // carries the new name.
                _traceCategory = string.Format("{0}({1})", "Edit", name);
                strTraceMessage = string.Format("SetIdentity(name={0}, ControlType={1})", name, controlType);
                TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, strTraceMessage);

                _controlName = name;
                // Only RSEdit, RSTextArea and RSDisplayOnly are mapped. Any other control type
                // leaves _controlType as it was, which is empty on a new control.
                if (controlType == ControlType.RSEdit)
                {
                    _controlType = "RSEdit";
                }
                else if (controlType == ControlType.RSTextArea)
                {
                    _controlType = "RSTextArea";
                }
                else if (controlType == ControlType.RSDisplayOnly)
                {
                    _controlType = "RSDisplayOnly";
                }

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", strTraceMessage, ex.Message), ex);
            }
        }

        /// <summary>
        /// SetControlValue
        /// </summary>
        /// <param name="viewName"></param>
        /// <param name="value"></param>
        public void SetControlValue(string viewName, string value)
        {
            string strTraceMessage = string.Empty;
            try
            {
                // Delegates to the three-argument overload with instance 0. A failure there is
                // prefixed twice, e.g. "SetControlValue(viewName=V,
                // value=X)-SetControlValue(viewName=V, value=X, instance=0)-<inner message>".
                strTraceMessage = string.Format("SetControlValue(viewName={0}, value={1})", viewName, value);
                TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, strTraceMessage);

                // Call SetControlValue(string, string, long) via first instance.
                SetControlValue(viewName, value, 0);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", strTraceMessage, ex.Message), ex);
            }
        }

        /// <summary>
        /// SetControlValue
        /// </summary>
        /// <param name="viewName"></param>
        /// <param name="value"></param>
        /// <param name="instance"></param>
        public void SetControlValue(string viewName, string value, long instance)
        {
            string strTraceMessage = string.Empty;
            try
            {
                // The instance number appears only in the trace text. SetViewData takes just the
                // view name and value, matching GetNumInstances, which reports a single instance.
                strTraceMessage = string.Format("SetControlValue(viewName={0}, value={1}, instance={2})", viewName, value, instance);

                TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, strTraceMessage);
                // Setting the value to specific view using this method.
                _dataModel.SetViewData(viewName, value);

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", strTraceMessage, ex.Message), ex);
            }
        }

        /// <summary>
        /// Get the control value of the given view
        /// </summary>
        /// <param name="viewName"></param>
        /// <returns></returns>
        public string GetControlValue(string viewName)
        {
            string strTraceMessage = string.Empty;
            try
            {
                // Reads instance 0 through the two-argument overload, which adds its own trace
                // line and prefix.
                strTraceMessage = string.Format("GetControlValue(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, strTraceMessage);

                // Get the content for field.
                return GetControlValue(viewName, 0);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", strTraceMessage, ex.Message), ex);
            }
        }

        /// <summary>
        /// Get the control value of the given view.
        /// </summary>
        /// <param name="viewName"></param>
        /// <param name="instance"></param>
        /// <returns></returns>
        public string GetControlValue(string viewName, long instance)
        {
            string strTraceMessage = string.Empty;
            try
            {
                strTraceMessage = string.Format("GetControlValue(viewName={0}, instance={1})", viewName, instance);
                TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, strTraceMessage);

                // As with SetControlValue, the instance is not passed on, and the lookup uses the
                // view name alone.
                return _dataModel.GetViewData(viewName);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", strTraceMessage, ex.Message), ex);
            }
        }

        /// <summary>
        /// Clear the data (Data + Location map)
        /// </summary>
        public void Clear()
        {
            string strTraceMessage = string.Empty;
            try
            {
                strTraceMessage = "Clear()";
                TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, strTraceMessage);
                
                // Calls only the data model's ClearData; ClearAll calls this and then the data
                // model's ClearAll.
                _dataModel.ClearData();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", strTraceMessage, ex.Message), ex);
            }
        }

        /// <summary>
        /// Clear all (Data + LocationMap + View Information)
        /// </summary>
        public void ClearAll()
        {
            string sTraceMessage = string.Empty;
            try
            {
                sTraceMessage = "ClearAll()";
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sTraceMessage);
                // Clear runs first, so a failure in ClearData stops before the data model's
                // ClearAll. The error then carries both the "ClearAll()" and "Clear()" prefixes.
                Clear();
                _dataModel.ClearAll();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", sTraceMessage, ex.Message), ex);
            }
        }

        /// <summary>
        /// Get number of instances. For Edit control, it is always 1
        /// </summary>
        /// <returns></returns>
        public long GetNumInstances()
        {
            string sTraceMessage = string.Empty;
            try
            {
                sTraceMessage = "GetNumInstances()";
                TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sTraceMessage);
                // The count is a constant, and no state is read.
                return 1;                
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", sTraceMessage, ex.Message), ex);
            }
        }
                                

        /// <summary>
        /// Get control name
        /// </summary>
        /// <returns></returns>
        public string GetControlName()
        {
            return _controlName;
        }

        public void Dispose()
        {
            // This is the only call of the private overload, so disposing is always true.
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Nulling the field makes a second Dispose do nothing. Afterwards, methods that use
            // the data model throw a NullReferenceException, which their catch blocks rethrow with
            // a prefix.
            if (disposing && _dataModel != null)
            {
                _dataModel.Dispose();
                _dataModel = null;
            }
        }
    }
}
