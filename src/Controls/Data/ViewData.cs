/*
 * Holds a string value with an optional property set. Clone copies memberwise and then gives the
 * copy its own cloned property set, so clearing one copy leaves the other's set intact.
 */
using System;
using Norvano.VW.RT.Web.Controls.Property;

namespace Norvano.VW.RT.Web.Controls.Data
{
	[Serializable]
    public sealed class ViewData : ICloneable
    {
        internal string Value { get; set; }
        internal PropertySet PropertySet { get; set; }

        internal ViewData()
        {
            Value = String.Empty;
        }

        internal ViewData(string value)
        {
            Value = value;
        }

        /// <summary>
        /// With no property set the cell counts as updatable; otherwise the set's Updatable flag
        /// decides.
        /// </summary>
        internal bool CellUpdatable { get { return PropertySet == null || PropertySet.Updatable; } }

        internal void Clear()
        {
            Value = string.Empty;

            if (PropertySet != null)
            {
                PropertySet.Clear();
            }
        }

        #region ICloneable Members

        public object Clone()
        {
            ViewData c = MemberwiseClone() as ViewData;
            // MemberwiseClone copies only the reference, so both copies would otherwise share one
            // PropertySet.
            if (PropertySet != null)
            {
                c.PropertySet = PropertySet.Clone() as PropertySet;
            }
            return c;
        }
        #endregion
    }
}
