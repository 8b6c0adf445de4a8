/*
 * Orders pivot dimension entries by their DataKey read as a 32-bit integer, with entries whose key
 * is null or DBNull sorted after all others.
 */
using System;
using System.Collections.Generic;

namespace Norvano.VW.RT.Web.Controls.Data.Pivot
{
    public class IntDimensionKeySortComparer : IComparer<DimensionFieldData>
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

            if (x.DataKey.Equals(y.DataKey))
            {
                return 0;
            }

            // Keys that differ as objects but convert to the same number reach this line, so the
            // int 5 and the string "5" give -1 whichever is passed first.
            if (Convert.ToInt32(x.DataKey) <= Convert.ToInt32(y.DataKey))
                return -1;

            return 1;    
        }

        #endregion
    }
}
