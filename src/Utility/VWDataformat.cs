/*
 * Turns raw stored values into the user's display format and builds page URLs for a web client,
 * plus small helpers for XML streaming and list cloning. ApplyUserFormat dispatches on a data-type
 * string. Dates go to ConvertRawToUserDateFormat, which reads day, month, year and separator
 * settings from the context held in the current HTTP session and uses the shared Months table;
 * numbers come back unchanged. GetAbsoluteTargetURL picks a relative URL from flags in an ILBO's
 * context, may tag the response XML, and calls IsIEDKSchema for an application setting. calcDecry
 * turns an 'l'-separated string of numbers into ASCII characters by bit shifts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Windows;
using System.Web;
using System.IO;
using System.Xml;
using Norvano.VW.RT.Web.Core;


namespace Norvano.VW.RT.Web.Utility
{
    internal static class ExtensionMethods
    {
        /// <summary>
        /// Lazy: nothing is read until the result is enumerated. The predicate runs before each
        /// read and decides when to stop, so it must leave the reader positioned on the node to
        /// read.
        /// </summary>
        internal static IEnumerable<XElement> StreamElements(this XmlReader xmlReader, Func<XmlReader, bool> predicate)
        {
            while (predicate(xmlReader))
            {
                // ReadFrom consumes the whole node and moves the reader past it. A node that is
                // not an element is yielded as null.
                yield return XNode.ReadFrom(xmlReader) as XElement;
            }
        }

        internal static IList<T> Clone<T>(this IList<T> baseObject) where T : ICloneable
        {
            // Builds a new List from each item's own Clone, so how deep the copy goes depends on
            // T; a null item throws.
            return (from item in baseObject select (T)item.Clone()).ToList();
        }
    }

    internal static class VWDataformat
    {
        public static String ApplyUserFormat( String sControlValue, String sDataType)
        {
            // Data-type matching is case-sensitive, so "Date" falls through to the final branch
            // unchanged. An empty value is returned before any type is checked.
            if ((sDataType == null) || (sControlValue==String.Empty) || ((sDataType == "time")))
            {
                return sControlValue;
            }
            else if(sDataType == "date")
            {
                return ConvertRawToUserDateFormat(sControlValue);
            }
            else if(sDataType == "numeric" || sDataType == "integer")
            {
                // ConvertRawToUserNumFormat returns its input as is, so numeric and integer values
                // come back as given.
                return ConvertRawToUserNumFormat(sControlValue);
            }
            else
            {
                return sControlValue;
            }

            
        }

        /// <summary>
        /// Expects "year-month-day" text; fewer than three '-' parts makes the array reads below
        /// throw.
        /// </summary>
        public static String ConvertRawToUserDateFormat(String sRawFormatValue)
        {
            // Needs a current HTTP request whose session holds a SessionManager under this key.
            // The format settings are read from its context on every call.
            ISessionManager sm = (SessionManager)HttpContext.Current.Session["SessionManager"];
            IContext ctx = sm.GetContextObject();
            string sDateFormat = (string)ctx.GetContextValue("SCT_DATEFORMAT");
            string sDateDayStyle = (string)ctx.GetContextValue("SCT_DATEDAYSTYLE");
            string sDateMonStyle = (string)ctx.GetContextValue("SCT_DATEMONSTYLE");
            string sDateYearStyle = (string)ctx.GetContextValue("SCT_DATEYEARSTYLE");
            string sDateSeperator = (string)ctx.GetContextValue("SCT_DATESEP");

            string sMonth, sMonth2coversion, sDayTens, sDayUnits, sYear, sMonthTens, sMonthUnits;

            string[] sArray = sRawFormatValue.Split('-');

            sYear = sArray[0];
            sMonthTens = sArray[1];
            sDayTens = sArray[2];

            // The month part must parse to 1 through 12, or the lookup throws; "3" gives "Mar".
            sMonth = CoreUtils.Months[(Convert.ToUInt32(sMonthTens) - 1)];

            // Zero-padded copies of month and day are prepared for the "mm" and "dd" styles.
            if (sMonthTens.Length < 2)
            {
                sMonth2coversion = "0" +  sMonthTens;
            }
            else
                sMonth2coversion = sMonthTens;


            if (sDayTens.Length < 2)
            {
                sDayUnits = "0" + sDayTens;
            }
            else sDayUnits = sDayTens;

            // With style "d", a day of "07" becomes "7". If the style matches neither pair, the
            // day stays exactly as it was in the raw text.
            if (sDateDayStyle == "d" || sDateDayStyle == "D")
            {
                if (sDayTens[0] == '0')
                {
                    sDayTens = "" + sDayTens[1] + "";
                }
            }
            else if (sDateDayStyle == "dd" || sDateDayStyle == "DD")
            {
                sDayTens = sDayUnits;
            }
           

            // With "mmm", month "3" shows as "Mar"; with "mm", as "03"; with "m", "03" becomes
            // "3". Any other style keeps the raw month text.
            if (sDateMonStyle == "mmm" || sDateMonStyle == "MMM")
            {
                sMonthTens = sMonth;
            }
            else if (sDateMonStyle == "mm" || sDateMonStyle == "MM" )
            {
                sMonthTens = sMonth2coversion;
            }
            else if (sDateMonStyle == "m" || sDateMonStyle == "M")
            {
                if (sMonthTens[0] == '0')
                {
                    sMonthTens = sMonthTens[1].ToString();
                }
            }

            // The format setting names only the order of the parts. For "d/m/y" with separator
            // ".", the result is day, month, year joined by dots.
            if (sDateFormat == "d/m/y" || sDateFormat == "D/M/Y")
            {
                sDateFormat = sDayTens + sDateSeperator + sMonthTens + sDateSeperator + sYear;
            }
            else if (sDateFormat == "d/y/m" || sDateFormat == "D/Y/M")
            {
                sDateFormat = sDayTens + sDateSeperator + sYear + sDateSeperator + sMonthTens;
            }
            else if (sDateFormat == "m/d/y" || sDateFormat == "M/D/Y")
            {
                sDateFormat = sMonthTens + sDateSeperator + sDayTens + sDateSeperator + sYear;
            }
            else if (sDateFormat == "m/y/d" || sDateFormat == "M/Y/D")
            {
                sDateFormat = sMonthTens + sDateSeperator + sYear + sDateSeperator + sDayTens;
            }
            else if (sDateFormat == "y/d/m" || sDateFormat == "Y/D/M")
            {
                 sDateFormat = sYear + sDateSeperator + sDayTens + sDateSeperator + sMonthTens;
            }
            else if(sDateFormat =="y/m/d" || sDateFormat == "Y/M/D")
            {
                 sDateFormat = sYear + sDateSeperator + sMonthTens + sDateSeperator + sDayTens;
            }

            // If the setting matches none of the six orders, the setting string itself is
            // returned.
            return sDateFormat;

            
        }

        public static String ConvertRawToUserNumFormat(String sRawFormatValue)
        {

            return sRawFormatValue;
            
        }
    }
}

namespace Norvano.VW.RT.Web.Utility
{

    internal static class CoreUtils
    {
        /// <summary>
        /// Drops the first character of the input, splits the rest on 'l', and turns each number
        /// into one ASCII character by a right shift. A token that is not numeric makes Int32.Parse
        /// throw.
        /// </summary>
        internal static string calcDecry(String sEncryVal)
        {

            Int32 iTempVar;
            string sTempVar1;
            string sDecryptVal = "";
            Int32 iTempVar2;

            byte[] ba = new byte[1];

            sEncryVal = sEncryVal.Substring(1, sEncryVal.Length - 1);
            string[] sBytevalues = sEncryVal.Split(new char[] { 'l' });
            // The text after the last 'l' is never converted.
            for (int count = 0; count < sBytevalues.Length - 1; ++count)
            {
                // The first token is parsed whole. Tokens 1 to 10 lose one leading character and
                // later tokens lose two; a token too short for this makes Substring throw.
                if (count == 0)
                {
                    sTempVar1 = sBytevalues[count];
                }
                else if (count > 10)
                {
                    sTempVar1 = sBytevalues[count].Substring(2, sBytevalues[count].Length - 2);
                }
                else
                {
                    sTempVar1 = sBytevalues[count].Substring(1, sBytevalues[count].Length - 1);
                }
                iTempVar = Int32.Parse(sTempVar1);
                // Tokens 0 to 7 are shifted right by count + 3 bits, from 3 up to 10. Token 8
                // onward is shifted by 4 bits.
                if (count >= 8)
                {
                    iTempVar2 = (iTempVar >> 2) >> 2;
                }
                else
                {
                    iTempVar2 = (iTempVar >> 2) >> (count + 1);
                }
                // The byte cast keeps only the low 8 bits, and ASCIIEncoding turns bytes above 127
                // into '?'.
                ba[0] = (Byte)iTempVar2;
                ASCIIEncoding encod = new ASCIIEncoding();
                sDecryptVal += encod.GetString(ba);

            }
            return sDecryptVal;
        }        
        
        /// <summary>
        /// Builds a URL relative to the current page from the ILBO's context values and its display
        /// URL for the tab. When a response document is given, it may set "csid" and "iedk"
        /// attributes on its root.
        /// </summary>
        internal static string GetAbsoluteTargetURL(IILBO smpILBO, string tabName, string segmentName, XmlDocument responseDocument)
        {

            if (smpILBO == null)
            {
                // With no ILBO, the blank page is returned and the response document is left
                // untouched.
                return "../ilrt/RVW_Blank.aspx";
            }
            else if (string.IsNullOrEmpty(segmentName) || segmentName.ToLower() == "depsecurityrm")
            {
                // An empty segment, or "depsecurityrm" in any case, is replaced by the default
                // segment.
                segmentName = "Norvano";
            }
            CILBO cilbo = smpILBO as CILBO;
            string strURL = string.Empty;
            string path1 = string.Empty;
            string path2 = string.Empty;
            string edkscreen = (string)smpILBO.GetContextValue("ICT_EDKSCREEN");
            string iedkscreen = (string)smpILBO.GetContextValue("ICT_iEDKSCREEN");
            if (edkscreen != null && edkscreen.ToLower() == "true")
            {
                // IsIEDKSchema adds the segment and component folders. This EDK branch never
                // touches the response document.
                if (CoreUtils.IsIEDKSchema())
                {
                    strURL = string.Format("../edk/{0}/{1}/{2}", segmentName, smpILBO.GetContextValue("ICT_COMPONENTNAME"), smpILBO.GetDisplayURL(tabName));
                }
                else
                {
                    strURL = string.Format("../edk/{0}", smpILBO.GetDisplayURL(tabName));
                }
            }
            else
            {
                iedkscreen = (string)smpILBO.GetContextValue("ICT_iEDKSCREEN");
                if (iedkscreen != null && iedkscreen.ToLower() == "true")
                {
                    strURL = string.Format("../iEDK/{0}/{1}/Client/{2}", segmentName, smpILBO.GetContextValue("ICT_COMPONENTNAME"), smpILBO.GetDisplayURL(tabName));
                }
                else
                {
                    // Example: component "Sales" and display URL "Main.aspx" give
                    // "../Sales/Main.aspx".
                    strURL = string.Format("../{0}/{1}", smpILBO.GetContextValue("ICT_COMPONENTNAME"), smpILBO.GetDisplayURL(tabName));
                }
                if (responseDocument != null)
                {
                    // An ILBO that is not a CILBO gets "iedk" set to "0". A CILBO gets "1" only
                    // when the check or a file below succeeds; otherwise no "iedk" attribute is
                    // set.
                    if (cilbo != null)
                    {
                        if (!string.IsNullOrEmpty(cilbo.GetContextValue("SYS_LEVEL_SEC_STATE_ID") as string))
                            responseDocument.DocumentElement.SetAttribute("csid", cilbo.GetContextValue("SYS_LEVEL_SEC_STATE_ID") as string);
                        if (cilbo.IsiEDKEIAvailable(tabName))
                        {
                            responseDocument.DocumentElement.SetAttribute("iedk", "1");
                        }
                        else
                        {
                            // Looks for "<activity>_<ilbocode>_UI.xml" under iEDK and under
                            // Extui\iEDK, both below the parent of the current path; either file
                            // is enough.
                            path1 = System.Web.HttpContext.Current.Server.MapPath("..") + string.Format("\\iEDK\\{0}\\{1}\\Client\\{2}_{3}_UI.xml", segmentName, smpILBO.GetContextValue("ICT_COMPONENTNAME"), smpILBO.GetContextValue("ICT_ACTIVITYNAME"), smpILBO.GetContextValue("ICT_ILBOCODE"));
                            path2 = System.Web.HttpContext.Current.Server.MapPath("..") + string.Format("\\Extui\\iEDK\\{0}\\{1}\\Client\\{2}_{3}_UI.xml", segmentName, smpILBO.GetContextValue("ICT_COMPONENTNAME"), smpILBO.GetContextValue("ICT_ACTIVITYNAME"), smpILBO.GetContextValue("ICT_ILBOCODE"));
                            if (System.IO.File.Exists(path1) || System.IO.File.Exists(path2))
                            {
                                responseDocument.DocumentElement.SetAttribute("iedk", "1");
                            }
                        }
                    }
                    else
                    {
                        responseDocument.DocumentElement.SetAttribute("iedk", "0");
                    }
                }

            }
            return strURL;
        }

        internal static bool IsIEDKSchema()
        {
            bool result = false;

            // True only when the "EDKAsync" setting is "true" in any case; a missing setting gives
            // false.
            com.norvano.vw.config.Cwebconfig config = new com.norvano.vw.config.Cwebconfig();

            if (config.GetAppSettings("EDKAsync") != null && config.GetAppSettings("EDKAsync").ToLower() == "true")
            {
                result = true;
            }
            config = null;
            return result;
        }
        
       /// <summary>
       /// Month abbreviations indexed from 0, so month number n maps to Months[n - 1].
       /// </summary>
       internal static string[] Months = new string[] {"Jan", "Feb", "Mar", "Apr", "May",
                                             "Jun", "Jul", "Aug", "Sep", "Oct",
                                             "Nov", "Dec"};
    }

}
