/*
 * Holds a single-instance slider's values in a multi-valued data model and writes the slider into
 * an XML control tree. Callers set identity and views first, then feed values through
 * SetControlValue, UpdateControlData or list items. They request a render through RenderTypeAs and
 * then call RenderAsXML, which consumes that request. A full render writes the control type,
 * min/max range, step and range entries, while a modified render writes only properties and the
 * current start/end values. Each public method with a try/catch logs a trace line and rethrows
 * failures as a new Exception whose message begins with the call and its arguments, keeping the
 * original as the inner exception.
 */
using System;
using System.Xml;

namespace Norvano.VW.RT.Web.Controls {
    /// <summary>
    /// Both instance overloads of SetControlValue and GetControlValue ignore the instance and use
    /// slot 0, and GetNumInstances reports 1, so the control holds one value per view.
    /// </summary>
    [Serializable()]
    public sealed class Slider : IMultiValuedControl {

        #region Fields

        #region Properties

        /// <summary>
        /// Stays null until SetIdentity(name, controlType) sets it. It becomes the "n" attribute
        /// and the key used to find this control's previous node when rendering.
        /// </summary>
        private string _controlName;
        /// <summary>
        /// Each range getter re-reads its view on every call. If the stored text is missing or not
        /// an integer, int.TryParse writes 0 to the out variable, so the getter returns 0 rather
        /// than -1. For example, a stored "abc" yields 0 and "25" yields 25.
        /// </summary>
        public int MinValue {
            get {
                int minValue = -1;
                int.TryParse(_dataModel.GetViewData("minvalue"), out minValue);
                return minValue;
            }
        }        
        public int MaxValue {
            get {
                int maxValue = -1;
                int.TryParse(_dataModel.GetViewData("maxvalue"), out maxValue);
                return maxValue;
            }            
        }
        public int StartValue {
            get {
                int startValue = -1;
                int.TryParse(_dataModel.GetViewData("startvalue"), out startValue);
                return startValue;
            }            
        }

        public int EndValue {
            get {
                int endValue = -1;
                int.TryParse(_dataModel.GetViewData("endvalue"), out endValue);
                return endValue;
            }
        }        

        public int StepValue {
            get {
                int stepValue = -1;
                int.TryParse(_dataModel.GetViewData("stepvalue"), out stepValue);
                return stepValue;
            }
        }

        /// <summary>
        /// Written as the "ct" attribute on a full render, and assigned only when SetIdentity
        /// receives RSSlider.
        /// </summary>
        private string _controlType;

        #endregion

        private string _traceCategory = string.Empty;
        /// <summary>
        /// Owns every view value, list, context entry and the Updatable, Initializable,
        /// ReRenderable and Renderable flags this class reads. Dispose sets it to null.
        /// </summary>
        private Norvano.VW.RT.Web.Controls.Data.CMultiValuedDataModel _dataModel = new Norvano.VW.RT.Web.Controls.Data.CMultiValuedDataModel();
        /// <summary>
        /// Holds the pending render request set through RenderTypeAs. RenderAsXML resets it to
        /// renderNone whenever it runs.
        /// </summary>
        private Norvano.VW.RT.Web.Core.RenderType _renderType = Norvano.VW.RT.Web.Core.RenderType.renderNone;

        #endregion

        #region CTOR/DTOR
        public Slider() {
            // _controlName is still null here, so the trace category reads "Slider()" until
            // SetIdentity(name, controlType) rebuilds it with the real name.
            _traceCategory = string.Format("Slider({0})", _controlName);
        }
        #endregion

        #region Slider Methods

        public object GetContextValue(string contextName) {
            string funcDetail = string.Empty;
            try {
                funcDetail = string.Format("GetContextValue(contextName={0})", contextName);

                Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

                // Reads straight from the model's ContextData indexer, and any exception it throws
                // comes back wrapped with this call's details.
                return _dataModel.ContextData[contextName];

            } catch (Exception ex) {
                throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
            }
        }

        public void SetContextValue(string contextName, object contextValue) {
            string funcDetail = string.Empty;
            try {
                funcDetail = string.Format("SetContextValue(contextName={0}, contextValue={1})", contextName, contextValue);

                Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

                _dataModel.ContextData[contextName] = contextValue;

            } catch (Exception ex) {
                throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
            }
        }

        public Norvano.VW.RT.Web.Core.RenderType RenderTypeAs {
            get {
                return _renderType;
            }
            set {
                Web.Logger.TraceLogger.WriteInfo(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, string.Format("Setting Render Type \"{0}\" over \"{1}\"", value, this._renderType));

                // Once a full render is pending, later requests are dropped, so setting
                // renderModified after renderFull still yields a full render. Only RenderAsXML
                // clears it back to renderNone. The log line above is written even when the new
                // value is dropped.
                if (this._renderType == Core.RenderType.renderFull) {
                    return;
                }

                _renderType = value;
            }
        }

        public void SetControlProperty(PropertySetter setterType, PropertyNames propertyName, string value) {
            string funcDetail = string.Empty;
            try {
                funcDetail = string.Format("SetControlProperty(setterType={0}, propertyName={1}, value={2})", setterType, propertyName, value);

                Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

                _dataModel.SetControlProperty(setterType, propertyName, value);
            } catch (Exception ex) {
                throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
            }
        }

        public void SetIdentity(string name) {
            string funcDetail = string.Empty;
        }

        public void UpdateControlData(XmlNode controlNode) {
            string funcDetail = string.Empty;
            string attributeValue = string.Empty;
            try {
                funcDetail = "UpdateControlData()";
                Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

                // When the model is not Updatable, the posted XML is ignored and the stored start
                // and end values stay as they were.
                if (this._dataModel.Updatable == false)
                    return;

                // Reads "stav", the same name RenderAsXML writes the start value under. A missing
                // attribute leaves attributeValue empty, so startvalue is overwritten with an
                // empty string, which StartValue then reads as 0.
                if (controlNode.Attributes["stav"] != null) {
                    attributeValue = controlNode.Attributes["stav"].Value;
                    attributeValue = string.IsNullOrEmpty(attributeValue) ? string.Empty : attributeValue;
                }
                SetControlValue("startvalue", attributeValue);

                // Reset so that a missing "endv" attribute stores an empty end value instead of
                // repeating the start value just read.
                attributeValue = string.Empty;
                if (controlNode.Attributes["endv"] != null) {
                    attributeValue = controlNode.Attributes["endv"].Value;
                    attributeValue = string.IsNullOrEmpty(attributeValue) ? string.Empty : attributeValue;
                }
                SetControlValue("endvalue", attributeValue);

            } catch (Exception ex) {
                throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
            }
        }

        public void RenderAsXML(Core.RenderType renderType, XmlNode controlInfoNode) {
            string funcDetail = string.Empty;
            try {
                funcDetail = string.Format("RenderAsXML(renderType={0})", renderType);

                Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

                // The pending request is consumed before any early return, so a skipped modified
                // render is not retried by the next parameterless RenderAsXML call.
                _renderType = Core.RenderType.renderNone;

                // A modified render needs both Initializable and ReRenderable. If either is false,
                // nothing is written and any existing node for this control is left in place.
                if (renderType == Core.RenderType.renderModified) {
                    if (this._dataModel.Initializable == false || this._dataModel.ReRenderable == false)
                        return;
                }

                XmlDocument doc = controlInfoNode.OwnerDocument;

                // Removing the previous node and appending a fresh one replaces this control's
                // output instead of adding a second "c" element for it. The new node lands at the
                // end of controlInfoNode's children.
                XmlNode oldControlNode = controlInfoNode.SelectSingleNode("c[@n=\"" + _controlName + "\"]");
                if (oldControlNode != null) {
                    controlInfoNode.RemoveChild(oldControlNode);
                }

                XmlElement controlNode = doc.CreateElement("c");
                controlInfoNode.AppendChild(controlNode);

                controlNode.SetAttribute("n", _controlName);

                _dataModel.AddControlPropertiesToXml(controlNode, renderType);

                // Only a full render writes the static part: the control type, then, if
                // Initializable, the range and its entries. When Initializable is false the method
                // returns here, so neither the range nor the start and end values are written.
                if (renderType == Core.RenderType.renderFull) {
                    controlNode.SetAttribute("ct", _controlType);

                    if( this._dataModel.Initializable == false){
                        return;
                    }
                        // Min and max go on a child "rd" element while the step goes on the
                        // control node itself. Each comes from the getters above, so a missing
                        // value renders as "0".
                        XmlElement rangeNode = doc.CreateElement("rd");
                        controlNode.AppendChild(rangeNode);
                        rangeNode.SetAttribute("minv", MinValue.ToString());
                        rangeNode.SetAttribute("maxv", MaxValue.ToString());
                        controlNode.SetAttribute("stpv", StepValue.ToString());

                        long iSliderRangeValues = 0;
                        // The count comes from rangelabels alone. For each 1-based position, an
                        // "r" child gets the entries at that same position in rangelabels,
                        // rangevalues, rangetooltip and rangestep. For example, three labels give
                        // three "r" elements built from positions 1, 2 and 3.
                        if (_dataModel.IsViewExists("rangelabels")) {
                            XmlElement rngElement = null;
                            iSliderRangeValues = this.GetNumberOfListItems("rangelabels");
                            if (iSliderRangeValues > 0) {
                                for (int iCounter = 1; iCounter <= iSliderRangeValues; iCounter++) {
                                    rngElement = doc.CreateElement("r");
                                    rangeNode.AppendChild(rngElement);
                                    rngElement.SetAttribute("rla", _dataModel.GetListData("rangelabels", iCounter));
                                    rngElement.SetAttribute("rva", _dataModel.GetListData("rangevalues", iCounter));
                                    rngElement.SetAttribute("rtt", _dataModel.GetListData("rangetooltip", iCounter));
                                    rngElement.SetAttribute("rst", _dataModel.GetListData("rangestep", iCounter));
                                }
                            }
                        }

                        // FillRangeValues runs only when there is no rangelabels view or it has no
                        // items, so the label loop and this call never both apply.
                        if (!_dataModel.IsViewExists("rangelabels") || iSliderRangeValues < 1) {
                            this.FillRangeValues();
                        }
                    

                }

                // All dynamic part.
                if (this._dataModel.Renderable == false)
                    return;

                // Start and end values are written for both render kinds once the Renderable check
                // passes. They use the same "stav" and "endv" names that UpdateControlData reads
                // back.
                controlNode.SetAttribute("stav", StartValue.ToString());
                controlNode.SetAttribute("endv", EndValue.ToString());
            } catch (Exception ex) {
                throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
            }
        }

        public void RenderAsXML(XmlNode controlInfoNode) {
            string funcDetail = string.Empty;
            try {
                funcDetail = "RenderAsXML()";

                Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

                // With no pending request nothing is written. Otherwise the typed overload renders
                // it and resets the request, so a second call without a new RenderTypeAs set
                // writes nothing.
                if (RenderTypeAs == Core.RenderType.renderNone)
                    return;

                RenderAsXML(RenderTypeAs, controlInfoNode);
            } catch (Exception ex) {
                throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
            }
        }

        public void AddView(string viewName, bool visible, string dataType, string helpView, string precisionValue) {
            string funcDetail = string.Empty;
            try {
                funcDetail = string.Format("AddView(viewName={0}, visible={1}, dataType={2}, helpView={3}, precisionValue={4})", viewName,
                    visible, dataType, helpView, precisionValue);

                Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

                _dataModel.AddViewInfo(viewName, visible, dataType, helpView, precisionValue);

                _dataModel.SynchronizeLinkedView(viewName);

            } catch (Exception ex) {
                throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
            }
        }

		public string GetDataType(string viewName) {
			string funcDetail = string.Empty;
			try {
				funcDetail = string.Format("GetDataType(viewName={0})", viewName);

				Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

				return _dataModel.GetDataType(viewName);
			} catch (Exception ex) {
				throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
			}
		}

		public string GetPrecision(string viewName) {
			string funcDetail = string.Empty;
			try {
				funcDetail = string.Format("GetPrecision(viewName={0})", viewName);

				Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILCheckSwitch, _traceCategory, funcDetail);

				return _dataModel.GetPrecision(viewName);
			} catch (Exception ex) {
				throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
			}
		}

        public void SetIdentity(string name, ControlType controlType) {
            string funcDetail = string.Empty;
            try {
                // The trace category is rebuilt before logging, so this call's own trace line
                // already carries the new name.
                _traceCategory = string.Format("Slider({0})", name);
                funcDetail = string.Format("SetIdentity(name={0}, ControlType={1})", name, controlType);

                Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

                this._controlName = name;

                // Only RSSlider adds the default views and sets _controlType. Any other type keeps
                // the name but leaves _controlType unset.
                if (controlType == Controls.ControlType.RSSlider) {
                    AddDefaultSliderViews();
                    _controlType = "RSSlider";
                }
            } catch (Exception ex) {
                throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
            }
        }

		public void SetControlValue(string viewName, string value) {
			string funcDetail = string.Empty;
			try {
				funcDetail = string.Format("SetControlValue(viewName={0}, value={1})", viewName, value);

				Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

				// Delegates with instance 0, though the three-argument overload writes slot 0
				// whatever instance it gets.
				this.SetControlValue(viewName, value, 0);

			} catch (Exception ex) {
				throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
			}
		}

		public void SetControlValue(string viewName, string value, long instance) {
			string funcDetail = string.Empty;
			try {
				funcDetail = string.Format("SetControlValue(viewName={0}, value={1}, instance={2})", viewName, value, instance);

				Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);


				// The instance argument is only logged, and the value always lands in slot 0 of
				// the view.
				_dataModel.SetViewData(0, viewName, value);

			} catch (Exception ex) {
				throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
			}
		}

        public string GetControlValue(string viewName) {
            string funcDetail = string.Empty;
            try {
                funcDetail = string.Format("GetControlValue(viewName={0})", viewName);

                Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

                return GetControlValue(viewName, 0);
            } catch (Exception ex) {
                throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
            }
        }

        public string GetControlValue(string viewName, long instance) {
            string funcDetail = string.Empty;
            try {
                funcDetail = string.Format("GetControlValue(viewName={0}, instance={1})", viewName, instance);

                Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

                // Reads slot 0 regardless of instance, matching SetControlValue and
                // GetNumInstances.
                return this._dataModel.GetViewData(0, viewName);

            } catch (Exception ex) {
                throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
            }
        }

        public void Clear() {
            string funcDetail = string.Empty;
            try {
                funcDetail = "Clear()";

                Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

                // Clears both value data and list data, so range labels must be added again before
                // the next full render, or FillRangeValues is used instead.
                this._dataModel.ClearData();
                this._dataModel.ClearListData();

            } catch (Exception ex) {
                throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
            }
        }

        public void ClearAll() {
            string funcDetail = string.Empty;
            try {
                funcDetail = "ClearAll()";

                Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILMLSwitch, _traceCategory, funcDetail);

                // Clear runs first, then the model's own ClearAll. A failure inside Clear is
                // wrapped by Clear and again here, so its message carries both call prefixes.
                Clear();
				this._dataModel.ClearAll();

            } catch (Exception ex) {
                throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
            }
        }

        public long GetNumInstances() {
            string funcDetail = string.Empty;
            try {
                funcDetail = "GetNumInstances()";

                Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

                // Fixed at 1 because values are kept only in slot 0.
                return 1;
            } catch (Exception ex) {
                throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
            }
        }

        public string GetControlName() {
            return this._controlName;
        }

        public void AddListItem(string viewName, long instance, string value) {
            string funcDetail = string.Empty;
            try {
                funcDetail = string.Format("AddListItem(viewName={0}, instance={1}, value={2})", viewName, instance, value);

                Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

                // The instance is the list position. RenderAsXML reads range lists at positions 1
                // to the rangelabels count, so only entries in that span are rendered.
                _dataModel.SetListData(viewName, instance, value);
            } catch (Exception ex) {
                throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
            }
        }

        public string GetListItemValue(string viewName, long instance) {
            string funcDetail = string.Empty;
            try {
                funcDetail = string.Format("GetListItemValue(viewName={0}, instance={1})", viewName, instance);

                Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

                return _dataModel.GetListData(viewName, instance);
            } catch (Exception ex) {
                throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
            }
        }

        public long GetNumberOfListItems(string viewName) {
            string funcDetail = string.Empty;
            try {
                funcDetail = string.Format("GetListItemValue(viewName={0})", viewName);

                Web.Logger.TraceLogger.Write(Web.Logger.TraceLogger.ILSliderSwitch, _traceCategory, funcDetail);

                // RenderAsXML uses this count for rangelabels as the upper bound of its 1-based
                // loop.
                return _dataModel.GetNumberOfListData(viewName);
            } catch (Exception ex) {
                throw new Exception(string.Format("{0}-{1}", funcDetail, ex.Message), ex);
            }
        }

        public void SynchronizeViews(string sRefViewName) {
        }

        #endregion

        #region Control Specific Functions

        private void AddDefaultSliderViews() {
        }

        private void FillRangeValues() {
        }

        #endregion

        #region IDisposable Members
        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Releases the data model reference. Afterwards any member that touches _dataModel fails
        /// with a NullReferenceException, rethrown wrapped where a try/catch exists. A second
        /// Dispose passes the null check and changes nothing.
        /// </summary>
        private void Dispose(bool disposing) {
            if (disposing) {
                if (_dataModel != null){
                    _dataModel = null;
                }
            }
        }
        #endregion
    }
}
