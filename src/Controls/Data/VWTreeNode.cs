using System;
using System.Collections.Generic;
using System.Linq;

namespace Norvano.VW.RT.Web.Controls.Data
{
    /// <summary>
    /// VWTreeNode
    /// 
    /// Represents a tree node
    /// </summary>
    public sealed class VWTreeNode
    {
        /// <summary>
        /// Key under which the tree model stores this node; only BuildTreeStructure fills it, so
        /// nodes created through SetViewData keep it empty.
        /// </summary>
        string _nodeID = string.Empty;
        string _parentNodeId = string.Empty;
        /// <summary>
        /// Row instance in the grid; a node created as a parent placeholder keeps 0 until its own
        /// row is read.
        /// </summary>
        long _nodeInstance = 0;
        /// <summary>
        /// Despite the name, this holds the ids of the child nodes, kept in insertion order with no
        /// duplicates.
        /// </summary>
        List<string> _siblings = new List<string>();

        /// <summary>
        /// VWTreeNode
        /// 
        /// Default Constructor
        /// </summary>
        public VWTreeNode()
        {
        }

        /// <summary>
        /// Used when the node's own row is known, so the instance points at that row.
        /// </summary>
        public VWTreeNode(long nodeInstance)
        {
            _nodeInstance = nodeInstance;
        }

        /// <summary>
        /// ParentNodeId
        /// 
        /// Represents the parent node id of the tree node
        /// </summary>
        public string ParentNodeId
        {
            get
            {
                return _parentNodeId;
            }
            set
            {
                _parentNodeId = value;
            }
        }

        /// <summary>
        /// NodeInstance
        /// 
        /// Represents the node instance id of the tree node
        /// </summary>
        public long NodeInstance
        {
            get
            {
                return _nodeInstance;
            }
            set
            {
                _nodeInstance = value;
            }
        }

        /// <summary>
        /// NodeId
        /// 
        /// Represents the Node Id of the tree node
        /// </summary>
        public string NodeId
        {
            get
            {
                return _nodeID;
            }
            set
            {
                _nodeID = value;
            }
        }

        /// <summary>
        /// HasSiblings
        /// 
        /// Determines whether sibling/children nodes are present or not
        /// </summary>
        /// <returns>bool</returns>
        public bool HasSiblings
        {
            get
            {
                // The list is created with the field and never reassigned here, so only the count
                // decides in practice.
                if (_siblings == null || _siblings.Count <= 0)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Siblings
        /// 
        /// Represents the sibling/children nodes
        /// </summary>
        public List<string> Siblings
        {
            get
            {
                return _siblings;
            }
        }

        /// <summary>
        /// AddSibling
        /// 
        /// Adds a sibling/children node
        /// </summary>
        /// <param name="sibling">string</param>
        public void AddSibling(string sibling)
        {
            // The check keeps each child once, so rows processed twice do not count a child twice
            // when visible rows are totalled.
            if (!_siblings.Contains(sibling))
            {
                _siblings.Add(sibling);
            }
        }
    }
}
