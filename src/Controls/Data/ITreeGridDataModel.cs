/*
 * Extends the grid model with a tree: one view is the tree column, rows map to string node ids and
 * back, and root rows and sibling node ids can be queried.
 */
using System;
using System.Collections.Generic;

using Norvano.VW.RT.Web.Core;
namespace Norvano.VW.RT.Web.Controls.Data
{
    public interface ITreeGridDataModel : IGridDataModel
    {
        string TreeColumn { get; }
        List<long> GetRootNodes();
        long GetTreeNodeInstance(String nodeId);
        String GetNodeId(Int64 rowInstance);
        bool HasSiblings(String nodeId);
        List<String> GetSiblings(String nodeId);
        void AddViewInfo(string viewName, bool visible, String dataType, String helpView, string precisionValue , bool isTreeColumn);
        void SetViewData(long instance, string viewName, string value);
    }
}
