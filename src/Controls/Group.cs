/*
 * Keeps one value per view for a group control in a CMultiValuedDataModel, always at instance 0,
 * and moves it between the model and an XML document. UpdateControlData reads the posted "v"
 * attribute into the model. RenderAsXML writes a "c" element carrying the name, the properties,
 * the type on init renders, and the value. SetIdentity(name, controlType) must run first, since it
 * supplies the name used in the element and in every trace entry. A render request is queued
 * through RenderTypeAs and consumed by RenderAsXML(XmlNode), which clears it again. Most public
 * methods rethrow failures with their own call description prefixed to the message, so nested
 * calls build a chain of descriptions.
 */
using System;
using System.Xml;

using Norvano.VW.RT.Web.Core;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.Controls.Data;


namespace Norvano.VW.RT.Web.Controls
{
    /// <summary>
    /// Session Wizard Module controls
    /// </summary>
    [Serializable()]
    public sealed class Group : IMultiValuedControl
    {
        #region Private member variables
        /// <summary>
        /// Null until SetIdentity(name, controlType) assigns it; written as the "n" attribute and
        /// used in the XPath that finds the element from an earlier render.
        /// </summary>
        private string _controlName;
        /// <summary>
        /// Assigned only when SetIdentity receives ControlType.RSGroup; written as the "ct"
        /// attribute on init renders.
        /// </summary>
        private string _controlType;
        
        /// <summary>
        /// Prefix for every trace entry; SetIdentity replaces it with one that carries the control
        /// name.
        /// </summary>
        private string _traceCategory = string.Empty;
        /// <summary>
        /// Holds the context values, view definitions, stored values, list data and the
        /// Updatable/Renderable/Initializable/ReRenderable flags consulted below; Dispose sets it
        /// to null.
        /// </summary>
        private CMultiValuedDataModel _dataModel = new CMultiValuedDataModel();
        /// <summary>
        /// Pending render request; renderNone means RenderAsXML(XmlNode) has nothing to do.
        /// </summary>
        private RenderType _renderType = RenderType.renderNone;
        #endregion
 
        /// CONSTRUCTORS

        public Group()
        {
            // _controlName is still null here, so the category reads "Group()" until SetIdentity
            // replaces it.
            _traceCategory = string.Format("Group({0})", _controlName);
        }

        #region IContext Members

        public object GetContextValue(string contextName)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("GetContextValue(contextName={0})", contextName);
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                return _dataModel.ContextData[contextName];
            }
            catch(Exception ex)
            {
                // The inner exception is kept and its message is prefixed, e.g. a lookup of "abc"
                // failing with "boom" becomes "GetContextValue(contextName=abc)-boom".
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        public void SetContextValue(string contextName, object contextValue)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("SetContextValue(contextName={0}, contextValue={1})", contextName, contextValue);
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                _dataModel.ContextData[contextName] = contextValue;
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        #endregion

        #region ILayoutControl Members
        public RenderType RenderTypeAs
        { 
            get 
            {
                return _renderType; 
            }

            set
            {
                // Logged before the guard, so requests that end up ignored still appear in the
                // trace.
                TraceLogger.WriteInfo(TraceLogger.ILGroupSwitch, _traceCategory, string.Format("Setting Render Type \"{0}\" over \"{1}\"", value, _renderType));
                
                // Once an init render is pending, later requests are dropped so it cannot be
                // downgraded; only RenderAsXML clears it, by writing renderNone to the field
                // directly. Example: set renderInit, then renderModified, and the value stays
                // renderInit; after a render, setting renderModified takes effect.
                if (_renderType == RenderType.renderInit ) 
                    return;

                _renderType = value;
            }
        }

        public void SetControlProperty(PropertySetter setterType, PropertyNames propertyName, string value)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("SetControlProperty(setterType={0}, propertyName={1}, value={2})", setterType, propertyName, value);
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                // Only the model is changed here; this call does not queue a render request.
                _dataModel.SetControlProperty(setterType, propertyName, value);
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        public void SetIdentity(string name)
        {
            string __functionName = string.Empty;
        }

        public void UpdateControlData(XmlNode controlNode)
        {
            string __functionName = string.Empty;
            string __valueReceived = string.Empty;
            try
            {
                __functionName = "UpdateControlData()";
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                //No need to update if the form is not updatable..................
                if (!_dataModel.Updatable)
                    return;

                // When the node has no "v" attribute the value stays empty and is still stored, so
                // a missing value replaces the stored one with an empty string instead of leaving
                // it unchanged.
                if (controlNode.Attributes["v"] != null)
                {
                    __valueReceived = controlNode.Attributes["v"].Value;
                    // The value is stored under the view returned by GetViewInfo; if that returns
                    // null, reading ViewName throws and the catch below wraps the error.
                    __valueReceived = string.IsNullOrEmpty(__valueReceived) ? string.Empty : __valueReceived;
                }

                //instance is always 0L for group control
                SetControlValue(_dataModel.GetViewInfo().ViewName, __valueReceived);
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        public void RenderAsXML(RenderType renderType, XmlNode controlInfoNode)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("RenderAsXML(renderType={0})", renderType);
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                //reinitialize the rendertype to none...
                this._renderType = RenderType.renderNone;
				// A modified render is skipped when the model is not initializable or not
				// re-renderable; because the pending request was already reset to renderNone
				// above, RenderAsXML(XmlNode) will not retry it.
				if(renderType == RenderType.renderModified)
                {
					if(!_dataModel.Initializable || !_dataModel.ReRenderable)
					  return;
				}

                // Without view info there is no value to read, so nothing is written, not even the
                // control element.
                ViewInfo __viewInfo = _dataModel.GetViewInfo();
                if (__viewInfo == null)
                    return;

                // New elements must be created by the parent's owner document before they can be
                // appended to it.
                XmlDocument __xmlDocument = controlInfoNode.OwnerDocument;

                //Clean this controls's element (if exisit) from the parent node...
                XmlNode __xmlNode = controlInfoNode.SelectSingleNode("c[@n=\"" + _controlName + "\"]");
                // Removing the earlier element keeps at most one element per render for this
                // control; the new one lands at the end of the parent's children. SelectSingleNode
                // finds only the first match.
                if (__xmlNode != null)
                    controlInfoNode.RemoveChild(__xmlNode);

                XmlElement __xmlElement = __xmlDocument.CreateElement("c");
                controlInfoNode.AppendChild(__xmlElement);

                //Set Control name..
                __xmlElement.SetAttribute("n", _controlName);

                // Properties are written before the init and Renderable checks, so they appear
                // even when an early return leaves out the type or the value.
                _dataModel.AddControlPropertiesToXml(__xmlElement, renderType);

                if (renderType == RenderType.renderInit)
                {
                    __xmlElement.SetAttribute("ct", _controlType); //Set control type only when render type is init..

                    // Example: an init render with Initializable false leaves an element with n,
                    // the properties and ct, but no ht and no v.
                    if (!_dataModel.Initializable)
                        return;

                    __xmlElement.SetAttribute("ht", string.Empty);
                }

                // When not renderable the element keeps n, the properties and, on init, ct and ht,
                // but gets no "v" attribute.
                if (!_dataModel.Renderable)
                    return;

                // render value
                __xmlElement.SetAttribute("v", GetControlValue(__viewInfo.ViewName));

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }
        
        /// <summary>
        /// Consumes the pending request; the overload it calls resets the field to renderNone, so a
        /// second call without a new request does nothing.
        /// </summary>
        public void RenderAsXML(XmlNode controlInfoNode)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = "RenderAsXML()";
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                //No need to render if the render type is none...
                if (this.RenderTypeAs == RenderType.renderNone)
                    return;

                RenderAsXML(this.RenderTypeAs, controlInfoNode);
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        /// <summary>
        /// The view is registered before SynchronizeLinkedView runs, so the synchronization can
        /// find it in the model.
        /// </summary>
        public void AddView(string viewName, bool visible, string dataType, string helpView, string precisionValue)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("AddView(viewName={0}, visible={1}, dataType={2}, helpView={3}, precisionValue={4})", viewName, visible, dataType, helpView, precisionValue);
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                //Add view info to the data model.. 
                _dataModel.AddViewInfo(viewName, visible, dataType, helpView, precisionValue);
                _dataModel.SynchronizeLinkedView(viewName);
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        public string GetDataType(string viewName)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("GetDataType(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                return _dataModel.GetDataType(viewName);
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        public string GetPrecision(string viewName)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("GetPrecision(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, __functionName);

                return _dataModel.GetPrecision(viewName);
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }
        #endregion


        #region IControl Members
        /// <summary>
        /// The trace category is renamed first, so this call's own trace entry already carries the
        /// new name. For any control type other than RSGroup, _controlType keeps its previous
        /// value, which is null on a fresh instance.
        /// </summary>
        public void SetIdentity(string name, ControlType controlType)
        {
            string __functionName = string.Empty;
            try
            {
                _traceCategory = string.Format("Group({0})", name);

                __functionName = string.Format("SetIdentity(name={0}, ControlType={1})", name, controlType);
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                _controlName = name;

                if (controlType == ControlType.RSGroup)
                    _controlType = "RSGroup";
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        public void SetControlValue(string viewName, string value)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("SetControlValue(viewName={0}, value={1})", viewName, value);
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                // Failures chain both descriptions, e.g. "SetControlValue(viewName=A,
                // value=B)-SetControlValue(viewName=A, value=B, instance=0)-inner message".
                SetControlValue(viewName, value, 0L);
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        /// <summary>
        /// The instance argument reaches only the trace; the value is always stored at instance 0,
        /// so a call with instance 3 overwrites the same slot as a call with 0.
        /// </summary>
        public void SetControlValue(string viewName, string value, long instance)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("SetControlValue(viewName={0}, value={1}, instance={2})", viewName, value, instance);
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                //Group control does not support multiple instances, therefore, instance is 0L
                //Group control does not hold burst, hence the viewName should not be prepended with instance and burst info
                _dataModel.SetViewData(0L, viewName, value);
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        public string GetControlValue(string viewName)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("GetControlValue(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                return GetControlValue(viewName, 0L);
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        /// <summary>
        /// Like the setter, the instance argument is ignored and slot 0 is read, so this returns
        /// the value last stored for the view.
        /// </summary>
        public string GetControlValue(string viewName, long instance)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("GetControlValue(viewName={0}, instance={1})", viewName, instance);
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                //Group control is not a MultiValued control, hence no MulitQuery has been generated by the Engine Server when they contain a GroupControl. 
                //Relevent QueryControlData has been removed for GroupControl by EngineServer. Hence, the group control has to refere for last saved value.
                return _dataModel.GetViewData(0L, viewName); 
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        /// <summary>
        /// Clears only the model's data; ClearAll below also calls the model's ClearAll.
        /// </summary>
        public void Clear()
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = "Clear()";
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                _dataModel.ClearData();
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        public void ClearAll()
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = "ClearAll()";
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, __functionName);

                // Clear runs first, so ClearAll clears the model's data and then calls the model's
                // ClearAll.
                Clear();
                _dataModel.ClearAll();
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        public long GetNumInstances()
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = "GetNumInstances()";
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                // Always one, whatever the model holds, which matches storing everything at
                // instance 0.
                return 1L; //Group control does not support multiple instances...  
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        public string GetControlName()
        {
            // Returns without tracing; null before SetIdentity has run.
            return _controlName;
        }

        #endregion

/*********************************************************/
/*             Group control does not support List Data  */
/* Therefore, following methods are meaningless.         */
/* Kept for method signature consistency                 */
/*********************************************************/


        public void AddListItem(string viewName, long instance, string value)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("AddListItem(viewName={0}, instance={1}, value={2})", viewName, instance, value);
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                // Unlike SetControlValue, the list methods pass the caller's instance to the model
                // unchanged.
                _dataModel.SetListData(viewName, instance, value);
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        public string GetListItemValue(string viewName, long instance)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("GetListItemValue(viewName={0}, instance={1})", viewName, instance);
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                return _dataModel.GetListData(viewName, instance);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        public long GetNumberOfListItems(string viewName)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("GetListItemValue(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, __functionName);

                return _dataModel.GetNumberOfListData(viewName);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", __functionName, ex.Message), ex);
            }
        }

        #region Biolerplate interface methods to control synchronizing..

        public void SynchronizeViews(string sRefViewName)
        {
		}	

        #endregion
        #region IDisposable Members
        public void Dispose()
        {
            // After this the data model reference is null, so any member that reaches _dataModel
            // throws a NullReferenceException, which those methods wrap in their usual way.
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(_dataModel != null)
                {
                    _dataModel = null; 
                }
            }
        }
        #endregion
    }
}
