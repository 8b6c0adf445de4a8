/*
 * Turns a multi-part pivot key into one '#'-separated string and back, keeping three kinds of part
 * apart: the shared Empty sentinel, an empty string, and ordinary values. Empty is a single object
 * compared by reference and is written as an empty segment, while an empty string is written as
 * Blank.
 */
using System;

namespace Norvano.VW.RT.Web.Controls.Data.Pivot
{
    public static class DimensionKeyHelper
    {
        
        internal static object _empty;
        internal static string Blank
        {
            get
            {
                return "{}";
            }
        }
        public static object Empty
        {
            get
            {
                return _empty;
            }
        }

        
        static DimensionKeyHelper()
        {
            _empty = new object();
  
        }
        /// <summary>
        /// Matches by reference only, so an equal-looking object is not taken as the sentinel.
        /// </summary>
        public static bool HasEmptyKey(object[] dimKey)
        {
            for (int index = 0; index < dimKey.Length; index++)
            {
                if (_empty == dimKey[index])
                    return true;
            }
            return false;
        }
      


        /// <summary>
        /// Example: the parts "A", "" and Empty give "A#{}#". The sentinel's own ToString is not
        /// empty, so it is the reference test below that leaves its segment blank.
        /// </summary>
        public static string GetDataKeyAsString(object[] dataKey)
        {
            string key = string.Empty;
            string keySeg=string.Empty;
            for (int index = 0; index < dataKey.Length; index++)
            {
                keySeg = string.Empty;
                if (string.IsNullOrEmpty(dataKey[index].ToString()))
                {
                    keySeg = Blank;
                }
                else if (dataKey[index] != Empty)
                {
                    keySeg = dataKey[index].ToString();
                }
                if (index == 0)
                {
                    key = keySeg;
                }
                else
                {
                    key = string.Format("{0}#{1}", key, keySeg);
                }

            }
            return key;
        }

        /// <summary>
        /// Reverses GetDataKeyAsString, so "A#{}#" gives "A", "" and Empty. Parts come back as
        /// strings, and an empty input gives a single Empty part.
        /// </summary>
        public static object[] GetDataKey(string dataKey)
        {
            string[] validAttr = dataKey.Split('#');
            object[] dimKeys = new Object[validAttr.Length];
            for (int index = 0; index < validAttr.Length; index++)
            {
                if (string.IsNullOrEmpty(validAttr[index]))
                {
                    dimKeys[index] = _empty;
                }
                else if (string.CompareOrdinal(validAttr[index], Blank) == 0)
                {
                    dimKeys[index] = string.Empty;
                }
                else
                {
                    dimKeys[index] = validAttr[index];
                 
                }
            }
          
            return dimKeys;
        }
    }
}
