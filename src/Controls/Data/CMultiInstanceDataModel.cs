#region NameSpace

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Data;
using Norvano.VW.RT.Web.Utility;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.Controls.Property;
using Norvano.VW.RT.Web.Core;

#endregion NameSpace

namespace Norvano.VW.RT.Web.Controls.Data
{
    /// <summary>
    /// Grid data model holding one RowInstanceData per row in _rowInstance, addressed by zero-based
    /// position, plus a separate list of deleted rows kept for later reporting.
    /// </summary>
    [Serializable]
    class CMultiInstanceDataModel : CMultiViewedDataModel
    {
        #region Member Variables

        /// <summary>
        /// Created lazily by the first deleted-row call, so readers must treat null as an empty
        /// list.
        /// </summary>
        protected List<RowInstanceData> _deletedRowInstance = null;

        #endregion Member Variables

        #region Public Members

        public string GetColumnDefault(string viewName)
        {
            // A null ColumnDefault means no default is cached yet; the lookups below fill it from
            // ContextData once and later calls reuse the cached value.
            string retVal = _viewinfo[viewName].ColumnDefault;
            if (retVal == null)
            {
                // Only combobox and checkbox columns fall back to context values; any other column
                // type returns null.
                if (_viewinfo[viewName].ColumnType == (ViewType)Enum.Parse(typeof(ViewType), "combobox"))
                {
                    if (ContextData["CCT_DEFAULT_VALUE_" + viewName] != null)
                        retVal = _viewinfo[viewName].ColumnDefault = ContextData["CCT_DEFAULT_VALUE_" + viewName].ToString();
                }
                else if (_viewinfo[viewName].ColumnType == (ViewType)Enum.Parse(typeof(ViewType), "checkbox"))
                {
                    // A checkbox with no explicit default falls back to its off-state value; if
                    // that context entry is also missing, ToString throws.
                    if (ContextData["CCT_DEFAULT_VALUE_" + viewName] != null)
                        retVal = _viewinfo[viewName].ColumnDefault = ContextData["CCT_DEFAULT_VALUE_" + viewName].ToString();
                    else
                        retVal = _viewinfo[viewName].ColumnDefault = ContextData["CCT_OFF_STATE_VALUE_" + viewName].ToString();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Set the Default Value globally in ViewInfo Object
        /// </summary>
        /// <param name="viewName"></param>
        /// <param name="value"></param>
        public void SetDefaultValue(string viewName, string value, bool overwritable)
        {
            // Unknown view names are ignored, so a default must be set after the column is
            // registered.
            if (_viewinfo.ContainsKey(viewName))
            {
                _viewinfo[viewName].DefaultValue = value;
                _viewinfo[viewName].IsOverwritable = overwritable;
            }
        }

        public string GetDefaultValue(string viewName)
        {
            if (_viewinfo.ContainsKey(viewName))
            {
                return _viewinfo[viewName].DefaultValue;
            }
            // An unknown view reads as an empty string, which callers cannot tell apart from an
            // explicit empty default.
            return string.Empty;
        }

        public bool GetOverwriteFlag(string viewName)
        {
            if (_viewinfo.ContainsKey(viewName))
            {
                return _viewinfo[viewName].IsOverwritable;
            }
            return false;
        }

        public Dictionary<string, ViewInfo> Views { get { return _viewinfo; } }

        /// <summary>
        /// sets the ColumnType for the bound control properly in the ViewInfo.
        /// </summary>
        /// <param name="viewName"></param>
        /// <param name="columnType"></param>
        /// <param name="linkedHiddenView"></param>
        public void SetColumnProperties(string viewName,  string columnType, string linkedHiddenView)
        {
            // Registers the view on first use, so column properties may be set before any data
            // arrives.
            if (!_viewinfo.ContainsKey(viewName))
            {
                _viewinfo.Add(viewName, new ViewInfo(viewName));
            }

            // Enum.Parse is case-sensitive and throws on a name that is not a ViewType member.
            _viewinfo[viewName].ColumnType = (ViewType)Enum.Parse(typeof(ViewType), columnType);
            
            if (!string.IsNullOrEmpty(linkedHiddenView))
            {
                if (!_viewinfo.ContainsKey(linkedHiddenView))
                {
                    _viewinfo.Add(linkedHiddenView, new ViewInfo(linkedHiddenView));
                }
                // The hidden view records its visible partner and copies the same column type, so
                // both cells render alike.
                _viewinfo[linkedHiddenView].LinkedVisibleViewName = viewName;
                _viewinfo[linkedHiddenView].ColumnType = (ViewType)Enum.Parse(typeof(ViewType), columnType);
            }
        }
        public ViewData GetCellViewData(long instance, string viewName)
        {
            RowInstanceData rowInstance = GetInstanceData(instance);
            if (rowInstance != null)
                return rowInstance.GetCellViewData(viewName);
            return null;
        }

        /// <summary>
        /// Gets the value of view
        /// </summary>
        /// <param name="rowInstance">Row instance</param>
        /// <param name="viewName">Name of view</param>
        /// <returns>Value of view</returns>
        public string GetViewData(RowInstanceData rowInstance, string viewName)
        {
            return rowInstance.GetViewValue(viewName);
        }

        /// <summary>
        /// Gets the value of view
        /// </summary>
        /// <param name="instance">Row instance</param>
        /// <param name="viewName">Name of view</param>
        /// <returns>Value of view</returns>
        public override string GetViewData(long instance, string viewName)
        {
            // "modeflag" is a reserved view name held on the row itself rather than as cell data.
            if (viewName == "modeflag")
                return GetModeFlag(instance);

            return base.GetViewData(instance, viewName);
        }

        /// <summary>
        /// Adds new instance.
        /// </summary>
        public void AddNewInstance(long instance)
        {
            _rowInstance.Add(new RowInstanceData(instance));
        }

        public void AddNewInstance(RowInstanceData rowInstance)
        {
            _rowInstance.Add(rowInstance);
        }

        /// <summary>
        /// Gets the number of instances
        /// </summary>
        /// <returns>Number of instance</returns>
        public long GetNoOfInstances()
        {
            if (_rowInstance != null)
                return _rowInstance.Count();
            else
                return 0;
        }

        public override void SetViewData(long instance, string viewName, string value)
        {
            // The mode flag is stored on the row and is also passed to the base class as ordinary
            // view data, so both copies stay in step.
            if (viewName == "modeflag")
                SetModeFlag(instance, value);
            base.SetViewData(instance, viewName, value);
        }

        /// <summary>
        /// Check whether instance is available.
        /// </summary>
        /// <param name="instance">Instance that needs to be verified.</param>
        /// <returns></returns>
        public bool Contains(long instance)
        {
            // This only checks the upper bound; a negative instance also reports true.
            if (_rowInstance.Count > instance)
                return true;

            return false;
        }

        public void ClearRowSelection()
        {
            foreach (RowInstanceData ri in _rowInstance)
            {
                ri.RowSelected = false;
            }
        }

        public void SelectRow(long instance, bool selected)
        {
            if (_rowInstance.Count > instance)
            {
                _rowInstance[Convert.ToInt32(instance)].RowSelected = selected;
            }
        }

        public bool IsRowSelected(long instance)
        {
            if (_rowInstance.Count > instance)
                return _rowInstance[Convert.ToInt32(instance)].RowSelected;

            return false;
        }

        public IEnumerable<long> GetSelectedRowIndices()
        {
            List<RowInstanceData> selRowList = GetSelectedRows();
            foreach (RowInstanceData selRow in selRowList)
            {
                // Matches by reference, not by value, so two rows with equal content still give
                // their own positions.
                var selIndex = _rowInstance.FindIndex(ri => (object)ri == (object)selRow);
                yield return selIndex;
            }
        }

        public long GetNumSelectedRows()
        {
            return GetSelectedRows().Count();
        }

        /// <summary>
        /// selectedInstance is zero-based but the result is one-based; 0 means there is no such
        /// selected row. For example, if rows 2 and 5 are selected, the call with 1 returns 6.
        /// </summary>
        public long GetNthSelectedRow(long selectedInstance)
        {
            List<RowInstanceData> viewDataInstance = GetSelectedRows();
            if ((viewDataInstance.Count() - 1) >= selectedInstance)
            {
                return _rowInstance.IndexOf(viewDataInstance[Convert.ToInt32(selectedInstance)]) + 1;
            }
            return 0;
        }

        public void SortData(IComparer<RowInstanceData> comparer)
        {
            _rowInstance.Sort(comparer);
        }

        /// <summary>
        /// Flag pertaining to whether a row is non-editable or not. This is used to control
        /// deletion of rows.  
        /// </summary>
        /// <param name="instance">Row to be checked.</param>
        /// <returns>True if is updatable, false otherwise.</returns>
        public bool IsRowUpdatable(long instance)
        {
            // An empty grid or an index past the end counts as updatable, so callers are not
            // blocked by a row that does not exist yet.
            return (_rowInstance.Count <= 0 || _rowInstance.Count <= instance || _rowInstance[Convert.ToInt32(instance)].RowUpdatable);
        }

        /// <summary>
        /// Flag pertaining to whether the list cell is non-editable or not.
        /// </summary>
        /// <param name="instance">Row to be checked.</param>
        /// <param name="viewName">Cell to be checked.</param>
        /// <returns>True if cell is updatable, false otherwise.</returns>
        public bool IsCellUpdatable(long instance, string viewName)
        {
            // Out-of-range rows are updatable. A row that is not updatable, or a cell with no
            // data, also yields true here; only a cell flagged non-updatable on an updatable row
            // yields false.
            return (_rowInstance.Count <= 0 || _rowInstance.Count <= instance) ? true
                : (!_rowInstance[Convert.ToInt32(instance)].RowUpdatable || _rowInstance[Convert.ToInt32(instance)].GetCellViewData(viewName) == null
            || _rowInstance[Convert.ToInt32(instance)].GetCellViewData(viewName).CellUpdatable);
        }

        /// <summary>
        /// Removing shifts the index of every later row down by one, so stored indices after this
        /// one become stale.
        /// </summary>
        public void DeleteSelectedInstance(long instance)
        {
            _rowInstance.RemoveAt(Convert.ToInt32(instance));
        }

        /// <summary>
        /// Adds only when the list has fewer than instance+1 entries, so repeated calls for the
        /// same index do not add duplicates. The new row keeps actualInstance as its own number.
        /// </summary>
        public void AddNewDeletedInstance(long instance, long actualInstance)
        {
            _deletedRowInstance = _deletedRowInstance ?? new List<RowInstanceData>();
            if (_deletedRowInstance.Count <= instance)
            {
                _deletedRowInstance.Add(new RowInstanceData(actualInstance));
            }
        }

        /// <summary>
        /// Call this before DeleteSelectedInstance; once the row is removed, the index points at a
        /// different row.
        /// </summary>
        public void AddDeletedInstance(long instance)
        {
            _deletedRowInstance = _deletedRowInstance ?? new List<RowInstanceData>();
            _deletedRowInstance.Add(_rowInstance[Convert.ToInt32(instance)]);
        }

        public void SetDelInsViewData(long instance, string viewName, string viewValue)
        {
            if (string.CompareOrdinal(viewName, "modeflag") == 0)
            {
                SetDelInstModeFlag(instance, viewValue);
                return;
            }

            _deletedRowInstance[Convert.ToInt32(instance)].SetViewValue(viewName, viewValue);
        }

        public void ClearDeletedInstances()
        {
            if (_deletedRowInstance != null)
                _deletedRowInstance.Clear();
        }

        public long GetNumDeletedInst()
        {
            if (_deletedRowInstance != null)
                return _deletedRowInstance.Count;
            return 0;
        }

        public string GetDelInstViewData(long instance, string viewName)
        {
            if (string.CompareOrdinal(viewName, "modeflag") == 0)
                return GetDelInstModeFlag(instance);

            // The index is not range-checked, so an index past the end throws instead of returning
            // an empty string.
            if (_deletedRowInstance != null && _deletedRowInstance[Convert.ToInt32(instance)] != null && _deletedRowInstance[Convert.ToInt32(instance)].GetCellViewData(viewName) != null)
                return _deletedRowInstance[Convert.ToInt32(instance)].GetCellViewData(viewName).Value;

            return string.Empty;
        }

        public string GetDelInstModeFlag(long instance)
        {
            if (_deletedRowInstance != null && _deletedRowInstance[Convert.ToInt32(instance)] != null)
                return _deletedRowInstance[Convert.ToInt32(instance)].ModeFlag;

            // Unlike cell values, a missing deleted row is reported as an exception rather than an
            // empty result.
            throw new Exception(string.Format("Deleted Instance - {0} not found", instance));
        }

        public void SetDelInstModeFlag(long instance, string value)
        {
            if (_deletedRowInstance != null && _deletedRowInstance[Convert.ToInt32(instance)] != null)
                _deletedRowInstance[Convert.ToInt32(instance)].ModeFlag = value;
        }

        public string GetModeFlag(long instance)
        {
            if (_rowInstance.Count > instance)
                return _rowInstance[Convert.ToInt32(instance)].ModeFlag;

            throw new Exception(string.Format("Instance - {0} not found", instance));
        }

        public void SetModeFlag(long instance, string value)
        {
            _rowInstance[Convert.ToInt32(instance)].ModeFlag = value;
        }

        /// <summary>
        /// Counts live and deleted rows together.
        /// </summary>
        public long GetTotalNoOfInstances()
        {
            return GetNoOfInstances() + GetNumDeletedInst();
        }

        /// <summary>
        /// Set an individual row property.
        /// </summary>
        /// <param name="propertyName">Row's property name.</param>
        /// <param name="value">Property value to be set.</param>
        /// <param name="instance">Row instance.</param>
        public void SetRowProperty(PropertySetter setter, PropertyNames propertyName, string value, long instance)
        {
            // The row's property set is created on first use.
            _rowInstance[Convert.ToInt32(instance)].RowProperty = _rowInstance[Convert.ToInt32(instance)].RowProperty ?? new PropertySet();
            _rowInstance[Convert.ToInt32(instance)].RowProperty.SetProperty(setter, propertyName, value);
        }

        /// <summary>
        /// Set an individual cell view property. 
        /// </summary>
        /// <param name="propertyName">Property name to be set.</param>
        /// <param name="value">Property value to be set.</param>
        /// <param name="viewName">Name of the view.</param>
        /// <param name="instance">Row instance.</param>
        public void SetCellProperty(PropertySetter setter, PropertyNames propertyName, string value, string viewName, long instance)
        {
            // Throws if the row or cell does not exist, because GetCellViewData returns null for
            // them.
            ViewData viewData = GetCellViewData(instance, viewName);
            viewData.PropertySet = viewData.PropertySet ?? new PropertySet();
            viewData.PropertySet.SetProperty(setter, propertyName, value);
        }

        /// <summary>
        /// Traverse through the DataModel and gets the View Csharp/virtualworks specific property Name-Value Pairs
        /// and creates the control properties XMl. 
        /// </summary>
        /// <param name="viewInfo">view whose properties have to be serialized.</param>
        /// <param name="xmlElement">XML Element to which properties need to be appended as subchild.</param>
        public void AddColumnPropertiesToXml(ViewInfo viewInfo, XmlElement xmlElement, RenderType renderType)
        {
            // Hidden columns send no properties to the client.
            if (viewInfo.Visible && viewInfo.PropertySet != null)
            {
                viewInfo.PropertySet.AddPropertiesToXml(xmlElement, renderType);
            }
        }

        /// <summary>
        /// Traverse through the DataModel and gets the View Csharp/virtualworks specific property Name-Value Pairs
        /// and creates the control properties XMl. 
        /// </summary>
        /// <param name="instance">instance whose properties have to be serialized.</param>
        /// <param name="xmlElement">XML Element to which properties need to be appended as subchild.</param>
        public void AddRowPropertiesToXml(long instance, XmlElement xmlElement, RenderType renderType)
        {
            if (_rowInstance[Convert.ToInt32(instance)].RowProperty != null)
            {
                _rowInstance[Convert.ToInt32(instance)].RowProperty.AddPropertiesToXml(xmlElement, renderType);
            }
        }

        /// <summary>
        /// Add View and its information to client XML
        /// </summary>
        /// <param name="instance">Instance of under which the view resides</param>
        /// <param name="viewName">Name of view to be added</param>
        /// <param name="xmlElement">XMLElement to which the view to be added </param>
        public void AddCellPropertiesToXml(string viewName, long instance, XmlElement xmlElement, RenderType renderType)
        {
            ViewInfo viewInfoToAdd = GetViewInfo(viewName);
            // A view with no ViewInfo is still serialized; only a known, hidden view is skipped.
            if (viewInfoToAdd != null && !viewInfoToAdd.Visible)
                return;

            ViewData view = GetCellViewData(instance, viewName);
            if (view != null && view.PropertySet != null)
            {
                view.PropertySet.AddPropertiesToXml(xmlElement, renderType);
            }
        }

        /// <summary>
        /// Returns row instance corresponding to instance number.
        /// </summary>
        /// <param name="instance">Row instance</param>
        /// <returns>Returns row instance corresponding to index.</returns>
        public RowInstanceData GetInstanceData(long instance)
        {
            // Returns null for an index past the end rather than throwing.
            if (_rowInstance.Count > instance)
            {
                return _rowInstance[Convert.ToInt32(instance)];
            }
            return null;
        }

        #endregion

        #region Protected

        protected RowInstanceData GetRowInstance(long instance)
        {
            if (_rowInstance.Count > instance)
            {
                return _rowInstance[Convert.ToInt32(instance)];
            }
            return null;
        }

        /// <summary>
        /// Check whether instance is available.
        /// </summary>
        /// <param name="instanceData">Instance that needs to be verified.</param>
        /// <returns></returns>
        public bool Contains(RowInstanceData instanceData)
        {
            // Uses the list's Contains, so the match depends on RowInstanceData equality.
            if (_rowInstance.Count > 0 && _rowInstance.Contains(instanceData))
                return true;

            return false;
        }
        #endregion

        #region Private
        List<RowInstanceData> GetSelectedRows()
        {
            // Selection order follows the current row order, which SortData can change.
            return _rowInstance.Where(ri => ri.RowSelected == true).ToList();
        }

        #endregion
    }

    /// <summary>
    /// Grid model that can snapshot and restore the whole row list.
    /// </summary>
    [Serializable]
    class CGridDataModel : CMultiInstanceDataModel, IGridDataModel
    {
        #region IMultiInstanceDataModel implementation

        public List<RowInstanceData> GetClonedInstanceDataList()
        {
            // The range copy is a shallow copy: the list is new, but the RowInstanceData objects
            // inside it are shared.
            if (_rowInstance != null && _rowInstance.Count > 0)
                return _rowInstance.GetRange(0, _rowInstance.Count);

            return new List<RowInstanceData>();
        }

        public void SetClonedInstanceDataList(List<RowInstanceData> ridList)
        {
            // Replaces the current rows with the result of Clone on the list that is passed in.
            _rowInstance = (ridList.Clone() as object) as List<RowInstanceData>;
        }

        #endregion IMultiInstanceDataModel implementation

        public void SetColumnProperties(string setter, string propertyName, string viewName)
        {

        }

        public void RemoveRowInstance()
        {
            // Clears only the live rows; deleted rows are kept.
            _rowInstance.Clear();
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
        }

        #endregion Dispose
    }
}
