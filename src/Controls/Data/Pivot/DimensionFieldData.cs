namespace Norvano.VW.RT.Web.Controls.Data.Pivot
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class DimensionFieldData
    /// </summary>
    public sealed class DimensionFieldData
    {
        private VWDataType _childDataType;
        /// <summary>
        /// Gets the type of the child data.
        /// </summary>
        /// <value>The type of the child data.</value>
        public VWDataType ChildDataType
        {
            get
            {
                return _childDataType;
            }
        }

        /// <summary>
        /// Gets the sorted child key.
        /// </summary>
        /// <value>The sorted child key.</value>
        private DimensionFieldData[] _sortedChildKey;

        /// <summary>
        /// The sorted
        /// </summary>
        private bool _sorted;

        /// <summary>
        /// The sort instance
        /// </summary>
        private IComparer<DimensionFieldData> sortInstance = new StringDimensionKeySortComparer();

        /// <summary>
        /// The key
        /// </summary>
        private Dictionary<object, DimensionFieldData> _childDataKey = new Dictionary<object, DimensionFieldData>();

        /// <summary>
        /// The data key
        /// </summary>
        public object DataKey;

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <value>The children.</value>
        public DimensionFieldData[] Childrens
        {
            get
            {
                // A node with no children returns null rather than an empty array.
                if (_childDataKey.Count == 0)
                {
                    return null;
                }

                // The sorted array is cached until a child is added or the node is cleared.
                if (!_sorted)
                {
                    List<DimensionFieldData> childrenTemp = _childDataKey.Values.ToList();

                    if (_childDataType == VWDataType.Integer)
                    {
                        // The comparer is switched to integer only when the child type is Integer;
                        // it is never switched back.
                        sortInstance = new IntDimensionKeySortComparer();
                    }

                    childrenTemp.Sort(sortInstance);

                    _sortedChildKey = childrenTemp.ToArray();
                    _sorted = true;
                }

                return _sortedChildKey;
            }
        }

        /// <summary>
        /// Determines whether [contains child data key] [the specified data key].
        /// </summary>
        /// <param name="dataKey">The data key.</param>
        /// <returns><c>true</c> if [contains child data key] [the specified data key]; otherwise, <c>false</c>.</returns>
        public bool ContainsChildDataKey(object dataKey)
        {
            return _childDataKey.ContainsKey(dataKey);
        }

        /// <summary>
        /// Sets the type of the child data.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        public void SetChildDataType(string dataType)
        {
            // Only "integer", compared case-insensitively, selects Integer; every other value,
            // including unknown ones, is treated as Char. A null dataType throws.
            if (string.CompareOrdinal(dataType.ToLowerInvariant(), "integer") == 0)
            {
                _childDataType = VWDataType.Integer;
            }
            else
            {
                _childDataType = VWDataType.Char;
            }
        }

        /// <summary>
        /// Adds the child data key.
        /// </summary>
        /// <param name="dataKey">The data key.</param>
        public void AddChildDataKey(object dataKey)
        {
            // Adding a key that already exists throws, so callers check ContainsChildDataKey
            // first.
            _childDataKey.Add(dataKey, new DimensionFieldData() { DataKey = dataKey });
            _sorted = false;
        }

        /// <summary>
        /// Gets the child data key.
        /// </summary>
        /// <param name="datakey">The datakey.</param>
        /// <returns>DimensionFieldData.</returns>
        public DimensionFieldData GetChildDataKey(object datakey)
        {
            // An unknown key throws KeyNotFoundException.
            return _childDataKey[datakey];
        }

        /// <summary>
        /// Determines whether this instance is child key exists.
        /// </summary>
        /// <returns><c>true</c> if this instance is child key exists; otherwise, <c>false</c>.</returns>
        public bool IsChildKeyExists()
        {
            return _childDataKey.Count > 0;
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            DataKey = null;

            // Clears the whole subtree recursively before dropping this node's children.
            if (IsChildKeyExists())
            {
                List<DimensionFieldData> removeBuffer = _childDataKey.Values.ToList();

                foreach (DimensionFieldData removeBufferItem in removeBuffer)
                {
                    if (removeBufferItem != null)
                    {
                        removeBufferItem.Clear();
                    }
                }

                _childDataKey.Clear();
            }

            _sortedChildKey = null;

            _sorted = false;
        }
    }
}
