/*
 * Keeps a capped list of recently used activities inside the favorites table, moves a smart-link
 * navigator's parent grid to a chosen row, adds enterprise and per-user preference XML to the
 * response document, and stores report context values. Preference and navigation output is
 * appended to m_XMLResponseDocument, and problems are reported through m_IMessage or a trace
 * listener. Report values go either to m_htContext or to a user-session cache keyed by session ID
 * plus name, as ReportProcessIsolationRequired decides on each call. A value stored by
 * SetRPTContextValue is therefore found by GetRPTContextValue, or removed by ClearRPTContextValue,
 * only when that decision agrees.
 */
namespace Norvano.VW.RT.Web.Core
{
    using System;
    using System.Collections.Generic;

    using System.IO;
    using System.Data;
    using System.Text;
    using System.Web;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using System.Diagnostics;

    using Norvano.VW.RT.Web.Controls;
    using Norvano.VW.RT.Web.UIMetaData;

    using System.Resources;
    using System.Linq;

    using System.Xml.Serialization;
    using Norvano.VW.RT.State;
    using Norvano.VW.RT.Web.UIMetaDataTypes;
    using System.Configuration;

    using com.norvano.vw.config;


    public partial class SessionManager : ISessionManager, IActionHandler, IScreenObjectLauncher, IContext, IObjectBroker, IDataBroker, IMessage,
                                  ISecurity, IAuthorizedActivitiesAndOULists, ITrace, IReportManager, System.IDisposable
    {
        #region IContext members

        /// <summary>
        /// Records an activity in the recent list kept inside m_htFavorites. Its entries are read
        /// by long keys 1 to Count and count as recent when m_IsRecentActivity is YES. A recent
        /// entry with the same activity, OU, role and language is updated, or blanked and marked No
        /// when the description is empty. Otherwise the activity is appended; when the list is
        /// full, the recent entries shift down one slot and the newest takes the last one. Returns
        /// false only when an exception is caught.
        /// </summary>
        private bool SetRecentActivity(string bsComponentName,string bsCompDesc,string bsActivityName, string bsActivityDesc, string bsILBOName, int extendedActivityType)
        {
            string ou, role, DefLangID, RCount;
           SessionManager.CFavoriteActivityInfo cActivityNameFav;
            long iK = 0;
            long lRActivityCount=0;
            bool bSkiporUpdate =false;
            bool Updated = false;

            try
            {
                // A missing or non-numeric count makes int.Parse throw, which the catch below
                // turns into a false result.
                RCount = ((string)GetContextValue("SCT_RECENTACTCOUNT"));
                lRActivityCount= int.Parse(RCount);
                // A count of zero or less turns recent-activity tracking off, so nothing is read
                // or changed.
                if (lRActivityCount <=0)
                {
                    return true;
                }
                DefLangID = ((string)GetContextValue("SCT_LOGINLANGID"));
                ou = ((string)GetContextValue("SCT_LOGINOU"));
                role = ((string)GetContextValue("SCT_LOGINROLE"));
                iK = m_htFavorites.Count;
                // Scans from the highest key down, so the matching recent entry with the highest
                // key is the one acted on.
                for (long i = iK; i > 0; i--)
                {
                    if (((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i])).m_IsRecentActivity != null && ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i])).m_IsRecentActivity.ToUpper().Trim() == "YES")
                    {
                        // All four fields are compared without regard to case; the component name
                        // is not compared.
                        if ((((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i])).m_sActivityName.ToLower() == bsActivityName.ToLower()) && (((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i])).m_bstOuId.ToLower() == ou.ToLower()) && (((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i])).m_bstRole.ToLower() == role.ToLower()) && ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i])).m_LangId.ToLower() == DefLangID.ToLower())
                        {
                            // A non-empty description only refreshes the stored text. An empty one
                            // clears the entry's names and marks it No, so later scans no longer
                            // treat it as recent.
                            if (bsActivityDesc != string.Empty)
                            {
                                ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i])).m_sActivityDesc = bsActivityDesc;
                            }
                            else
                            {
                                ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i])).m_sComponentName = string.Empty;
                                ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i])).m_sActivityName = string.Empty;
                                ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i])).m_sStartILBOCode = string.Empty;
                                ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i])).m_IsRecentActivity = "No";
                            }
                            bSkiporUpdate = true;
                            return true;
                        }
                    }
                }
                // An empty component name never adds an entry; it can only update or drop a match
                // found above.
                if (bsComponentName == string.Empty)
                {
                    return true;
                }
                // An empty favorites table has no recent slots to shift, so the activity is added
                // directly as a recent entry.
                if (iK == 0)
                {
                    AddFavoriteActivityEx(bsComponentName,bsCompDesc,bsActivityName, bsActivityDesc, bsILBOName, extendedActivityType, "YES",ou,role,DefLangID);
                    return true;
                }
                if (bSkiporUpdate == false)
                {
                    // Walks from the lowest key up, and the first recent entry decides the
                    // outcome. If fewer than count minus one entries follow it, the activity is
                    // appended. Otherwise each recent slot from there on takes the values of the
                    // slot after it, and the last slot gets the new activity. Example: count 3,
                    // key 1 a plain favorite, keys 2 to 4 recent A, B, C, new D. At key 2, 4 minus
                    // 2 is not below 2, so the slots become B, C, D and A is dropped.
                    for (long i = 1; i <= iK; i++)
                    {
                        cActivityNameFav = ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i]));
                        if (cActivityNameFav.m_IsRecentActivity != null && cActivityNameFav.m_IsRecentActivity.ToUpper().Trim() == "YES")
                        {
                            // The test counts every entry after key i, favorite or recent. With
                            // count 3 and recent A, B at keys 3 and 4, key 3 gives 1, which is
                            // below 2, so D is appended and nothing shifts.
                            if ((iK - i < lRActivityCount - 1) && (Updated == false))
                            {
                                AddFavoriteActivityEx(bsComponentName, bsCompDesc, bsActivityName, bsActivityDesc, bsILBOName, extendedActivityType, "YES", ou, role, DefLangID);
                                return true;
                            }
                            else
                            {
                                // Once set, Updated keeps later recent entries on the shifting
                                // branch and stops the append after the loop.
                                Updated = true;
                                if (i < iK)
                                {
                                    // Copies all ten fields one by one from the next key, so the
                                    // entry objects stay in place and only their contents move.
                                    cActivityNameFav.m_sActivityName = ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i + 1])).m_sActivityName;
                                    cActivityNameFav.m_sActivityDesc = ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i + 1])).m_sActivityDesc;
                                    cActivityNameFav.ExtendedActivityType = ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i + 1])).ExtendedActivityType;
                                    cActivityNameFav.m_sComponentName = ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i + 1])).m_sComponentName;
                                    cActivityNameFav.m_sComponentDesc = ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i + 1])).m_sComponentDesc;
                                    cActivityNameFav.m_sStartILBOCode = ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i + 1])).m_sStartILBOCode;
                                    cActivityNameFav.m_bstOuId = ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i + 1])).m_bstOuId;
                                    cActivityNameFav.m_bstRole = ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i + 1])).m_bstRole;
                                    cActivityNameFav.m_IsRecentActivity = ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i + 1])).m_IsRecentActivity;
                                    cActivityNameFav.m_LangId = ((SessionManager.CFavoriteActivityInfo)(m_htFavorites[i + 1])).m_LangId;
                                }
                                else
                                {
                                    // Only the entry at the highest key receives the new activity,
                                    // and only when that entry is itself recent.
                                    cActivityNameFav.m_sActivityName = bsActivityName;
                                    cActivityNameFav.m_sActivityDesc = bsActivityDesc;
                                    cActivityNameFav.ExtendedActivityType = extendedActivityType;
                                    cActivityNameFav.m_sComponentName = bsComponentName;
                                    cActivityNameFav.m_sComponentDesc = bsCompDesc;
                                    cActivityNameFav.m_sStartILBOCode = bsILBOName;
                                    cActivityNameFav.m_bstOuId = ou;
                                    cActivityNameFav.m_bstRole = role;
                                    cActivityNameFav.m_IsRecentActivity = "YES";
                                    cActivityNameFav.m_LangId = DefLangID;
                                }
                            }
                        }
                    }
                    // Updated is still false only when the table held no recent entries, so the
                    // activity starts the recent list.
                    if (Updated == false)
                    {
                        AddFavoriteActivityEx(bsComponentName, bsCompDesc, bsActivityName, bsActivityDesc, bsILBOName, extendedActivityType, "YES", ou, role, DefLangID);
                    }
                }
            }
            catch (System.Exception iExcp)
            {
                // Failures go to the debugger trace rather than the message queue, and the caller
                // sees only false.
                DefaultTraceListener objTrace1 = new DefaultTraceListener();
                objTrace1.WriteLine("\nSessionManager::SetRecentActivity:- Exception while saving Recent Activities into the memory" + iExcp.Message);
                objTrace1.Dispose();
                return false;
            }
            return true;
        }
        #endregion

        #region ScreenNavigator Implementation
        /// <summary>
        /// Selects a row in the grid of the screen object that launched ilbo. The grid is found
        /// through the ICT_PARENTACTIVITY and ICT_PARENTILBO context values and the navigator's
        /// GridName. Returns true after the selection. Returns false when ilbo has no
        /// SmartLinkNavigator, or when fewer than two screen objects exist; that second case also
        /// queues message SM-PIN-0001.
        /// </summary>
        private bool ProcessRowInstanceNavigation(IAsyncILBO ilbo, long moveToRow)
        {
            try
            {
                if (ilbo.SmartLinkNavigator != null)
                {
                    if (_windowModel.GetNumScreenObjects() >= 2)
                    {
                        // Move to the pervious ILBO instance
                        String strParentActivity = ilbo.GetContextValue("ICT_PARENTACTIVITY") as string;
                        String strParentILBO = ilbo.GetContextValue("ICT_PARENTILBO") as string;
                        IILBO desiredILBO = GetScreenObject(strParentActivity, strParentILBO);

                        // Set the grid row to the moved instance
                        IGridControl grid = desiredILBO.GetControl(ilbo.SmartLinkNavigator.GridName) as IGridControl;
                        // Clearing first leaves moveToRow as the only selected row in the parent
                        // grid.
                        grid.ClearSelectedRows();
                        grid.SelectRow(moveToRow, true);

                        return true;

                    }
                    m_IMessage.AddMessage("SM-PIN-0001", "Row instance navigation is not possible.", "APP", "", "5");

                }
                return false;
            }
            catch (System.Exception exc)
            {
                // Any failure, including a parent screen or grid that cannot be found, is queued
                // under SM-PIN-0001 with the exception text and then rethrown to the caller.
                m_IMessage.AddMessage("SM-PIN-0001", exc.Message, "SessionManager : ProcessRowInstanceNavigation()", "Callup RVW Support Engineer", "Error");
                throw exc;
            }
        }

        /// <summary>
        /// Undoes a failed row move on the current screen object. It reselects the navigator's
        /// CurrentInstance in the parent grid and attaches an error text to the instance that was
        /// the move target. It then clears MoveToInstance and renders the navigator's modified
        /// state into a new scri element of the response. Expects smpILBO to be an IAsyncILBO with
        /// a navigator; otherwise the calls below throw.
        /// </summary>
        private void RevertRowInstanceNavigation(string errorMsg)
        {
            IAsyncILBO currentILBO = smpILBO as IAsyncILBO;
            // Runs before the message check below, so an SM-PIN-0001 message it queues when fewer
            // than two screen objects exist can be the one read there.
            ProcessRowInstanceNavigation(currentILBO, currentILBO.SmartLinkNavigator.CurrentInstance);
            string moveToRowErrorMsg = string.Empty;
            string strMsg, strRef;
            string strILBOCode = moveToRowErrorMsg;
            string strObject = moveToRowErrorMsg;
            string strSeverity = moveToRowErrorMsg;
            // The attached text is the second output of GetMessage for the first queued message;
            // errorMsg is used only when the queue is empty.
            if (GetNumMessages() > 0)
                GetMessage(0, out strMsg, out strRef, out strSeverity, out strObject, out strILBOCode);
            else
                strRef = errorMsg;
            // MoveToInstance still names the target row here; it is reset to 0 only after the
            // error is attached to it.
            currentILBO.SmartLinkNavigator.SetErrorMessage(currentILBO.SmartLinkNavigator.MoveToInstance, strRef);
            currentILBO.SmartLinkNavigator.MoveToInstance = 0;
            // The scri element is appended to the response root, so the navigator's modified
            // state, error included, is rendered into the response.
            XmlNode actionNode = m_XMLResponseDocument.CreateElement("scri");
            m_XMLResponseDocument.DocumentElement.AppendChild(actionNode);
            currentILBO.SmartLinkNavigator.RenderAsXml(RenderType.renderModified, actionNode);
        }
        #endregion

        #region User Personalization

      /// <summary>
      /// Adds enterprise preferences for the current screen to the response under an epi element.
      /// Outside an inline tab it runs only for the tskstdscreeninit task. It then imports the
      /// whole Preferences node from a file named after activity, ILBO and, if given, tab. Inside
      /// an inline tab (ICT_INLINE_TAB is 1) it reads the activity and ILBO file for any task and
      /// copies only selected tabs. Any failure, such as a missing file, is traced, and the method
      /// returns without rethrowing.
      /// </summary>
      private void processEntPrefRequest(String sActivityName, string sILBOCode, string sTabName ,string sTaskName)
        {
            XmlDocument enterpriseXML = new XmlDocument();
            // With no resolver, DTDs and external entities referenced by the loaded file are not
            // fetched.
            enterpriseXML.XmlResolver = null;
            string strComponentName = string.Empty;
            string sEntPrefPath = string.Empty;
            try
            {
                strComponentName = smpILBO.GetContextValue("ICT_COMPONENTNAME") as string;
                
                // A missing component name skips both branches, so no preference file is read.
                if (!string.IsNullOrEmpty(strComponentName) && string.CompareOrdinal(smpILBO.GetContextValue("ICT_INLINE_TAB") as string, "1") != 0 && sTaskName=="tskstdscreeninit")
                {
                    if (string.IsNullOrEmpty(sTabName))
                    {
                        // Each part passes through EntPrefFileNamePart, which throws on characters
                        // not allowed in a file name. Example: component sales, activity order,
                        // ILBO main and no tab give ..//sales//order_main_entpref.xml. With tab
                        // t1, the name ends order_main_t1_entpref.xml.
                        sEntPrefPath = @"..//" + EntPrefFileNamePart(strComponentName.ToString()) + @"//" + EntPrefFileNamePart(sActivityName.ToString())+"_"+EntPrefFileNamePart(sILBOCode.ToString())+"_entpref.xml";
                    }
                    else
                    {
                        sEntPrefPath = @"..//" + EntPrefFileNamePart(strComponentName.ToString()) + @"//" + EntPrefFileNamePart(sActivityName.ToString()) + "_" + EntPrefFileNamePart(sILBOCode.ToString()) + "_" + EntPrefFileNamePart(sTabName.ToString())+"_entpref.xml";
                    }
                    // GetsegmentEntXmlPath may swap in a segment-specific copy before MapPath
                    // resolves the relative path against the current request.
                    enterpriseXML.Load(HttpContext.Current.Server.MapPath(GetsegmentEntXmlPath(sEntPrefPath.ToString())));
                    XmlNode actionNode = m_XMLResponseDocument.DocumentElement.AppendChild(m_XMLResponseDocument.CreateElement("epi"));
                    actionNode.AppendChild(actionNode.OwnerDocument.ImportNode(enterpriseXML.SelectSingleNode("Preferences"), true));
                }
                else if ((!string.IsNullOrEmpty(strComponentName) && string.CompareOrdinal(smpILBO.GetContextValue("ICT_INLINE_TAB") as string, "1") == 0))
                {
                    // The inline-tab file name never includes the tab; tabs are picked from inside
                    // the file instead.
                    sEntPrefPath = @"..//" + EntPrefFileNamePart(strComponentName.ToString()) + @"//" + EntPrefFileNamePart(sActivityName.ToString()) + "_" + EntPrefFileNamePart(sILBOCode.ToString()) + "_entpref.xml";
                    enterpriseXML.Load(HttpContext.Current.Server.MapPath(GetsegmentEntXmlPath(sEntPrefPath.ToString())));
                    // The epi element is added only when the file holds a Main tab or the
                    // requested tab.
                    if (enterpriseXML.SelectSingleNode("Preferences/Tabs/Tab[@Name=\"Main\"]") != null || enterpriseXML.SelectSingleNode("Preferences/Tabs/Tab[@Name=\"" + sTabName + "\"]") != null)
                    {
                        XmlNode actionNode = m_XMLResponseDocument.DocumentElement.AppendChild(m_XMLResponseDocument.CreateElement("epi"));

                        // A fresh Preferences element copies only the root attributes of the file,
                        // so only the tabs chosen below are carried over from its children.
                        XmlElement preferenceElement = m_XMLResponseDocument.CreateElement("Preferences");

                        XmlElement prefFromXml = (XmlElement)enterpriseXML.SelectSingleNode("Preferences");
                        foreach (XmlAttribute at in prefFromXml.Attributes)
                        {
                            preferenceElement.SetAttribute(at.Name, at.Value);
                        }

                        actionNode.AppendChild(preferenceElement);

                        XmlElement tabs = m_XMLResponseDocument.CreateElement("Tabs");
                        preferenceElement.AppendChild(tabs);
                        // On the init task the Main tab is included even when sTabName names
                        // another tab. On other tasks only the requested tab is added, which can
                        // leave Tabs empty when just Main exists.
                        if (enterpriseXML.SelectSingleNode("Preferences/Tabs/Tab[@Name=\"Main\"]") != null && sTaskName=="tskstdscreeninit")
                        {
                            tabs.AppendChild(actionNode.OwnerDocument.ImportNode(enterpriseXML.SelectSingleNode("Preferences/Tabs/Tab[@Name=\"Main\"]"), true));
                        }

                        if (sTabName != null && enterpriseXML.SelectSingleNode("Preferences/Tabs/Tab[@Name=\"" + sTabName + "\"]") != null)
                        {
                            tabs.AppendChild(actionNode.OwnerDocument.ImportNode(enterpriseXML.SelectSingleNode("Preferences/Tabs/Tab[@Name=\"" + sTabName + "\"]"), true));
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors are only traced; the caller gets no sign that preferences were skipped.
                DefaultTraceListener objTrace1 = new DefaultTraceListener();
                objTrace1.WriteLine("Error while loading Ent. Preference XML ::" + ex.Message);
                objTrace1.Dispose();
            }
        }
                   

      /// <summary>
      /// Copies a user's saved control preferences for one activity and ILBO into the response as a
      /// pi element with a ci child. The user's file is found by login user and, for most segments,
      /// a segment folder. Its ti node for the activity and ILBO supplies one c element for each
      /// response control that has a non-empty ct attribute and a matching n attribute. Load or
      /// lookup failures are traced, and nothing is added.
      /// </summary>
      private void GetUserPersonalization(String sActivityName, string sILBOCode, string sTabName ,string sTaskName)
        {
            System.Xml.Linq.XDocument prefs = new XDocument();
            XElement preferencesRoot;
            XElement tempTag = null;
            XElement gridPreference = null;
            string strXpath;
            bool isError = false;
            try
            {
                // Default file: ../preferences/{user}_preferences.xml, mapped to a physical path.
                string sUrl = HttpContext.Current.Server.MapPath(string.Format("../preferences/{0}_preferences.xml", (string)GetContextValue("SCT_LOGINUSER")));
                if (!string.IsNullOrEmpty(segmentName))
                {
                    string sUrl1 = string.Empty;
                    // A segment other than depsecurityrm, in any case, moves the file into a
                    // subfolder. User u1 in segment s1 reads ../preferences/s1/u1_preferences.xml,
                    // with the folder mapped before the file name is appended.
                    if (segmentName.ToLower() != "depsecurityrm")
                    {
                        sUrl =string.Format( "../preferences/{0}/",segmentName);
                        sUrl1 = HttpContext.Current.Server.MapPath(sUrl);
                        sUrl1 = string.Format("{0}{1}_preferences.xml", sUrl1, (string)GetContextValue("SCT_LOGINUSER"));
                        sUrl = sUrl1;
                    }
                }
                prefs = XDocument.Load(sUrl);

                // Expected layout: pi, ai, a with n equal to the activity, ii, i with n equal to
                // the ILBO, then ti. If any step is missing, tempTag stays null and nothing is
                // added.
                strXpath = "pi/ai/a[@n='" + sActivityName + "']/ii/i[@n='" + sILBOCode + "']/ti";
                tempTag = prefs.XPathSelectElement(strXpath);
            }
            catch (System.Exception ex)
            {
                isError = true;
                DefaultTraceListener objTrace1 = new DefaultTraceListener();
                objTrace1.WriteLine("Error while loading User Preference XML ::" + ex.Message);
                objTrace1.Dispose();
            }
            if (!isError && tempTag != null)
            {
                try
                {
                    preferencesRoot = new XElement("pi", new XElement("ci"));
                    // Parse the XmlResponce
                    XDocument xDoc_parse = XDocument.Parse(m_XMLResponseDocument.OuterXml);
                    // Works on a parsed copy of the response, so only controls already in the
                    // response are matched; controls without a non-empty ct attribute are skipped.
                    var grdControls = from c1 in xDoc_parse.Descendants("c") where c1.HasAttributes && c1.Attribute("ct") != null && !string.IsNullOrEmpty(c1.Attribute("ct").Value) select c1;
                    foreach (var grdctrl in grdControls)
                    {
                        var userPrefControls = tempTag.Descendants("c");

                        // A response control without an n attribute makes Value throw. The catch
                        // below traces it, and the response stays unchanged because nothing has
                        // been appended yet.
                        var gridCtrlnode = from grdpref in userPrefControls where (string)grdpref.Attribute("n") == grdctrl.Attribute("n").Value select grdpref;

                        // When no saved c element matches, FirstOrDefault yields null and
                        // XElement.Add ignores it, so only matched controls are collected.
                        gridPreference = gridCtrlnode.FirstOrDefault();

                        // Adding an element that already belongs to the loaded file stores a copy,
                        // so the file's tree is not changed.
                        preferencesRoot.XPathSelectElement("ci").Add(gridPreference);
                    }
                    // The pi element is appended only when at least one control matched.
                    if (preferencesRoot.Descendants("c").Count() > 0)
                    {
                        XmlDocument rxmlDoc = new XmlDocument();
                        // The LINQ tree is loaded into an XmlDocument so it can be imported into
                        // the DOM-based response.
                        rxmlDoc.Load(preferencesRoot.CreateReader());
                        m_XMLResponseDocument.DocumentElement.AppendChild(m_XMLResponseDocument.ImportNode(rxmlDoc.DocumentElement, true));
                    }
                }
                catch (System.Exception ex)
                {
                    DefaultTraceListener objTrace1 = new DefaultTraceListener();
                    objTrace1.WriteLine("Error while processing User Preference XML ::" + ex.Message);
                    objTrace1.Dispose();
                }
            }
        }

      /// <summary>
      /// Returns a file-name part unchanged, null included. Throws ArgumentException when the part
      /// holds a character from Path.GetInvalidFileNameChars, such as '/', so a part cannot contain
      /// a path separator.
      /// </summary>
      private static string EntPrefFileNamePart(string sPart)
      {
          if (sPart != null && sPart.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
          {
              throw new ArgumentException("Invalid preference file name part: " + sPart);
          }
          return sPart;
      }

      /// <summary>
      /// Prefers a segment-specific copy of an enterprise preference file when one exists. Every
      /// ..// is removed from the given path, and the rest is placed under
      /// ..//Preferences//{segment}//epreferences//. For example, ..//sales//order_main_entpref.xml
      /// with segment s1 becomes ..//Preferences//s1//epreferences//sales//order_main_entpref.xml.
      /// Without a segment name, or when that file is missing, the path comes back unchanged.
      /// </summary>
      private string GetsegmentEntXmlPath(string sEntXmlPath)
      {
          string strsegmentName = this.GetDeploymentSegmentationName();
          if (!string.IsNullOrEmpty(strsegmentName))
          {
              string sentXmlPath = @"..//Preferences//" + strsegmentName + @"//epreferences//" + sEntXmlPath.Replace("..//", "");
              if (File.Exists(HttpContext.Current.Server.MapPath(sentXmlPath.ToString())))
              {
                  sEntXmlPath = sentXmlPath;
              }
          }
          return sEntXmlPath;
      }
        #endregion

        #region RPT Context Data

        /// <summary>
        /// Stores a report context value. On every call, the app URL, the report URL built from the
        /// ReportDirectory setting and the segment ID are first written to the session context.
        /// With report process isolation, the value and a snapshot of 25 session context values go
        /// into the user-session cache under session ID plus name. Otherwise the value goes into
        /// m_htContext. Failures queue SM-SCV-0001 and SM-SCV-0002 and are rethrown wrapped, with
        /// the original as the inner exception.
        /// </summary>
        public void SetRPTContextValue(string sContextName, object ContextValue )
        {

            try
            {
                VirtualWorksRT.Cache.CacheModel cacheModel = null;

                Cwebconfig wcfg = new Cwebconfig();
                string physicalPath = wcfg.GetAppSettings("ReportDirectory");

                // Additional added key for report
                SetContextValue("SCT_APP_URL",GetURL(string.Empty));
                // These three are written before the cache snapshot below, which reads them back
                // through GetContextValue.
                SetContextValue("SCT_REPORT_URL", GetURL(physicalPath));
                SetContextValue("SCT_SEGMENT_ID", segmentName);

                if (ReportProcessIsolationRequired())
                {
                    string sessionId = HttpContext.Current.Session.SessionID.ToString();

                    cacheModel = VirtualWorksRT.tp.CacheBuilder.CacheInitializer.Instance(com.norvano.vw.tp.CachingTechnique.USER_SESSION);
                    // When the cache is missing or not yet initialised, the value is dropped
                    // without an error.
                    if (cacheModel != null && cacheModel.CompletedInitilization)
                    {
                        VirtualWorksRT.tp.CacheBuilder.CacheItem cacheItem = new VirtualWorksRT.tp.CacheBuilder.CacheItem();
                        cacheItem.Item = ContextValue;
                        // ToString on each value makes any context key whose value is null throw,
                        // which aborts the store and reaches the catch.
                        cacheItem.Context.Sct_LoginOU=GetContextValue("SCT_LOGINOU").ToString();
                        cacheItem.Context.Sct_LoginRole = GetContextValue("SCT_LOGINROLE").ToString();
                        cacheItem.Context.Sct_DateFormat = GetContextValue("SCT_DATEFORMAT").ToString();
                        cacheItem.Context.Sct_DateDayStyle=GetContextValue("SCT_DATEDAYSTYLE").ToString();
                        cacheItem.Context.Sct_DateMonthStyle= GetContextValue("SCT_DATEMONSTYLE").ToString();
                        cacheItem.Context.Sct_DateYearStyle=GetContextValue("SCT_DATEYEARSTYLE").ToString();
                        cacheItem.Context.Sct_DateSep= GetContextValue("SCT_DATESEP").ToString();
                        cacheItem.Context.Sct_TimeFmt=GetContextValue("SCT_TIMEFMT").ToString();
                        cacheItem.Context.Sct_TimeSep=GetContextValue("SCT_TIMESEP").ToString();
                        cacheItem.Context.Sct_TimeHrStyle = GetContextValue("SCT_TIMEHRSTYLE").ToString();
                        cacheItem.Context.Sct_TimeMintStyle= GetContextValue("SCT_TIMEMINSTYLE").ToString();
                        cacheItem.Context.Sct_TimeSecStyle= GetContextValue("SCT_TIMESECSTYLE").ToString();
                        cacheItem.Context.Sct_TimeSymbol_AM= GetContextValue("SCT_TIMESYMBOL_AM").ToString();
                        cacheItem.Context.Sct_TimeSymbol_PM=GetContextValue("SCT_TIMESYMBOL_PM").ToString();
                        cacheItem.Context.Sct_LoginLangId = GetContextValue("SCT_LOGINLANGID").ToString();
                        cacheItem.Context.Sct_LoginUser=GetContextValue("SCT_LOGINUSER").ToString();
                        cacheItem.Context.Sct_Rt_Url= GetContextValue("SCT_APP_URL").ToString();
                        cacheItem.Context.Sct_Report_Url= GetContextValue("SCT_REPORT_URL").ToString();
                        cacheItem.Context.Sct_Segment_Id= GetContextValue("SCT_SEGMENT_ID").ToString();
                        cacheItem.Context.Sct_Reqid_Id=GetContextValue("SCT_REQID").ToString();
                        cacheItem.Context.Sct_Numdecsep= GetContextValue("SCT_NUMDECSEP").ToString();
                        cacheItem.Context.Sct_Numformat=GetContextValue("SCT_NUMFORMAT").ToString();
                        cacheItem.Context.Sct_Numnegformat=GetContextValue("SCT_NUMNEGFORMAT").ToString();
                        cacheItem.Context.Sct_Fdow= GetContextValue("SCT_FDOW").ToString();
                        cacheItem.Context.Sct_Numsymbol=GetContextValue("SCT_NUMSYMBOL").ToString();
                        // The key is the session ID with the context name appended; session abc
                        // and name RPT give abcRPT.
                        cacheModel.Add(sessionId + sContextName, cacheItem, true);
                    }
                }
                else
                {
                    m_htContext[sContextName] = ContextValue;
                }
            }
            catch (Exception exc)
            {
                m_IMessage.AddMessage("SM-SCV-0001", "Exception", "SessionManager : SetRPTContextValue(sContextName = \"" + sContextName + "\")", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-SCV-0002", exc.Message, "SessionManager : SetRPTContextValue(sContextName = \"" + sContextName + "\")", "Callup Support Engineer", "Error");
                throw new Exception(exc.Message, exc);
            }
        }

        /// <summary>
        /// Decides where report context values live. A non-empty ReportDirectory app setting always
        /// means isolation. Otherwise isolation is on only when the PIR query-string value,
        /// Base64-decoded and read as UTF-8, is exactly true. A PIR value that is not valid Base64
        /// makes Convert.FromBase64String throw to the caller. The setting and query string are
        /// read again on every call.
        /// </summary>
        private bool ReportProcessIsolationRequired()
        {
            bool isolateProcess = false;
            Cwebconfig wcfg = new Cwebconfig();
            string physicalPath = wcfg.GetAppSettings("ReportDirectory");
            if (!string.IsNullOrEmpty(physicalPath))
            {
                isolateProcess = true;
            }
            else if (HttpContext.Current.Request.QueryString["PIR"] != null)
            {
                if (Encoding.UTF8.GetString(Convert.FromBase64String(HttpContext.Current.Request.QueryString["PIR"])) == "true")
                    isolateProcess = true;
            }
            return isolateProcess;
        }
        /// <summary>
        /// this method is used to get the context value .
        /// </summary>
        public object GetRPTContextValue(string sContextName)
        {
            // Reads a value stored by SetRPTContextValue through the same storage choice. In
            // isolation mode a cache hit also writes its 25 snapshot values back into the session
            // context, restoring login, format and URL settings. A cache miss or an uninitialised
            // cache returns null. Otherwise the value is read from m_htContext by name. Failures
            // queue SM-GCV-0001 to SM-GCV-0003 and are rethrown wrapped.
            try
            {
                VirtualWorksRT.Cache.CacheModel cacheModel = null;
                if (ReportProcessIsolationRequired())
                {
                    string sessionId = HttpContext.Current.Session.SessionID.ToString();

                    cacheModel = VirtualWorksRT.tp.CacheBuilder.CacheInitializer.Instance(com.norvano.vw.tp.CachingTechnique.USER_SESSION);
                    VirtualWorksRT.tp.CacheBuilder.CacheItem cacheItem = null;
                    if (cacheModel != null && cacheModel.CompletedInitilization)
                    {
                        object obj = cacheModel.Get(sessionId + sContextName, true);
                        if (obj != null)
                        {
                            cacheItem = (VirtualWorksRT.tp.CacheBuilder.CacheItem)obj;
                            SetContextValue("SCT_LOGINOU", cacheItem.Context.Sct_LoginOU);
                            SetContextValue("SCT_LOGINROLE", cacheItem.Context.Sct_LoginRole);
                            SetContextValue("SCT_DATEFORMAT", cacheItem.Context.Sct_DateFormat);
                            SetContextValue("SCT_DATEDAYSTYLE", cacheItem.Context.Sct_DateDayStyle);
                            SetContextValue("SCT_DATEMONSTYLE", cacheItem.Context.Sct_DateMonthStyle);
                            SetContextValue("SCT_DATEYEARSTYLE", cacheItem.Context.Sct_DateYearStyle);
                            SetContextValue("SCT_DATESEP", cacheItem.Context.Sct_DateSep);
                            SetContextValue("SCT_TIMEFMT", cacheItem.Context.Sct_TimeFmt);
                            SetContextValue("SCT_TIMESEP", cacheItem.Context.Sct_TimeSep);
                            SetContextValue("SCT_TIMEHRSTYLE", cacheItem.Context.Sct_TimeHrStyle);
                            SetContextValue("SCT_TIMEMINSTYLE", cacheItem.Context.Sct_TimeMintStyle);
                            SetContextValue("SCT_TIMESECSTYLE", cacheItem.Context.Sct_TimeSecStyle);
                            SetContextValue("SCT_TIMESYMBOL_AM", cacheItem.Context.Sct_TimeSymbol_AM);
                            SetContextValue("SCT_TIMESYMBOL_PM", cacheItem.Context.Sct_TimeSymbol_PM);
                            SetContextValue("SCT_LOGINLANGID", cacheItem.Context.Sct_LoginLangId);
                            SetContextValue("SCT_LOGINUSER", cacheItem.Context.Sct_LoginUser);
                            SetContextValue("SCT_APP_URL", cacheItem.Context.Sct_Rt_Url);
                            SetContextValue("SCT_REPORT_URL", cacheItem.Context.Sct_Report_Url);
                            SetContextValue("SCT_SEGMENT_ID", cacheItem.Context.Sct_Segment_Id);
                            SetContextValue("SCT_REQID", cacheItem.Context.Sct_Reqid_Id);
                            SetContextValue("SCT_NUMDECSEP", cacheItem.Context.Sct_Numdecsep);
                            SetContextValue("SCT_NUMFORMAT", cacheItem.Context.Sct_Numformat);
                            SetContextValue("SCT_NUMNEGFORMAT", cacheItem.Context.Sct_Numnegformat);
                            SetContextValue("SCT_FDOW", cacheItem.Context.Sct_Fdow);
                            SetContextValue("SCT_NUMSYMBOL", cacheItem.Context.Sct_Numsymbol);
                            
                        }
                    }
                    // A null result can mean a miss, a cache that is not ready, or a stored null.
                    return cacheItem == null ? null : cacheItem.Item;
                }
                else
                {
                    return m_htContext[sContextName];
                }
            }
            catch (Exception exc)
            {
                m_IMessage.AddMessage("SM-GCV-0001", "Exception", "SessionManager : GetRPTContextValue(sContextName = \"" + sContextName + "\")", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GCV-0002", exc.Message, "SessionManager : GetRPTContextValue(sContextName = \"" + sContextName + "\")", "Callup Support Engineer", "Error");
                m_IMessage.AddMessage("SM-GCV-0003", "Failed to get context value for the given context name", "SessionManager : GetRPTContextValue(sContextName = \"" + sContextName + "\")", "Callup Support Engineer", "Error");
                throw new Exception(exc.Message, exc);
            }
        }

        /// <summary>
        /// Removes a report context value from wherever ReportProcessIsolationRequired points at
        /// the time of the call. In isolation mode, both the session ID plus name entry and the
        /// session ID plus ReportAttributes entry are removed, with no check on the name. Otherwise
        /// an empty or null name is ignored. Unlike Set and Get, this method does not catch or
        /// report exceptions.
        /// </summary>
        public void ClearRPTContextValue(string sContextName)
        {
            Cwebconfig wcfg = new Cwebconfig();
            if (ReportProcessIsolationRequired())
            {
                VirtualWorksRT.Cache.CacheModel cacheModel;
                string sessionId = HttpContext.Current.Session.SessionID.ToString();

                cacheModel = VirtualWorksRT.tp.CacheBuilder.CacheInitializer.Instance(com.norvano.vw.tp.CachingTechnique.USER_SESSION);
                if (cacheModel != null && cacheModel.CompletedInitilization)
                {
                    cacheModel.Remove(sessionId + sContextName, true);
                    cacheModel.Remove(sessionId + "ReportAttributes", true);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(sContextName))
                {
                    m_htContext.Remove(sContextName);
                }
            }
        }
        //Function to Get the Configuration details for the Report Customisation. Get the Report Type
        //as well as the Report Launcher details.
        private ReportCustomisation GetReportConfigurationDetails(VWCustomReportAttributes ReportCustomData)
        {
            // Reads the report type and launcher from the customization items, lower-casing every
            // value. A launcher counts as found when a report_launcher value is default. It also
            // counts as found when launcher name, activity and user interface are all non-empty at
            // the time a launcher component detail item is read. The loop stops once type and
            // launcher are both found, and missing parts queue L0012 to L0016 and throw.
            string custType = string.Empty, custSubType = string.Empty;
            bool bTypeFound = false, bLauncherFound = false;

            if (ReportCustomData.Items.Length == 0)
            {
                m_IMessage.AddMessage("L0012", "Report customisation details not available.", "GetConfigReportLauncherKeyDetails", string.Empty, "5");
                throw new System.Exception("Report customisation details not available.");
            }

            ReportCustomisation ConfigData = new ReportCustomisation();

            for (int i = 0; i < ReportCustomData.Items.Length; i++)
            {
                // Type names match in any case because the read value is lower-cased; unknown
                // types are ignored.
                custType = ReportCustomData.Items[i].CustomizationType.ToString().ToLower();
                switch (custType)
                {
                    case "report_type":
                        ConfigData.ReportType = ReportCustomData.Items[i].Value.ToString().ToLower();
                        bTypeFound = true;
                        break;
                    case "report_launcher":
                        // A later report_launcher item overwrites an earlier one; only the value
                        // default marks the launcher as found by itself.
                        ConfigData.LauncherName = ReportCustomData.Items[i].Value.ToString().ToLower();
                        if(ConfigData.LauncherName == "default")
                            bLauncherFound =true;
                        break;
                    case "customreportlauncher":
                        if (ReportCustomData.Items[i].CustomizationSubType.ToString().ToLower() == "launchercomponentdetails")
                        {
                            custSubType = ReportCustomData.Items[i].Name.ToString().ToLower();
                            if (custSubType == "activityname")
                                ConfigData.LauncherActivityName = ReportCustomData.Items[i].Value.ToString().ToLower();
                            if (custSubType == "userinterface")
                                ConfigData.LauncherUIName = ReportCustomData.Items[i].Value.ToString().ToLower();

                            // This check runs only while reading a launcher component detail item,
                            // so a report_launcher item read after both details does not set the
                            // flag; the checks after the loop then decide.
                            if ((ConfigData.LauncherUIName != string.Empty) && (ConfigData.LauncherActivityName != string.Empty) && (ConfigData.LauncherName != string.Empty))
                                bLauncherFound = true;
                        }
                        break;
                }

                if (bTypeFound && bLauncherFound)
                    break;
            }

            if (!bTypeFound)
            {
                m_IMessage.AddMessage("L0013", "Report customisation detail for Report Type is not available.", "GetConfigReportLauncherKeyDetails", string.Empty, "5");
                throw new System.Exception("Report customisation detail for Report Type is not available.");
            }

            // Without the flag, a launcher is still accepted when none of name, activity and user
            // interface equals the empty string. Each empty one throws its own error, checked in
            // that order.
            if (!bLauncherFound)
            {
                if (ConfigData.LauncherName == string.Empty)
                {
                    m_IMessage.AddMessage("L0014", "Report customisation detail for Report Launcher is not available.", "GetConfigReportLauncherKeyDetails", string.Empty, "5");
                    throw new System.Exception("Report customisation detail for Report Launcher is not available.");
                }
                if (ConfigData.LauncherActivityName == string.Empty)
                {
                    m_IMessage.AddMessage("L0015", "Report customisation detail for Report Launcher activity is not available.", "GetConfigReportLauncherKeyDetails", string.Empty, "5");
                    throw new System.Exception("Report customisation detail for Report Launcher activity is not available.");
                }
                if (ConfigData.LauncherUIName == string.Empty)
                {
                    m_IMessage.AddMessage("L0016", "Report customisation detail for Report Launcher user interface is not available.", "GetConfigReportLauncherKeyDetails", string.Empty, "5");
                    throw new System.Exception("Report customisation detail for Report Launcher user interface is not available.");
                }
            }

            return ConfigData;
        }
        
        #endregion
    }
}
