/*
 * Declares the control model's shared vocabulary: enums for control kinds, property names and
 * setters, sort order, data types and view types, and the interfaces controls and layout controls
 * expose. IControl is the base contract for value-bearing controls; IMultiValuedControl,
 * IMultiViewedControl and IMultiInstanceControl layer list items, per-view attributes and per-row
 * state on top of it, and IGridControl, IPivotControl and ITreeGridControl combine these with
 * paging and row navigation. ILayoutControl and ITabControl form a separate branch with no value
 * methods. Several enums give a second name to an existing value, so those names compare equal.
 */
namespace Norvano.VW.RT.Web.Controls
{

    #region Using Directives
    
    using System;
    
    #endregion
    
    /// <summary>
    /// Explicit values 0 to 12 identify the control kind passed to IControl.SetIdentity(name,
    /// controlType).
    /// </summary>
    public enum ControlType
    {
        
        RSEdit = 0,
        
        RSTextArea = 1,
        
        RSGroup = 2,
        
        RSDisplayOnly = 3,
        
        RSCheck = 4,
        
        RSCombo = 5,
        
        RSGrid = 6,
        
        RSTree = 7,
        
        RSTreeGrid = 8,
        
        RSStackedLinks = 9,
        
        RSPivotGrid = 10,
        
        RSAssorted = 11,
        
        RSSlider = 12,

        /// <summary>
        /// ctRSEdit is a second name for 0, so it equals RSEdit in every comparison, a switch
        /// cannot have case labels for both, and ToString on 0 may return either name.
        /// </summary>
        ctRSEdit = RSEdit,
    }
}
namespace Norvano.VW.RT.Web.Controls
{

    #region Using Directives
    
    using System.Xml;
    using System;
    using Norvano.VW.RT.Web.Core;
    
    #endregion
    
    /// <summary>
    /// Base contract for controls that hold values per view name; the overloads without an instance
    /// argument pair with ones that take a long instance number.
    /// </summary>
    public interface IControl : IDisposable, Norvano.VW.RT.Web.Core.IContext
    {

        #region Properties/Indexers/Events
        
        Norvano.VW.RT.Web.Core.RenderType RenderTypeAs { get; set; }
        #endregion

        #region Other Methods

        void AddView(string viewName, bool visible, string dataType, string helpView, string precisionValue);
        
        string GetDataType(string viewName);
        
        string GetPrecision(string viewName);
        
        void SetIdentity(string name);
        
        void SetIdentity(string name, Norvano.VW.RT.Web.Controls.ControlType controlType);
        
        void SetControlValue(string viewName, string value);
        
        void SetControlValue(string viewName, string value, long instance);
        
        /// <summary>
        /// Takes the same setter, property name and value that PropertySet.SetProperty applies with
        /// its setter precedence.
        /// </summary>
        void SetControlProperty(PropertySetter setterType, PropertyNames propertyName, string value);
        
        string GetControlValue(string viewName);
        
        string GetControlValue(string viewName, long instance);
        
        void UpdateControlData(XmlNode controlNode);
        
        /// <summary>
        /// PropertySet.GetProperties accepts only the complete, modified, export and list-item
        /// render types and throws on any other.
        /// </summary>
        void RenderAsXML(RenderType renderType, XmlNode controlInfoNode);
        
        void RenderAsXML(XmlNode controlInfoNode);
        
        void Clear();
        
        void ClearAll();
        
        long GetNumInstances();
        
        string GetControlName();
        #endregion
    }
}
namespace Norvano.VW.RT.Web.Controls
{

    #region Using Directives
    
    using System;
    using System.Xml;
    using Norvano.VW.RT.Web.Controls.Data;
    using System.Collections.Generic;
    using Norvano.VW.RT.Web.Core;
    
    #endregion
    
    /// <summary>
    /// Repeating base interfaces that IMultiInstanceControl already brings in adds nothing in C#;
    /// the combined contract is the same without them.
    /// </summary>
    public interface IGridControl : Norvano.VW.RT.Web.Controls.IControl, IDisposable, Norvano.VW.RT.Web.Core.IContext, Norvano.VW.RT.Web.Controls.IMultiInstanceControl, Norvano.VW.RT.Web.Controls.IMultiValuedControl, Norvano.VW.RT.Web.Controls.IMultiViewedControl
    {

        #region Properties/Indexers/Events
        #endregion

        #region Other Methods

        Dictionary<string, Norvano.VW.RT.Web.Controls.Data.ViewInfo> Views {get;}

        void SetPageRowCount(long lRowCount);
        
        long GetPageRowCount();
        
        void MoveFirstPage();
        
        void MoveNextPage();
        
        void MovePrevPage();
        
        void MoveLastPage();
        
        long GetCurrentPageIndex();
        
        long GetTotalNumberOfPages();
        
        /// <summary>
        /// Returns a bool and also yields a row index through the out parameter, which C# requires
        /// every implementation to assign before returning.
        /// </summary>
        bool SearchData(string sSearchFilter, string viewName, out long lResultantRow);
        
        void MoveNextRow();
        
        void MovePrevRow();
        
        void SetPagedControlValue(string viewName, string sValue, long lInstance);
        
        string GetPagedControlValue(string viewName, long lInstance);
        
        void MoveFirstRow();
        
        void MoveLastRow();
        
        void MoveBeyondLastPage();
        
        /// <summary>
        /// Direction is a bool here rather than the SortOrder enum.
        /// </summary>
        void SortData(string viewName, bool bAscending);
        
        void MoveToRow(long lRowIndex);
        
        void AppendSelectedRows(bool bCut);
        
        void SetVisibleRowCount(long lRowCount);
        
        void SetZoomTask(string sZoomTask);
        
        void SortSelectedRowIndex();
        
        void SetAndApplyFilterData(XmlNode xmlFilterData);
        
        bool TskStdClearFilter();
        
        void UpdateGridDataWithImageData();
        
        void SetAndApplyDefaultData(XmlNode xmlDefaultData);
        
        bool ClearDefaultText();
        
        void ReFactorMLVisibleRowsCount(long NoOfVisibleRowsCount);
        #endregion
    }
}
namespace Norvano.VW.RT.Web.Controls
{

    #region Using Directives
    
    using System.Collections.Generic;
    using System;
    using System.Xml;
    using Norvano.VW.RT.Web.Core;
    
    #endregion
    
    /// <summary>
    /// Separate from IControl: layout controls have identity, properties and rendering but no value
    /// methods, and expose their name as a property instead of GetControlName.
    /// </summary>
    public interface ILayoutControl : IDisposable, Norvano.VW.RT.Web.Core.IContext
    {

        #region Properties/Indexers/Events
        
        string Name { get; }
        
        Norvano.VW.RT.Web.Core.RenderType RenderTypeAs { get; set; }
        
        bool IsAuthorized { get; }
        
        string BearerTab { get; }
        #endregion

        #region Other Methods

        void SetIdentity(string name);
        
        void SetIdentity(string name, string bearerTab);
        
        void SetControlProperty(PropertySetter setterType, PropertyNames propertyName, string value);
        
        void UpdateControlData(XmlNode controlNode);
        
        void RenderAsXML(RenderType renderType, XmlNode layoutControlInfoNode);
        
        void RenderAsXML(XmlNode layoutControlInfoNode);
        
        void Clear();
        #endregion
    }
}
namespace Norvano.VW.RT.Web.Controls
{

    #region Using Directives
    
    using System;
    using System.Xml;
    using Norvano.VW.RT.Web.Core;
    
    #endregion
    
    /// <summary>
    /// PropertyUtil maps these to short XML attribute names; None, ResetForegroundColor and
    /// ResetBackGroundColor have no short name and make GetPropertyShortName throw.
    /// </summary>
    public enum PropertyNames
    {
        
        Visible = 0,
        
        Enable = 1,
        
        Collapse = 2,
        
        ActiveTab = 3,
        
        SetForegroundColor = 4,
        
        /// <summary>
        /// Reset values are never stored: PropertySet.SetProperty uses them only to remove the
        /// matching Set entry.
        /// </summary>
        ResetForegroundColor = 5,
        
        SetBackGroundColor = 6,
        
        ResetBackGroundColor = 7,
        
        Style = 8,
        
        SetCaption = 9,
        
        /// <summary>
        /// None is what PropertyUtil.GetSetPropertyForReset returns for a name with no paired set
        /// property.
        /// </summary>
        None = 10,
        
        ShowPopup = 11,
        
        SetHREF = 12,
        
        SetVisibleRows = 13,
        
        SetToolTip = 14,
        
        SetPlaceHolder = 15,
        
        SetTabStripForegroundColor = 16,
        
        SetTabStripBackgroundColor = 17,
        
        SetTabStripStyle = 18,
        
        SetTabForegroundColor = 19,
        
        SetTabBackgroundColor = 20,
        
        SetTabStyle = 21,

        /// <summary>
        /// IsVisible equals Visible, so code testing for Visible also matches it.
        /// </summary>
        IsVisible = Visible,
    }
    
    /// <summary>
    /// The numeric order is what PropertySet writes as the Visible entry's "st" attribute: 0, 1 and
    /// 2.
    /// </summary>
    public enum PropertySetter
    {
        
        System = 0,
        
        Application = 1,
        
        User = 2,

        /// <summary>
        /// The system (security) state's setter, under the names the state code uses.
        /// </summary>
        Developer = System,

        /// <summary>
        /// Developer and Security are both 0, so every check against System in PropertySet matches
        /// them too, and ToString on 0 may give any of the three names.
        /// </summary>
        Security = System,
    }
}
namespace Norvano.VW.RT.Web.Controls
{

    #region Using Directives
    
    using Norvano.VW.RT.Web.Core;
    using Norvano.VW.RT.Web.Controls.Data;
    using System.Xml;
    using System;
    
    #endregion
    
    /// <summary>
    /// Adds per-row operations, with rows addressed by a long instance number: row and cell
    /// properties, selection, row status and deletion.
    /// </summary>
    public interface IMultiInstanceControl : Norvano.VW.RT.Web.Controls.IControl, IDisposable, Norvano.VW.RT.Web.Core.IContext, Norvano.VW.RT.Web.Controls.IMultiValuedControl, Norvano.VW.RT.Web.Controls.IMultiViewedControl
    {

        #region Properties/Indexers/Events
        #endregion

        #region Other Methods

        void SetRowProperty(PropertySetter setter, PropertyNames propertyName, string value, long instance);
        
        void SetCellProperty(PropertySetter setter, PropertyNames propertyName, string value, string viewName, long instance);
        
        void SelectRow(long lInstance, bool bSelected);
        
        bool IsRowSelected(long lInstance);
        
        void DeleteSelectedRows();
        
        void SelectAll(bool bSelect);
        
        string GetRowStatus(long lInstance);
        
        void SetRowStatus(long lInstance, string sStatus);
        
        void ClearSelectedRows();
        
        long GetNumSelectedRows();
        
        long GetNthSelectedRow(long lSelectionIndex);
        
        void RemoveDeletedRows();
        
        long GetNumInstancesEx();
        
        long GetNumDeletedInst();
        
        void DeleteARow(long instance);
        
        string GetControlValueEx(string viewName);
        
        string GetControlValueEx(string viewName, long lInstance);
        #endregion
    }
}
namespace Norvano.VW.RT.Web.Controls
{

    #region Using Directives
    
    using System;
    using System.Collections.Generic;
    using Norvano.VW.RT.Web.Core;
    
    #endregion
    
    /// <summary>
    /// List items are addressed by view name and a long instance number.
    /// </summary>
    public interface IMultiValuedControl : Norvano.VW.RT.Web.Controls.IControl, IDisposable, Norvano.VW.RT.Web.Core.IContext
    {

        #region Properties/Indexers/Events
        #endregion

        #region Other Methods

        void AddListItem(string viewName, long lInstance, string sValue);
        
        string GetListItemValue(string viewName, long lInstance);
        
        long GetNumberOfListItems(string viewName);
        
        void SynchronizeViews(string sRefViewName);
        #endregion
    }
}
namespace Norvano.VW.RT.Web.Controls
{

    #region Using Directives
    
    using System;
    using Norvano.VW.RT.Web.Core;
    
    #endregion
    
    public interface IMultiViewedControl : Norvano.VW.RT.Web.Controls.IControl, IDisposable, Norvano.VW.RT.Web.Core.IContext, Norvano.VW.RT.Web.Controls.IMultiValuedControl
    {

        #region Properties/Indexers/Events
        #endregion

        #region Other Methods

        /// <summary>
        /// An Obsolete attribute with only a message gives callers a compiler warning, not an
        /// error; SetViewAttributes takes the view type as the ViewType enum instead of a string.
        /// </summary>
        [Obsolete("SetColumnProperties is deprecated, Kindly use SetViewAttributes instead.")]
        void SetColumnProperties(string viewName, string viewType, string linkedView);
        
        void SetViewAttributes(string viewName, Norvano.VW.RT.Web.Controls.ViewType viewType, string linkedView);
        
        void SetColumnProperty(PropertySetter setter, PropertyNames propertyName, string value, string viewName);
        #endregion
    }
}
namespace Norvano.VW.RT.Web.Controls
{

    #region Using Directives
    
    using System;
    using Norvano.VW.RT.Web.Core;
    
    #endregion
    
    /// <summary>
    /// AddFacts takes the aggregation per fact view; VWAggregatorType.Average is the type
    /// VWAvgAggregatorFactory reports.
    /// </summary>
    public interface IPivotControl : Norvano.VW.RT.Web.Controls.IControl, IDisposable, Norvano.VW.RT.Web.Core.IContext, Norvano.VW.RT.Web.Controls.IGridControl, Norvano.VW.RT.Web.Controls.IMultiInstanceControl, Norvano.VW.RT.Web.Controls.IMultiValuedControl, Norvano.VW.RT.Web.Controls.IMultiViewedControl
    {

        #region Properties/Indexers/Events
        #endregion

        #region Other Methods

        void AddColumns(string viewName);
        
        void AddRows(string viewName);
        
        void AddFacts(string viewName, Norvano.VW.RT.Web.Core.VWAggregatorType aggregatorType);
        
        void ProcessPivotData();
        
        void ClearPivotData();
        #endregion
    }
}
namespace Norvano.VW.RT.Web.Controls
{

    #region Using Directives
    
    using System.Collections.Generic;
    using System;
    using Norvano.VW.RT.Web.Core;
    
    #endregion
    
    /// <summary>
    /// Tracks member layout controls and controls by their string identifiers, with add, remove and
    /// list methods for each.
    /// </summary>
    public interface ITabControl : Norvano.VW.RT.Web.Controls.ILayoutControl, IDisposable, Norvano.VW.RT.Web.Core.IContext
    {

        #region Properties/Indexers/Events
        
        bool TabPageModified { get; set; }
        #endregion

        #region Other Methods

        void AddLayoutControl(string layoutControlID);
        
        void RemoveLayoutControl(string layoutControlID);
        
        List<string> GetLayoutControls();
        
        void AddControl(string controlID);
        
        void RemoveControl(string controlID);
        
        List<string> GetControls();
        #endregion
    }
}
namespace Norvano.VW.RT.Web.Controls
{

    #region Using Directives
    
    using System;
    using Norvano.VW.RT.Web.Core;
    
    #endregion
    
    /// <summary>
    /// Adds an AddView overload with an isTreeColumn flag and a write-only BufferedRows property.
    /// </summary>
    public interface ITreeGridControl : Norvano.VW.RT.Web.Controls.IControl, IDisposable, Norvano.VW.RT.Web.Core.IContext, Norvano.VW.RT.Web.Controls.IGridControl, Norvano.VW.RT.Web.Controls.IMultiInstanceControl, Norvano.VW.RT.Web.Controls.IMultiValuedControl, Norvano.VW.RT.Web.Controls.IMultiViewedControl
    {

        #region Properties/Indexers/Events
        
        bool BufferedRows { set; }
        #endregion

        #region Other Methods

        void AddView(string viewName, bool visible, string dataType, string helpView, string precisionValue, bool isTreeColumn);
        #endregion
    }
}
namespace Norvano.VW.RT.Web.Controls
{

    #region Using Directives
    
    using System;
    using System.Xml;
    
    #endregion
    
    /// <summary>
    /// sortAscending is 0, so it is the default value of an unset SortOrder field.
    /// </summary>
    public enum SortOrder
    {
        
        sortAscending = 0,
        
        sortDescending = 1,
    }
    
    /// <summary>
    /// Explicit values 0 to 4 name the data kinds; IControl's AddView and GetDataType pass the data
    /// type as a string, not as this enum.
    /// </summary>
    public enum VWDataType
    {
        
        Char = 0,
        
        Date = 1,
        
        Integer = 2,
        
        Numeric = 3,
        
        Enumerated = 4,
    }
    
    /// <summary>
    /// none is -1, so an unset ViewType field, which defaults to 0, reads as displayonly rather
    /// than none.
    /// </summary>
    public enum ViewType
    {
        
        none = -1,
        
        displayonly = 0,
        
        editbox = 1,
        
        combobox = 2,
        
        checkbox = 3,
        
        dataHyperlink = 4,
        
        textarea = 5,
        
        listeditbox = 6,
    }
    
    /// <summary>
    /// A single string value with a setter and getter method.
    /// </summary>
    public interface IGlobalVariable
    {

        #region Other Methods

        void SetValue(string sValue);
        
        string GetValue();
        #endregion
    }
}
