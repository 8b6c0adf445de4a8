/*
 * Extends IILBO with named access to a screen's tab, layout, grid and other controls, the active
 * tab, a segmentation key and the login user.
 */
using System;
using Norvano.VW.RT.Web;
using Norvano.VW.RT.Web.Controls;
namespace Norvano.VW.RT.Web.Core
{
    public interface IILBOControls : IILBO
    {
        String SegmentationKey { get; set; }
        String LoginUser { get; set; }
        ITabControl GetTabControl(String tabName);
        void ResetTabControls();
        void SetActiveTab(String tabName);
        String GetActiveTab();
        ILayoutControl GetLayoutControl(String layoutControlName);
        void ResetLayoutControls();
        Norvano.VW.RT.Web.Controls.IControl GetControlX(String controlName);
        Norvano.VW.RT.Web.Controls.IGridControl GetGridControl(String gridName);
        
        bool SetErrorMessage(string errorCode, string errorDesc, int severity);
        /// <summary>
        /// The longer overload also names the control, view and instance to focus, the same three
        /// items IMessage.AddMessageEx takes as strings.
        /// </summary>
        bool SetErrorMessage(string errorCode, string errorDesc,
                        int severity, string focusedCtrl, string focusedView, long focusedInst);
    }
}
