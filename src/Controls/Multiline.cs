/*
 * Keeps the rows of a grid control in a CGridDataModel and moves them between the XML a page posts
 * back and the XML rendered for it. UpdateControlData reads posted rows, the current row, scroll
 * positions and row selections. RenderAsXML writes a page of rows, column metadata and the filter
 * and default state, and its export mode writes every live and deleted row. Public instance
 * numbers are 1-based and are turned into 0-based data-model indexes. While a filter is active,
 * _rowImgInstance holds the full row set and the data model holds only matching rows, linked
 * through each row's "ImageIndex" cell. The paging fields are shared by rendering, row and page
 * navigation, search and default application.
 */
#region +Using Directives

using System;
using System.Collections;
using System.Xml;
using System.Configuration;
using System.Web.SessionState;
using System.Collections.Generic;
using Norvano.VW.RT.Web.Core;
using Norvano.VW.RT.Web.Utility;
using Norvano.VW.RT.Web.Controls.Data;
using Norvano.VW.RT.Web.Controls.Property;
using Norvano.VW.RT.Web.Logger;


using System.Linq;
#endregion

namespace Norvano.VW.RT.Web.Controls
{
    #region +Class Multiline

    /// <summary>
    /// Grid control state. Because the class is marked serializable, every field it holds,
    /// including the data model and the snapshot list, has to be serializable as well. It also
    /// implements IComparer&lt;RowInstanceData&gt; so that SortData can hand the instance itself to
    /// the data model as the comparer, with the sort column, direction and data type kept in
    /// fields.
    /// </summary>
    [Serializable]
    public class Multiline : IGridControl, IMultiInstanceControl, IMultiViewedControl, IMultiValuedControl, IControl, IContext, IDisposable, IComparer<RowInstanceData>
    {
        #region +Protected/private members

        /// <summary>
        /// Set by both SetIdentity overloads. RenderAsXML writes it as the "n" attribute and uses
        /// it to find and remove an element rendered earlier for this control.
        /// </summary>
        private string _controlName = null;
        /// <summary>
        /// Stays null unless SetIdentity is called with ControlType.RSGrid. It is written as the
        /// "ct" attribute only on complete and export renders.
        /// </summary>
        private string _controlType = null;
        /// <summary>
        /// Page size in rows, set by SetPageRowCount and multiplied by ReFactorMLVisibleRowsCount.
        /// The paging arithmetic in MoveLastPage, GetTotalNumberOfPages and MoveBeyondLastPage
        /// divides by it, so a value of zero makes those calls throw.
        /// </summary>
        private long _noOfVisibleRows = 0;
        /// <summary>
        /// 1-based row number of the first row on the rendered page. It is a row number, not a page
        /// number: with 10 rows per page, the second page starts at 11.
        /// </summary>
        private long _curPageIndex = 1;
        /// <summary>
        /// Row count used only by the public SearchData to position the page and the visible start.
        /// Set by SetVisibleRowCount; ReFactorMLVisibleRowsCount scales it together with the page
        /// size.
        /// </summary>
        private long _pageRowCount;
        /// <summary>
        /// 1-based first visible row as reported by the client in "vsi". RenderAsXML uses it to
        /// re-centre _curPageIndex and writes it back as both "vsi" and "vsp".
        /// </summary>
        private long _visibleSetStartIndex = 1;
        /// <summary>
        /// Holds rows, views, selections, deleted rows, defaults and the ContextData dictionary
        /// that carries the current-row and scroll keys. Dispose sets it to null.
        /// </summary>
        private CGridDataModel _dataModel = new CGridDataModel();
        /// <summary>
        /// Render kind that RenderAsXML(XmlNode) will use. The RenderTypeAs setter ignores new
        /// values once renderForExport is pending, and RenderAsXML sets it back to renderNone only
        /// for complete and modified renders.
        /// </summary>
        private RenderType _renderType = RenderType.renderNone;
        /// <summary>
        /// Number of distinct deleted instances that GetControlValueEx has read so far in the
        /// current walk. It is subtracted from later instance numbers to reach the live rows, and
        /// GetNumInstancesEx resets it.
        /// </summary>
        private long _deleteCount = 0;
        /// <summary>
        /// Last deleted instance that GetControlValueEx counted. Repeated reads of different views
        /// on the same deleted row therefore raise _deleteCount only once.
        /// </summary>
        private long _curDeleteInst = 0;
        /// <summary>
        /// Written as the "zt" attribute of the metadata element on complete renders.
        /// </summary>
        private string _zoomTask = null;
        /// <summary>
        /// Sort column, direction and data type are stored by SortData and read by Compare for each
        /// pair of rows the data model compares.
        /// </summary>
        private string _sortView = null;
        private bool _sortAscending;
        private string _sortDataType = null;
        /// <summary>
        /// Filter snapshot of all rows. A non-empty list means a filter is active, and the methods
        /// named GetAct... and SetAct... read from it instead of the data model.
        /// </summary>
        private List<RowInstanceData> _rowImgInstance = new List<RowInstanceData>();
        private string _traceCategory = String.Empty;
        #endregion

        #region +Constructors

        /// <summary>
        /// Resets the paging and delete-walk counters. _controlName is still null here, so the
        /// trace category reads "Multiline()" until SetIdentity(name, controlType) rebuilds it.
        /// </summary>
        public Multiline()
        {
            _traceCategory = String.Format("Multiline({0})", _controlName);

            _noOfVisibleRows = 0;
            _curPageIndex = 1;
            _deleteCount = 0;
            _curDeleteInst = 0;
            _visibleSetStartIndex = 1;
        }

        #endregion

        #region +IMultiInstanceControl members

        /// <summary>
        /// Reads a value from the data model's ContextData. Like most members here, it rethrows any
        /// failure as a new Exception whose message starts with the traced call text and keeps the
        /// original as InnerException, so nested calls build a readable chain of call descriptions.
        /// </summary>
        public object GetContextValue(string contextName)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetContextValue(contextName={0})", contextName);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                return _dataModel.ContextData[contextName];
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Writes a value into the data model's ContextData under the given key.
        /// </summary>
        public void SetContextValue(string contextName, object contextValue)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetContextValue(contextName={0}, contextValue={1})", contextName, contextValue);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _dataModel.ContextData[contextName] = contextValue;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Pending render kind used by RenderAsXML(XmlNode). The setter logs both the new and the
        /// old value before deciding whether to apply the new one.
        /// </summary>
        public RenderType RenderTypeAs
        {
            get
            {
                return _renderType;
            }
            set
            {
                TraceLogger.WriteInfo(TraceLogger.ILMLSwitch, _traceCategory, String.Format("Setting Render Type \"{0}\" over \"{1}\"", value, _renderType));
                // A pending export render is kept here, so later requests for other render kinds
                // cannot replace it through this setter.
                if (_renderType == RenderType.renderForExport)
                    return;

                _renderType = value;
            }
        }
        #endregion

        #region +IControl Members
        /// <summary>
        /// Passes a control-level property straight to the data model, which stores it and later
        /// writes it through AddControlPropertiesToXml.
        /// </summary>
        public void SetControlProperty(PropertySetter setterType, PropertyNames propertyName, string value)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetControlProperty(setterType={0}, propertyName={1}, value={2})", setterType, propertyName, value);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _dataModel.SetControlProperty(setterType, propertyName, value);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Sets only the name. Unlike the overload that also takes a control type, it neither
        /// traces nor rebuilds the trace category.
        /// </summary>
        public void SetIdentity(string name)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetIdentity(name={0})", name);
                _controlName = name;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Applies a posted control element to the grid. Import mode ("importflag" "true") rebuilds
        /// all rows from imported data. Otherwise the method reads the visible start, current row,
        /// scroll positions, changed rows, a check-all request and row selections. Nothing happens
        /// unless the data model is updatable.
        /// </summary>
        public void UpdateControlData(XmlNode controlNode)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("UpdateControlData()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);

                // A control that is not updatable ignores posted data entirely, including the
                // current row and the scroll positions.
                if (_dataModel.Updatable != true)
                {
                    return;
                }

                XmlElement _newControl = (XmlElement)controlNode;
                // Import mode: every row is replaced by the imported rows, and deleted rows are
                // rebuilt from rows whose mode flag is "D".
                if (_newControl.GetAttribute("importflag") == "true")
                {
                    //To set the value in the Checkbox Column
                    if (_newControl.GetAttribute("clmnchkAll") == "true")
                    {
                        long _numInstances = GetNumInstances();
                        string _chkViewName = _newControl.GetAttribute("chkViewName");
                        string _chkValue = _newControl.GetAttribute("chkValue");
                        ViewInfo _checkBoxView = _dataModel.GetViewInfo(_chkViewName);

                        // The loop starts at 0, which SetControlValue resolves through its
                        // current-row fallback, and then runs through rows 1 to the row count.
                        // Values are set only when the named view is a visible checkbox column.
                        for (int _ctr = 0; _ctr <= _numInstances; _ctr++)
                        {
                            if (_checkBoxView.ColumnType == ViewType.checkbox && _checkBoxView.Visible)
                            {
                                SetControlValue(_chkViewName, _chkValue, _ctr);
                            }
                        }
                    }

                    // Clear empties the row data, the deleted rows, the filter snapshot and the
                    // filter and default texts, and resets paging, so the import starts from an
                    // empty grid.
                    Clear();
                    if (_newControl.SelectSingleNode("id") != null)
                    {
                        foreach (XmlElement _instances in _newControl.SelectSingleNode("id").ChildNodes)
                        {
                            // Column names are checked on the first imported row only. Any name
                            // other than "modeflag" that the data model does not know stops the
                            // import with a message naming that column.
                            if (_instances == _newControl.SelectSingleNode("id").FirstChild)
                            {
                                foreach (XmlElement _views in _instances.ChildNodes)
                                {
                                    if (_views.GetAttribute("n") != "modeflag")
                                    {
                                        try
                                        {
                                            if (_dataModel.IsViewExists(_views.GetAttribute("n")) == false)
                                                throw new Exception("The Source Excel Contains Invalid Column::" + _views.GetAttribute("n"));
                                        }
                                        catch (Exception refExp)
                                        {
                                            throw new Exception(refExp.Message, refExp);
                                        }
                                    }
                                }
                            }

                            // "rn" is the 1-based row number in the import. Rows whose existing
                            // counterpart is not updatable are skipped whole.
                            if (_dataModel.IsRowUpdatable(Convert.ToInt64(_instances.GetAttribute("rn")) - 1) == true)
                            {
                                long _numDelInsts = _dataModel.GetNumDeletedInst();
                                // Deleted rows recorded so far are subtracted from the row number
                                // to find the live target. For example, rn 5 with 2 deleted rows
                                // already recorded goes to live instance 3, which is index 2.
                                long _tgtInstance = Convert.ToInt64(_instances.GetAttribute("rn")) - _numDelInsts;
                              
                                foreach (XmlElement views in _instances.ChildNodes)
                                {
                                    if (views.GetAttribute("n") == "modeflag")
                                    {
                                        // A "D" row is appended to the deleted list at the next
                                        // free slot, all of its cells are copied there, and the
                                        // break skips its remaining views because they have
                                        // already been copied.
                                        if (views.GetAttribute("v") == "D")
                                        {
                                            _dataModel.AddNewDeletedInstance(_numDelInsts, Convert.ToInt64(_instances.GetAttribute("rn")));
                                            foreach (XmlElement delView in _instances.ChildNodes)
                                            {
                                                _dataModel.SetDelInsViewData(_numDelInsts, delView.GetAttribute("n"), delView.GetAttribute("v"));
                                            }
                                            break;
                                        }
                                        else
                                        {
                                            // The live row is created the first time its mode flag
                                            // or any of its cells is seen. AddNewInstance is given
                                            // the 1-based instance, while Contains and SetModeFlag
                                            // get the 0-based index.
                                            if (_dataModel.Contains(_tgtInstance - 1) == false)
                                            {
                                                _dataModel.AddNewInstance(_tgtInstance);
                                            }
                                            _dataModel.SetModeFlag(_tgtInstance - 1, views.GetAttribute("v"));
                                        }
                                    }
                                    else
                                    {
                                        if (_dataModel.Contains(_tgtInstance - 1) == false)
                                        {
                                            _dataModel.AddNewInstance(_tgtInstance);
                                        }
                                        ViewInfo _tempColumnInfo = _dataModel.GetViewInfo(views.GetAttribute("n"));
                                        // Values are stored only if both the column and the target
                                        // cell are updatable, so read-only cells keep their
                                        // current value.
                                        if (_tempColumnInfo.ColumnUpdatable && _dataModel.IsCellUpdatable(_tgtInstance - 1, views.GetAttribute("n")))
                                        {
                                            // A visible combobox column is stored under its own
                                            // view name. A hidden combobox is stored only when it
                                            // has no linked visible view; hidden linked ones are
                                            // skipped here.
                                            if (_tempColumnInfo.ColumnType == ViewType.combobox)
                                            {
                                                if (_tempColumnInfo.Visible == true)
                                                {
                                                    _dataModel.SetViewData(_tgtInstance - 1, _tempColumnInfo.ViewName, views.GetAttribute("v"));
                                                }
                                                else if (String.IsNullOrEmpty(_tempColumnInfo.LinkedVisibleViewName))
                                                {
                                                    _dataModel.SetViewData(_tgtInstance - 1, views.GetAttribute("n"), views.GetAttribute("v"));
                                                }
                                            }
                                            else
                                            {
                                                _dataModel.SetViewData(_tgtInstance - 1, views.GetAttribute("n"), views.GetAttribute("v"));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Normal post path. "vsi" is kept only when it is present, so an absent value
                    // leaves the previous visible start in place.
                    if (_newControl.GetAttribute("vsi") != String.Empty)
                    {
                        _visibleSetStartIndex = Convert.ToInt64(_newControl.GetAttribute("vsi"));
                    }

                    // "cr" sets both current-row keys to the posted string. When it is absent both
                    // keys are set to null, and Convert.ToInt64 turns null into 0, which sends
                    // instance-0 calls on to their later fallbacks.
                    string _crIndex = _newControl.GetAttribute("cr");
                    if (_newControl.GetAttribute("cr") != String.Empty)
                    {
                        _dataModel.ContextData["CCT_CURRENTROW"] = _crIndex;
                        _dataModel.ContextData["HLP_CURRENTROW"] = _crIndex;
                    }
                    else
                    {
                        _dataModel.ContextData["CCT_CURRENTROW"] = null;
                        _dataModel.ContextData["HLP_CURRENTROW"] = null;
                    }
                    
                    // Scroll positions are only overwritten when posted, so an absent "hsp" or
                    // "vsp" keeps the previous value for the next render.
                    string _hScrlPos = _newControl.GetAttribute("hsp");
                    string _vScrlPos = _newControl.GetAttribute("vsp");
                    if (_newControl.GetAttribute("hsp") != String.Empty)
                    {
                        _dataModel.ContextData["HSCROLL_POS"] = _hScrlPos;
                    }
                    if (_newControl.GetAttribute("vsp") != String.Empty)
                    {
                        _dataModel.ContextData["VSCROLL_POS"] = _vScrlPos;
                    }
                    string _pageIndex = _newControl.GetAttribute("vsi");
                    string _rowIndex = _newControl.GetAttribute("ri");
                    if (_newControl.GetAttribute("vsi") != String.Empty && _newControl.GetAttribute("ri") != String.Empty && (_crIndex == String.Empty || Convert.ToInt64(_rowIndex) != Convert.ToInt64(_crIndex)))
                    {
                        // HLP_CURRENTROW becomes an absolute row from the visible-set start plus
                        // the 1-based row within it. For example, vsi 21 and ri 3 give row 23.
                        // This happens only when "ri" differs from "cr", or "cr" is empty.
                        _dataModel.ContextData["HLP_CURRENTROW"] = Convert.ToInt64(_pageIndex) + Convert.ToInt64(_rowIndex) - 1;
                    }
                    // Each posted row first gets SetControlValue("modeflag", "", rn). Through
                    // SetRowStatus this appends rn when it equals count+1, flagged "I", or marks
                    // an existing row "I" or "U". After that, each updatable column is written,
                    // and a missing "v" attribute becomes an empty string.
                    if (_newControl.SelectSingleNode("id") != null)
                    {
                        foreach (XmlElement _instances in _newControl.SelectSingleNode("id").ChildNodes)
                        {
                            long _tgtInstance = Convert.ToInt64(_instances.Attributes["rn"].Value);

                            if (_dataModel.IsRowUpdatable(_tgtInstance - 1) == true)
                            {
                                SetControlValue("modeflag", string.Empty, _tgtInstance);
                                foreach (XmlElement viewEltInDom in _instances.ChildNodes)
                                {
                                    if (_dataModel.GetViewInfo(viewEltInDom.Attributes["n"].Value).ColumnUpdatable)
                                    {
                                        SetControlValue(viewEltInDom.Attributes["n"].Value, viewEltInDom.Attributes["v"] == null ? String.Empty : viewEltInDom.Attributes["v"].Value, _tgtInstance);
                                    }
                                }
                                // While a filter is active, a row just appended with flag "I" is
                                // also added to the snapshot, which links the two through
                                // ImageIndex.
                                if (_rowImgInstance.Count > 0)
                                {
                                    InsertRowsInImageGridData();
                                }
                            }
                        }
                    }
                    //To set the value in the Checkbox Column
                    if (_newControl.GetAttribute("clmnchkAll") == "true")
                    {
                        long _numInstances = GetNumInstances();
                        string _chkViewName = _newControl.GetAttribute("chkViewName");
                        string _chkValue = _newControl.GetAttribute("chkValue");
                        ViewInfo _checkBoxView = _dataModel.GetViewInfo(_chkViewName);

                        for (int _ctr = 0; _ctr <= _numInstances; _ctr++)
                        {
                            // For the pass at 0, updatability is checked on the last row (count -
                            // 1); for the other passes it is checked on row _ctr - 1.
                            if (_checkBoxView.ColumnType == ViewType.checkbox && _checkBoxView.Visible && _dataModel.IsRowUpdatable((_ctr > 0 ? _ctr : _numInstances) - 1) == true)
                            {
                                SetControlValue("modeflag", string.Empty, _ctr);
                                SetControlValue(_chkViewName, _chkValue, _ctr);
                            }
                        }
                    }
                    // "sri" lists selection changes. "sel" equal to "1" selects the row and any
                    // other value deselects it. Rows that are not updatable are left as they are.
                    if (_newControl.SelectSingleNode("sri") != null)
                    {
                        foreach (XmlElement _selRowIns in _newControl.SelectSingleNode("sri").ChildNodes)
                        {
                            if (_dataModel.IsRowUpdatable(Convert.ToInt64(_selRowIns.Attributes["rn"].Value) - 1) == true)
                            {
                                SelectRow(Convert.ToInt64(_selRowIns.Attributes["rn"].Value), (_selRowIns.Attributes["sel"].Value == "1") ? true : false);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Writes this control's XML under controlInfoNode for the given render kind. Complete
        /// renders send metadata and a page of rows, modified renders send pending column
        /// properties and the page, export renders send all deleted and live rows, and list-item
        /// renders send search results for a combobox list. Complete and modified renders may also
        /// move _curPageIndex to follow the client's visible start.
        /// </summary>
        public void RenderAsXML(RenderType renderType, XmlNode controlInfoNode)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("RenderAsXML(renderType={0})", renderType);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                long _numRowsToRender;
                long _finalIndex;
                XmlElement controlElt = null;
                XmlDocument _ownerDoc = controlInfoNode.OwnerDocument;
                // Reset on each render, so after a render the posted-row fallback in
                // SetControlValue and GetControlValue yields 0 and moves on to the next fallback.
                this.SetContextValue("POST_CURRENTROW", "0");
                if (renderType == RenderType.renderComplete || renderType == RenderType.renderModified)
                {
                    _renderType = RenderType.renderNone;
                    // A third of the page size is used as look-ahead. For example, with 30 rows
                    // per page and a visible start of 45, the final index is 55, capped at the row
                    // count.
                    _numRowsToRender = _noOfVisibleRows / 3;

                    _finalIndex = _visibleSetStartIndex + _numRowsToRender;
                    if (_finalIndex > GetNumInstances())
                    {
                        _finalIndex = GetNumInstances();
                    }

                    // When the visible start or the final index falls inside (curPage, curPage +
                    // page size], the page is re-centred so that it starts one third of a page
                    // before the visible start. For example, with page start 1, size 30 and
                    // visible start 25, 25 lies in (1, 31], so the page start becomes 25 - 10 =
                    // 15. A visible start of 5 is not above 11, so the page start becomes 1.
                    if ((_visibleSetStartIndex > _curPageIndex && _visibleSetStartIndex <= (_curPageIndex + _noOfVisibleRows))
                        || (_finalIndex > _curPageIndex && _finalIndex <= (_curPageIndex + _noOfVisibleRows)))
                    {
                        if (_visibleSetStartIndex > _numRowsToRender + 1)
                        {
                            _curPageIndex = _visibleSetStartIndex - _numRowsToRender;
                        }
                        else
                        {
                            _curPageIndex = 1;
                        }
                    }
                    //else if setStartIndex is not within the curPageIndex, we will not react i.e current parg index will remain the same, so we dont need the else part.
                }

                bool _gridHidden = false;
                // A modified render of a control that is not initializable or not re-renderable
                // resets the visible cells of the page to their defaults and writes no element at
                // all.
                if (renderType == RenderType.renderModified)
                {
                    if (_dataModel.Initializable != true || _dataModel.ReRenderable != true)
                    {
                        ResetControlValue();
                        return;
                    }
                }


                // List-item renders skip the normal control element and build their own in the
                // renderListItems branch further down.
                if (renderType != RenderType.renderListItems)
                {
                    // An element rendered earlier for this control is removed first, so the
                    // control appears only once under the node. The name is placed inside double
                    // quotes in the XPath query.
                    XmlNode _prevRenderedControl = controlInfoNode.SelectSingleNode("c[@n=\"" + _controlName + "\"]");
                    if (_prevRenderedControl != null)
                    {
                        controlInfoNode.RemoveChild(_prevRenderedControl);
                    }

                    controlElt = _ownerDoc.CreateElement("c");
                    controlInfoNode.AppendChild(controlElt);

                    controlElt.SetAttribute("n", _controlName);
                    _dataModel.AddControlPropertiesToXml(controlElt, renderType);
                    // Complete and export renders send the control type. A control that is not
                    // initializable resets its visible cells and stops after its properties have
                    // been written.
                    if (renderType == RenderType.renderComplete || renderType == RenderType.renderForExport)
                    {
                        controlElt.SetAttribute("ct", _controlType);
                        if (_dataModel.Initializable != true)
                        {
                            ResetControlValue();
                            return;
                        }
                    }

                    // For a control that is not renderable, a complete render still sends the rows
                    // but without cells, through the hidden flag. A modified render resets and
                    // stops. An export render goes on and returns once the export branch checks
                    // Renderable again.
                    if (_dataModel.Renderable != true)
                    {
                        if (renderType == RenderType.renderComplete)
                        {
                            _gridHidden = true;
                        }
                        else if (renderType == RenderType.renderModified)
                        {
                            ResetControlValue();
                            return;
                        }
                    }
                    // "si" is the 1-based page start and "tr" is the number of live rows, which
                    // covers only matching rows while a filter is active.
                    controlElt.SetAttribute("si", _curPageIndex.ToString());
                    controlElt.SetAttribute("tr", GetNumInstances().ToString());
                    if (renderType != RenderType.renderForExport)
                    {
                        controlElt.SetAttribute("hsp", (String)_dataModel.ContextData["HSCROLL_POS"]);
                        // While traversal mode ("TRAVERSAL" equal to "1") is on, the selected-row
                        // count is reported as 0. The selection itself is cleared just below.
                        if (this._dataModel.ContextData["TRAVERSAL"] != null && (String)this._dataModel.ContextData["TRAVERSAL"] == "1")
                        {
                            controlElt.SetAttribute("nsr", "0");
                        }
                        else
                        {
                            controlElt.SetAttribute("nsr", _dataModel.GetNumSelectedRows().ToString());
                        }
                    }

                }
                // This check runs for every render kind, after "nsr" has been written where
                // applicable.
                if (this._dataModel.ContextData["TRAVERSAL"] != null && (String)this._dataModel.ContextData["TRAVERSAL"] == "1")
                {
                    this._dataModel.ClearRowSelection();
                }

                if (renderType == RenderType.renderComplete)
                {
                    // "idr" is the snapshot size, so 0 tells the client that no filter is active.
                    // CreateDefaultAndFilterResponse writes the same value again.
                    controlElt.SetAttribute("idr", _rowImgInstance.Count.ToString());
                    XmlElement controlAttributes = _ownerDoc.CreateElement("md");
                    controlElt.AppendChild(controlAttributes);
                    controlAttributes.SetAttribute("vr", _noOfVisibleRows.ToString());
                    controlAttributes.SetAttribute("zt", _zoomTask);
                    XmlElement viewNode = _ownerDoc.CreateElement("vi");
                    controlAttributes.AppendChild(viewNode);
                    // Only visible views get metadata. Type, data type, list values and precision
                    // are sent only for columns that are initializable.
                    foreach (ViewInfo _viewInfo in _dataModel.Views.Values)
                    {
                        if (_viewInfo.Visible)
                        {
                            XmlElement viewElt = _ownerDoc.CreateElement("vw");
                            viewNode.AppendChild(viewElt);
                            viewElt.SetAttribute("n", _viewInfo.ViewName);
                            _dataModel.AddColumnPropertiesToXml(_viewInfo, viewElt, renderType);
                            if (_viewInfo.ColumnInitializable)
                            {
                                // A listeditbox column is sent to the client as an editbox.
                                viewElt.SetAttribute("vt", _viewInfo.ColumnType == ViewType.listeditbox ? ViewType.editbox.ToString() : _viewInfo.ColumnType.ToString());
                                viewElt.SetAttribute("dt", _viewInfo.DataType);
                                if (_viewInfo.ColumnType == ViewType.combobox)
                                {
                                    XmlElement listDataNode = _ownerDoc.CreateElement("ld");
                                    viewElt.AppendChild(listDataNode);
                                    // List values and the column default are sent only when the
                                    // combobox has list data. Otherwise an empty "ld" element is
                                    // left.
                                    if (_viewInfo.ListData != null)
                                    {
                                        foreach (ViewData listElementData in _viewInfo.ListData)
                                        {
                                            XmlElement listDataElt = _ownerDoc.CreateElement("r");
                                            listDataNode.AppendChild(listDataElt);
                                            listDataElt.SetAttribute("v", listElementData.Value);
                                        }
                                        viewElt.SetAttribute("v", _dataModel.GetColumnDefault(_viewInfo.ViewName));
                                    }
                                    if (_viewInfo.DataType == "numeric" && !string.IsNullOrEmpty(_dataModel.GetViewInfo(_viewInfo.ViewName).PrecisionValue))
                                    {
                                        viewElt.SetAttribute("prec", _dataModel.GetViewInfo(_viewInfo.ViewName).PrecisionValue);
                                    }
                                }
                                else if (_viewInfo.ColumnType == ViewType.checkbox)
                                {
                                    // The checkbox on-state value comes from the context key
                                    // "CCT_ON_STATE_VALUE_" plus the view name.
                                    viewElt.SetAttribute("osv", (string)_dataModel.ContextData["CCT_ON_STATE_VALUE_" + _viewInfo.ViewName]);
                                    //Set the Default Value here
                                    viewElt.SetAttribute("v", _dataModel.GetColumnDefault(_viewInfo.ViewName));
                                }
                                else
                                {
                                    // For other column types the precision is read from the
                                    // context key "CCT_" plus the view name plus "_PRECISION" and
                                    // stored on the view. If the lookup or ToString throws, for
                                    // example because the key holds null, the catch sends the
                                    // precision already stored on the view.
                                    try
                                    {
                                        string precision = _dataModel.ContextData["CCT_" + _viewInfo.ViewName + "_PRECISION"].ToString();
                                        if (precision != null)
                                        {
                                            _dataModel.GetViewInfo(_viewInfo.ViewName).PrecisionValue = precision;
                                        }
                                        viewElt.SetAttribute("prec", _dataModel.GetViewInfo(_viewInfo.ViewName).PrecisionValue);
                                        
                                    }
                                    catch (Exception)
                                    {
                                        viewElt.SetAttribute("prec",_dataModel.GetViewInfo(_viewInfo.ViewName).PrecisionValue);
                                    }

                                }
                            }
                        }
                    }

                    // Traversal mode is switched off once no rows are selected.
                    if (this._dataModel.GetNumSelectedRows() <= 0)
                    {
                        this._dataModel.ContextData["TRAVERSAL"] = "0";
                    }

                    CreateDefaultAndFilterResponse(controlElt, _ownerDoc);
                    XmlElement instancesElt = _ownerDoc.CreateElement("id");
                    controlElt.AppendChild(instancesElt);
                    // Renders the page window of 0-based indexes from curPage-1 while below
                    // curPage+size-1 and the row count. For example, page start 11 and size 10
                    // give rows 11 to 20 when there are 25 rows, and rows 11 to 15 when there are
                    // 15.
                    for (int _rowNo = (int)_curPageIndex - 1; _rowNo < (_curPageIndex + _noOfVisibleRows - 1) && _rowNo < this.GetNumInstances(); _rowNo++)
                    {
                        XmlElement instanceElt = _ownerDoc.CreateElement("r");
                        instancesElt.AppendChild(instanceElt);
                        RenderRowInstance(renderType, _rowNo, instanceElt, _ownerDoc, _gridHidden);
                    }
                }
                else if (renderType == RenderType.renderModified)
                {
                    if (this._dataModel.ContextData["TRAVERSAL"] != null && (String)this._dataModel.ContextData["TRAVERSAL"] == "1")
                    {
                        controlElt.SetAttribute("nsr", "0");
                    }
                    else
                    {
                        controlElt.SetAttribute("nsr", _dataModel.GetNumSelectedRows().ToString());
                    }

                    controlElt.SetAttribute("si", _curPageIndex.ToString());
                    controlElt.SetAttribute("tr", GetNumInstances().ToString());
                    XmlElement controlAttributes = _ownerDoc.CreateElement("md");
                    controlElt.AppendChild(controlAttributes);
                    // In a modified render the metadata "si" is always "1", while the control's
                    // own "si" carries the real page start.
                    controlAttributes.SetAttribute("si", "1");
                   
                    XmlElement viewNode = _ownerDoc.CreateElement("vi");
                    controlAttributes.AppendChild(viewNode);
                    foreach (ViewInfo _viewInfo in _dataModel.Views.Values)
                    {
                        // Only visible views that have a property set are listed, and each gets
                        // just the properties that PropertySet.GetProperties returns for this
                        // render kind.
                        if (_viewInfo.Visible && _viewInfo.PropertySet!=null)
                        {
                            foreach(PropertyType prop in _viewInfo.PropertySet.GetProperties(renderType))
                            {
                                
                                XmlElement viewElt;
                                // Each view gets one "vw" element: it is created for the first
                                // property and looked up again for the rest.
                                if (viewNode.SelectSingleNode("vw[@n=\"" + _viewInfo.ViewName + "\"]") == null)
                                {
                                    viewElt = _ownerDoc.CreateElement("vw");
                                    viewNode.AppendChild(viewElt);
                                    viewElt.SetAttribute("n", _viewInfo.ViewName);
                                }
                                else
                                {
                                    viewElt=(XmlElement)(viewNode.SelectSingleNode("vw[@n=\"" + _viewInfo.ViewName + "\"]"));
                                }
                                viewElt.SetAttribute(prop.ShortName,prop.Value);
                                // After a property has been written, its rendering state is
                                // updated through the property set.
                                _viewInfo.PropertySet.UpdatePropertyInfoForRendering(prop.Name);
                                bool val=_viewInfo.ColumnRenderable;
                            }
                        }
                    }

                    CreateDefaultAndFilterResponse(controlElt, _ownerDoc);
                    XmlElement smpInstancesElt = _ownerDoc.CreateElement("id");
                    controlElt.AppendChild(smpInstancesElt);
                    for (int _rowNo = (int)_curPageIndex - 1; _rowNo < (_curPageIndex + _noOfVisibleRows - 1) && _rowNo < this.GetNumInstances(); _rowNo++)
                    {
                        XmlElement smpInstanceElt = _ownerDoc.CreateElement("r");
                        smpInstancesElt.AppendChild(smpInstanceElt);
                        RenderRowInstance(renderType, _rowNo, smpInstanceElt, _ownerDoc);
                    }
                }
                else if (renderType == RenderType.renderForExport)
                {
                    // Resets the delete-walk counters; the count it returns is not used here.
                    GetNumInstancesEx();
                    long _actNumInstances = this.GetNumInstances();
                    long _numDelInstances = this.GetNumDeletedInst();
                    _dataModel.AddControlPropertiesToXml(controlElt, renderType);

                    // Export of a control that is not renderable stops after the control
                    // properties. Note that the "vsi" and "vsp" attributes below are then not
                    // written.
                    if (_dataModel.Renderable != true)
                    {
                        return;
                    }
                    XmlElement viewNode = _ownerDoc.CreateElement("vi");
                    controlElt.AppendChild(viewNode);
                    // Export lists a hidden "modeflag" column first, so each exported row starts
                    // with its mode flag.
                    XmlElement viewElt = _ownerDoc.CreateElement("vw");
                    viewNode.AppendChild(viewElt);
                    viewElt.SetAttribute("n", "modeflag");
                    viewElt.SetAttribute("c", string.Empty);
                    viewElt.SetAttribute("w", "0");
                    viewElt.SetAttribute("vt", "hidden");
                    viewElt.SetAttribute("dt", String.Empty);
                    viewElt.SetAttribute("maxlength", string.Empty);
                    // Export lists every view, visible or hidden. Hidden columns that are
                    // renderable get zero width, height and maxlength and are marked "Ishidden".
                    foreach (ViewInfo _viewInfo in this._dataModel.Views.Values)
                    {
                        viewElt = _ownerDoc.CreateElement("vw");
                        viewNode.AppendChild(viewElt);
                        viewElt.SetAttribute("n", _viewInfo.ViewName);
                        viewElt.SetAttribute("dt", _viewInfo.DataType);
                        _dataModel.AddColumnPropertiesToXml(_viewInfo, viewElt, renderType);

                        if (_viewInfo.ColumnRenderable)
                        {
                            if (!_viewInfo.Visible)
                            {
                                viewElt.SetAttribute("c", _viewInfo.ViewName);
                                viewElt.SetAttribute("w", "0");
                                viewElt.SetAttribute("h", "0");
                                viewElt.SetAttribute("maxlength", "0");
                                viewElt.SetAttribute("Ishidden", "true");
                            }
                            // Combobox columns are exported as "select-one" with their list values
                            // as "i" elements, read from 1 to GetNumberOfListItems.
                            if (_viewInfo.ColumnType == ViewType.combobox)
                            {
                                viewElt.SetAttribute("vt", "select-one");
                                XmlElement listDataNode = _ownerDoc.CreateElement("ld");
                                viewElt.AppendChild(listDataNode);
                                long _numOfListItems = this.GetNumberOfListItems(_viewInfo.ViewName);
                                for (long rowNo = 1; rowNo <= _numOfListItems; rowNo++)
                                {
                                    XmlElement listInstanceElt = _ownerDoc.CreateElement("i");
                                    listDataNode.AppendChild(listInstanceElt);
                                    listInstanceElt.SetAttribute("v", this.GetListItemValue(_viewInfo.ViewName, rowNo));
                                }
                            }
                            else
                            {
                                viewElt.SetAttribute("vt", _viewInfo.ColumnType.ToString());
                            }
                            if (_viewInfo.ColumnType == ViewType.checkbox)
                            {
                                // Export sends both checkbox state values from the context keys,
                                // calling ToString on each.
                                viewElt.SetAttribute("osv", _dataModel.ContextData["CCT_ON_STATE_VALUE_" + _viewInfo.ViewName].ToString());
                                viewElt.SetAttribute("offstatevalue", _dataModel.ContextData["CCT_OFF_STATE_VALUE_" + _viewInfo.ViewName].ToString());
                            }
                        }
                    }

                    XmlElement smpInstancesElt = _ownerDoc.CreateElement("id");
                    controlElt.AppendChild(smpInstancesElt);
                    // Deleted rows come first, numbered "rn" 1 to the deleted count with mode flag
                    // "D". Live rows follow, numbered again from 1 and carrying their current mode
                    // flag.
                    if (_numDelInstances > 0)
                    {
                        for (long _insNo = 1; _insNo <= _numDelInstances; _insNo++)
                        {
                            XmlElement smpDelInstanceElt = _ownerDoc.CreateElement("i");
                            smpInstancesElt.AppendChild(smpDelInstanceElt);
                            smpDelInstanceElt.SetAttribute("rn", _insNo.ToString());
                            XmlElement smpViewElt1 = _ownerDoc.CreateElement("vw");
                            smpDelInstanceElt.AppendChild(smpViewElt1);
                            smpViewElt1.SetAttribute("n", "modeflag");
                            smpViewElt1.SetAttribute("v", "D");
                            foreach (ViewInfo _viewInfo in this._dataModel.Views.Values)
                            {
                                smpViewElt1 = _ownerDoc.CreateElement("vw");
                                smpDelInstanceElt.AppendChild(smpViewElt1);

                                smpViewElt1.SetAttribute("n", _viewInfo.ViewName);
                                // Cell properties are always written, but values only for
                                // renderable columns.
                                _dataModel.AddCellPropertiesToXml(_viewInfo.ViewName, _insNo - 1, smpViewElt1, renderType);

                                if (_viewInfo.ColumnRenderable)
                                {
                                    smpViewElt1.SetAttribute("v", _dataModel.GetDelInstViewData(_insNo - 1, _viewInfo.ViewName));
                                }
                            }
                        }
                    }

                    for (long _rowNo = 1; _rowNo <= _actNumInstances; _rowNo++)
                    {
                        XmlElement smpInstanceElt = _ownerDoc.CreateElement("i");
                        smpInstancesElt.AppendChild(smpInstanceElt);
                        smpInstanceElt.SetAttribute("rn", _rowNo.ToString());
                        XmlElement smpViewElt1 = _ownerDoc.CreateElement("vw");
                        smpInstanceElt.AppendChild(smpViewElt1);
                        smpViewElt1.SetAttribute("n", "modeflag");
                        smpViewElt1.SetAttribute("v", _dataModel.GetModeFlag(_rowNo - 1));
                        foreach (ViewInfo _viewInfo in this._dataModel.Views.Values)
                        {
                            smpViewElt1 = _ownerDoc.CreateElement("vw");
                            smpInstanceElt.AppendChild(smpViewElt1);
                            smpViewElt1.SetAttribute("n", _viewInfo.ViewName);
                            _dataModel.AddCellPropertiesToXml(_viewInfo.ViewName, _rowNo - 1, smpViewElt1, renderType);
                            if (_viewInfo.ColumnRenderable)
                            {
                                smpViewElt1.SetAttribute("v", _dataModel.GetViewData(_rowNo - 1, _viewInfo.ViewName));
                            }
                        }
                    }
                }
                else if (renderType == RenderType.renderListItems)
                {
                    // A list-item render appends a new "c" element. Filter value, search column
                    // and list views are read from attributes of controlInfoNode itself.
                    controlElt = _ownerDoc.CreateElement("c");
                    controlInfoNode.AppendChild(controlElt);
                    string filterValue = ((XmlElement)controlInfoNode).GetAttribute("fv");
                    string searchCol = ((XmlElement)controlInfoNode).GetAttribute("sc");
                    string viewName = ((XmlElement)controlInfoNode).GetAttribute("vn");
                    string listViews = ((XmlElement)controlInfoNode).GetAttribute("lvs");
                    SearchData(_ownerDoc, controlElt, searchCol, filterValue, listViews);
                }
                // "vsi" and "vsp" both carry the visible start, so the client restores its
                // position from them.
                controlElt.SetAttribute("vsi", _visibleSetStartIndex.ToString());
                controlElt.SetAttribute("vsp", _visibleSetStartIndex.ToString());
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Renders with the pending render kind. renderNone writes nothing. The pending kind is not
        /// cleared here; for complete and modified renders the called overload sets it back to
        /// renderNone.
        /// </summary>
        public void RenderAsXML(XmlNode controlInfoNode)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("RenderAsXML()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                if (RenderTypeAs == RenderType.renderNone)
                    return;

                RenderAsXML(RenderTypeAs, controlInfoNode);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }



        #endregion

        #region +IGridControl Members

        /// <summary>
        /// Exposes the data model's view dictionary. Its keys are used as view names elsewhere in
        /// this class, for example when rows are copied in AppendSelectedRows.
        /// </summary>
        public Dictionary<string, ViewInfo> Views
        {
            get
            {
                return _dataModel.Views;
            }
        }
        /// <summary>
        /// Registers a column with its visibility, data type, help view and precision in the data
        /// model.
        /// </summary>
        public void AddView(string viewName, Boolean visible, string dataType, string helpView, string precisionValue)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("AddView(viewName={0}, visible={1}, dataType={2}, helpView={3}, precisionValue={4})", viewName, visible, dataType, helpView, precisionValue);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _dataModel.AddViewInfo(viewName, visible, dataType, helpView, precisionValue);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }
        /// <summary>
        /// Returns the data type stored for the view. SortData keeps it for Compare, and SearchData
        /// uses it when formatting values.
        /// </summary>
        public string GetDataType(string viewName)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetDataType(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                return _dataModel.GetDataType(viewName);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }
        /// <summary>
        /// Returns the precision stored for the view. Unlike its neighbours, it traces under
        /// TraceLogger.ILCheckSwitch.
        /// </summary>
        public string GetPrecision(string viewName)
        {

            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetPrecision(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILCheckSwitch, _traceCategory, _traceParameters);
                return _dataModel.GetPrecision(viewName);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }
        /// <summary>
        /// Sets the name and rebuilds the trace category from it. _controlType is set only for
        /// RSGrid; any other control type leaves it unchanged.
        /// </summary>
        public void SetIdentity(string name, ControlType controlType)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceCategory = String.Format("Multiline({0})", name);
                _traceParameters = String.Format("SetIdentity(name={0}, ControlType={1})", name, controlType);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _controlName = name;
                if (controlType == ControlType.RSGrid)
                {
                    _controlType = "RSGrid";
                }
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Writes the value into row 1.
        /// </summary>
        public void SetControlValue(string viewName, string value)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetControlValue(viewName={0}, value={1})", viewName, value);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                SetControlValue(viewName, value, 1);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Writes one cell. Instance 0 is resolved from CCT_CURRENTROW, then from POST_CURRENTROW
        /// (any failure counts as 0), then from the visible start. Writing to "modeflag" goes to
        /// SetRowStatus. An instance equal to count+1 appends a row, and a higher one throws. For
        /// example, with 5 rows, instance 6 appends row 6 and instance 7 throws.
        /// </summary>
        public void SetControlValue(string viewName, string value, long instance)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetControlValue(viewName={0}, value={1}, instance={2})", viewName, value, instance);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                if (instance == 0)
                {
                    // Convert.ToInt64 turns a null context value into 0, so a cleared current row
                    // falls through to the next fallback.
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
                if (viewName == "modeflag")
                {
                    SetRowStatus(instance, value);
                    return;
                }

                if ((GetNumInstances() + 1) == instance)
                {
                    _dataModel.AddNewInstance(instance);
                }
                else if (GetNumInstances() < instance)
                {
                    throw new Exception(" Invalid Instance value ");
                }

                // The data model is addressed by 0-based index, so instance 1 is index 0.
                _dataModel.SetViewData(instance - 1, viewName, value);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Reads the value from row 1.
        /// </summary>
        public string GetControlValue(string viewName)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetControlValue(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                return GetControlValue(viewName, 1);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Reads one cell. Instance 0 is resolved from CCT_CURRENTROW, then from POST_CURRENTROW,
        /// then from the selection. An instance that is still 0, or one beyond the row count, gives
        /// an empty string rather than an error.
        /// </summary>
        public string GetControlValue(string viewName, long instance)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetControlValue(viewName={0}, instance={1})", viewName, instance);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);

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
                        // The loop keeps only the last answer, so the value comes from
                        // GetNthSelectedRow for the highest selection position. For example, two
                        // selected rows give the row returned for position 2.
                        for (long _ctr = 1; _ctr <= GetNumSelectedRows(); _ctr++)
                        {
                            instance = GetNthSelectedRow(_ctr);
                        }
                    }
                }
                if (instance == 0)
                    return string.Empty;
                if (instance > GetNumInstances())
                    return string.Empty;
                return _dataModel.GetViewData(instance - 1, viewName);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, ex.Message), ex);
            }
        }

        /// <summary>
        /// The order matters: row data, then deleted rows and the delete-walk counter, then the
        /// snapshot, filter texts, default texts and paging. Column definitions are kept.
        /// </summary>
        public void Clear()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("Clear()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _dataModel.ClearData();
                RemoveDeletedRows();
                ClearLocalData();
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Clears rows and local state through Clear, then calls the data model's ClearAll.
        /// </summary>
        public void ClearAll()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("ClearAll()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                Clear();
                _dataModel.ClearAll();
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Counts the live rows in the data model. While a filter is active this is only the
        /// matching rows, not the snapshot size.
        /// </summary>
        public long GetNumInstances()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetNumInstances()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                return _dataModel.GetNoOfInstances();
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }
        /// <summary>
        /// Returns the name set by SetIdentity, or null if it has not been called.
        /// </summary>
        public string GetControlName()
        {
            return _controlName;
        }
        #endregion
        #region +IGridControl members (ListItems)

        /// <summary>
        /// Stores a list entry for a combobox column. The instance is passed through unchanged, and
        /// the loops in this class read entries from 1 to GetNumberOfListItems.
        /// </summary>
        public void AddListItem(string viewName, long instance, string value)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("AddListItem(viewName={0}, instance={1}, value={2})", viewName, instance, value);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _dataModel.SetListData(viewName, instance, value);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }
        /// <summary>
        /// Returns the list entry at the given 1-based position for the view.
        /// </summary>
        public string GetListItemValue(string viewName, long instance)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetListItemValue(viewName={0}, instance={1})", viewName, instance);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                return _dataModel.GetListData(viewName, instance);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Returns the number of list entries for the view, which is used as the upper bound of the
        /// list loops in export and in the list search.
        /// </summary>
        public long GetNumberOfListItems(string viewName)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetListItemValue(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                return _dataModel.GetNumberOfListData(viewName);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        public void SynchronizeViews(string sRefViewName)
        {
        }

        /// <summary>
        /// Marks syncViewName as synchronized with sourceViewName. The list search then requires
        /// that a synchronized view's list entry matches the current row's value in that view.
        /// </summary>
        public void SetSynchronizeView(string sourceViewName, string syncViewName)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetSynchronizeView(sourceViewName={0}, syncViewName={1})", sourceViewName, syncViewName);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _dataModel.SetSynchronizeView(sourceViewName, syncViewName);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Converts viewType by enum name, case-sensitively, before storing the column attributes.
        /// An empty or null type becomes ViewType.none, and an unknown name makes Enum.Parse throw.
        /// </summary>
        public void SetColumnProperties(string viewName, string viewType, string linkedView)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetColumnProperties(viewName={0}, viewType={1}, linkedView={2})", viewName, viewType, linkedView);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);

                ViewType _ViewType = ViewType.none;
                if (!String.IsNullOrEmpty(viewType))
                {
                    _ViewType = (ViewType)Enum.Parse(typeof(ViewType), viewType);
                }
                SetViewAttributes(viewName, _ViewType, linkedView);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Stores the column type and the linked view name in the data model. The linked view name
        /// is later read back as LinkedVisibleViewName by the combobox handling.
        /// </summary>
        public void SetViewAttributes(string viewName, ViewType viewType, string linkedView)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetViewAttributes(viewName={0}, viewType={1}, linkedView={2})", viewName, viewType.ToString(), linkedView);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);

                _dataModel.SetViewAttributes(viewName, viewType, linkedView);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Stores a column-level property for the given view in the data model.
        /// </summary>
        public void SetColumnProperty(PropertySetter setter, PropertyNames propertyName, string value, string viewName)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetColumnProperty(setterType={0}, propertyName={1}, value={2}, viewName={3})", setter, propertyName, value, viewName);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _dataModel.SetColumnProperty(setter, propertyName, value, viewName);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Stores a row-level property, converting the 1-based instance to the data model's 0-based
        /// index.
        /// </summary>
        public void SetRowProperty(PropertySetter setter, PropertyNames propertyName, string value, long instance)

        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetRowProperty(setterType={0}, propertyName={1}, value={2}, instance={3})", setter, propertyName, value, instance.ToString());
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _dataModel.SetRowProperty(setter, propertyName, value, instance - 1);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Stores a cell-level property, converting the 1-based instance to a 0-based index.
        /// </summary>
        public void SetCellProperty(PropertySetter setter, PropertyNames propertyName, string value, string viewName, long instance)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetColumnProperty(setterType={0}, propertyName={1}, value={2}, viewName={3}, instance={4})", setter, propertyName, value, viewName, instance.ToString());
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _dataModel.SetCellProperty(setter, propertyName, value, viewName, instance - 1);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }
        #endregion
        #region IGridControl Members (RowSelection)

        /// <summary>
        /// Selects or deselects a 1-based row in the data model. While a filter is active, it also
        /// updates the snapshot entry the row points to, so selections survive when the filter is
        /// cleared.
        /// </summary>
        public void SelectRow(long instance, bool selected)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SelectRow(instance={0}, selected={1})", instance, selected);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _dataModel.SelectRow(instance - 1, selected);

                // While a filter is active, the row is also selected in the snapshot at its 1-based ImageIndex.
                if ((_rowImgInstance.Count > 0) && (_dataModel.GetCellViewData(instance - 1, "ImageIndex") != null) && !string.IsNullOrEmpty(_dataModel.GetCellViewData(instance - 1, "ImageIndex").Value))
                    _rowImgInstance[Convert.ToInt32(_dataModel.GetCellViewData(instance - 1, "ImageIndex").Value) - 1].RowSelected = selected;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Reports whether a 1-based row is selected, based on the data model's 0-based selection.
        /// </summary>
        public bool IsRowSelected(long instance)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("IsRowSelected(instance={0})", instance);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                return _dataModel.IsRowSelected(instance - 1);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Deletes every selected row, clears any selections left over (including those in the
        /// snapshot), and returns to the first page if the page start is now beyond the last row.
        /// </summary>
        public void DeleteSelectedRows()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("DeleteSelectedRows()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                // The loop always asks again for the first selected row and stops when that is 0
                // or less. This relies on each DeleteARow call taking that row out of the
                // selection; otherwise the same row would come back again.
                for (long _rowNo = GetNthSelectedRow(1); _rowNo > 0; _rowNo = GetNthSelectedRow(1))
                {
                    DeleteARow(_rowNo);
                }

                _dataModel.ClearRowSelection();
                foreach (RowInstanceData _rowInstance in _rowImgInstance)
                {
                    _rowInstance.RowSelected = false;
                }
                // With 10 rows per page, deleting down to 8 rows while the page starts at 11 moves
                // both the page start and the visible start back to 1.
                if (this.GetNumInstances() < _curPageIndex)
                {
                    _curPageIndex = 1;
                    _visibleSetStartIndex = 1;
                }
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }
        /// <summary>
        /// Goes through SelectRow one row at a time, so the filter snapshot's selection flags are
        /// kept in step as well.
        /// </summary>
        public void SelectAll(bool select)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SelectAll(select={0})", select);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                long _numInstances = this.GetNumInstances();
                if (select)
                {
                    for (long _loop = 1; _loop <= _numInstances; _loop++)
                        this.SelectRow(_loop, true);
                }
                else
                {
                    for (long _loop = 1; _loop <= _numInstances; _loop++)
                        this.SelectRow(_loop, false);
                }
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Returns the mode flag of a 1-based row.
        /// </summary>
        public string GetRowStatus(long instance)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetRowStatus(instance={0})", instance);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                return _dataModel.GetModeFlag(instance - 1);

            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Sets a row's mode flag. For the row at count+1, the row is appended and keeps "S", "U"
        /// or "D", while any other status becomes "I". For an existing row the status is not
        /// stored: the flag becomes "I" if it was "I", empty or null, and "U" otherwise, so an "S"
        /// row becomes "U" whatever status is given. Status "X", "Y" or "Z" also selects the row.
        /// </summary>
        public void SetRowStatus(long instance, string status)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetRowStatus(instance={0}, status{1})", instance, status);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                string _modeFlag = status;
                if ((GetNumInstances() + 1) == instance)
                {
                    _dataModel.AddNewInstance(instance);
                    if (status != "S" && status != "U")
                    {
                        _modeFlag = "I";
                    }
                    _modeFlag = ((status == "D") ? "D" : _modeFlag);
                }
                else if (this.GetNumInstances() < instance)
                {
                    throw new Exception(" Invalid Instance value ");
                }
                else
                {
                    // These are the selected forms of "I", "U" and "S" produced by
                    // GetControlValueEx; receiving one of them selects the row again.
                    if (status == "X" || status == "Y" || status == "Z")
                    {
                        SelectRow(instance, true);
                    }
                    if (_dataModel.GetModeFlag(instance - 1) == "I" || _dataModel.GetModeFlag(instance - 1) == string.Empty || _dataModel.GetModeFlag(instance - 1) == null)
                    {
                        _modeFlag = "I";
                    }
                    else
                    {
                        _modeFlag = "U";
                    }
                }
                _dataModel.SetModeFlag(instance - 1, _modeFlag);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }
        /// <summary>
        /// Clears the data model's selection only; selection flags in the filter snapshot are left
        /// as they are.
        /// </summary>
        public void ClearSelectedRows()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("ClearSelectedRows()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _dataModel.ClearRowSelection();
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }
        /// <summary>
        /// Returns the number of selected rows in the data model.
        /// </summary>
        public long GetNumSelectedRows()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetNumSelectedRows()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                return _dataModel.GetNumSelectedRows();
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Returns the selected row at a 1-based selection position, which the data model reads at
        /// position selectionIndex - 1.
        /// </summary>
        public long GetNthSelectedRow(long selectionIndex)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetNthSelectedRow(selectionIndex={0})", selectionIndex);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                return _dataModel.GetNthSelectedRow(selectionIndex - 1);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }
        #endregion
        #region IGridControl Members (DeletedRows)

        /// <summary>
        /// Empties the deleted list and resets the walk counter, so the next export and
        /// GetControlValueEx walk see no deleted rows.
        /// </summary>
        public void RemoveDeletedRows()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("RemoveDeletedRows()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _dataModel.ClearDeletedInstances();
                this._deleteCount = 0;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Returns the number of recorded deleted rows. GetControlValueEx treats instances up to
        /// this number as deleted rows.
        /// </summary>
        public long GetNumDeletedInst()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetNumDeletedInst()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                return _dataModel.GetNumDeletedInst();
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Prepares for a walk with GetControlValueEx by resetting both delete counters. It returns
        /// the number of instances to walk: live plus deleted rows, read from the snapshot while a
        /// filter is active.
        /// </summary>
        public long GetNumInstancesEx()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetNumInstancesEx()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                this._deleteCount = 0;
                this._curDeleteInst = 0;
                return GetActNumInstancesEx();
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Deletes a 1-based row. A row beyond the count is only deselected. A row that is not
        /// newly inserted ("I") is flagged "D" and recorded as deleted, while an inserted row just
        /// disappears. While a filter is active, the matching snapshot entry is removed and later
        /// ImageIndex values are shifted down.
        /// </summary>
        public void DeleteARow(long instance)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("DeleteARow(instance={0})", instance);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                if (instance > _dataModel.GetNoOfInstances())
                {
                    CheckSelectedRows(instance);
                    return;
                }
                else if (_dataModel.GetModeFlag(instance - 1) != "I")
                {
                    _dataModel.SetModeFlag(instance - 1, "D");
                    _dataModel.AddDeletedInstance(instance - 1);
                }

                // While a filter is active, the row also leaves the snapshot at its 1-based ImageIndex.
                if ((_rowImgInstance.Count > 0) && !string.IsNullOrEmpty(_dataModel.GetCellViewData(instance - 1, "ImageIndex").Value))
                {
                    _rowImgInstance.RemoveAt(Convert.ToInt32(_dataModel.GetCellViewData(instance - 1, "ImageIndex").Value) - 1);
                }

                int rowCount = Convert.ToInt32(_dataModel.GetNoOfInstances());
                // Decrements the ImageIndex of the deleted row and of every row after it, so they
                // keep pointing at the right snapshot entries once one entry has been removed. For
                // example, if deleting row 3 removes snapshot entry 5, rows 4 and 5 holding 6 and
                // 7 end up holding 5 and 6.
                for (int i = (int)(instance - 1); i <= rowCount - 1; i++)
                {
                    if (_dataModel.GetCellViewData(i, "ImageIndex") != null && !string.IsNullOrEmpty(_dataModel.GetCellViewData(i, "ImageIndex").Value))
                    {
                        _dataModel.GetCellViewData(i, "ImageIndex").Value = (Convert.ToInt32(_dataModel.GetCellViewData(i, "ImageIndex").Value) - 1).ToString();
                    }
                }

                // The row is removed from the data model only after its ImageIndex has been used
                // above.
                _dataModel.DeleteSelectedInstance(instance - 1);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Reads at instance 0, which GetControlValueEx resolves from CCT_CURRENTROW.
        /// </summary>
        public string GetControlValueEx(string viewName)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetControlValueEx(viewName={0})", viewName);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                return GetControlValueEx(viewName, 0);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }
        /// <summary>
        /// Reads an instance of the combined walk, deleted rows first and then live rows. Instances
        /// up to the deleted count read the deleted list; later ones subtract _deleteCount to reach
        /// the live rows. For example, with 2 deleted rows, reading instances 1 and 2 raises
        /// _deleteCount to 2, so instance 3 reads live row 1. The walk must start after
        /// GetNumInstancesEx and visit the deleted instances in order.
        /// </summary>
        public string GetControlValueEx(string viewName, long instance)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetControlValueEx(viewName={0}, instance{1})", viewName, instance);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                if (instance == 0)
                {
                    instance = Convert.ToInt64(GetContextValue("CCT_CURRENTROW"));
                }

                if (instance <= _dataModel.GetNumDeletedInst())
                {
                    if (_curDeleteInst != instance)
                    {
                        // Counted once per distinct deleted instance, however many of its views
                        // are read.
                        ++_deleteCount;
                        _curDeleteInst = instance;
                    }
                    return _dataModel.GetDelInstViewData(instance - 1, viewName);
                }
                else
                {
                    string _modeFlag;
                    // The mode flag of a live row is reported in its selected form when the row is
                    // selected: "I" becomes "X", "U" becomes "Y" and "S" becomes "Z". Reading past
                    // the last live row gives an empty string.
                    if (viewName == "modeflag")
                    {
                        if (instance - _deleteCount > GetActNumInstances())
                        {
                            return string.Empty;
                        }
                        // GetActModeFlag takes a 0-based index, while IsActRowSelected just below
                        // takes the 1-based instance.
                        _modeFlag = GetActModeFlag(instance - _deleteCount - 1);
                        if (IsActRowSelected(instance - _deleteCount))
                        {
                            if (_modeFlag == "I")
                            {
                                _modeFlag = "X";
                            }
                            else if (_modeFlag == "U")
                            {
                                _modeFlag = "Y";
                            }
                            else if (_modeFlag == "S")
                            {
                                _modeFlag = "Z";
                            }
                        }
                        return _modeFlag;
                    }
                    else
                    {
                        if (instance - _deleteCount <= GetActNumInstances())
                        {
                            return GetActViewData(instance - _deleteCount - 1, viewName);
                        }
                    }
                    // Other views past the last live row return null rather than an empty string.
                    return null;
                }
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }
        #endregion
        #region +IGrdControl members (pageRowCount, paging, search, filter etc.)

        /// <summary>
        /// Stores the count that SearchData uses for positioning; the page size used for rendering
        /// is set by SetPageRowCount.
        /// </summary>
        public void SetVisibleRowCount(long rowCount)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetVisibleRowCount(rowCount={0})", rowCount);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _pageRowCount = rowCount;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Moves the current row down by one and makes it the only selected row. At the last row
        /// nothing changes. Both current-row keys are stored as strings.
        /// </summary>
        public void MoveNextRow()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("MoveNextRow()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                long _nextRow = Convert.ToInt64(_dataModel.ContextData["CCT_CURRENTROW"]) + 1;

                if (_nextRow <= GetNumInstances())
                {
                    _dataModel.ContextData["CCT_CURRENTROW"] = _nextRow.ToString();
                    _dataModel.ContextData["HLP_CURRENTROW"] = _nextRow.ToString();
                    _dataModel.ClearRowSelection();
                    SelectRow(_nextRow, true);
                }
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Moves the current row up by one and makes it the only selected row. Row 1 is the limit.
        /// </summary>
        public void MovePrevRow()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("MovePrevRow()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                long _nextRow = Convert.ToInt64(_dataModel.ContextData["CCT_CURRENTROW"]) - 1;

                if (_nextRow > 0)
                {
                    _dataModel.ContextData["CCT_CURRENTROW"] = _nextRow.ToString();
                    _dataModel.ContextData["HLP_CURRENTROW"] = _nextRow.ToString();
                    _dataModel.ClearRowSelection();
                    SelectRow(_nextRow, true);
                }
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Sets both current-row keys to "1" and makes row 1 the only selected row, without
        /// checking the row count.
        /// </summary>
        public void MoveFirstRow()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("MoveFirstRow()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _dataModel.ContextData["CCT_CURRENTROW"] = "1";
                _dataModel.ContextData["HLP_CURRENTROW"] = "1";
                _dataModel.ClearRowSelection();
                this.SelectRow(1, true);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Sets the current row to the row count and makes that row the only selected one.
        /// </summary>
        public void MoveLastRow()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("MoveLastRow()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                string lastRow = GetNumInstances().ToString();

                _dataModel.ContextData["CCT_CURRENTROW"] = lastRow;
                _dataModel.ContextData["HLP_CURRENTROW"] = lastRow;
                _dataModel.ClearRowSelection();
                this.SelectRow(GetNumInstances(), true);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Moves the page start so that the row sits in the middle of the page where possible. With
        /// 10 rows per page and 50 rows: row 3 gives a page start of 1; row 20 gives 15; row 48
        /// first gives 43, but 43+9 passes 50, so the start becomes 43 - (48+5-50-1) = 41 and the
        /// page shows rows 41 to 50.
        /// </summary>
        public void MoveToRow(long rowIndex)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("MoveToRow(rowIndex={0})", rowIndex);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                long _halfOfVisibleRows = _noOfVisibleRows / 2;
                long pageIndex = rowIndex - _halfOfVisibleRows;

                if (pageIndex < 1)
                {
                    _curPageIndex = 1;
                }
                else if ((1 <= pageIndex) && ((pageIndex + _noOfVisibleRows - 1) <= GetNumInstances()))
                {
                    _curPageIndex = pageIndex;
                }
                else if ((pageIndex + _noOfVisibleRows - 1) > GetNumInstances())
                {
                    _curPageIndex = pageIndex - (rowIndex + _halfOfVisibleRows - GetNumInstances() - 1);
                }

            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Copies each selected row to the end of the grid. The "modeflag" call creates the row as
        /// "I", then every view's value is copied from the 0-based selected index. With cut, the
        /// originals are deleted afterwards through DeleteSelectedRows.
        /// </summary>
        public void AppendSelectedRows(bool cut)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("AppendSelectedRows(cut={0})", cut);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                long _lastIndex = GetNumInstances();
                IEnumerable<long> _selectedRowIndices = _dataModel.GetSelectedRowIndices();

                foreach (long _rowIndex in _selectedRowIndices)
                {
                    _lastIndex = _lastIndex + 1;
                    this.SetControlValue("modeflag", string.Empty, _lastIndex);

                    foreach (string viewName in _dataModel.Views.Keys)
                    {
                        SetControlValue(viewName, _dataModel.GetViewData(_rowIndex, viewName), _lastIndex);
                    }
                    // While a filter is active, each copy is also added to the snapshot through
                    // InsertRowsInImageGridData.
                    if (_rowImgInstance.Count > 0)
                    {
                        InsertRowsInImageGridData();
                    }
                }
                if (cut)
                {
                    DeleteSelectedRows();
                }
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        public void SortSelectedRowIndex()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SortSelectedRowIndex()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Scales both the page size and the search row count by the factor. For example, 10 rows
        /// per page with a factor of 3 gives 30. Calling it again multiplies once more.
        /// </summary>
        public void ReFactorMLVisibleRowsCount(long NoOfVisibleRowsCount)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("ReFactorMLVisibleRowsCount(NoOfVisibleRowsCount={0})", NoOfVisibleRowsCount);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _noOfVisibleRows = _noOfVisibleRows * NoOfVisibleRowsCount;
                _pageRowCount = _pageRowCount * NoOfVisibleRowsCount;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Sets the page size used by rendering, paging and MoveToRow.
        /// </summary>
        public void SetPageRowCount(long rowCount)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetPageRowCount(rowCount={0})", rowCount);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _noOfVisibleRows = rowCount;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Returns the page size set by SetPageRowCount.
        /// </summary>
        public long GetPageRowCount()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetPageRowCount()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                return _noOfVisibleRows;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Returns the page start to row 1.
        /// </summary>
        public void MoveFirstPage()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("MoveFirstPage()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _curPageIndex = 1;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Advances the page start by one page only if rows remain. With 10 per page and 25 rows,
        /// the start goes 1, 11, 21 and then stays at 21.
        /// </summary>
        public void MoveNextPage()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("MoveNextPage()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                long _index = _curPageIndex + this._noOfVisibleRows;
                if (GetNumInstances() >= _index)
                {
                    _curPageIndex = _index;
                }
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Moves the page start back one page while the result stays above 0. With 10 per page the
        /// start goes 21, 11, 1 and then stays at 1.
        /// </summary>
        public void MovePrevPage()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("MovePrevPage()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                long _index = _curPageIndex - this._noOfVisibleRows;
                if (_index > 0)
                {
                    _curPageIndex = _index;
                }
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Moves the page start to the first row of the last page. The exact-multiple case steps
        /// back one page so the page is not empty.
        /// </summary>
        public void MoveLastPage()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("MoveLastPage()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                long _numInstances = GetNumInstances();
                long rem = 0;
                // A zero page size makes the division throw. For example, with 10 per page, 25
                // rows give a last page starting at 21, and 30 rows also give 21; no rows give 1.
                Math.DivRem(_numInstances, this._noOfVisibleRows, out rem);
                if (rem > 0 || _numInstances == 0)
                {
                    _curPageIndex = _numInstances / this._noOfVisibleRows * this._noOfVisibleRows + 1;
                }
                else
                {
                    _curPageIndex = (_numInstances / this._noOfVisibleRows - 1) * this._noOfVisibleRows + 1;
                }

            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Returns the 1-based page start row, not a page number.
        /// </summary>
        public long GetCurrentPageIndex()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetCurrentPageIndex()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                return _curPageIndex;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Rounds the page count up. With 10 per page, 25 rows give 3 pages, 30 rows give 3, and 0
        /// rows give 0. A page size of zero makes the division throw.
        /// </summary>
        public long GetTotalNumberOfPages()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetTotalNumberOfPages()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                long _numInstances = GetNumInstances();
                long rem = 0;
                Math.DivRem(_numInstances, this._noOfVisibleRows, out rem);
                if (rem == 0)
                {
                    return _numInstances / this._noOfVisibleRows;
                }

                return _numInstances / this._noOfVisibleRows + 1;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Writes using an instance relative to the current page. For example, with a page start of
        /// 11, instance 3 writes row 13. Instance 0 does not trigger the current-row fallback here
        /// because it becomes curPage - 1.
        /// </summary>
        public void SetPagedControlValue(string viewName, string value, long instance)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetPagedControlValue(viewName={0}, value={1}, instance={2})", viewName, value, instance);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                SetControlValue(viewName, value, _curPageIndex + instance - 1);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Reads using an instance relative to the current page. With a page start of 11, instance
        /// 1 reads row 11.
        /// </summary>
        public string GetPagedControlValue(string viewName, long instance)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetPagedControlValue(viewName={0}, instance={1})", viewName, instance);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                return GetControlValue(viewName, _curPageIndex + instance - 1);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Moves the page start just past the last full page. With 10 per page, 30 rows give 31, an
        /// empty page, while 25 rows give 21.
        /// </summary>
        public void MoveBeyondLastPage()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("MoveBeyondLastPage()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _curPageIndex = this.GetNumInstances() / _noOfVisibleRows * _noOfVisibleRows + 1;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Looks for the filter text, ignoring case, in the formatted values of visible columns,
        /// starting one page after the current page start and wrapping around once. viewName "0"
        /// searches all visible columns; otherwise only that column is searched, and a hidden
        /// column gives false. A null or empty filter matches the first row whose formatted value
        /// is not null.
        /// </summary>
        public bool SearchData(string searchFilter, string viewName, out long resultantRow)
        {
            resultantRow = 0;
            string _traceParameters = String.Empty;
            bool result;
            try
            {
                _traceParameters = String.Format("SearchData(searchFilter={0}, viewName={1}, resultantRow={2})", searchFilter, viewName, resultantRow);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);

                long _startIndex = _curPageIndex + this._noOfVisibleRows;
                long _endIndex = _dataModel.GetNoOfInstances();
                string data;
                if (searchFilter == null)
                {
                    searchFilter = "";
                }

                bool reIterated = false;
                // If the first row after the page lies beyond the last row, the search starts at
                // row 1.
                if (_startIndex > _endIndex)
                {
                    _startIndex = 1;
                }

                if (viewName == "0")
                {
                    for (int _loop = (int)_startIndex; _loop <= _endIndex; _loop++)
                    {
                        foreach (ViewInfo columnInfo in _dataModel.Views.Values)
                        {
                            if (columnInfo.Visible == true)
                            {
                                data = VWDataformat.ApplyUserFormat(_dataModel.GetViewData(_loop - 1, columnInfo.ViewName),
                                    _dataModel.GetDataType(columnInfo.ViewName));
                                if (data != null && data.ToUpper().IndexOf(searchFilter.ToUpper()) != -1)
                                {
                                    // The page is moved as if the match were the last of
                                    // _pageRowCount rows, and the visible start is clamped so a
                                    // full block still fits. For example, with 100 rows and a
                                    // count of 20, a match at 90 gives a visible start of 81 and a
                                    // match at 40 gives 40.
                                    this.MoveToRow(_loop + _pageRowCount - 1);

                                    long updatedVisibleSetStartIndex;
                                    if (_loop > _endIndex - _pageRowCount + 1)
                                    {
                                        updatedVisibleSetStartIndex = _endIndex - _pageRowCount + 1;
                                    }
                                    else
                                    {
                                        updatedVisibleSetStartIndex = _loop;
                                    }
                                    _visibleSetStartIndex = updatedVisibleSetStartIndex;
                                    _dataModel.ContextData["VSCROLL_POS"] = (updatedVisibleSetStartIndex).ToString();
                                    resultantRow = _loop;
                                    result = true;
                                    return result;
                                }
                            }
                        }
                        // Setting the counter to 0 at the last row restarts the loop at row 1
                        // once, so rows before the starting point are searched too, and rows
                        // searched already are searched again.
                        if (_loop == _endIndex && !(reIterated))
                        {
                            _loop = 0;
                            reIterated = true;
                        }
                    }
                }
                else
                {
                    ViewInfo columnInfo = _dataModel.GetViewInfo(viewName);
                    if (columnInfo.Visible == true)
                    {
                        for (int _loop = (int)_startIndex; _loop <= _endIndex; _loop++)
                        {
                            data = VWDataformat.ApplyUserFormat(_dataModel.GetViewData(_loop - 1, columnInfo.ViewName),
                                _dataModel.GetDataType(columnInfo.ViewName));
                            if (data != null)
                            {
                                if (data.ToUpper().IndexOf(searchFilter.ToUpper()) != -1)
                                {
                                    this.MoveToRow(_loop + _pageRowCount - 1);

                                    long updatedVisibleSetStartIndex;
                                    if (_loop > _endIndex - _pageRowCount + 1)
                                    {
                                        updatedVisibleSetStartIndex = _endIndex - _pageRowCount + 1;
                                    }
                                    else
                                    {
                                        updatedVisibleSetStartIndex = _loop;
                                    }
                                    _visibleSetStartIndex = updatedVisibleSetStartIndex;
                                    _dataModel.ContextData["VSCROLL_POS"] = (updatedVisibleSetStartIndex).ToString();
                                    resultantRow = _loop;
                                    result = true;
                                    return result;
                                }
                                if (_loop == _endIndex && !(reIterated))
                                {
                                    _loop = 0;
                                    reIterated = true;
                                }
                            }
                        }
                    }
                }
                // No match leaves the paging and the scroll position as they were.
                resultantRow = 0;
                result = false;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
            return result;
        }
        /// <summary>
        /// Stores the sort column, direction and the column's data type, then lets the data model
        /// sort its rows using this instance's Compare.
        /// </summary>
        public void SortData(string viewName, bool ascending)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SortData(viewName={0}, ascending={1})", viewName, ascending);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _dataModel.GetNumSelectedRows();
                _sortView = viewName;
                _sortAscending = ascending;
                _sortDataType = GetDataType(viewName);
                _dataModel.SortData(this);
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }
        /// <summary>
        /// Stores the task name written as "zt" on the next complete render.
        /// </summary>
        public void SetZoomTask(string zoomTask)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetZoomTask(zoomTask={0})", zoomTask);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _zoomTask = zoomTask;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        #endregion
        #region util
        /// <summary>
        /// Empties the filter snapshot, clears filter and default texts, and resets the delete-walk
        /// counters and paging. Clear calls it after the data model has been cleared.
        /// </summary>
        private void ClearLocalData()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("ClearLocalData()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _rowImgInstance.Clear();
                ClearFilterViewText();
                ClearDefaultText();
                _deleteCount = 0;
                _curDeleteInst = 0;
                _curPageIndex = 1;
                _visibleSetStartIndex = 1;

            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Writes each visible column's default value back into the rows of the current page
        /// window, through SetControlValue with 1-based instances. Rows outside the page keep their
        /// values.
        /// </summary>
        private void ResetControlValue()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("ResetControlValue()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                for (int _rowNo = Convert.ToInt32(_curPageIndex - 1); _rowNo < (_curPageIndex + this._noOfVisibleRows - 1) && _rowNo < this._dataModel.GetNoOfInstances(); _rowNo++)
                {
                    foreach (ViewInfo _columnInfo in _dataModel.Views.Values)
                    {
                        if (_columnInfo.Visible)
                        {
                            SetControlValue(_columnInfo.ViewName, _dataModel.GetDefaultViewData(_rowNo, _columnInfo.ViewName), _rowNo + 1);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Builds the list-search answer for a combobox column as an "ld" element of "r" rows, each
        /// carrying the values of the views named in the ';'-separated listViews. A fixed marker
        /// filter value selects every list entry.
        /// </summary>
        private void SearchData(XmlDocument xmlDomDoc, XmlElement xmlControlElt, string searchCol, string filterValue, string listViews)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SearchData(searchCol={0}, filterValue={1}, listViews={2})", searchCol, filterValue, listViews);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                ViewInfo _tempColumnInfo = _dataModel.GetViewInfo(searchCol);
                XmlElement xmlElt = xmlDomDoc.CreateElement("ld");
                xmlControlElt.SetAttribute("n", _controlName);
                xmlControlElt.SetAttribute("v", "");
                bool searchAll = false;
                if (filterValue == "ä¼ä")
                {
                    searchAll = true;
                }

                XmlElement smpDocElt, modeFlagChildElt1;
                XmlElement smpDocChildElt = null;
                long _record = 0;
                // With no list views, or with no search column or no list data for it, the method
                // returns before the "ld" element has been appended, so the control element
                // carries only its name and an empty value.
                if (listViews == string.Empty)
                {
                    xmlElt.SetAttribute("err", "No data available for the Search Column . You must specify the View Order" + searchCol);
                    return;
                }
                string listData;
                string[] view = listViews.Split(new Char[] { ';' });
                int _numOfListViews = view.Length;
                DateTime _fromDt = DateTime.Now;
                DateTime _toDt = DateTime.Now;

                // For a date column the filter value holds "from;to". DateTime.TryParse sets an
                // unparsable part to DateTime.MinValue.
                if (_tempColumnInfo.DataType == "date")
                {
                    string[] viewData = filterValue.Split(new Char[] { ';' });
                    DateTime.TryParse(viewData[0], out _fromDt);
                    DateTime.TryParse(viewData[1], out _toDt);
                }

                if (searchCol == string.Empty || _tempColumnInfo.ListData == null)
                {
                    xmlElt.SetAttribute("err", "No data available for the Search Column. " + searchCol);
                    return;
                }

                xmlControlElt.AppendChild(xmlElt);

                string listViewName, listInstance, listCellValue;
                long _numListInstance = this.GetNumberOfListItems(_tempColumnInfo.ViewName);
                // List entries are 1-based. An entry is kept only if, for each synchronized view
                // in listViews, its entry at the same position equals the current row's value in
                // that view (instance 0 resolves to the current row). Views that are not
                // synchronized do not filter.
                for (long _instance = 1; _instance <= _numListInstance; _instance++)
                {
                    bool isDataMatched = true;

                    for (int _colSeq = 0; _colSeq < _numOfListViews; _colSeq++)
                    {
                        listViewName = view[_colSeq];
                        listInstance = GetControlValue(listViewName, 0);
                        listCellValue = GetListItemValue(listViewName, _instance);

                        ViewInfo _tempView = _dataModel.GetViewInfo(listViewName);
                        if (_tempView.IsSynchronizeView == true && string.Compare(listCellValue, listInstance) != 0)
                        {
                            isDataMatched = false;
                            break;
                        }
                    }

                    if (isDataMatched)
                    {
                        listData = GetListItemValue(_tempColumnInfo.ViewName, _instance);
                        switch (_tempColumnInfo.DataType)
                        {
                            case "char":
                            default:
                                // Non-date columns match on a case-insensitive prefix. For
                                // example, the filter "ab" matches "ABC" but not "xab", and an
                                // entry shorter than the filter never matches.
                                if (searchAll || (listData.Length >= filterValue.Length && (string.Compare(listData.Substring(0, filterValue.Length), filterValue, true)) == 0))
                                {
                                    smpDocChildElt = xmlDomDoc.CreateElement("r");
                                    xmlElt.AppendChild(smpDocChildElt);
                                    // "no" is a 0-based counter over matched entries, not the list
                                    // position.
                                    smpDocChildElt.SetAttribute("no", _record.ToString());
                                    ++_record;

                                    for (int _seqIndex = 0; _seqIndex < _numOfListViews; _seqIndex++)
                                    {
                                        listData = GetListItemValue(view[_seqIndex], _instance);

                                        modeFlagChildElt1 = xmlDomDoc.CreateElement("vw");
                                        smpDocChildElt.AppendChild(modeFlagChildElt1);
                                        modeFlagChildElt1.SetAttribute("n", view[_seqIndex]);
                                        modeFlagChildElt1.SetAttribute("v", listData);
                                    }
                                }
                                break;

                            case "date":
                                {
                                    DateTime _curDate = DateTime.Now;
                                    DateTime.TryParse(listData, out _curDate);

                                    // Date columns match on an inclusive range. An unparsable list
                                    // value becomes DateTime.MinValue. Here the listed views are
                                    // written as attributes of "r" named after each view, not as
                                    // "vw" children.
                                    if ((_curDate >= _fromDt) && (_curDate <= _toDt))
                                    {
                                        smpDocChildElt = xmlDomDoc.CreateElement("r");
                                        xmlElt.AppendChild(smpDocChildElt);
                                        smpDocChildElt.SetAttribute("no", _record.ToString());

                                        ++_record;

                                        for (int _seqIndex = 0; _seqIndex < _numOfListViews; _seqIndex++)
                                        {
                                            listData = GetListItemValue(view[_seqIndex], _instance);
                                            smpDocChildElt.SetAttribute(view[_seqIndex].ToString(), listData);
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Deselects a 1-based row in the data model. DeleteARow calls it for rows beyond the count
        /// instead of deleting them.
        /// </summary>
        private void CheckSelectedRows(long instance)
        {

            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("CheckSelectedRows(instance={0})", instance);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _dataModel.SelectRow(instance - 1, false);

            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Renders one row. rowNo arrives 0-based and is made 1-based for "rn". Cells are written
        /// for visible views unless the grid is hidden. Taken together, the two checks below
        /// require ColumnRenderable for both modified and complete renders.
        /// </summary>
        private void RenderRowInstance(RenderType renderType, long rowNo, XmlElement smpInstance, XmlDocument ownerDoc, bool isGridHidden = false)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("RenderRowInstance(renderType={0}, rowNo={1})", renderType, rowNo);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                rowNo++;

                smpInstance.SetAttribute("rn", rowNo.ToString());
                if (this.IsRowSelected(rowNo))
                {
                    smpInstance.SetAttribute("sel", "1");
                }
                else
                {
                    smpInstance.SetAttribute("sel", "0");
                }


                _dataModel.AddRowPropertiesToXml(rowNo - 1, smpInstance, renderType);

                foreach (ViewInfo viewInfo in _dataModel.Views.Values)
                {
                    if (viewInfo.Visible && !isGridHidden)
                    {
                        if (renderType == RenderType.renderModified || viewInfo.ColumnRenderable)
                        {
                            if (renderType != RenderType.renderModified || viewInfo.ColumnRenderable)
                            {
                                XmlElement smpViewElt = ownerDoc.CreateElement("vw");
                                smpInstance.AppendChild(smpViewElt);
                                smpViewElt.SetAttribute("n", viewInfo.ViewName);
                                _dataModel.AddCellPropertiesToXml(viewInfo.ViewName, rowNo - 1, smpViewElt, renderType);

                                smpViewElt.SetAttribute("v", _dataModel.GetViewData(rowNo - 1, viewInfo.ViewName));
                            }
                        }
                    }

                }
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Without a filter this is the data model's total count; with one, it is the snapshot size
        /// plus the deleted rows.
        /// </summary>
        private long GetActNumInstancesEx()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetActNumInstancesEx()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);

                if (_rowImgInstance.Count == 0)
                {
                    return _dataModel.GetTotalNoOfInstances();
                }

                return this.GetActNumInstances() + this.GetNumDeletedInst();
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Counts live rows: the data model's rows without a filter, or every snapshot row with
        /// one.
        /// </summary>
        private long GetActNumInstances()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetActNumInstances()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);

                if (_rowImgInstance.Count == 0)
                {
                    return this.GetNumInstances();
                }

                return _rowImgInstance.Count;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Reads a mode flag by 0-based index, from the snapshot while a filter is active. An index
        /// beyond the snapshot throws.
        /// </summary>
        private string GetActModeFlag(long instance)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetActModeFlag(instance={0})", instance);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                if (_rowImgInstance.Count == 0)
                {
                    return _dataModel.GetModeFlag(instance);
                }
                else if (_rowImgInstance.Count > instance)
                {
                    return _rowImgInstance[Convert.ToInt32(instance)].ModeFlag;
                }
                throw new Exception(String.Format("Instance - {0} not found", instance));
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Takes a 1-based instance, unlike its neighbours. Without a filter it asks the data
        /// model; with one it reads the snapshot flag, and an instance beyond the snapshot reports
        /// false.
        /// </summary>
        private bool IsActRowSelected(long instance)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("IsActRowSelected(instance={0})", instance);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters); if (_rowImgInstance.Count == 0)
                {
                    return IsRowSelected(instance);
                }
                else if (_rowImgInstance.Count >= instance)
                {
                    return _rowImgInstance[Convert.ToInt32(instance) - 1].RowSelected;
                }
                return false;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Reads a value by 0-based index, from the snapshot while a filter is active. An empty
        /// snapshot value is filled with the column default and written back through SetActViewData
        /// when the column is a list column without an empty-quote entry, or a checkbox column.
        /// </summary>
        private string GetActViewData(long instance, string viewName)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("GetActViewData(instance={0}, viewName={1})", instance, viewName);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                if (_rowImgInstance.Count == 0)
                {
                    return _dataModel.GetViewData(instance, viewName);
                }
                string _viewData = string.Empty;
                if (!(_rowImgInstance.Count == 0) || (_rowImgInstance.Count > instance))
                {
                    _viewData = _rowImgInstance[Convert.ToInt32(instance)].GetViewValue(viewName);
                    if (string.IsNullOrEmpty(_viewData))
                    {
                        if (_dataModel.GetViewInfo(viewName).ListData != null && _dataModel.GetViewInfo(viewName).ListData.Count > 0 && !_dataModel.GetViewInfo(viewName).IsEmptyQuotePresent || _dataModel.GetViewInfo(viewName).ColumnType == ViewType.checkbox)
                        {
                            _viewData = _dataModel.GetDefaultViewData(instance, viewName);
                            SetActViewData(instance, viewName, _viewData);
                        }
                    }
                }
                return _viewData;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Writes a value into a snapshot row by 0-based index. For list columns, the value is
        /// matched against the list: exactly first, then ignoring case or surrounding spaces, and
        /// otherwise replaced by the column default. The 1-based list position found is then used
        /// to set the linked visible view and every view linked to it to their own entries at that
        /// position.
        /// </summary>
        private void SetActViewData(long instance, string viewName, string value)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetActViewData(instance={0}, viewName={1}, value={2})", instance, viewName, value);
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                if (_rowImgInstance.Count == 0)
                {
                    _dataModel.SetViewData(instance, viewName, value);
                }
                _rowImgInstance[Convert.ToInt32(instance)].SetViewValue(viewName, value);
                if (_dataModel.GetViewInfo(viewName).ListData != null && _dataModel.GetViewInfo(viewName).ListData.Count > 0)
                {
                    int _listItemIndex = _dataModel.GetViewInfo(viewName).ListData.FindIndex(ld => String.CompareOrdinal(ld.Value, value) == 0);
                    if (_listItemIndex == -1)
                    {
                        // A loose match stores the list's own spelling. For example, with the list
                        // "A", "B", "C", the value "b " matches at index 1, so list item 2, "B",
                        // is stored and linked views get their item 2.
                        _listItemIndex = _dataModel.GetViewInfo(viewName).ListData.FindIndex(ld => String.CompareOrdinal(ld.Value.ToUpperInvariant(), value.ToUpperInvariant()) == 0 || String.CompareOrdinal(ld.Value.Trim(), value.Trim()) == 0 || String.CompareOrdinal(ld.Value.ToUpperInvariant().Trim(), value.ToUpperInvariant().Trim()) == 0);
                        if (_listItemIndex == -1)
                        {
                            _rowImgInstance[Convert.ToInt32(instance)].SetViewValue(viewName, _dataModel.GetDefaultViewData(instance, viewName));
                            _listItemIndex = _dataModel.GetViewInfo(viewName).ListData.FindIndex(ld => String.CompareOrdinal(ld.Value, _dataModel.GetDefaultViewData(instance, viewName)) == 0);
                        }
                        else
                        {
                            _rowImgInstance[Convert.ToInt32(instance)].SetViewValue(viewName, _dataModel.GetListData(viewName, (_listItemIndex + 1)));
                        }
                    }

                    // FindIndex is 0-based, while GetListData takes 1-based positions.
                    _listItemIndex++;//The index must not point to -ve position
                    String visibleViewName = viewName;
                    // For a hidden view, the linked visible view gets its own entry at the same
                    // position and becomes the anchor for the loop below.
                    if (_dataModel.GetViewInfo(viewName).Visible == false)
                    {
                        visibleViewName = _dataModel.GetViewInfo(viewName).LinkedVisibleViewName;
                        if (!String.IsNullOrEmpty(visibleViewName) && _dataModel.GetViewInfo(visibleViewName).ListData != null && _dataModel.GetViewInfo(visibleViewName).ListData.Count > 0)
                        {
                            _rowImgInstance[Convert.ToInt32(instance)].SetViewValue(visibleViewName, _dataModel.GetListData(visibleViewName, _listItemIndex));

                        }
                    }

                    if (!String.IsNullOrEmpty(visibleViewName))
                    {
                        foreach (ViewInfo view in _dataModel.Views.Values.Where(view => view.LinkedVisibleViewName == visibleViewName))
                        {
                            if (view.ListData != null && view.ListData.Count > 0)
                            {
                                _rowImgInstance[Convert.ToInt32(instance)].SetViewValue(view.ViewName, _dataModel.GetListData(view.ViewName, _listItemIndex));
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Orders two rows by the stored sort column and data type, reversing the order when
        /// sorting descending. SortData must have run first, because the data type is lowercased
        /// here and is null until then. Numeric and integer values are trimmed; an empty value
        /// becomes MinValue and sorts first when ascending, while text that cannot be parsed
        /// becomes 0. For example, "", "abc" and "5" sort as MinValue, 0 and 5.
        /// </summary>
        public int Compare(RowInstanceData gridData, RowInstanceData instanceData)
        {
            string _traceParameters = String.Empty;
            int _retVal;
            try
            {
                _traceParameters = String.Format("Compare()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _sortDataType = _sortDataType.ToLower();
                string val1 = _dataModel.GetViewData(gridData, _sortView).Trim();
                string val2 = _dataModel.GetViewData(instanceData, _sortView).Trim();

                if (_sortDataType == "numeric")
                {
                    Decimal _intval1 = Decimal.MinValue;
                    Decimal _intval2 = Decimal.MinValue;
                    Decimal.TryParse(val1 == "" ? Decimal.MinValue.ToString() : val1, out _intval1);
                    Decimal.TryParse(val2 == "" ? Decimal.MinValue.ToString() : val2, out _intval2);
                    _retVal = _sortAscending ? _intval1.CompareTo(_intval2) : _intval2.CompareTo(_intval1);
                }
                else if (_sortDataType == "integer")
                {
                    int _intval1 = int.MinValue;
                    int _intval2 = int.MinValue;
                    int.TryParse(val1 == "" ? int.MinValue.ToString() : val1, out _intval1);
                    int.TryParse(val2 == "" ? int.MinValue.ToString() : val2, out _intval2);
                    _retVal = _sortAscending ? _intval1.CompareTo(_intval2) : _intval2.CompareTo(_intval1);
                }
                else if (_sortDataType == "date" || _sortDataType == "time" || _sortDataType == "date-time")
                {
                    // Date values are parsed untrimmed, and an unparsable value becomes
                    // DateTime.MinValue, so it sorts first when ascending.
                    DateTime _dt1;
                    DateTime.TryParse(_dataModel.GetViewData(gridData, _sortView), out _dt1);
                    DateTime _dt2;
                    DateTime.TryParse(_dataModel.GetViewData(instanceData, _sortView), out _dt2);
                    _retVal = _sortAscending ? DateTime.Compare(_dt1, _dt2) : DateTime.Compare(_dt2, _dt1);
                }
                else
                {
                    // Other types use culture-sensitive string.Compare on the untrimmed values.
                    if (_sortAscending)
                    {
                        _retVal = string.Compare(_dataModel.GetViewData(gridData, _sortView), _dataModel.GetViewData(instanceData, _sortView));
                    }
                    else
                    {
                        _retVal = string.Compare(_dataModel.GetViewData(instanceData, _sortView), _dataModel.GetViewData(gridData, _sortView));
                    }
                }
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
            return _retVal;
        }

        /// <summary>
        /// Applies the filters listed under "fid". Any earlier snapshot is first merged back, then
        /// a fresh snapshot is taken and the data model is emptied, and paging returns to row 1.
        /// Each snapshot row that passes every non-empty filter is added back to the data model,
        /// with ImageIndex set to its 1-based snapshot position. If nothing matches, the data model
        /// stays empty while the snapshot keeps every row.
        /// </summary>
        public void SetAndApplyFilterData(XmlNode xmlFilterData)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetAndApplyFilterData()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                string _defValue = string.Empty;
                bool _boolCond = false;
                string _listValue = string.Empty;
                int _filterCount = xmlFilterData.SelectSingleNode("fid").ChildNodes.Count;
                string[] _viewName = new string[_filterCount];
                string[] _viewValue = new string[_filterCount];

                XmlElement _filterViewElt;
                string[] _filterCond = new string[_filterCount];
                int _imgIndex = 0;

                // The order matters: restoring first means the new snapshot holds every row, not
                // just the rows of the previous filter.
                this.UpdateGridDataWithImageData();
                this.CreateImageGrid();
                _curPageIndex = 1;
                _visibleSetStartIndex = 1;
                _dataModel.ContextData["VSCROLL_POS"] = (1).ToString();

                for (int _seqIndex = 0; _seqIndex < _filterCount; _seqIndex++)
                {
                    _filterViewElt = (XmlElement)(xmlFilterData.SelectSingleNode("fid").ChildNodes[_seqIndex]);
                    _viewName[_seqIndex] = _filterViewElt.GetAttribute("n");
                    _viewValue[_seqIndex] = _filterViewElt.GetAttribute("v");
                    _filterCond[_seqIndex] = _filterViewElt.GetAttribute("fcnd");
                    // The filter value and condition are stored on each view, so
                    // CreateDefaultAndFilterResponse can send them back to the client.
                    _dataModel.GetViewInfo(_viewName[_seqIndex]).FilterValue = _viewValue[_seqIndex];
                    _dataModel.GetViewInfo(_viewName[_seqIndex]).FilterCondition = _filterCond[_seqIndex];
                }

                for (int _instIndex = 0; _instIndex < _rowImgInstance.Count; _instIndex++)
                {
                    _boolCond = true;
                    for (int _loop = 0; _loop < _filterCount; _loop++)
                    {
                        // An empty filter value places no condition on that column.
                        if (_viewValue[_loop] != string.Empty)
                        {
                            // A combobox cell with no data is compared as its effective value:
                            // empty when the list holds an empty-quote entry, otherwise the
                            // "CCT_DEFAULT_VALUE_" context default, otherwise the first list
                            // entry.
                            if (_dataModel.GetViewInfo(_viewName[_loop]).ColumnType == ViewType.combobox && _dataModel.GetViewInfo(_viewName[_loop]).ListData != null
                                            && _rowImgInstance[_instIndex].GetCellViewData(_viewName[_loop]) == null)
                            {
                                if (_dataModel.GetViewInfo(_viewName[_loop]).IsEmptyQuotePresent)
                                {
                                    _listValue = string.Empty;
                                }
                                else if ((String)_dataModel.ContextData["CCT_DEFAULT_VALUE_" + _viewName[_loop]] != string.Empty && (String)_dataModel.ContextData["CCT_DEFAULT_VALUE_" + _viewName[_loop]] != null)
                                {
                                    _listValue = (String)_dataModel.ContextData["CCT_DEFAULT_VALUE_" + _viewName[_loop]];
                                }
                                else if ((String)_dataModel.ContextData["CCT_DEFAULT_VALUE_" + _viewName[_loop]] == string.Empty || (String)_dataModel.ContextData["CCT_DEFAULT_VALUE_" + _viewName[_loop]] == null)
                                {
                                    if ((_dataModel.GetViewInfo(_viewName[_loop]).ListData.Count > 0))
                                        _listValue = _dataModel.GetViewInfo(_viewName[_loop]).ListData[0].Value;
                                }
                            }
                            else if (_dataModel.GetViewInfo(_viewName[_loop]).ColumnType == ViewType.checkbox && _rowImgInstance[_instIndex].GetViewValue(_viewName[_loop]) == string.Empty)
                            {
                                if (!string.IsNullOrEmpty((String)_dataModel.ContextData["CCT_DEFAULT_VALUE_" + _viewName[_loop]]))
                                {
                                    _listValue = (String)_dataModel.ContextData["CCT_DEFAULT_VALUE_" + _viewName[_loop]];
                                }
                                else
                                {
                                    _listValue = (String)_dataModel.ContextData["CCT_OFF_STATE_VALUE_" + _viewName[_loop]];
                                }
                            }

                            if (_listValue != string.Empty)
                            {
                                _defValue = _listValue;
                                _listValue = string.Empty;
                            }
                            else
                            {
                                _defValue = _rowImgInstance[_instIndex].GetViewValue(_viewName[_loop]);
                            }
                            // "eq" needs a case-insensitive equal value; any other condition needs
                            // a case-insensitive substring. For example, the filter "ab" passes
                            // "xABy" with a substring condition but fails with "eq".
                            if (_filterCond[_loop] == "eq")
                            {
                                if (_defValue.ToUpper() == _viewValue[_loop].ToUpper())
                                {
                                    _boolCond = true;
                                    continue;
                                }

                                _boolCond = false;
                                break;
                            }

                            if (_defValue.ToUpper().IndexOf(_viewValue[_loop].ToUpper()) != -1)
                            {
                                _boolCond = true;
                            }
                            else
                            {
                                _boolCond = false;
                                break;
                            }
                        }
                    }
                    // A row that the data model already contains is not added a second time.
                    if (_boolCond && !_dataModel.Contains(_rowImgInstance[_instIndex]))
                    {
                        _imgIndex = (int)_dataModel.GetNoOfInstances();
                        _dataModel.AddNewInstance(_rowImgInstance[_instIndex]);
                        _dataModel.GetCellViewData(_imgIndex, "ImageIndex").Value = (_instIndex + 1).ToString();
                        _dataModel.SelectRow(_instIndex + 1, true);
                    }
                }

            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Returns paging to row 1. If a filter is active, all rows are restored from the snapshot
        /// and the method returns true; otherwise it returns false and changes nothing else.
        /// </summary>
        public bool TskStdClearFilter()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("TskStdClearFilter()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _curPageIndex = 1;
                _visibleSetStartIndex = 1;

                _dataModel.ContextData["VSCROLL_POS"] = (1).ToString();

                if (_rowImgInstance.Count > 0)
                {
                    this.UpdateGridDataWithImageData();
                    return true;
                }

                return false;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }
        /// <summary>
        /// Puts every snapshot row back into the data model in place of the filtered rows, then
        /// empties the snapshot and clears the filter texts. Without a snapshot nothing happens.
        /// </summary>
        public void UpdateGridDataWithImageData()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("UpdateGridDataWithImageData()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                if (_rowImgInstance.Count > 0)
                {
                    _dataModel.RemoveRowInstance();
                    _dataModel.SetClonedInstanceDataList(_rowImgInstance);
                    _rowImgInstance.Clear();
                    ClearFilterViewText();
                }

            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Replaces the snapshot with the data model's cloned rows and then empties the data model.
        /// The clone has to be taken before RemoveRowInstance runs, or the snapshot would be empty.
        /// </summary>
        private void CreateImageGrid()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("CreateImageGrid()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                _rowImgInstance.Clear();
                _rowImgInstance = _dataModel.GetClonedInstanceDataList();
                _dataModel.RemoveRowInstance();

            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Clears the filter value and condition on visible views only; hidden views keep theirs.
        /// </summary>
        private void ClearFilterViewText()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("ClearFilterViewText()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                foreach (ViewInfo _columnInfo in _dataModel.Views.Values)
                {
                    if (_columnInfo.Visible)
                    {
                        _columnInfo.FilterCondition = _columnInfo.FilterValue = string.Empty;
                    }
                }

            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        private void InsertRowsInImageGridData()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("InsertRowsInImageGridData()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                // Checks the grid's last row, so this only works right after a row has been
                // appended at the end. A last row with any flag other than "I" is ignored.
                int _lastRowIndex = Convert.ToInt32(_dataModel.GetNoOfInstances()) - 1;
                // Only a newly inserted last row is added to the snapshot. Its ImageIndex is its
                // 1-based position there.
                if (_dataModel.GetModeFlag(_lastRowIndex) == "I")
                {
                    _dataModel.GetCellViewData(_lastRowIndex, "ImageIndex").Value = (_rowImgInstance.Count + 1).ToString();
                    _dataModel.SelectRow(_rowImgInstance.Count, true);
                    _rowImgInstance.Add(_dataModel.GetInstanceData(_lastRowIndex));
                }

            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Reads defaults from "did": each child gives a view "n", a value "v" and an overwrite
        /// flag "owr" that is false when "0" or empty. The defaults are stored first. With "um"
        /// equal to "1" they are then applied to every row, or only to selected rows when "psr" is
        /// "1", and paging returns to row 1. Otherwise only the page start is recomputed from the
        /// visible start.
        /// </summary>
        public void SetAndApplyDefaultData(XmlNode xmlDefaultData)
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("SetAndApplyDefaultData()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                int _defaultCount = xmlDefaultData.SelectSingleNode("did").ChildNodes.Count;
                bool _allUpdate = false;
                bool _psrUpdate = false;

                string[] _viewName = new string[_defaultCount];
                string[] _viewValue = new string[_defaultCount];
                bool[] _owr = new bool[_defaultCount];

                XmlElement _defaultViewElt;
                XmlElement _defaultData = (XmlElement)(xmlDefaultData.SelectSingleNode("did"));

                // Defaults from an earlier call are cleared first, so only the views listed now
                // keep a default.
                this.ClearDefaultText();
                for (int _seqIndex = 0; _seqIndex < _defaultCount; _seqIndex++)
                {
                    _defaultViewElt = (XmlElement)(_defaultData.ChildNodes[_seqIndex]);
                    _viewName[_seqIndex] = _defaultViewElt.GetAttribute("n");
                    _viewValue[_seqIndex] = _defaultViewElt.GetAttribute("v");
                    _owr[_seqIndex] = (_defaultViewElt.GetAttribute("owr") == "0" ||
                                        _defaultViewElt.GetAttribute("owr") == string.Empty) ? false : true;

                    _dataModel.SetDefaultValue(_viewName[_seqIndex], _viewValue[_seqIndex], _owr[_seqIndex]);
                }

                if (_defaultData != null && _defaultData.GetAttribute("um") == "1")
                {
                    _allUpdate = true;
                }

                if (_defaultData != null && _defaultData.GetAttribute("psr") == "1")
                {
                    _psrUpdate = true;
                }

                if (_allUpdate)
                {
                    this._curPageIndex = 1;
                    _visibleSetStartIndex = 1;
                    _dataModel.ContextData["VSCROLL_POS"] = (1).ToString();
                    for (int _instance = 1; _instance <= this._dataModel.GetNoOfInstances(); _instance++)
                    {
                        bool _flag = !(_psrUpdate);
                        if (_psrUpdate)
                        {
                            _flag = this.IsRowSelected(long.Parse(_instance.ToString()));
                        }
                        if (_flag)
                        {
                            for (int _seqIndex = 0; _seqIndex < _defaultCount; _seqIndex++)
                            {
                                // A default replaces a cell only when overwrite is on or the cell
                                // is empty. The row is then marked changed through the mode flag.
                                if (_owr[_seqIndex]
                                    || string.IsNullOrEmpty(this._dataModel.GetViewData(_instance - 1, _viewName[_seqIndex])))
                                {
                                    this.SetControlValue(_viewName[_seqIndex], _dataModel.GetDefaultValue(_viewName[_seqIndex]), _instance);
                                }
                            }
                            this.SetControlValue("modeflag", string.Empty, _instance);
                        }
                    }
                }
                else if (_visibleSetStartIndex > _noOfVisibleRows / 3 + 1)
                {
                    _curPageIndex = _visibleSetStartIndex / _noOfVisibleRows * _noOfVisibleRows + 1;
                }
                else
                {
                    _curPageIndex = 1;
                }

            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Clears the default value on every view. It returns true if there is at least one view,
        /// and false when there are none.
        /// </summary>
        public bool ClearDefaultText()
        {
            string _traceParameters = String.Empty;
            try
            {
                _traceParameters = String.Format("ClearDefaultText()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                bool _controlCleared = false;
                foreach (ViewInfo _viewInfo in _dataModel.Views.Values)
                {
                    _viewInfo.DefaultValue = string.Empty;
                    _controlCleared = true;
                }
                return _controlCleared;

            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
        }

        /// <summary>
        /// Writes "idr" (the snapshot size) and appends "fid" and "did" elements listing the active
        /// filters and defaults of visible views other than "modeflag", so the client can show
        /// them. It returns the same control element it was given.
        /// </summary>
        private XmlElement CreateDefaultAndFilterResponse(XmlElement controlElt, XmlDocument domDoc)
        {
            string _traceParameters = String.Empty;
            XmlElement xmlElt = null;
            try
            {
                _traceParameters = String.Format("CreateDefaultAndFilterResponse()");
                TraceLogger.Write(TraceLogger.ILMLSwitch, _traceCategory, _traceParameters);
                controlElt.SetAttribute("idr", _rowImgInstance.Count.ToString());
                XmlElement _filterData = domDoc.CreateElement("fid");
                controlElt.AppendChild(_filterData);
                XmlElement _defaultData = domDoc.CreateElement("did");
                controlElt.AppendChild(_defaultData);
                XmlElement _defaultChildElt;

                foreach (ViewInfo _viewInfo in _dataModel.Views.Values)
                {
                    if (_viewInfo.Visible && _viewInfo.ViewName != "modeflag")
                    {
                        if (_viewInfo.FilterValue != string.Empty)
                        {
                            _defaultChildElt = domDoc.CreateElement("vw");
                            _filterData.AppendChild(_defaultChildElt);
                            _defaultChildElt.SetAttribute("n", _viewInfo.ViewName);
                            _defaultChildElt.SetAttribute("v", _viewInfo.FilterValue);
                            _defaultChildElt.SetAttribute("fcnd", _viewInfo.FilterCondition);
                        }

                        if (_dataModel.GetDefaultValue(_viewInfo.ViewName) != string.Empty)
                        {
                            _defaultChildElt = domDoc.CreateElement("vw");
                            _defaultData.AppendChild(_defaultChildElt);
                            _defaultChildElt.SetAttribute("n", _viewInfo.ViewName);
                            _defaultChildElt.SetAttribute("v", _dataModel.GetDefaultValue(_viewInfo.ViewName));
                            // The overwrite flag is sent as "1" or "0", the same form
                            // SetAndApplyDefaultData reads back.
                            _defaultChildElt.SetAttribute("owr", _dataModel.GetOverwriteFlag(_viewInfo.ViewName) ? "1" : "0");
                        }
                    }
                }
                xmlElt = controlElt;
            }
            catch (Exception exp)
            {
                throw new Exception(String.Format("{0}-{1}", _traceParameters, exp.Message), exp);
            }
            return xmlElt;
        }

        #endregion

        #region IDisposable Members


        /// <summary>
        /// Releases the data model. The null check makes a second call do nothing, and any later
        /// member that uses the data model will fail with a wrapped NullReferenceException.
        /// </summary>
        public void Dispose()
        {

            Dispose(true);

        }

        private void Dispose(bool disposing)
        {
            if (disposing && _dataModel != null)
            {
                _dataModel.Dispose();
                _dataModel = null;
            }
        }
        #endregion
    }
    #endregion
}
