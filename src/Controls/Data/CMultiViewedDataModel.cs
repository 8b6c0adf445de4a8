/*
 * Adds the setup calls for the multi-valued model: creating views, pairing a hidden view with its
 * visible one, marking synchronize targets, caching column defaults from context values, and
 * attaching per-view properties. All of them work on the one views dictionary, and Views hands out
 * that same object, so changes made through it reach the model.
 */
using System;
using Norvano.VW.RT.Web.Controls.Property;
using System.Collections.Generic;
using System.Web;

namespace Norvano.VW.RT.Web.Controls.Data
{
    [Serializable]
    internal class CMultiViewedDataModel : CMultiValuedDataModel, IMultiViewedDataModel
    {
        public Dictionary<string, ViewInfo> Views
        {
            get
            {
                return _viewinfo;
            }
        }

        /// <summary>
        /// Unlike GetDefaultViewData, this needs no list, accepts an empty combobox default and has
        /// no first-entry fallback. It therefore returns null for a view that is neither a combobox
        /// nor a checkbox and has no default yet.
        /// </summary>
        public string GetColumnDefault(string viewName)
        {
            string valueData = _viewinfo[viewName].ColumnDefault;
            if (valueData == null)
            {
                if (_viewinfo[viewName].ColumnType == ViewType.combobox
                        && ContextData["CCT_DEFAULT_VALUE_" + viewName] != null)
                {
                    valueData = _viewinfo[viewName].ColumnDefault = ContextData["CCT_DEFAULT_VALUE_" + viewName].ToString();
                }
                else if (_viewinfo[viewName].ColumnType == ViewType.checkbox)
                {

                    if (ContextData["CCT_DEFAULT_VALUE_" + viewName] != null)
                    {
                        valueData = _viewinfo[viewName].ColumnDefault = ContextData["CCT_DEFAULT_VALUE_" + viewName].ToString();
                    }
                    else
                    {
                        valueData = _viewinfo[viewName].ColumnDefault = ContextData["CCT_OFF_STATE_VALUE_" + viewName].ToString();
                    }
                }
            }
            return valueData;
        }

        public void SetSynchronizeView(string sourceViewName, string syncViewName)
        {
            // Both views must already exist, or the call does nothing. The target is flagged so
            // SetViewData writes it only through its source.
            if (_viewinfo.ContainsKey(sourceViewName) && _viewinfo.ContainsKey(syncViewName))
            {
                _viewinfo[sourceViewName].SynchronizeView = syncViewName;
                _viewinfo[syncViewName].IsSynchronizeView = true;
            }
        }

        public void SetViewAttributes(string viewName, ViewType columnType, string linkedHiddenView)
        {
            if (!_viewinfo.ContainsKey(viewName))
            {
                _viewinfo.Add(viewName, new ViewInfo(viewName));
            }
            _viewinfo[viewName].ColumnType = columnType;

            // The hidden companion is created if missing, then takes the visible view's name and
            // column type.
            if (!string.IsNullOrEmpty(linkedHiddenView))
            {
                if (!_viewinfo.ContainsKey(linkedHiddenView))
                {
                    _viewinfo.Add(linkedHiddenView, new ViewInfo(linkedHiddenView));
                }
                _viewinfo[linkedHiddenView].LinkedVisibleViewName = viewName;
                _viewinfo[linkedHiddenView].ColumnType = columnType;
            }
        }

        public void SetColumnProperty(PropertySetter setter, PropertyNames propertyName, string value, string viewName)
        {
            // Creates the property set on first use, and an unknown view name throws
            // KeyNotFoundException.
            _viewinfo[viewName].PropertySet = _viewinfo[viewName].PropertySet ?? new PropertySet();
            _viewinfo[viewName].PropertySet.SetProperty(setter, propertyName, value);
        }
    }
}
