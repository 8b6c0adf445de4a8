/*
 * Wraps a CMultiInstanceDataModel as a multi-row link control. Scripts fill rows and set control,
 * column, row and cell properties using one-based instance numbers, and each method shifts these
 * to the model's zero-based rows. On each round trip, UpdateControlData takes the selected row
 * from the posted "sel" attribute, and the selected-link properties read that row's component,
 * activity, ILBO name and model type. RenderAsXML replaces this control's "c" element under the
 * given node and writes rows as "r" elements, each with an "lnk" child built from the linkname,
 * caption, launchtype and target views. A render type set through RenderTypeAs stays at renderAll
 * until a renderAll or renderModified render resets it to renderNone.
 */
namespace Norvano.VW.RT.Web.Controls
{
	using System;
	using System.Xml;
    using Norvano.VW.RT.Web.Controls.Data;
    using Norvano.VW.RT.Web.Controls.Property;
    using Norvano.VW.RT.Web.Core;
    using Norvano.VW.RT.Web.Logger;

    
    /// <summary>
    /// Displays a stacked list of links. Each row holds a link with its name, caption, launch type and target.
    /// </summary>
    [Serializable]
    public sealed class StackedLinks : IMultiInstanceControl, IMultiViewedControl, IMultiValuedControl, IControl, IContext, IDisposable
    {
        #region members and constructors

            #region private
            
            /// <summary>
            /// Zero-based index of the selected row, set from the posted one-based selection in
            /// UpdateControlData; -1 means no selection. As an int field it starts at 0, so until
            /// the first update the selected-link properties read the first row.
            /// </summary>
            private int _currentRow;
            /// <summary>
            /// Category used on every trace line. The constructor sets it before any name is known,
            /// and SetIdentity(name, controlType) replaces it so traces carry the control name.
            /// </summary>
            private string _traceCategory = string.Empty;
            /// <summary>
            /// Holds the rows, views, selection, properties and context values that almost every
            /// member delegates to. Dispose sets it to null. As a field of a [Serializable] class
            /// it is part of the serialized state, along with the current row, names and pending
            /// render type.
            /// </summary>
            private CMultiInstanceDataModel _dataModel = new CMultiInstanceDataModel();

            #endregion private

            public StackedLinks()
            {
                // All field initializers run before this body, so _controlName is still empty here
                // and the category reads "StackedLinks()" until SetIdentity(name, controlType) is
                // called.
                _traceCategory = string.Format("StackedLinks({0})", _controlName);
            }
            
        #endregion

        #region selected link

            /// <summary>
            /// Component name of the selected link
            /// </summary>
            public string ComponentName
            {
                get
                {
                    // A negative row, which UpdateControlData sets for a non-numeric or zero
                    // selection, gives an empty string without touching the model. The stored
                    // value is lowercased with the invariant culture, so the result does not
                    // depend on the server locale.
                    if (_currentRow >= 0)
                        return _dataModel.GetViewData(_currentRow, "componentname").ToLowerInvariant();

                    return string.Empty;
                }
            }

            /// <summary>
            /// Activity name of the selected link
            /// </summary>
            public string ActivityName
            {
                get
                {
                    // Same guard as ComponentName. For example, with "sel" posted as "2" the
                    // current row is 1, so this reads row 1's "activityname" and returns it
                    // lowercased.
                    if (_currentRow >= 0)
                        return _dataModel.GetViewData(_currentRow, "activityname").ToLowerInvariant();

                    return string.Empty;
                }
            }

            /// <summary>
            /// ILBO name of the selected link
            /// </summary>
            public string ILBOName
            {
                get
                {
                    // Like the other selected-link properties, this reads the current row without
                    // tracing or wrapping, so a failure in the data model reaches the caller as
                    // the original exception.
                    if (_currentRow >= 0)
                        return _dataModel.GetViewData(_currentRow, "ilboname").ToLowerInvariant();

                    return string.Empty;
                }
            }

            /// <summary>
            /// Model type of the selected link, -1 when not available
            /// </summary>
            public int ModelType
            {
                get
                {
                    int modelType = -1;
                    // The -1 default survives only when there is no current row. When the row
                    // exists but its "modeltype" text does not parse, Int32.TryParse writes 0 into
                    // modelType, so the result is 0. For example "5" gives 5, while "" or "x" give
                    // 0.
                    if (_currentRow >= 0)
                        Int32.TryParse(_dataModel.GetViewData(_currentRow, "modeltype"), out modelType);

                    return modelType;
                }
            }

        #endregion
        
        #region IContext Members

            /// <summary>
            /// Get the internal context value. Used to get control specific info which can be get by control.getcontext function.
            /// Context info like CCT_CURRENTROW, CCT_MULTIMODE is returned from this function.
            /// </summary>
            public object GetContextValue(string contextName)
            {
                // Declared before the try so the catch block can prefix the error text; if a
                // failure happened before it was assigned, the prefix would be empty. Every
                // wrapped method below follows this same shape.
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("GetContextValue(contextName={0})", contextName);
                    // Context calls trace under ILEditSwitch; the row and selection methods
                    // further down use ILMLSwitch, and the list methods use ILListEditSwitch.
                    TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sMethodName);

                    // Keys used in this class include CCT_CURRENTROW, POST_CURRENTROW, HSCROLL_POS
                    // and TRAVERSAL. The value comes back exactly as stored, so callers convert or
                    // cast it themselves, as SetControlValue and RenderAsXML do.
                    return _dataModel.ContextData[contextName];
                }
                catch (Exception ex)
                {
                    // Wraps the failure with the call text as prefix and keeps the original as
                    // InnerException. Nested calls stack these prefixes: a failure under
                    // GetControlValue("x") reads
                    // "GetControlValue(viewName=x)-GetControlValue(viewName=x, instance=1)-"
                    // followed by the model's message.
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Set the internal context value. No other use.
            /// </summary>
            public void SetContextValue(string contextName, object contextValue)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("SetContextValue(contextName={0}, contextValue={1})", contextName, contextValue);
                    TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sMethodName);

                    // RenderAsXML uses this method to write POST_CURRENTROW, while TRAVERSAL is
                    // written straight to the same ContextData store without tracing.
                    _dataModel.ContextData[contextName] = contextValue;
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

        #endregion
        
        #region IControl Members
             
            /// <summary>
            /// Set by SetIdentity(name, controlType). It is written as the "n" attribute, and
            /// RenderAsXML uses it to find and remove this control's earlier "c" element.
            /// </summary>
            private string _controlName = string.Empty;
            /// <summary>
            /// Written as the "ct" attribute. It changes only when SetIdentity receives
            /// ControlType.RSStackedLinks; any other type leaves the previous value, which is empty
            /// on a new control.
            /// </summary>
            private string _controlType = string.Empty;

            /// <summary>
            /// Pending render type used by the one-argument RenderAsXML; renderNone means nothing
            /// has been requested.
            /// </summary>
            private RenderType _renderType = RenderType.renderNone;
            
            /// <summary>
            /// Sets render type like all/selected/cached/changed. While the rendering type is renderAll,
            /// any further setting to this property will have no effect.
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
                    // Once renderAll is pending, any later request, even renderNone, is traced and
                    // then ignored, so a full render cannot be narrowed to a partial one. For
                    // example, setting renderModified, then renderAll, then renderModified leaves
                    // renderAll. Only RenderAsXML with renderAll or renderModified clears the
                    // field.
                    if (_renderType == RenderType.renderAll)
                        return;
                    
                    _renderType = value;
                }
            }

            /// <summary>
            /// Set controlproperty. Attribues like disable, visible,... can be set using this function.
            /// For eg : ctrl.setcontrolproperty(1, "visible", "no");
            /// </summary>
            public void SetControlProperty(PropertySetter setterType, PropertyNames propertyName, string value)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("SetControlProperty(setterType={0}, propertyName={1}, value={2})", setterType, propertyName, value);
                    TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sMethodName);

                    // The setter kind, property name and value are passed to the model unchanged.
                    // RenderAsXML later asks the model to write control properties through
                    // AddControlPropertiesToXml.
                    _dataModel.SetControlProperty(setterType, propertyName, value);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Set Identity is called to intialize the control
            /// </summary>
            public void SetIdentity(string name)
            {
                // This overload does nothing with the name. The control name, type and trace
                // category are set only by the overload that also takes a ControlType.
                string sMethodName = string.Empty;
            }

            /// <summary>
            /// This method is called at PRE and PRO to update the control state
            /// </summary>
            public void UpdateControlData(XmlNode controlNode)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = "UpdateControlData()";
                    TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sMethodName);
                    //Current selection is update here
                    if (controlNode.Attributes["sel"] != null)
                    {
                        // The posted "sel" value is one-based: "3" makes _currentRow 2, clears
                        // every selection, then selects row 2 in the model, so the posted row
                        // replaces any earlier selection. When the attribute is missing, both the
                        // current row and the selection stay as they were.
                        string x_selection = controlNode.Attributes["sel"].Value;
                        _currentRow = -1;
                        
                        // On failure TryParse writes 0 into _currentRow, which would look like a
                        // valid first row, so the else branch restores -1. A non-numeric value
                        // therefore leaves the model's selection untouched.
                        if (Int32.TryParse(x_selection, out _currentRow))
                        {
                            // Converts to the model's zero-based index. A posted "0" becomes -1,
                            // which the selected-link properties treat as no selection, although
                            // the clear-and-select calls below still run with it.
                            _currentRow--;
                            ClearSelectedRows();
                            _dataModel.SelectRow(_currentRow, true);
                        }
                        else
                            _currentRow = -1;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }
            
            /// <summary>
            /// Called at the time rendering happens. Control needs to render the current properties set to it in Xml format.
            /// </summary>
            public void RenderAsXML(RenderType renderType, XmlNode controlInfoNode)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("RenderAsXML(renderType={0})", renderType);
                    // The rendering itself traces under ILMLSwitch, as the row helper does, while
                    // the one-argument overload traces under ILEditSwitch.
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
                                        
                    //Create the control node as child of "root"
                    XmlElement ctrlNode = null;
                    XmlElement mdNode;
                    XmlElement viewinfoNode;
                    XmlElement viewNode;
                    XmlElement smpNode;
                    // Every new element is created from this owner document so it can be appended
                    // under controlInfoNode.
                    XmlDocument ownerDoc = controlInfoNode.OwnerDocument;

                    bool bIsGridHidden = false;

                    // Resets POST_CURRENTROW to "0" on every render. When SetControlValue receives
                    // instance 0 and CCT_CURRENTROW also converts to 0, it finds this 0 and falls
                    // back to instance 1.
                    SetContextValue("POST_CURRENTROW", "0");

                    // Consumes the pending render type, so the next one-argument RenderAsXML
                    // writes nothing unless a new type is set. Any other render type passed here
                    // leaves the pending value as it was.
                    if (renderType == RenderType.renderAll || renderType == RenderType.renderModified)
                        _renderType = RenderType.renderNone;

                    #region Rendering


                    // Removes this control's earlier "c" element so that rendering twice into the
                    // same node leaves a single element. The XPath matches on the "n" attribute,
                    // so it relies on _controlName having been set through SetIdentity first.
                    XmlNode xFormerNode = controlInfoNode.SelectSingleNode(string.Format("c[@n=\"{0}\"]", _controlName));
                    if(xFormerNode != null)
                        controlInfoNode.RemoveChild(xFormerNode);
                    ctrlNode = ownerDoc.CreateElement("c");
                    controlInfoNode.AppendChild(ctrlNode);
                    ctrlNode.SetAttribute("n", _controlName);
                    ctrlNode.SetAttribute("ct", _controlType);

                    // Control properties are written first, then "tr" holds the current row count;
                    // renderModified writes "tr" again with the same count.
                    _dataModel.AddControlPropertiesToXml(ctrlNode, renderType);
                    ctrlNode.SetAttribute("tr", GetNumInstances().ToString());

                    // renderForExport, like any type other than renderAll and renderModified, gets
                    // no "id" element: only the control properties and "tr" are written. For all
                    // types except export, the stored HSCROLL_POS is cast to string, so it has to
                    // be held as a string or null.
                    if (renderType != RenderType.renderForExport)
                    {
                        ctrlNode.SetAttribute("hsp", (string)_dataModel.ContextData["HSCROLL_POS"]);
                    }

                    //Render all rows
                    if (renderType == RenderType.renderAll)
                    {
                        // When TRAVERSAL is "1", the selection is dropped before a full render. If
                        // the model then reports no selected rows, TRAVERSAL is set back to "0",
                        // so the next full render keeps the selection it finds.
                        if (_dataModel.ContextData["TRAVERSAL"] != null && (string)_dataModel.ContextData["TRAVERSAL"] == "1")
                            _dataModel.ClearRowSelection();
                        if (_dataModel.GetNumSelectedRows() <= 0)
                            _dataModel.ContextData["TRAVERSAL"] = "0";

                        smpNode = ownerDoc.CreateElement("id");
                        ctrlNode.AppendChild(smpNode);

                        // Every row is written, one "r" per instance under a single "id" element.
                        // GetNumInstances is called again on each pass of the loop, so it adds one
                        // trace line per row.
                        for (long i = 0; i < GetNumInstances(); i++)
                        {
                            XmlElement rowNode = ownerDoc.CreateElement("r");
                            smpNode.AppendChild(rowNode);
                            RenderRowInstance(renderType, i, rowNode, ownerDoc, bIsGridHidden);
                        }
                    }
                    //Render specified rows

                    else if (renderType == RenderType.renderModified)
                    {
                        if (_dataModel.ContextData["TRAVERSAL"] != null && (string)_dataModel.ContextData["TRAVERSAL"] == "1")
                        {
                            // While TRAVERSAL is "1", the selected count is reported as 0 without
                            // changing the model's selection; otherwise "nsr" carries the model's
                            // own count.
                            ctrlNode.SetAttribute("nsr", "0");
                        }
                        else
                        {
                            ctrlNode.SetAttribute("nsr", _dataModel.GetNumSelectedRows().ToString());
                        }
                        ctrlNode.SetAttribute("tr", GetNumInstances().ToString());

                        // View metadata is written only for renderModified; a full render emits
                        // rows with no "md" or "vi" element.
                        mdNode = ownerDoc.CreateElement("md");
                        ctrlNode.AppendChild(mdNode);
                        mdNode.SetAttribute("si", "1");     //start index = 1
                        viewinfoNode = ownerDoc.CreateElement("vi");
                        mdNode.AppendChild(viewinfoNode);

                        foreach (ViewInfo viewInfo in _dataModel.Views.Values)
                        {
                            // Only views that are visible and have a property set contribute. For
                            // each property that GetProperties returns for this render type, the
                            // property's short name and value are added as an attribute of that
                            // view's "vw" element.
                            if (viewInfo.Visible && viewInfo.PropertySet != null)
                            {
                                foreach (PropertyType propType in viewInfo.PropertySet.GetProperties(renderType))
                                {
                                    // The lookup runs again for each property, so all properties
                                    // of one view land on the same "vw" element and no duplicate
                                    // is created.
                                    if (viewinfoNode.SelectSingleNode("vw[@n=\"" + viewInfo.ViewName + "\"]") == null)
                                    {
                                        viewNode = ownerDoc.CreateElement("vw");
                                        viewinfoNode.AppendChild(viewNode);
                                        viewNode.SetAttribute("n", viewInfo.ViewName);
                                    }
                                    else
                                        viewNode = (viewinfoNode.SelectSingleNode("vw[@n=\"" + viewInfo.ViewName + "\"]") as XmlElement);

                                    viewNode.SetAttribute(propType.ShortName, propType.Value);
                                    // Runs once for each property written, after its attribute is
                                    // set, so the property set is told only about properties
                                    // emitted in this render.
                                    viewInfo.PropertySet.UpdatePropertyInfoForRendering(propType.Name);
                                }
                            }
                        }

                        smpNode = ownerDoc.CreateElement("id");
                        ctrlNode.AppendChild(smpNode);

                        // As with renderAll, every row is emitted, not only the selected ones;
                        // these rows use the default isGridHidden argument.
                        for (long i = 0; i < GetNumInstances(); i++)
                        {
                            XmlElement rowNode = ownerDoc.CreateElement("r");
                            smpNode.AppendChild(rowNode);
                            RenderRowInstance(renderType, i, rowNode, ownerDoc);
                        }
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }
            
            /// <summary>
            /// Called at the time rendering happens. Control needs to render the current properties set to it in Xml format.
            /// Control renders according to the render type set by pcf using "setrendertype" function. 
            /// </summary>
            public void RenderAsXML(XmlNode controlInfoNode)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = "RenderAsXML()";
                    TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sMethodName);


                    // No element is written for renderNone, so any earlier "c" element for this
                    // control in controlInfoNode is left as it is.
                    if (RenderTypeAs == RenderType.renderNone)
                        return;
                    
                    // Passes the pending type on; the two-argument overload then resets it to
                    // renderNone because it is renderAll or renderModified, or keeps it for any
                    // other type.
                    RenderAsXML(RenderTypeAs, controlInfoNode);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);

                }
            }
        #endregion

        #region IMultiViewedControl Members

            /// <summary>
            /// Add view
            /// </summary>
            public void AddView(string viewName, bool visible, string dataType, string helpView, string precisionValue)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("AddView(viewName={0}, visible={1}, dataType={2}, helpView={3}, precisionValue={4})", viewName, visible, dataType, helpView, precisionValue);
                    TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sMethodName);
                    
                    // RenderRowInstance writes a link attribute only for views present in the
                    // model's Views, so a linkname, caption, launchtype or target column appears
                    // in the output only after it has been added here.
                    _dataModel.AddViewInfo(viewName, visible, dataType, helpView, precisionValue);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Gets the "datatype" set for the view
            /// </summary>
            public string GetDataType(string viewName)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("GetDataType(viewName={0})", viewName);
                    TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sMethodName);

                    // Returns whatever the model holds for the view's data type, as given to
                    // AddView.
                    return _dataModel.GetDataType(viewName);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }
            /// <summary>
            /// Gets the "precision" set for the view
            /// </summary>
            public string GetPrecision(string viewName)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("GetPrecision(viewName={0})", viewName);
                    TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sMethodName);

                    // Traces under ILCheckSwitch, unlike the other view methods, which use
                    // ILEditSwitch.
                    return _dataModel.GetPrecision(viewName);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }
            /// <summary>
            /// Set Identity is called to intialize the control
            /// </summary>
            public void SetIdentity(string name, ControlType controlType)
            {
                string sMethodName = string.Empty;
                
                try
                {
                    // The trace category is set first, so this call's own trace line already
                    // carries the new name.
                    _traceCategory = string.Format("StackedLinks({0})", name);
                    sMethodName = string.Format("SetIdentity(name={0}, ControlType={1})", name, controlType);
                    
                    TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sMethodName);
                    
                    _controlName = name;
                    // Any control type other than RSStackedLinks leaves _controlType unchanged, so
                    // "ct" keeps its earlier value, which is empty on a new control.
                    if (controlType == ControlType.RSStackedLinks)
                        _controlType = "RSStackedLinks";
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }
        #endregion

        #region IMultiInstanceControl Members

            /// <summary>
            /// Set the control value using viewname. eg : ctrl.setcontrolvalue("linkname", "pincode");
            /// </summary>
            public void SetControlValue(string viewName, string value)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("SetControlValue(viewName={0}, value={1})", viewName, value);
                    TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sMethodName);
                    // Writes to instance 1. When the control has no rows, this also appends the
                    // first row, because a count of 0 plus 1 equals 1.
                    SetControlValue(viewName, value, 1);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Set the control value using viewname and instance number. eg : ctrl.setcontrolvalue("taskname", "employee", 1);
            /// </summary>
            public void SetControlValue(string viewName, string value, long instance)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("SetControlValue(viewName={0}, value={1}, instance={2})", viewName, value, instance);
                    TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sMethodName);

                    // Instance 0 means the current row. CCT_CURRENTROW is tried first, then
                    // POST_CURRENTROW, then 1. Convert.ToInt64 turns a null context value into 0,
                    // so a null value moves on to the next fallback.
                    if (instance == 0)
                    {
                        instance = Convert.ToInt64(this.GetContextValue("CCT_CURRENTROW"));
                        if (instance == 0)
                        {
                            // Only the POST_CURRENTROW lookup is guarded, and any failure there
                            // becomes 0. A failure while reading CCT_CURRENTROW propagates and is
                            // wrapped by the outer catch.
                            try
                            {
                                instance = Convert.ToInt64(this.GetContextValue("POST_CURRENTROW"));
                            }
                            catch (Exception)
                            {
                                instance = 0;
                            }
                        }
                        if(instance == 0)
                            instance = 1;
                    }

                    // A "modeflag" value goes to SetRowStatus, which only traces it. The value is
                    // not stored, no row is added, and the instance is not range-checked.
                    if (viewName == "modeflag")
                    {
                        SetRowStatus(instance, value); 
                        return;
                    }

                    bool blAddRow = false;
                    // Rows can be appended only one at a time. With 3 rows, instance 4 adds a row
                    // before writing, instance 5 throws "Invalid Instance value", and instances 1
                    // to 3 overwrite existing values.
                    if ((GetNumInstances() + 1) == instance)
                        blAddRow = true;
                    else if (GetNumInstances() < instance)
                        throw new Exception(" Invalid Instance value ");

                    if (blAddRow)
                        _dataModel.AddNewInstance(instance);

                    // Converts the one-based instance to the model's zero-based row.
                    _dataModel.SetViewData(instance - 1, viewName, value);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }
            
            /// <summary>
            /// Gets the control value using viewname. 
            /// eg : ctrl.getcontrolvalue("taskname") - will return the "taskname" value at instance 1.
            /// </summary>
            public string GetControlValue(string viewName)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("GetControlValue(viewName={0})", viewName);
                    TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sMethodName);

                    // Reads instance 1 directly; it does not use the current-row fallback that
                    // SetControlValue applies to instance 0.
                    return GetControlValue(viewName, 1);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Get control value using viewname and instance number.
            /// eg : ctrl.getcontrolvalue("taskname", 2) - will return the "taskname" value at instance 2.
            /// </summary>
            public string GetControlValue(string viewName, long instance)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("GetControlValue(viewName={0}, instance={1})", viewName, instance);
                    TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sMethodName);

                    // Instances are one-based here, as in SetControlValue, while the data model is
                    // zero-based.
                    return _dataModel.GetViewData(instance - 1, viewName);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Clear the control information but retains the attributes set to it
            /// </summary>
            public void Clear()
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = "Clear()";
                    TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sMethodName);

                    _dataModel.ClearData();
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Gets the number of instances rendered in control
            /// </summary>
            public long GetNumInstances()
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = "GetNumInstances()";
                    TraceLogger.Write(TraceLogger.ILEditSwitch, _traceCategory, sMethodName);

                    // Counts the rows the model treats as present; GetNumInstancesEx also counts
                    // deleted ones. This count bounds SetControlValue and drives the render loops
                    // and SelectAll.
                    return _dataModel.GetNoOfInstances();
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Gets the name of the control
            /// </summary>
            public string GetControlName()
            {
                return _controlName;
            }
            
            /// <summary>
            /// Clears all the control information including attribues. So use it with care..
            /// </summary>
            public void ClearAll()
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = "ClearAll()";
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    // Clear runs first, so its trace and the model's ClearData happen before the
                    // model's ClearAll removes the rest.
                    Clear();

                    _dataModel.ClearAll();

                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Adds a item to the list. The list created is not rendered as such but can be used 
            /// as extra info which can be used later in the program
            /// </summary>
            public void AddListItem(string viewName, long instance, string value)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("AddListItem(viewName={0}, instance={1}, value={2})", viewName, instance, value);
                    TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sMethodName);
                    
                    // The instance is passed as given, without the one-based shift the row methods
                    // apply, so list positions follow the model's own numbering. Nothing in
                    // RenderAsXML writes list data.
                    _dataModel.SetListData(viewName, instance, value);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Get the item from the list
            /// </summary>
            public string GetListItemValue(string viewName, long instance)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("GetListItemValue(viewName={0}, instance={1})", viewName, instance);
                    TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sMethodName);

                    // Uses the same unshifted instance as AddListItem, so a value stored at
                    // instance 1 is read back with 1.
                    return _dataModel.GetListData(viewName, instance);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Get the number of items in the list
            /// </summary>
            public long GetNumberOfListItems(string viewName)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("GetListItemValue(viewName={0})", viewName);
                    TraceLogger.Write(TraceLogger.ILListEditSwitch, _traceCategory, sMethodName);

                    // Counts the items stored for this one view only; other views' lists are not
                    // included.
                    return _dataModel.GetNumberOfListData(viewName);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Not used by this control.
            /// </summary>
            public void SynchronizeViews(string sRefViewName)
            {
            }

            /// <summary>
            /// Sets the input view as read only and also set deafult value.
            /// </summary>
            public void SetColumnProperties(string viewName, string viewType, string linkedView)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("SetColumnProperties(viewName={0}, viewType={1}, linkedView={2})", viewName, viewType, linkedView);
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    // A null or empty viewType means ViewType.none. Any other text must be an
                    // exact, case-sensitive enum member name or a number, or Enum.Parse throws an
                    // ArgumentException that is wrapped and rethrown.
                    ViewType vType = ViewType.none;

                    if (!string.IsNullOrEmpty(viewType))
                        vType = (ViewType)Enum.Parse(typeof(ViewType), viewType);

                    SetViewAttributes(viewName, vType, linkedView);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Typed form of SetColumnProperties; both reach the model's SetViewAttributes with the
            /// view name and linked view passed through unchanged.
            /// </summary>
            public void SetViewAttributes(string viewName, ViewType viewType, string linkedView)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("SetViewAttributes(viewName={0}, viewType={1}, linkedView={2})", viewName, viewType.ToString(), linkedView);
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    _dataModel.SetViewAttributes(viewName, viewType, linkedView);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Set the properties like 'width', 'visible' ,etc for the column.
            /// eg : mygrid.setcolumnproperty(1, "visible", "no", "fname");
            /// </summary>
            public void SetColumnProperty(PropertySetter setter, PropertyNames propertyName, string value, string viewName)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("SetColumnProperty(setterType={0}, propertyName={1}, value={2}, viewName={3})", 
                        setter, propertyName, value, viewName);
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    // Applies to a whole view; SetRowProperty and SetCellProperty narrow the
                    // setting to one instance.
                    _dataModel.SetColumnProperty(setter, propertyName, value, viewName);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Set the properties for the row - like pink, blue, hidden
            /// </summary>
            public void SetRowProperty(PropertySetter setter, PropertyNames propertyName, string value, long instance)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("SetRowProperty(setterType={0}, propertyName={1}, value={2}, instance={3})", setter, propertyName, value, instance.ToString());
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    // The instance is one-based here and passed on zero-based, so instance 1 is
                    // the model's row 0.
                    _dataModel.SetRowProperty(setter, propertyName, value, instance - 1);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Set properties for the cell - like backgroundcolor of a cell
            /// </summary>
            public void SetCellProperty(PropertySetter setter, PropertyNames propertyName, string value, string viewName, long instance)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("SetColumnProperty(setterType={0}, propertyName={1}, value={2}, viewName={3}, instance={4})", 
                        setter, propertyName, value, viewName, instance.ToString());
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    // Same one-based to zero-based shift as SetRowProperty; the view name picks
                    // the column within that row.
                    _dataModel.SetCellProperty(setter, propertyName, value, viewName, instance - 1);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Toggles the selection of the row
            /// </summary>
            public void SelectRow(long instance, bool selected)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("SelectRow(instance={0}, selected={1})", instance, selected);
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    // Sets or clears the flag for this one row only, unlike UpdateControlData,
                    // which clears every selection before selecting the posted row.
                    _dataModel.SelectRow(instance - 1, selected);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Checks whether the row is selected or not
            /// </summary>
            public bool IsRowSelected(long instance)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("IsRowSelected(instance={0})", instance);
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    return _dataModel.IsRowSelected(instance - 1);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Not supported by this control; only traces the call.
            /// </summary>
            public void DeleteSelectedRows()
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = "DeleteSelectedRows()";
                    // No row is removed: the call is only traced, so row counts and
                    // GetNumDeletedInst are unchanged by it.
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Select all the rows - select=true
            /// Deselect all the rows - select=false
            /// </summary>
            public void SelectAll(bool select)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("SelectAll(select={0})", select);
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    // The count is taken once before the loop. Each row goes through SelectRow, so
                    // it is traced and shifted to zero-based; with 0 rows nothing happens.
                    long numInstances = GetNumInstances();
                    if (select)
                    {
                        for (long i = 1; i <= numInstances; i++)
                            SelectRow(i, true);
                    }
                    else
                    {
                        for (long i = 1; i <= numInstances; i++)
                            SelectRow(i, false);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Row status is not kept by this control; always returns null.
            /// </summary>
            public string GetRowStatus(long instance)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("GetRowStatus(instance={0})", instance);
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    return null;
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Row status is not kept by this control; only traces the call.
            /// </summary>
            public void SetRowStatus(long instance, string status)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("SetRowStatus(instance={0}, status{1})", instance, status);
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Clears the current selection in the grid
            /// </summary>
            public void ClearSelectedRows()
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = "ClearSelectedRows()";
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    // UpdateControlData calls this before selecting the posted row; a renderAll
                    // with TRAVERSAL "1" calls the model's ClearRowSelection directly instead.
                    _dataModel.ClearRowSelection();
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Get the number of selected rows
            /// </summary>
            public long GetNumSelectedRows()
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = "GetNumSelectedRows()";
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    // RenderAsXML reads the same model count for "nsr" and to decide whether
                    // TRAVERSAL is reset.
                    return _dataModel.GetNumSelectedRows();
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Get the row number of the index pointed in the selection
            /// </summary>
            public long GetNthSelectedRow(long selectionIndex)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("GetNthSelectedRow(selectionIndex={0})", selectionIndex);
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    //The user enters the "selection" index; this needs to be converted to a row index
                    //Row index are 0 based; hence we subtract 1 below
                    return _dataModel.GetNthSelectedRow(selectionIndex - 1);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Not supported by this control; only traces the call.
            /// </summary>
            public void RemoveDeletedRows()
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = "RemoveDeletedRows()";
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Get the number of deleted instances
            /// </summary>
            public long GetNumDeletedInst()
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = "GetNumDeletedInst()";
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    // The model supplies this count; none of the delete methods in this class
                    // change it.
                    return _dataModel.GetNumDeletedInst();
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Get the number of instances rendered in control - included the deleted instances also
            /// </summary>
            public long GetNumInstancesEx()
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = "GetNumInstancesEx()";
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    // Includes deleted rows, so it can exceed GetNumInstances. The render loops
                    // and SetControlValue use GetNumInstances instead.
                    return _dataModel.GetTotalNoOfInstances();
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Not supported by this control; only traces the call.
            /// </summary>
            public void DeleteARow(long instance)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("DeleteARow(instance={0})", instance);
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }
            
            /// <summary>
            /// Not supported by this control; always returns null.
            /// </summary>
            public string GetControlValueEx(string viewName)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("GetControlValueEx(viewName={0})", viewName);
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    // Instance 0 is passed to the overload, which returns null for any instance.
                    return GetControlValueEx(viewName, 0);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }

            /// <summary>
            /// Not supported by this control; always returns null.
            /// </summary>
            public string GetControlValueEx(string viewName, long instance)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("GetControlValueEx(viewName={0}, instance{1})", viewName, instance);
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                    return null;
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }
            
            /// <summary>
            /// Deselects one row given its one-based instance, shifting it to zero-based as
            /// SelectRow(instance, false) does.
            /// </summary>
            private void CheckSelectedRows(long instance)
            {
                string sMethodName = string.Empty;
                try
                {
                    sMethodName = string.Format("CheckSelectedRows(instance={0})", instance);
                    TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
                    
                    _dataModel.SelectRow(instance - 1, false);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                }
            }
        #endregion

        #region helper fucntions

            #region Render helpers

                private void RenderRowInstance(RenderType renderType, long rowNo, XmlElement smpInstance, XmlDocument ownerDoc, bool isGridHidden = false)
                {
                    string sMethodName = string.Empty;
                    try
                    {
                        sMethodName = string.Format("RenderRowInstance(renderType={0}, rowNo={1})", renderType, rowNo);
                        TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

                        // rowNo arrives zero-based from the render loops. It is made one-based for
                        // the "rn" attribute and shifted back by one for each model read, so row 0
                        // is written as rn="1".
                        rowNo++;
                        smpInstance.SetAttribute("rn", rowNo.ToString());                        
                        
                        // Row properties for this render type go on the "r" element itself, before
                        // its "lnk" child is added.
                        _dataModel.AddRowPropertiesToXml(rowNo - 1, smpInstance, renderType);
                        
                        //Add the link to the child node
                        XmlElement linkNode = ownerDoc.CreateElement("lnk");
                        smpInstance.AppendChild(linkNode);
                        // Each link attribute is written only when its view exists in the model.
                        // For example, a control with no caption view gets "lnk" elements without
                        // "ca".
                        if (_dataModel.Views.ContainsKey("linkname"))
                            linkNode.SetAttribute("na", _dataModel.GetViewData(rowNo - 1, "linkname"));
                        
                        if (_dataModel.Views.ContainsKey("caption"))
                            linkNode.SetAttribute("ca", _dataModel.GetViewData(rowNo - 1, "caption"));

                        if (_dataModel.Views.ContainsKey("launchtype"))
                        {
                            string sLtype = _dataModel.GetViewData(rowNo - 1, "launchtype");
                            int lt = -1;
                            // launchtype appears only when it parses as an integer. "2" writes
                            // lt="2" and, if a target view exists, url from the row's target. "1"
                            // writes only lt, and "" or "x" write neither lt nor url. The target
                            // view is read only for launch type 2.
                            if (Int32.TryParse(sLtype, out lt))
                            {
                                linkNode.SetAttribute("lt", sLtype);
                                if (lt == 2 && _dataModel.Views.ContainsKey("target"))
                                {
                                    linkNode.SetAttribute("url", _dataModel.GetViewData(rowNo - 1, "target"));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
                    }
                }

            #endregion

            #region IDispose
            
            public void Dispose()
            {
                // This is the only caller of Dispose(bool). There is no finalizer, so the model
                // reference is dropped only when Dispose is called explicitly.
                Dispose(true);
            }
            private void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (_dataModel != null)
                    {
                        // After this, members that reach the model fail. Those inside a try block
                        // rethrow a wrapped NullReferenceException, while the selected-link
                        // properties throw it directly. A second Dispose finds null and does
                        // nothing.
                        _dataModel = null;
                    }
                }
            }
            #endregion
        #endregion
       
    }
}
