/*
 * Holds one grid row: its instance number, flags, optional row properties, and a cell per view
 * name, created on first write. Reading an unknown view returns an empty string without adding a
 * cell.
 */
using System;
using Norvano.VW.RT.Web.Controls.Property;
using Norvano.VW.RT.Web.Utility;

namespace Norvano.VW.RT.Web.Controls.Data
{
    [Serializable]
    public sealed class RowInstanceData : ICloneable
    {
        internal long Instance { get; set; }
        internal PropertySet RowProperty { get; set; }

        internal bool RowUpdatable
        {
            get
            {
                // A row with no property set counts as updatable.
                return RowProperty == null || RowProperty.Updatable;
            }
        }

        internal string ModeFlag { get; set; }

        CloneableDictionary<string, ViewData> viewData = new CloneableDictionary<string, ViewData>();

        internal bool RowSelected { get; set; }
        internal bool RowDeleted { get; set; }

        internal RowInstanceData(long instance)
        {
            Instance = instance;
        }

        internal void SetViewValue(string viewName, string value)
        {
            ViewData cellData = GetCellViewData(viewName);
            cellData.Value = value;
        }

        /// <summary>
        /// Copies the value but assigns the same PropertySet object, so both cells share later
        /// property changes.
        /// </summary>
        internal void SetViewValue(string viewName, ViewData cellData)
        {
            ViewData copyData = GetCellViewData(viewName);
            copyData.Value = cellData.Value;
            copyData.PropertySet = cellData.PropertySet;
        }

        internal string GetViewValue(string viewName)
        {
            if (viewData.ContainsKey(viewName))
            {
                return viewData[viewName].Value;
            }
            return string.Empty;
        }

        internal ViewData GetCellViewData(string viewName)
        {
            if (!viewData.ContainsKey(viewName))
            {
                viewData.Add(viewName, new ViewData());
            }
            return viewData[viewName];
        }
        
        /// <summary>
        /// Empties cell contents and row properties but keeps the cells and flags, so the view
        /// names stay known.
        /// </summary>
        internal void Clear()
        {
            foreach (ViewData cellData in viewData.Values)
            {
                cellData.Clear();
            }

            if (RowProperty != null)
            {
                RowProperty.Clear();
            }
        }

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies Instance and the flags. The row properties and cell dictionary
        /// are then replaced by their own clones, so the copy does not hold the original objects.
        /// </summary>
        public object Clone()
        {
            RowInstanceData riData = this.MemberwiseClone() as RowInstanceData;

            if (RowProperty != null)
            {
                riData.RowProperty = RowProperty.Clone() as PropertySet;
            }
            
            if (viewData != null)
            {
                riData.viewData = this.viewData.Clone() as CloneableDictionary<string, ViewData>;
            }

            return riData;
        }

        #endregion
    }
}
