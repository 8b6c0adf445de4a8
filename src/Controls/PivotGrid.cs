/*
 * Wraps a CPivotDataModel as a pivot-grid control. UpdateControlData reads request XML that either
 * redefines the row, column and fact fields or selects a pivot cell. RenderAsXML writes the
 * control's "c" element with view metadata, the pivot tree under "pgd", and a paged list of the
 * selected cell's rows under "ddd". Callers number row instances from 1, while the model is
 * indexed from 0. The paging fields are shared by the render, move, search and default-data
 * methods. While a filter is active, _rowImgInstance holds every row and the model holds only the
 * matching ones, and the private Act helpers read from whichever side holds the data.
 */
#region Namespace Directives

using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using Norvano.VW.RT.Web.Logger;
#endregion

namespace Norvano.VW.RT.Web.Controls
{
    using Norvano.VW.RT.Web.Core;
    using Norvano.VW.RT.Web.Controls.Data;
    using Norvano.VW.RT.Web.Controls.Data.Pivot;
    using Norvano.VW.RT.Web.Utility;

    /// <summary>
    /// Marked [Serializable], so serializers that honour the attribute copy every field below,
    /// which needs CPivotDataModel and RowInstanceData to be serializable too.
    /// </summary>
    [Serializable]
    public class PivotGrid : IPivotControl, IGridControl, IMultiInstanceControl, IMultiViewedControl, IMultiValuedControl, IControl, IContext, IDisposable
{
    #region private_fields
    /// <summary>
    /// Set by either SetIdentity overload and written as the "n" attribute. It is also used in the
    /// XPath that finds this control's "c" element. RenderAsXML removes any "c" element with the
    /// same name, so names must differ under one parent.
    /// </summary>
    private string _controlName = null;
    /// <summary>
    /// Starts as "PivotGrid()" because the constructor formats it while _controlName is still null.
    /// Only SetIdentity(name, controlType) rebuilds it with the real name.
    /// </summary>
    private string _traceCategory = string.Empty;
    /// <summary>
    /// Written as the "ct" attribute. Only SetIdentity(name, controlType) assigns it, and only for
    /// ControlType.RSPivotGrid, so any other control type leaves it at its previous value.
    /// </summary>
    private string _controlType = null;

    /// <summary>
    /// Page size: the number of row instances one page shows. SetPageRowCount sets it,
    /// ReFactorMLVisibleRowsCount multiplies it, and RenderDrillDownData overwrites it with 15.
    /// MoveLastPage, MoveBeyondLastPage and GetTotalNumberOfPages divide by it, so zero makes them
    /// throw.
    /// </summary>
    private long _noOfVisibleRows = 0;
    /// <summary>
    /// 1-based instance number of the first row on the current page. SetPagedControlValue and
    /// GetPagedControlValue offset page-relative instances from it, and the drill-down row loop
    /// starts there.
    /// </summary>
    private long _curPageIndex = 1;
    /// <summary>
    /// Row count set by SetVisibleRowCount and scaled by ReFactorMLVisibleRowsCount. SearchData
    /// uses it to place the visible set and to pick the row it hands to MoveToRow. It is kept apart
    /// from _noOfVisibleRows.
    /// </summary>
    private long _pageRowCount = 0;
    /// <summary>
    /// How many deleted instances the current GetControlValueEx pass has stepped over. It is
    /// subtracted from later instance numbers to reach live rows. GetNumInstancesEx and
    /// RemoveDeletedRows reset it to 0.
    /// </summary>
    private long _deleteCount = 0;
    /// <summary>
    /// The last deleted instance counted into _deleteCount. Reading several views of the same
    /// deleted instance therefore raises the count only once.
    /// </summary>
    private long _curDeleteInst = 0;
    /// <summary>
    /// 1-based first row of the client's visible set. It is taken from the request's "vsi"
    /// attribute, moved by SearchData, and reset by the filter and clear operations. It is echoed
    /// back as "vsi" and "vsp" in the drill-down output.
    /// </summary>
    private long _visibleSetStartIndex = 1;

    /// <summary>
    /// Snapshot of all row instances while a filter is applied. Empty means no filter, and the
    /// model then holds every row. Non-empty means the model holds only matching rows, each with an
    /// "ImageIndex" cell giving its 1-based position here.
    /// </summary>
    private List<RowInstanceData> _rowImgInstance = new List<RowInstanceData>();
    
    /// <summary>
    /// Render type used by the parameterless RenderAsXML; there, renderNone means nothing is
    /// written.
    /// </summary>
    private RenderType _renderType = RenderType.renderNone;
    /// <summary>
    /// Holds the views, row instances, selection, deleted rows, context values and pivot results
    /// that the members delegate to. Dispose sets it to null, after which those members throw.
    /// </summary>
    private CPivotDataModel _dataModel = new CPivotDataModel();
    #endregion

    public PivotGrid()
    {
        // The assignments below repeat the field initializers, so a new instance starts on page 1,
        // with no deletions counted and a page size of 0.
        _traceCategory = string.Format("PivotGrid({0})", _controlName);
        _noOfVisibleRows = 0;
        _curPageIndex = 1;
        _deleteCount = 0;
        _curDeleteInst = 0;
        _visibleSetStartIndex = 1;
    }
    
    #region IControl Members
    /// <summary>
    /// Looks up a context entry by name in the model's ContextData. The render code reads keys such
    /// as "HSCROLL_POS", "TRAVERSAL" and the "CCT_" view keys from the same store.
    /// </summary>
    public object GetContextValue(string contextName)
    {
        string sMethodName = string.Empty;
        try
        {
            // sMethodName is built first, so a failure rethrown below as a new Exception (with the
            // original as InnerException) has a message that starts with the call and its
            // arguments. Nested calls stack these prefixes, e.g.
            // "GetControlValue(viewName=A)-GetControlValue(viewName=A, instance=1)- Invalid
            // Instance value ".
            sMethodName = string.Format("GetContextValue(contextName={0})", contextName);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            return _dataModel.ContextData[contextName];
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Stores any object under contextName. The render code casts some entries, such as
    /// "HSCROLL_POS" and "CCT_ON_STATE_VALUE_&lt;view&gt;", to string, so those must be stored as
    /// strings or null.
    /// </summary>
    public void SetContextValue(string contextName, object contextValue)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SetContextValue(contextName={0}, contextValue={1})", contextName, contextValue);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _dataModel.ContextData[contextName] = contextValue;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public RenderType RenderTypeAs
    {
        get { return _renderType; }
        set
        {
            TraceLogger.WriteInfo(TraceLogger.ILMLSwitch, _traceCategory, string.Format(@"Setting Render Type ""{0}"" over ""{1}""", value, _renderType));

            // Once renderForExport has been set, it sticks: later assignments are logged but
            // ignored.
            if (_renderType == RenderType.renderForExport) return;

            _renderType = value;
        }
    }

    /// <summary>
    /// Passes the change straight to the model; this class keeps no copy of control properties.
    /// They reach the output through AddControlPropertiesToXml in the drill-down render.
    /// </summary>
    public void SetControlProperty(PropertySetter setterType, PropertyNames propertyName, string value)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SetControlProperty(setterType={0}, propertyName={1}, value={2})", setterType, propertyName, value);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _dataModel.SetControlProperty(setterType, propertyName, value);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Only records the name. Unlike the two-argument overload, it neither logs nor updates
    /// _traceCategory.
    /// </summary>
    public void SetIdentity(string name)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SetIdentity(name={0})", name);
            _controlName = name;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Applies one request node. With a "pcf" child, it rebuilds the pivot layout from the "rws",
    /// "cls" and "fts" lists. Without one, it reads the "vsi" visible-set start and an optional
    /// "psc" cell selection.
    /// </summary>
    public void UpdateControlData(XmlNode controlNode)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "UpdateControlData()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            string fName = string.Empty;
            XmlNode pivotNode = controlNode.SelectSingleNode("pcf");
            
            if (pivotNode != null)
            {
                // The selected cell and the previous pivot results are dropped first. The lists
                // below therefore replace the layout instead of adding to it, and no selection
                // survives against the old layout.
                _dataModel.SelectedCell = null;
                _dataModel.ClearPivotData();
                XmlNode rowNode = pivotNode.SelectSingleNode("rws");
                if (rowNode != null)
                {
                    foreach (XmlElement node in rowNode.ChildNodes)
                    {
                        // Each child must carry an "n" attribute. A missing one makes
                        // Attributes["n"] null and the access throws, which aborts the update
                        // after the clear above has already run.
                        fName = node.Attributes["n"].Value;
                        AddRows(fName);
                    }
                }

                XmlNode columnNode = pivotNode.SelectSingleNode("cls");
                if (columnNode != null)
                {
                    foreach (XmlElement node in columnNode.ChildNodes)
                    {
                        fName = node.Attributes["n"].Value;
                        AddColumns(fName);
                    }
                }

                XmlNode factNode = pivotNode.SelectSingleNode("fts");
                if (factNode != null)
                {
                    // Declared outside the loop, so a fact whose "agg" is missing or not one of
                    // the three names keeps the previous fact's aggregator; only the first fact
                    // defaults to Sum. Example: fact A with agg="count" followed by fact B with no
                    // "agg" gives Count for both.
                    VWAggregatorType aType = VWAggregatorType.Sum;
                    foreach (XmlElement node in factNode.ChildNodes)
                    {
                        fName = node.Attributes["n"].Value;
                        if (node.Attributes["agg"] != null)
                        {
                            // Matched after ToLowerInvariant, so "SUM", "Sum" and "sum" are
                            // treated the same.
                            switch (node.Attributes["agg"].Value.ToLowerInvariant())
                            {
                                case "sum":
                                    aType = VWAggregatorType.Sum;
                                    break;
                                case "count":
                                    aType = VWAggregatorType.Count;
                                    break;
                                case "average":
                                    aType = VWAggregatorType.Average;
                                    break;
                            }
                        }
                        AddFacts(fName, aType);
                    }
                }
            }
            else
            {
                // The cast requires controlNode to be an element. A non-empty "vsi" must parse as
                // a 64-bit integer, or Convert.ToInt64 throws FormatException.
                XmlElement pivotCtrlElt = (XmlElement)controlNode;
                if (pivotCtrlElt.GetAttribute("vsi") != string.Empty)
                    _visibleSetStartIndex = Convert.ToInt64(pivotCtrlElt.GetAttribute("vsi"));

                XmlNode dimensionKeyNode = controlNode.SelectSingleNode("psc");
                if (dimensionKeyNode != null)
                {
                    // ClearLocalData resets _visibleSetStartIndex to 1, so a "vsi" read just above
                    // is discarded whenever "psc" is present. It also drops any filter snapshot
                    // and the filter and default texts.
                    ClearLocalData();
                    string dataKey = dimensionKeyNode.Attributes["dk"].Value;
                    // An empty "dk" skips the selection call and leaves the model's SelectedCell
                    // as it was. A key the model rejects raises the exception below.
                    if (!string.IsNullOrEmpty(dataKey))
                    {
                        if (!_dataModel.SetSelectedCell(dataKey))
                        {
                            throw new Exception("Given Datakey is not valid");
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Writes the control's XML under controlInfoNode: its "c" element, which RenderDrillDownData
    /// looks up by name.
    /// </summary>
    public void RenderAsXML(RenderType renderType, XmlNode controlInfoNode)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("RenderAsXML(renderType={0})", renderType);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            // Elements are created from the target's own document, because XmlNode.AppendChild
            // only accepts nodes from the same document.
            XmlDocument xmlDomDoc = controlInfoNode.OwnerDocument;
            XmlElement controlElt = null, pivotMDNode = null;
            // An element already written for this control is replaced, so every render type has
            // the one "c" element that "pgd" and the drill-down "ddd" go under.
            XmlNode previous = controlInfoNode.SelectSingleNode("c[@n=\"" + _controlName + "\"]");
            if (previous != null)
                controlInfoNode.RemoveChild(previous);
            controlElt = xmlDomDoc.CreateElement("c");
            controlInfoNode.AppendChild(controlElt);
            controlElt.SetAttribute("n", _controlName);
            controlElt.SetAttribute("ct", _controlType);
            
            // Only a complete render repeats the view metadata ("md" with "vr" and the "vi" view
            // list); other render types skip it.
            if (renderType == RenderType.renderComplete)
            {
                pivotMDNode = xmlDomDoc.CreateElement("md");
                controlElt.AppendChild(pivotMDNode);
                // vr is the page size at this moment. A drill-down render later in this call sets
                // _noOfVisibleRows to 15 and writes its own "vr".
                pivotMDNode.SetAttribute("vr", _noOfVisibleRows.ToString());
                XmlElement viewsInfoNode = xmlDomDoc.CreateElement("vi");
                pivotMDNode.AppendChild(viewsInfoNode);
                // Views are written in the dictionary's enumeration order, and hidden views are
                // skipped. RenderDrillDownData repeats this loop.
                foreach (ViewInfo view in _dataModel.Views.Values)
                {
                    if (view.Visible)
                    {
                        XmlElement viewInfoNode = xmlDomDoc.CreateElement("vw");
                        viewsInfoNode.AppendChild(viewInfoNode);
                        viewInfoNode.SetAttribute("n", view.ViewName);
                        _dataModel.AddColumnPropertiesToXml(view, viewInfoNode, renderType);

                        if (view.ColumnInitializable)
                        {
                            // A listeditbox column is reported as "editbox"; every other type uses
                            // its enum name, such as "combobox" or "checkbox".
                            viewInfoNode.SetAttribute("vt", view.ColumnType == ViewType.listeditbox ? "editbox" : view.ColumnType.ToString());
                            viewInfoNode.SetAttribute("dt", view.DataType);

                            if (view.ColumnType == ViewType.combobox)
                            {
                                // The "ld" element is written even when ListData is null, so a
                                // combobox always has a list node, possibly empty. The "v" default
                                // is set only when list data exists.
                                XmlElement listDataNode = xmlDomDoc.CreateElement("ld");
                                viewInfoNode.AppendChild(listDataNode);
                                if (view.ListData != null)
                                {
                                    foreach (ViewData vData in view.ListData)
                                    {
                                        XmlElement itemNode = xmlDomDoc.CreateElement("r");
                                        listDataNode.AppendChild(itemNode);
                                        itemNode.SetAttribute("v", vData.Value);
                                    }
                                    viewInfoNode.SetAttribute("v", _dataModel.GetColumnDefault(view.ViewName));
                                }
                                // Numeric combobox columns get "prec" only when a precision has
                                // been stored; an empty PrecisionValue writes no attribute.
                                if (view.DataType == "numeric" && !string.IsNullOrEmpty(_dataModel.GetViewInfo(view.ViewName).PrecisionValue))
                                {
                                    viewInfoNode.SetAttribute("prec", _dataModel.GetViewInfo(view.ViewName).PrecisionValue);
                                }
                            }
                            else if (view.ColumnType == ViewType.checkbox)
                            {
                                // The on-state value comes from the context entry
                                // "CCT_ON_STATE_VALUE_" plus the view name. It is cast to string,
                                // so that entry must hold a string or null.
                                viewInfoNode.SetAttribute("osv", (string)_dataModel.ContextData["CCT_ON_STATE_VALUE_" + view.ViewName]);
                                viewInfoNode.SetAttribute("v", _dataModel.GetColumnDefault(view.ViewName));
                            }
                            else
                            {
                                // For other column types, a context entry "CCT_<view>_PRECISION"
                                // overrides the stored precision and is saved into the view info,
                                // so later renders keep it. If reading or converting the entry
                                // throws, the catch writes the stored PrecisionValue instead.
                                try
                                {

                                    string sprec = _dataModel.ContextData["CCT_" + view.ViewName + "_PRECISION"].ToString();
                                    if (sprec != null)
                                    {
                                        _dataModel.GetViewInfo(view.ViewName).PrecisionValue = sprec;
                                    }
                                    viewInfoNode.SetAttribute("prec", _dataModel.GetViewInfo(view.ViewName).PrecisionValue);
                                }
                                catch (Exception)
                                {
                                    viewInfoNode.SetAttribute("prec", _dataModel.GetViewInfo(view.ViewName).PrecisionValue);
                                }

                            }
                        }
                    }
                }
            }
            
            // With no row instances, the control gets neither "pgd" nor drill-down output, even
            // when a cell is selected.
            if (_dataModel.GetNoOfInstances() > 0)
            {
                // Render PivotData (Rows, Columns and facts)
                XmlElement pivotDataNode = xmlDomDoc.CreateElement("pgd");
                controlElt.AppendChild(pivotDataNode);
                // Other render types, such as renderModified, keep an empty "pgd" element and go
                // straight to the drill-down check.
                if ((renderType == RenderType.renderPivotData || renderType == RenderType.renderComplete))
                {
                    // The pivot is recomputed from the current row instances on every render that
                    // writes it, so layout changes from UpdateControlData take effect here.
                    ProcessPivotData();
                    XmlElement pivotDataMDNode = xmlDomDoc.CreateElement("md");
                    pivotDataNode.AppendChild(pivotDataMDNode);
                    XmlElement pdColsNode = xmlDomDoc.CreateElement("cols");
                    pivotDataMDNode.AppendChild(pdColsNode);

                    // Render Rows
                    XmlElement pdRowsNode = xmlDomDoc.CreateElement("rl");
                    // Row fields are listed by view name, each with an empty "cap" caption, in the
                    // order the model holds them.
                    pdColsNode.AppendChild(pdRowsNode);
                    XmlElement pdRowItem = null;
                    foreach (ViewInfo rowView in this._dataModel.Rows)
                    {
                        pdRowItem = xmlDomDoc.CreateElement("vw");
                        pdRowItem.SetAttribute("n", rowView.ViewName);
                        pdRowItem.SetAttribute("cap", string.Empty);
                        pdRowsNode.AppendChild(pdRowItem);
                    }

                    // Render Columns
                    XmlElement pdColumnsNode = xmlDomDoc.CreateElement("cl");
                    // cld is the number of column fields, and so the deepest "co" nesting
                    // RenderColumns can produce.
                    pdColumnsNode.SetAttribute("cld", this._dataModel.Columns.Length.ToString());
                    pdColsNode.AppendChild(pdColumnsNode);
                    // Starts at the column tree's root with level 0, which maps to the first
                    // column field.
                    this.RenderColumns(this._dataModel.ColumnDimensionsData, 0, pdColumnsNode, xmlDomDoc);

                    // Render Aggregators
                    XmlElement pdAggregatorsNode = xmlDomDoc.CreateElement("agg");
                    pivotDataMDNode.AppendChild(pdAggregatorsNode);
                    XmlElement pdAggregatorItem = null;
                    // Writes one "vw" per aggregator, holding its view name and its aggregator
                    // type as text.
                    foreach (IVWAggregatorFactory aggregator in _dataModel.Aggregators)
                    {
                        pdAggregatorItem = xmlDomDoc.CreateElement("vw");
                        pdAggregatorItem.SetAttribute("n", aggregator.ViewName);
                        pdAggregatorItem.SetAttribute("ty", aggregator.AggregatorType.ToString());
                        pdAggregatorsNode.AppendChild(pdAggregatorItem);
                    }

                    // Render Row Dimensions Data
                    XmlElement pdRowInstsNode = xmlDomDoc.CreateElement("ri");
                    // rld does for rows what cld does for columns. RenderRows starts at level -1,
                    // so the root itself writes no "rl" line and only its children become level-0
                    // rows.
                    pdRowInstsNode.SetAttribute("rld", this._dataModel.Rows.Length.ToString());
                    pivotDataNode.AppendChild(pdRowInstsNode);
                    RenderRows(this._dataModel.RowDimensionsData, null, -1, pdRowInstsNode, xmlDomDoc);
                }

                // RenderDrillDownData looks up the "c" element appended above, so it must run
                // after that element exists.
                if (_dataModel.SelectedCell != null)
                    RenderDrillDownData(xmlDomDoc, controlInfoNode, renderType);


            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }
        
    /// <summary>
    /// Writes the selected cell's source rows as a "ddd" element inside the control's "c" element.
    /// It includes control properties, paging attributes, view metadata, the filter and default
    /// lists, and up to one page of "r" rows. Exceptions propagate to RenderAsXML's wrapper,
    /// because this method has no try block of its own.
    /// </summary>
    private void RenderDrillDownData(XmlDocument xmlDomDoc, XmlNode controlInfoNode, RenderType renderType)
    {
        // Repeats the caller's check, so a direct call without a selection writes nothing.
        if (_dataModel.SelectedCell == null)
        {
            return;
        }

        // Page size is fixed at 15 for every drill-down render. Because it is a field, it stays 15
        // for later paging, MoveToRow and SearchData calls until SetPageRowCount changes it.
        _noOfVisibleRows = 15;

        XmlElement ctrlEle = null;
        XmlElement modeNode, viewsInfoNode, viewInfoNode, listDataNode, itemNode, valuesNode, instanceNode;
        bool showErrorMsg = false;
        long visibleSetEndIndex;

        if (renderType == RenderType.renderComplete || renderType == RenderType.renderModified)
        {
            // range is a third of the page, 15 / 3 = 5 rows, used as the margin kept above the
            // visible set.
            long range = _noOfVisibleRows / 3;
            // End of the client's visible set, capped at the model's instance count. Example:
            // start 20 with 22 instances gives 25, capped to 22.
            visibleSetEndIndex = _visibleSetStartIndex + range;
            if (visibleSetEndIndex > GetNumInstances())
            {
                visibleSetEndIndex = GetNumInstances();
            }
            // When the visible set's start or end falls inside the window (_curPageIndex,
            // _curPageIndex + 15], the page moves so the set starts range rows into it. Example:
            // with page 1 and vsi 10, 10 lies in (1, 16] and 10 > 6, so the page starts at 5. With
            // vsi 3 it stays at 1. With vsi 40 and enough rows, neither end lies in the window and
            // the page is left alone.
            if ((_visibleSetStartIndex > _curPageIndex && (_visibleSetStartIndex <= (_curPageIndex + _noOfVisibleRows))) ||
                (visibleSetEndIndex > _curPageIndex && (visibleSetEndIndex <= (_curPageIndex + _noOfVisibleRows))))
            {
                if (_visibleSetStartIndex > (range + 1))
                {
                    _curPageIndex = _visibleSetStartIndex - range;
                }
                else
                {
                    _curPageIndex = 1;
                }
            }
        }

        // The control's "c" element that RenderAsXML has just appended; the "ddd" element goes
        // inside it.
        XmlNode n = controlInfoNode.SelectSingleNode("c[@n=\"" + _controlName + "\"]");

        // Only a "ddd" that is a direct child of controlInfoNode is removed here. The "c" element
        // that receives the new one is fresh, because RenderAsXML recreates it on each call.
        XmlNode oldCtrlInfoNode = controlInfoNode.SelectSingleNode("ddd");
        if (oldCtrlInfoNode != null)
        {
            controlInfoNode.RemoveChild(oldCtrlInfoNode);
        }

        ctrlEle = xmlDomDoc.CreateElement("ddd");
        n.AppendChild(ctrlEle);

        // Control properties are written before the early returns below, so even a reset or
        // suppressed render carries them.
        _dataModel.AddControlPropertiesToXml(ctrlEle, renderType);

        // On a complete render of a control that is not initializable, the current page's visible
        // cells are reset to their defaults. The "ddd" element is then left with only its
        // properties.
        if (renderType == RenderType.renderComplete && _dataModel.Initializable == false)
        {
            ResetControlValue();
            return;
        }

        // A non-renderable control still lists its rows on a complete render, but showErrorMsg
        // hides their cell values. On a modified render, it resets the page values and writes
        // nothing more. Other render types carry on normally.
        if (_dataModel.Renderable == false)
        {
            if (renderType == RenderType.renderComplete)
            {
                showErrorMsg = true;
            }
            else if (renderType == RenderType.renderModified)
            {
                ResetControlValue();
                return;
            }
        }

        // si is the 1-based page start and tr is the selected cell's row count; both bound the row
        // loop further down.
        ctrlEle.SetAttribute("si", _curPageIndex.ToString());
        ctrlEle.SetAttribute("tr", _dataModel.GetSelectedCellNumInstance.ToString());
        // The horizontal scroll position is echoed from context; the cast needs a string or null
        // entry.
        ctrlEle.SetAttribute("hsp", (string)_dataModel.ContextData["HSCROLL_POS"]);

        

        // When the "TRAVERSAL" context entry equals "1", the selected-row count is reported as 0;
        // otherwise the cell's own count is sent.
        if (_dataModel.ContextData["TRAVERSAL"] != null && ((string)_dataModel.ContextData["TRAVERSAL"] == "1"))
        {
            ctrlEle.SetAttribute("nsr", "0");
        }
        else
        {
            ctrlEle.SetAttribute("nsr", _dataModel.GetSelectedCellNumSelectedRows.ToString());
        }
        // idr counts snapshot rows and is non-zero only while a filter is active.
        // CreateDefaultAndFilterResponse sets the same attribute again.
        ctrlEle.SetAttribute("idr", _rowImgInstance.Count.ToString());
        modeNode = xmlDomDoc.CreateElement("md");

        ctrlEle.AppendChild(modeNode);
        modeNode.SetAttribute("vr", _noOfVisibleRows.ToString());
        modeNode.SetAttribute("zt", string.Empty);
        viewsInfoNode = xmlDomDoc.CreateElement("vi");
        modeNode.AppendChild(viewsInfoNode);

        // Same view metadata as the complete render in RenderAsXML, but written on every
        // drill-down render type that reaches this point.
        foreach (ViewInfo view in _dataModel.Views.Values)
        {
            if (view.Visible)
            {
                viewInfoNode = xmlDomDoc.CreateElement("vw");
                viewsInfoNode.AppendChild(viewInfoNode);
                viewInfoNode.SetAttribute("n", view.ViewName);
                _dataModel.AddColumnPropertiesToXml(view, viewInfoNode, renderType);

                if (view.ColumnInitializable)
                {
                    viewInfoNode.SetAttribute("vt", view.ColumnType == ViewType.listeditbox ? "editbox" : view.ColumnType.ToString());
                    viewInfoNode.SetAttribute("dt", view.DataType);

                    if (view.ColumnType == ViewType.combobox)
                    {
                        listDataNode = xmlDomDoc.CreateElement("ld");
                        viewInfoNode.AppendChild(listDataNode);
                        if (view.ListData != null)
                        {
                            foreach (ViewData vData in view.ListData)
                            {
                                itemNode = xmlDomDoc.CreateElement("r");
                                listDataNode.AppendChild(itemNode);
                                itemNode.SetAttribute("v", vData.Value);
                            }
                            viewInfoNode.SetAttribute("v", _dataModel.GetColumnDefault(view.ViewName));
                        }
                        if (view.DataType == "numeric" && !string.IsNullOrEmpty(_dataModel.GetViewInfo(view.ViewName).PrecisionValue))
                        {
                            viewInfoNode.SetAttribute("prec", _dataModel.GetViewInfo(view.ViewName).PrecisionValue);
                        }
                    }
                    else if (view.ColumnType == ViewType.checkbox)
                    {
                        viewInfoNode.SetAttribute("osv", (string)_dataModel.ContextData["CCT_ON_STATE_VALUE_" + view.ViewName]);
                        viewInfoNode.SetAttribute("v", _dataModel.GetColumnDefault(view.ViewName));
                    }
                    else
                    {
                        try
                        {
                            string sprec = _dataModel.ContextData["CCT_" + view.ViewName + "_PRECISION"].ToString();
                            if (sprec != null)
                            {
                                _dataModel.GetViewInfo(view.ViewName).PrecisionValue = sprec;
                            }
                            viewInfoNode.SetAttribute("prec", _dataModel.GetViewInfo(view.ViewName).PrecisionValue);
                        }
                        catch (Exception)
                        {
                            viewInfoNode.SetAttribute("prec", _dataModel.GetViewInfo(view.ViewName).PrecisionValue);
                        }

                    }
                }
            }
        }

        // Adds the current filter ("fid") and default ("did") lists before the row data, so the
        // client can show them again.
        CreateDefaultAndFilterResponse(ctrlEle, xmlDomDoc); //create Default and Filter Data
        valuesNode = xmlDomDoc.CreateElement("id");
        ctrlEle.AppendChild(valuesNode);

        // For each position in the cell, RowInstances gives the 1-based model row that contributed
        // to it.
        long[] rowInstances = _dataModel.SelectedCell.RowInstances;
        // Walks at most one page of the cell's rows, starting at position _curPageIndex - 1 and
        // stopping at the cell's row count. Example: page start 5, 15 rows a page and 12 rows in
        // the cell give positions 4 to 11, so 8 "r" elements.
        for (int i = (int)_curPageIndex - 1; i < _curPageIndex + _noOfVisibleRows - 1 && i < _dataModel.GetSelectedCellNumInstance; i++)
        {
            instanceNode = xmlDomDoc.CreateElement("r");
            valuesNode.AppendChild(instanceNode);
            long requiedRow = rowInstances[i];
            // RenderRowInstance takes a 0-based row and adds one back for its "rn" attribute.
            requiedRow--;
            RenderRowInstance(renderType, requiedRow, instanceNode, xmlDomDoc, showErrorMsg);
        }

        // vsi and vsp both carry the same visible-set start.
        ctrlEle.SetAttribute("vsi", _visibleSetStartIndex.ToString());

        // write visiblesetPosition
        ctrlEle.SetAttribute("vsp", (_visibleSetStartIndex).ToString());
    }

    /// <summary>
    /// Fills one "r" element from a 0-based rowNo. It writes rn as the 1-based row number, sel from
    /// the row's selection, and the row properties. Unless isGridHidden is set, it also adds a "vw"
    /// child with cell properties and value for each visible, renderable view.
    /// </summary>
    private void RenderRowInstance(RenderType renderType, long rowNo, XmlElement smpInstance, XmlDocument ownerDoc, bool isGridHidden = false)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("RenderRowInstance(renderType={0}, rowNo={1})", renderType, rowNo);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

            rowNo++;
            smpInstance.SetAttribute("rn", rowNo.ToString());

            // IsRowSelected takes the 1-based number, so the check runs after the increment; the
            // model calls below subtract one again.
            if (IsRowSelected(rowNo))
            {
                smpInstance.SetAttribute("sel", "1");
            }
            else
            {
                smpInstance.SetAttribute("sel", "0");
            }

            _dataModel.AddRowPropertiesToXml(rowNo - 1, smpInstance, renderType);

            foreach (ViewInfo view in _dataModel.Views.Values)
            {
                // isGridHidden comes from RenderDrillDownData's showErrorMsg: the row element
                // stays, but no cell values are written.
                if (view.Visible && !isGridHidden)
                {
                    if (view.ColumnRenderable)
                    {
                        XmlElement valueNode = ownerDoc.CreateElement("vw");
                        smpInstance.AppendChild(valueNode);
                        valueNode.SetAttribute("n", view.ViewName);
                        _dataModel.AddCellPropertiesToXml(view.ViewName, rowNo - 1, valueNode, renderType);
                        valueNode.SetAttribute("v", _dataModel.GetViewData(rowNo - 1, view.ViewName));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Writes each visible view's default value into the rows of the current page. The page size
    /// and the model's instance count, not the selected cell's, set the bounds.
    /// </summary>
    private void ResetControlValue()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "ResetControlValue()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            // i is 0-based and bounded by the instance count, so i + 1 always names an existing
            // row and SetControlValue never appends here. Example: page start 16, 15 rows a page
            // and 20 instances give i from 15 to 19.
            for (Int32 i = Convert.ToInt32(_curPageIndex - 1); ((i < _curPageIndex + _noOfVisibleRows - 1) && (i < _dataModel.GetNoOfInstances())); i++)
            {
                foreach (ViewInfo view in _dataModel.Views.Values)
                {
                    if (view.Visible)
                    {
                        SetControlValue(view.ViewName, _dataModel.GetDefaultViewData(i, view.ViewName), i + 1);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Writes the column tree recursively. A node with children adds one "co" element naming the
    /// column field at colLevel, plus one "vw" per child with a 1-based "seq" and the child's key
    /// as "cap"; each "vw" holds the next level's "co". Example with fields Region then Year: co
    /// vn=Region, then vw cap=East holding a co vn=Year with one vw per year.
    /// </summary>
    private void RenderColumns(DimensionFieldData paraColsFieldDimension, int colLevel, XmlElement clNode, XmlDocument xmlOwnerDoc)
    {
        if (paraColsFieldDimension.IsChildKeyExists())
        {
            DimensionFieldData[] cols = paraColsFieldDimension.Childrens;
            int arrLength = 0;
            arrLength = cols.Length;
            DimensionFieldData colChild = null;
            if (arrLength > 0)
            {
                XmlElement coItem = xmlOwnerDoc.CreateElement("co");
                // colLevel indexes the Columns array, so the tree can be no deeper than the number
                // of column fields.
                ViewInfo currFieldInfo = _dataModel.Columns[colLevel];
                coItem.SetAttribute("vn", currFieldInfo.ViewName);
                clNode.AppendChild(coItem);

                for (int i = 0; i < arrLength; i++)
                {
                    colChild = cols[i];
                    XmlElement valueNode = xmlOwnerDoc.CreateElement("vw");
                    valueNode.SetAttribute("seq", (i + 1).ToString());
                    valueNode.SetAttribute("cap", colChild.DataKey.ToString());
                    coItem.AppendChild(valueNode);
                    RenderColumns(colChild, colLevel + 1, valueNode, xmlOwnerDoc);
                }
            }
        }
    }

    /// <summary>
    /// Writes the row tree and, for each row node, its fact values. datakey has one slot per row
    /// field followed by one per column field. Each row level fills its own slot with the member
    /// key in upper case before RenderFacts fills the column slots, and clears the slot on the way
    /// out.
    /// </summary>
    private void RenderRows(DimensionFieldData paraRowFieldDimension, object[] datakey, int rowLevel, XmlElement riNode, XmlDocument xmlOwnerDoc)
    {
        int noOfRowColumns = _dataModel.Rows.Length;
        if (rowLevel > -1)
        {
            if (rowLevel == 0)
            {
                // Creates a fresh key array for each top-level member, so each subtree starts
                // without slots left over from another.
                datakey = _dataModel.GetNewDataKey();
            }
            // The key is stored upper-cased for the lookup, while "dk" below keeps the original
            // text.
            datakey[rowLevel] = paraRowFieldDimension.DataKey.ToString().ToUpperInvariant();
            XmlElement rlNode = xmlOwnerDoc.CreateElement("rl");
            rlNode.SetAttribute("lvl", rowLevel.ToString());
            rlNode.SetAttribute("dk", paraRowFieldDimension.DataKey.ToString());
            riNode.AppendChild(rlNode);
            // colIndex starts at Rows.Length - 1 because RenderFacts increments it before writing,
            // so the first column field lands right after the row slots.
            RenderFacts(_dataModel.ColumnDimensionsData, datakey, rowLevel, noOfRowColumns - 1, riNode, xmlOwnerDoc);
        }
        int seq = 1;
        if (paraRowFieldDimension.IsChildKeyExists())
        {
            // Distinct drops children that are equal under DimensionFieldData's own equality, so
            // duplicates are written once.
            DimensionFieldData[] childrens = paraRowFieldDimension.Childrens.Distinct().ToArray();
            foreach (DimensionFieldData child in childrens)
            {
                // Each child row gets an "r" element with a 1-based "rn" among its siblings; its
                // level line and facts go inside it.
                XmlElement rItem = xmlOwnerDoc.CreateElement("r");
                rItem.SetAttribute("rn", seq.ToString());
                riNode.AppendChild(rItem);
                RenderRows(child, datakey, rowLevel + 1, rItem, xmlOwnerDoc);
                seq++;
            }
        }


        if (rowLevel > -1)
        {
            // Clearing the slot lets the parent's key be reused for the next sibling without a
            // stale deeper member.
            datakey[rowLevel] = DimensionKeyHelper.Empty;
        }

        // After its children, the root adds one more "r" with rn one past the last sibling (1 when
        // there are none). It carries a fresh key with no row member set and renders facts for
        // that key. Example: three top-level rows give this row rn=4.
        if (rowLevel == -1)
        {
            datakey = _dataModel.GetNewDataKey();
            XmlElement rItem = xmlOwnerDoc.CreateElement("r");
            rItem.SetAttribute("rn", seq.ToString());
            riNode.AppendChild(rItem);
            XmlElement rlNode = xmlOwnerDoc.CreateElement("rl");
            rlNode.SetAttribute("lvl", "0");
            rlNode.SetAttribute("dk", DimensionKeyHelper.GetDataKeyAsString(datakey));
            rItem.AppendChild(rlNode);
            RenderFacts(_dataModel.ColumnDimensionsData, datakey, rowLevel, noOfRowColumns - 1, rItem, xmlOwnerDoc);
        }
    }

    /// <summary>
    /// Writes an "f" element under riNode. For each child of the column node, it sets the next
    /// column slot in datakey, fetches the model's pivot values for the whole key, and writes them
    /// as "v" elements in a "vw" carrying the key string and a 1-based "seq". It then recurses into
    /// that child inside the same "vw". A leaf column node yields an empty "f".
    /// </summary>
    private void RenderFacts(DimensionFieldData paraColFieldDimension, object[] datakey, int rowLevel, int colIndex, XmlElement riNode, XmlDocument xmlOwnerDoc)
    {
        int seq = 0;
        object[] data = null;
        XmlElement vwItem = null;
        XmlElement vItem = null;
        XmlElement fItem = null;
        int arrLength = 0;
        fItem = xmlOwnerDoc.CreateElement("f");
        riNode.AppendChild(fItem);
        if (paraColFieldDimension.IsChildKeyExists())
        {
            arrLength = paraColFieldDimension.Childrens.Length;
            DimensionFieldData childRow = null;
            // Advances to this level's column slot. The row caller passes Rows.Length - 1, so the
            // top column level uses slot Rows.Length.
            colIndex++;
            for (seq = 0; seq < arrLength; seq++)
            {
                childRow = paraColFieldDimension.Childrens[seq];
                datakey[colIndex] = childRow.DataKey.ToString().ToUpperInvariant();
                // GetPivotData is queried with the key as filled so far; deeper column slots are
                // Empty at this point. One "v" is written per element of the returned array.
                data = this._dataModel.GetPivotData(datakey).Value as object[];
                vwItem = xmlOwnerDoc.CreateElement("vw");
                vwItem.SetAttribute("dk", DimensionKeyHelper.GetDataKeyAsString(datakey));
                fItem.AppendChild(vwItem);
                vwItem.SetAttribute("seq", (seq + 1).ToString());
                foreach (object value in data)
                {
                    vItem = xmlOwnerDoc.CreateElement("v");
                    vItem.SetAttribute("val", value.ToString());
                    vwItem.AppendChild(vItem);
                }
                RenderFacts(childRow, datakey, rowLevel, colIndex, vwItem, xmlOwnerDoc);
            }
        }
        if (seq > 0)
        {
            // seq above zero means the loop ran and colIndex was advanced, so the slot it filled
            // is cleared for the caller's next sibling.
            datakey[colIndex] = DimensionKeyHelper.Empty;
        }

        // Writes one extra "vw", with seq one past the children, for the key with this column slot
        // empty. This happens when the model's column root has no children list, or at the top
        // column level (colIndex equal to Rows.Length) when this node has children. Example: two
        // row fields and three top column members give seq 1 to 3 for the members and seq 4 for
        // the empty-column key.
        if (this._dataModel.ColumnDimensionsData.Childrens == null || ((this._dataModel.Rows.Length == colIndex) && paraColFieldDimension.IsChildKeyExists()))
        {
            data = this._dataModel.GetPivotData(datakey).Value as object[];
            vwItem = xmlOwnerDoc.CreateElement("vw");
            vwItem.SetAttribute("dk", DimensionKeyHelper.GetDataKeyAsString(datakey));
            fItem.AppendChild(vwItem);
            vwItem.SetAttribute("seq", (arrLength + 1).ToString());
            foreach (object value in data)
            {
                vItem = xmlOwnerDoc.CreateElement("v");
                vItem.SetAttribute("val", value.ToString());
                vwItem.AppendChild(vItem);
            }
        }
    }
    #endregion

    #region IGridControl Members
    /// <summary>
    /// Renders with the type held in RenderTypeAs; renderNone writes nothing, not even the "c"
    /// element.
    /// </summary>
    public void RenderAsXML(XmlNode controlInfoNode)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "RenderAsXML()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            if (RenderTypeAs == RenderType.renderNone)
            {
                return;
            }
            RenderAsXML(RenderTypeAs, controlInfoNode);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Exposes whatever dictionary the model returns. The render, filter and default code read the
    /// same view info objects.
    /// </summary>
    public Dictionary<string, ViewInfo> Views
    {
        get
        {
            return _dataModel.Views;
        }
    }

    /// <summary>
    /// Registers a view with the model. The render loops, the filter code and AppendSelectedRows
    /// walk the views added here.
    /// </summary>
    public void AddView(string viewName, bool visible, string dataType, string helpView, string precisionValue)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("AddView(viewName={0}, visible={1}, dataType={2}, helpView={3}, precisionValue={4})", viewName, visible, dataType, helpView, precisionValue);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _dataModel.AddViewInfo(viewName, visible, dataType, helpView, precisionValue);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public string GetDataType(string viewName)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("GetDataType(viewName={0})", viewName);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            return _dataModel.GetDataType(viewName);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Logs under ILCheckSwitch, unlike the other members, which log under ILMLSwitch.
    /// </summary>
    public string GetPrecision(string viewName)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("GetPrecision(viewName={0})", viewName);
            TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, sMethodName);
            return _dataModel.GetPrecision(viewName);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    #endregion

    #region IMultiInstanceControl Members

    /// <summary>
    /// The trace category is set before logging, so this call's own log line already uses the new
    /// name; the one-argument SetIdentity then stores the name.
    /// </summary>
    public void SetIdentity(string name, ControlType controlType)
    {
        string sMethodName = string.Empty;
        try
        {
            _traceCategory = string.Format("PivotGrid({0})", name);
            sMethodName = string.Format("SetIdentity(name={0}, ControlType={1})", name, controlType);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            SetIdentity(name);
            // Only RSPivotGrid sets the type text. Any other controlType leaves _controlType as it
            // was, which is null on a new instance.
            if (controlType == ControlType.RSPivotGrid) _controlType = "RSPivotGrid";
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }
    #endregion

    #region IMultiValuedControl Members
    /// <summary>
    /// Targets instance 1, so on an empty grid it creates the first row through the overload below.
    /// </summary>
    public void SetControlValue(string viewName, string value)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SetControlValue(viewName={0}, value={1})", viewName, value);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            SetControlValue(viewName, value, 1);                        
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Does nothing, so SetColumnProperties has no effect beyond parsing its type text.
    /// </summary>
    public void SetViewAttributes(string viewName, ViewType viewType, string linkedView)
    { 
    }

    #endregion

    #region IMultiInstanceControl Members
    /// <summary>
    /// Writes one cell of a 1-based row. Instance 0 is taken as 1, one past the last row appends a
    /// new instance first, and anything further out throws. Example: with 3 rows, instance 4 adds a
    /// row and instance 5 fails.
    /// </summary>
    public void SetControlValue(string viewName, string value, long instance)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SetControlValue(viewName={0}, value={1}, instance={2})", viewName, value, instance);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            if (instance == 0) { instance = 1; }
            if (GetNumInstances() + 1 == instance)
            {
                _dataModel.AddNewInstance(instance);
            }
            else if (GetNumInstances() < instance)
            {
                throw new Exception(" Invalid Instance value ");
            }

            _dataModel.SetViewData(instance - 1, viewName, value);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public string GetControlValue(string viewName)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("GetControlValue(viewName={0})", viewName);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            return GetControlValue(viewName, 1);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public string GetControlValue(string viewName, long instance)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("GetControlValue(viewName={0}, instance={1})", viewName, instance);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            // Instance 0 reads as an empty string here, whereas SetControlValue treats 0 as row 1.
            if (instance == 0)
            {
                return string.Empty;
            }
            else
            {
                // The bound is the model's count, so during a filter only the matching rows are
                // reachable through this method.
                if (instance > GetNumInstances())
                {
                    throw new Exception(" Invalid Instance value ");
                }
                else
                {
                    String value = _dataModel.GetViewData(instance - 1, viewName);
                    return value;
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Drops the selected cell and calls the model's ClearData. ClearLocalData then resets the
    /// snapshot, the filter and default texts, the page start and the visible-set start.
    /// </summary>
    public void Clear()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "Clear()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _dataModel.SelectedCell = null;
            _dataModel.ClearData();
            ClearLocalData();
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Runs ClearPivotData, then Clear (selection, row data and local state), then the model's own
    /// ClearAll, in that order.
    /// </summary>
    public void ClearAll()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "ClearAll()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            ClearPivotData();
            _dataModel.SelectedCell = null;
            Clear();
            _dataModel.ClearAll();
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Drops the snapshot without copying it back into the model, unlike
    /// UpdateGridDataWithImageData. It then clears the filter and default texts and puts the page
    /// and visible set back at 1.
    /// </summary>
    private void ClearLocalData()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "ClearLocalData()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _rowImgInstance.Clear();
            ClearFilterViewText();
            ClearDefaultText();
            _curPageIndex = 1;
            _visibleSetStartIndex = 1;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// The model's current row count. During a filter it counts only matching rows;
    /// GetNumInstancesEx counts the full set.
    /// </summary>
    public long GetNumInstances()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "GetNumInstances()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            long numInstances = _dataModel.GetNoOfInstances();
            return numInstances;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    #endregion

    #region ICheckControl Members
    public string GetControlName()
    {
        return _controlName;
    }

    /// <summary>
    /// instance is passed to the model unchanged, not reduced by one as the row methods do;
    /// GetListItemValue does the same.
    /// </summary>
    public void AddListItem(string viewName, long instance, string value)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("AddListItem(viewName={0}, instance={1}, value={2})", viewName, instance, value);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _dataModel.SetListData(viewName, instance, value);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public string GetListItemValue(string viewName, long instance)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("GetListItemValue(viewName={0}, instance={1})", viewName, instance);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            return _dataModel.GetListData(viewName, instance);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public long GetNumberOfListItems(string viewName)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("GetListItemValue(viewName={0})", viewName);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            return _dataModel.GetNumberOfListData(viewName);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }
    #endregion

    #region IGridControl Members
    public void SynchronizeViews(string sRefViewName)
    {
        //Method implementation not req for PivotGrid
    }

    /// <summary>
    /// An empty viewType means ViewType.none. Otherwise Enum.Parse needs an exact, case-sensitive
    /// member name, or it throws ArgumentException, which is wrapped.
    /// </summary>
    public void SetColumnProperties(string viewName, string viewType, string linkedView)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SetColumnProperties(viewName={0}, viewType={1}, linkedView={2})", viewName, viewType, linkedView);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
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

    public void SetColumnProperty(PropertySetter setter, PropertyNames propertyName, string value, string viewName)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SetColumnProperty(setterType={0}, propertyName={1}, value={2}, viewName={3})", setter, propertyName, value, viewName);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _dataModel.SetColumnProperty(setter, propertyName, value, viewName);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void SetRowProperty(PropertySetter setter, PropertyNames propertyName, string value, long instance)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SetRowProperty(setterType={0}, propertyName={1}, value={2}, instance={3})", setter, propertyName, value, instance.ToString());
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            // Converts the caller's 1-based instance to the model's 0-based index;
            // SetCellProperty, SelectRow, IsRowSelected and GetRowStatus do the same.
            _dataModel.SetRowProperty(setter, propertyName, value, instance - 1);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void SetCellProperty(PropertySetter setter, PropertyNames propertyName, string value, string viewName, long instance)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SetColumnProperty(setterType={0}, propertyName={1}, value={2}, viewName={3}, instance={4})", setter, propertyName, value, viewName, instance.ToString());
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _dataModel.SetCellProperty(setter, propertyName, value, viewName, (instance - 1));
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void SelectRow(long instance, bool selected)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SelectRow(instance={0}, selected={1})", instance, selected);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _dataModel.SelectRow(instance - 1, selected);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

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
    /// Deletes every selected row, then clears all selection flags and keeps the page start within
    /// range.
    /// </summary>
    public void DeleteSelectedRows()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "DeleteSelectedRows()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

            // Asks for the first selected row again each time, because each deletion shifts later
            // rows down. The loop ends only when the model reports no first selected row (0 or
            // less), so each DeleteARow call must remove that row or its selection.
            for (long instance = GetNthSelectedRow(1); instance > 0; instance = GetNthSelectedRow(1))
            {
                DeleteARow(instance);
            }

            _dataModel.ClearRowSelection();

            // Snapshot entries carry their own RowSelected flag, so it is cleared here as well.
            foreach (RowInstanceData instObject in _rowImgInstance)
            {
                instObject.RowSelected = false;
            }

            // Example: page start 16 with 10 rows left resets paging to 1; a page start of 1 is
            // never changed.
            if (GetNumInstances() < _curPageIndex)
            {
                _curPageIndex = 1;
                _visibleSetStartIndex = 1;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Selects or deselects rows 1 to the current count, one at a time, through SelectRow.
    /// </summary>
    public void SelectAll(bool select)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SelectAll(select={0})", select);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            long numInstances = GetNumInstances();
            if (select)
            {
                // select all
                for (long i = 1; i <= numInstances; i++)
                {
                    SelectRow(i, true);
                }
            }
            else
            {
                //reset seletion
                for (long i = 1; i <= numInstances; i++)
                {
                    SelectRow(i, false);
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public string GetRowStatus(long instance)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("GetRowStatus(instance={0})", instance);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            return _dataModel.GetModeFlag(instance - 1);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Records a row's status letter. For the row one past the end, a new instance is added and
    /// stores "S", "U" or "D" as given, or "I" for anything else. For an existing row, "X", "Y" and
    /// "Z" also select it, and the stored flag becomes "I" when the row's flag is "I", empty or
    /// null, otherwise "U", whatever was passed. Example: an existing "S" row given "S" is stored
    /// as "U".
    /// </summary>
    public void SetRowStatus(long instance, string status)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SetRowStatus(instance={0}, status{1})", instance, status);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            string tmpStatus = status;
            if (GetNumInstances() + 1 == instance)
            {
                _dataModel.AddNewInstance(instance);
                if (status != "S" && status != "U") { tmpStatus = "I"; }
                tmpStatus = (status == "D") ? "D" : tmpStatus;
            }
            else if (GetNumInstances() < instance)
            {
                throw new Exception(" Invalid Instance value ");
            }
            else
            {
                // These are the combined letters GetControlValueEx returns for selected rows, so
                // passing one back selects the row again.
                if (status == "X" || status == "Y" || status == "Z")
                { SelectRow(instance, true); }
                if (_dataModel.GetModeFlag(instance - 1) == "I" || _dataModel.GetModeFlag(instance - 1) == string.Empty || _dataModel.GetModeFlag(instance - 1) == null)
                { tmpStatus = "I"; }
                else
                { tmpStatus = "U"; }
            }
            _dataModel.SetModeFlag(instance - 1, tmpStatus);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void ClearSelectedRows()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "ClearSelectedRows()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _dataModel.ClearRowSelection();
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public long GetNumSelectedRows()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "GetNumSelectedRows()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            long selectedRows = _dataModel.GetNumSelectedRows();
            return selectedRows;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// The selection index is 1-based for callers. The result is whatever row number the model
    /// reports, which DeleteSelectedRows treats as a 1-based instance.
    /// </summary>
    public long GetNthSelectedRow(long selectionIndex)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("GetNthSelectedRow(selectionIndex={0})", selectionIndex);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            long selectedRow = _dataModel.GetNthSelectedRow(selectionIndex - 1);
            return selectedRow;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Clears the model's deleted-row list and the pass counter, so GetControlValueEx no longer
    /// maps low instance numbers to deleted rows.
    /// </summary>
    public void RemoveDeletedRows()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "RemoveDeletedRows()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _dataModel.ClearDeletedInstances();
            _deleteCount = 0;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public long GetNumDeletedInst()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "GetNumDeletedInst()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            return _dataModel.GetNumDeletedInst();
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Starts a GetControlValueEx pass: resets both deleted-row counters and returns the count to
    /// iterate over. With a snapshot active, that count includes the deleted rows.
    /// </summary>
    public long GetNumInstancesEx()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "GetNumInstancesEx()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _deleteCount = 0;
            _curDeleteInst = 0;
            return GetActNumInstancesEx();
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Removes a 1-based row from the model, recording it as deleted unless its mode flag is "I".
    /// It also keeps the filter snapshot and the ImageIndex values in step.
    /// </summary>
    public void DeleteARow(long instance)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("DeleteARow(instance={0})", instance);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            // A row past the end cannot be deleted; only its selection bit is cleared, so the
            // DeleteSelectedRows loop can move on.
            if (instance > _dataModel.GetNoOfInstances())
            {
                CheckSelectedRows(instance);
                return;
            }

           // Rows flagged "I" are dropped without a deleted record. Others are marked "D" and kept
           // in the model's deleted list, where GetControlValueEx can still read them.
           if (_dataModel.GetModeFlag(instance - 1) != "I")
            {
                _dataModel.SetModeFlag(instance - 1, "D");
                _dataModel.AddDeletedInstance(instance - 1);
            }

            // Delete the row instance from Row Image Data Model

            // While a filter is active, the row also leaves the snapshot at its 1-based ImageIndex.
            if ((_rowImgInstance.Count > 0) && !string.IsNullOrEmpty(_dataModel.GetCellViewData(instance - 1, "ImageIndex").Value))
            {
                // Example: snapshot of 5 and a row with ImageIndex 2. The entries at 0-based 2, 3
                // and 4 move to 1, 2 and 3, and the last slot is removed, leaving 4 entries.
                int maxRowInstance = _rowImgInstance.Count();
                for (int i = Convert.ToInt32(_dataModel.GetCellViewData(instance - 1, "ImageIndex").Value); i <= maxRowInstance - 1; i++)
                {
                    _rowImgInstance[i - 1] = _rowImgInstance[i];
                }

                _rowImgInstance.RemoveAt(maxRowInstance - 1);
            }

            // Each model row from the deleted one to the end has a non-empty ImageIndex lowered by
            // one, following the entries that shifted left in the snapshot. Filtering adds model
            // rows in snapshot order, so later rows hold later positions.
            int maxRowInstanceCount = Convert.ToInt32(_dataModel.GetNoOfInstances());
            for (int i = (int)(instance - 1); i <= maxRowInstanceCount - 1; i++)
            {
                if (_dataModel.GetCellViewData(i, "ImageIndex") != null && !string.IsNullOrEmpty(_dataModel.GetCellViewData(i, "ImageIndex").Value))
                    _dataModel.GetCellViewData(i, "ImageIndex").Value = (Convert.ToInt32(_dataModel.GetCellViewData(i, "ImageIndex").Value) - 1).ToString();
            }

            // The model row is removed last, after its ImageIndex has been read above.
            _dataModel.DeleteSelectedInstance(instance - 1);        
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    #endregion

    #region IMultiInstanceControl Members

    /// <summary>
    /// In the overload below, instance 0 means the row named by the "CCT_CURRENTROW" context entry.
    /// </summary>
    public string GetControlValueEx(string viewName)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("GetControlValueEx(viewName={0})", viewName);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            return GetControlValueEx(viewName, (long)0);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Reads a value during a pass that returns deleted rows first and live rows after. Instances 1
    /// to the deleted count map to deleted rows; later ones are shifted down by the deleted rows
    /// already visited. Example with 2 deleted and 3 live, read in order: 1 and 2 return deleted
    /// rows and raise _deleteCount to 2, then 3 maps to live row 1. Reading 3 first maps to live
    /// row 3, so calls must follow GetNumInstancesEx and go in order.
    /// </summary>
    public string GetControlValueEx(string viewName, long instance)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("GetControlValueEx(viewName={0}, instance{1})", viewName, instance);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            if (instance == 0)
            {
                // The context entry must convert to a number; a non-numeric string makes
                // Convert.ToInt64 throw FormatException.
                instance = Convert.ToInt64(GetContextValue("CCT_CURRENTROW"));
            }

            if (instance <= _dataModel.GetNumDeletedInst())
            {
                if (_curDeleteInst != instance)
                {
                    _deleteCount++;
                    _curDeleteInst = instance;
                }
                return _dataModel.GetDelInstViewData(instance - 1, viewName);
            }

            if (viewName == "modeflag")
            {
                // Past the last live row, the mode flag is an empty string, while other views
                // return null at the end of the method.
                if ((instance - _deleteCount) > GetActNumInstances())
                {
                    return string.Empty;
                }

                // GetActModeFlag takes a 0-based index but IsActRowSelected takes the 1-based
                // number, hence the different offsets.
                string modeFlag = GetActModeFlag(instance - _deleteCount - 1);

                // Send flag as "SELECTED+INSERTED" if it is a new row and is selected
                // Send flag as "SELECTED+MODIFIED" if it is an existing row and is selected
                if (IsActRowSelected(instance - _deleteCount) == true)
                {
                    //new rows are currently selected
                    if (modeFlag == "I")
                    { modeFlag = "X"; }
                    //existing rows are currently selected
                    else if (modeFlag == "U")
                    { modeFlag = "Y"; }
                    //acknowledged rows are currently selected
                    else if (modeFlag == "S")
                    { modeFlag = "Z"; }
                }

                // Example: a selected row flagged "U" is reported as "Y"; unselected rows and
                // other flags come back unchanged.
                return modeFlag;
            }
            else
            {
                if ((instance - _deleteCount) <= GetActNumInstances())
                {
                    return GetActViewData(instance - _deleteCount - 1, viewName);
                }
            }

            return null;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Only clears the model's selection bit for a 1-based row; DeleteARow calls it for rows past
    /// the end.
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

    /// <summary>
    /// Without a snapshot, this is the model's total instance count. With one, it is the snapshot
    /// size plus the deleted count, matching the deleted-then-live order of GetControlValueEx.
    /// </summary>
    private long GetActNumInstancesEx()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "GetActNumInstancesEx()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

            if (_rowImgInstance.Count == 0)
            {
                return _dataModel.GetTotalNoOfInstances(); //to return actual no of instances (regardless of filtering)
            }
            else    //secondary grid view
            {
                return GetActNumInstances() + GetNumDeletedInst();
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Live row count for GetControlValueEx: the snapshot size while filtering, otherwise the
    /// model's count.
    /// </summary>
    private long GetActNumInstances()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "GetActNumInstances()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            if (_rowImgInstance.Count == 0)
            {
                return GetNumInstances();
            }
            else  // secondary instance usage
            {
                return _rowImgInstance.Count;
            }             
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// 0-based. With a snapshot, the flag comes from the snapshot entry, and an index past its end
    /// throws instead of returning empty.
    /// </summary>
    private string GetActModeFlag(long instance)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("GetActModeFlag(instance={0})", instance);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            if (_rowImgInstance.Count == 0 )
            {
                return _dataModel.GetModeFlag(instance);
            }
            else   //secondary grid view
            {
                if ( _rowImgInstance.Count > instance)
                {
                    return _rowImgInstance[Convert.ToInt32(instance)].ModeFlag;
                }
                else
                {
                    throw new Exception(string.Format("Instance - {0} not found", instance));
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// 1-based. With a snapshot, the entry's own RowSelected flag is used, and an index past the
    /// end gives false rather than an error.
    /// </summary>
    private bool IsActRowSelected(long instance)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("IsActRowSelected(instance={0})", instance);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

            if ((_rowImgInstance.Count == 0) )
            {
                return IsRowSelected(instance);
            }
            else if ((_rowImgInstance.Count >= instance))
            {
                //secondary grid view
                return _rowImgInstance[Convert.ToInt32(instance) - 1].RowSelected;
            }
            else
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// 0-based. Without a snapshot, it reads the model directly. With one, it reads the snapshot
    /// entry and replaces an empty value with the view's default, for list views without an
    /// empty-quote entry and for checkbox views. The default is also stored back, so later reads
    /// agree.
    /// </summary>
    private string GetActViewData(long instance, string viewName)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("GetActViewData(instance={0}, viewName={1})", instance, viewName);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            if (_rowImgInstance.Count == 0)
            {
                return _dataModel.GetViewData(instance, viewName);
            }

            // Reached only with a non-empty snapshot, so the test below always passes. An index
            // past the end makes the list indexer throw ArgumentOutOfRangeException, which is
            // wrapped.
            string valueFound = string.Empty;
            //secondary grid view
            if ((_rowImgInstance.Count > 0) || (_rowImgInstance.Count > instance))
            {
                valueFound = _rowImgInstance[Convert.ToInt32(instance)].GetViewValue(viewName);

                if (string.IsNullOrEmpty(valueFound))
                {
                    if (((_dataModel.GetViewInfo(viewName).ListData != null && _dataModel.GetViewInfo(viewName).ListData.Count > 0) && !_dataModel.GetViewInfo(viewName).IsEmptyQuotePresent) || ((_dataModel.GetViewInfo(viewName).ColumnType == ViewType.checkbox)))
                    {
                        // Case when:
                        // There is list and
                        // value does not belong to the list and
                        // value is empty quote is not present

                        // OR

                        // Case when it is a checkbox

                        valueFound = _dataModel.GetDefaultViewData(instance, viewName);
                        SetActViewData(instance, viewName, valueFound);
                    }
                }
            }
            return valueFound;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// 0-based. Stores a value and, for views with list data, corrects it to a list entry and
    /// aligns linked views by list position. Only GetActViewData calls it, after checking that a
    /// snapshot exists, so the corrections below always have a snapshot entry to write to.
    /// </summary>
    private void SetActViewData(long instance, string viewName, string value)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SetActViewData(instance={0}, viewName={1}, value={2})", instance, viewName, value);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            if (_rowImgInstance.Count == 0)
            {
                _dataModel.SetViewData(instance, viewName, value);
            }
            else //secondary grid view
            {
                _rowImgInstance[Convert.ToInt32(instance)].SetViewValue(viewName, value);
            }

            if (_dataModel.GetViewInfo(viewName).ListData != null && _dataModel.GetViewInfo(viewName).ListData.Count > 0)
            {
                // First tries an exact ordinal match, then a match that ignores case, surrounding
                // spaces or both. Example: with list "Open", "Closed" and value "closed ", the
                // second search matches at index 1, and the entry is rewritten from the list via
                // GetListData(view, 2).
                int indexFound = _dataModel.GetViewInfo(viewName).ListData.FindIndex(ld => string.CompareOrdinal(ld.Value, value) == 0);

                if (indexFound == -1)
                {
                    indexFound = _dataModel.GetViewInfo(viewName).ListData.FindIndex(ld => (string.CompareOrdinal(ld.Value.ToUpperInvariant(), value.ToUpperInvariant()) == 0)
                                                                                                || (string.CompareOrdinal(ld.Value.Trim(), value.Trim()) == 0)
                                                                                                || (string.CompareOrdinal(ld.Value.ToUpperInvariant().Trim(), value.ToUpperInvariant().Trim()) == 0));
                    if (indexFound == -1)
                    {
                        // With no match at all, the snapshot cell falls back to the view's
                        // default, and that default's index in the list is used for the linked
                        // views.
                        _rowImgInstance[Convert.ToInt32(instance)].SetViewValue(viewName, _dataModel.GetDefaultViewData(instance, viewName));
                        indexFound = _dataModel.GetViewInfo(viewName).ListData.FindIndex(ld => string.CompareOrdinal(ld.Value, _dataModel.GetDefaultViewData(instance, viewName)) == 0);
                    }
                    else
                    {
                        // The list is read at indexFound + 1, the same position form passed to
                        // GetListData for the linked views below.
                        _rowImgInstance[Convert.ToInt32(instance)].SetViewValue(viewName, _dataModel.GetListData(viewName, indexFound + 1)); //index updated
                    }
                }
                // From here, indexFound is the position passed to GetListData for every linked
                // view; in the example it becomes 2.
                indexFound ++;
                string visibleViewName = viewName;
                // A hidden view passes its position to the visible view it is linked to, so both
                // show the item at the same place in their own lists.
                if (!_dataModel.GetViewInfo(viewName).Visible)
                {
                    // Case when viewName = LaborProcessStep1
                    // and Visible View Name (LinkedVisibleViewName) = LaborProcess

                    visibleViewName = _dataModel.GetViewInfo(viewName).LinkedVisibleViewName;

                    if (!string.IsNullOrEmpty(visibleViewName) && _dataModel.GetViewInfo(visibleViewName).ListData != null && _dataModel.GetViewInfo(visibleViewName).ListData.Count > 0)
                    {
                        _rowImgInstance[Convert.ToInt32(instance)].SetViewValue(visibleViewName, _dataModel.GetListData(visibleViewName, indexFound));//index updated
                    }
                }

                // Search views whose Visible Views are linked with the non-visible view 
                if (!string.IsNullOrEmpty(visibleViewName))
                {
                    // Every view linked to the same visible view gets the item at that position
                    // from its own list, keeping the parallel lists aligned for this row.
                    IEnumerable<ViewInfo> views = _dataModel.Views.Values.Where(view => view.LinkedVisibleViewName == visibleViewName);
                    foreach (ViewInfo view in views)
                    {
                        if (view.ListData != null && view.ListData.Count > 0)
                        {
                            _rowImgInstance[Convert.ToInt32(instance)].SetViewValue(view.ViewName, _dataModel.GetListData(view.ViewName, indexFound));
                        }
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

    #region IPivotControl Members

    public void AddColumns(string viewName)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("AddColumns(viewName={0})", viewName);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _dataModel.AddColumnsField(viewName);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Names are added in array order without a wrapper of its own, so a failure stops the rest and
    /// surfaces with only the single-name call's prefix.
    /// </summary>
    public void AddColumns(string[] viewNames)
    {
        foreach (string viewName in viewNames)
        {
            AddColumns(viewName);
        }
    }
    public void AddRows(string viewName)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("AddRows(viewName={0})", viewName);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _dataModel.AddRowsField(viewName);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Same pattern as the array form of AddColumns: the first failing name stops the remaining
    /// ones.
    /// </summary>
    public void AddRows(string[] viewNames)
    {
        foreach (string viewName in viewNames)
        {
            AddRows(viewName);
        }
    }

    /// <summary>
    /// The trace text records only the view name, not aggregatorType.
    /// </summary>
    public void AddFacts(string viewName, VWAggregatorType aggregatorType)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("AddFacts(viewName={0})", viewName);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _dataModel.AddFactsField(viewName, aggregatorType);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Recomputes the pivot from the current rows; RenderAsXML calls it on each complete or
    /// pivot-data render.
    /// </summary>
    public void ProcessPivotData()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "ProcessPivotData()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _dataModel.ProcessPivotData();
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void ClearPivotData()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "ClearPivotData()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _dataModel.ClearPivotData();
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }
    #endregion

    #region IPagedControl Members
    /// <summary>
    /// Sets _pageRowCount, which SearchData uses; the paging page size is _noOfVisibleRows, set by
    /// SetPageRowCount.
    /// </summary>
    public void SetVisibleRowCount(long rowCount)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SetVisibleRowCount(rowCount={0})", rowCount);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _pageRowCount = rowCount;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void MoveNextRow()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "MoveNextRow()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            // The current row lives in context as a string, and a null entry converts to 0, so the
            // first call moves to row 1. Past the last row, nothing changes.
            long curPosition = Convert.ToInt64(_dataModel.ContextData["CCT_CURRENTROW"]) + 1;
            if (curPosition <= GetNumInstances())
            {
                _dataModel.ContextData["CCT_CURRENTROW"] = curPosition.ToString();
                // HLP_CURRENTROW is kept equal to CCT_CURRENTROW, and the selection is reduced to
                // the new current row.
                _dataModel.ContextData["HLP_CURRENTROW"] = curPosition.ToString();
                _dataModel.ClearRowSelection();
                SelectRow(curPosition, true);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void MovePrevRow()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "MovePrevRow()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            // Stops at row 1: a result of 0 or less leaves context and selection untouched.
            long curPosition = Convert.ToInt64(_dataModel.ContextData["CCT_CURRENTROW"]) - 1;
            if (curPosition > 0)
            {
                _dataModel.ContextData["CCT_CURRENTROW"] = curPosition.ToString();
                _dataModel.ContextData["HLP_CURRENTROW"] = curPosition.ToString();
                _dataModel.ClearRowSelection();
                SelectRow(curPosition, true);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void MoveFirstRow()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "MoveFirstRow()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            // Sets row 1 even when there are no rows.
            _dataModel.ContextData["CCT_CURRENTROW"] = "1";
            _dataModel.ContextData["HLP_CURRENTROW"] = "1";
            _dataModel.ClearRowSelection();
            SelectRow(1, true);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void MoveLastRow()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "MoveLastRow()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            // With no rows, this writes "0" as the current row.
            string numInst = GetNumInstances().ToString();
            _dataModel.ContextData["CCT_CURRENTROW"] = numInst;
            _dataModel.ContextData["HLP_CURRENTROW"] = numInst;
            _dataModel.ClearRowSelection();
            SelectRow(GetNumInstances(), true);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Centres the page on rowIndex by starting it half a page earlier, clamping to 1 at the top
    /// and pulling back near the end. Example with 15 rows a page (half is 7) and 100 instances:
    /// rowIndex 20 gives start 13, while rowIndex 95 gives 88, which overruns, so the start becomes
    /// 88 - (95 + 7 - 100 - 1) = 87. Only _curPageIndex changes.
    /// </summary>
    public void MoveToRow(long rowIndex)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("MoveToRow(rowIndex={0})", rowIndex);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

            long middleIndex = _noOfVisibleRows / 2;
            long newStartIndex = rowIndex - middleIndex;
            if (newStartIndex < 1)
            {
                _curPageIndex = 1;
            }
            else if (1 <= newStartIndex && ((newStartIndex + _noOfVisibleRows - 1) <= GetNumInstances()))
            {
                _curPageIndex = newStartIndex;
            }
            else if ((newStartIndex + _noOfVisibleRows - 1) > GetNumInstances()) //move to end of the page
            {
                _curPageIndex = newStartIndex - (rowIndex + middleIndex - GetNumInstances() - 1);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void AppendSelectedRows(bool cut)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("AppendSelectedRows(cut={0})", cut);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            // Copies each selected row to a new row at the end. The count is read once and
            // increased per copy, so each copy lands at count + 1 and SetControlValue appends it.
            long currentNumInstances = GetNumInstances();
            IEnumerable<long> selectedRowIndices = _dataModel.GetSelectedRowIndices();

            foreach (long selRowIndex in selectedRowIndices)
            {
                currentNumInstances++;
                // Setting "modeflag" first creates the instance; the view loop then copies each
                // view's value into it from the 0-based selected row index.
                SetControlValue("modeflag", string.Empty, currentNumInstances);

                foreach (string viewName in _dataModel.Views.Keys)
                {
                    SetControlValue(viewName, _dataModel.GetViewData(selRowIndex, viewName), currentNumInstances);
                }

                // While filtering, the new row is also offered to the snapshot through
                // InsertRowsInImageGridData, which takes it only if its mode flag is "I".
                if (_rowImgInstance.Count > 0)
                {
                    //set viewdata in new instance for linked view in case second grid is open
                    InsertRowsInImageGridData();
                }
            }

            // With cut, the original rows go through DeleteSelectedRows after all the copies
            // exist.
            if (cut == true)
            {
                DeleteSelectedRows();
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Only logs; the selection order is not changed.
    /// </summary>
    public void SortSelectedRowIndex()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "SortSelectedRowIndex()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Multiplies both page sizes, so repeated calls compound; for example, 15 becomes 30 and then
    /// 60.
    /// </summary>
    public void ReFactorMLVisibleRowsCount(long NoOfVisibleRowsCount)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("ReFactorMLVisibleRowsCount(NoOfVisibleRowsCount={0})", NoOfVisibleRowsCount);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

            _noOfVisibleRows *= NoOfVisibleRowsCount;
            _pageRowCount *= NoOfVisibleRowsCount;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void SetPageRowCount(long rowCount)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SetPageRowCount(rowCount={0})", rowCount);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            // Replaces the page size outright and leaves _pageRowCount alone; the next drill-down
            // render sets it to 15 again.
            _noOfVisibleRows = rowCount;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public long GetPageRowCount()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "GetPageRowCount()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            return _noOfVisibleRows;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void MoveFirstPage()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "MoveFirstPage()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _curPageIndex = 1;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void MoveNextPage()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "MoveNextPage()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            // Advances only if the next page would start on an existing row. Example: 15 rows a
            // page, start 16 and 30 rows give 31 > 30, so the page stays.
            long tmpIndex = _curPageIndex + _noOfVisibleRows;
            if (GetNumInstances() >= tmpIndex)
            {
                _curPageIndex = tmpIndex;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void MovePrevPage()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "MovePrevPage()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            // Example: start 16 goes back to 1, while start 1 would give -14 and stays.
            long tmpIndex = _curPageIndex - _noOfVisibleRows;
            if (tmpIndex > 0)
            {
                _curPageIndex = tmpIndex;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void MoveLastPage()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "MoveLastPage()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            long totalRows = GetNumInstances();
            long rowDiff;
            long rem;
            // Math.DivRem returns the quotient and puts the remainder in rowDiff. For example, 31
            // rows over 15 gives page start 31; 30 rows gives 16; no rows give 1. A page size of 0
            // throws DivideByZeroException.
            rem = Math.DivRem(totalRows, _noOfVisibleRows, out rowDiff);

            if (rowDiff > 0 || totalRows == 0)
            {
                // For a partial last page or an empty grid, the page starts right after the last
                // full page.
                _curPageIndex = (totalRows / _noOfVisibleRows) * _noOfVisibleRows + 1;
            }
            else
            {
                // For an exact multiple, it steps back one page, so the last page shown is full
                // rather than empty.
                _curPageIndex = ((totalRows / _noOfVisibleRows) - 1) * _noOfVisibleRows + 1;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public long GetCurrentPageIndex()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "GetCurrentPageIndex()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            return _curPageIndex;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Rounds the row count up to whole pages: 31 rows at 15 a page give 3, 30 give 2 and 0 give 0.
    /// A page size of 0 throws DivideByZeroException.
    /// </summary>
    public long GetTotalNumberOfPages()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "GetTotalNumberOfPages()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            long totalRows = GetNumInstances();
            long rowDiff;
            long rem;
            rem = Math.DivRem(totalRows, _noOfVisibleRows, out rowDiff);
            
            if (rowDiff == 0)
            {
                return totalRows / _noOfVisibleRows;
            }
            else
            {
                return totalRows / _noOfVisibleRows + 1;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void SetPagedControlValue(string viewName, string value, long instance)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SetPagedControlValue(viewName={0}, value={1}, instance={2})", viewName, value, instance);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            // instance is relative to the current page: with the page at 16, instance 3 is row 18.
            // One past the last row appends, as in SetControlValue.
            SetControlValue(viewName, value, (_curPageIndex + instance - 1));
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public string GetPagedControlValue(string viewName, long instance)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("GetPagedControlValue(viewName={0}, instance={1})", viewName, instance);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            // Uses the same offset; on page 1, a page-relative 0 becomes row 0, which reads as an
            // empty string.
            return GetControlValue(viewName, _curPageIndex + instance - 1);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    public void MoveBeyondLastPage()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "MoveBeyondLastPage()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            long totalRows = GetNumInstances();

            // Starts a page right after the full pages. 30 rows at 15 a page give 31, an empty
            // page where row 31 can be appended; 31 rows also give 31.
            _curPageIndex = ((totalRows / _noOfVisibleRows) * _noOfVisibleRows + 1);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Finds the next row whose formatted value contains searchFilter, ignoring case. It searches
    /// every visible view when viewName is "0", otherwise only the named view. The scan starts
    /// after the current page and wraps to row 1 once at the end. On a hit, it moves the page, sets
    /// the visible-set start and "VSCROLL_POS", and returns the 1-based row in resultantRow;
    /// otherwise it returns false with 0.
    /// </summary>
    public bool SearchData(string searchFilter, string viewName, out long resultantRow)
    {
        resultantRow = 0; //assigning default value
        string sMethodName = string.Empty;
        Int64 _startPos;
        Int64 _endPos;
        string searchResult;
        bool searchWrapperFlag;
        Int32 rowNo;
        Int64 _newVisibleSetStart;

        try
        {
            sMethodName = string.Format("SearchData(searchFilter={0}, viewName={1}, resultantRow={2})", searchFilter, viewName, resultantRow);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

            // Example: page 1 with 15 rows a page and 40 rows starts the scan at row 16. If that
            // is past the last row, the scan starts at 1.
            _startPos = _curPageIndex + _noOfVisibleRows;
            _endPos = _dataModel.GetNoOfInstances();

            // A null filter becomes empty, which matches the first row with any non-null formatted
            // value.
            if (searchFilter == null) { searchFilter = ""; }
            searchWrapperFlag = false;

            if (_startPos > _endPos) { _startPos = 1; }

            if (viewName == "0") // search in All Views
            {
                for (rowNo = (int)_startPos; rowNo <= _endPos; rowNo++)
                {
                    foreach (ViewInfo view in _dataModel.Views.Values)
                    {
                        if (view.Visible)
                        {
                            // Values are compared as shown to the user, after ApplyUserFormat, and
                            // upper-cased with the current culture.
                            searchResult = Norvano.VW.RT.Web.Utility.VWDataformat.ApplyUserFormat(_dataModel.GetViewData(rowNo - 1, view.ViewName), _dataModel.GetDataType(view.ViewName));
                            if (searchResult != null)
                            {
                                if (searchResult.ToUpper().IndexOf(searchFilter.ToUpper()) != -1)
                                {
                                    //paging logic for Add and Prev Buttons
                                    MoveToRow(rowNo + _pageRowCount - 1);
                                    // Near the end, the visible set is pulled back to the last
                                    // _pageRowCount rows. Example: 40 rows, _pageRowCount 10 and a
                                    // hit at 38 give 38 > 31, so the set starts at 31; a hit at 20
                                    // starts it at 20.
                                    if (rowNo > (_endPos - _pageRowCount + 1))
                                    {
                                        _newVisibleSetStart = _endPos - _pageRowCount + 1;
                                    }
                                    else
                                    {
                                        _newVisibleSetStart = rowNo;
                                    }

                                    _visibleSetStartIndex = _newVisibleSetStart;
                                    _dataModel.ContextData["VSCROLL_POS"] = _newVisibleSetStart.ToString();
                                    resultantRow = rowNo;

                                    return true;
                                }
                            }
                        }
                    }
                    // Reaching the last row the first time resets rowNo to 0, which the loop
                    // increment turns into 1. The second pass runs to the end, after which the
                    // method returns false.
                    if (rowNo == _endPos && !searchWrapperFlag)
                    {
                        rowNo = 0;
                        searchWrapperFlag = true;
                    }
                }

            }
            else // search in specific view (ie... !=0 )
            {
                ViewInfo view = _dataModel.GetViewInfo(viewName);
                // A view that is not visible is not searched, and the method returns false.
                if (view.Visible)
                {
                    for (rowNo = (int)_startPos; rowNo <= _endPos; rowNo++)
                    {
                        searchResult = Norvano.VW.RT.Web.Utility.VWDataformat.ApplyUserFormat(_dataModel.GetViewData(rowNo - 1, view.ViewName), _dataModel.GetDataType(view.ViewName));
                        if (searchResult != null)
                        {
                            if (searchResult.ToUpper().IndexOf(searchFilter.ToUpper()) != -1)
                            {
                                //paging logic for Add and Prev Buttons
                                MoveToRow(rowNo + _pageRowCount - 1);
                                if (rowNo > (_endPos - _pageRowCount + 1))
                                {
                                    _newVisibleSetStart = _endPos - _pageRowCount + 1;
                                }
                                else
                                {
                                    _newVisibleSetStart = rowNo;
                                }

                                _visibleSetStartIndex = _newVisibleSetStart;
                                _dataModel.ContextData["VSCROLL_POS"] = _newVisibleSetStart.ToString();
                                resultantRow = rowNo;
                                return true;
                            }

                            // In the single-view path, the wrap check sits inside the non-null
                            // test, so wrapping happens only when the last row's formatted value
                            // is not null.
                            if (rowNo == _endPos && !searchWrapperFlag)
                            {
                                rowNo = 0;
                                searchWrapperFlag = true;
                            }
                        }
                    }
                }
            }
            resultantRow = 0;
            return false;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Only logs; rows keep their order.
    /// </summary>
    public void SortData(string viewName, bool ascending)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SortData(viewName={0}, ascending={1})", viewName, ascending);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /** using this method to set filtering data
     * the method is suffixed with --AndApplyFilterData--- as it is setting the filter data for all datarecords 
     * and also applying them in the DOM setting it back as a filtered tree in the same DOM
     * */
    public void SetAndApplyFilterData(XmlNode xmlFilterData)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "SetAndApplyFilterData()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            // Before matching, any earlier filter is undone so the new one runs against the full
            // set. The model is refilled from the old snapshot, a new snapshot of all rows is
            // taken, and the model is emptied; matching rows are then added back one by one.
            string val = string.Empty;
            bool equalFound = false;
            string strDefault = string.Empty;
            // Requires a "fid" child. Each of its children is one filter, with view name "n",
            // value "v" and condition "fcnd".
            int chNum = xmlFilterData.SelectSingleNode("fid").ChildNodes.Count;
            string[] fn = new string[chNum];
            string[] fv = new string[chNum];
            XmlElement filter;
            string[] fCond = new string[chNum];

            int currentInstance = 0;

            // reconstructing the full data pack and reinitializing rows
            UpdateGridDataWithImageData();

            //Used to create image model with N matched instances
            CreateImageGrid();

            //setting offset scrollPosition to --BEGIN
            _curPageIndex = 1;
            _visibleSetStartIndex = 1;
            _dataModel.ContextData["VSCROLL_POS"] = "1";

            for (int i = 0; i < chNum; i++)
            {
                //for each of the filter fields received
                filter = (XmlElement)xmlFilterData.SelectSingleNode("fid").ChildNodes[i];
                // Filter texts are stored on each named view, so CreateDefaultAndFilterResponse
                // can send them back on the next drill-down render.
                fn[i] = filter.GetAttribute("n");
                fv[i] = filter.GetAttribute("v");
                fCond[i] = filter.GetAttribute("fcnd"); //fetching the condition as well

                //assigning fn and fv values to the same view info in data model
                _dataModel.GetViewInfo(fn[i]).FilterValue = fv[i];
                _dataModel.GetViewInfo(fn[i]).FilterCondition = fCond[i];
            }

            //actual data body
            for (int parentRow = 0; parentRow < _rowImgInstance.Count; parentRow++)
            {
                // Each row starts as a match, and an empty filter value is skipped, so with all
                // values empty every snapshot row is added back.
                equalFound = true;
                //for each of the filter view fields received
                for (int i = 0; i < chNum; i++)
                {
                    //if FilterValue for 'n' is empty then it's assumed to be Clear All operation
                    if (fv[i] != string.Empty)
                    {
                        // An empty combobox cell is compared using a default: empty when the list
                        // allows an empty quote, otherwise the "CCT_DEFAULT_VALUE_<view>" context
                        // entry if set, otherwise the first list item.
                        if (_dataModel.GetViewInfo(fn[i]).ColumnType == ViewType.combobox)
                        {
                            if (_dataModel.GetViewInfo(fn[i]).ListData != null && _rowImgInstance[parentRow].GetCellViewData(fn[i]) == null)
                            {
                                if (_dataModel.GetViewInfo(fn[i]).IsEmptyQuotePresent)
                                {
                                    strDefault = string.Empty;
                                }
                                else if (((string)_dataModel.ContextData["CCT_DEFAULT_VALUE_" + fn[i]] != string.Empty) && ((string)_dataModel.ContextData["CCT_DEFAULT_VALUE_" + fn[i]] != null))
                                {
                                    strDefault = (string)_dataModel.ContextData["CCT_DEFAULT_VALUE_" + fn[i]];
                                }
                                else if ((((string)_dataModel.ContextData["CCT_DEFAULT_VALUE_" + fn[i]] == string.Empty) || ((string)_dataModel.ContextData["CCT_DEFAULT_VALUE_" + fn[i]] == null))
                                        && (_dataModel.GetViewInfo(fn[i]).ListData.Count > 0))
                                {
                                    strDefault = _dataModel.GetViewInfo(fn[i]).ListData[0].Value;
                                }
                            }
                        }
                        else if (_dataModel.GetViewInfo(fn[i]).ColumnType == ViewType.checkbox && _rowImgInstance[parentRow].GetViewValue(fn[i]) == string.Empty)
                        {
                            // An empty checkbox cell compares as the context default when that
                            // default is the empty string, otherwise as the
                            // "CCT_OFF_STATE_VALUE_<view>" entry.
                            if (((string)_dataModel.ContextData["CCT_DEFAULT_VALUE_" + fn[i]]) == string.Empty)
                            { strDefault = (string)_dataModel.ContextData["CCT_DEFAULT_VALUE_" + fn[i]]; }
                            else
                            { strDefault = (string)_dataModel.ContextData["CCT_OFF_STATE_VALUE_" + fn[i]]; }
                        }

                        // A non-empty default replaces the cell value for this comparison only. It
                        // is reset at once, so it cannot carry over to the next filter or row.
                        if (strDefault != string.Empty)
                        {
                            val = strDefault;
                            strDefault = string.Empty;
                        }
                        else
                        {
                            val = _rowImgInstance[parentRow].GetViewValue(fn[i]);
                        }

                        // Condition "eq" requires case-insensitive equality; any other condition,
                        // including none, is a case-insensitive substring test. Failing either
                        // test ends the checks for that row.
                        if (fCond[i] == "eq") //check for equality
                        {
                            if (val.ToUpper().Equals(fv[i].ToUpper())) //equal then true, else false and break;
                            {
                                equalFound = true;
                                continue;
                            }
                            else
                            {
                                equalFound = false;
                                break;
                            }
                        }
                        else if (val.ToUpper().IndexOf(fv[i].ToUpper()) != -1)
                        {
                            equalFound = true; //found the string
                        }
                        else
                        {
                            equalFound = false;
                            break;
                        }
                    }
                }

                //for rows that matches all filter criteria
                if (equalFound == true && !_dataModel.Contains(_rowImgInstance[parentRow]))
                {
                    // Matching rows not already in the model are appended. The new row's
                    // "ImageIndex" records its 1-based snapshot position, which DeleteARow later
                    // uses.
                    currentInstance = (int)_dataModel.GetNoOfInstances();
                    _dataModel.AddNewInstance(_rowImgInstance[parentRow]);
                    _dataModel.GetCellViewData(currentInstance, "ImageIndex").Value = (parentRow + 1).ToString();
                    _dataModel.SelectRow(parentRow + 1, true);
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /* clears the filter and rebuilds the grid data from the image data
     */
    public bool TskStdClearFilter()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "TskStdClearFilter()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

            //setting offset scrollPosition to --BEGIN
            _curPageIndex = 1;
            _visibleSetStartIndex = 1;
            _dataModel.ContextData["VSCROLL_POS"] = "1";
            // Returns true only when a filter was active and the full row set has been put back.
            // Without a snapshot, only the scroll position is reset.
            if (_rowImgInstance.Count > 0)
            {
                // rebuilding the filter view for clearing
                UpdateGridDataWithImageData();
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    //update the gridView Data with bulk insert
    public void UpdateGridDataWithImageData()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "UpdateGridDataWithImageData()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

            // Without a snapshot, nothing changes. Otherwise the model's rows are replaced by the
            // snapshot's, the snapshot is emptied and the filter texts cleared, which ends the
            // filtered state.
            if (_rowImgInstance.Count > 0)
            {
                _dataModel.RemoveRowInstance();
                _dataModel.SetClonedInstanceDataList(_rowImgInstance);
                _rowImgInstance.Clear();
                ClearFilterViewText(); // resetting all the filter text i.e. removal of FilterCondition & FilterValue                
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Takes a cloned list of all model rows as the snapshot, then removes the rows from the model,
    /// leaving it empty for SetAndApplyFilterData to refill with matches.
    /// </summary>
    private void CreateImageGrid()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "CreateImageGrid()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            _rowImgInstance.Clear();
            // Clear above empties only the old list object; the field then points to the fresh
            // clone.
            _rowImgInstance = _dataModel.GetClonedInstanceDataList();
            _dataModel.RemoveRowInstance();
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }

    }

    /*
     * this method will clear all the filter related data
     */
    private void ClearFilterViewText()
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "ClearFilterViewText()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            //for each of the visible views in the grid, clear the filter condition and filter values
            foreach (ViewInfo view in _dataModel.Views.Values)
            {
                // Only visible views are cleared; hidden views keep any filter text.
                if (view.Visible)
                {
                    view.FilterCondition = view.FilterValue = string.Empty;
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /*
     * this methods inserts record into the grid in case the second grid is open
     * which implies that the second grid is open and the some data has been filtered
     * THis subsequent insert will return all inserted values into the filtered grid as well
     */
    private void InsertRowsInImageGridData()
    {
        // Acts only on the model's last row. If its mode flag is "I", its "ImageIndex" is set to
        // the next snapshot position and the row is appended to the snapshot, so it is kept when
        // UpdateGridDataWithImageData rebuilds the model. Rows with other flags are not added.
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "InsertRowsInImageGridData()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

            int rowInstanceCount = (int)_dataModel.GetNoOfInstances() - 1;
            if (_dataModel.GetModeFlag(rowInstanceCount) == "I")
            {
                //this is to be used for SetControlValue 
                _dataModel.GetCellViewData(rowInstanceCount, "ImageIndex").Value = (_rowImgInstance.Count + 1).ToString();

                _dataModel.SelectRow(_rowImgInstance.Count, true);
                _rowImgInstance.Add(_dataModel.GetInstanceData(rowInstanceCount));
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /** using this method to set default data for the views
     * and, when requested, to apply it to the rows of the grid
     */
    public void SetAndApplyDefaultData(XmlNode xmlDefaultData)
    {
        // Reads default values from the "did" child and stores them on the views. When "um" is
        // "1", it writes them into the rows; otherwise it only moves the page to match the visible
        // set.
        string sMethodName = string.Empty;
        try
        {
            sMethodName = "SetAndApplyDefaultData()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);

            // Requires a "did" child. Each child is one default, with view name "n", value "v" and
            // overwrite flag "owr".
            int chNum = xmlDefaultData.SelectSingleNode("did").ChildNodes.Count;
            bool updateAll = false;
            bool endAll = false; //to return all the lines in case the ParCondQty was  '1'
            string[] fn = new string[chNum];
            string[] fv = new string[chNum];
            bool[] owr = new bool[chNum];
            XmlElement defaultField;

            //reading the response received into the appropriate fileds
            XmlElement defaultDataElement = (XmlElement)xmlDefaultData.SelectSingleNode("did");
            //setting default text
            ClearDefaultText();

            for (int i = 0; i < chNum; i++)
            {
                //for each of the default fields received
                defaultField = (XmlElement)defaultDataElement.ChildNodes[i];
                fn[i] = defaultField.GetAttribute("n");
                fv[i] = defaultField.GetAttribute("v");
                // owr is false when "0" or absent, and true for any other text.
                owr[i] = (defaultField.GetAttribute("owr") == "0" || defaultField.GetAttribute("owr") == String.Empty ? false : true);

                //assigning fn and fv values to the same view info in data model
                _dataModel.SetDefaultValue(fn[i], fv[i], owr[i]);
            }

            // um="1" applies the defaults to the rows; psr="1" narrows that to selected rows.
            if (defaultDataElement != null && defaultDataElement.GetAttribute("um") == "1")
            {
                updateAll = true;
            }

            //Used to pass this attribute when the has to be return the active lines only.
            if (defaultDataElement != null && defaultDataElement.GetAttribute("psr") == "1")
            {
                endAll = true;
            }

            if (updateAll)
            {
                //setting offset scrollPosition to --BEGIN
                _curPageIndex = 1;
                _visibleSetStartIndex = 1;
                _dataModel.ContextData["VSCROLL_POS"] = "1";
                //iterate through existing or master rows and update the values
                for (int i = 1; i <= _dataModel.GetNoOfInstances(); i++)
                {
                    // With psr set, only selected rows are updated; without it, every row is.
                    bool selectStatus = true;
                    if (endAll)
                    {
                        selectStatus = IsRowSelected(Int64.Parse(i.ToString()));
                    }

                    if (selectStatus)
                    {
                        for (int j = 0; j < chNum; j++)
                        {
                            // A default overwrites a cell only when its owr flag is set or the
                            // cell is empty. Each processed row then gets its "modeflag" set to
                            // empty through SetControlValue.
                            if (owr[j] || string.IsNullOrEmpty(_dataModel.GetViewData(i - 1, fn[j])))
                            {
                                SetControlValue(fn[j], _dataModel.GetDefaultValue(fn[j]), i);
                            }
                        }
                        //once all values are updated, update the modeflag
                        SetControlValue("modeflag", string.Empty, i);
                    }
                }
            }
            else if (_visibleSetStartIndex > (_noOfVisibleRows / 3 + 1))
            {
                // Without um, once the visible-set start lies past a third of a page, the page
                // snaps to the page that holds it. Example with 15 rows a page: vsi 40 is past 6,
                // so the page starts at (40 / 15) * 15 + 1 = 31, while vsi 5 gives 1.
                _curPageIndex = ((_visibleSetStartIndex / _noOfVisibleRows) * _noOfVisibleRows + 1);
            }
            else
            {
                _curPageIndex = 1;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /*
      * this methods clears the default view records is present
      * called in ClearLocalData()
      */
    public bool ClearDefaultText()
    {
        // Empties DefaultValue on every view, visible or not. Returns true when there is at least
        // one view and false when there are none.
        string sMethodName = string.Empty;
        bool fReturn;
        try
        {
            sMethodName = "ClearDefaultText()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            bool fStatus = false;
            foreach (ViewInfo view in _dataModel.Views.Values)
            {
                view.DefaultValue = string.Empty;
                fStatus = true;
            }
            fReturn = fStatus;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }

        return fReturn;
    }

    /// <summary>
    /// Appends "fid" and "did" lists for visible views other than "modeflag", in the attribute
    /// shape that SetAndApplyFilterData and SetAndApplyDefaultData read. A view appears in "fid"
    /// only with a non-empty filter value, and in "did" only with a non-empty default. Returns the
    /// element it was given.
    /// </summary>
    private XmlElement CreateDefaultAndFilterResponse(XmlElement controlElt, XmlDocument domDoc)
    {
        string sMethodName = string.Empty;
        XmlElement fCond, fValue, tmp;

        try
        {
            sMethodName = "CreateDefaultAndFilterResponse()";
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
            controlElt.SetAttribute("idr", _rowImgInstance.Count.ToString());
            fCond = domDoc.CreateElement("fid");
            controlElt.AppendChild(fCond); //UIMetaFilterData

            fValue = domDoc.CreateElement("did");
            controlElt.AppendChild(fValue); //UIMetaDefaultData

            foreach (ViewInfo view in _dataModel.Views.Values)
            {
                //for filter casess
                if (view.Visible && view.ViewName != "modeflag" && view.FilterValue != string.Empty) //implements clear all here!
                {
                    tmp = domDoc.CreateElement("vw");
                    fCond.AppendChild(tmp);
                    tmp.SetAttribute("n", view.ViewName);
                    tmp.SetAttribute("v", view.FilterValue);
                    tmp.SetAttribute("fcnd", view.FilterCondition);
                }

                //for default value cases
                if (view.Visible && view.ViewName != "modeflag" && _dataModel.GetDefaultValue(view.ViewName) != string.Empty)
                {
                    tmp = domDoc.CreateElement("vw");
                    fValue.AppendChild(tmp);
                    tmp.SetAttribute("n", view.ViewName);
                    tmp.SetAttribute("v", _dataModel.GetDefaultValue(view.ViewName));
                    // owr is written as "1" or "0", which SetAndApplyDefaultData reads back as
                    // true and false.
                    tmp.SetAttribute("owr", _dataModel.GetOverwriteFlag(view.ViewName) ? "1" : "0");
                }
            }

            return controlElt;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }

    /// <summary>
    /// Only logs; the zoom task is not stored.
    /// </summary>
    public void SetZoomTask(string zoomTask)
    {
        string sMethodName = string.Empty;
        try
        {
            sMethodName = string.Format("SetZoomTask(zoomTask={0})", zoomTask);
            TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, sMethodName);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
        }
    }
    #endregion

    #region IDisposable Members

    /// <summary>
    /// Dispose(true) releases the model and sets the field to null. A second call finds it null and
    /// does nothing, and members that use the model throw afterwards.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (_dataModel != null)
            {
                _dataModel.Dispose();
                _dataModel = null;
            }
        }
    }

    #endregion
}
}
