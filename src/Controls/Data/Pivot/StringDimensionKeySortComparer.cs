/*
 * Orders pivot dimension entries by the string form of their DataKey, with entries whose key is
 * null or DBNull sorted after all others.
 */
using System;
using System.Collections.Generic;

namespace Norvano.VW.RT.Web.Controls.Data.Pivot
{
    public class StringDimensionKeySortComparer : IComparer<DimensionFieldData>
    {
        #region IComparer<DimensionFieldData> Members

        public int Compare(DimensionFieldData x, DimensionFieldData y)
        {
           
            if ((x.DataKey == DBNull.Value || x.DataKey == null) && (y.DataKey == DBNull.Value || y.DataKey == null))
                return 0;
            else if (x.DataKey == DBNull.Value || x.DataKey == null)
                return 1;
            else if (y.DataKey == DBNull.Value || y.DataKey == null)
                return -1;

            if (Convert.ToString(x.DataKey).Equals(Convert.ToString(y.DataKey)))
            {
                return 0;
            }

            // string.Compare with no options compares by the current culture and is
            // case-sensitive, so the order of unequal keys can change with the thread's culture.
            return string.Compare(Convert.ToString(x.DataKey), Convert.ToString(y.DataKey));
        }

        #endregion
    }
}
