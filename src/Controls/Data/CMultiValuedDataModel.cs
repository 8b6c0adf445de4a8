/*
 * Keeps an ordered list of allowed values for each view, with a cached default, and stores row
 * cell values so that setting one view moves every view linked to the same visible view to the
 * same list position. SetListData loads the lists. SetViewData snaps a value to a list entry and
 * spreads its 1-based position. GetViewData fills empty cells from GetDefaultViewData, which
 * caches its pick. All methods share the base model's views dictionary and row list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norvano.VW.RT.Web.Controls.Data
{
    [Serializable]
    internal class CMultiValuedDataModel : CDataModel, IMultiValuedDataModel
    {
        /// <summary>
        /// Appends one entry per call, and instance matters only when it is 1, which starts a fresh
        /// list. The first value becomes the default, but an empty value anywhere takes over.
        /// Example: "A", "", "B" give the list A, "", B, the default "", and IsEmptyQuotePresent
        /// set.
        /// </summary>
        public void SetListData(string viewName, long instance, string listValue)
        {
            ViewInfo vInfo = GetViewInfo(viewName);

            // Instance 1 wipes the earlier list and its default, so a reload needs no separate
            // clear call.
            if (instance == 1 && vInfo.ListData != null && vInfo.ListData.Count >= 0)
            {
                ClearListData(viewName);
                vInfo.IsEmptyQuotePresent = false;
            }
            if (vInfo.ListData == null)
            {
                vInfo.ListData = new List<ViewData>();
            }
            vInfo.ListData.Add(new ViewData(listValue));

            if (listValue == string.Empty)
            {
                vInfo.ColumnDefault = listValue;
                vInfo.IsEmptyQuotePresent = true;

            }
            if (vInfo.ColumnDefault == null)
            {
                vInfo.ColumnDefault = listValue;
            }
        }

        /// <summary>
        /// instance is 1-based. A position past the end throws, and so does a list that was never
        /// loaded.
        /// </summary>
        public string GetListData(string viewName, long instance)
        {
            ViewInfo vInfo = GetViewInfo(viewName);

            if (vInfo.ListData == null)
            {
                throw new Exception(string.Format("List Data not initialized for the view name - {0}", viewName));
            }

            if (vInfo.ListData.Count >= instance)
            {
                ViewData viewData = vInfo.ListData[System.Convert.ToInt32(instance) - 1];
                return viewData.Value;
            }
            throw new Exception(string.Format("List Data not found for the view name - {0} and instance - {1}", viewName, instance));
        }

        /// <summary>
        /// Indexes the dictionary directly, so an unknown view throws KeyNotFoundException instead
        /// of returning zero.
        /// </summary>
        public long GetNumberOfListData(string viewName)
        {
            if (_viewinfo[viewName].ListData == null)
            {
                return 0;
            }
            return _viewinfo[viewName].ListData.Count;
        }

        public virtual void SetViewData(long instance, string viewName, string value)
        {
            // Adds at most one row per call, at the next index, so rows must be created in order.
            if (_rowInstance.Count == 0 || _rowInstance.Count <= instance)
            {
                _rowInstance.Add(new RowInstanceData(instance));
            }
            ViewInfo runtimeViewInfo;
            // An unknown view name skips synchronizing and list matching, and only the row is
            // created.
            if (_viewinfo.ContainsKey(viewName))
            {
                runtimeViewInfo = _viewinfo[viewName];
                if (!runtimeViewInfo.IsSynchronizeView)
                {
                    _rowInstance[System.Convert.ToInt32(instance)].SetViewValue(viewName, value);
                }

                // Follows at most two synchronize links: for A to B to C, a value set on A reaches
                // B and C, and nothing further along is written.
                if (!string.IsNullOrEmpty(runtimeViewInfo.SynchronizeView))
                {
                    _rowInstance[Convert.ToInt32(instance)].SetViewValue(runtimeViewInfo.SynchronizeView, value);
                    runtimeViewInfo = _viewinfo[runtimeViewInfo.SynchronizeView];
                    if (!string.IsNullOrEmpty(runtimeViewInfo.SynchronizeView))
                    { 
                        _rowInstance[Convert.ToInt32(instance)].SetViewValue(runtimeViewInfo.SynchronizeView, value);
                    }
                }
            }

            // Only views with a loaded, non-empty list are matched, and other views keep the value
            // as given.
            if (_viewinfo.ContainsKey(viewName)
                && _viewinfo[viewName].ListData != null
                && _viewinfo[viewName].ListData.Count > 0)
            {
                int i = _viewinfo[viewName].ListData.FindIndex(ld => string.CompareOrdinal(ld.Value, value) == 0);
                if (i == -1)
                {
                    // Loose match that ignores case, surrounding spaces, or both. Example: with
                    // the list Open, Closed, the value " closed " fails the exact, case-only and
                    // trim-only tests, then matches Closed at index 1.
                    i = _viewinfo[viewName]
                        .ListData.FindIndex(
                            ld =>
                            string.CompareOrdinal(ld.Value.ToUpperInvariant(), value.ToUpperInvariant()) == 0
                            || string.CompareOrdinal(ld.Value.Trim(), value.Trim()) == 0
                            || string.CompareOrdinal(ld.Value.ToUpperInvariant().Trim(), value.ToUpperInvariant().Trim()) == 0);


                    if (i == -1)
                    {
                        // Nothing matches, so the cell is reset to the default. i becomes the
                        // default's index, or -1 if the default is not in the list.
                        _rowInstance[Convert.ToInt32(instance)].SetViewValue(viewName, GetDefaultViewData(instance, viewName));
                        i = _viewinfo[viewName].ListData.FindIndex(ld => string.CompareOrdinal(ld.Value, GetDefaultViewData(instance, viewName)) == 0);
                    }

                    else
                    {
                        // Stores the list's own spelling, so " closed " is saved as Closed. i is
                        // 0-based here, hence i + 1.
                        _rowInstance[Convert.ToInt32(instance)].SetViewValue(viewName, GetListData(viewName, i + 1));
                    }
                }
                // i becomes the 1-based position for GetListData. If the default is not in the
                // list, i is -1 before this and 0 after, and the linked views are left as they are.
                i++;
                if (i == 0)
                {
                    return;
                }

                string visibleViewName = viewName;
                if (!_viewinfo[viewName].Visible)
                {
                    // A hidden view copies its position to its visible view first. With no visible
                    // view linked, the name is empty and the group update below is skipped.
                    visibleViewName = _viewinfo[viewName].LinkedVisibleViewName;
                    if (!string.IsNullOrEmpty(visibleViewName) 
                        && GetViewInfo(visibleViewName).ListData != null
                        && GetViewInfo(visibleViewName).ListData.Count > 0)
                    {
                        _rowInstance[Convert.ToInt32(instance)].SetViewValue(visibleViewName, GetListData(visibleViewName, i));
                    }
                }

                if (!string.IsNullOrEmpty(visibleViewName))
                {
                    // Includes every view linked to the visible view, the starting one too. Each
                    // of their lists needs at least i entries, or GetListData throws.
                    IEnumerable<ViewInfo> linkedViews = _viewinfo.Values.Where(view => view.LinkedVisibleViewName == visibleViewName);

                    foreach (ViewInfo linkedView in linkedViews)
                    {
                        if (linkedView.ListData != null && linkedView.ListData.Count > 0)
                        { 
                            _rowInstance[Convert.ToInt32(instance)].SetViewValue(linkedView.ViewName, GetListData(linkedView.ViewName, i));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored cell, or an empty string for unknown views. An empty cell outside a
        /// listeditbox is filled with GetDefaultViewData and written back for checkboxes or for
        /// list views without an empty entry. A missing row is filled for checkboxes and for any
        /// list view.
        /// </summary>
        public virtual string GetViewData(long instance, string viewName)
        {
            string viewData = string.Empty;

            if (_viewinfo.ContainsKey(viewName))
            {
                if (_rowInstance.Count != 0 && _rowInstance.Count > instance)
                {
                    viewData = _rowInstance[System.Convert.ToInt32(instance)].GetViewValue(viewName);
                    if (GetViewInfo(viewName).ColumnType != ViewType.listeditbox
                        && string.IsNullOrEmpty(viewData)
                        && ((GetViewInfo(viewName).ListData != null
                        && GetViewInfo(viewName).ListData.Count > 0 && !GetViewInfo(viewName).IsEmptyQuotePresent)
                        || (GetViewInfo(viewName).ColumnType == ViewType.checkbox)))
                    {
                        viewData = GetDefaultViewData(instance, viewName);
                        // Writing back through SetViewData also moves linked views to the
                        // default's position.
                        SetViewData(instance, viewName, viewData);
                    }
                }
                else
                {
                    if ((GetViewInfo(viewName).ListData != null && GetViewInfo(viewName).ListData.Count > 0)
                        || GetViewInfo(viewName).ColumnType == ViewType.checkbox)
                    {
                        viewData = GetDefaultViewData(instance, viewName);
                        SetViewData(instance, viewName, viewData);
                    }
                }
            }
            return viewData;
        }

        /// <summary>
        /// Returns the cached ColumnDefault if set. Otherwise, for a view with a list, it takes the
        /// first rule that applies: an empty list entry, the hidden entry matching a linked visible
        /// view's empty entry, the shared context default or off-state value, a per-view combobox
        /// default, a per-view checkbox default or off-state, and finally the first entry. The
        /// result, an empty string included, stays cached until ClearListData resets it.
        /// </summary>
        public string GetDefaultViewData(long instance, string viewName)
        {
            string valueData = _viewinfo[viewName].ColumnDefault;
            if (valueData == null && _viewinfo[viewName].ListData != null)
            {
                if (_viewinfo[viewName].IsEmptyQuotePresent)
                {
                    valueData = string.Empty;
                }
                else if
                    (!_viewinfo[viewName].Visible
                    && !string.IsNullOrEmpty(_viewinfo[viewName].LinkedVisibleViewName)
                    && GetViewInfo(_viewinfo[viewName].LinkedVisibleViewName).IsEmptyQuotePresent)
                {
                    // Keeps a hidden list aligned with a visible list that defaults to blank.
                    // Example: a visible list "", Red with a hidden list 0, 1 gives 0.
                    int index = GetViewInfo(_viewinfo[viewName].LinkedVisibleViewName).ListData.FindIndex(ld => ld.Value == string.Empty);
                    valueData = _viewinfo[viewName].ListData[index].Value;
                }
                else if (ContextData["CCT_DEFAULT_VALUE"] != null)
                {
                    valueData = ContextData["CCT_DEFAULT_VALUE"].ToString();
                }
                else if (ContextData["CCT_OFF_STATE_VALUE"] != null)
                {
                    valueData = ContextData["CCT_OFF_STATE_VALUE"].ToString();
                }
                else if (_viewinfo[viewName].ColumnType == ViewType.combobox
                    && ContextData["CCT_DEFAULT_VALUE_" + viewName] != null && ContextData["CCT_DEFAULT_VALUE_" + viewName].ToString() != string.Empty)
                {
                    valueData = ContextData["CCT_DEFAULT_VALUE_" + viewName].ToString();
                }
                else if (_viewinfo[viewName].ColumnType == ViewType.checkbox)
                {

                    if (ContextData["CCT_DEFAULT_VALUE_" + viewName] != null && ContextData["CCT_DEFAULT_VALUE_" + viewName].ToString() != string.Empty)
                    { 
                        valueData = ContextData["CCT_DEFAULT_VALUE_" + viewName].ToString();
                    }
                    else
                    {
                        valueData = ContextData["CCT_OFF_STATE_VALUE_" + viewName].ToString();
                    }
                }
                else if (_viewinfo[viewName].ListData.Count() > 0 && _viewinfo[viewName].ListData.Count() > 0)
                {
                    valueData = _viewinfo[viewName].ListData[0].Value;
                }

                _viewinfo[viewName].ColumnDefault = valueData = valueData == null ? string.Empty : valueData;
            }
            valueData = valueData == null ? string.Empty : valueData;
            return valueData;
        }

        /// <summary>
        /// With no linked hidden views, the result is an empty array.
        /// </summary>
        public string[] GetLinkedViewNames(string viewName)
        {
            List<ViewInfo> linkedHiddenViews = GetLinkedHiddenViewList(viewName);
            if (linkedHiddenViews != null)
            {
                string[] linkedHiddenNames = linkedHiddenViews.Select(hdvn => hdvn.ViewName).ToArray();
                return linkedHiddenNames;
            }
            return null;
        }

        /// <summary>
        /// Points every hidden view in the model at viewName, or at the base model's visible view
        /// name when viewName is hidden. An empty name changes nothing.
        /// </summary>
        public void SynchronizeLinkedView(string viewName)
        {
            if (!_viewinfo[viewName].Visible)
            {
                viewName = GetVisibleViewName();
            }

            if (!string.IsNullOrEmpty(viewName))
            {
                List<ViewInfo> linkedHiddenViews = _viewinfo.Values.Where(hdv => !hdv.Visible).ToList();
                foreach (ViewInfo linkedView in linkedHiddenViews)
                {
                    linkedView.LinkedVisibleViewName = viewName;
                }
            }
        }

        public void SynchronizeViews(string basedOnViewName)
        {

        }

        public void ClearListData()
        {
            if (_viewinfo != null)
            {
                foreach (ViewInfo viewInfo in _viewinfo.Values)
                {
                    ClearListData(viewInfo.ViewName);
                } 
            }
        }

        /// <summary>
        /// Resets the default so the next load picks a new one. IsEmptyQuotePresent is left for
        /// SetListData to reset.
        /// </summary>
        public void ClearListData(string viewName)
        {
            if (_viewinfo[viewName].ListData != null)
	        {
                foreach (ViewData viewData in _viewinfo[viewName].ListData)
                {
                    viewData.Clear();
                }
                _viewinfo[viewName].ListData.Clear();
                _viewinfo[viewName].ColumnDefault = null;
	        }
        }

        private List<ViewInfo> GetLinkedHiddenViewList()
        {
            string visibleView = GetVisibleViewName();
            return GetLinkedHiddenViewList(visibleView);
        }


        private List<ViewInfo> GetLinkedHiddenViewList(string viewName)
        {
            return _viewinfo.Values.Where(hdv => !hdv.Visible && hdv.LinkedVisibleViewName == viewName).ToList();
        }
    }
}
