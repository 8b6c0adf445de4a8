/*
 * Builds a pivot table from the grid rows it inherits: views registered as Rows or Columns become
 * key positions, and views registered as Facts feed the aggregators. ProcessPivotData turns every
 * live row into an upper-cased key array, walks or extends a separate value tree for row views and
 * for column views, and merges the row into the aggregator kept for that key in pivotValues.
 * BatchCalcTotals then fills totalValues with subtotal keys, where DimensionKeyHelper.Empty stands
 * for "any value" at a position. GetPivotData and SetSelectedCell look cells up by key afterwards.
 * Fields must be registered before ProcessPivotData, and ProcessPivotData must run again after any
 * field change.
 */
using System.Collections.Generic;
using System.Linq;
using Norvano.VW.RT.Web.Controls.Data.Pivot;
using Norvano.VW.RT.Web.Core;
using System;

namespace Norvano.VW.RT.Web.Controls.Data
{
    //Provides functionalities needed for Pivot control
    sealed class CPivotDataModel : CGridDataModel, IPivotDataModel
    {
        /// <summary>
        /// Value tree for row views: the first level holds values of the first row view, and each
        /// child holds values of the next row view seen under that value.
        /// </summary>
        private DimensionFieldData _rowDimensionData = new DimensionFieldData();
        private DimensionFieldData _colDimensionData = new DimensionFieldData();
        /// <summary>
        /// Row and column view names in first-registration order; a view's index here is its
        /// position in every key array, so this order fixes the key layout.
        /// </summary>
        private List<string> _dimensions = new List<string>();
        private Dictionary<string, ViewInfo> _rowsField = new Dictionary<string, ViewInfo>();
        private Dictionary<string, ViewInfo> _columnsField = new Dictionary<string, ViewInfo>();
        private Dictionary<string, ViewInfo> _factsField = new Dictionary<string, ViewInfo>();
        /// <summary>
        /// Leaf cells, whose keys hold no Empty, compared through DimensionKeyEqualityComparer;
        /// totalValues keeps keys with at least one Empty.
        /// </summary>
        private Dictionary<object[], VWAggregators> pivotValues = new Dictionary<object[], VWAggregators>(new DimensionKeyEqualityComparer());
        private Dictionary<object[], VWAggregators> totalValues = new Dictionary<object[], VWAggregators>(new DimensionKeyEqualityComparer());
        //this property is to have a direct access to single instance of aggregations.
        private VWAggregators _selectedCell = null;
        private VWAggregatorsFactory _vwAggregatorFactory = new VWAggregatorsFactory();

        /// <summary>
        /// The string is turned into a key array by DimensionKeyHelper.GetDataKey. An unknown key
        /// still gets a newly created aggregator from GetPivotData, and a key whose length differs
        /// from DimensionsViewsLength throws there.
        /// </summary>
        public bool SetSelectedCell(string dk)
        {
            object[] key = DimensionKeyHelper.GetDataKey(dk);
            SelectedCell = GetPivotData(key);
            return IsCellSelected;
        }

        public bool IsCellSelected
        {
            get
            {
                if (_selectedCell == null)
                    return false;
                else
                    return true;
            }
        }

        public VWAggregators SelectedCell
        {
            get
            {
                return _selectedCell;
            }
            set
            {
                _selectedCell = value;
            }
        }

        public int GetSelectedCellNumInstance
        {
            get
            {
                if (IsCellSelected)
                    return _selectedCell.NoofInstance;
                return 0;
            }
        }

        /// <summary>
        /// Returns every row flagged RowSelected in the whole model whenever any cell is selected,
        /// and null when none is.
        /// </summary>
        private List<RowInstanceData> GetSelectedCellRowInstance()
        {
            if (_selectedCell != null)
            {
                return _rowInstance.Where(ri => ri.RowSelected == true).ToList();
            }
            return null;
        }

        public int GetSelectedCellNumSelectedRows
        {
            get
            {
                List<RowInstanceData> selInstance = GetSelectedCellRowInstance();
                if (selInstance != null)
                    return selInstance.Count;
                return 0;
            }
        }

        // returns number of views having any dimensions associated
        public int DimensionsViewsLength
        {
            get
            {
                return _dimensions.Count;
            }
        }

        // returns all the view names any dimensions associated
        public List<string> DimensionsViewNames
        {
            get
            {
                return _dimensions;
            }
        }

        public ViewInfo[] Rows
        {
            get
            {
                ViewInfo[] rows = new ViewInfo[_rowsField.Count];
                _rowsField.Values.CopyTo(rows, 0);

                return rows;
            }
        }

        public ViewInfo[] Columns
        {
            get
            {
                ViewInfo[] columns = new ViewInfo[_columnsField.Count];
                _columnsField.Values.CopyTo(columns, 0);

                return columns;
            }
        }

        public DimensionFieldData RowDimensionsData
        {
            get { return _rowDimensionData; }
        }

        public DimensionFieldData ColumnDimensionsData
        {
            get { return _colDimensionData; }
        }

        public IVWAggregatorFactory[] Aggregators
        {
            get { return _vwAggregatorFactory.AggregatorFactory; }
        }

        /// <summary>
        /// Create new viewinfo and copies the views property from grid to pivot as appropriate.
        /// </summary>
        /// <param name="viewName"></param>
        public void AddRowsField(string viewName)
        {
            // A view can sit on only one axis; adding a column view as a row throws instead of
            // moving it.
            if (_columnsField.ContainsKey(viewName))
            {
                throw new Exception(string.Format("View Name {0} already participated in Columns.", viewName));
            }
            // Views not in _viewinfo are skipped here but still become dimensions below, so they
            // take a key position without building any part of the row tree.
            if (_viewinfo.ContainsKey(viewName) && !_rowsField.ContainsKey(viewName))
            {
                _rowsField.Add(viewName, _viewinfo[viewName]);
            }
            AddDimensions(viewName);
        }

        /// <summary>
        /// Create new viewinfo and copies the views property from grid to pivot as appropriate.
        /// </summary>
        /// <param name="viewName"></param>
        public void AddColumnsField(string viewName)
        {
            if (_rowsField.ContainsKey(viewName))
            {
                throw new Exception(string.Format("View Name {0} already participated in Rows.", viewName));
            }
            if (_viewinfo.ContainsKey(viewName) && !_columnsField.ContainsKey(viewName))
            {
                _columnsField.Add(viewName, _viewinfo[viewName]);
            }
            AddDimensions(viewName);
        }

        public void AddFactsField(string viewName, VWAggregatorType aggregatorType)
        {
            if (_viewinfo.ContainsKey(viewName))
            {
                ViewInfo viewInfo = _viewinfo[viewName];
                // The data type must be exactly "integer" or "numeric"; any other value throws
                // before anything is registered. A view missing from _viewinfo is ignored without
                // error.
                if (viewInfo.DataType != "integer" && viewInfo.DataType != "numeric")
                {
                    throw new Exception(string.Format("Numeric Datatype Can only be participate in the facts column. View Name {0} is of Type {1}.", viewName, viewInfo.DataType));
                }
                if (!_factsField.ContainsKey(viewName))
                {
                    _factsField.Add(viewName, _viewinfo[viewName]);
                }
                _vwAggregatorFactory.AddAggregator(viewName, aggregatorType);
            }
        }

        /// <summary>
        /// Removing the names changes DimensionsViewsLength, so keys built earlier keep the old
        /// length until ProcessPivotData runs again.
        /// </summary>
        public void ClearRowsField()
        {
            foreach (string viewName in _rowsField.Keys)
            {
                _dimensions.Remove(viewName);
            }
            _rowsField.Clear();
        }

        public void ClearColumnsField()
        {
            foreach (string viewName in _columnsField.Keys)
            {
                _dimensions.Remove(viewName);
            }
            _columnsField.Clear();
        }

        /// <summary>
        /// A fresh factory drops every aggregator registered through AddFactsField, so later Create
        /// calls produce aggregators for no facts until facts are added again.
        /// </summary>
        public void ClearFactsField()
        {
            _factsField.Clear();
            _vwAggregatorFactory = new VWAggregatorsFactory();
        }

        /// <summary>
        /// For example, with Region as a row and Year as a column, a row holding "east" and 2020
        /// gets key ["EAST","2020"]; the row tree gains EAST and the column tree gains 2020. Values
        /// differing only in case fall into the same cell.
        /// </summary>
        public void ProcessPivotData()
        {
            DimensionFieldData rowDim = null;
            DimensionFieldData colDim = null;
            RowInstanceData rowInstanceData = null;
            VWAggregators aggr = null;

            //Clear the previous Data
            ClearPivotTable();

            // The count includes deleted instances, but GetRowInstance returns null past the live
            // rows, so those indices are skipped and only live rows are aggregated.
            long instances = GetTotalNoOfInstances();
            string newVN = string.Empty;
            for (long i = 0; i < instances; i++)
            {
                // A new array per row is needed because it is stored as the dictionary key when
                // the cell is new.
                object[] dimKeys = new object[DimensionsViewsLength];
                rowInstanceData = GetRowInstance(i);
                rowDim = null;
                colDim = null;
                if (rowInstanceData != null)
                {
                    for (long j = 0; j < DimensionsViewsLength; j++)
                    {
                        newVN = DimensionsViewNames[Convert.ToInt32(j)];
                        // A null cell value is grouped as an empty string.
                        object curData = rowInstanceData.GetViewValue(newVN) ?? string.Empty;
                        // Row views are walked in their order in _dimensions, each step descending
                        // one level, so a row's path through the tree follows its row values in
                        // that order.
                        if (_rowsField.ContainsKey(newVN))
                        {
                            if (rowDim == null)
                            {
                                rowDim = _rowDimensionData;
                            }
                            // The child data type is set from the first view reaching an empty
                            // level and is not changed by later rows.
                            if (!rowDim.IsChildKeyExists())
                            {
                                rowDim.SetChildDataType(_rowsField[newVN].DataType);
                            }
                            if (!rowDim.ContainsChildDataKey(curData.ToString().ToUpperInvariant()))
                            {
                                rowDim.AddChildDataKey(curData.ToString().ToUpperInvariant());
                            }
                            rowDim = rowDim.GetChildDataKey(curData.ToString().ToUpperInvariant());
                        }
                        else if (_columnsField.ContainsKey(newVN))
                        {
                            if (colDim == null)
                            {

                                colDim = _colDimensionData;
                            }
                            if (!colDim.IsChildKeyExists())
                            {
                                colDim.SetChildDataType(_columnsField[newVN].DataType);
                            }
                            if (!colDim.ContainsChildDataKey(curData.ToString().ToUpperInvariant()))
                            {
                                colDim.AddChildDataKey(curData.ToString().ToUpperInvariant());
                            }

                            colDim = colDim.GetChildDataKey(curData.ToString().ToUpperInvariant());
                        }
                        //dimKeys will have everything in string format
                        dimKeys[j] = curData.ToString().ToUpperInvariant();
                    }

                    // Rows whose keys match under the comparer share one aggregator, which
                    // receives each row through PerformAggregation.
                    if (!pivotValues.TryGetValue(dimKeys, out aggr))
                    {
                        aggr = _vwAggregatorFactory.Create();
                        pivotValues.Add(dimKeys, aggr);
                    }
                    aggr.PerformAggregation(rowInstanceData);
                }
            }
            //calculate all the Total/Subtotal and Grand total
            BatchCalcTotals();
        }

        /// <summary>
        /// The key must have exactly DimensionsViewsLength entries. Leaves are looked up before
        /// totals, and a missing key is not an error: a new empty aggregator is stored and
        /// returned.
        /// </summary>
        public VWAggregators GetPivotData(object[] dimKey)
        {
            VWAggregators aggregator = null;

            if (dimKey.Length != DimensionsViewsLength)
            {
                throw new Exception("Dimension Key Mismatch. Kindly Check");
            }
            if (pivotValues.TryGetValue(dimKey, out aggregator) || totalValues.TryGetValue(dimKey, out aggregator))
            {
                return aggregator;
            }
            aggregator = _vwAggregatorFactory.Create();
            //we have to clone the keys as we get a reference here
            //and if it's a empty key, we have to add to totals
            object[] newDimKey = new object[dimKey.Length];
            // The caller's array is copied so later changes to it cannot alter a stored key.
            dimKey.CopyTo(newDimKey, 0);
            // A key with any Empty position is a total and goes to totalValues, keeping
            // pivotValues free of Empty so BatchCalcTotals sums leaves only.
            if (!DimensionKeyHelper.HasEmptyKey(dimKey))
            {
                pivotValues.Add(newDimKey, aggregator);
            }
            else
            {
                totalValues.Add(newDimKey, aggregator);
            }
            return aggregator;
        }

        /// <summary>
        /// Both tables are replaced and both value trees emptied, but field registrations and
        /// _selectedCell are kept; SelectedCell keeps pointing at its old aggregator until
        /// SetSelectedCell runs again.
        /// </summary>
        public void ClearPivotTable()
        {
            if (pivotValues != null)
            {
                pivotValues.Clear();
            }
            pivotValues = new Dictionary<object[], VWAggregators>(new DimensionKeyEqualityComparer());
            if (totalValues != null)
            {
                totalValues.Clear();
            }
            totalValues = new Dictionary<object[], VWAggregators>(new DimensionKeyEqualityComparer());
            RowDimensionsData.Clear();
            ColumnDimensionsData.Clear();
        }

        /// <summary>
        /// Resets fields, dimensions, selection, aggregators and tables, leaving the model as if no
        /// pivot had been defined.
        /// </summary>
        public void ClearPivotData()
        {
            _rowDimensionData = null;
            _colDimensionData = null;
            _selectedCell = null;
            _dimensions.Clear();
            _rowsField.Clear();
            _columnsField.Clear();
            _factsField.Clear();
            _vwAggregatorFactory = null;

            _rowDimensionData = new DimensionFieldData();
            _colDimensionData = new DimensionFieldData();
            _vwAggregatorFactory = new VWAggregatorsFactory();
            ClearPivotTable();
        }

        /// <summary>
        /// An all-Empty key is the grand total; callers can fill in positions to address a
        /// subtotal.
        /// </summary>
        public object[] GetNewDataKey()
        {
            object[] grandtotal = new object[DimensionsViewsLength];
            for (int i = 0; i < grandtotal.Length; i++)
            {
                grandtotal[i] = DimensionKeyHelper.Empty;
            }
            return grandtotal;
        }

        //to improve performance, calculate all the total in a batch.
        //the number of row dimensions or col dimensions is not that huge normally.
        //This will prune calculation to a greater extent.
        void BatchCalcTotals()
        {
            VWAggregators aggr;
            int length = DimensionsViewsLength;
            ulong n = 1;
            // With L dimensions, comb_max is 2^L − 1, and each bit of a mask m keeps or blanks one
            // key position. C# masks a ulong shift count to six bits, so this scheme covers at
            // most 63 dimensions.
            ulong comb_max = (n << length) - 1;

            totalValues.Clear();
            foreach (KeyValuePair<object[], VWAggregators> kvp in pivotValues)
            {
                // Masks run from 0 to 2^L − 2, skipping the all-ones mask, which is the leaf
                // itself. With L = 2 and leaf ["EAST","2020"]: m = 0 gives [Empty, Empty], m = 1
                // gives ["EAST", Empty] and m = 2 gives [Empty, "2020"]. Each leaf is merged into
                // 2^L − 1 totals, and with no dimensions none are built.
                for (ulong m = n - 1; m < comb_max; m++)
                {
                    object[] newDataKey = new object[length];
                    for (int i = 0; i < length; i++)
                    {
                        ulong t = n << i;
                        // Bit i set keeps position i; bit i clear puts Empty there.
                        newDataKey[i] = ((m & t) == 0 ? DimensionKeyHelper.Empty : kvp.Key[i].ToString().ToUpperInvariant());
                    }
                    if (!totalValues.TryGetValue(newDataKey, out aggr))
                    {
                        aggr = _vwAggregatorFactory.Create();
                        totalValues[newDataKey] = aggr;
                    }
                    aggr.MergeAggregator(kvp.Value);
                }
            }
        }

        /// <summary>
        /// Builds roll-up totals instead of every subset: it assumes the first Rows.Length key
        /// positions hold row views, then blanks trailing row positions and trailing column
        /// positions. With one row and one column, leaf [A, X] feeds [A, Empty], [Empty, X] and
        /// [Empty, Empty]; generally (R+1)(C+1) − 1 keys per leaf.
        /// </summary>
        void CalculateTotal()
        {
            int noOfRows = Rows.Length;
            int noOfColumns = Columns.Length;
            int noOfDim = DimensionsViewsLength;

            VWAggregators pivot = null;
            foreach (object[] key in pivotValues.Keys)
            {
                pivot = pivotValues[key];
                object[] rowsKey = new object[key.Length];
                key.CopyTo(rowsKey, 0);
                object[] colKey = new object[noOfColumns];
                // The column part of the leaf key is saved so it can be restored after the inner
                // loop has blanked it.
                Array.Copy(rowsKey, noOfRows, colKey, 0, noOfColumns);
                // Each step after the first blanks one more row position from the end, and earlier
                // blanks stay, so row positions are cleared right to left.
                for (int i = noOfRows; i >= 0; i--)
                {
                    if (i != noOfRows)
                    {
                        rowsKey[i] = DimensionKeyHelper.Empty;
                        colKey.CopyTo(rowsKey, noOfRows);
                    }
                    // Column positions are blanked right to left in the same way; the all-values
                    // key has no Empty and is skipped by the check below.
                    for (int j = noOfDim; j >= noOfRows; j--)
                    {
                        if (j != noOfDim)
                        {
                            rowsKey[j] = DimensionKeyHelper.Empty;
                        }
                        if (DimensionKeyHelper.HasEmptyKey(rowsKey))
                        {
                            object[] key1 = new object[rowsKey.Length];
                            rowsKey.CopyTo(key1, 0);

                            VWAggregators aggr1 = null;
                            //If it is already calculated, use it else create a new instance and add it.
                            if (!totalValues.TryGetValue(key1, out aggr1))
                            {
                                aggr1 = _vwAggregatorFactory.Create();
                                totalValues.Add(key1, aggr1);
                            }
                            aggr1.MergeAggregator(pivot);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty in dimKey acts as a wildcard; each other position must equal the leaf's value, so
        /// ["EAST", Empty] merges every leaf whose first position is "EAST" into aggr.
        /// </summary>
        void CalculateTotal(object[] dimKey, VWAggregators aggr)
        {
            bool match = true;
            foreach (object[] key in pivotValues.Keys)
            {
                match = true;
                for (int i = 0; i < DimensionsViewsLength; i++)
                {
                    // The Empty test compares references because both sides are typed object, so
                    // only the DimensionKeyHelper.Empty instance counts as a wildcard. Values are
                    // matched with Equals and no case folding, while stored keys are upper case.
                    if (dimKey[i] != DimensionKeyHelper.Empty && !dimKey[i].Equals(key[i]))
                    {
                        match = false;
                        break;
                    }
                }
                //If it matches, merge the data.
                if (match)
                {
                    aggr.MergeAggregator(pivotValues[key]);
                }
            }
        }

        /// <summary>
        /// Duplicates are ignored, so a view keeps the position it got on its first registration.
        /// </summary>
        private void AddDimensions(string viewName)
        {
            if (!_dimensions.Contains(viewName))
            {
                _dimensions.Add(viewName);
            }
        }
    }
}
