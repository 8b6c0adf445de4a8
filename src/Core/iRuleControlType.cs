/*
 * Kinds of control a rule statement can target: a plain control, a grid, a tab or a layout.
 */
namespace Norvano.VW.RT.Web.Core
{
    public enum iRuleControlType
    {
        Control,
        GridControl,
        TabControl,
        LayoutControl
    }
}
