/*
 * Keeps a grid's rows and, alongside them, a parent/child index keyed by node id, so the grid can
 * be shown as an expandable tree. The index is filled either row by row as SetViewData receives
 * the hidden node-id and parent-id columns, or all at once by BuildTreeStructure from the stored
 * rows. Each index entry holds the row instance, the parent id and the list of child ids, which
 * VWTreeNode calls siblings. Root lookup, visible-node counting and expansion read the index to
 * find rows, and read the row values to get ids and expand flags. Node-id values must reach
 * SetViewData before parent-id values of the same row.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Norvano.VW.RT.Web.Controls.Property;

namespace Norvano.VW.RT.Web.Controls.Data
{
    internal sealed class CTreeGridDataModel : CGridDataModel
    {
        /// <summary>
        /// Maps node id to its tree node. It stays null until the first node id arrives, and the
        /// query methods that index it throw until then. An entry created only because a child
        /// named it as parent keeps instance 0 until its own row is seen.
        /// </summary>
        Dictionary<string, VWTreeNode> _treeData = null;
        string _treeColumn = string.Empty;

        public CTreeGridDataModel()
        {
            // Adds the three hidden bookkeeping columns that every other method here reads: the
            // expand flag, the parent id and the node id.
            AddViewInfo("__nodeexpand", false, "integer", string.Empty, string.Empty);
            AddViewInfo("__parentnodeid", false, "char", string.Empty, string.Empty);
            AddViewInfo("__nodeid", false, "char", string.Empty, string.Empty);
            this.SetColumnProperties("__nodeexpand", "displayonly", string.Empty);
            this.SetColumnProperties("__nodeid", "displayonly", string.Empty);
            this.SetColumnProperties("__parentnodeid", "displayonly", string.Empty);
        }

        /// <summary>
        /// AddViewInfo
        /// 
        /// Sets the metatdata information for a view
        /// </summary>
        public void AddViewInfo(string viewName, bool visible, string dataType, string helpView, string precisionValue, bool isTreeColumn)
        {
            // The base overload is called first, so the entry is normally present and is updated
            // in place. Either branch leaves an entry that the later indexer lines can use.
            AddViewInfo(viewName, visible, dataType, helpView, precisionValue);

            if (_viewinfo.ContainsKey(viewName))
            {
                _viewinfo[viewName].Visible = visible;
                _viewinfo[viewName].DataType = dataType;
                _viewinfo[viewName].HelpView = helpView;
                _viewinfo[viewName].PrecisionValue = precisionValue;
            }
            else
            {
                _viewinfo.Add(viewName, new ViewInfo(viewName, visible, dataType, helpView, precisionValue));
            }

            // Passing false leaves an earlier tree column in place, so the last call with true
            // decides TreeColumn.
            if (isTreeColumn)
                _treeColumn = viewName;

            _viewinfo[viewName].FilterValue = string.Empty;
            _viewinfo[viewName].FilterCondition = string.Empty;
            _viewinfo[viewName].DefaultValue = string.Empty;
        }

        public string TreeColumn
        {
            get { return _treeColumn; }
        }

        /// <summary>
        /// SetViewData
        /// 
        /// Sets the data pertaining to the specified view and instance in the grid
        /// </summary>
        public void SetViewData(long instance, string viewName, string value)
        {
            // Registers or re-points the node for this id. If an earlier child created a
            // placeholder under this id, only its instance is corrected, and the children already
            // collected are kept.
            if (string.CompareOrdinal(viewName, "__nodeid") == 0)
            {
                if (_treeData == null)
                        _treeData = new Dictionary<string, VWTreeNode>();

                if (!_treeData.ContainsKey(value))
                {
                    VWTreeNode treeNode = new VWTreeNode(instance);
                    _treeData.Add(value, treeNode);
                }
                else
                {
                    _treeData[value].NodeInstance = instance;
                }
            }

            // The child's own id is read back from the row, so this branch links correctly only if
            // the row's node id was stored first. Example: row 1 gets node id "B", then parent id
            // "A"; "B" then points to "A" and A's children become ["B"].
            if (!string.IsNullOrEmpty(value) && string.CompareOrdinal(viewName, "__parentnodeid") == 0 && _treeData != null)
            {
                RowInstanceData m_rowInstanceData = _rowInstance[Convert.ToInt32(instance)];
                string nodeid = m_rowInstanceData.GetViewValue("__nodeid");

                VWTreeNode parentNode;
                if (!_treeData.ContainsKey(nodeid))
                {
                    parentNode = new VWTreeNode(instance);
                    _treeData.Add(nodeid, parentNode);
                }

                if(_treeData.ContainsKey(nodeid))
                    _treeData[nodeid].ParentNodeId = value;

                // The parent may not have been read yet, so a placeholder with instance 0 holds
                // its children until its own node id arrives. AddSibling ignores repeats.
                VWTreeNode siblingNode;
                if (!_treeData.ContainsKey(value))
                {
                    siblingNode = new VWTreeNode();
                    _treeData.Add(value, siblingNode);
                }

                VWTreeNode m_treeNode = _treeData[value];
                m_treeNode.AddSibling(nodeid);
            }

            // Every value, the tree columns included, is still stored in the row by the base class
            // after the index is updated.
            base.SetViewData(instance, viewName, value);
        }

        /// <summary>
        /// ClearData
        /// 
        /// Clears the inner data
        /// </summary>
        public new void ClearData()
        {
            // Declared with new rather than override, so a call made through a CGridDataModel
            // reference runs only the base method and leaves the index in place.
            if(_treeData != null && _treeData.Count > 0)
            _treeData.Clear();

            base.ClearData();
        }

        /// <summary>
        /// GetRootNodes
        /// 
        /// Get the root nodes in a tree grid
        /// </summary>
        /// <returns>List(long)</returns>
        public List<long> GetRootNodes()
        {
            // A node with no parent is a root; placeholders whose own rows were never read are
            // skipped, as their instance does not hold their node id.
            if (_treeData != null)
                return (from pn in _treeData
                        where string.IsNullOrEmpty(pn.Value.ParentNodeId)
                            && string.CompareOrdinal(GetNodeId(pn.Value.NodeInstance), pn.Key) == 0
                        select pn.Value.NodeInstance).ToList<long>();

            // Null means no node id has been seen yet. GetNoOfVisibleNodes treats it as zero
            // visible nodes.
            return null;
        }

        /// <summary>
        /// GetNoOfVisibleNodes
        /// 
        /// Get the total number of nodes visible in the tree grid
        /// </summary>
        /// <returns>long</returns>
        public long GetNoOfVisibleNodes()
        {
            // Counts each root and, depth first, every child of an expanded node. Example: root A
            // is expanded with children B and C, and B is collapsed with child D; this gives 3 (A,
            // B, C).
            List<long> rootNodes = GetRootNodes();
            long noOfVisibleInstances = 0;
            if (rootNodes != null && rootNodes.Count > 0)
            {
                foreach (long instance in rootNodes)
                {
                    noOfVisibleInstances += 1;
                    GetNoOfChildVisibleNodes(instance, ref noOfVisibleInstances);
                }
            }

            return noOfVisibleInstances;
        }

        /// <summary>
        /// GetNodeInstance
        /// 
        /// Returns the instance of the node
        /// </summary>
        /// <param name="nodeId">string</param>
        /// <returns>long</returns>
        public long GetNodeInstance(string nodeId)
        {
            // A node id that is not in the index throws KeyNotFoundException. A placeholder whose
            // own row was never read returns 0.
            return _treeData[nodeId].NodeInstance;
        }

        /// <summary>
        /// GetNodeId
        /// 
        /// Returns the Node ID of the node
        /// </summary>
        /// <param name="rowInstance">long</param>
        /// <returns>string</returns>
        public string GetNodeId(long rowInstance)
        {
            // Reads the id from the row's stored values, not from the index, so it reflects the
            // last value stored for that row.
            RowInstanceData m_rowInstanceData = this.GetTreeRowNode(rowInstance);
            return m_rowInstanceData.GetViewValue("__nodeid");
        }

        /// <summary>
        /// GetParentNodeId
        /// 
        /// Returns the parent node id of the node
        /// </summary>
        /// <param name="rowInstance">long</param>
        /// <returns>string</returns>
        public string GetParentNodeId(long rowInstance)
        {
            RowInstanceData m_rowInstanceData = GetTreeRowNode(rowInstance);
            return m_rowInstanceData.GetViewValue("__parentnodeid");
        }

        /// <summary>
        /// HasSiblings
        /// 
        /// Determines whether the node has siblings
        /// </summary>
        /// <param name="nodeId">string</param>
        /// <returns>bool</returns>
        public bool HasSiblings(string nodeId)
        {
            return _treeData[nodeId].HasSiblings;
        }

        /// <summary>
        /// IsExpanded
        /// 
        /// Determines whether the node is expanded or not
        /// </summary>
        /// <param name="nodeId">string</param>
        /// <returns>bool</returns>
        public bool IsExpanded(string nodeId)
        {
            // Looks up the row through the index, then reads that row's expand flag.
            long nodeInstance = GetNodeInstance(nodeId);

            return IsExpanded(nodeInstance);
        }

        /// <summary>
        /// IsExpanded
        /// 
        /// Determines whether the node is expanded or not
        /// </summary>
        /// <param name="rowInstance">long</param>
        /// <returns>bool</returns>
        public bool IsExpanded(long rowInstance)
        {
            // A negative instance or an empty flag counts as collapsed. Any other trimmed value
            // except "0" counts as expanded, so "1" and "2" are expanded and " 0 " is not.
            if (rowInstance >= 0)
            {
                RowInstanceData m_rowInstanceData = GetTreeRowNode(rowInstance);
                string isExpanded = m_rowInstanceData.GetViewValue("__nodeexpand");

                if (!string.IsNullOrEmpty(isExpanded))
                {
                    if (string.CompareOrdinal(isExpanded.Trim(), "0") != 0)
                        return true;
                    else
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// GetSiblings
        /// 
        /// Returns the sibling nodes of the node
        /// </summary>
        /// <param name="nodeId">string</param>
        /// <returns>List(string)</returns>
        public List<string> GetSiblings(string nodeId)
        {
            // Returns the node's own list, so changes made by the caller alter the index.
            return _treeData[nodeId].Siblings;
        }

        /// <summary>
        /// Expands the node itself and then each parent in turn, reading parent ids from the rows.
        /// The walk stops at a row whose parent id is empty.
        /// </summary>
        public void ExpandAncestor(string nodeId)
        {
            long instance = GetNodeInstance(nodeId);
            ExpandNode(instance);

            string parentNodeId = GetParentNodeId(instance);
            if (!string.IsNullOrEmpty(parentNodeId))
                ExpandAncestor(parentNodeId);
        }

        /// <summary>
        /// ExpandNode
        /// 
        /// Expands the node
        /// </summary>
        /// <param name="rowInstance">long</param>
        public void ExpandNode(long rowInstance)
        {
            // The expand flag is stored like any other cell. Its column name matches neither tree
            // branch, so the value goes straight to the base class.
            this.SetViewData(rowInstance, "__nodeexpand", "1");
        }

        /// <summary>
        /// BuildTreeStructure
        /// 
        /// Builds the tree structure of the tree grid
        /// </summary>
        public void BuildTreeStructure()
        {
            if (_treeData != null && _treeData.Count > 0)
            {
                _treeData.Clear();
            }
            // Replaces the index with an empty one, so it is rebuilt only from the rows now
            // stored.
            _treeData = new Dictionary<string, VWTreeNode>();
            string nodeId = string.Empty, parentNodeId = string.Empty;

            long noOfInstances = Convert.ToInt32(this.GetNoOfInstances());
            // Rows are read in index order, but a child that comes before its parent still works,
            // because the parent's placeholder is filled in when its row is reached.
            for (int rowInstance = 0; rowInstance <= noOfInstances - 1; ++rowInstance)
            {
                RowInstanceData m_rowInstanceData = _rowInstance[rowInstance];

                nodeId = m_rowInstanceData.GetCellViewData("__nodeid").Value;
                parentNodeId = m_rowInstanceData.GetCellViewData("__parentnodeid").Value;

                // If two rows share a node id, the later row's instance wins. NodeId is filled
                // only for entries created here.
                if (!_treeData.ContainsKey(nodeId))
                {
                    VWTreeNode treeNode = new VWTreeNode(rowInstance);
                    treeNode.NodeId = nodeId;
                    treeNode.ParentNodeId = parentNodeId;
                    _treeData.Add(nodeId, treeNode);
                }
                else
                {
                    _treeData[nodeId].NodeInstance = rowInstance;
                }

                // Rows with an empty parent id become roots. Rows that have a parent are added to
                // the parent's child list, and the parent is created as a placeholder if needed.
                if (!string.IsNullOrEmpty(parentNodeId))
                {
                    _treeData[nodeId].ParentNodeId = parentNodeId;

                    VWTreeNode parentNode;
                    if (!_treeData.ContainsKey(parentNodeId))
                    {
                        parentNode = new VWTreeNode();
                        _treeData.Add(parentNodeId, parentNode);
                    }

                    VWTreeNode m_treeNode = _treeData[parentNodeId];
                    m_treeNode.AddSibling(nodeId);
                }
            }
        }

        private RowInstanceData GetTreeRowNode(long rowInstance)
        {
            // Convert.ToInt32 throws OverflowException for instances outside the int range, so row
            // instances must fit in an int.
            return _rowInstance[Convert.ToInt32(rowInstance)];
        }

        /// <summary>
        /// Adds one for each child of an expanded node and recurses into that child. Children of a
        /// collapsed node are not counted at any depth below it.
        /// </summary>
        private void GetNoOfChildVisibleNodes(long rowInstance, ref long noOfVisibleInstances)
        {
            string nodeId = GetNodeId(rowInstance);
            if (IsExpanded(nodeId))
            {
                List<string> siblings = GetSiblings(nodeId);
                foreach (string id in siblings)
                {
                    noOfVisibleInstances += 1;
                    GetNoOfChildVisibleNodes(GetNodeInstance(id), ref noOfVisibleInstances);
                }
            }
        }
    }
}
