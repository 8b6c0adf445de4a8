/*
 * Implements a list-backed edit control that keeps its value, context data and list rows in a
 * CMultiValuedDataModel and writes them into an XML response. Callers name the control with
 * SetIdentity, register views with AddView and fill rows with AddListItem before rendering.
 * RenderAsXML replaces the control's "c" element under the given node. For renderListItems it
 * hands off to SearchData, which filters list rows on a search column and emits the matching rows.
 * The pending render type stored through RenderTypeAs is consumed by the parameterless
 * RenderAsXML. Every public method writes a trace line and rethrows failures with that trace text
 * prepended.
 */
using System;
using System.Xml;

using Norvano.VW.RT.Web.Core;
using Norvano.VW.RT.Web.Controls.Data;
using Norvano.VW.RT.Web.Logger;

namespace Norvano.VW.RT.Web.Controls
{
	/// <summary>
	/// Works as a single-instance control: value reads and writes address index 0 of the data
	/// model, and GetNumInstances reports 1.
	/// </summary>
	[Serializable]
	public sealed class ListEdit : IMultiValuedControl, IControl, IContext, IDisposable
	{
		string _controlName;
		string _controlType;
		string _traceCategory = string.Empty;
		/// <summary>
		/// Holds all view data, list rows, context values and property flags. Dispose drops this
		/// reference, so the control must not be used after disposal.
		/// </summary>
		CMultiValuedDataModel _dataModel = new CMultiValuedDataModel();
		/// <summary>
		/// Pending render type read by RenderAsXML(XmlNode). While it is renderNone, that overload
		/// writes nothing.
		/// </summary>
		RenderType _renderType = RenderType.renderNone;

		public ListEdit()
		{		
			_traceCategory = string.Format("ListEdit({0})", _controlName);		
		}		

		#region IControl Members
		#region IContext Members
		public object GetContextValue(string contextName)
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = string.Format("GetContextValue(contextName={0})", contextName);
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				return _dataModel.ContextData[contextName];
			}
			catch (Exception ex)
			{
				// Nested calls stack their trace prefixes. For example, a failure inside
				// GetControlValue("X") surfaces as
				// "GetControlValue(viewName=X)-GetControlValue(viewName=X, instance=0)-" followed
				// by the inner message.
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		public void SetContextValue(string contextName, object contextValue)
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = string.Format("SetContextValue(contextName={0}, contextValue={1})", contextName, contextValue);
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				_dataModel.ContextData[contextName] = contextValue;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		#endregion
		
		public RenderType RenderTypeAs
		{
			get
			{
				return _renderType;
			}
			set
			{
				// Once renderAll is pending, later requests are ignored, because a full render
				// already covers any narrower one. Only RenderAsXML clears it back to renderNone.
				TraceLogger.WriteInfo(TraceLogger.ILListEditSwitch, _traceCategory, string.Format("Setting Render Type \"{0}\" over \"{1}\"", value, _renderType));
				if (_renderType == RenderType.renderAll)
					return;
				_renderType = value;
			}
		}
		public void SetControlProperty(PropertySetter setterType, PropertyNames propertyName, string value)
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = string.Format("SetControlProperty(setterType={0}, propertyName={1}, value={2})", setterType, propertyName, value);
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				_dataModel.SetControlProperty(setterType, propertyName, value);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		public void SetIdentity(string name)
		{
			string sTraceInfo = string.Empty;
		}
		public void UpdateControlData(XmlNode controlNode)
		{
			string sTraceInfo = string.Empty;
			string sValue = string.Empty;
			
			try
			{
				sTraceInfo = "UpdateControlData()";
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				// Controls whose model is not updatable ignore posted values entirely.
				if (!(_dataModel.Updatable))
					return;
				// When the "v" attribute is absent, sValue stays empty, so the default view is
				// still written, with an empty value.
				if (controlNode.Attributes["v"] != null)
				{
					sValue = controlNode.Attributes["v"].Value;
					sValue = (string.IsNullOrEmpty(sValue)) ? string.Empty : sValue;
				}
				// The posted value always goes to the view returned by the parameterless
				// GetViewInfo, the control's main view.
				SetControlValue(_dataModel.GetViewInfo().ViewName, sValue);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		
		public void RenderAsXML(RenderType renderType, XmlNode controlInfoNode)
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = string.Format("RenderAsXML(renderType={0})", renderType);
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);

				// Rendering consumes the pending request, so a following parameterless RenderAsXML
				// writes nothing until RenderTypeAs is set again.
				_renderType = RenderType.renderNone;

				if (renderType == RenderType.renderModified)
				{
					// A modified-only render is skipped unless the model is both initializable and
					// re-renderable.
					if (!(_dataModel.Initializable && _dataModel.ReRenderable))
						return;
				}

				ViewInfo oViewInfo = _dataModel.GetViewInfo();
				// With no view registered there is nothing to describe, and controlInfoNode is
				// left untouched.
				if (oViewInfo == null)
					return;

                XmlDocument xmlDomDoc = controlInfoNode.OwnerDocument;
				// Any earlier "c" element for this control name is removed first, so each render
				// leaves exactly one element per control.
				XmlNode xmlControlNode = controlInfoNode.SelectSingleNode("c[@n=\"" + _controlName + "\"]");
				if (xmlControlNode != null)
					controlInfoNode.RemoveChild(xmlControlNode);

				XmlElement xmlControlElt = xmlDomDoc.CreateElement("c");
				controlInfoNode.AppendChild(xmlControlElt);
				
				xmlControlElt.SetAttribute("n", _controlName);

				//Setter/Property Modified
				_dataModel.AddControlPropertiesToXml(xmlControlElt, renderType);

				// A full render adds the control type, and for initializable models also the data
				// type and precision of the main view.
				if (renderType == RenderType.renderAll)
				{
					xmlControlElt.SetAttribute("ct", _controlType);

					//No need to pass the rest properties on Update Mode
					if (!(_dataModel.Initializable))
						return;

					xmlControlElt.SetAttribute("dt", oViewInfo.DataType);
					xmlControlElt.SetAttribute("prec", oViewInfo.PrecisionValue);
				}else if (renderType == RenderType.renderListItems)
				{
					// The list-items request carries its parameters on controlInfoNode itself:
					// "fv" is the filter value, "sc" the search view name and "lvs" a
					// semicolon-separated list of views to return.
					String filterValue = ((XmlElement)controlInfoNode).GetAttribute("fv");
					String searchCol = ((XmlElement)controlInfoNode).GetAttribute("sc");
					String listViewStr = ((XmlElement)controlInfoNode).GetAttribute("lvs");
					((XmlElement)controlInfoNode).SetAttribute("sc", searchCol);

					this.SearchData(xmlDomDoc, xmlControlElt, searchCol, filterValue, listViewStr);              
				}

				// The current value is emitted last, and only when the model is renderable. An
				// early return above leaves the element without "v".
				if (!(_dataModel.Renderable))
					return;

				xmlControlElt.SetAttribute("v", GetControlValue(oViewInfo.ViewName));
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		public void RenderAsXML(XmlNode controlInfoNode)
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = "RenderAsXML()";
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				// Only a render type queued earlier through RenderTypeAs triggers output here.
				if (RenderTypeAs == RenderType.renderNone)
					return;
				RenderAsXML(RenderTypeAs, controlInfoNode);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}

		public void AddView(string viewName, bool visible, string dataType, string helpView, string precisionValue)
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = string.Format("AddView(viewName={0}, visible={1}, dataType={2}, helpView={3}, precisionValue={4})", viewName, visible, dataType, helpView, precisionValue);
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				_dataModel.AddViewInfo(viewName, visible, dataType, helpView, precisionValue);
				// After the view is registered, the model is asked to synchronise the views linked
				// to it.
				_dataModel.SynchronizeLinkedView(viewName);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		public string GetDataType(string viewName)
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = string.Format("GetDataType(viewName={0})", viewName);
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				return _dataModel.GetDataType(viewName);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}

		public string GetPrecision(string viewName)
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = string.Format("GetPrecision(viewName={0})", viewName);
				// This call writes to the ILCheckSwitch trace switch instead of ILListEditSwitch.
				TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sTraceInfo);
				return _dataModel.GetPrecision(viewName);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		#endregion
		#region IMultiValuedControl Members

		public void SetIdentity(string name, ControlType controlType)
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				// The trace category is updated before logging, so this trace line already carries
				// the new control name.
				_traceCategory = string.Format("ListEdit({0})", name);
				sTraceInfo = string.Format("SetIdentity(name={0}, ControlType={1})", name, controlType);
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				_controlName = name;
				// Only ctRSEdit assigns a control type string. Any other type leaves _controlType
				// as it was, which is what the "ct" attribute will carry.
				if (controlType == ControlType.ctRSEdit)
					_controlType = "RSEdit";
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		
		public void SetControlValue(string viewName, string value)
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = string.Format("SetControlValue(viewName={0}, value={1})", viewName, value);
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				SetControlValue(viewName, value, 0);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		public void SetControlValue(string viewName, string value, long instance)
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = string.Format("SetControlValue(viewName={0}, value={1}, instance={2})", viewName, value, instance);
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				// The instance argument appears only in the trace. The value is stored at index 0,
				// matching GetNumInstances returning 1.
				_dataModel.SetViewData(0, viewName, value);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		public string GetControlValue(string viewName)
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = string.Format("GetControlValue(viewName={0})", viewName);
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				return GetControlValue(viewName, 0);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		public string GetControlValue(string viewName, long instance)
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = string.Format("GetControlValue(viewName={0}, instance={1})", viewName, instance);
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				// Reads from index 0 whatever instance is passed, mirroring SetControlValue.
				return _dataModel.GetViewData(0, viewName);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		public void Clear()
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = "Clear()";
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				// Clears both the current view values and the list rows. Other model state is left
				// for ClearAll.
				_dataModel.ClearData();
				_dataModel.ClearListData();
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		public void ClearAll()
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = "ClearAll()";
				TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sTraceInfo);
				// Clears values and list rows first, then lets the model reset the rest of its
				// state.
				Clear();
				_dataModel.ClearAll();
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		public long GetNumInstances()
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = "GetNumInstances()";
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				//Multi instances is not supported by listview
				return 1;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		public string GetControlName()
		{
			return _controlName;
		}

		public void AddListItem(string viewName, long instance, string value)
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = string.Format("AddListItem(viewName={0}, instance={1}, value={2})", viewName, instance, value);
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);				
				// List rows are keyed by view name and a row number. SearchData reads them back
				// with row numbers starting at 1.
				this._dataModel.SetListData(viewName, instance, value);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		public string GetListItemValue(string viewName, long instance)
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = string.Format("GetListItemValue(viewName={0}, instance={1})", viewName, instance);
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				return this._dataModel.GetListData(viewName, instance);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		public long GetNumberOfListItems(string viewName)
		{
			string sTraceInfo = string.Empty;
			
			try
			{
				sTraceInfo = string.Format("GetListItemValue(viewName={0})", viewName);
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				return this._dataModel.GetNumberOfListData(viewName);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		public void SynchronizeViews(string sRefViewName)
		{
			//nothing to syncrhonize for Edit control 
		}
		#endregion
		/// <summary>
		/// Walks every list row of the search view, keeps the rows whose value matches filterValue,
		/// and appends one "r" element per match under a new "ld" child of xmlControlElt. Each
		/// match carries the values of the selected views for that row.
		/// </summary>
		private void SearchData(XmlDocument xmlDomDoc, XmlElement xmlControlElt, string searchCol, string filterValue, String listViews)
		{
			string sTraceInfo = string.Empty;
			try
			{
				sTraceInfo = string.Format("SearchData(searchCol={0}, filterValue={1}, listViews={2})", searchCol, filterValue, listViews);
				TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sTraceInfo);
				XmlElement xmlResultElement, optionElement;
				ViewInfo oSearchViewInfo = _dataModel.GetViewInfo(searchCol);
				ViewInfo oViewInfo = _dataModel.GetViewInfo();

				//Search option that matches every list item
				bool searchAll = false;
				// A filter equal to this marker string disables prefix matching for char and
				// default columns, so every row is returned. Date columns ignore it.
				if (filterValue=="༒")
				{
					searchAll = true;
				}
				
                String[] viewArray;
				int len;
				// With no explicit view list, the views linked to the main view are returned.
				// Otherwise the semicolon-separated names are used in the order given.
				if (listViews == string.Empty)
				{
					TraceLogger.WriteInfo(TraceLogger.ILListEditSwitch, _traceCategory, "Listviews is empty");
					viewArray = _dataModel.GetLinkedViewNames(oViewInfo.ViewName);
					len = viewArray.Length;
				}
				else
				{
					viewArray = listViews.Split(';');
					len = viewArray.Length;
				}

                DateTime fromDate = DateTime.Now;
                DateTime toDate = DateTime.Now;
                // For date search columns the filter is split on ';' into a from and a to part. A
                // part that does not parse becomes DateTime.MinValue, replacing the DateTime.Now
                // default.
                if (oSearchViewInfo.DataType == "date")
                {
                    String[] dtArray = filterValue.Split(';');                    
                    DateTime.TryParse(dtArray[0], out fromDate);
                    DateTime.TryParse(dtArray[1], out toDate);                   
                    
                }

				// The name and current value are written again here, so a list-items response
				// carries them even when the model is not renderable.
				xmlControlElt.SetAttribute("n", _controlName);             
				xmlControlElt.SetAttribute("v", GetControlValue(oViewInfo.ViewName));

				XmlElement xmlDataElt = xmlDomDoc.CreateElement("ld");
				xmlControlElt.AppendChild(xmlDataElt);
				long resultListRecCount = 0;

				//Retrieving actual data from List Edit's list data
				long numberOfListItems = GetNumberOfListItems(oSearchViewInfo.ViewName);
				TraceLogger.WriteInfo(TraceLogger.ILListEditSwitch, _traceCategory, string.Format("List Count :{0}", numberOfListItems));
				TraceLogger.WriteInfo(TraceLogger.ILListEditSwitch, _traceCategory, string.Format("View Count :{0}", len));
				// Rows are numbered from 1 to the count inclusive.
				for (long index = 1; index <= numberOfListItems; ++index)
				{
					string viewValue = string.Empty;
					viewValue = GetListItemValue(oSearchViewInfo.ViewName, index);

					switch (oSearchViewInfo.DataType)
					{

					case "char":
						// Case-insensitive prefix match. With filter "ab", the value "Abc" matches
						// because its first two characters compare equal ignoring case. The value
						// "a" is skipped because it is shorter than the filter. An empty filter
						// matches every row.
						if (!(searchAll || viewValue.Length >= filterValue.Length && String.Compare(viewValue.Substring(0, filterValue.Length), filterValue, true) == 0)) //view value contains data which matches with filter criteria
							continue;
						xmlResultElement = xmlDomDoc.CreateElement("r");
						xmlDataElt.AppendChild(xmlResultElement);
						// "no" counts matches from 0 and is unrelated to the row number. For
						// example, if rows 2 and 5 match, they are numbered 0 and 1.
						xmlResultElement.SetAttribute("no", resultListRecCount.ToString());
						resultListRecCount++;

						// Each requested view becomes a "vw" child with its name in "n" and that
						// row's value in "v".
						for (int i = 0; i < len; ++i)
						{
							viewValue = GetListItemValue(viewArray[i], index);

							optionElement = xmlDomDoc.CreateElement("vw");
							xmlResultElement.AppendChild(optionElement);
							optionElement.SetAttribute("n", viewArray[i].ToString());
							optionElement.SetAttribute("v", viewValue);
						}

						break;

                    case "date":
                        DateTime cellDate = DateTime.Now;
                        // A cell that does not parse becomes DateTime.MinValue and passes only if
                        // the range starts at MinValue.
                        DateTime.TryParse(viewValue, out cellDate);
                        
                        // The range is inclusive at both ends: a cell equal to the from or to date
                        // is kept.
                        if (!(fromDate <= cellDate && cellDate <= toDate)) //view value contains data which matches with filter criteria
                            continue;
                        xmlResultElement = xmlDomDoc.CreateElement("r");
                        xmlDataElt.AppendChild(xmlResultElement);
            xmlResultElement.SetAttribute("no", resultListRecCount.ToString());
            resultListRecCount++;

                        for (int i = 0; i < len; ++i)
                        {
                            viewValue = GetListItemValue(viewArray[i], index);

                            // Date rows carry their view values as attributes named after each
                            // view on the "r" element, not as "vw" children.
                            xmlResultElement.SetAttribute(viewArray[i].ToString(), viewValue);
                        }
                        

                        break;
					default:
						// Any other data type uses the same prefix rule and output shape as
						// "char".
						if (searchAll || (viewValue.Length >= filterValue.Length && String.Compare(viewValue.Substring(0, filterValue.Length), filterValue, true) == 0)) //view value contains data which matches with filter criteria
						{
							xmlResultElement = xmlDomDoc.CreateElement("r");
							xmlDataElt.AppendChild(xmlResultElement);
							xmlResultElement.SetAttribute("no", resultListRecCount.ToString());
							resultListRecCount++;

							for (int i = 0; i < len; ++i)
							{
								viewValue = GetListItemValue(viewArray[i], index);

								optionElement = xmlDomDoc.CreateElement("vw");
								xmlResultElement.AppendChild(optionElement);
								optionElement.SetAttribute("n", viewArray[i].ToString());
								optionElement.SetAttribute("v", viewValue);
							}
						}
						break;
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}-{1}", sTraceInfo, ex.Message), ex);
			}
		}
		 
		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
		}
		/// <summary>
		/// Only managed state is released: the data model reference is dropped, and nothing else is
		/// freed.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_dataModel != null)
					_dataModel = null;
			}
		}
		#endregion
	}
}
