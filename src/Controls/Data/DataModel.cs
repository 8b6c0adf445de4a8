namespace Norvano.VW.RT.Web.Controls.Data
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using Norvano.VW.RT.Web.Controls.Property;
    using Norvano.VW.RT.Web.Core;

    using System;
    using Norvano.VW.RT.Web.Utility;

    #region Support Classes for DataModel

    /// <summary>
    /// DataModel
    /// </summary>
    [Serializable]
    internal sealed class DataModel : IGridDataModel, IMultiInstanceDataModel
    {
        /// <summary>
        /// View information by view name
        /// </summary>
        private Dictionary<string, ViewInfo> _viewinfo = new Dictionary<string, ViewInfo>();

        /// <summary>
        /// column data in a row
        /// </summary>
        private List<RowInstanceData> _rowInstance = new List<RowInstanceData>();

        /// <summary>
        /// deleted instances data
        /// </summary>
        private List<RowInstanceData> _deletedRowInstance;

        /// <summary>
        /// This data model is for storing Tree based block
        /// </summary>
        private Dictionary<string, VWTreeNode> _treeData;

        /// <summary>
        /// This variable holds column/view name that has the tree
        /// </summary>
        private string _treeColumn = string.Empty;

        /// <summary>
        /// Gets or sets PropertySet
        /// </summary>
        public PropertySet PropertySet { get; set; }

        /// <summary>
        /// Gets or sets ContextData
        /// </summary>
        public Hashtable ContextData { get; set; }

        /// <summary>
        /// Gets Renderable
        /// </summary>
        public bool Renderable
        {
            get
            {
                return this.PropertySet == null ? true : this.PropertySet.Renderable;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Updatable
        /// </summary>
        public bool Updatable
        {
            get
            {
                return this.PropertySet == null ? true : this.PropertySet.Updatable;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Initializable
        /// </summary>
        public bool Initializable
        {
            get
            {
                return this.PropertySet == null ? true : this.PropertySet.Initializable;
            }
        }

        /// <summary>
        /// Gets a value indicating whether ReRenderable
        /// </summary>
        public bool ReRenderable
        {
            get
            {
                return this.PropertySet == null ? true : this.PropertySet.ReRenderable;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataModel"/> class.
        /// </summary>
        internal DataModel()
        {
            // Rows are left empty on purpose. A count of zero tells callers that no data has been
            // written yet.
            this.ContextData = new Hashtable();
            /* Don't initialize rowInstance because to track if object has ever initiliazed or not for
             * ex: Next button in header blcok (uses only one instance)*/
        }
        #endregion

        /// <summary>
        /// Adds the viewname to the view information.
        /// </summary>
        /// <param name="viewName">name of the view </param>
        /// <param name="visible">
        /// visible
        /// </param>
        /// <param name="dataType">
        /// data type
        /// </param>
        /// <param name="helpView">
        /// help view
        /// </param>
        /// <param name="precisionValue">
        /// Precision Value
        /// </param>
        public void AddViewInfo(string viewName, bool visible, string dataType, string helpView, string precisionValue)
        {
            // Re-adding a view updates it in place. This keeps its list data, column type and
            // links, but always resets the filter and the default value.
            if (this._viewinfo.ContainsKey(viewName))
            {
                this._viewinfo[viewName].Visible = visible;
                this._viewinfo[viewName].DataType = dataType;
                this._viewinfo[viewName].HelpView = helpView;
                this._viewinfo[viewName].PrecisionValue = precisionValue;
            }
            else
            {
                this._viewinfo.Add(viewName, new ViewInfo(viewName, visible, dataType, helpView, precisionValue));
            }

            this._viewinfo[viewName].FilterValue = string.Empty;
            this._viewinfo[viewName].FilterCondition = string.Empty;
            this._viewinfo[viewName].DefaultValue = string.Empty;
        }

        /// <summary>
        /// Gets ViewInfo
        /// </summary>
        /// <returns>
        /// Returns the viewinfo
        /// </returns>
        public ViewInfo GetViewInfo()
        {
            // Returns null when there is no visible view.
            string viewName = this.GetVisibleViewName();
            if (string.IsNullOrEmpty(viewName))
            {
                return null;
            }

            return this.GetViewInfo(viewName);
        }

        /// <summary>
        /// Gets ViewInfo
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <returns>
        /// Returns view info
        /// </returns>
        public ViewInfo GetViewInfo(string viewName)
        {
            // Both a missing name and any other failure surface as a plain Exception that wraps
            // the original.
            try
            {
                if (this._viewinfo.ContainsKey(viewName))
                {
                    return this._viewinfo[viewName];
                }

                throw new Exception(string.Format("Given ViewName '{0}' is not present in the Structure", viewName));
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets DataType 
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <returns>
        /// Returns the data type
        /// </returns>
        public string GetDataType(string viewName)
        {
            return this.GetViewInfo(viewName).DataType;
        }

        /// <summary>
        /// Determine whether the viewName exists
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <returns>
        /// return true if exists
        /// </returns>
        public bool IsViewExists(string viewName)
        {
            if (this._viewinfo.ContainsKey(viewName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the view data
        /// </summary>
        /// <param name="value">
        /// view value
        /// </param>
        public void SetViewData(string value)
        {
            this.SetViewData(0, this.GetVisibleViewName(), value);
        }

        /// <summary>
        /// Sets the view data
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <param name="value">
        /// view value
        /// </param>
        public void SetViewData(string viewName, string value)
        {
            this.SetViewData(0, viewName, value);
        }

        /// <summary>
        /// Gets the visible view data
        /// </summary>
        /// <returns>
        /// returns view data
        /// </returns>
        public string GetVisibleViewData()
        {
            return this.GetViewData(0, this.GetVisibleViewName());
        }

        /// <summary>
        /// Gets the view data
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <returns>
        /// returns view data
        /// </returns>
        public string GetViewData(string viewName)
        {
            return this.GetViewData(0, viewName);
        }

        /// <summary>
        /// Gets the precision
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <returns>
        /// precision value
        /// </returns>
        public string GetPrecision(string viewName)
        {
            return this.GetViewInfo(viewName).PrecisionValue;
        }

        /// <summary>
        /// Sets control property
        /// </summary>
        /// <param name="setter">
        /// property setter
        /// </param>
        /// <param name="propertyName">
        /// property
        /// </param>
        /// <param name="value">
        /// property value
        /// </param>
        public void SetControlProperty(PropertySetter setter, PropertyNames propertyName, string value)
        {
            // The property set is created on first use, so a null set means no properties were set
            // and all the flags above default to true.
            this.PropertySet = this.PropertySet ?? new PropertySet();
            this.PropertySet.SetProperty(setter, propertyName, value);
        }

        /// <summary>
        /// Adds control properties to xml
        /// </summary>
        /// <param name="xmlElement">
        /// xml
        /// </param>
        /// <param name="renderType">
        /// rendering mode
        /// </param>
        public void AddControlPropertiesToXml(XmlElement xmlElement, Core.RenderType renderType)
        {
            if (this.PropertySet != null)
            {
                this.PropertySet.AddPropertiesToXml(xmlElement, renderType);
            }
        }

        /// <summary>
        /// Cleans the data
        /// </summary>
        public void ClearData()
        {
            if (this._rowInstance != null)
            {
                foreach (var rowInstance in this._rowInstance)
                {
                    rowInstance.Clear();
                }

                this._rowInstance.Clear();
            }

            if (this._treeData != null)
            {
                this._treeData.Clear();
            }
        }

        /// <summary>
        /// Clears the all.
        /// </summary>
        public void ClearAll()
        {
            if (this._viewinfo != null)
            {
                foreach (var item in this._viewinfo.Values)
                {
                    item.Clear();
                }
            }
        }

        /// <summary>
        /// Sets the list data
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <param name="instance">
        /// instance
        /// </param>
        /// <param name="listValue">
        /// repo value
        /// </param>
        public void SetListData(string viewName, long instance, string listValue)
        {
            ViewInfo viewInfo = this.GetViewInfo(viewName);
            // A call with instance 1 starts a new list. Any previous entries, their default and
            // the empty-choice flag are dropped, so later calls append to a fresh list.
            if (instance == 1)
            {
                if (viewInfo.ListData != null)
                {
                    if (viewInfo.ListData.Count >= 0)
                    {
                        this.ClearListData(viewName);
                        viewInfo.IsEmptyQuotePresent = false;
                    }
                }
            }

            if (viewInfo.ListData == null)
            {
                viewInfo.ListData = new List<ViewData>();
            }

            viewInfo.ListData.Add(new ViewData(listValue));

            // An empty entry always becomes the default and marks the list as having an empty
            // choice, even when other entries were added first.
            if (listValue == string.Empty)
            {
                // Setting first empty value as default value
                viewInfo.ColumnDefault = listValue;
                viewInfo.IsEmptyQuotePresent = true;
            }

            // Otherwise the first entry added becomes the default. For example, adding "A", "B" in
            // that order gives a default of "A".
            if (viewInfo.ColumnDefault == null)
            {
                viewInfo.ColumnDefault = listValue;
            }
        }

        /// <summary>
        /// Gets the list data
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <param name="instance">
        /// instance
        /// </param>
        /// <returns>
        /// list data
        /// </returns>
        public string GetListData(string viewName, long instance)
        {
            if (this.GetViewInfo(viewName).ListData == null)
            {
                throw new Exception(string.Format("List Data not initialized for the view name - {0}", viewName));
            }

            // The list is 1-based: instance 1 returns entry 0. Instance 0 or below passes this
            // check but fails on indexing.
            if (this.GetViewInfo(viewName).ListData.Count >= instance)
            {
                return this.GetViewInfo(viewName).ListData[Convert.ToInt32(instance) - 1].Value;
            }

            throw new Exception(string.Format("List Data not found for the view name - {0} and instance - {1}", viewName, instance));
        }

        /// <summary>
        /// Gets the number of list data
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <returns>
        /// data
        /// </returns>
        public long GetNumberOfListData(string viewName)
        {
            // Unlike GetViewInfo, this indexes the dictionary directly, so an unknown view name
            // throws KeyNotFoundException.
            if (this._viewinfo[viewName].ListData == null)
            {
                return 0;
            }

            return this._viewinfo[viewName].ListData.Count;
        }

        /// <summary>
        /// Sets the view data
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <param name="value">
        /// view value
        /// </param>
        public void SetViewData(long instance, string viewName, string value)
        {
            // The "modeflag" name also writes the row's ModeFlag, and this happens before any row
            // is appended, so the row at this index must already exist when a mode flag is set.
            if (viewName == "modeflag")
            {
                this.SetModeFlag(instance, value);
            }

            // Appends at most one row per call. Rows are expected to be filled in order: for
            // example, with 3 rows present, a call for index 3 adds the fourth row, and that row
            // is then written below.
            if (this._rowInstance.Count == 0 || this._rowInstance.Count <= instance)
            {
                this._rowInstance.Add(new RowInstanceData(instance));
            }

            // "__nodeid" registers the row as a tree node keyed by the given value. A node already
            // created as a placeholder parent only gets its row instance updated, so children
            // recorded earlier keep their link.
            if (string.CompareOrdinal(viewName, "__nodeid") == 0)
            {
                if (this._treeData == null)
                {
                    this._treeData = new Dictionary<string, VWTreeNode>();
                }

                if (!this._treeData.ContainsKey(value))
                {
                    var node = new VWTreeNode(instance);
                    this._treeData.Add(value, node);
                }
                else
                {
                    this._treeData[value].NodeInstance = instance;
                }
            }

            // A parent link is recorded only when the value is non-empty and "__nodeid" has
            // already created the tree. This means "__nodeid" must be set on the row before
            // "__parentnodeid".
            if (!string.IsNullOrEmpty(value) && string.CompareOrdinal(viewName, "__parentnodeid") == 0)
            {
                if (this._treeData != null)
                {
                    // Looks up the node id already stored on this row, so the parent link is
                    // attached to that row's node.
                    var riData = this._rowInstance[Convert.ToInt32(instance)];
                    var nodeId = riData.GetViewValue("__nodeid");

                    // Add the node to be set as parent
                    if (!this._treeData.ContainsKey(nodeId))
                    {
                        var parentNode = new VWTreeNode(instance);
                        this._treeData.Add(nodeId, parentNode);
                    }

                    if (this._treeData.ContainsKey(nodeId))
                    {
                        this._treeData[nodeId].ParentNodeId = value;
                    }

                    // If the parent node is not added, then add it
                    if (!this._treeData.ContainsKey(value))
                    {
                        var node = new VWTreeNode();
                        this._treeData.Add(value, node);
                    }

                    var parentNodeObj = this._treeData[value];
                    parentNodeObj.AddSibling(nodeId);
                }
            }

            // The raw value is stored first. For list-backed views, the code below may replace it
            // with the matching list entry or with the default.
            this._rowInstance[Convert.ToInt32(instance)].SetViewValue(viewName, value);

            if (this._viewinfo.ContainsKey(viewName) && this._viewinfo[viewName].ListData != null && this._viewinfo[viewName].ListData.Count > 0)
            {
                // An exact ordinal match is tried first. Failing that, the match is retried
                // ignoring case, then ignoring surrounding spaces, then ignoring both. A value
                // matched only loosely is replaced by the list's own spelling.
                int position = this._viewinfo[viewName].ListData.FindIndex(ld => string.CompareOrdinal(ld.Value, value) == 0);
                if (position == -1)
                {
                    //Not Handled For multidescription
                    position = this._viewinfo[viewName].ListData.FindIndex(ld => string.CompareOrdinal(ld.Value.ToUpperInvariant(), value.ToUpperInvariant()) == 0 || string.CompareOrdinal(ld.Value.Trim(), value.Trim()) == 0 || string.CompareOrdinal(ld.Value.ToUpperInvariant().Trim(), value.ToUpperInvariant().Trim()) == 0);
                    // A value that is not in the list at all is replaced by the column default,
                    // and the position is taken from where that default sits in the list.
                    if (position == -1)
                    {
                        this._rowInstance[Convert.ToInt32(instance)].SetViewValue(viewName, this.GetDefaultViewData(instance, viewName));
                        position = this._viewinfo[viewName].ListData.FindIndex(ld => string.CompareOrdinal(ld.Value, this.GetDefaultViewData(instance, viewName)) == 0);
                    }
                    else
                    {
                        this._rowInstance[Convert.ToInt32(instance)].SetViewValue(viewName, this.GetListData(viewName, position + 1));
                    }
                }

                // Converts to the 1-based position that GetListData expects. For example, list
                // index 2 becomes position 3. If the default is not in the list either, the index
                // -1 becomes position 0.
                position++;

                // The linked views share the same position. When a hidden view is written, its
                // visible partner and that partner's other hidden views are set to the entry at
                // the same position, so code and description stay aligned.
                string visibleViewName = viewName;
                if (!this._viewinfo[viewName].Visible)
                {
                    visibleViewName = this._viewinfo[viewName].LinkedVisibleViewName;

                    if (!string.IsNullOrEmpty(visibleViewName))
                    {
                        if (this.GetViewInfo(visibleViewName).ListData != null && this.GetViewInfo(visibleViewName).ListData.Count > 0)
                        {
                            this._rowInstance[Convert.ToInt32(instance)].SetViewValue(visibleViewName, this.GetListData(visibleViewName, position));
                        }
                    }
                }

                if (!string.IsNullOrEmpty(visibleViewName))
                {
                    // Every view linked to the visible view is set to the same position, including
                    // the view that was just written.
                    var viewList = this._viewinfo.Values.Where(view => view.LinkedVisibleViewName == visibleViewName);
                    foreach (var view in viewList)
                    {
                        if (view.ListData != null && view.ListData.Count > 0)
                        {
                            this._rowInstance[Convert.ToInt32(instance)].SetViewValue(view.ViewName, this.GetListData(view.ViewName, position));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the view data
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <returns>
        /// returns view data
        /// </returns>
        public string GetViewData(long instance, string viewName)
        {
            // Mode flags are kept on the row itself, not as a view value.
            if (viewName == "modeflag")
            {
                return this.GetModeFlag(instance);
            }

            string viewData = string.Empty;

            if (this._viewinfo.ContainsKey(viewName))
            {
                // An empty cell in a list-backed view without an empty choice, or in a checkbox
                // view, is filled with the default on read. The read therefore writes to the row
                // and may append a row.
                if (this._rowInstance.Count != 0 && this._rowInstance.Count > instance)
                {
                    viewData = this._rowInstance[Convert.ToInt32(instance)].GetViewValue(viewName);
                    // An empty value is kept as it is when the list contains an empty entry,
                    // because the empty entry is then a valid choice.
                    if (string.IsNullOrEmpty(viewData) && ((this.GetViewInfo(viewName).ListData != null && this.GetViewInfo(viewName).ListData.Count > 0 && !this.GetViewInfo(viewName).IsEmptyQuotePresent) || (!string.IsNullOrEmpty(this.GetViewInfo(viewName).ColumnType.ToString()) && this.GetViewInfo(viewName).ColumnType == ViewType.checkbox)))
                    {
                        viewData = this.GetDefaultViewData(instance, viewName);
                        this.SetViewData(instance, viewName, viewData);
                    }
                }
                else if ((this.GetViewInfo(viewName).ListData != null && this.GetViewInfo(viewName).ListData.Count > 0) || (!string.IsNullOrEmpty(this.GetViewInfo(viewName).ColumnType.ToString()) && this.GetViewInfo(viewName).ColumnType == ViewType.checkbox))
                {
                    viewData = this.GetDefaultViewData(instance, viewName);
                    this.SetViewData(instance, viewName, viewData);
                }
            }

            // Views that are not registered always return an empty string, never throwing.
            return viewData;
        }

        /// <summary>
        /// Gets the linked view names
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <returns>
        /// returns linked view names
        /// </returns>
        public string[] GetLinkedViewNames(string viewName)
        {
            List<ViewInfo> linkedHiddenViews = this.GetLinkedHiddenViewList(viewName);
            if (linkedHiddenViews != null)
            {
                string[] linkedViews = linkedHiddenViews.Select(hdvn => hdvn.ViewName).ToArray();
                return linkedViews;
            }

            return null;
        }

        /// <summary>
        /// Synchronizes the linked view
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        public void SynchronizeLinkedView(string viewName)
        {
            // For a hidden view, the single visible view is used instead.
            if (!this._viewinfo[viewName].Visible)
            {
                viewName = this.GetVisibleViewName();
            }

            if (!string.IsNullOrEmpty(viewName))
            {
                // Get all hidden views
                List<ViewInfo> hiddenViews = this._viewinfo.Values.Where(hdv => !hdv.Visible).ToList();

                foreach (var hidViewName in hiddenViews)
                {
                    hidViewName.LinkedVisibleViewName = viewName;
                }
            }
        }

        /// <summary>
        /// Synchronizes the views
        /// </summary>
        /// <param name="basedOnViewName">
        /// name of the view
        /// </param>
        public void SynchronizeViews(string basedOnViewName)
        {
        }

        /// <summary>
        /// Clears the list data
        /// </summary>
        public void ClearListData()
        {
            if (this._viewinfo != null)
            {
                foreach (var viewinfo in this._viewinfo.Values)
                {
                    this.ClearListData(viewinfo.ViewName);
                }
            }
        }

        /// <summary>
        /// Clears the list data
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        public void ClearListData(string viewName)
        {
            if (this._viewinfo[viewName].ListData != null)
            {
                foreach (var viewData in this._viewinfo[viewName].ListData)
                {
                    viewData.Clear();
                }

                this._viewinfo[viewName].ListData.Clear();
                // Resets the cached default so that the next SetListData or GetDefaultViewData
                // works it out again from the new list.
                this._viewinfo[viewName].ColumnDefault = null;
            }
        }

        /// <summary>
        /// Gets the column default
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <returns>
        /// returns the view name
        /// </returns>
        public string GetColumnDefault(string viewName)
        {
            // A cached default is returned as is. Only a null default is resolved from the context
            // data, and the result is cached.
            string columnDefault = this._viewinfo[viewName].ColumnDefault;
            if (columnDefault == null)
            {
                if (this._viewinfo[viewName].ColumnType == (ViewType)Enum.Parse(typeof(ViewType), "combobox") && this.ContextData["CCT_DEFAULT_VALUE_" + viewName] != null)
                {
                    columnDefault = this._viewinfo[viewName].ColumnDefault = this.ContextData["CCT_DEFAULT_VALUE_" + viewName].ToString();
                }
                else if (this._viewinfo[viewName].ColumnType == (ViewType)Enum.Parse(typeof(ViewType), "checkbox"))
                {
                    if (this.ContextData["CCT_DEFAULT_VALUE_" + viewName] != null)
                    {
                        columnDefault = this._viewinfo[viewName].ColumnDefault = this.ContextData["CCT_DEFAULT_VALUE_" + viewName].ToString();
                    }
                    else
                    {
                        // For a checkbox without a configured default, the off-state value is
                        // used. This expects "CCT_OFF_STATE_VALUE_" plus the view name to be
                        // present in ContextData.
                        columnDefault = this._viewinfo[viewName].ColumnDefault = this.ContextData["CCT_OFF_STATE_VALUE_" + viewName].ToString();
                    }
                }
            }

            return columnDefault;
        }

        /// <summary>
        /// Gets the default view data
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <returns>
        /// returns the view data
        /// </returns>
        public string GetDefaultViewData(long instance, string viewName)
        {
            // The default is resolved only when none is cached and the view has list data. The
            // first branch that matches wins, and the result is cached, with null stored as an
            // empty string.
            string defaultValue = this._viewinfo[viewName].ColumnDefault;
            if (defaultValue == null && this._viewinfo[viewName].ListData != null)
            {
                // An empty choice in the list makes an empty string the default.
                if (this._viewinfo[viewName].IsEmptyQuotePresent)
                {
                    defaultValue = string.Empty;
                }
                else if (!this._viewinfo[viewName].Visible && !string.IsNullOrEmpty(this._viewinfo[viewName].LinkedVisibleViewName) && this.GetViewInfo(this._viewinfo[viewName].LinkedVisibleViewName).IsEmptyQuotePresent)
                {
                    int index = this.GetViewInfo(this._viewinfo[viewName].LinkedVisibleViewName).ListData.FindIndex(ld => ld.Value == string.Empty);
                    defaultValue = this._viewinfo[viewName].ListData[index].Value;
                }
                else if (this.ContextData["CCT_DEFAULT_VALUE"] != null)
                {
                    defaultValue = this.ContextData["CCT_DEFAULT_VALUE"].ToString();
                }
                else if (this.ContextData["CCT_OFF_STATE_VALUE"] != null)
                {
                    defaultValue = this.ContextData["CCT_OFF_STATE_VALUE"].ToString();
                }
                else if (this._viewinfo[viewName].ColumnType == (ViewType)Enum.Parse(typeof(ViewType), "combobox") && !string.IsNullOrEmpty(Convert.ToString(this.ContextData["CCT_DEFAULT_VALUE_" + viewName])))
                {
                    defaultValue = this.ContextData["CCT_DEFAULT_VALUE_" + viewName].ToString();
                }
                else if (this._viewinfo[viewName].ColumnType == (ViewType)Enum.Parse(typeof(ViewType), "checkbox"))
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(this.ContextData["CCT_DEFAULT_VALUE_" + viewName])))
                    {
                        defaultValue = this.ContextData["CCT_DEFAULT_VALUE_" + viewName].ToString();
                    }
                    else
                    {
                        defaultValue = this.ContextData["CCT_OFF_STATE_VALUE_" + viewName].ToString();
                    }
                }
                else if (this._viewinfo[viewName].ListData.Count() > 0 && this._viewinfo[viewName].ListData.Count() > 0)
                {
                    // Context data is null
                    defaultValue = this._viewinfo[viewName].ListData[0].Value;
                }

                this._viewinfo[viewName].ColumnDefault = defaultValue = defaultValue ?? string.Empty;
            }

            // Callers never receive null. Views without list data get an empty string, and that
            // value is not cached.
            defaultValue = defaultValue ?? string.Empty;
            return defaultValue;
        }

        /// <summary>
        /// Sets the default value
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <param name="value">
        /// view value
        /// </param>
        /// <param name="overwritable">
        /// overwritable
        /// </param>
        public void SetDefaultValue(string viewName, string value, bool overwritable)
        {
            if (this._viewinfo.ContainsKey(viewName))
            {
                this._viewinfo[viewName].DefaultValue = value;
                this._viewinfo[viewName].IsOverwritable = overwritable;
            }
        }

        /// <summary>
        /// Gets the default value
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <returns>
        /// Return the value of the default view name
        /// </returns>
        public string GetDefaultValue(string viewName)
        {
            if (this._viewinfo.ContainsKey(viewName))
            {
                return this._viewinfo[viewName].DefaultValue;
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the overwrite flag
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <returns>
        /// Determines whether the overwrite flag is set
        /// </returns>
        public bool GetOverwriteFlag(string viewName)
        {
            return this._viewinfo.ContainsKey(viewName) && this._viewinfo[viewName].IsOverwritable;
        }

        /// <summary>
        /// Gets view info
        /// </summary>
        public Dictionary<string, ViewInfo> Views
        {
            get
            {
                return this._viewinfo;
            }
        }

        /// <summary>
        /// Sets the column properties
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <param name="columnType">
        /// column type
        /// </param>
        /// <param name="linkedHiddenView">
        /// linked to hidden view
        /// </param>
        public void SetColumnProperties(string viewName, string columnType, string linkedHiddenView)
        {
            if (!this._viewinfo.ContainsKey(viewName))
            {
                this._viewinfo.Add(viewName, new ViewInfo(viewName));
            }

            // The column type must be the exact name of a ViewType member, otherwise Enum.Parse
            // throws ArgumentException. The linked hidden view is created if needed, takes the
            // same type and points back to this view.
            this._viewinfo[viewName].ColumnType = (ViewType)Enum.Parse(typeof(ViewType), columnType);

            if (!string.IsNullOrEmpty(linkedHiddenView))
            {
                if (!this._viewinfo.ContainsKey(linkedHiddenView))
                {
                    this._viewinfo.Add(linkedHiddenView, new ViewInfo(linkedHiddenView));
                }

                this._viewinfo[linkedHiddenView].LinkedVisibleViewName = viewName;
                this._viewinfo[linkedHiddenView].ColumnType = (ViewType)Enum.Parse(typeof(ViewType), columnType);
            }
        }

        /// <summary>
        /// Gets the cell view data
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <returns>
        /// return cell view data
        /// </returns>
        public ViewData GetCellViewData(long instance, string viewName)
        {
            var row = this.GetInstanceData(instance);
            if (row != null)
            {
                return row.GetCellViewData(viewName);
            }

            return null;
        }

        /// <summary>
        /// Gets the view data
        /// </summary>
        /// <param name="rowInstance">
        /// Row instance
        /// </param>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <returns>
        /// returns view name
        /// </returns>
        public string GetViewData(RowInstanceData rowInstance, string viewName)
        {
            return rowInstance.GetViewValue(viewName);
        }

        /// <summary>
        /// Adds the new instance
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        public void AddNewInstance(long instance)
        {
            this._rowInstance.Add(new RowInstanceData(instance));
        }

        /// <summary>
        /// Add new instance 
        /// </summary>
        /// <param name="rowInstance">
        /// instance
        /// </param>
        public void AddNewInstance(RowInstanceData rowInstance)
        {
            this._rowInstance.Add(rowInstance);
        }

        /// <summary>
        /// Gets the number of the instances
        /// </summary>
        /// <returns>
        /// returns number of instance
        /// </returns>
        public long GetNoOfInstances()
        {
            return this._rowInstance.Count();
        }

        /// <summary>
        /// Determines whether the instance exists
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <returns>
        /// returns true if exists
        /// </returns>
        public bool Contains(long instance)
        {
            if (this._rowInstance.Count > instance)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the row selection
        /// </summary>
        public void ClearRowSelection()
        {
            foreach (RowInstanceData rd in this._rowInstance)
            {
                rd.RowSelected = false;
            }
        }

        /// <summary>
        /// Selects the row
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <param name="selected">
        /// Selected
        /// </param>
        public void SelectRow(long instance, bool selected)
        {
            if (this._rowInstance.Count > instance)
            {
                this._rowInstance[Convert.ToInt32(instance)].RowSelected = selected;
            }
        }

        /// <summary>
        /// Determines whether the row is selected
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <returns>
        /// returns true if the instance is selected
        /// </returns>
        public bool IsRowSelected(long instance)
        {
            return this._rowInstance.Count > instance && this._rowInstance[Convert.ToInt32(instance)].RowSelected ? true : false;
        }

        /// <summary>
        /// Gets the selected row indices
        /// </summary>
        /// <returns>
        /// returns the selected indices
        /// </returns>
        public IEnumerable<long> GetSelectedRowIndices()
        {
            foreach (var selRow in this.GetSelectedRows())
            {
                // Reports each selected row's 0-based position in the current row order.
                yield return this._rowInstance.FindIndex(ri => ri == selRow);
            }
        }

        /// <summary>
        /// Gets the number of selected rows
        /// </summary>
        /// <returns>
        /// returns number of rows
        /// </returns>
        public long GetNumSelectedRows()
        {
            return this.GetSelectedRows().Count();
        }

        /// <summary>
        /// Gets the Nth selected row
        /// </summary>
        /// <param name="selectedInstance">
        /// selected instance
        /// </param>
        /// <returns>
        /// returns the selected instance
        /// </returns>
        public long GetNthSelectedRow(long selectedInstance)
        {
            var selectedRows = this.GetSelectedRows();
            // selectedInstance is 0-based, while the result is the row's 1-based position. 0 means
            // there is no such selected row. For example, with rows 0, 2 and 5 selected, an
            // argument of 1 returns 3.
            if ((selectedRows.Count() - 1) >= selectedInstance)
            {
                return this._rowInstance.IndexOf(selectedRows[Convert.ToInt32(selectedInstance)]) + 1;
            }

            return 0;
        }

        /// <summary>
        /// Sorts the data
        /// </summary>
        /// <param name="comparer">
        /// Specifies a method that compares two objects. 
        /// </param>
        public void SortData(IComparer<RowInstanceData> comparer)
        {
            this._rowInstance.Sort(comparer);
        }

        /// <summary>
        /// Determines whether the row is updatable
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <returns>
        /// returns true if the row is updatable
        /// </returns>
        public bool IsRowUpdatable(long instance)
        {
            // Rows that are out of range, or where there are no rows, count as updatable. Only an
            // existing row marked not updatable returns false.
            return (this._rowInstance.Count > 0 && this._rowInstance.Count > instance && !this._rowInstance[Convert.ToInt32(instance)].RowUpdatable) ? false : true;
        }

        /// <summary>
        /// Determines whether the cell is updatable
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <returns>
        /// returns true if the cell is updateable
        /// </returns>
        public bool IsCellUpdatable(long instance, string viewName)
        {
            // A cell is reported as updatable when its row is out of range or not updatable, or
            // when the cell has no data. Otherwise the cell's own flag decides.
            return this._rowInstance.Count <= 0 || this._rowInstance.Count <= instance || !this._rowInstance[Convert.ToInt32(instance)].RowUpdatable || this._rowInstance[Convert.ToInt32(instance)].GetCellViewData(viewName) == null || this._rowInstance[Convert.ToInt32(instance)].GetCellViewData(viewName).CellUpdatable;
        }

        /// <summary>
        /// Deletes the selected instance
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        public void DeleteSelectedInstance(long instance)
        {
            // Removal shifts every later row down one index, so stored indices and selected-row
            // positions taken before this call no longer line up.
            this._rowInstance.RemoveAt(Convert.ToInt32(instance));
        }

        /// <summary>
        /// Add a new deleted instance
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <param name="actualInstance">
        /// actual instance
        /// </param>
        public void AddNewDeletedInstance(long instance, long actualInstance)
        {
            if (this._deletedRowInstance == null)
            {
                this._deletedRowInstance = new List<RowInstanceData>();
            }

            // Adds one placeholder row only when the deleted list does not yet reach this index,
            // so repeated calls for the same index do not add duplicates.
            if (this._deletedRowInstance.Count <= instance)
            {
                this._deletedRowInstance.Add(new RowInstanceData(actualInstance));
            }
        }

        /// <summary>
        /// Addes the deleted instance
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        public void AddDeletedInstance(long instance)
        {
            if (this._deletedRowInstance == null)
            {
                this._deletedRowInstance = new List<RowInstanceData>();
            }

            // The same row object is shared with the live list. It is not copied, so removing it
            // from the live rows afterwards leaves it intact here.
            this._deletedRowInstance.Add(this._rowInstance[Convert.ToInt32(instance)]);
        }

        /// <summary>
        /// Sets the deleted instance view data
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <param name="viewValue">
        /// value of the view
        /// </param>
        public void SetDelInsViewData(long instance, string viewName, string viewValue)
        {
            if (string.CompareOrdinal(viewName, "modeflag") == 0)
            {
                this.SetDelInstModeFlag(instance, viewValue);
            }
            else
            {
                this._deletedRowInstance[Convert.ToInt32(instance)].SetViewValue(viewName, viewValue);
            }
        }

        /// <summary>
        /// Cleares the deleted instance
        /// </summary>
        public void ClearDeletedInstances()
        {
            if (this._deletedRowInstance != null)
            {
                this._deletedRowInstance.Clear();
            }
        }

        /// <summary>
        /// Gets the number of deleted instance
        /// </summary>
        /// <returns>
        /// returns the number of instances
        /// </returns>
        public long GetNumDeletedInst()
        {
            if (this._deletedRowInstance != null)
            {
                return this._deletedRowInstance.Count;
            }

            return 0;
        }

        /// <summary>
        /// Gets the deleted instance view data
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <returns>
        /// returns deleted instance
        /// </returns>
        public string GetDelInstViewData(long instance, string viewName)
        {
            if (string.CompareOrdinal(viewName, "modeflag") == 0)
            {
                return this.GetDelInstModeFlag(instance);
            }
            else if (this._deletedRowInstance != null && this._deletedRowInstance[Convert.ToInt32(instance)] != null && this._deletedRowInstance[Convert.ToInt32(instance)].GetCellViewData(viewName) != null)
            {
                return this._deletedRowInstance[Convert.ToInt32(instance)].GetCellViewData(viewName).Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets kthe deleted instance
        /// </summary>
        /// <param name="instance">
        /// instance
        /// </param>
        /// <returns>
        /// returns in string
        /// </returns>
        public string GetDelInstModeFlag(long instance)
        {
            if (this._deletedRowInstance != null && this._deletedRowInstance[Convert.ToInt32(instance)] != null)
            {
                return this._deletedRowInstance[Convert.ToInt32(instance)].ModeFlag;
            }

            throw new Exception(string.Format("Deleted Instance - {0} not found", instance));
        }

        /// <summary>
        /// Sets the delted instance
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <param name="value">
        /// value
        /// </param>
        public void SetDelInstModeFlag(long instance, string value)
        {
            if (this._deletedRowInstance != null && this._deletedRowInstance[Convert.ToInt32(instance)] != null)
            {
                this._deletedRowInstance[Convert.ToInt32(instance)].ModeFlag = value;
            }
        }

        /// <summary>
        /// Gets the mode flage instaced 
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <returns>
        /// return the mode flag
        /// </returns>
        public string GetModeFlag(long instance)
        {
            if (this._rowInstance.Count > instance)
            {
                return this._rowInstance[Convert.ToInt32(instance)].ModeFlag;
            }

            throw new Exception(string.Format("Instance - {0} not found", instance));
        }

        /// <summary>
        /// Sets the mode flag
        /// </summary>
        /// <param name="instance">
        /// Instaned
        /// </param>
        /// <param name="value">
        /// view value
        /// </param>
        public void SetModeFlag(long instance, string value)
        {
            this._rowInstance[Convert.ToInt32(instance)].ModeFlag = value;
        }

        /// <summary>
        /// Gets the total number of instances
        /// </summary>
        /// <returns>
        /// returns the total number of instances
        /// </returns>
        public long GetTotalNoOfInstances()
        {
            // Counts live rows and deleted rows together.
            return this.GetNoOfInstances() + this.GetNumDeletedInst();
        }

        /// <summary>
        /// Sets the column propeties
        /// </summary>
        /// <param name="setter">
        /// Setter
        /// </param>
        /// <param name="propertyName">
        /// Name of the property
        /// </param>
        /// <param name="value">
        /// value of the property
        /// </param>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        public void SetColumnProperty(PropertySetter setter, PropertyNames propertyName, string value, string viewName)
        {
            // The view must already be registered, otherwise the dictionary throws
            // KeyNotFoundException.
            this._viewinfo[viewName].PropertySet = this._viewinfo[viewName].PropertySet ?? new PropertySet();
            this._viewinfo[viewName].PropertySet.SetProperty(setter, propertyName, value);
        }

        /// <summary>
        /// Sets the row property
        /// </summary>
        /// <param name="setter">
        /// Setter
        /// </param>
        /// <param name="propertyName">
        /// property name
        /// </param>
        /// <param name="value">
        /// value of the property
        /// </param>
        /// <param name="instance">
        /// Instance
        /// </param>
        public void SetRowProperty(PropertySetter setter, PropertyNames propertyName, string value, long instance)
        {
            // The row must exist. The instance is a 0-based index into the live rows.
            this._rowInstance[Convert.ToInt32(instance)].RowProperty = this._rowInstance[Convert.ToInt32(instance)].RowProperty ?? new PropertySet();
            this._rowInstance[Convert.ToInt32(instance)].RowProperty.SetProperty(setter, propertyName, value);
        }

        /// <summary>
        /// Sets the cell property
        /// </summary>
        /// <param name="setter">
        /// Setter
        /// </param>
        /// <param name="propertyName">
        /// name of the property
        /// </param>
        /// <param name="value">
        /// value of the property
        /// </param>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <param name="instance">
        /// Instance
        /// </param>
        public void SetCellProperty(PropertySetter setter, PropertyNames propertyName, string value, string viewName, long instance)
        {
            // The cell must already exist. GetCellViewData returns null for an unknown row or
            // cell.
            var cellViewData = this.GetCellViewData(instance, viewName);
            cellViewData.PropertySet = cellViewData.PropertySet ?? new PropertySet();
            cellViewData.PropertySet.SetProperty(setter, propertyName, value);
        }

        /// <summary>
        /// Adds the column property to xml
        /// </summary>
        /// <param name="viewInfo">
        /// The view Info.
        /// </param>
        /// <param name="xmlElement">
        /// xml
        /// </param>
        /// <param name="renderType">
        /// rendering mode
        /// </param>
        public void AddColumnPropertiesToXml(ViewInfo viewInfo, XmlElement xmlElement, Core.RenderType renderType)
        {
            // Properties of hidden columns are never written to the XML.
            if (viewInfo.Visible && viewInfo.PropertySet != null)
            {
                viewInfo.PropertySet.AddPropertiesToXml(xmlElement, renderType);
            }
        }

        /// <summary>
        /// Adds the property to Xml
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <param name="xmlElement">
        /// xml
        /// </param>
        /// <param name="renderType">
        /// rendering mode
        /// </param>
        public void AddRowPropertiesToXml(long instance, XmlElement xmlElement, Core.RenderType renderType)
        {
            if (this._rowInstance[Convert.ToInt32(instance)].RowProperty != null)
            {
                this._rowInstance[Convert.ToInt32(instance)].RowProperty.AddPropertiesToXml(xmlElement, renderType);
            }
        }

        /// <summary>
        /// Add cell property to xml
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <param name="xmlElement">
        /// xml
        /// </param>
        /// <param name="renderType">
        /// rendering mode
        /// </param>
        public void AddCellPropertiesToXml(string viewName, long instance, XmlElement xmlElement, Core.RenderType renderType)
        {
            // GetViewInfo throws for an unknown view, so it never returns null here. Hidden views
            // are skipped.
            ViewInfo viewInfo = this.GetViewInfo(viewName);
            if (viewInfo != null)
            {
                if (!viewInfo.Visible)
                {
                    return;
                }
            }

            var cellViewData = this.GetCellViewData(instance, viewName);
            if (cellViewData != null && cellViewData.PropertySet != null)
            {
                cellViewData.PropertySet.AddPropertiesToXml(xmlElement, renderType);
            }
        }

        /// <summary>
        /// Gets the instance data
        /// </summary>
        /// <param name="instance">
        /// Instance
        /// </param>
        /// <returns>
        /// returns the specified instance
        /// </returns>
        public RowInstanceData GetInstanceData(long instance)
        {
            if (this._rowInstance.Count > instance)
            {
                return this._rowInstance[Convert.ToInt32(instance)];
            }

            return null;
        }

        /// <summary>
        /// Gets Cloned InstanceData List
        /// </summary>
        /// <returns>
        /// The InstanceData List
        /// </returns>
        public List<RowInstanceData> GetClonedInstanceDataList()
        {
            if (this._rowInstance != null && this._rowInstance.Count > 0)
            {
                // GetRange returns a new list that holds the same row objects, so changes to a row
                // are seen through both lists.
                return this._rowInstance.GetRange(0, this._rowInstance.Count);
            }

            return new List<RowInstanceData>();
        }

        /// <summary>
        /// Sets Cloned InstanceData List
        /// </summary>
        /// <param name="ridList">
        /// The row instance data list
        /// </param>
        public void SetClonedInstanceDataList(List<RowInstanceData> ridList)
        {
            // Replaces every live row at once. The tree data and the deleted rows are left
            // unchanged.
            this._rowInstance = ridList.Clone() as List<RowInstanceData>;
        }

        /// <summary>
        /// Contains the instance data
        /// </summary>
        /// <param name="instanceData">
        /// instance data
        /// </param>
        /// <returns>
        /// returns true if the instance data was found
        /// </returns>
        public bool Contains(RowInstanceData instanceData)
        {
            if (this._rowInstance.Count > 0 && this._rowInstance.Contains(instanceData))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the visible view
        /// </summary>
        /// <returns>
        /// returns the visible view data
        /// </returns>
        private string GetVisibleViewName()
        {
            // SingleOrDefault allows at most one visible view. If more than one view is visible,
            // this throws.
            ViewInfo visibleView = this._viewinfo.SingleOrDefault(view => view.Value.Visible == true).Value;
            if (visibleView != null)
            {
                return visibleView.ViewName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the linked hidden views List
        /// </summary>
        /// <returns>
        /// returns the list view
        /// </returns>
        private List<ViewInfo> GetLinkedHiddenViewList()
        {
            return this.GetLinkedHiddenViewList(this.GetVisibleViewName());
        }

        /// <summary>
        /// Gets the linked hidden views
        /// </summary>
        /// <param name="viewName">
        /// name of the view 
        /// </param>
        /// <returns>
        /// returns the view name
        /// </returns>
        private List<ViewInfo> GetLinkedHiddenViewList(string viewName)
        {
            return this._viewinfo.Values.Where(hdv => !hdv.Visible && hdv.LinkedVisibleViewName == viewName).ToList();
        }

        /// <summary>
        /// Returns List of temporary instances
        /// </summary>
        /// <returns>
        /// returns list instance
        /// </returns>
        private List<RowInstanceData> GetSelectedRows()
        {
            return this._rowInstance.Where(ri => ri.RowSelected).ToList();
        }

        #region IDisposable members

        /// <summary>
        /// Clean up code
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Clean up code
        /// </summary>
        /// <param name="disposing">
        /// value
        /// </param>
        private void Dispose(bool disposing)
        {
        }
        #endregion

        /// <summary>
        /// Removes the Data instance for Xml Reload Workflow mode
        /// </summary>
        public void RemoveRowInstance()
        {
            this._rowInstance.Clear();
        }

        /// <summary>
        /// Gets the property
        /// </summary>
        /// <returns>
        /// returns tree column data model
        /// </returns>
        public string TreeColumn
        {
            get
            {
                return this._treeColumn;
            }
        }

        /// <summary>
        /// Gets the root nodes from treeview
        /// </summary>
        /// <returns>
        /// returns the root node
        /// </returns>
        public List<long> GetRootNodes()
        {
            // Roots are nodes without a parent id. This includes placeholder parents that never
            // had their own row, whose instance stays at the VWTreeNode default.
            return this._treeData.Where(pn => string.IsNullOrEmpty(pn.Value.ParentNodeId)).Select(pn => pn.Value.NodeInstance).ToList();
        }

        /// <summary>
        /// Gets the tree node instance
        /// </summary>
        /// <param name="nodeId">
        /// node id
        /// </param>
        /// <returns>
        /// returns the node
        /// </returns>
        public long GetTreeNodeInstance(string nodeId)
        {
            return this._treeData[nodeId].NodeInstance;
        }

        /// <summary>
        /// Gets the node ID
        /// </summary>
        /// <param name="rowInstance">
        /// Instance
        /// </param>
        /// <returns>
        /// returns node id
        /// </returns>
        public string GetNodeId(long rowInstance)
        {
            var treeNode = this.GetTreeRowNode(rowInstance);
            return treeNode.GetViewValue("__nodeid");
        }

        /// <summary>
        /// Determines whether it has siblings
        /// </summary>
        /// <param name="nodeId">
        /// node id
        /// </param>
        /// <returns>
        /// returns true if it has siblings
        /// </returns>
        public bool HasSiblings(string nodeId)
        {
            return this._treeData[nodeId].HasSiblings;
        }

        /// <summary>
        /// Gets the sibling
        /// </summary>
        /// <param name="nodeId">
        /// node id
        /// </param>
        /// <returns>
        /// returns the sibling list
        /// </returns>
        public List<string> GetSiblings(string nodeId)
        {
            return this._treeData[nodeId].Siblings;
        }

        /// <summary>
        /// Adds the view info
        /// </summary>
        /// <param name="viewName">
        /// name of the view
        /// </param>
        /// <param name="visible">
        /// visible status
        /// </param>
        /// <param name="dataType">
        /// nature of the data
        /// </param>
        /// <param name="helpView">
        /// help view
        /// </param>
        /// <param name="precisionValue">
        /// precision value
        /// </param>
        /// <param name="isTreeColumn">
        /// whether to use tree column
        /// </param>
        public void AddViewInfo(string viewName, bool visible, string dataType, string helpView, string precisionValue, bool isTreeColumn)
        {
            // The first call already creates the view and resets its filter and default. The
            // repeated steps below leave the same state and add only the tree column mark.
            this.AddViewInfo(viewName, visible, dataType, helpView, precisionValue);

            if (this._viewinfo.ContainsKey(viewName))
            {
                this._viewinfo[viewName].Visible = visible;
                this._viewinfo[viewName].DataType = dataType;
                this._viewinfo[viewName].HelpView = helpView;
                this._viewinfo[viewName].PrecisionValue = precisionValue;
            }
            else
            {
                this._viewinfo.Add(viewName, new ViewInfo(viewName, visible, dataType, helpView, precisionValue));
            }

            if (isTreeColumn)
            {
                // Only one tree column is kept, and the last call that marks a view wins.
                this._treeColumn = viewName;
            }

            this._viewinfo[viewName].FilterValue = string.Empty;
            this._viewinfo[viewName].FilterCondition = string.Empty;
            this._viewinfo[viewName].DefaultValue = string.Empty;
        }

        /// <summary>
        /// Gets the tree row node
        /// </summary>
        /// <param name="rowInstance">
        /// instance
        /// </param>
        /// <returns>
        /// returns the tree row
        /// </returns>
        private RowInstanceData GetTreeRowNode(long rowInstance)
        {
            return this._rowInstance[Convert.ToInt32(rowInstance)];
        }
    }
}
