/*
 * Implements a server-side tree grid control that keeps its rows, column definitions, tree links,
 * selection and per-row mode flags in a CTreeGridDataModel and exchanges them with the browser as
 * XML. UpdateControlData reads a posted "c" element into the model, either as a bulk import or as
 * an ordinary post with scroll state, current row, edited cells, a check-all request and
 * selections. RenderAsXML writes a fresh "c" element with metadata, one "tn" element per rendered
 * node and paging attributes. Most row-addressed methods take 1-based rows and pass index minus
 * one to the model, while _curPageIndex, _noOfVisibleRows and _visibleSetStartIndex hold the
 * paging window shared by navigation, search, rendering and ResetControlValue. Sorting stores the
 * column and direction and hands the control itself to the model as the IComparer, and
 * GetNumInstancesEx should run before a sequence of GetControlValueEx calls, which read deleted
 * rows first and then live rows through a shared offset.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Norvano.VW.RT.Web.Controls.Data;
using Norvano.VW.RT.Web.Core;
using Norvano.VW.RT.Web.Utility;
using Norvano.VW.RT.Web.Logger;

namespace Norvano.VW.RT.Web.Controls
{
    [Serializable()]
    public class TreeGrid : ITreeGridControl, IComparer<RowInstanceData>
    {

        /// <summary>
        /// Shared by every TreeGrid instance, so enabling its info or error level turns on the
        /// Trace.WriteLineIf output of all grids at once; the few members that call TraceLogger use
        /// that class's own switches instead.
        /// </summary>
        private static System.Diagnostics.TraceSwitch m_ILTraceSwitch = new System.Diagnostics.TraceSwitch("ILMLSwitch", "ILMLSwitch");

        /// <summary>
        /// Control name given by SetIdentity; it is the "n" attribute of the rendered "c" element
        /// and the key RenderAsXML uses to find and remove the element left by an earlier render.
        /// </summary>
        private string _controlName;
        /// <summary>
        /// Either "RSTreeGrid" or "RSTree", chosen in SetIdentity; written as the "ct" attribute on
        /// complete renders only.
        /// </summary>
        private string _controlType;
        /// <summary>
        /// Holds every row, column definition, tree link, selection flag, deleted-row record and
        /// context entry; nearly all public members delegate here, and Dispose sets it to null,
        /// after which those members fail.
        /// </summary>
        private CTreeGridDataModel _dataModel = new CTreeGridDataModel();
        /// <summary>
        /// Page size set by SetPageRowCount and written as the metadata "vr" attribute. It is the
        /// divisor in MoveLastPage, GetTotalNumberOfPages and MoveBeyondLastPage, so a value of
        /// zero makes those throw DivideByZeroException, wrapped by their catch blocks.
        /// </summary>
        private long _noOfVisibleRows;
        /// <summary>
        /// 1-based visible-node position of the first row on the current page. With buffered rows,
        /// RenderRowInstance writes only positions from this value through this value plus
        /// _noOfVisibleRows minus one, and it is sent to the client as "si".
        /// </summary>
        private long _curPageIndex = 1;   // this must be 1
        /// <summary>
        /// Row count from SetVisibleRowCount, kept apart from _noOfVisibleRows; only the search
        /// code reads it, to offset the MoveToRow target and to clamp the scroll start after a
        /// match.
        /// </summary>
        private long _pageRowCount;
        /// <summary>
        /// Offset between GetControlValueEx instance numbers and live row numbers; it grows by one
        /// for each distinct deleted instance read and is reset by GetNumInstancesEx,
        /// RemoveDeletedRows and ClearLocalData.
        /// </summary>
        private long _deleteCount;
        /// <summary>
        /// Last deleted instance GetControlValueEx counted, so reading several columns of the same
        /// deleted row raises _deleteCount only once.
        /// </summary>
        private long _curDeleteInst;
        private string _zoomTask;
        /// <summary>
        /// Backs BufferedRows. When true, rendering writes only rows inside the page window and
        /// descends only into expanded nodes; the flag is also sent as the "b" attribute.
        /// </summary>
        private bool _bufferedRows;
        /// <summary>
        /// Sort column, direction and data type captured by SortData before the model sort runs;
        /// Compare reads all three on every comparison.
        /// </summary>
        private string _sortView;
        private bool _sortAscending;
        private string _sortDataType;
        /// <summary>
        /// 1-based start of the rows the client last showed, taken from the posted "vsi" attribute
        /// or set by a search hit. It drives the page recentring in RenderAsXML, is echoed back as
        /// both "vsi" and "vsp", and is the last fallback row in SetControlValue.
        /// </summary>
        private long _visibleSetStartIndex = 1;
        private string _traceCategory = string.Empty;
        /// <summary>
        /// Render type the parameterless RenderAsXML uses; renderNone means that call writes
        /// nothing. RenderTypeAs describes how renderForExport locks it.
        /// </summary>
        RenderType _renderType = RenderType.renderNone;


        /// <summary>
        /// Runs before SetIdentity, so _controlName is still null here and the category reads
        /// "TreeGrid()" until SetIdentity rebuilds it with the name. The remaining assignments
        /// restate the field initialisers.
        /// </summary>
        public TreeGrid()
        {
            _traceCategory = string.Format("TreeGrid({0})", _controlName);
            _noOfVisibleRows = 0;
            _curPageIndex = 1;
            _deleteCount = 0;
            _curDeleteInst = 0;
            _visibleSetStartIndex = 1;
        }

        /// <summary>
        /// Returns the model's context entry for contextName. Like most public members here, it
        /// writes its call description when the switch's info level is on and, on any exception,
        /// writes the message at error level and throws a new Exception whose message joins the
        /// trace category, the call description and the original message, keeping the original as
        /// InnerException.
        /// </summary>
        public object GetContextValue(string contextName)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("GetContextValue(contextName={0})", contextName);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                return _dataModel.ContextData[contextName];
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetContextValue() ", traceInfo));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }  
        }

        /// <summary>
        /// Stores contextValue in the same model context map that rendering and row resolution
        /// read, for example CCT_CURRENTROW, HSCROLL_POS and TRAVERSAL.
        /// </summary>
        public void SetContextValue(string contextName, object contextValue)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SetContextValue(contextName={0}, contextValue={1})", contextName, contextValue);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                _dataModel.ContextData[contextName] = contextValue;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SetContextValue() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        public void SetControlProperty(PropertySetter setterType, PropertyNames propertyName, string value)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SetControlProperty(setterType={0}, propertyName={1}, value={2})", setterType, propertyName, value);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                _dataModel.SetControlProperty(setterType, propertyName, value);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SetControlProperty() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Row properties take a 1-based instance and reach the model as a 0-based index, so
        /// instance 1 becomes index 0.
        /// </summary>
        public void SetRowProperty(PropertySetter setter, PropertyNames propertyName, string value, long instance)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SetRowProperty(setterType={0}, propertyName={1}, value={2}, instance={3})", setter, propertyName, value, instance.ToString());
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                _dataModel.SetRowProperty(setter, propertyName, value, instance - 1);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SetRowProperty() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Same 1-based to 0-based shift as SetRowProperty, applied to one cell identified by its
        /// view name and row.
        /// </summary>
        public void SetCellProperty(PropertySetter setter, PropertyNames propertyName, string value, string viewName, long instance)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SetColumnProperty(setterType={0}, propertyName={1}, value={2}, viewName={3}, instance={4})", setter, propertyName, value, viewName, instance.ToString());
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                _dataModel.SetCellProperty(setter, propertyName, value, viewName, instance - 1);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SetColumnProperty() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }          
        }

        public void SetIdentity(string name)
        {
            string traceInfo = string.Empty;
        }

        /// <summary>
        /// Applies one posted "c" element to the model. An importflag of "true" selects the bulk
        /// import path, which clears the data and rebuilds rows from the "id" children; otherwise
        /// the element is an ordinary post carrying scroll state, the current row, edited cells, a
        /// check-all request and row selections, applied in that order. Row numbers in the XML are
        /// 1-based "rn" attributes.
        /// </summary>
        public void UpdateControlData(XmlNode controlNode)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "UpdateControlData()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                // Returns before reading the XML when the model is not Updatable, so neither
                // import nor ordinary posts change anything.
                if (!_dataModel.Updatable)
                    return;

                #region Controldata update
                // The cast requires controlNode to be an element; any other node type throws
                // InvalidCastException, which the catch wraps.
                XmlElement controlElem = (XmlElement)controlNode;

                #region "Importflag  update"

                // Import path. Every row arrives with its own "modeflag" child, which decides
                // whether it becomes a deleted record or a live row.
                if (controlElem.GetAttribute("importflag") == "true")
                {
                    #region "Check All"

                    // The loop runs from 0 to numInstances inclusive: rows 1 to numInstances are
                    // written directly and row 0 goes through SetControlValue's current-row
                    // lookup. The checkbox and visibility test does not depend on row, so it
                    // admits either every row or none.
                    if (controlElem.GetAttribute("clmnchkAll") == "true")
                    {
                        long numInstances = GetNumInstances();
                        string chkAllViewName = controlElem.GetAttribute("chkViewName");
                        string chkValue = controlElem.GetAttribute("chkValue");
                        ViewInfo chkViewInfo = _dataModel.GetViewInfo(chkAllViewName);
                        for (int row = 0; row <= numInstances; row++)
                        {

                            if (chkViewInfo.ColumnType == ViewType.checkbox && chkViewInfo.Visible)
                            {
                                SetControlValue(chkAllViewName, chkValue, row);
                            }
                        }
                    }
                    #endregion

                    // Clears model data, deleted-row records, the GetControlValueEx cursor and the
                    // paging window before the imported rows are rebuilt; rows are then re-added
                    // with AddNewInstance as their data arrives.
                    Clear();

                    #region "Import Response Parsing"

                    if (controlElem.SelectSingleNode("id") != null)
                    {
                        foreach (XmlElement rowInstance in controlElem.SelectSingleNode("id").ChildNodes)
                        {
                            // Only the first row's column names are checked: each name other than
                            // "modeflag" must be a view of this grid, otherwise the import stops
                            // with an exception naming the column. Later rows are not checked
                            // here.
                            if (rowInstance == controlElem.SelectSingleNode("id").FirstChild)
                            {
                                foreach (XmlElement viewData in rowInstance.ChildNodes)
                                {
                                    if (viewData.GetAttribute("n") != "modeflag")
                                    {
                                        #region check whether the source file contains the columns belongs to this tree grid

                                        try
                                        {
                                            if (!_dataModel.IsViewExists(viewData.GetAttribute("n")))
                                                throw new Exception("The Source Excel Contains Invalid Column::" + viewData.GetAttribute("n"));
                                        }
                                        catch (Exception ex)
                                        {
                                            throw new Exception(ex.Message, ex);
                                        } 
                                        #endregion
                                    }
                                }
                            }

                            // The updatable test uses the posted rn before any deletion offset.
                            // The instance computed next subtracts the deleted records counted so
                            // far; for example, if rn 1 was recorded as deleted and
                            // GetNumDeletedInst then returns 1, rn 2 lands on live instance 1.
                            if (_dataModel.IsRowUpdatable((Convert.ToInt64(rowInstance.GetAttribute("rn")) - 1)))
                            {
                                // cache number of deleted instances
                                long numDelInst = _dataModel.GetNumDeletedInst();

                                // get the actual instance number
                                // because we are deleting instances in the caller data model.
                                long instance = Convert.ToInt64(rowInstance.GetAttribute("rn")) - numDelInst;

                                // Hack as per the model implementation
                                // check to make sure that data corresponding to next instance exists
                                // if the data exists then no need to add a new instance
                                // else go on adding new instance

                                foreach (XmlElement viewData in rowInstance.ChildNodes)
                                {
                                    if (viewData.GetAttribute("n") == "modeflag")
                                    {
                                        // Children are read in document order. A "D" flag records
                                        // the row as a deleted instance at position numDelInst,
                                        // copies every child of the row into that record,
                                        // including the flag itself and children before it, and
                                        // breaks, so no later child of that row reaches the live
                                        // data.
                                        if (viewData.GetAttribute("v") == "D")
                                        {
                                            _dataModel.AddNewDeletedInstance(numDelInst, Convert.ToInt64(rowInstance.GetAttribute("rn")));
                                            foreach (XmlElement viewInfo in rowInstance.ChildNodes)
                                            {
                                                _dataModel.SetDelInsViewData(numDelInst, viewInfo.GetAttribute("n"), viewInfo.GetAttribute("v"));
                                            }
                                            break;
                                        }
                                        else
                                        {
                                            // Any other flag ensures the live row exists and
                                            // stores the flag as posted; AddNewInstance is skipped
                                            // when the row is already present, so the children of
                                            // one row all reuse it.
                                            if (!_dataModel.Contains(instance - 1))
                                            {
                                                _dataModel.AddNewInstance(instance);
                                            }

                                            _dataModel.SetModeFlag((instance - 1), viewData.GetAttribute("v"));
                                        }
                                    }
                                    else
                                    {
                                        if (!_dataModel.Contains(instance - 1))
                                        {
                                            _dataModel.AddNewInstance(instance);
                                        }
                                        // Cells are written only when both the column and this
                                        // cell are updatable. A visible combobox writes through
                                        // its ViewName; a hidden combobox writes under the posted
                                        // name only when it has no LinkedVisibleViewName, so a
                                        // hidden combobox with a linked visible view receives
                                        // nothing here. Other column types write the posted value
                                        // directly.
                                        ViewInfo viewInfo = _dataModel.GetViewInfo(viewData.GetAttribute("n"));
                                        //suppress when column in Admin is Upadatable=NO
                                        if (viewInfo.ColumnUpdatable && _dataModel.IsCellUpdatable((instance - 1), viewData.GetAttribute("n")))
                                        {
                                            #region "Combobox"

                                            if (viewInfo.ColumnType == ViewType.combobox)
                                            {
                                                if (viewInfo.Visible)
                                                {
                                                    _dataModel.SetViewData((instance - 1), viewInfo.ViewName, viewData.GetAttribute("v"));
                                                }
                                                else if (string.IsNullOrEmpty(viewInfo.LinkedVisibleViewName))
                                                {
                                                    _dataModel.SetViewData((instance - 1), viewData.GetAttribute("n"), viewData.GetAttribute("v"));
                                                }
                                            }

                                            #endregion
                                            else
                                                _dataModel.SetViewData((instance - 1), viewData.GetAttribute("n"), viewData.GetAttribute("v"));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    #endregion
                }

                #endregion
                else
                {
                    // Ordinary post path. A non-empty "vsi" replaces the remembered scroll start;
                    // an absent attribute leaves the previous value.
                    if (controlElem.GetAttribute("vsi") != string.Empty)
                    {
                        _visibleSetStartIndex = Convert.ToInt64(controlElem.GetAttribute("vsi"));
                    }

                    #region "CurrentRow"

                    // The posted current row is stored as a string in both CCT_CURRENTROW and
                    // HLP_CURRENTROW; an empty "cr" sets both to null, which Convert.ToInt64 reads
                    // as 0 in SetControlValue and GetControlValue, triggering their fallback
                    // lookups.
                    string curr_row = controlElem.GetAttribute("cr");
                    if (controlElem.GetAttribute("cr") != string.Empty)
                    {
                        _dataModel.ContextData["CCT_CURRENTROW"] = curr_row;
                        _dataModel.ContextData["HLP_CURRENTROW"] = curr_row;
                    }
                    else
                    {
                        _dataModel.ContextData["CCT_CURRENTROW"] = null;
                        _dataModel.ContextData["HLP_CURRENTROW"] = null;
                    }

                    #endregion

                    #region "HScrolPos"

                    // Scroll positions are overwritten only when posted non-empty, so an omitted
                    // "hsp" keeps the value RenderAsXML will send back as "hsp".
                    string hscrollpos = controlElem.GetAttribute("hsp");
                    string vscrollpos = controlElem.GetAttribute("vsp");
                    if (controlElem.GetAttribute("hsp") != string.Empty)
                    {
                        _dataModel.ContextData["HSCROLL_POS"] = hscrollpos;
                    }
                    if (controlElem.GetAttribute("vsp") != string.Empty)
                    {
                        _dataModel.ContextData["VSCROLL_POS"] = vscrollpos;
                    }

                    #endregion

                    #region "HLPCurrentRow"

                    String visibleSetStartIndex_Attr = controlElem.GetAttribute("vsi");
                    String row_Index_Attribute = controlElem.GetAttribute("ri");
                    // HLP_CURRENTROW is recomputed only when the posted row index differs from
                    // "cr". An empty "cr" counts as a difference.
                    if (controlElem.GetAttribute("vsi") != string.Empty
                        && controlElem.GetAttribute("ri") != string.Empty
                        && (curr_row == string.Empty || Convert.ToInt64(row_Index_Attribute) != Convert.ToInt64(curr_row)))
                    {
                        // Example: vsi 11, ri 3 and cr 5 give 11 + 3 - 1 = 13, the absolute row of
                        // the third line shown. Unlike the string stored from "cr", this value is
                        // a long.
                        _dataModel.ContextData["HLP_CURRENTROW"] = Convert.ToInt64(visibleSetStartIndex_Attr) + Convert.ToInt64(row_Index_Attribute) - 1;
                    }

                    #endregion

                    #region " Instance data Update Process"

                    // Edited rows. Each updatable row first gets an empty modeflag, which through
                    // SetRowStatus appends the row when rn is one past the last instance and
                    // otherwise marks it "I" when its flag was "I", empty or null, and "U" in
                    // every other case.
                    if (controlElem.SelectSingleNode("id") != null)
                    {
                        foreach (XmlElement rowInstance in controlElem.SelectSingleNode("id").ChildNodes)
                        {
                            // Unlike the import path, rows here address live instances directly by
                            // rn, without any deleted-row offset, and a missing rn attribute fails
                            // the whole update.
                            long instance = Convert.ToInt64(rowInstance.Attributes["rn"].Value);

                            if (this._dataModel.IsRowUpdatable((instance - 1)))
                            {
                                #region Default ModeFlag

                                SetControlValue("modeflag", string.Empty, instance);

                                #endregion

                                string viewName = string.Empty;

                                foreach (XmlElement viewData in rowInstance.ChildNodes)
                                {
                                    // The short names "ex", "nid" and "pnid" are the attributes
                                    // RenderRowInstance writes on each "tn" element; they are
                                    // mapped to the views __nodeexpand, __nodeid and
                                    // __parentnodeid so the client's expand state and tree links
                                    // reach the model.
                                    viewName = viewData.Attributes["n"].Value;

                                    if (string.CompareOrdinal(viewName, "ex") == 0)
                                    {
                                        viewName = "__nodeexpand";
                                    }
                                    else if (string.CompareOrdinal(viewName, "nid") == 0)
                                    {
                                        viewName = "__nodeid";
                                    }
                                    else if (string.CompareOrdinal(viewName, "pnid") == 0)
                                    {
                                        viewName = "__parentnodeid";
                                    }

                                    // Columns that are not ColumnUpdatable are skipped; a cell
                                    // with no "v" attribute is written as an empty string rather
                                    // than left unchanged.
                                    if (_dataModel.GetViewInfo(viewName).ColumnUpdatable)
                                    {
                                        SetControlValue(viewName, viewData.Attributes["v"] == null ? string.Empty : viewData.Attributes["v"].Value, instance);
                                    }
                                }
                            }
                        }
                    }

                    #endregion

                    #region "Check All"

                    // Check-all runs after the cell edits, so it overrides any value posted for
                    // the same checkbox column. Each admitted row also gets an empty modeflag,
                    // marking it inserted or updated like an edited row.
                    if (controlElem.GetAttribute("clmnchkAll") == "true")
                    {
                        long numInstances = GetNumInstances();
                        string chkAllViewName = controlElem.GetAttribute("chkViewName");
                        string chkValue = controlElem.GetAttribute("chkValue");
                        ViewInfo chkViewInfo = _dataModel.GetViewInfo(chkAllViewName);
                        for (int row = 0; row <= numInstances; row++)
                        {
                            // The updatable test uses the row being written. Row 0 keeps the last
                            // row index (numInstances - 1).
                            if (chkViewInfo.ColumnType == ViewType.checkbox && chkViewInfo.Visible && _dataModel.IsRowUpdatable(((row > 0 ? row : numInstances) - 1)))
                            {
                                SetControlValue("modeflag", string.Empty, row);
                                SetControlValue(chkAllViewName, chkValue, row);
                            }
                        }
                    }
                    #endregion

                    #region "SelectedRowres"

                    // Selection state posted under "sri": each child names a row by "rn" and
                    // selects it when "sel" is "1", deselecting it for any other value; rows that
                    // are not updatable keep their selection.
                    if (controlElem.SelectSingleNode("sri") != null)
                    {
                        foreach (XmlElement indexInfo in controlElem.SelectSingleNode("sri").ChildNodes)
                        {
                            if (_dataModel.IsRowUpdatable(Convert.ToInt64(indexInfo.Attributes["rn"].Value) - 1))
                                SelectRow(Convert.ToInt64(indexInfo.Attributes["rn"].Value), (indexInfo.Attributes["sel"].Value == "1" ? true : false));
                        }
                    }

                    #endregion
                }

                #endregion
            }
            catch (Exception exception)
            {
                // This catch rethrows with the bare message, without the trace category or call
                // description used elsewhere.
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("TreeGrid({0}) - UpdateControlData() ", _controlName));
                throw new Exception(exception.Message, exception);
            }
        }

        public RenderType RenderTypeAs
        {
            get { return _renderType; }
            // Once the pending type is renderForExport, every later assignment is ignored,
            // including renderNone; only the two-argument RenderAsXML clears it, by writing the
            // field directly when it renders for export or modified.
            set
            {
                TraceLogger.WriteInfo(TraceLogger.ILEditSwitch, _traceCategory, string.Format("Setting Render Type \"{0}\" over \"{1}\"", value, _renderType));
                if (_renderType == RenderType.renderForExport)
                    return;

                _renderType = value;
            }
        }

        /// <summary>
        /// Writes this control's "c" element under controlInfoNode. renderComplete writes metadata and
        /// all instance data. renderModified writes instance data only. renderListItems skips the
        /// header element. The page window is recentred before rendering on export and on modified
        /// renders.
        /// </summary>
        public void RenderAsXML(RenderType renderType, XmlNode controlInfoNode)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("RenderAsXML(renderType={0})", renderType);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                // Count of visible nodes; it caps the recentring target below and is sent as "tr".
                long len = GetNumVisibleNodes();
                long halfVisibleRows;

                // Setting the current context row to '0' for X-Syn scenarios
                SetContextValue("POST_CURRENTROW", "0");

                XmlElement controlElement = null;
                // Export and modified renders consume the pending render type and may recentre the
                // page window on the client's scroll start.
                if (renderType == RenderType.renderForExport || renderType == RenderType.renderModified)
                {
                    _renderType = RenderType.renderNone;

                    // halfVisibleRows is _noOfVisibleRows / 3 with integer division, so a page of
                    // 30 gives 10 and a page of 2 gives 0.
                    halfVisibleRows = _noOfVisibleRows / 3;
                    long moveToIndex = _visibleSetStartIndex + halfVisibleRows;

                    // bug fix 32195
                    // make sure that the page number doesn't go beyond the
                    // number of visible nodes
                    if (moveToIndex > len)
                    {
                        moveToIndex = len;
                    }

                    // The window moves only when the client's start, or the point a third of a
                    // page below it, lies after _curPageIndex and no further than _curPageIndex +
                    // _noOfVisibleRows. Example with page 30, _curPageIndex 1 and 200 visible
                    // nodes: vsi 21 gives moveToIndex 31, both inside, and since 21 > 11 the new
                    // start is 21 - 10 = 11; vsi 5 also qualifies but 5 <= 11, so the start stays
                    // 1; vsi 100 lies outside and nothing changes.
                    if ((_visibleSetStartIndex > _curPageIndex && _visibleSetStartIndex <= _curPageIndex + _noOfVisibleRows) || (moveToIndex > _curPageIndex && moveToIndex <= _curPageIndex + _noOfVisibleRows))
                    {
                        if (_visibleSetStartIndex > halfVisibleRows + 1)
                        {
                            _curPageIndex = _visibleSetStartIndex - halfVisibleRows;
                        }
                        else
                        {
                            _curPageIndex = 1;
                        }
                    }
                }

                bool isGridHidden = false;

                #region "ModifedRender"

                // A modified render of a grid that is not Initializable or not ReRenderable writes
                // no element at all; ResetControlValue first rewrites the current page with
                // default values.
                if (renderType == RenderType.renderModified)
                {
                    if (!_dataModel.Initializable || !_dataModel.ReRenderable)
                    {
                        //To avoid unwanted validations during save completion
                        ResetControlValue();
                        return;
                    }
                }

                #endregion

                #region "Header-Create <C> start element"

                // Any "c" element already holding this control's name is removed first, so
                // repeated renders into the same parent leave a single element. List-item renders
                // skip the header and append nothing here.
                if (renderType != RenderType.renderListItems)
                {
                    XmlNode staleCtrlElem = controlInfoNode.SelectSingleNode("c[@n=\"" + _controlName + "\"]");
                    if (staleCtrlElem != null)
                        controlInfoNode.RemoveChild(staleCtrlElem);

                    controlElement = controlInfoNode.OwnerDocument.CreateElement("c");
                    controlInfoNode.AppendChild(controlElement);
                    controlElement.SetAttribute("n", _controlName);

                    controlElement.SetAttribute("b", this.BufferedRows ? "1" : "0");
                    _dataModel.AddControlPropertiesToXml(controlElement, renderType);

                    // Complete renders also carry "ct"; a grid that is not Initializable leaves
                    // the element with only its name, buffer flag, control properties and type,
                    // after resetting the current page to defaults.
                    if (renderType == RenderType.renderComplete)
                    {
                        controlElement.SetAttribute("ct", _controlType);
                        if (!_dataModel.Initializable)
                        {
                            ResetControlValue();
                            return;
                        }
                    }

                    // A grid that is not Renderable is still described on a complete render, but
                    // with isGridHidden set: its columns get "sv"="n" and no cells are written. A
                    // modified render of such a grid stops here, leaving the element with only its
                    // name, buffer flag and control properties.
                    if (!_dataModel.Renderable)
                    {
                        if (renderType == RenderType.renderComplete)
                        {
                            isGridHidden = true;
                        }
                        else if (renderType == RenderType.renderModified)
                        {
                            ResetControlValue();
                            return;
                        }
                    }

                    controlElement.SetAttribute("si", _curPageIndex.ToString());
                    // Export output omits the horizontal scroll position and the selected-row
                    // count. During a traversal, marked by TRAVERSAL "1", "nsr" is forced to "0".
                    if (renderType != RenderType.renderForExport)
                    {
                        controlElement.SetAttribute("hsp", (string)_dataModel.ContextData["HSCROLL_POS"]);
                        if (_dataModel.ContextData["TRAVERSAL"] != null && (string)_dataModel.ContextData["TRAVERSAL"] == "1")
                        {
                            controlElement.SetAttribute("nsr", "0");
                        }
                        else
                        {
                            controlElement.SetAttribute("nsr", _dataModel.GetNumSelectedRows().ToString());
                        }
                    }
                }

                #endregion

                // The traversal also clears the model's selection here, after "nsr" was written
                // and before rows are rendered, so every "tn" then carries sel "0". This runs on
                // export renders too.
                if (_dataModel.ContextData["TRAVERSAL"] != null && (string)_dataModel.ContextData["TRAVERSAL"] == "1")
                {
                    _dataModel.ClearRowSelection();
                }

                #region "MetaData"
                string displayvalue;
                // Metadata is written on complete renders only: the page size as "vr" and one "vw"
                // per visible column under "vi", in the order of the model's Views values.
                if (renderType == RenderType.renderComplete)
                {
                    System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "Creating metadata node", _traceCategory);
                    XmlElement metaElem = controlInfoNode.OwnerDocument.CreateElement("md");
                    controlElement.AppendChild(metaElem);
                    metaElem.SetAttribute("vr", _noOfVisibleRows.ToString());

                    XmlElement viewInfoElem = controlInfoNode.OwnerDocument.CreateElement("vi");
                    metaElem.AppendChild(viewInfoElem);

                    System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "View information ", _traceCategory);
                    foreach (ViewInfo viewInfo in _dataModel.Views.Values)
                    {
                        if (viewInfo.Visible)
                        {
                            XmlElement viewElement = controlInfoNode.OwnerDocument.CreateElement("vw");
                            viewInfoElem.AppendChild(viewElement);
                            viewElement.SetAttribute("n", viewInfo.ViewName);
                            _dataModel.AddColumnPropertiesToXml(viewInfo, viewElement, renderType);

                            // Columns that are not ColumnInitializable get only their name and
                            // column properties; type, data type, tree marker and list, default or
                            // precision data follow only for initialisable columns.
                            if (viewInfo.ColumnInitializable)
                            {
                                if (isGridHidden)
                                {
                                    viewElement.SetAttribute("sv", "n");
                                }

                                viewElement.SetAttribute("vt", viewInfo.ColumnType.ToString());
                                viewElement.SetAttribute("dt", viewInfo.DataType);

                                #region "TreeColumn"

                                // The column whose name matches the model's TreeColumn, compared
                                // ordinally, is marked "tc"="y".
                                if (string.CompareOrdinal(_dataModel.TreeColumn, viewInfo.ViewName) == 0)
                                {
                                    viewElement.SetAttribute("tc", "y");
                                }

                                #endregion

                                if (viewInfo.ColumnType == ViewType.combobox)
                                {
                                    #region "ListData"

                                    XmlElement listDataElem = controlInfoNode.OwnerDocument.CreateElement("ld");
                                    viewElement.AppendChild(listDataElem);

                                    // Combobox columns always get an "ld" element, but its "r"
                                    // items and the column default "v" are written only when
                                    // ListData is not null.
                                    if (viewInfo.ListData != null)
                                    {
                                        foreach (ViewData viewData in viewInfo.ListData)
                                        {
                                            XmlElement rowElement = controlInfoNode.OwnerDocument.CreateElement("r");
                                            listDataElem.AppendChild(rowElement);
                                            rowElement.SetAttribute("v", viewData.Value);
                                        }

                                        viewElement.SetAttribute("v", _dataModel.GetColumnDefault(viewInfo.ViewName));
                                    }

                                    #endregion
                                }
                                else if (viewInfo.ColumnType == ViewType.checkbox)
                                {
                                    #region "Checkbox OSV"
                                    // Checkbox columns send the on-state value kept in the context
                                    // entry named CCT_ON_STATE_VALUE_ followed by the view name,
                                    // plus the column default.
                                    viewElement.SetAttribute("osv", (string)_dataModel.ContextData["CCT_ON_STATE_VALUE_" + viewInfo.ViewName]);
                                    viewElement.SetAttribute("v", _dataModel.GetColumnDefault(viewInfo.ViewName));
                                    #endregion
                                }
                                else
                                {
                                    // For other columns a context entry CCT_<view>_PRECISION, when
                                    // readable, overwrites the column's stored PrecisionValue
                                    // before it is written as "prec", so the override persists in
                                    // the ViewInfo for later renders. Any exception from the
                                    // lookup or its ToString falls to the catch, which writes the
                                    // stored PrecisionValue unchanged.
                                    try
                                    {
                                        displayvalue = _dataModel.ContextData["CCT_" + viewInfo.ViewName + "_PRECISION"].ToString();
                                        if (displayvalue != null)
                                        {
                                            _dataModel.GetViewInfo(viewInfo.ViewName).PrecisionValue = displayvalue;
                                        }
                                        viewElement.SetAttribute("prec", _dataModel.GetViewInfo(viewInfo.ViewName).PrecisionValue);
                                    }
                                    catch (Exception)
                                    {
                                        viewElement.SetAttribute("prec", _dataModel.GetViewInfo(viewInfo.ViewName).PrecisionValue);
                                    }
                                }
                            }
                        }
                    }
                }


                #endregion

                #region "InstanceData"

                if (renderType == RenderType.renderComplete || renderType == RenderType.renderModified)
                {
                    System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "Start Creating Instance data ", _traceCategory);

                    int rowNo = 0;
                    int currRow = 0;

                    // see as to if the traversal changed the current context row.
                    // and display the top row as context row's index.
                    if (_dataModel.GetNumSelectedRows() <= 0)
                    {
                        // With no selected rows the traversal flag is set back to "0"; this check
                        // runs after the traversal clear above.
                        _dataModel.ContextData["TRAVERSAL"] = "0";
                    }

                    XmlElement instanceIdElement = controlInfoNode.OwnerDocument.CreateElement("id");
                    controlElement.AppendChild(instanceIdElement);

                    // Rows are rendered depth-first from each root in GetRootNodes order; rowNo is
                    // passed by reference so the position keeps counting across roots. An empty or
                    // null root list leaves the "id" element empty.
                    List<long> rootNodes = _dataModel.GetRootNodes();
                    if (rootNodes != null && rootNodes.Count > 0)
                    {
                        currRow = (int)_curPageIndex - 1;
                        string currentContextNodeId = string.Empty;
                        if (BufferedRows &&_curPageIndex != 0)
                        {
                            currentContextNodeId = _dataModel.GetNodeId(currRow);
                        }

                        foreach (long rootId in rootNodes)
                        {
                            RenderRowInstance(renderType, string.Empty, rootId, instanceIdElement, controlInfoNode.OwnerDocument, isGridHidden, 1, ref rowNo);
                        }
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "No Parent Element Found", _traceCategory);
                    }

                    System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "End Creating Instance data ", _traceCategory);

                    // "tr" is the visible-node count taken at the start of this render, and "tic"
                    // the live instance count from the model.
                    controlElement.SetAttribute("tr", len.ToString());
                    // Total Instance Count
                    controlElement.SetAttribute("tic", _dataModel.GetNoOfInstances().ToString());
                }

                #endregion

                // Both attributes carry _visibleSetStartIndex. The VSCROLL_POS context entry is
                // not read here, but a search hit sets it and _visibleSetStartIndex to the same
                // value.
                controlElement.SetAttribute("vsi", _visibleSetStartIndex.ToString());
                controlElement.SetAttribute("vsp", _visibleSetStartIndex.ToString());


                return;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("TreeGrid({0}) - RenderAsXML() ", _controlName));
                throw new Exception(exception.Message, exception);
            }
        }

        /// <summary>
        /// Renders with the pending RenderTypeAs and returns without output when it is renderNone.
        /// Export and modified renders reset the pending type to renderNone, so a second call
        /// renders nothing until the type is set again; a pending renderComplete is not reset and
        /// renders on every call.
        /// </summary>
        public void RenderAsXML(XmlNode controlInfoNode)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "RenderAsXML()";
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, traceInfo);

                if (RenderTypeAs == RenderType.renderNone)
                {
                    return;
                }
                this.RenderAsXML(RenderTypeAs, controlInfoNode);
                return;
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", traceInfo, exception.Message), exception);
            }
        }

        /// <summary>
        /// Exposes the model's view dictionary, keyed by view name; rendering and searching iterate
        /// its Values, and AppendSelectedRows its Keys.
        /// </summary>
        public Dictionary<string, ViewInfo> Views
        {
            get
            {
                return _dataModel.Views;
            }
        }

        /// <summary>
        /// Registers a column in the model; the overload with isTreeColumn passes that flag to the
        /// model as well.
        /// </summary>
        public void AddView(string viewName, bool visible, string dataType, string helpView, string precisionValue)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("AddView(viewName={0}, visible={1}, dataType={2}, helpView={3}, precisionValue={4})", viewName, visible, dataType, helpView, precisionValue);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                _dataModel.AddViewInfo(viewName, visible, dataType, helpView, precisionValue);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - AddView() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }          
        }

        public string GetDataType(string viewName)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("GetDataType(viewName={0})", viewName);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                return _dataModel.GetDataType(viewName);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - AddView() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        public string GetPrecision(string viewName)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("GetPrecision(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, traceInfo);
                return _dataModel.GetPrecision(viewName);
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", traceInfo, exception.Message), exception);
            }
        }

        /// <summary>
        /// The trace category is rebuilt before the first trace line, so this call and every later
        /// one is logged under the new name. Any controlType other than RSTreeGrid is recorded as
        /// "RSTree".
        /// </summary>
        public void SetIdentity(string name, ControlType controlType)
        {
            string traceInfo = string.Empty;
            try
            {
                _traceCategory = string.Format("TreeGrid({0})", name);
                traceInfo = string.Format("SetIdentity(name={0}, ControlType={1})", name, controlType);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                _controlName = name;

                if (controlType == ControlType.RSTreeGrid)
                {
                    this._controlType = "RSTreeGrid";
                }
                else
                {
                    this._controlType = "RSTree";
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SetIdentity() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Shorthand for row 1, not for the current row; pass instance 0 to the three-argument
        /// overload for current-row resolution.
        /// </summary>
        public void SetControlValue(string viewName, string value)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SetControlValue(viewName={0}, value={1})", viewName, value);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                SetControlValue(viewName, value, 1);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SetControlValue() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Writes one cell of a 1-based row, appending a new row when instance is exactly one past
        /// the last.
        /// </summary>
        public void SetControlValue(string viewName, string value, long instance)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SetControlValue(viewName={0}, value={1}, instance={2})", viewName, value, instance);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                // Instance 0 means the current row: CCT_CURRENTROW first, then POST_CURRENTROW,
                // then the client's scroll start. Example: after a post with an empty "cr" and a
                // render, which sets POST_CURRENTROW to "0", both lookups give 0 and a vsi of 21
                // sends the write to row 21. Only the POST_CURRENTROW lookup is guarded; an
                // exception reading CCT_CURRENTROW propagates.
                if (instance == 0)
                {
                    instance = Convert.ToInt64(GetContextValue("CCT_CURRENTROW"));
                    if (instance == 0)
                    {
                        try
                        {
                            instance = Convert.ToInt64(GetContextValue("POST_CURRENTROW"));
                        }
                        catch (Exception)
                        {
                            instance = 0;
                        }
                    }

                    if (instance == 0)
                    {
                        instance = _visibleSetStartIndex;
                    }
                }

                // Should we do validations Here like maxlength etc.,
                if (viewName == "modeflag")
                {
                    // The pseudo-view "modeflag" is never stored as cell data; it goes to
                    // SetRowStatus, which derives the actual flag from the row's current state.
                    SetRowStatus(instance, value);
                    return;
                }

                // Check for add row
                if (GetNumInstances() + 1 == instance)
                {
                    // Example with 5 rows: instance 6 appends a row and writes to it, instance 7
                    // throws "Invalid Instance value", and instances 1 to 5 overwrite existing
                    // cells.
                    _dataModel.AddNewInstance(instance);
                }
                else if (GetNumInstances() < instance)
                {
                    throw new Exception(" Invalid Instance value ");
                }

                _dataModel.SetViewData(instance - 1, viewName, value);

            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SetControlValue() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        public string GetControlValue(string viewName)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("GetControlValue(viewName={0})", viewName);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                return GetControlValue(viewName, 1);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetControlValue() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }  
                 
        }

        /// <summary>
        /// Reads one cell of a 1-based row and returns an empty string instead of throwing when no
        /// row can be found.
        /// </summary>
        public string GetControlValue(string viewName, long instance)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("GetControlValue(viewName={0}, instance={1})", viewName, instance);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                // Instance 0 resolves like SetControlValue for the first two steps, but its last
                // fallback is the selection: the loop leaves instance at the last selected row,
                // GetNthSelectedRow(GetNumSelectedRows()). With no selection it stays 0 and the
                // method returns an empty string.
                if (instance == 0)
                {
                    instance = Convert.ToInt64(GetContextValue("CCT_CURRENTROW"));
                    if (instance == 0)
                    {
                        try
                        {
                            instance = Convert.ToInt64(GetContextValue("POST_CURRENTROW"));
                        }
                        catch (Exception)
                        {
                            instance = 0;
                        }
                    }
                    if (instance == 0)
                    {
                        for (long i = 1; i <= GetNumSelectedRows(); i++)
                        {
                            instance = GetNthSelectedRow(i);
                        }
                    }
                }

                if (instance == 0)
                {
                    return string.Empty;
                }

                // Rows past the last live instance also read as an empty string, while
                // SetControlValue throws for them.
                if (instance > GetNumInstances())
                {
                    return string.Empty;
                }

                return _dataModel.GetViewData(instance - 1, viewName);

            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetControlValue() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Empties the model's row data, forgets deleted-row records and resets the
        /// GetControlValueEx cursor and the paging window to the first row. ClearAll runs this and
        /// then the model's own ClearAll.
        /// </summary>
        public void Clear()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "Clear()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                _dataModel.ClearData();
                RemoveDeletedRows();
                ClearLocalData();
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - Clear() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        public void ClearAll()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "ClearAll()";
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, traceInfo);

                Clear();
                _dataModel.ClearAll();
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - Clear() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Counts live instances only; GetNumDeletedInst counts deleted records and
        /// GetNumInstancesEx returns the model's total instead.
        /// </summary>
        public long GetNumInstances()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "GetNumInstances()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                return _dataModel.GetNoOfInstances();
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetNumInstances() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Paging, row navigation, recentring and the "tr" attribute use this count rather than
        /// GetNumInstances.
        /// </summary>
        public long GetNumVisibleNodes()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "GetNumVisibleNodes()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                return _dataModel.GetNoOfVisibleNodes();
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetNumVisibleNodes() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        public string GetControlName()
        {
            return _controlName;
        }

        /// <summary>
        /// The instance argument is passed to the model unchanged here and in GetListItemValue,
        /// without the minus-one shift the row methods apply.
        /// </summary>
        public void AddListItem(string viewName, long instance, string value)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("AddListItem(viewName={0}, instance={1}, value={2})", viewName, instance, value);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                _dataModel.SetListData(viewName, instance, value);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - AddListItem() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        public string GetListItemValue(string viewName, long instance)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("GetListItemValue(viewName={0}, instance={1})", viewName, instance);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                return _dataModel.GetListData(viewName, instance);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetListItemValue() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        public long GetNumberOfListItems(string viewName)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("GetListItemValue(viewName={0})", viewName);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                return _dataModel.GetNumberOfListData(viewName);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetNumberOfListItems() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        public void SynchronizeViews(string sRefViewName)
        {
            return;
        }

        /// <summary>
        /// Parses viewType with Enum.Parse, which is case-sensitive; a name that is not a ViewType
        /// member throws ArgumentException, wrapped with the call description.
        /// </summary>
        public void SetColumnProperties(string viewName, string viewType, string linkedView)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SetColumnProperties(viewName={0}, viewType={1}, linkedView={2})", viewName, viewType, linkedView);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, traceInfo);

                ViewType viewTypeEnum = (ViewType)Enum.Parse(typeof(ViewType), viewType);
                SetViewAttributes(viewName, viewTypeEnum, linkedView);
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", traceInfo, exception.Message), exception);
            }
        }

        public void SetViewAttributes(string viewName, ViewType viewType, string linkedView)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SetViewAttributes(viewName={0}, viewType={1}, linkedView={2})", viewName, viewType.ToString(), linkedView);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, traceInfo);
                _dataModel.SetViewAttributes(viewName, viewType, linkedView);
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", traceInfo, exception.Message), exception);
            }
        }

        public void SetColumnProperty(PropertySetter setter, PropertyNames propertyName, string value, string viewName)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SetColumnProperty(setterType={0}, propertyName={1}, value={2}, viewName={3})", setter, propertyName, value, viewName);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, traceInfo);
                _dataModel.SetColumnProperty(setter, propertyName, value, viewName);
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}", traceInfo, exception.Message), exception);
            }
        }

        /// <summary>
        /// Takes a 1-based row and passes index instance - 1 to the model.
        /// </summary>
        public void SelectRow(long instance, bool selected)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SelectRow(instance={0}, selected={1})", instance, selected);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                _dataModel.SelectRow(instance - 1, selected);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SelectRow() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            } 
        }

        public bool IsRowSelected(long instance)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("IsRowSelected(instance={0})", instance);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                return _dataModel.IsRowSelected(instance - 1);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - IsRowSelected() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Deletes every selected row together with all of its descendants, then rebuilds the tree
        /// links, clears the selection and returns to the first page when the current page start
        /// lies beyond the remaining visible nodes.
        /// </summary>
        public void DeleteSelectedRows()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "DeleteSelectedRows()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                // select all the children of the selected rows
                IEnumerable<long> selectedRows = _dataModel.GetSelectedRowIndices();
                foreach (long selectedRow in selectedRows)
                {
                    string nodeId = _dataModel.GetNodeId(selectedRow);
                    SelectChildNodes(nodeId);
                }

                // now all the selected rows should include children

                for (long instance = GetNthSelectedRow(1); instance > 0; instance = GetNthSelectedRow(1))
                {
                    // Repeatedly deletes the first selected row until GetNthSelectedRow(1) gives 0
                    // or less; the loop therefore relies on each DeleteARow removing that row from
                    // the selection, which CheckSelectedRows does directly for rows beyond the
                    // last instance.
                    DeleteARow(instance);
                }

                // BuildTreeStructure runs once after all deletions rather than after each one.
                _dataModel.BuildTreeStructure();
                _dataModel.ClearRowSelection();

                // Example: page start 31 with 25 visible nodes left gives 25 < 31, so page start
                // and scroll start both go back to 1.
                if (GetNumVisibleNodes() < _curPageIndex)
                {
                    _curPageIndex = 1;
                    _visibleSetStartIndex = 1;
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - DeleteSelectedRows() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Removes one 1-based row. A row number past the last instance is only deselected, so the
        /// deletion loop in DeleteSelectedRows can move on.
        /// </summary>
        public void DeleteARow(long instance)
        {
            try
            {
                if (instance > _dataModel.GetNoOfInstances())
                {
                    CheckSelectedRows(instance);
                    return;
                }

                // Rows not flagged "I" are flagged "D" and recorded as deleted instances, which
                // GetControlValueEx later returns ahead of live rows; a row flagged "I" gets no
                // record. DeleteSelectedInstance is called in both cases.
                if (_dataModel.GetModeFlag(instance - 1) != "I")
                {
                    _dataModel.SetModeFlag(instance - 1, "D");
                    _dataModel.AddDeletedInstance(instance - 1);
                }

                #region Image Index Update

                // When an ImageIndex view exists, every non-empty ImageIndex from the deleted row
                // to the last row is lowered by one. Example: rows 3, 4 and 5 holding "3", "4" and
                // "5" hold "2", "3" and "4" when DeleteSelectedInstance runs on row 3. A
                // non-numeric value makes Convert.ToInt32 throw FormatException.
                if (_dataModel.Views.ContainsKey("ImageIndex"))
                {
                    int count = Convert.ToInt32(_dataModel.GetNoOfInstances());
                    for (int i = (int)instance - 1; i <= count - 1; i++)
                    {
                        if (_dataModel.GetCellViewData(i, "ImageIndex") != null && !string.IsNullOrEmpty(_dataModel.GetCellViewData(i, "ImageIndex").Value))
                        {
                            _dataModel.SetViewData(i, "ImageIndex", (Convert.ToInt32(_dataModel.GetViewData(i, "ImageIndex")) - 1).ToString());
                        }
                    }
                }

                #endregion

                _dataModel.DeleteSelectedInstance(instance - 1);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("TreeGrid({0}) - DeleteARow() ", _controlName));
                throw new Exception(exception.Message, exception);
            }
        }

        public void ReFactorMLVisibleRowsCount(long NoOfVisibleRowsCount)
        {
           
        }
       
        /// <summary>
        /// Sets _pageRowCount, used only by the search scroll arithmetic; the page size for
        /// rendering and paging comes from SetPageRowCount.
        /// </summary>
        public void SetVisibleRowCount(long rowCount)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SetVisibleRowCount(rowCount={0})", rowCount);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                _pageRowCount = rowCount;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SetVisibleRowCount() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Returns the stored flag without the selected-form mapping that GetControlValueEx
        /// applies.
        /// </summary>
        public string GetRowStatus(long instance)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("GetRowStatus(instance={0})", instance);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                return _dataModel.GetModeFlag(instance - 1);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetRowStatus() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Derives the stored mode flag rather than storing status as given. Appending, with
        /// instance one past the last, creates the row and keeps "S" or "U", using "I" for anything
        /// else. For an existing row, status "X", "Y" or "Z" also selects it, and the stored flag
        /// becomes "I" when it was "I", empty or null and "U" otherwise, whatever status was
        /// passed.
        /// </summary>
        public void SetRowStatus(long instance, string status)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SetRowStatus(instance={0}, status{1})", instance, status);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                string mode = status;

                // Check for add row
                if (GetNumInstances() + 1 == instance)
                {
                    _dataModel.AddNewInstance(instance);
                    if (status != "S" && status != "U")
                        mode = "I";
                }
                else if (GetNumInstances() < instance)
                {
                    throw new Exception(" Invalid Instance value ");
                }
                else
                {
                    // check for status selected
                    if (status == "X" || status == "Y" || status == "Z")
                    {
                        SelectRow(instance, true);
                    }

                    // Example: an existing row flagged "S" receiving "" becomes "U"; a freshly
                    // appended row receiving "" becomes "I". X, Y and Z are the selected forms
                    // GetControlValueEx reports for I, U and S.
                    if (_dataModel.GetModeFlag(instance - 1) == "I"
                        || _dataModel.GetModeFlag(instance - 1) == string.Empty
                        || _dataModel.GetModeFlag(instance - 1) == null)
                        mode = "I";
                    else
                        mode = "U";
                }
                _dataModel.SetModeFlag(instance - 1, mode);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SetRowStatus() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }
        }

        /// <summary>
        /// Advances CCT_CURRENTROW by one, stopping at the visible-node count, and makes the new
        /// row the only selected row; HLP_CURRENTROW follows as a string. A null current row
        /// converts to 0, so the first call moves to row 1. Example: at row 10 with 10 visible
        /// nodes the call changes nothing.
        /// </summary>
        public void MoveNextRow()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "MoveNextRow()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                long currRow = (Convert.ToInt64(_dataModel.ContextData["CCT_CURRENTROW"]) + 1);
                if (currRow <= GetNumVisibleNodes())
                {
                    _dataModel.ContextData["CCT_CURRENTROW"] = currRow.ToString();
                    _dataModel.ContextData["HLP_CURRENTROW"] = currRow.ToString();
                    _dataModel.ClearRowSelection();
                    SelectRow(currRow, true);
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - MoveNextRow() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }
        }

        /// <summary>
        /// Mirror of MoveNextRow that stops at row 1; from row 1 or an unset current row it does
        /// nothing.
        /// </summary>
        public void MovePrevRow()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "MovePrevRow()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                long currRow = (Convert.ToInt64(_dataModel.ContextData["CCT_CURRENTROW"]) - 1);
                if (currRow > 0)
                {
                    _dataModel.ContextData["CCT_CURRENTROW"] = currRow.ToString();
                    _dataModel.ContextData["HLP_CURRENTROW"] = currRow.ToString();
                    _dataModel.ClearRowSelection();
                    SelectRow(currRow, true);
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - MovePrevRow() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }
        }

        public void ClearSelectedRows()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "ClearSelectedRows()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                _dataModel.ClearRowSelection();
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetNumSelectedRows() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Get number of Selected Rows.
        /// </summary>
        public long GetNumSelectedRows()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "GetNumSelectedRows()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                return _dataModel.GetNumSelectedRows();
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetNumSelectedRows() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Converts a 1-based selection ordinal to the model's 0-based one; callers such as
        /// DeleteSelectedRows treat the result as a 1-based row and a result of 0 or less as no
        /// selection.
        /// </summary>
        public long GetNthSelectedRow(long selectionIndex)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("GetNthSelectedRow(selectionIndex={0})", selectionIndex);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                return _dataModel.GetNthSelectedRow(selectionIndex - 1);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetNthSelectedRow() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Forgets the deleted-row records and resets _deleteCount; _curDeleteInst is left as is.
        /// </summary>
        public void RemoveDeletedRows()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "RemoveDeletedRows()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                _dataModel.ClearDeletedInstances();
                _deleteCount = 0;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - RemoveDeletedRows() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Makes row 1 current and the only selected row.
        /// </summary>
        public void MoveFirstRow()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "MoveFirstRow()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                _dataModel.ContextData["CCT_CURRENTROW"] = "1";
                _dataModel.ContextData["HLP_CURRENTROW"] = "1";
                _dataModel.ClearRowSelection();
                SelectRow(1, true);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - MoveFirstRow() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }
        }

        /// <summary>
        /// Makes the last visible position current and the only selected row.
        /// </summary>
        public void MoveLastRow()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "MoveLastRow()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                string currentRowValue = GetNumVisibleNodes().ToString();
                _dataModel.ContextData["CCT_CURRENTROW"] = currentRowValue;
                _dataModel.ContextData["HLP_CURRENTROW"] = currentRowValue;
                _dataModel.ClearRowSelection();
                SelectRow(GetNumVisibleNodes(), true);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - MoveLastRow() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }
        }

        /// <summary>
        /// Sets the page start so that rowIndex sits near the middle of a page, clamped to the
        /// first row and to the last full page; neither the current row nor the selection changes.
        /// </summary>
        public void MoveToRow(long rowIndex)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("MoveToRow(rowIndex={0})", rowIndex);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                long div = _noOfVisibleRows / 2;
                long startIndex = rowIndex - div;

                if (startIndex < 1)
                {
                    _curPageIndex = 1;
                }
                else if (startIndex >= 1 &&
                         startIndex + _noOfVisibleRows - 1 <= GetNumVisibleNodes())
                {
                    _curPageIndex = startIndex;
                }
                else if (startIndex + _noOfVisibleRows - 1 > GetNumVisibleNodes())
                {
                    // Example with page 10 (div 5) and 50 visible nodes: rowIndex 3 gives start -2
                    // and page start 1; rowIndex 20 gives start 15, and rows 15 to 24 fit;
                    // rowIndex 48 gives start 43, which would end at 52, so the start becomes 43 -
                    // (53 - 50 - 1) = 41 and the page ends on row 50.
                    _curPageIndex = (startIndex - ((rowIndex + div) - GetNumVisibleNodes() - 1));
                }

            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - MoveToRow() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }
        }

        /// <summary>
        /// Copies every selected row to new rows after the last instance, in the order
        /// GetSelectedRowIndices returns them. Example: with 8 rows and 2 selected, the copies
        /// become rows 9 and 10; each is created by the empty modeflag write, which appends it with
        /// flag "I", and then receives every view's value from its source row.
        /// </summary>
        public void AppendSelectedRows(bool cut)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("AppendSelectedRows(cut={0})", cut);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                long insNo = GetNumInstances();
                IEnumerable<long> selectedRows = _dataModel.GetSelectedRowIndices();

                foreach (long indexRow in selectedRows)
                {
                    insNo++;
                    SetControlValue("modeflag", string.Empty, insNo);
                    foreach (string viewName in _dataModel.Views.Keys)
                    {
                        SetControlValue(viewName, _dataModel.GetViewData(indexRow, viewName), insNo);
                    }
                }

                // With cut, DeleteSelectedRows then deletes whatever is still selected, together
                // with descendants, through DeleteARow.
                if (cut)
                {
                    DeleteSelectedRows();
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - AppendSelectedRows() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Covers rows 1 to GetNumInstances, the live instance count, rather than the visible-node
        /// count.
        /// </summary>
        public void SelectAll(bool select)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SelectAll(select={0})", select);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                long instanceCount = GetNumInstances();
                if (select)
                {
                    for (long i = 1; i <= instanceCount; i++)
                    {
                        SelectRow(i, true);
                    }
                }
                else
                {
                    for (long i = 1; i <= instanceCount; i++)
                    {
                        SelectRow(i, false);
                    }
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SelectAll() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        public void SortSelectedRowIndex()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "SortSelectedRowIndex()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SortSelectedRowIndex() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        public long GetNumDeletedInst()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "GetNumDeletedInst()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                return _dataModel.GetNumDeletedInst();
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetNumDeletedInst() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Returns the model's total instance count and resets the GetControlValueEx cursor; call
        /// it before walking instances 1 to that total in ascending order.
        /// </summary>
        public long GetNumInstancesEx()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "GetNumInstancesEx()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                _deleteCount = 0;
                _curDeleteInst = 0;

                return _dataModel.GetTotalNoOfInstances();
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetNumInstancesEx() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Set The number of Rows to be displayed in a Page
        /// </summary>
        /// <param name="rowCount">The number of visible row count</param>
        public void SetPageRowCount(long rowCount)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SetPageRowCount(rowCount={0})", rowCount);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                // Page size used by rendering, recentring, paging and MoveToRow; it also decides
                // how many rows ResetControlValue rewrites.
                _noOfVisibleRows = rowCount;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SetPageRowCount() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Gets the number of Rows displayed in a Page
        /// </summary>
        /// <returns>The number of Rows</returns>
        public long GetPageRowCount()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "GetPageRowCount()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                return _noOfVisibleRows;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetPageRowCount() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }
        }

        /// <summary>
        /// Moves to the First Page in the grid set
        /// </summary>
        public void MoveFirstPage()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "MoveFirstPage()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                _curPageIndex = 1;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - MoveFirstPage() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Moves to the Next Page in the grid set
        /// </summary>
        public void MoveNextPage()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "MoveNextPage()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                // Example with page 10 and 25 visible nodes: from 11 the start moves to 21; from
                // 21 the target 31 exceeds 25, so the page stays.
                long newpageNo = _curPageIndex + _noOfVisibleRows;

                if (GetNumVisibleNodes() >= newpageNo)
                {
                    _curPageIndex = newpageNo;
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - MoveNextPage() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Moves to the Previous Page in the grid set
        /// </summary>
        public void MovePrevPage()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "MovePrevPage()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                // The start moves back a full page only when it stays above zero; from 5 with a
                // page of 10 it stays at 5.
                long newpageNo = _curPageIndex - _noOfVisibleRows;
                if (newpageNo > 0)
                {
                    _curPageIndex = newpageNo;
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - MovePrevPage() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Moves to the Last Page in the Grid set Set
        /// </summary>
        public void MoveLastPage()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "MoveLastPage()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                long visibleNodeCount = GetNumVisibleNodes();
                long rem = 0;

                // Example with page 10: 25 visible nodes leave remainder 5 and give start 21; 30
                // visible nodes leave none and give (3 - 1) * 10 + 1 = 21; 0 visible nodes give 1.
                Math.DivRem(visibleNodeCount, _noOfVisibleRows, out rem);

                if (rem > 0 || visibleNodeCount == 0)
                {
                    _curPageIndex = ((visibleNodeCount / _noOfVisibleRows) * _noOfVisibleRows) + 1;
                }
                else
                {
                    _curPageIndex = (((visibleNodeCount / _noOfVisibleRows) - 1) * _noOfVisibleRows) + 1;
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - MoveLastPage() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Gets the Index of the Current Page
        /// </summary>
        /// <returns>The index of the Current Page</returns>
        public long GetCurrentPageIndex()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "GetCurrentPageIndex()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                return _curPageIndex;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetCurrentPageIndex() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Gets the Total Number of Pages in a Grid Set
        /// </summary>
        /// <returns>Total Number of Page in the Grid Set</returns>
        public long GetTotalNumberOfPages()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "GetTotalNumberOfPages()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                long len = GetNumVisibleNodes();
                long remainder = 0;

                // Ceiling division: 25 visible nodes in pages of 10 give 3, 30 give 3, and 0 give
                // 0.
                Math.DivRem(len, _noOfVisibleRows, out remainder);
                if (remainder == 0)
                {
                    return (len / _noOfVisibleRows);
                }
                else
                {
                    return ((len / _noOfVisibleRows) + 1);
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetTotalNumberOfPages() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Sets the Value of the specified Column in a Current page of a Grid Set
        /// </summary>
        /// <param name="viewName">The Column Name</param>
        /// <param name="value">Value to be set</param>
        /// <param name="instance">The Row Index in the Current Page</param>
        public void SetPagedControlValue(string viewName, string value, long instance)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SetPagedControlValue(viewName={0}, value={1}, instance={2})", viewName, value, instance);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                // Page-relative row to absolute row: page start 21 and instance 3 address row 23.
                // On the first page instance 0 maps to row 0, which SetControlValue resolves as
                // the current row.
                SetControlValue(viewName, value, _curPageIndex + instance - 1);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SetPagedControlValue() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }           
        }

        /// <summary>
        /// Gets the Value from the specified Column in a curernt page of a Grid Set
        /// </summary>
        /// <param name="viewName">The Column Name</param>
        /// <param name="instance">The Row Index in the Current Page</param>
        /// <returns></returns>
        public string GetPagedControlValue(string viewName, long instance)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("GetPagedControlValue(viewName={0}, instance={1})", viewName, instance);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                // Same mapping as SetPagedControlValue; out-of-range rows read as an empty string.
                return GetControlValue(viewName, _curPageIndex + instance - 1);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetPagedControlValue() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }
        }

        /// <summary>
        /// Moves to the Page Beyond the Last Page
        /// </summary>
        public void MoveBeyondLastPage()
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "MoveBeyondLastPage()";
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "MoveBeyondLastPage()", string.Format("TreeGrid({0}) ", _controlName));
                // Example with page 10: 25 visible nodes give 21, the last page itself, while 30
                // give 31, a page starting after the last node.
                _curPageIndex = ((GetNumVisibleNodes() / _noOfVisibleRows) * _noOfVisibleRows) + 1;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - MoveBeyondLastPage() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Looks for the first node, starting just after the current page, whose formatted value
        /// contains searchFilter ignoring case, and wraps to the top once if nothing is found. On
        /// success resultantRow is the 1-based pre-order position of the match and the page, scroll
        /// start and VSCROLL_POS move to it; on failure it is -1 and the method returns false.
        /// </summary>
        public bool SearchData(string searchFilter, string viewName, out long resultantRow)
        {
            resultantRow = 0;

            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SearchData(searchFilter={0}, viewName={1}, resultantRow={2})", searchFilter, viewName, resultantRow);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                // Example: page start 1 and page size 10 start the search at node 11; when that
                // lies past the live instance count the search starts at 1 and no second pass is
                // needed.
                long startExpandIndex = _curPageIndex + _noOfVisibleRows;
                long totalNoInstances = _dataModel.GetNoOfInstances();
                // A null filter becomes empty, which matches every non-null value, and a view name
                // of "0" means all visible columns.
                if (searchFilter == null)
                {
                    searchFilter = "";
                }
                if (string.CompareOrdinal(viewName, "0") == 0)
                {
                    viewName = string.Empty;
                }
                bool done = false;
                if (startExpandIndex > totalNoInstances)
                {
                    startExpandIndex = 1;
                }

                resultantRow = SearchTree(startExpandIndex, viewName, searchFilter);

                // If the first pass, from node startExpandIndex, finds nothing, a second pass from
                // node 1 covers the nodes before it.
                if (resultantRow == -1 && !done && startExpandIndex != 1)
                {
                    startExpandIndex = 1;
                    resultantRow = SearchTree(startExpandIndex, viewName, searchFilter);
                }

                return (resultantRow == -1 ? false : true);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SearchData() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }
        }

        /// <summary>
        /// Walks the roots in GetRootNodes order with one counter shared across roots, so node
        /// numbering continues from one root's subtree into the next, and stops at the first root
        /// whose subtree produced a match.
        /// </summary>
        private long SearchTree(long startIndex, string viewName, string searchFilter)
        {
            long resultantRow = -1;
            List<long> rootIds = _dataModel.GetRootNodes();

            if (rootIds != null && rootIds.Count > 0)
            {
                long nodeIndex = 0;
                long totalNoInstances = GetNumInstances();
                foreach (long rootId in rootIds)
                {
                    SearchTreeNodeData(rootId, viewName, searchFilter, totalNoInstances, startIndex, ref resultantRow, ref nodeIndex);
                    if (resultantRow > -1)
                    {
                        break;
                    }
                }
            }

            return resultantRow;
        }

        /// <summary>
        /// Pre-order visit of one node and the ids GetSiblings returns for it, recursing into each
        /// until a match is found. instanceNo arrives 0-based; treeNodeCount counts every node
        /// visited, expanded or not, and only nodes numbered from startIndex up to totalrowCount
        /// are compared.
        /// </summary>
        private long SearchTreeNodeData(long instanceNo, string viewName, string searchFilter, long totalrowCount, long startIndex, ref long resultantRowIndex, ref long treeNodeCount)
        {
            if (resultantRowIndex == -1)
            {
                string nodeId = _dataModel.GetNodeId(instanceNo);
                treeNodeCount += 1;
                if (treeNodeCount >= startIndex && treeNodeCount <= totalrowCount)
                {
                    instanceNo += 1;
                    string convertedData = string.Empty;

                    foreach (ViewInfo view in _dataModel.Views.Values)
                    {
                        if (view.Visible)
                        {
                            if (string.IsNullOrEmpty(viewName) || string.CompareOrdinal(viewName, view.ViewName) == 0)
                            {
                                convertedData = ApplyUserFormat(_dataModel.GetViewData((instanceNo - 1), view.ViewName), _dataModel.GetDataType(view.ViewName));
                                // Each visible column, or only viewName when given, is formatted
                                // by ApplyUserFormat and matched by upper-casing both sides and
                                // looking for searchFilter anywhere in the text.
                                if ((convertedData != null) && convertedData.ToUpper().IndexOf(searchFilter.ToUpper()) != -1)
                                {
                                    // expand ancestors, so that the visible index is correct.
                                    _dataModel.ExpandAncestor(nodeId);
                                    // The page is centred on a point _pageRowCount - 1 rows below
                                    // the match rather than on the match itself.
                                    MoveToRow(treeNodeCount + _pageRowCount - 1);

                                    // hack; since the numbers listed out in the row indicator are not the node numbers
                                    // but the visible index numbers, the scroll point is set to a number less than
                                    // the total number of rows.
                                    long val;
                                    // The scroll start is clamped so that _pageRowCount rows fit
                                    // from it to the end. Example with 100 rows and _pageRowCount
                                    // 20: a match at node 90 gives 81, a match at node 30 gives
                                    // 30.
                                    if (treeNodeCount > totalrowCount - _pageRowCount + 1)
                                    {
                                        val = totalrowCount - _pageRowCount + 1;
                                    }
                                    else
                                    {
                                        val = treeNodeCount;
                                    }

                                    _visibleSetStartIndex = val;
                                    _dataModel.ContextData["VSCROLL_POS"] = val.ToString();

                                    resultantRowIndex = treeNodeCount;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (resultantRowIndex == -1)
                {
                    List<string> siblings = _dataModel.GetSiblings(nodeId);
                    foreach (string siblingId in siblings)
                    {
                        long siblingInstance = _dataModel.GetNodeInstance(siblingId);
                        SearchTreeNodeData(siblingInstance, viewName, searchFilter, totalrowCount, startIndex, ref resultantRowIndex, ref treeNodeCount);
                        if (resultantRowIndex > -1)
                        {
                            break;
                        }
                    }
                }

            }
            return resultantRowIndex;
        }

        /// <summary>
        /// Resolves instance 0 to CCT_CURRENTROW only; unlike GetControlValue there is no
        /// POST_CURRENTROW or selection fallback.
        /// </summary>
        public string GetControlValueEx(string viewName)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("GetControlValueEx(viewName={0})", viewName);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                return GetControlValueEx(viewName, 0);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetControlValueEx() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }         
        }

        /// <summary>
        /// Reads in export numbering, where instances 1 to GetNumDeletedInst are deleted records
        /// and later numbers are live rows shifted by _deleteCount. Example after GetNumInstancesEx
        /// with 2 deleted and 3 live rows: instances 1 and 2 return deleted data and raise
        /// _deleteCount to 2, and instance 3 then reads live index 3 - 2 - 1 = 0. The offset only
        /// reaches its full value if every deleted instance is read first.
        /// </summary>
        public string GetControlValueEx(string viewName, long instance)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("GetControlValueEx(viewName={0}, instance{1})", viewName, instance);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                if (instance == 0)
                {
                    instance = Convert.ToInt64(GetContextValue("CCT_CURRENTROW"));
                }

                // check whether it is deleted row
                if (instance <= _dataModel.GetNumDeletedInst())
                {
                    if (_curDeleteInst != instance)
                    {
                        _deleteCount++;
                        _curDeleteInst = instance;
                    }
                    return _dataModel.GetDelInstViewData(instance - 1, viewName);
                }

                string returnValue;
                if (viewName == "modeflag")
                {
                    if (instance - _deleteCount > GetNumInstances())
                    {
                        return string.Empty;
                    }

                    returnValue = _dataModel.GetModeFlag(instance - _deleteCount - 1);

                    if (IsRowSelected(instance - _deleteCount) == true)
                    {
                        if (returnValue == "I")
                        {
                            returnValue = "X";
                        }
                        else if (returnValue == "U")
                        {
                            returnValue = "Y";
                        }
                        else if (returnValue == "S")
                        {
                            returnValue = "Z";
                        }
                    }

                    return returnValue;
                }
                else
                {
                    if (instance - _deleteCount <= GetNumInstances())
                    {
                        return _dataModel.GetViewData(instance - _deleteCount - 1, viewName);
                    }
                }
                // Past the last live row, modeflag reads as an empty string but any other view as
                // null.
                return null;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - GetControlValueEx() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }
        }

        /// <summary>
        /// Records the sort column, direction and that column's data type, lets the model sort with
        /// this control as the comparer, and then rebuilds the tree structure.
        /// </summary>
        public void SortData(string viewName, bool ascending)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SortData(viewName={0}, ascending={1})", viewName, ascending);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                _dataModel.GetNumSelectedRows();

                _sortView = viewName;
                _sortAscending = ascending;
                _sortDataType = this.GetDataType(viewName);

                // The model calls Compare during the sort, so the three fields above must be set
                // before this line.
                _dataModel.SortData(this);
                _dataModel.BuildTreeStructure();
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SortData() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        public void SetZoomTask(string zoomTask)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SetZoomTask(zoomTask={0})", zoomTask);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                _zoomTask = zoomTask;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SetZoomTask() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }
        }

        /// <summary>
        /// Whether rendering is limited to the page window and expanded nodes; also sent as "b".
        /// </summary>
        public bool BufferedRows
        {
            get { return _bufferedRows; }
            set { _bufferedRows = value; }
        }

        /// <summary>
        /// Same as the five-argument AddView, passing isTreeColumn to the model too.
        /// </summary>
        public void AddView(string viewName, bool visible, string dataType, string helpView, string precisionValue, bool isTreeColumn)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("AddView(viewName={0}, visible={1}, dataType={2}, helpView={3}, precisionValue={4}, isTreeColumn{5})", viewName, visible,
                    dataType, helpView, precisionValue, isTreeColumn.ToString());
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);
                _dataModel.AddViewInfo(viewName, visible, dataType, helpView, precisionValue, isTreeColumn);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - AddView() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }        
        }

        /// <summary>
        /// Resets the GetControlValueEx cursor and puts page and scroll start back on row 1; Clear
        /// calls it after the model is emptied.
        /// </summary>
        private void ClearLocalData()
        {
            _deleteCount = 0;
            _curDeleteInst = 0;
            _curPageIndex = 1;
            _visibleSetStartIndex = 1;
        }

        /// <summary>
        /// Rewrites every visible column of the rows on the current page with the model's default
        /// view data, through SetControlValue with 1-based rows. Example: page start 11 with page
        /// 10 covers 0-based indexes 10 to 19, rows 11 to 20, cut short at the last instance.
        /// </summary>
        private void ResetControlValue()
        {
            for (int curInstance = (Convert.ToInt32(_curPageIndex - 1)); curInstance < (_curPageIndex + _noOfVisibleRows - 1) && curInstance < _dataModel.GetNoOfInstances(); curInstance++)
            {
                foreach (ViewInfo viewInfo in _dataModel.Views.Values)
                {
                    if (viewInfo.Visible) // Load only visible columns in the grid view. This happens always for the current page, (or the visible set), because this
                        // is not completely scrollable grid
                        SetControlValue(viewInfo.ViewName, _dataModel.GetDefaultViewData(curInstance, viewInfo.ViewName), curInstance + 1); // Load current page
                }
            }
        }

        #region SearchGridSuport

        private void SearchData(XmlDocument xmlDomDoc, XmlElement xmlControlElt, string searchCol, string filterValue, string listViews)
        {
            ViewInfo viewInfo = _dataModel.GetViewInfo(searchCol);

            XmlElement ldXmlElmt = xmlDomDoc.CreateElement("ld");
            xmlControlElt.SetAttribute("n", _controlName);
            xmlControlElt.SetAttribute("v", "");

            bool searchAll = false;
            if (filterValue == "ä¼ä")
            {
                searchAll = true;
            }

            long instance = 0;

            if (listViews == string.Empty)
            {
                ldXmlElmt.SetAttribute("err", "No data available for the Search Column . You must specify the View Order" + searchCol);
                return;
            }

            string listData;
            XmlElement xmlRListElmt = null;
            XmlElement xmlVListElmt;
            string[] views = listViews.Split(';');
            int nviews = views.Length;
            DateTime fromDate = System.DateTime.Now;
            DateTime toDate = System.DateTime.Now;

            if (viewInfo.DataType == "date")
            {
                string[] temp = filterValue.Split(';');
                DateTime.TryParse(temp[0], out fromDate);
                DateTime.TryParse(temp[1], out toDate);
            }

            if (searchCol == string.Empty || viewInfo.ListData == null)
            {
                ldXmlElmt.SetAttribute("err", "No data available for the Search Column. " + searchCol);
                return;
            }

            xmlControlElt.AppendChild(ldXmlElmt);

            for (long i = 1, listCount = GetNumberOfListItems(viewInfo.ViewName); i <= listCount; i++)
            {
                listData = GetListItemValue(viewInfo.ViewName, i);

                switch (viewInfo.DataType)
                {
                    case "char":
                        break;
                    case "date":
                        DateTime dtValue = System.DateTime.Now;
                        DateTime.TryParse(listData, out dtValue);

                        if (dtValue >= fromDate && dtValue <= toDate)
                        {
                            xmlRListElmt = xmlDomDoc.CreateElement("r");
                            ldXmlElmt.AppendChild(xmlRListElmt);
                            xmlRListElmt.SetAttribute("no", instance.ToString());
                            instance++;

                            for (int j = 0; j < nviews; j++)
                            {
                                listData = GetListItemValue(views[j], i);
                                xmlRListElmt.SetAttribute(views[j].ToString(), listData);
                            }
                        }
                        continue;
                    default:
                        break;
                }

                if (searchAll || ((listData.Length >= filterValue.Length) && (string.Compare(listData.Substring(0, filterValue.Length), filterValue, true) == 0)))
                {
                    xmlRListElmt = xmlDomDoc.CreateElement("r");
                    ldXmlElmt.AppendChild(xmlRListElmt);

                    xmlRListElmt.SetAttribute("no", instance.ToString());
                    instance++;
                    for (int vw = 0; vw < nviews; vw++)
                    {
                        listData = GetListItemValue(views[vw], i);
                        xmlVListElmt = xmlDomDoc.CreateElement("vw");
                        xmlRListElmt.AppendChild(xmlVListElmt);
                        xmlVListElmt.SetAttribute("n", views[vw]);
                        xmlVListElmt.SetAttribute("v", listData);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Selects nodeID and, recursively, every node below it, deepest first; the model's node
        /// instance is 0-based, so one is added before SelectRow, which takes a 1-based row.
        /// </summary>
        private void SelectChildNodes(string nodeID)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = string.Format("SelectChildNodes(nodeID ={0})", nodeID);
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, traceInfo, _traceCategory);

                List<string> siblings = _dataModel.GetSiblings(nodeID);
                foreach (string siblingNodeId in siblings)
                {
                    SelectChildNodes(siblingNodeId);
                }

                long instance = _dataModel.GetNodeInstance(nodeID);
                SelectRow(instance + 1, true);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("{0} - SelectChildNodes() ", _traceCategory));
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, exception.Message), exception);
            }  
              
        }

        /// <summary>
        /// Deselects a row through the model directly, shifting the 1-based row to index instance -
        /// 1.
        /// </summary>
        private void CheckSelectedRows(long instance)
        {
            try
            {
                _dataModel.SelectRow(instance - 1, false);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("TreeGrid({0}) - CheckSelectedRows() ", _controlName));
                throw new Exception(exception.Message, exception);
            }
        }

        #region Private Methods

        /// <summary>
        /// Formats a raw cell value for search: a null data type, an empty value and "time" pass
        /// unchanged, "date" is rebuilt from the session's date settings, "numeric" and "integer"
        /// go through ConvertRawToUserNumFormat and any other type passes unchanged.
        /// </summary>
        private String ApplyUserFormat(String sControlValue, String sDataType)
        {
            try
            {
                if ((sDataType == null) || (sControlValue == String.Empty) || (sDataType == "time"))
                {
                    return sControlValue;
                }

                if (sDataType == "date")
                {
                    return ConvertRawToUserDateFormat(sControlValue);
                }
                else if (sDataType == "numeric" || sDataType == "integer")
                {
                    return ConvertRawToUserNumFormat(sControlValue);
                }
                else
                    return sControlValue;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("TreeGrid({0}) - ApplyUserFormat() ", _controlName));
                throw new Exception(exception.Message, exception);
            }
        }

        /// <summary>
        /// Rebuilds a raw year-month-day value in the order, styles and separator read from the
        /// session context. HttpContext.Current is null outside an ASP.NET request, so the call
        /// only works during one with session state; any failure is traced and rethrown.
        /// </summary>
        private String ConvertRawToUserDateFormat(String sRawFormatValue)
        {
            String returnDate;
            try
            {
                ISessionManager VirsessionMgr = (SessionManager)System.Web.HttpContext.Current.Session["SessionManager"];
                IContext rContext = VirsessionMgr.GetContextObject();

                String sDateformat = (String)rContext.GetContextValue("SCT_DATEFORMAT");
                String sDateDayStyle = (String)rContext.GetContextValue("SCT_DATEDAYSTYLE");
                String sDateMonStyle = (String)rContext.GetContextValue("SCT_DATEMONSTYLE");
                String sDateYearStyle = (String)rContext.GetContextValue("SCT_DATEYEARSTYLE");
                String sDateSep = (String)rContext.GetContextValue("SCT_DATESEP");

                // Raw date value will be in "YYYY-MM-DD" format
                String[] arrDate = sRawFormatValue.Split('-');
                String syear = arrDate[0];
                String smonth = arrDate[1];
                String sday = arrDate[2];
                // The month abbreviation is looked up from the numeric month minus one before any
                // restyling; sMon and sDay hold zero-padded copies for the double-digit styles.
                String sMonAbbrName = CoreUtils.Months[Convert.ToUInt32(smonth) - 1];
                String sMon = String.Empty;
                String sDay = String.Empty;
                if (smonth.Length < 2)
                {
                    sMon = "0" + smonth;
                }
                else
                {
                    sMon = smonth;
                }
                if (sday.Length < 2)
                {
                    sDay = "0" + sday;
                }
                else
                {
                    sDay = sday;
                }
                // Upper- and lower-case style codes act alike. Example: day part "07" becomes "7"
                // under D or d and stays "07" under DD or dd; month part "3" becomes "03" under MM
                // or mm and the abbreviation under MMM or mmm.
                if (sDateDayStyle == DateFormatDayStyle.SingleDigit || sDateDayStyle == DateFormatDayStyle.MixedSingleDigit)
                {
                    //if day is like 08, 09 then need to change it to 8, 9
                    if (sday[0] == '0')
                    {
                        sday = sday[1].ToString();
                    }
                }
                else if (sDateDayStyle == DateFormatDayStyle.DoubleDigit || sDateDayStyle == DateFormatDayStyle.MixedDoubleDigit)
                {
                    sday = sDay;
                }

                if (sDateMonStyle == DateFormatMonthStyle.AbbrMonth || sDateMonStyle == DateFormatMonthStyle.AbbrMonthMixedCase)
                {
                    smonth = sMonAbbrName;
                }
                else if (sDateMonStyle == DateFormatMonthStyle.DoubleDigitMonth || sDateMonStyle == DateFormatMonthStyle.MixedCaseDoubleDigitMonth)
                {
                    smonth = sMon;
                }
                else if (sDateMonStyle == DateFormatMonthStyle.SingleDigitMonth || sDateMonStyle == DateFormatMonthStyle.MixedCaseSingleDigitMonth)
                {
                    //if month is 08, 09 then need to change it to 8, 9
                    if (smonth[0] == '0')
                    {
                        smonth = smonth[1].ToString();
                    }
                }

                // The six orders are matched in either case and the parts joined with the session
                // separator; for example "d/m/y" with separator "." yields day, month and year
                // joined by dots. A format matching none of them leaves sDateformat, and so the
                // returned value, as the format string itself.
                if (sDateformat == "d/m/y" || sDateformat == "D/M/Y")
                {
                    sDateformat = sday + sDateSep + smonth + sDateSep + syear;
                }
                else if (sDateformat == "d/y/m" || sDateformat == "D/Y/M")
                {
                    sDateformat = sday + sDateSep + syear + sDateSep + smonth;
                }
                else if (sDateformat == "m/d/y" || sDateformat == "M/D/Y")
                {
                    sDateformat = smonth + sDateSep + sday + sDateSep + syear;
                }
                else if (sDateformat == "m/y/d" || sDateformat == "M/Y/D")
                {
                    sDateformat = smonth + sDateSep + syear + sDateSep + sday;
                }
                else if (sDateformat == "y/d/m" || sDateformat == "Y/D/M")
                {
                    sDateformat = syear + sDateSep + sday + sDateSep + smonth;
                }
                else if (sDateformat == "y/m/d" || sDateformat == "Y/M/D")
                {
                    sDateformat = syear + sDateSep + smonth + sDateSep + sday;
                }
                returnDate = sDateformat;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("TreeGrid({0}) - ConvertRawToUserDateFormat() ", _controlName));
                throw new Exception(exception.Message, exception);
            }
            return returnDate;

        }

        /// <summary>
        /// Day style codes compared with the session's SCT_DATEDAYSTYLE value.
        /// </summary>
        public static class DateFormatDayStyle
        {
            public const String SingleDigit = "D";
            public const String DoubleDigit = "DD";
            public const String MixedSingleDigit = "d";
            public const String MixedDoubleDigit = "dd";
        }
        /// <summary>
        /// Month style codes compared with the session's SCT_DATEMONSTYLE value.
        /// </summary>
        public static class DateFormatMonthStyle
        {
            public const String AbbrMonth = "MMM";
            public const String DoubleDigitMonth = "MM";
            public const String SingleDigitMonth = "M";
            public const String AbbrMonthMixedCase = "mmm";
            public const String MixedCaseDoubleDigitMonth = "mm";
            public const String MixedCaseSingleDigitMonth = "m";
        }

        private String ConvertRawToUserNumFormat(String sRawFormatValue)
        {
            try
            {
                return sRawFormatValue;

            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLineIf(m_ILTraceSwitch.TraceError, exception.Message, string.Format("TreeGrid({0}) - ConvertRawToUserNumFormat() ", _controlName));
                throw new Exception(exception.Message, exception);
            }
        }

        #endregion


        /// <summary>
        /// Writes one node as a "tn" element and then its child nodes inside it, depth-first. rowNo
        /// arrives as a 0-based instance and becomes 1-based for "in" and the selection test, while
        /// treeNodeCount, shared by reference across the whole render, gives the node's position as
        /// "rn".
        /// </summary>
        private void RenderRowInstance(RenderType renderType, string parentNodeId, long rowNo, XmlElement currResponseNode, XmlDocument ownerDoc, bool isGridHidden, int level, ref int treeNodeCount)
        {
            string nodeId = _dataModel.GetNodeId(rowNo);
            string parent = _dataModel.GetParentNodeId(rowNo);

            treeNodeCount += 1;
            XmlElement newRender = null;
            // Without buffering every node is written. With buffering only positions inside the
            // page window are, for example page start 11 and page 10 writing positions 11 to 20,
            // capped by the visible-node count.
            if (!BufferedRows || (treeNodeCount > _curPageIndex - 1 &&
                treeNodeCount <= _curPageIndex + _noOfVisibleRows - 1
                && treeNodeCount <= GetNumVisibleNodes()))
            {
                #region Header - Create <RI> start element
                newRender = ownerDoc.CreateElement("tn");
                currResponseNode.AppendChild(newRender);

                rowNo += 1;

                newRender.SetAttribute("rn", treeNodeCount.ToString());
                newRender.SetAttribute("in", rowNo.ToString()); // In case sorting changes the order.
                newRender.SetAttribute("lvl", level.ToString());
                if (IsRowSelected(rowNo))
                {
                    newRender.SetAttribute("sel", "1");
                }
                else
                {
                    newRender.SetAttribute("sel", "0");
                }

                // "hc" reflects whether HasSiblings reports ids for this node, "ex" its expand
                // state, and "pnid" is omitted for roots, whose parent id is empty; posts send
                // "ex", "nid" and "pnid" back.
                newRender.SetAttribute("hc", _dataModel.HasSiblings(nodeId) ? "1" : "0");
                newRender.SetAttribute("ex", _dataModel.IsExpanded(nodeId) ? "1" : "0");
                newRender.SetAttribute("nid", nodeId);
                if (!string.IsNullOrEmpty(parent))
                {
                    newRender.SetAttribute("pnid", parent);
                }
                _dataModel.AddRowPropertiesToXml((rowNo - 1), newRender, renderType);
                #endregion

                #region CELLS-Create <C> elements

                // Removing unwanted columns.
                foreach (ViewInfo viewInfo in _dataModel.Views.Values)
                {
                    if (viewInfo.Visible && !isGridHidden) // Send only visible columns.
                    {
                        // Taken together, the two tests admit a cell only when ColumnRenderable is
                        // true, whatever the render type: a modified render passes the first and
                        // needs it in the second, and any other render needs it in the first and
                        // passes the second.
                        if (renderType == RenderType.renderModified || viewInfo.ColumnRenderable)
                        {
                            if (renderType != RenderType.renderModified || viewInfo.ColumnRenderable)
                            {
                                XmlElement newCell = ownerDoc.CreateElement("vw");
                                newRender.AppendChild(newCell);

                                newCell.SetAttribute("n", viewInfo.ViewName);

                                _dataModel.AddCellPropertiesToXml(viewInfo.ViewName, (rowNo - 1), newCell, renderType);

                                newCell.SetAttribute("v", _dataModel.GetViewData((rowNo - 1), viewInfo.ViewName));
                            }
                        }
                    }
                }
                #endregion
            }
            else
            {
                // A node outside the page window writes nothing, and its children are attached to
                // the element passed in, so a page that starts mid-subtree places those rows under
                // the nearest rendered ancestor or directly under "id".
                newRender = currResponseNode;
            }

            // Buffered renders descend only into expanded nodes, so positions count nodes in
            // visible order; unbuffered renders write every descendant whether expanded or not,
            // one level deeper each time.
            if (!BufferedRows || _dataModel.IsExpanded(nodeId))
            {
                List<string> siblings = _dataModel.GetSiblings(nodeId);
                foreach (string child in siblings)
                {
                    long childInstance = _dataModel.GetNodeInstance(child);
                    RenderRowInstance(renderType, nodeId, childInstance, newRender, ownerDoc, isGridHidden, level + 1, ref treeNodeCount);
                }
            }
        }

        /// <summary>
        /// Comparer the model uses while sorting; it reads the sort column of both rows and orders
        /// them by _sortDataType, swapping operands for descending order.
        /// </summary>
        public int Compare(RowInstanceData gridData, RowInstanceData instanceData)
        {
            string traceInfo = string.Empty;
            try
            {
                traceInfo = "Compare()";
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, traceInfo);
                // The data type is lower-cased on every call, so "Numeric" and "numeric" sort
                // alike.
                _sortDataType = _sortDataType.ToLower();
                string gridDataStr = this._dataModel.GetViewData(gridData, _sortView).Trim();
                string instanceDataStr = this._dataModel.GetViewData(instanceData, _sortView).Trim();
                int rtnVal;
                if (_sortDataType == "numeric")
                {
                    // Numeric values are trimmed; an empty one becomes decimal.MinValue and sorts
                    // first in ascending order, while a non-empty value TryParse cannot read
                    // becomes 0. Example ascending: "", "5" and "12" sort as "", "5", "12",
                    // whereas text order would put "12" before "5".
                    decimal decSortValue = decimal.MinValue, decInstanceData = decimal.MinValue;
                    decimal.TryParse(gridDataStr == "" ? decimal.MinValue.ToString () : gridDataStr ,out decSortValue);
                    decimal.TryParse(instanceDataStr == ""? decimal.MinValue.ToString () :instanceDataStr , out decInstanceData);
                    rtnVal = (this._sortAscending) ? decSortValue.CompareTo(decInstanceData) : decInstanceData.CompareTo(decSortValue);

                }
                else if (_sortDataType == "integer")
                {
                    // Integers follow the same rules, with int.MinValue for empty values and 0 for
                    // unreadable ones.
                    int gridValue = int.MinValue, instanceValue = int.MinValue;
                    int.TryParse(gridDataStr == ""?int.MinValue.ToString ():gridDataStr, out gridValue);
                    int.TryParse(instanceDataStr==""?int.MinValue.ToString ():instanceDataStr, out instanceValue);
                    rtnVal = (this._sortAscending) ? gridValue.CompareTo(instanceValue) : instanceValue.CompareTo(gridValue);
                }
                else if (_sortDataType == "date" || _sortDataType == "time" || _sortDataType == "date-time")
                {
                    // Dates and times are parsed untrimmed; a value DateTime.TryParse rejects,
                    // empty included, becomes DateTime.MinValue and sorts first in ascending
                    // order.
                    DateTime dtVal1, dtVal2;
                    DateTime.TryParse(this._dataModel.GetViewData(gridData, _sortView),out dtVal1);
                    DateTime.TryParse(this._dataModel.GetViewData(instanceData, _sortView), out dtVal2);
                    rtnVal = (this._sortAscending) ? DateTime.Compare(dtVal1, dtVal2) : DateTime.Compare(dtVal2, dtVal1);
                }
                else
                {
                    // Any other data type is compared as untrimmed text with String.Compare, which
                    // is culture-sensitive and treats null as less than any string.
                    if (_sortAscending)
                        rtnVal = String.Compare(this._dataModel.GetViewData(gridData,_sortView), this._dataModel.GetViewData(instanceData,_sortView));
                    else
                        rtnVal = String.Compare(this._dataModel.GetViewData(instanceData, _sortView), this._dataModel.GetViewData(gridData, _sortView));
                }
                return rtnVal;
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("{0}-{1}",traceInfo,exception.Message),exception);
            }
         }



        #region Must Placeholder for all IGrid methods

        /// <summary>
        /// The filter and default-data members of the interface are not implemented for tree grids;
        /// each throws NotSupportedException naming itself.
        /// </summary>
        public void SetAndApplyFilterData(XmlNode xmlFilterData)
        {
            throw new NotSupportedException("SetAndApplyFilterData");
        }

        public bool TskStdClearFilter()
        {
            throw new NotSupportedException("TskStdClearFilter");
        }

        public void UpdateGridDataWithImageData()
        {
            throw new NotSupportedException("UpdateGridDataWithImageData");
        }

        public void SetAndApplyDefaultData(XmlNode xmlDefaultData)
        {
            throw new NotSupportedException("SetAndApplyDefaultData");
        }

        public bool ClearDefaultText()
        {
            throw new NotSupportedException("ClearDefaultText");
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the model and drops the reference; later calls to members that use _dataModel
        /// then fail, and a second Dispose finds the field null and does nothing.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._dataModel != null)
                {
                    this._dataModel.Dispose();
                    this._dataModel = null;
                }
            }
        }

        #endregion
    }
}
