/*
 * Dictionary whose Clone gives a new dictionary with the same keys and cloned values. It also
 * supports serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Norvano.VW.RT.Web.Utility
{
    [Serializable]
    class CloneableDictionary<TKey, TValue> : Dictionary<TKey, TValue> where TValue : ICloneable
    {
        /// <summary>
        /// Keys are copied as they are, while each value is cloned. The new dictionary uses the
        /// default key comparer.
        /// </summary>
        internal IDictionary<TKey, TValue> Clone()
        {
            CloneableDictionary<TKey, TValue> _clonedDictionary = new CloneableDictionary<TKey, TValue>();              

            foreach (KeyValuePair<TKey, TValue> _kvPair in this)
            {
                _clonedDictionary.Add(_kvPair.Key, (TValue)_kvPair.Value.Clone());
            }
            return _clonedDictionary;
        }

        internal CloneableDictionary()
        {
        }

        /// <summary>
        /// Deserialization constructor; it passes the stored data to the base Dictionary.
        /// </summary>
        internal CloneableDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
