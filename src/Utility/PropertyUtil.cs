/*
 * Translates between PropertyNames values and the short attribute names PropertySet writes into
 * XML, and pairs each reset property with the set property it cancels. The two translation
 * switches throw a plain Exception for anything they do not list, while the two reset helpers
 * return false or None instead of throwing.
 */
using System;
using Norvano.VW.RT.Web.Controls;

namespace Norvano.VW.RT.Web.Utility
{
    public static class PropertyUtil
    {
        /// <summary>
        /// Names without a case, None and both reset names among them, throw; PropertySet asks for
        /// a short name only when adding an entry, after reset names have already returned.
        /// </summary>
        public static string GetPropertyShortName(PropertyNames propertyName)
        {
            switch (propertyName)
            {
                case PropertyNames.Enable: return "se";
                case PropertyNames.Visible: return "sv";
                case PropertyNames.Collapse: return "sc";
                case PropertyNames.ActiveTab: return "sat";
                case PropertyNames.Style: return "css";
                case PropertyNames.SetCaption: return "scc";
                case PropertyNames.SetForegroundColor: return "sfc";
                case PropertyNames.SetBackGroundColor: return "sbc";
                case PropertyNames.ShowPopup: return "shwpup";
                case PropertyNames.SetHREF: return "href";
                case PropertyNames.SetToolTip: return "stp";
                case PropertyNames.SetPlaceHolder: return "sph";
                case PropertyNames.SetVisibleRows: return "svr";
                case PropertyNames.SetTabStripForegroundColor: return "stsfc";
                case PropertyNames.SetTabStripBackgroundColor: return "stsbc";
                case PropertyNames.SetTabStripStyle: return "stscss";
                case PropertyNames.SetTabForegroundColor: return "stfc";
                case PropertyNames.SetTabBackgroundColor: return "stbc";
                case PropertyNames.SetTabStyle: return "stcss";
                default: throw new Exception(string.Format("Property Shortname not available for the given property '{0}'", propertyName.ToString()));
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "SV" throws. It also accepts "rbc" for
        /// ResetBackGroundColor, which the forward map has no case for, so that name does not
        /// round-trip.
        /// </summary>
        public static PropertyNames GetPropertyName(string propertyShortName)
        {
            switch (propertyShortName)
            {
                case "se": return PropertyNames.Enable;
                case "sv": return PropertyNames.Visible;
                case "sc": return PropertyNames.Collapse;
                case "sat": return PropertyNames.ActiveTab;
                case "css": return PropertyNames.Style;
                case "scc": return PropertyNames.SetCaption;
                case "sfc": return PropertyNames.SetForegroundColor;
                case "sbc": return PropertyNames.SetBackGroundColor;
                case "rbc": return PropertyNames.ResetBackGroundColor;
                case "shwpup": return PropertyNames.ShowPopup;
                case "href": return PropertyNames.SetHREF;
                case "stp": return PropertyNames.SetToolTip;
                case "sph": return PropertyNames.SetPlaceHolder;
                case "svr": return PropertyNames.SetVisibleRows;
                case "stsfc": return PropertyNames.SetTabStripForegroundColor;
                case "stsbc": return PropertyNames.SetTabStripBackgroundColor;
                case "stscss": return PropertyNames.SetTabStripStyle;
                case "stfc": return PropertyNames.SetTabForegroundColor;
                case "stbc": return PropertyNames.SetTabBackgroundColor;
                case "stcss": return PropertyNames.SetTabStyle;
                default: throw new Exception(string.Format("Property Shortname not available for the given property '{0}'", propertyShortName.ToString()));
            }
        }

        /// <summary>
        /// Only the two reset names count; the SetBackGroundColor label shares the default branch
        /// and returns false like every other name.
        /// </summary>
        public static bool IsNegationProperty(PropertyNames propertyName)
        {
            switch (propertyName)
            {
                case PropertyNames.ResetBackGroundColor:
                case PropertyNames.ResetForegroundColor:
                    return true;
                case PropertyNames.SetBackGroundColor:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Each reset name maps to the set name it cancels, e.g. ResetForegroundColor to
        /// SetForegroundColor; every other input gives None, which SetProperty tests before
        /// removing anything.
        /// </summary>
        public static PropertyNames GetSetPropertyForReset(PropertyNames propertyName)
        {
            switch (propertyName)
            {
                case PropertyNames.ResetBackGroundColor:
                    return PropertyNames.SetBackGroundColor;
                case PropertyNames.ResetForegroundColor:
                    return PropertyNames.SetForegroundColor;
                case PropertyNames.SetBackGroundColor:
                default:
                    return PropertyNames.None;
            }
        }
    }
}
