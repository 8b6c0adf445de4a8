/*
 * Holds a private list of tree nodes, left null by the empty constructor.
 */
using System.Collections.Generic;

namespace Norvano.VW.RT.Web.Controls.Data
{
    public sealed class VWTreeData
    {
        private List<VWTreeNode> _treeNode = null;

        public VWTreeData()
        {

        }
    }
}
