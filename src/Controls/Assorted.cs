/*
 * Keeps a single-row, multi-view web control's views, values, list items, context entries and
 * properties in one CMultiViewedDataModel and writes them to XML for the client. A caller sets the
 * identity, adds views and column settings, fills values, and then requests a render through
 * RenderTypeAs. RenderAsXML(XmlNode) turns that pending request into a full or partial "c" element
 * and clears it. Client postbacks come back through UpdateControlData, which writes the posted
 * value into the data model. Most members trace their call and rewrap any exception with their own
 * call text, keeping the original as the inner exception.
 */
using System;
using System.Xml;

using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.Controls.Data;
using Norvano.VW.RT.Web.Core;

namespace Norvano.VW.RT.Web.Controls
{
	/// <summary>
	/// A class that is the functional layer implementation of RT Controls
	/// This class inherits from IControl which defines a minimal web based
	/// control interface that RT can work with.
	/// </summary>
	public sealed class Assorted : IMultiViewedControl, IMultiValuedControl,IControl,Core.IContext, IDisposable
	{
		/// <summary>
		/// Holds all of the control's data. Dispose sets it to null, and after that any member that
		/// reaches it fails.
		/// </summary>
		private CMultiViewedDataModel _dataModel = new CMultiViewedDataModel();
		/// <summary>
		/// Written as the "n" attribute of the rendered "c" element, and used to find an earlier
		/// rendering of this control to replace. It is set by SetIdentity(name, controlType).
		/// </summary>
		private string _controlName;
		/// <summary>
		/// Emitted as "ct" on an initial render. It is set only when SetIdentity receives
		/// ControlType.RSAssorted and stays unset otherwise.
		/// </summary>
		private string _controlType;
		private string _traceCategory = string.Empty;
		/// <summary>
		/// The pending render request. RenderTypeAs sets it, RenderAsXML(XmlNode) reads it, and the
		/// two-argument RenderAsXML resets it to renderNone, so one rendering uses up a request.
		/// </summary>
		private RenderType _renderType = RenderType.renderNone;
		/// <summary>
		/// Simple Constructor.
		/// </summary>
		public Assorted()
		{
			// _controlName is still null here, so the category reads "Assorted()" until
			// SetIdentity(name, controlType) rebuilds it with the real name.
			_traceCategory = string.Format("Assorted({0})", _controlName);
		}

		#region IContext
		public object GetContextValue(string contextName)
		{
			string operationName = string.Empty;
			try
			{
				operationName = string.Format("GetContextValue(contextName={0})", contextName);
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);
				return (_dataModel.ContextData[contextName]);
			}
			catch (Exception ex)
			{
				// Members below share this rewrapping. The message is the call text, a hyphen and
				// the inner message, e.g. "GetContextValue(contextName=Total)-<inner message>",
				// and the original exception is kept as InnerException.
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}
		public void SetContextValue(string contextName, object contextValue)
		{
			string operationName = string.Empty;
			try
			{
				operationName = string.Format("SetContextValue(contextName={0}, contextValue={1})", contextName,contextValue);
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);
				// RenderAsXML reads entries named "CCT_ON_STATE_VALUE_<view>" and
				// "CCT_<view>_PRECISION" from this store, so setting them here shapes the initial
				// render.
				_dataModel.ContextData[contextName] = contextValue;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}
		#endregion

		#region IControl Methods

		public RenderType RenderTypeAs
		{
			get
			{ return _renderType; }
			set
			{
				TraceLogger.WriteInfo(TraceLogger.ILGroupSwitch, _traceCategory,string.Format("Setting Render Type \"{0}\" over \"{1}\"", value,_renderType));
				// Once an initial render is pending it stays pending. A later request such as
				// renderModified is ignored, so it cannot downgrade the full rendering to a
				// partial one until RenderAsXML resets it.
				if (_renderType == RenderType.renderInitial)
				{
					return;
				}
				else
					_renderType = value;
			}
		}

		public void SetControlProperty(PropertySetter setterType, PropertyNames propertyName, string value)
		{
			string operationName = string.Empty;
			try
			{
				operationName = string.Format("SetControlProperty(setterType={0}, propertyName={1}, value={2})", setterType, propertyName, value);
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);

				_dataModel.SetControlProperty(setterType, propertyName, value);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}

		public void SetIdentity(string name)
		{
			string operationName = string.Empty;
		}

		public void UpdateControlData(XmlNode controlNode)
		{
			string operationName = string.Empty;
			string sValue = string.Empty;

			try
			{
				operationName = "UpdateControlData()";
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);

				// A data model that is not updatable ignores postbacks entirely and keeps its
				// current value.
				if (!_dataModel.Updatable)
				{
					return;
				}

				// Only the "v" attribute is read. If it is missing, sValue stays empty and the
				// call below still runs, so <c n="x"/> sets the value to "" while <c v="12"/>
				// stores "12".
				if (controlNode.Attributes["v"] != null)
				{
					sValue = controlNode.Attributes["v"].Value;
					sValue = string.IsNullOrEmpty(sValue) ? string.Empty : sValue;
				}
				// The target is whichever view the data model's GetViewInfo() without a name
				// returns. The value goes to row 0 through SetControlValue.
				this.SetControlValue(_dataModel.GetViewInfo().ViewName, sValue);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}

		public void RenderAsXML(RenderType renderType, XmlNode controlInfoNode)
		{
			string operationName = string.Empty;
			try
			{
				operationName = string.Format("RenderAsXML(renderType={0})", renderType);
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);
				// The pending request is cleared before any early return, so RenderAsXML(XmlNode)
				// will not render it again. A skipped modified render is dropped, not retried.
				_renderType = RenderType.renderNone;
				if (renderType == RenderType.renderModified)
				{
					// A partial render is written only when the data model is both initializable
					// and re-renderable. Otherwise the earlier "c" element for this control stays
					// in place untouched.
					if (!_dataModel.Initializable || !_dataModel.ReRenderable)
					{
						return;
					}
				}
				XmlDocument oOwnerDom = controlInfoNode.OwnerDocument;
				// Any existing "c" child with this name is removed and a new one appended. The
				// node keeps one element per control, but this control's element moves to the end
				// of the child list.
				XmlNode oControlDom = controlInfoNode.SelectSingleNode("c[@n=\"" + _controlName + "\"]");
				if (oControlDom != null)
				{
					controlInfoNode.RemoveChild(oControlDom);
				}
				XmlElement oControlNode = oOwnerDom.CreateElement("c");
				controlInfoNode.AppendChild(oControlNode);
				oControlNode.SetAttribute("n", _controlName);
				_dataModel.AddControlPropertiesToXml(oControlNode, renderType);
				XmlElement oItemNode = null;
				XmlElement oIdsNode = null;
				// Only a full render carries metadata: the control type, plus an md/vi block with
				// one vw element per visible view describing how the client builds that column.
				if (renderType == RenderType.renderInitial)
				{
					oControlNode.SetAttribute("ct", _controlType);
					XmlElement oMetableNode = null;
					oMetableNode = oOwnerDom.CreateElement("md");
					oControlNode.AppendChild(oMetableNode);
					XmlElement oViewsNode = null;
					oViewsNode = oOwnerDom.CreateElement("vi");
					oMetableNode.AppendChild(oViewsNode);
					XmlElement oViewNode = null;
					XmlElement oListDataNode = null;
					foreach (ViewInfo viewInfo in _dataModel.Views.Values)
					{
						if (viewInfo.Visible)
						{
							oViewNode = oOwnerDom.CreateElement("vw");
							oViewsNode.AppendChild(oViewNode);
							oViewNode.SetAttribute("n", viewInfo.ViewName);
							// Views whose columns are not initializable still get a vw element,
							// but it carries only the name.
							if (viewInfo.ColumnInitializable)
							{
								// listeditbox is sent as "editbox". Every other type is sent by
								// its enum name, e.g. combobox as "combobox".
								oViewNode.SetAttribute("vt", viewInfo.ColumnType == ViewType.listeditbox ? "editbox" : viewInfo.ColumnType.ToString());
								oViewNode.SetAttribute("dt", viewInfo.DataType);
								if (viewInfo.ColumnType == ViewType.combobox)
								{
									oListDataNode = oOwnerDom.CreateElement("ld");
									oViewNode.AppendChild(oListDataNode);
									// The default "v" is written only when list data exists. An
									// empty ld element is still emitted when ListData is null.
									if (viewInfo.ListData != null)
									{
										foreach (ViewData item in viewInfo.ListData)
										{
											oItemNode = oOwnerDom.CreateElement("r");
											oListDataNode.AppendChild(oItemNode);
											oItemNode.SetAttribute("v", item.Value);
										}
										oViewNode.SetAttribute("v", _dataModel.GetColumnDefault(viewInfo.ViewName));
									}
									// Numeric combo columns get "prec" only when the view's
									// PrecisionValue is not empty.
									if (viewInfo.DataType == "numeric" && !string.IsNullOrEmpty(_dataModel.GetViewInfo(viewInfo.ViewName).PrecisionValue))
									{
										oViewNode.SetAttribute("prec", _dataModel.GetViewInfo(viewInfo.ViewName).PrecisionValue);
									}
								}
								else if (viewInfo.ColumnType == ViewType.checkbox)
								{
									// The on-state value comes from the context entry
									// "CCT_ON_STATE_VALUE_<view>", e.g. "CCT_ON_STATE_VALUE_Paid"
									// for view Paid, and is cast directly to string.
									oViewNode.SetAttribute("osv", (string)_dataModel.ContextData["CCT_ON_STATE_VALUE_" + viewInfo.ViewName]);
									oViewNode.SetAttribute("v", _dataModel.GetColumnDefault(viewInfo.ViewName));
								}
                                //For Format properties
								else
								{
									// For every other column type, precision is taken from the
									// context entry "CCT_<view>_PRECISION" when it can be read. It
									// is stored back into the view info before being written.
									try
									{
										// Calling ToString on a null entry throws, which sends
										// control to the catch below.
										string _Precision = _dataModel.ContextData["CCT_" + viewInfo.ViewName + "_PRECISION"].ToString();
										if (_Precision != null)
										{
											_dataModel.GetViewInfo(viewInfo.ViewName).PrecisionValue = _Precision;
										}
										oViewNode.SetAttribute("prec", _dataModel.GetViewInfo(viewInfo.ViewName).PrecisionValue);
									}
									catch (Exception)
									{
										// If reading the context entry throws, the view's existing
										// PrecisionValue is written instead, so "prec" is emitted
										// either way.
										oViewNode.SetAttribute("prec", _dataModel.GetViewInfo(viewInfo.ViewName).PrecisionValue);
									}


								}
							}
						}
					}
				}
				// Both full and partial renders carry this value block: an id element with one vw
				// per qualifying view holding its current row-0 value.
				oIdsNode = oOwnerDom.CreateElement("id");
				oControlNode.AppendChild(oIdsNode);
				XmlElement oRecordNode = null;
				foreach (ViewInfo viewInfo in _dataModel.Views.Values)
				{
					// Views with ColumnType none never send values. none is also what
					// SetColumnProperties assigns for an empty type.
					if (viewInfo.Visible && viewInfo.ColumnType != ViewType.none)
					{
						// Together the two tests reduce to ColumnRenderable alone. For
						// renderModified the first passes and the second needs ColumnRenderable;
						// for any other type the first needs it and the second passes.
						if ((renderType == RenderType.renderModified) || (viewInfo.ColumnRenderable))
						{
							if ((renderType != RenderType.renderModified) || (viewInfo.ColumnRenderable))
							{
								oRecordNode = oOwnerDom.CreateElement("vw");
								oIdsNode.AppendChild(oRecordNode);
								oRecordNode.SetAttribute("n", viewInfo.ViewName);
								oRecordNode.SetAttribute("v", this.GetControlValue(viewInfo.ViewName));
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, e.Message), e);
			}
		}
        
		/// <summary>
		/// Renders a pending request, and does nothing when none is pending. The render type is the
		/// one stored through RenderTypeAs.
		/// </summary>
		public void RenderAsXML(XmlNode controlInfoNode)
		{
			string operationName = string.Empty;
			try
			{
				operationName = "RenderAsXML()";
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);
				if (this.RenderTypeAs == RenderType.renderNone)
				{
					return;
				}
				RenderAsXML(this.RenderTypeAs, controlInfoNode);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}
		#endregion

		#region IMultviewedControl Methods

		public void AddView(string viewName, bool visible, string dataType, string helpView, string precisionValue)
		{
			string operationName = string.Empty;
			try
			{
                operationName = string.Format("AddView(viewName={0}, visible={1}, dataType={2}, helpView={3}, precisionValue={4})", viewName, visible, dataType, helpView, precisionValue);
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);
                _dataModel.AddViewInfo(viewName, visible, dataType, helpView, precisionValue);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}

		public string GetDataType(string viewName)
		{
			string operationName = string.Empty;
			try
			{
				operationName = string.Format("GetDataType(viewName={0})", viewName);
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);
				return _dataModel.GetDataType(viewName);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}


        public string GetPrecision(string viewName)
        {
            string operationName = string.Empty;
            try
            {
                operationName = string.Format("GetPrecision(viewName={0})", viewName);
                // This call is traced under ILCheckSwitch rather than the group switch most
                // members use, so a different trace setting shows it.
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, operationName);
                return _dataModel.GetPrecision(viewName);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
            }
        }


		public void SetIdentity(string name, ControlType controlType)
		{
			string operationName = string.Empty;
			try
			{
				_traceCategory = string.Format("Assorted({0})", name);
				operationName = string.Format("SetIdentity(name={0}, ControlType={1})", name, controlType);
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);
				_controlName = name;
				// Any other control type leaves _controlType unchanged, so an initial render emits
				// whatever it held before.
				if (controlType == ControlType.RSAssorted)
				{
					_controlType = "RSAssorted";
				}
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}

		public void SetControlValue(string viewName, string value)
		{
			string operationName = string.Empty;
			try
			{
				operationName = string.Format("SetControlValue(viewName={0}, value={1})", viewName, value);
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);
				// The control holds one row, so this overload delegates with instance 0.
				SetControlValue(viewName, value, 0);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}


		public void SetControlValue(string viewName, string value, long instance)
		{
			string operationName = string.Empty;
			try
			{
				operationName = string.Format("SetControlValue(viewName={0}, value={1}, instance={2})", viewName, value, instance);
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);
				// The instance argument only appears in the trace; row 0 is always written. This
				// matches GetNumInstances returning 1.
				_dataModel.SetViewData(0, viewName, value);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}

		public string GetControlValue(string viewName)
		{
			string operationName = string.Empty;
			try
			{
				operationName = string.Format("GetControlValue(viewName={0})", viewName);
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);
				return GetControlValue(viewName, 0);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}

		public string GetControlValue(string viewName, long instance)
		{
			string operationName = string.Empty;
			try
			{
				operationName = string.Format("GetControlValue(viewName={0}, instance={1})", viewName, instance);
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);
				// Like the setter, this ignores instance and always reads row 0, so every instance
				// number returns the same value.
				return _dataModel.GetViewData(0, viewName);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}

		public void Clear()
		{
			string operationName = string.Empty;
			try
			{
				operationName = "Clear()";
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);
				_dataModel.ClearData();
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}

		public void ClearAll()
		{
			string operationName = string.Empty;
			try
			{
				operationName = "ClearAll()";
				TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, operationName);
				// Data is cleared first through Clear, and then the data model's own ClearAll
				// runs.
				this.Clear();
				_dataModel.ClearAll();
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}

		public long GetNumInstances()
		{
			string operationName = string.Empty;
			try
			{
				operationName = "GetNumInstances()";
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);
				// The answer is always one instance, because the value overloads read and write
				// only row 0.
				return 1;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}

		public string GetControlName()
		{
			return _controlName;
		}
		#endregion

		#region IMultivaluedControl Methods

		public void AddListItem(string viewName, long instance, string value)
		{
			string operationName = string.Empty;
			try
			{
				operationName = string.Format("AddListItem(viewName={0}, instance={1}, value={2})", viewName, instance, value);
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);
				// Unlike the value methods, list items pass the instance argument through to the
				// data model.
				_dataModel.SetListData(viewName, instance, value);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}

		public string GetListItemValue(string viewName, long instance)
		{
			string operationName = string.Empty;
			try
			{
				operationName = string.Format("GetListItemValue(viewName={0}, instance={1})", viewName, instance);
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);
				return _dataModel.GetListData(viewName, instance);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}

		public long GetNumberOfListItems(string viewName)
		{
			string operationName = string.Empty;
			try
			{
				operationName = string.Format("GetListItemValue(viewName={0})", viewName);
				TraceLogger.Write(TraceLogger.ILGroupSwitch, _traceCategory, operationName);
				return _dataModel.GetNumberOfListData(viewName);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}
		#endregion


        public void SynchronizeViews(string sRefViewName)
		{

		}

		public void SetColumnProperties(string viewName, string viewType, string linkedView)
		{
			string operationName = string.Empty;

			try
			{
				operationName = string.Format("SetColumnProperties(viewName={0}, viewType={1}, linkedView={2})", viewName, viewType, linkedView);
				TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, operationName);

				ViewType eViewType = ViewType.none;
				// A null or empty type leaves ViewType.none, which keeps the view out of rendered
				// values. Any other string goes to Enum.Parse, which matches member names
				// case-sensitively; an unknown name throws, and that error is rewrapped below.
				if (!string.IsNullOrEmpty(viewType))
				{
					eViewType = (ViewType)Enum.Parse(typeof(ViewType), viewType);
				}
				SetViewAttributes(viewName, eViewType, linkedView);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}

		public void SetViewAttributes(string viewName, ViewType viewType, string linkedView)
		{
			string operationName = string.Empty;

			try
			{
				operationName = string.Format("SetViewAttributes(viewName={0}, viewType={1}, linkedView={2})", viewName, viewType.ToString(), linkedView);
				TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, operationName);
				_dataModel.SetViewAttributes(viewName, viewType, linkedView);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}

		public void SetColumnProperty(PropertySetter setter, PropertyNames propertyName, string value, string viewName)
		{
			string operationName = string.Empty;

			try
			{
				operationName = string.Format("SetColumnProperty(setterType={0}, propertyName={1}, value={2}, viewName={3})", setter, propertyName, value, viewName);
				TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, operationName);

				// Column properties are stored per view name in the data model, separately from
				// the control-wide properties set by SetControlProperty.
				_dataModel.SetColumnProperty(setter, propertyName, value, viewName);
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", operationName, ex.Message), ex);
			}
		}

		public void Dispose()
		{
			// There is no finalizer, so this method is the only caller of Dispose(bool).
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			// Disposal only drops the data model reference. Afterwards, members that reach
			// _dataModel throw and are rewrapped, while GetControlName still works.
			if (disposing && (_dataModel != null))
			{
				_dataModel = null;
			}
		}
	}
}
