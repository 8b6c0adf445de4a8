using System;
using System.Collections.Generic;

using Norvano.VW.RT.Web.Controls.Property;

namespace Norvano.VW.RT.Web.Controls.Data
{
    /// <summary>
    /// ViewType
    /// 
    /// Represents the different types of view
    /// </summary>
    enum ViewInfoType
    {
        ViewTypeNormal,
        ViewTypeConstant,
        ViewTypeFunction,
        ViewTypeArrayElement,
        ViewTypeArraySubscript,
        ViewTypeCalculatedColumn
    };

    /// <summary>
    /// ViewInfo
    /// 
    /// Holds the meta data information pertaining to a view (column)
    /// </summary>
    [Serializable]
    public sealed class ViewInfo
    {
        /// <summary>
        /// Starts empty rather than null, unlike the other string members, which stay null until
        /// they are assigned.
        /// </summary>
        string _synchronizeView = string.Empty;
        bool _isSynchronizeView = false;

        internal string ViewName
        { get; set; }

        internal bool Visible
        { get; set; }

        internal string DataType
        { get; set; }

        internal string HelpView
        { get; set; }

        internal string PrecisionValue
        { get; set; }

        internal string LinkedVisibleViewName
        { get; set; }

        internal string SynchronizeView
        {
            get
            {
                return _synchronizeView;
            }
            set
            {
                _synchronizeView = value;
            }
        }

        internal bool IsSynchronizeView
        {
            get
            {
                return _isSynchronizeView;
            }
            set
            {
                _isSynchronizeView = value;
            }
        }

        internal ViewType ColumnType
        { get; set; }

        internal string ColumnDefault
        { get; set; }

        internal bool IsEmptyQuotePresent
        { get; set; }

        internal string FilterValue
        { get; set; }

        internal string FilterCondition
        { get; set; }

        internal string DefaultValue
        { get; set; }

        internal bool IsOverwritable
        { get; set; }

        internal List<ViewData> ListData
        { get; set; }

        internal PropertySet PropertySet
        { get; set; }

        /// <summary>
        /// Stored as text, not as a bool.
        /// </summary>
        internal string styleSwitchEnabled { get; set; }

        /// <summary>
        /// ColumnRenderable
        /// 
        /// True if the column can be rendered
        /// </summary>
        internal bool ColumnRenderable
        {
            get
            {
                // A column with no property set is treated as renderable; only an explicit
                // property set can restrict it.
                return (PropertySet == null || PropertySet.Renderable);
            }
        }

        /// <summary>
        /// ColumnUpdatable
        /// 
        /// True if data in the column can be updated
        /// </summary>
        internal bool ColumnUpdatable
        {
            get
            {
                // A column with no property set is treated as updatable.
                return (PropertySet == null || PropertySet.Updatable);
            }
        }

        /// <summary>
        /// ColumnInitializable
        /// 
        /// True if data in the column can be initialized
        /// </summary>
        internal bool ColumnInitializable
        {
            get
            {
                // A column with no property set is treated as initializable.
                return (PropertySet == null || PropertySet.Initializable);
            }
        }

        /// <summary>
        /// ViewInfo
        /// 
        /// Default Constructor
        /// </summary>
        internal ViewInfo(string viewName)
        {
            // Only the name is set; Visible and IsOverwritable default to false and the strings
            // stay null.
            ViewName = viewName;
        }

        /// <summary>
        /// ViewInfo
        /// 
        /// Parameterized Constructor
        /// </summary>
        /// <param name="viewName">string</param>
        /// <param name="visible">bool</param>
        /// <param name="dataType">string</param>
        /// <param name="helpView">string</param>
        /// <param name="precisionValue">string</param>
        internal ViewInfo(string viewName, bool visible, string dataType, string helpView, string precisionValue)
        {
            ViewName = viewName;
            Visible = visible;
            DataType = dataType;
            HelpView = helpView;
            PrecisionValue = precisionValue;
        }

        /// <summary>
        /// Clear
        /// 
        /// Clears the inner data
        /// </summary>
        internal void Clear()
        {
            // Clears each row value in place but keeps the list and its length.
            if (ListData != null)
            {
                foreach (ViewData viewData in ListData)
                {
                    viewData.Clear();
                }
            }

            if (PropertySet != null)
            {
                PropertySet.Clear();
            }
        }
    }
}
