/*
 * Implements a combo-box control for the web runtime by wrapping a multi-valued data model that
 * holds its views, current value, list items, context values and display properties. Callers give
 * it an identity with SetIdentity(name, controlType) and register views with AddView. Values then
 * come in through SetControlValue or UpdateControlData, which reads the posted "v" attribute, and
 * go out through RenderAsXML, which writes a "c" element under a shared control-info node.
 * RenderTypeAs records the pending render request, and the parameterless RenderAsXML consumes it.
 * Nearly every public method traces its call and rewraps any failure in an Exception whose message
 * starts with the call's description, keeping the original as the inner exception.
 */
namespace Norvano.VW.RT.Web.Controls
{
    using Norvano.VW.RT.Web.Controls.Data;
    using Norvano.VW.RT.Web.Core;
    using Norvano.VW.RT.Web.Logger;
    using System;
    using System.Xml;

    [Serializable]
    public sealed class Combo : IMultiValuedControl, IControl, IContext, IDisposable
    {
        private string _controlName;
        private string _controlType;
        /// <summary>
        /// Pending render request; renderNone means there is nothing to write. The setter never
        /// replaces renderFull, and only RenderAsXML(renderType, node) resets it.
        /// </summary>
        private RenderType _renderType = RenderType.renderNone;
        /// <summary>
        /// Label under which every trace line of this control is written; SetIdentity(name,
        /// controlType) rebuilds it with the control name.
        /// </summary>
        private string _traceCategory = string.Empty;
        private CMultiValuedDataModel _dataModel = new CMultiValuedDataModel();

        public Combo()
        {
            // _controlName is still null here, and string.Format writes a null argument as empty,
            // so the category reads "Combo()" until SetIdentity(name, controlType) replaces it.
            this._traceCategory = string.Format("Combo({0})", this._controlName);
        }

        /// <summary>
        /// Reads the value stored under contextName in the model's context data.
        /// </summary>
        public object GetContextValue(string contextName)
        {
            string message = string.Empty;
            try
            {
                message = string.Format("GetContextValue(contextName={0})", contextName);
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                return this._dataModel.ContextData[contextName];
            }
            catch (Exception exception)
            {
                // Rethrow pattern used throughout: the new message prefixes the traced call text,
                // for example "GetContextValue(contextName=X)-" followed by the inner message, and
                // the original exception stays as InnerException.
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        public void SetContextValue(string contextName, object contextValue)
        {
            string message = string.Empty;
            try
            {
                message = string.Format("SetContextValue(contextName={0}, contextValue={1})", contextName, contextValue);
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                this._dataModel.ContextData[contextName] = contextValue;
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        public RenderType RenderTypeAs
        {
            get
            {
                return this._renderType;
            }
            set
            {
                // The trace records both the requested and the current value, even when the
                // assignment below is skipped.
                TraceLogger.WriteInfo(TraceLogger.ILComboSwitch, this._traceCategory, string.Format("Setting Render Type \"{0}\" over \"{1}\"", value, this._renderType));
                // Once renderFull is pending, later requests are dropped. Setting renderModified
                // and then renderFull leaves renderFull, and a further renderModified still leaves
                // renderFull.
                if (this._renderType != RenderType.renderFull)
                {
                    this._renderType = value;
                }
            }
        }

        public void SetControlProperty(PropertySetter setterType, PropertyNames propertyName, string value)
        {
            string message = string.Empty;
            try
            {
                message = string.Format("SetControlProperty(setterType={0}, propertyName={1}, value={2})", setterType, propertyName, value);
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                this._dataModel.SetControlProperty(setterType, propertyName, value);
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        public void SetIdentity(string name)
        {
        }

        /// <summary>
        /// Applies a value posted back for this control: when the model is updatable, the "v"
        /// attribute of controlNode becomes the value of the visible view.
        /// </summary>
        public void UpdateControlData(XmlNode controlNode)
        {
            string message = string.Empty;
            string viewValue = string.Empty;
            try
            {
                message = "UpdateControlData()";
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                // If the control's properties mark it as not updatable, posted values are ignored
                // entirely.
                if (this._dataModel.Updatable)
                {
                    // A missing "v" attribute leaves viewValue empty, so the stored value is
                    // cleared rather than kept.
                    if (controlNode.Attributes["v"] != null)
                    {
                        viewValue = controlNode.Attributes["v"].Value;
                        viewValue = string.IsNullOrEmpty(viewValue) ? string.Empty : viewValue;
                    }
                    // GetViewInfo() returns null when no view is visible, so at least one visible
                    // view must be registered; otherwise this call fails with the wrapped
                    // exception.
                    this.SetControlValue(this._dataModel.GetViewInfo().ViewName, viewValue);
                }
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        /// <summary>
        /// Writes this control's state as a "c" element under controlInfoNode, replacing any
        /// earlier element with the same "n" name. A full render adds the control type, data type,
        /// precision and an "ld" item list, and any render that gets far enough adds the current
        /// value as "v" when the model is renderable.
        /// </summary>
        public void RenderAsXML(RenderType renderType, XmlNode controlInfoNode)
        {
            string message = string.Empty;
            try
            {
                message = string.Format("RenderAsXML(renderType={0})", renderType);
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                // The pending request is consumed before anything is written, so even a call that
                // writes nothing leaves RenderTypeAs at renderNone.
                this._renderType = RenderType.renderNone;
                // A modified render is written only when the control is both initializable and
                // re-renderable; any other render type always goes ahead. For example,
                // renderModified with ReRenderable false writes nothing.
                if ((renderType != RenderType.renderModified) || (this._dataModel.Initializable && this._dataModel.ReRenderable))
                {
                    ViewInfo viewInfo = this._dataModel.GetViewInfo();
                    // Without a visible view there is nothing to render and the node is left
                    // unchanged.
                    if (viewInfo != null)
                    {
                        XmlDocument ownerDocument = controlInfoNode.OwnerDocument;
                        // Matching on the "n" attribute makes a re-render replace the control's
                        // element instead of adding a second one.
                        XmlNode existingNode = controlInfoNode.SelectSingleNode("c[@n=\"" + this._controlName + "\"]");
                        if (existingNode != null)
                        {
                            controlInfoNode.RemoveChild(existingNode);
                        }
                        XmlElement element = ownerDocument.CreateElement("c");
                        controlInfoNode.AppendChild(element);
                        element.SetAttribute("n", this._controlName);
                        // Control properties are placed on the element first, and renderType is
                        // passed so the property set decides which ones to include.
                        this._dataModel.AddControlPropertiesToXml(element, renderType);
                        if (renderType == RenderType.renderFull)
                        {
                            element.SetAttribute("ct", this._controlType);
                            // For a non-initializable control, a full render stops after the type:
                            // no data type, precision, item list or value attribute is written.
                            if (!this._dataModel.Initializable)
                            {
                                return;
                            }
                            XmlElement element2;
                            element.SetAttribute("dt", viewInfo.DataType);
                            element.SetAttribute("prec", viewInfo.PrecisionValue);
                            // The "ld" element is added even when ListData is null, so a full
                            // render always carries an item list, possibly empty. For example,
                            // items A and B give <ld><r v="A"/><r v="B"/></ld>.
                            XmlElement newElement = ownerDocument.CreateElement("ld");
                            element.AppendChild(newElement);
                            if (viewInfo.ListData != null)
                            {
                                foreach (ViewData data in viewInfo.ListData)
                                {
                                    element2 = ownerDocument.CreateElement("r");
                                    newElement.AppendChild(element2);
                                    element2.SetAttribute("v", data.Value);
                                }
                            }
                        }
                        // The visible view's current value is written for every render type that
                        // reaches this point, provided the model is renderable.
                        if (this._dataModel.Renderable)
                        {
                            element.SetAttribute("v", this.GetControlValue(viewInfo.ViewName));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        /// <summary>
        /// Renders with the pending RenderTypeAs request and does nothing when none is pending; the
        /// called overload then resets the request to renderNone.
        /// </summary>
        public void RenderAsXML(XmlNode controlInfoNode)
        {
            string message = string.Empty;
            try
            {
                message = "RenderAsXML()";
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                if (this.RenderTypeAs != RenderType.renderNone)
                {
                    this.RenderAsXML(this.RenderTypeAs, controlInfoNode);
                }
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        /// <summary>
        /// Registers or overwrites the view in the model and then links it, so the view exists
        /// before SynchronizeLinkedView runs.
        /// </summary>
        public void AddView(string viewName, bool visible, string dataType, string helpView, string precisionValue)
        {
            string message = string.Empty;
            try
            {
                message = string.Format("AddView(viewName={0}, visible={1}, dataType={2}, helpView={3}, precisionValue={4})", new object[] { viewName, visible, dataType, helpView, precisionValue });
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                this._dataModel.AddViewInfo(viewName, visible, dataType, helpView, precisionValue);
                this._dataModel.SynchronizeLinkedView(viewName);
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        public string GetDataType(string viewName)
        {
            string message = string.Empty;
            try
            {
                message = string.Format("GetDataType(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                return this._dataModel.GetDataType(viewName);
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        public string GetPrecision(string viewName)
        {
            string message = string.Empty;
            try
            {
                message = string.Format("GetPrecision(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, this._traceCategory, message);
                return this._dataModel.GetPrecision(viewName);
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        /// <summary>
        /// Sets the name used for rendering and tracing. The type string is set only for
        /// ControlType.RSCombo; for any other type _controlType keeps its previous value, which is
        /// null if it was never set.
        /// </summary>
        public void SetIdentity(string name, ControlType controlType)
        {
            string message = string.Empty;
            try
            {
                // The trace category is changed first so that this call's own trace line already
                // shows the new name.
                this._traceCategory = string.Format("Combo({0})", name);
                message = string.Format("SetIdentity(name={0}, ControlType={1})", name, controlType);
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                this._controlName = name;
                if (controlType == ControlType.RSCombo)
                {
                    this._controlType = "RSCombo";
                }
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        /// <summary>
        /// Stores value for viewName in the single row a combo holds, through the three-argument
        /// overload.
        /// </summary>
        public void SetControlValue(string viewName, string value)
        {
            string message = string.Empty;
            try
            {
                message = string.Format("SetControlValue(viewName={0}, value={1})", viewName, value);
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                this.SetControlValue(viewName, value, 0L);
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        public void SetControlValue(string viewName, string value, long instance)
        {
            string message = string.Empty;
            try
            {
                message = string.Format("SetControlValue(viewName={0}, value={1}, instance={2})", viewName, value, instance);
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                // Writes to row instance 0, the one row a combo holds, which is why
                // GetNumInstances reports 1.
                this._dataModel.SetViewData(0L, viewName, value);
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        public string GetControlValue(string viewName)
        {
            string message = string.Empty;
            try
            {
                message = string.Format("GetControlValue(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                return this.GetControlValue(viewName, 0L);
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        public string GetControlValue(string viewName, long instance)
        {
            string message = string.Empty;
            try
            {
                message = string.Format("GetControlValue(viewName={0}, instance={1})", viewName, instance);
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                // Reads row instance 0, the same row that SetControlValue writes.
                return this._dataModel.GetViewData(0L, viewName);
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        /// <summary>
        /// Calls the model's ClearData and then its ClearListData; ClearAll runs this first and
        /// then clears further.
        /// </summary>
        public void Clear()
        {
            string message = string.Empty;
            try
            {
                message = "Clear()";
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                this._dataModel.ClearData();
                this._dataModel.ClearListData();
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        /// <summary>
        /// Runs Clear first and then the model's ClearAll; in CDataModel, ClearAll clears each
        /// registered ViewInfo in place.
        /// </summary>
        public void ClearAll()
        {
            string message = string.Empty;
            try
            {
                message = "ClearAll()";
                TraceLogger.Write(TraceLogger.ILMLSwitch, this._traceCategory, message);
                this.Clear();
                this._dataModel.ClearAll();
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        /// <summary>
        /// Always reports one instance, matching the row instance 0 used by the value methods.
        /// </summary>
        public long GetNumInstances()
        {
            string message = string.Empty;
            try
            {
                message = "GetNumInstances()";
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                return 1L;
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        public string GetControlName()
        {
            return this._controlName;
        }

        /// <summary>
        /// Hands the item to the model's SetListData, keyed by viewName and instance.
        /// </summary>
        public void AddListItem(string viewName, long instance, string value)
        {
            string message = string.Empty;
            try
            {
                message = string.Format("AddListItem(viewName={0}, instance={1}, value={2})", viewName, instance, value);
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                this._dataModel.SetListData(viewName, instance, value);
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        /// <summary>
        /// Reads back an item stored by AddListItem for the same viewName and instance.
        /// </summary>
        public string GetListItemValue(string viewName, long instance)
        {
            string message = string.Empty;
            try
            {
                message = string.Format("GetListItemValue(viewName={0}, instance={1})", viewName, instance);
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                return this._dataModel.GetListData(viewName, instance);
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        /// <summary>
        /// Asks the model how many list items viewName holds.
        /// </summary>
        public long GetNumberOfListItems(string viewName)
        {
            string message = string.Empty;
            try
            {
                message = string.Format("GetListItemValue(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILComboSwitch, this._traceCategory, message);
                return this._dataModel.GetNumberOfListData(viewName);
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", message, exception.Message), exception);
            }
        }

        public void SynchronizeViews(string sRefViewName)
        {
        }

        /// <summary>
        /// Drops the reference to the data model; any later call that uses the model fails, and the
        /// wrapping methods rethrow that failure with their prefixed message.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._dataModel = null;
            }
        }
    }
}
