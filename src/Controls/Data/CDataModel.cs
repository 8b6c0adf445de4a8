/*
 * Keeps the data behind one control: view definitions keyed by view name, the values of each row
 * instance, display properties and a context table. Single-argument and parameterless calls act on
 * the visible view, which is the one ViewInfo whose Visible flag is set, as found by
 * GetVisibleViewName. Values are written and read in row instance 0, which is created on the first
 * write, and a write to a view that has a SynchronizeView is copied to that linked view. The
 * Renderable, Updatable, Initializable and ReRenderable flags come from PropertySet once a
 * property has been set, and read as true before then.
 */
using Norvano.VW.RT.Web.Controls.Property;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Norvano.VW.RT.Web.Controls.Data
{
    /// <summary>        
    /// This class must have the data and be capable of all operations that are defined in IDataModel Class.
    /// All other classes must derive from this and override the required methods.
    /// </summary>
    [Serializable]
    internal class CDataModel : IDataModel, IDisposable
    {
        #region Public Properties

        public PropertySet PropertySet { get; set; }

        /// <summary>
        /// Context values by name, created empty in the constructor.
        /// </summary>
        public Hashtable ContextData { get; set; }

        /// <summary>
        /// Until a PropertySet exists, this flag and the three after it read true; the first
        /// SetControlProperty call creates one, and from then on the flags follow it.
        /// </summary>
        public Boolean Renderable
        {
            get
            {
                return PropertySet == null ? true : PropertySet.Renderable;
            }
        }

        public Boolean Updatable
        {
            get
            {
                return PropertySet == null ? true : PropertySet.Updatable;
            }
        }

        public Boolean Initializable
        {
            get
            {
                return PropertySet == null ? true : PropertySet.Initializable;
            }
        }

        public Boolean ReRenderable
        {
            get
            {
                return PropertySet == null ? true : PropertySet.ReRenderable;
            }
        }

        #endregion


        #region Protected/Friend Members

        /// <summary>
        /// Holds the view information of the associated control. For a multi-valued control, there will be a chance to hold
        /// more than one view information.
        /// </summary>
        protected Dictionary<String, ViewInfo> _viewinfo = new Dictionary<String, ViewInfo>();

        /// <summary>
        /// Holds the Data of the Controls. Each instance is known as RowInstance.
        /// Single valued control and List can have only 1 RowInstance 0.
        /// But table control will have more than 1 instance starting from 0.
        /// </summary>
        protected List<RowInstanceData> _rowInstance = new List<RowInstanceData>();

        #endregion

        #region Constructor/Destructor

        internal CDataModel()
        {
            ContextData = new Hashtable();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Registers a view. For an existing name it updates the same ViewInfo object, so fields
        /// not passed here, such as its SynchronizeView link, are kept.
        /// </summary>
        public void AddViewInfo(String viewName, Boolean visible, String dataType, String helpView, String precisionValue)
        {
            if (_viewinfo.ContainsKey(viewName))
            {
                //Same View name exists. This can occur in some cases for RSCombo.
                //So simply overwrite the information with new one.
                _viewinfo[viewName].Visible = visible;
                _viewinfo[viewName].DataType = dataType;
                _viewinfo[viewName].HelpView = helpView;
                _viewinfo[viewName].PrecisionValue = precisionValue;
            }
            else
            {
                _viewinfo.Add(viewName, new ViewInfo(viewName, visible, dataType, helpView, precisionValue));
            }

            #region Setting the DEFAULT Values for 3 Columns i.e. Filter Value, Filer Condition and Default Value, for the parameter String.Empty

            // Both paths reset the filter value, filter condition and default value to empty, so
            // re-adding a view discards any it had.
            _viewinfo[viewName].FilterValue = String.Empty;
            _viewinfo[viewName].FilterCondition = String.Empty;
            _viewinfo[viewName].DefaultValue = String.Empty;

            #endregion
        }

        /// <summary>
        /// Returns the info of the visible view, or null when no view is visible.
        /// </summary>
        public ViewInfo GetViewInfo()
        {
            String visibleViewName = GetVisibleViewName();
            
            if (String.IsNullOrEmpty(visibleViewName))
            {
                return null;
            }
            else
            {
                return GetViewInfo(visibleViewName);
            }
        }

        /// <summary>
        /// Looks up a view by name. An unknown name throws with a message naming it, and the catch
        /// rewraps that in an exception with the same message and the original as the inner
        /// exception.
        /// </summary>
        public ViewInfo GetViewInfo(String viewName)
        {
            try
            {
                if (_viewinfo.ContainsKey(viewName))
                {
                    return _viewinfo[viewName];
                }
                else
                {
                    throw new Exception(String.Format("Given ViewName '{0}' is not present in the Structure", viewName));
                }
            }
            catch (Exception exp)
            {
                throw new Exception(exp.Message, exp);
            }
        }

        public String GetDataType(String viewName)
        {
            return GetViewInfo(viewName).DataType;
        }

        public Boolean IsViewExists(String viewName)
        {
            return _viewinfo.ContainsKey(viewName) ? true : false;
        }

        public void SetViewData(String value)
        {
            SetViewData(GetVisibleViewName(), value);
        }

        public void SetViewData(String viewName, String value)
        {
            // Row instance 0 is created on the first write, including the first write after
            // ClearData has emptied the list.
            if (_rowInstance.Count == 0)
            {
                _rowInstance.Add(new RowInstanceData(0));
            }

            // A value for an unregistered view is dropped without error, though row 0 has already
            // been created.
            if (_viewinfo.ContainsKey(viewName))
            {
                ViewInfo viewInfo = _viewinfo[viewName];
                // A view whose IsSynchronizeView is set ignores direct writes. Otherwise the value
                // is stored, and if Code's SynchronizeView is Desc, writing A to Code stores A
                // under both names.
                if (!viewInfo.IsSynchronizeView)
                {
                    _rowInstance[0].SetViewValue(viewName, value);

                    if (!String.IsNullOrEmpty(viewInfo.SynchronizeView))
                    {
                        _rowInstance[0].SetViewValue(viewInfo.SynchronizeView, value);
                    }
                }
            }
        }

        public String GetVisibleViewData()
        {
            return GetViewData(GetVisibleViewName());
        }

        public String GetViewData(String viewName)
        {
            String viewData = String.Empty;
            // Returns empty for an unknown view, or when no row has been written yet.
            if (_viewinfo.ContainsKey(viewName) && _rowInstance.Count != 0)
            {
                viewData = _rowInstance[0].GetViewValue(viewName);
            }
            return viewData;
        }

        public String GetPrecision(String viewName)
        {
            return GetViewInfo(viewName).PrecisionValue;
        }

        public void SetControlProperty(PropertySetter setter, PropertyNames propertyName, String value)
        {
            // PropertySet is created on the first property write, which switches the flag
            // properties from their true defaults to its values.
            if (PropertySet == null)
            {
                PropertySet = new PropertySet();
            }

            PropertySet.SetProperty(setter, propertyName, value);
        }

        public void AddControlPropertiesToXml(XmlElement xmlElement, Core.RenderType renderType)
        {
            // Without a PropertySet, no properties are added to the element.
            if (PropertySet != null)
            {
                PropertySet.AddPropertiesToXml(xmlElement, renderType);
            }
        }

        /// <summary>
        /// Clears each row and then removes them all; the next SetViewData recreates row 0.
        /// </summary>
        public void ClearData()
        {
            if (_rowInstance != null)
            {
                foreach (RowInstanceData rowInstance in _rowInstance)
                {
                    rowInstance.Clear();
                }
                _rowInstance.Clear();
            }
        }

        /// <summary>
        /// Clears each ViewInfo in place; the views stay registered and the row data is untouched.
        /// </summary>
        public void ClearAll()
        {
            if (_viewinfo != null)
            {
                foreach (ViewInfo viewInfo in _viewinfo.Values)
                {
                    viewInfo.Clear();
                }
            }
        }
        #endregion

        #region Protected Methods

        protected String GetVisibleViewName()
        {
            // SingleOrDefault throws InvalidOperationException when more than one view is visible.
            // With none visible it returns a default pair whose Value is null, which is why Value
            // is checked below.
            KeyValuePair<String, ViewInfo> returndata = _viewinfo.SingleOrDefault(view => view.Value.Visible == true);
            
            return returndata.Value == null? String.Empty: returndata.Value.ViewName;
        }

        #endregion

        #region Destructor
        public void Dispose()
        {
            this.Dispose(true);
        }
        /// <summary>
        /// Dispose() calls Dispose(Boolean)
        /// </summary>
        private void Dispose(bool disposing)
        {
        }
        #endregion
    }
}
