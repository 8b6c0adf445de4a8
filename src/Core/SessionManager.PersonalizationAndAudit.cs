/*
 * Merges grid layout settings sent by the client into a per-user preferences XML file, finalizes
 * the outgoing response document, forwards activity audit records, writes selected errors to the
 * event log, and keeps a numbered table of favorite and recent activities for the session.
 * Personalization reads the request held in m_XMLRequestDocument, so it has to run before
 * SetResponseDocument, which hands out the response and clears both document fields.
 * AddFavoriteActivityEx fills m_htFavorites under keys taken from m_lFavoriteCount. The getters
 * read entries back by key, and SaveRecentActivity walks keys 1 through Count, copies the recent
 * entries into a grid on a screen object and runs a save task on it. Most failures are reported
 * through m_IMessage and rethrown, while audit and event-log failures only go to a trace listener.
 */
using System;
using System.IO;
using System.Xml;
using Norvano.VW.RT.AsyncResult;
using Norvano.VW.RT.Web.UIMetaData;
using Norvano.VW.RT.Web.Logger;
using System.ComponentModel;
using System.Diagnostics;
using Norvano.VW.RT.Communicator;
using Norvano.VW.RT.IClientCommunicator;
using Norvano.VW.RT.Web.Controls;
using System.Collections.Generic;
using Norvano.VW.RT.Web.TaskCallout;
using Norvano.VW.RT.State;
using System.Web;
using System.Configuration;
using System.Data.SqlClient;
using Norvano.VW.RT.Expression;
using System.Data.Common;
using System.Resources;
using VWMail;

namespace Norvano.VW.RT.Web.Core
{
    /// <summary>
    /// Implements all the function of ISessionManager
    /// </summary>
public partial class SessionManager : ISessionManager, IActionHandler, IScreenObjectLauncher, IContext, IObjectBroker, IDataBroker, IMessage, ISecurity, IAuthorizedActivitiesAndOULists, ITrace, IReportManager, IDisposable
	{
    #region ISessionManager Implementation
	#region private methods
	/// <summary>
	/// Get Personalization request XML and process all request 
	/// </summary>
	/// <param name="sActivityName">string : ActivityName</param>
	/// <param name="sILBOCode">sILBOCode : ILBO code for which Personalization request received</param>
	/// <param name="sTabName">string : For which tab name personalization request received </param>
	/// <param name="sEventName">string : Personalization request Type (tskstdremovepersonalization/ tskstdsavepersonalization)</param>
	private void ProcessPersonalizationRequest(string sActivityName, string sILBOCode, string sTabName, string sEventName)
	{
		try
		{
			Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "ProcessPersonalizationRequest(" + "sActivityName = \"" + sActivityName + "\", " + "sILBOCode = \"" + sILBOCode + "\", " + "sTabName = \"" + sTabName + "\", " + "sEventName = \"" + sEventName + "\")", "SessionManager ");
			XmlNode oRootNode, oPersonalizationNode;
			XmlDocument oPersonalizationDocument = new XmlDocument();
			XmlElement oILBOElement, oTabsElement, oTabElement, oGridControlElement;
			string sPersonalizationFilePath = string.Empty ;
			//Get Whole Request Xml
			oRootNode = m_XMLRequestDocument.SelectSingleNode("trqi/pi");
			string sGridTabName;
			// An empty tab name is stored under "Main", so a request for a screen without tabs and
			// one that names its tab "Main" share the same t element.
			if (sTabName == String.Empty)
			{
				sGridTabName = "Main";
			}
			else
			{
				sGridTabName = sTabName;
			}

			// The screen object is resolved before any file work starts; if that lookup throws,
			// the outer catch reports it and nothing is written.
			GetScreenObject(sActivityName, sILBOCode);
			
			//Try to Load Personalization XML into XML Document. If Fails then Create new Personalization XML document
			try
			{
                // The file location depends on segmentName. A non-empty segment other than
                // "depsecurityrm" gets its own sub-folder; the comparison is done in lower case,
                // so "DepSecurityRM" counts too. Every other case uses the shared preferences
                // folder.
                if (!String.IsNullOrEmpty(segmentName))
                {
                    if (segmentName.ToLower() != "depsecurityrm")
                    {
                        sPersonalizationFilePath = String.Format("../preferences/{0}/", segmentName);
                        sPersonalizationFilePath = HttpContext.Current.Server.MapPath(sPersonalizationFilePath);
                        // The segment folder is created on first use. This means the Load below
                        // can fail only on a missing file, which the catch turns into a new
                        // document, and the later Save has a folder to write into.
                        if (!(Directory.Exists(sPersonalizationFilePath)))
                        {
                            Directory.CreateDirectory(sPersonalizationFilePath);
                        }
                        // The user's file name is appended directly to the mapped folder path,
                        // with no separator added here. For example, login user "u1" gives
                        // "u1_preferences.xml" inside the segment folder.
                        sPersonalizationFilePath = String.Format("{0}{1}_preferences.xml", sPersonalizationFilePath, (string)GetContextValue("SCT_LOGINUSER"));
                    }
                    else
                    {
                        sPersonalizationFilePath = HttpContext.Current.Server.MapPath(String.Format("../preferences/{0}_preferences.xml", (string)GetContextValue("SCT_LOGINUSER")));
                    }
                }
                else
                {
                    // With no segment, as with the "depsecurityrm" segment, the file is "<login
                    // user>_preferences.xml" directly in the shared preferences folder.
                    sPersonalizationFilePath = HttpContext.Current.Server.MapPath(String.Format("../preferences/{0}_preferences.xml", (string)GetContextValue("SCT_LOGINUSER")));
                }
				
				// A failure here falls through to a fresh document only when the file does not
				// exist. An existing file that cannot be read or parsed is reported and left as it
				// is.
				oPersonalizationDocument.Load(sPersonalizationFilePath);
			}
			//Catch: Create new Personalization XML document
			catch (FileNotFoundException)
			{
				// A new file starts as an empty pi root with one ai child. The code below always
				// works from the root's first child, so this ai element has to come first.
				XmlElement oRootElement = oPersonalizationDocument.CreateElement("pi");
				oPersonalizationDocument.AppendChild(oRootElement);
				XmlElement oAppNode = oPersonalizationDocument.CreateElement("ai");
				oPersonalizationDocument.DocumentElement.AppendChild(oAppNode);
			}

			XmlElement oPersonalizationRootElement = oPersonalizationDocument.DocumentElement;
			
			// All data is kept under the root's first child, in the layout
			// a[@n=activity]/ii/i[@n=ILBO]/ti/t[@n=tab]/ci/c[@n=control]. Each missing level is
			// created on the way down.
			oPersonalizationNode = oPersonalizationRootElement.FirstChild;
			oILBOElement = (XmlElement)oPersonalizationNode.SelectSingleNode("a[@n='" + sActivityName + "']");
			if (oILBOElement == null)
			{
				oILBOElement = (XmlElement)oPersonalizationNode.AppendChild(oPersonalizationDocument.CreateElement("a"));
				oILBOElement.SetAttribute("n", sActivityName);
				oILBOElement.AppendChild(oPersonalizationDocument.CreateElement("ii"));
			}
			// FirstChild is taken to be the ii element, which holds when the a element was created
			// just above. An existing file has to keep the same child order.
			oTabsElement = (XmlElement)oILBOElement.FirstChild;
			oTabElement = (XmlElement)oTabsElement.SelectSingleNode("i[@n='" + sILBOCode + "']");
			if (oTabElement == null)
			{
				oTabElement = (XmlElement)oTabsElement.AppendChild(oPersonalizationDocument.CreateElement("i"));
				oTabElement.SetAttribute("n", sILBOCode);
				oTabElement.AppendChild(oPersonalizationDocument.CreateElement("ti"));
			}

			// Any event name other than the two handled here leaves the file untouched. Elements
			// added above for a missing activity or ILBO are then dropped with the in-memory
			// document.
			if (sEventName == "tskstdremovepersonalization")
			{
				//Remove Operation
				oTabsElement.RemoveChild(oTabElement);
				// Removal drops the whole ILBO entry with every tab under it, and the activity
				// entry goes too once its ii holds no ILBO. Because a missing entry was created
				// just above, removing something never stored still rewrites the file. A missing
				// file is then written holding only the empty pi/ai skeleton.
				if (!(oTabsElement.HasChildNodes))
				{
					oPersonalizationNode.RemoveChild(oILBOElement);
				}
				oPersonalizationDocument.Save(sPersonalizationFilePath);
			}
			else if (sEventName == "tskstdsavepersonalization")
			{
				//Save Operation
				oGridControlElement = (XmlElement)oTabElement.FirstChild;

				// From here on, oTabElement no longer holds the ILBO's i element but the t element
				// for the grid tab, found or created under ti.
				oTabElement = (XmlElement)oGridControlElement.SelectSingleNode("t[@n='" + sGridTabName + "']");
				if (oTabElement == null)
				{
					oTabElement = (XmlElement)oGridControlElement.AppendChild(oPersonalizationDocument.CreateElement("t"));
					oTabElement.SetAttribute("n", sGridTabName);
					oTabElement.AppendChild(oPersonalizationDocument.CreateElement("ci"));
				}

				XmlElement oControlInstancesElement = (XmlElement)oTabElement.SelectSingleNode("ci");
				// When the request carries no personalization data, the method returns before
				// saving. The elements created above then exist only in memory and the file stays
				// as it was.
				if (oRootNode == null)
				{
					return;
				}
				{
					XmlElement oControlInstanceElement, oViewsElement, oViewElement, oChildNode, oNewChildNode;
					XmlElement oControlInstanceElementNew;
					//Get Each Grid Control xml
					oControlInstanceElement = (XmlElement)oRootNode.FirstChild.FirstChild;
					while (oControlInstanceElement != null)
					{
						oControlInstanceElementNew = (XmlElement)oControlInstancesElement.SelectSingleNode("c[@n='" + oControlInstanceElement.GetAttribute("n") + "']");
						if (oControlInstanceElementNew == null)
						{
							// A control seen for the first time gets a c element with an empty vws
							// container.
							oControlInstanceElementNew = (XmlElement)oControlInstancesElement.AppendChild(oPersonalizationDocument.CreateElement("c"));
							oViewsElement = (XmlElement)oControlInstanceElementNew.AppendChild(oPersonalizationDocument.CreateElement("vws"));
						}
						// n and ct are rewritten on every save, so the stored control type always
						// matches the latest request.
						oControlInstanceElementNew.SetAttribute("n", oControlInstanceElement.GetAttribute("n"));
						oControlInstanceElementNew.SetAttribute("ct", oControlInstanceElement.GetAttribute("ct"));

                        // Added since Category selection text will not get updated for Global preferences from Client Portal with current settings 
                        string sCategory = oControlInstanceElement.GetAttribute("fc");
                        // fc is copied only when the request carries a non-empty value. An empty
                        // fc keeps whatever category was stored before.
                        if (!String.IsNullOrEmpty(sCategory)) { oControlInstanceElementNew.SetAttribute("fc", sCategory); }
                        oChildNode = (XmlElement)oControlInstanceElement.SelectSingleNode("vws");
						if (oChildNode != null)
						{
							//Merge Each view setting
							oNewChildNode = (XmlElement)oChildNode.FirstChild;
							while (oNewChildNode != null)
							{
								XmlAttributeCollection colAttributes = oNewChildNode.Attributes;
								string sViewName = oNewChildNode.GetAttribute("n");
								// The vws container is looked up again for each view because a
								// stored c element may lack it; in that case it is created on
								// demand.
								oViewsElement = (XmlElement)oControlInstanceElementNew.SelectSingleNode("vws");
								if (oViewsElement == null)
								{
									 oViewsElement = (XmlElement)oControlInstanceElementNew.AppendChild(oPersonalizationDocument.CreateElement("vws"));
								}
								oViewElement = (XmlElement)oViewsElement.SelectSingleNode("vw[@n='" + sViewName + "']");
								if (oViewElement == null)
								{
									// A new view copies every non-empty attribute of the incoming
									// vw as it is, including wi, so the first width stored is an
									// absolute value.
									oViewElement = (XmlElement)oViewsElement.AppendChild(oPersonalizationDocument.CreateElement("vw"));
									foreach(XmlAttribute oAttr in colAttributes)
									{
										if (oAttr.Value != String.Empty)
										{
											oViewElement.SetAttribute(oAttr.Name, oAttr.Value);
										}
									}
								}
								else
								{
									// For a view already stored, wi is treated as a change and
									// added to the stored width. Every other non-empty attribute
									// simply overwrites the stored one.
									foreach(XmlAttribute oAttr in colAttributes)
									{
										if (oAttr.Name.ToLower() == "wi")
										{
											if (oAttr.Value != String.Empty)
											{
												if ((oViewElement.GetAttribute("wi") != null) && (oViewElement.GetAttribute("wi") != String.Empty))
												{
													// Example: stored wi "120" and incoming "-20" give
													// "100". Both values go through Convert.ToInt64, so
													// a non-numeric value raises an exception that
													// reaches the outer catch, and the file is not
													// saved. When the stored wi is empty, the incoming
													// wi is not written at all.
													oViewElement.SetAttribute("wi", (Convert.ToString(Convert.ToInt64(oViewElement.GetAttribute("wi")) + Convert.ToInt64(oAttr.Value))));
												}
											}
										}
										else
										{
											if (oAttr.Value != String.Empty)
											{
												oViewElement.SetAttribute(oAttr.Name, oAttr.Value);
											}
										}
									}
								}
								oNewChildNode = (XmlElement)oNewChildNode.NextSibling;
							}
							
							
						}
						// Column order is not merged. Any stored vseq is removed and rebuilt from
						// the request, so the request's order replaces the old one completely.
						oChildNode = ((XmlElement)(oControlInstanceElement.SelectSingleNode("vseq")));
						if (oChildNode != null)
						{
							//Merge Columns Orders
							oNewChildNode = (XmlElement)oControlInstanceElementNew.SelectSingleNode("vseq");
							if (oNewChildNode != null)
							{
								oControlInstanceElementNew.RemoveChild(oNewChildNode);
							}
							oNewChildNode = (XmlElement)oControlInstanceElementNew.AppendChild(oPersonalizationDocument.CreateElement("vseq"));
							oViewElement = (XmlElement)oChildNode.FirstChild;
							while (oViewElement != null)
							{
								// Each incoming child becomes an n element holding only its text.
								// The incoming element names and attributes are not kept.
								XmlElement orNewElement = (XmlElement)oNewChildNode.AppendChild(oPersonalizationDocument.CreateElement("n"));
								orNewElement.InnerText = oViewElement.InnerText;
								oViewElement = (XmlElement)oViewElement.NextSibling;
							}
						}
						// Row height hi under rh follows the same delta rule as wi, with one
						// difference: when the stored element has no hi, the incoming value is
						// written as it is instead of being skipped.
						oChildNode = (XmlElement)oControlInstanceElement.SelectSingleNode("rh");
						if (oChildNode != null)
						{
							oNewChildNode  = (XmlElement)oControlInstanceElementNew.SelectSingleNode("rh");
							if (oNewChildNode == null)
							{
								oNewChildNode = (XmlElement)oControlInstanceElementNew.AppendChild(oPersonalizationDocument.CreateElement("rh"));
								if (oChildNode.GetAttribute("hi") != String.Empty)
								{
									oNewChildNode.SetAttribute("hi", oChildNode.GetAttribute("hi"));
								}
							}
							else
							{
								if (oChildNode.GetAttribute("hi") != null)
								{
									if (oChildNode.GetAttribute("hi") != String.Empty)
									{
										if ((oNewChildNode.GetAttribute("hi") != null) && (oNewChildNode.GetAttribute("hi") != String.Empty))
										{
											// Example: stored hi "20" and incoming "5" give "25".
											// An empty incoming hi leaves the stored value
											// unchanged.
											oNewChildNode.SetAttribute("hi", (Convert.ToString(Convert.ToInt64(oNewChildNode.GetAttribute("hi")) + Convert.ToInt64(oChildNode.GetAttribute("hi")))));
										}
										else
										{
											oNewChildNode.SetAttribute("hi", oChildNode.GetAttribute("hi"));
										}
									}
								}
							}
						}
						// The rd element is merged exactly like rh above, with its hi attribute
						// summed into the stored value.
						oChildNode = (XmlElement)oControlInstanceElement.SelectSingleNode("rd");
						if (oChildNode != null)
						{
							oNewChildNode = (XmlElement)oControlInstanceElementNew.SelectSingleNode("rd");
							if (oNewChildNode == null)
							{
								oNewChildNode = (XmlElement)oControlInstanceElementNew.AppendChild(oPersonalizationDocument.CreateElement("rd"));
								if (oChildNode.GetAttribute("hi") != String.Empty)
								{
									oNewChildNode.SetAttribute("hi", oChildNode.GetAttribute("hi"));
								}
							}
							else
							{
								if (oChildNode.GetAttribute("hi") != null)
								{
									if (oChildNode.GetAttribute("hi") != String.Empty)
									{
										if ((oNewChildNode.GetAttribute("hi") != null) && (oNewChildNode.GetAttribute("hi") != String.Empty))
										{
											oNewChildNode.SetAttribute("hi", (Convert.ToString(Convert.ToInt64(oNewChildNode.GetAttribute("hi")) + Convert.ToInt64(oChildNode.GetAttribute("hi")))));
										}
										else
										{
											oNewChildNode.SetAttribute("hi", oChildNode.GetAttribute("hi"));
										}
									}
								}
							}
						}
						// Moves to the next incoming control; the loop ends when there is no
						// further sibling.
						oControlInstanceElement = (XmlElement)oControlInstanceElement.NextSibling;
					}
				}
				// The file is written once, after every control has been merged, so a failure
				// partway through leaves the stored file as it was.
				oPersonalizationDocument.Save(sPersonalizationFilePath);
			}
		}
		catch (Exception ex)
		{
			// Three messages record the failure together with the call's arguments. The exception
			// is then rethrown with the original as its inner exception, so the caller still sees
			// the error.
			m_IMessage.AddMessage("SM-PGCR-0001", "Exception", "SessionManager : " + "ProcessPersonalizationRequest(" + "sActivityName = \"" + sActivityName + "\", " + "sILBOCode = \"" + sILBOCode + "\", " + "sTabName = \"" + sTabName + "\", " + "sEventName = \"" + sEventName + "\")", "Callup Support Engineer", "Error");
			m_IMessage.AddMessage("SM-PGCR-0002", ex.Message, "SessionManager : " + "ProcessPersonalizationRequest(" + "sActivityName = \"" + sActivityName + "\", " + "sILBOCode = \"" + sILBOCode + "\", " + "sTabName = \"" + sTabName + "\", " + "sEventName = \"" + sEventName + "\")", "Callup Support Engineer", "Error");
			m_IMessage.AddMessage("SM-PGCR-0003", "ProcessGridControlRequest() failed", "SessionManager : " + "ProcessPersonalizationRequest(" + "sActivityName = \"" + sActivityName + "\", " + "sILBOCode = \"" + sILBOCode + "\", " + "sTabName = \"" + sTabName + "\", " + "sEventName = \"" + sEventName + "\")", "Callup Support Engineer", "Error");
			throw new Exception(ex.Message, ex);
		}
	}

	/// <summary>
	/// Sets root attributes and frees memeberships occupied.
	/// </summary>
	/// <returns>Response Document</returns>
	private XmlDocument SetResponseDocument()
	{
		try
		{
			Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "SetResponseDocument()", "SessionManager ");

			
			// Pending messages are rendered into the response first. Then the session time-out is
			// set as "sto" on the first child of the root element.
			RenderMessageXML(m_XMLResponseDocument.DocumentElement);
			((XmlElement) m_XMLResponseDocument.DocumentElement.FirstChild).SetAttribute("sto", m_sSessionTimeOut);

			// The response is handed out and both document fields are cleared, so neither document
			// is kept after this point. Any code that reads m_XMLRequestDocument has to run before
			// this.
			XmlDocument oRet = m_XMLResponseDocument;
			m_XMLResponseDocument  = null;
			m_XMLRequestDocument  = null ;
			return oRet;
		}
		catch (Exception ex)
		{
			m_IMessage.AddMessage("SM-SRD-0001", "Exception", "SessionManager : " + "SetResponseDocument()", "Callup Support Engineer", "Error");
			m_IMessage.AddMessage("SM-SRD-0002", ex.Message, "SessionManager : " + "SetResponseDocument()", "Callup Support Engineer", "Error");
			m_IMessage.AddMessage("SM-SRD-0003", "SetResponseDocument() failed", "SessionManager : " + "SetResponseDocument()", "Callup Support Engineer", "Error");
			// On failure the messages are recorded and null is returned instead of throwing. The
			// document fields are cleared only on the success path, so they stay set in this case.
			return null;
		}
	}
    #endregion
    #endregion

    #region Audit Call from Web
	/// <summary>
	/// Sends one audit record for an activity event through a new service executor used as its
	/// security broker. Nothing is thrown to the caller: failures of the audit call, and of
	/// creating or casting the executor, are written to a default trace listener and dropped.
	/// </summary>
	private void AuditActivitySession_Call(string sActivityName, string sEventName, DateTime dtStartTime, DateTime dtEndTime , string sTskStatus)
	{
	    try
		{
            IServiceExecutor oServiceExecutor = new ServiceExecutor();
            ISecurityBroker oSecurityBroker = (ISecurityBroker) oServiceExecutor;
            try
			{
				oSecurityBroker.AuditActivitySession(sActivityName, sEventName, dtStartTime, dtEndTime , sTskStatus);
			}
            catch ( Exception ex)
            {
                // A listener is created for each failure and disposed right after its single
                // write.
                DefaultTraceListener oDefaultTraceListener = new DefaultTraceListener();
				oDefaultTraceListener.WriteLine("ILRT - Error :: - AuditActivityFailed ::" + ex.Message);
                oDefaultTraceListener.Dispose();
            }
			finally
			{
				// Both references are released in finally, whether or not the audit call
				// succeeded.
				oSecurityBroker = null;
				oServiceExecutor = null;
			}

		}
		catch (Exception ex)
		{
            DefaultTraceListener oDefaultTraceListener = new DefaultTraceListener();
			oDefaultTraceListener.WriteLine("ILRT - Error :: - AuditActivityFailed ::" + ex.Message);
            oDefaultTraceListener.Dispose();
			
		}
	}
    
    
	#endregion
    #region WriteErrorIntoLog

    /// <summary>
    /// Writes an error message to the Windows event log, but only when nCount is -999 and the
    /// "EventLog" application setting is 2 or 3. Any exception, such as one from a non-numeric
    /// setting, is written to a default trace listener instead of being raised.
    /// </summary>
    private void WriteErrorIntoLog(int nCount, string sErrorMessage )
    {
        try
        {
            if ( nCount == -999 )
            {

                // When the setting is missing or empty, the level stays 4 and the method returns
                // without writing. Values other than 2, 3 and 4 also write nothing.
                int nEventLogEntry = 4;
                if ( ConfigurationManager.AppSettings["EventLog"] != null && ConfigurationManager.AppSettings["EventLog"] != "" )
                    nEventLogEntry  = Convert.ToInt32( System.Configuration.ConfigurationManager.AppSettings["EventLog"] ) ;

                else   
                    Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "Event log Entry Not found in the Web.Config", "SessionManager ");
                if (nEventLogEntry == 4)
                {
                    return;
                }
                if ((nEventLogEntry == 2) || (nEventLogEntry == 3))
                {
                    // Entries are written as errors under the fixed source name passed in this
                    // call.
                    EventLog.WriteEntry("VirtualWorks", sErrorMessage, System.Diagnostics.EventLogEntryType.Error);
                }
            }
        }
        catch ( Exception ex )
        {
            DefaultTraceListener oDefaultTraceListener = new DefaultTraceListener();
            oDefaultTraceListener.WriteLine(System.Environment.NewLine + "SM-WEIL-0002 :: -  \"SessionManager : WriteErrorIntoLog(" + "nCount = " + nCount + ", " + "sErrorMessage = \"" + sErrorMessage + "\") Error :- " + ex.Message);
            oDefaultTraceListener.Dispose();
        }
    }

    #region Favorites and RecentActivities

    /// <summary>
    /// Adds one entry to the session's favorites table. The counter is raised before the entry is
    /// stored, so with a counter starting at 0 the first entry gets key 1, the second key 2, and so
    /// on. An entry already stored under that key is replaced, and if a later step fails the key
    /// has still been used.
    /// </summary>
    public void AddFavoriteActivityEx(string sComponentName, string sComponentDesc, string sActivityname, string sActivityDesc, string sStartILBOCode, int extendedActivityType, string sIsRecentActivity, string sOUID, string sRoleName, string sLangId)
    {
        try
        {
            Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "AddFavoriteActivityEx(" + "sComponentName = \"" + sComponentName + "\", " + "sComponentDesc = \"" + sComponentDesc + "\", " + "sActivityname = \"" + sActivityname + "\", " + "sActivityDesc = \"" + sActivityDesc + "\", " + "sStartILBOCode = \"" + sStartILBOCode + "\", " + "extendedActivityType = " + extendedActivityType + "\", " + "sIsRecentActivity = \"" + sIsRecentActivity + "\", " + "sOUID = \"" + sOUID + "\", " + "sRoleName =\"" + sRoleName + "\", " + "sLangId =\"" + sLangId + "\")", "SessionManager ");

            m_lFavoriteCount++;
            m_htFavorites[m_lFavoriteCount] = new CFavoriteActivityInfo();
            CFavoriteActivityInfo oFavoriteActivity = (CFavoriteActivityInfo)m_htFavorites[m_lFavoriteCount];
            oFavoriteActivity.m_sActivityName = sActivityname;
            oFavoriteActivity.m_sActivityDesc = sActivityDesc;
            oFavoriteActivity.ExtendedActivityType = extendedActivityType;
            oFavoriteActivity.m_sComponentName = sComponentName;
            oFavoriteActivity.m_sComponentDesc = sComponentDesc;
            oFavoriteActivity.m_sStartILBOCode = sStartILBOCode;
            oFavoriteActivity.m_bstOuId = sOUID;
            oFavoriteActivity.m_bstRole = sRoleName;
            oFavoriteActivity.m_IsRecentActivity = sIsRecentActivity;
            oFavoriteActivity.m_LangId = sLangId;
        }
        catch (Exception ex)
        {
            m_IMessage.AddMessage("SM-AFAEx-0001", "Exception", "SessionManager : " + "AddFavoriteActivityEx(" + "sComponentName = \"" + sComponentName + "\", " + "sComponentDesc = \"" + sComponentDesc + "\", " + "sActivityname = \"" + sActivityname + "\", " + "sActivityDesc = \"" + sActivityDesc + "\", " + "sStartILBOCode = \"" + sStartILBOCode + "\", " + "extendedActivityType = " + extendedActivityType + "\", " + "sIsRecentActivity = \"" + sIsRecentActivity + "\", " + "sOUID = \"" + sOUID + "\", " + "sRoleName =\"" + sRoleName + "\", " + "sLangId =\"" + sLangId + ")", "Callup RVW Support Engineer", "Error");
            m_IMessage.AddMessage("SM-AFAEx-0002", ex.Message, "SessionManager : " + "AddFavoriteActivityEx(" + "sComponentName = \"" + sComponentName + "\", " + "sComponentDesc = \"" + sComponentDesc + "\", " + "sActivityname = \"" + sActivityname + "\", " + "sActivityDesc = \"" + sActivityDesc + "\", " + "sStartILBOCode = \"" + sStartILBOCode + "\", " + "extendedActivityType = " + extendedActivityType + "\", " + "sIsRecentActivity = \"" + sIsRecentActivity + "\", " + "sOUID = \"" + sOUID + "\", " + "sRoleName =\"" + sRoleName + "\", " + "sLangId =\"" + sLangId + ")", "Callup RVW Support Engineer", "Error");
            m_IMessage.AddMessage("SM-AFAEx-0003", "Unexpected Error", "SessionManager : " + "AddFavoriteActivityEx(" + "sComponentName = \"" + sComponentName + "\", " + "sComponentDesc = \"" + sComponentDesc + "\", " + "sActivityname = \"" + sActivityname + "\", " + "sActivityDesc = \"" + sActivityDesc + "\", " + "sStartILBOCode = \"" + sStartILBOCode + "\", " + "extendedActivityType = " + extendedActivityType + "\", " + "sIsRecentActivity = \"" + sIsRecentActivity + "\", " + "sOUID = \"" + sOUID + "\", " + "sRoleName =\"" + sRoleName + "\", " + "sLangId =\"" + sLangId + ")", "Callup RVW Support Engineer", "Error");
            m_IMessage.AddMessage("SM-AFAEx-0004", "Failed to add a Recent Activity to List", "SessionManager : " + "AddFavoriteActivityEx(" + "sComponentName = \"" + sComponentName + "\", " + "sComponentDesc = \"" + sComponentDesc + "\", " + "sActivityname = \"" + sActivityname + "\", " + "sActivityDesc = \"" + sActivityDesc + "\", " + "sStartILBOCode = \"" + sStartILBOCode + "\", " + "extendedActivityType = " + extendedActivityType + "\", " + "sIsRecentActivity = \"" + sIsRecentActivity + "\", " + "sOUID = \"" + sOUID + "\", " + "sRoleName =\"" + sRoleName + "\", " + "sLangId =\"" + sLangId + ")", "Callup RVW Support Engineer", "Error");
            // Four messages with all the arguments are recorded, then the exception is rethrown
            // with the original as its inner exception.
            throw new Exception(ex.Message, ex);
        }
    }

    /// <summary>
    /// Reads back every field of the favorite stored under lFavoriteIndex. An index with no entry
    /// ends in an exception, which is reported through four messages and rethrown.
    /// TryGetFavoriteActivityEx below handles that case without throwing.
    /// </summary>
    public void GetFavoriteActivityEx(long lFavoriteIndex, out string sComponentName, out string sComponentDesc, out string sActivityName, out string sActivityDesc, out string sStartILBOCode, out int extendedActivityType, out string sIsRecentActivity, out string sOUID, out string sRoleName, out string sLangId)
    {
        try
        {
            Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetFavoriteActivity(" + "lFavoriteIndex = " + lFavoriteIndex + ")", "SessionManager ");

            CFavoriteActivityInfo oFavoriteActivity = (CFavoriteActivityInfo)m_htFavorites[lFavoriteIndex];
            sComponentName = oFavoriteActivity.m_sComponentName;
            sComponentDesc = oFavoriteActivity.m_sComponentDesc;
            sActivityName = oFavoriteActivity.m_sActivityName;
            sActivityDesc = oFavoriteActivity.m_sActivityDesc;
            sStartILBOCode = oFavoriteActivity.m_sStartILBOCode;
            extendedActivityType = oFavoriteActivity.ExtendedActivityType;
            sIsRecentActivity = oFavoriteActivity.m_IsRecentActivity;
            sOUID = oFavoriteActivity.m_bstOuId;
            sRoleName = oFavoriteActivity.m_bstRole;
            sLangId = oFavoriteActivity.m_LangId;
        }
        catch (Exception ex)
        {
            m_IMessage.AddMessage("SM-GFA-0001", "Exception", "SessionManager : " + "GetFavoriteActivity(" + "lFavoriteIndex = " + lFavoriteIndex + ")", "Callup RVW Support Engineer", "Error");
            m_IMessage.AddMessage("SM-GFA-0002", ex.Message, "SessionManager : " + "GetFavoriteActivity(" + "lFavoriteIndex = " + lFavoriteIndex + ")", "Callup RVW Support Engineer", "Error");
            m_IMessage.AddMessage("SM-GFA-0003", "Unexpected Error", "SessionManager : " + "GetFavoriteActivity(" + "lFavoriteIndex = " + lFavoriteIndex + ")", "Callup RVW Support Engineer", "Error");
            m_IMessage.AddMessage("SM-GFA-0004", "Failed to get details of Favorite activity instance", "SessionManager : " + "GetFavoriteActivity(" + "lFavoriteIndex = " + lFavoriteIndex + ")", "Callup RVW Support Engineer", "Error");
            throw new Exception(ex.Message, ex);
        }
    }
    /// <summary>
    /// Performs the same lookup as GetFavoriteActivityEx, but a missing entry returns false with
    /// every string out parameter empty and the type set to 0. The four messages are still
    /// recorded, so they appear in the message list even though nothing is thrown.
    /// </summary>
    public bool TryGetFavoriteActivityEx(long lFavoriteIndex, out string sComponentName, out string sComponentDesc, out string sActivityName, out string sActivityDesc, out string sStartILBOCode, out int extendedActivityType, out string sIsRecentActivity, out string sOUID, out string sRoleName, out string sLangId)
    {
        Trace.WriteLineIf(m_ILTraceSwitch.TraceInfo, "GetFavoriteActivity(" + "lFavoriteIndex = " + lFavoriteIndex + ")", "SessionManager ");
        CFavoriteActivityInfo oFavoriteActivity = (CFavoriteActivityInfo)m_htFavorites[lFavoriteIndex];
        if (oFavoriteActivity == null)
        {
            m_IMessage.AddMessage("SM-GFA-0001", "Exception", "SessionManager : " + "GetFavoriteActivity(" + "lFavoriteIndex = " + lFavoriteIndex + ")", "Callup RVW Support Engineer", "Error");
            m_IMessage.AddMessage("SM-GFA-0002", "Activity Information not Found", "SessionManager : " + "GetFavoriteActivity(" + "lFavoriteIndex = " + lFavoriteIndex + ")", "Callup RVW Support Engineer", "Error");
            m_IMessage.AddMessage("SM-GFA-0003", "Unexpected Error", "SessionManager : " + "GetFavoriteActivity(" + "lFavoriteIndex = " + lFavoriteIndex + ")", "Callup RVW Support Engineer", "Error");
            m_IMessage.AddMessage("SM-GFA-0004", "Failed to get details of Favorite activity instance", "SessionManager : " + "GetFavoriteActivity(" + "lFavoriteIndex = " + lFavoriteIndex + ")", "Callup RVW Support Engineer", "Error");
            sComponentName = string.Empty;
            sComponentDesc = string.Empty;
            sActivityName = string.Empty;
            sActivityDesc = string.Empty;
            sStartILBOCode = string.Empty;
            extendedActivityType = 0;
            sIsRecentActivity = string.Empty;
            sOUID = string.Empty;
            sRoleName = string.Empty;
            sLangId = string.Empty;
            return false;

        }
        sComponentName = oFavoriteActivity.m_sComponentName;
        sComponentDesc = oFavoriteActivity.m_sComponentDesc;
        sActivityName = oFavoriteActivity.m_sActivityName;
        sActivityDesc = oFavoriteActivity.m_sActivityDesc;
        sStartILBOCode = oFavoriteActivity.m_sStartILBOCode;
        extendedActivityType = oFavoriteActivity.ExtendedActivityType;
        sIsRecentActivity = oFavoriteActivity.m_IsRecentActivity;
        sOUID = oFavoriteActivity.m_bstOuId;
        sRoleName = oFavoriteActivity.m_bstRole;
        sLangId = oFavoriteActivity.m_LangId;
        return true;

    }
    /// <summary>
    /// Saves any number of recent Activities passed as FavoriteActivity array
    /// in the User Interface Database call secmainsnsave21.tr
    /// </summary>
    private bool SaveRecentActivity(string bsActivityName, string bsILBOName, string bsLaunchOu)
    {
        bool bStatus;
        string sError;
        IControl oControl;
        IILBO oILBO;
        // Activity ids for the saved rows start at 13 and rise by one for each recent entry; row
        // indices start at 1.
        long lActId = 13;
        long lRowIndex = 1;
        string appServer = null;
        // The ServerType setting chooses both the grid control and the save task. "CENTRALSQL"
        // uses MLGrid2 with secmainsnsave21tr; any other value, or a missing setting, uses
        // hiddentable with hiddentask.
        appServer = System.Configuration.ConfigurationManager.AppSettings["ServerType"];

        try
        {
            string sLoginUser = (string)GetContextValue("SCT_LOGINUSER");
            string sRecentActCount = (string)GetContextValue("SCT_RECENTACTCOUNT");
            oILBO = GetScreenObject(bsActivityName, bsILBOName);
            if (appServer == "CENTRALSQL")
                oControl = oILBO.GetControl("MLGrid2");
            else
                oControl = oILBO.GetControl("hiddentable");
            // Keys are read from 1 through Count, which matches the keys given by
            // AddFavoriteActivityEx when its counter started at 0. Example: entries 1 to 3 with
            // entries 1 and 3 marked "yes" fill rows 1 and 2, with activity ids 13 and 14.
            for (long i = 1; i <= m_htFavorites.Count; i++)
            {
                // The marker is compared after upper-casing and trimming, so " yes " matches. A
                // null marker raises an exception, which the catch turns into a false result.
                if (((CFavoriteActivityInfo)m_htFavorites[i]).m_IsRecentActivity.ToUpper().Trim() == "YES")
                {
                    // Column 1 gets the same SCT_RECENTACTCOUNT value on every row. Columns 2 to 7
                    // carry language, OU, role, activity id, login user and activity name.
                    oControl.SetControlValue("1", sRecentActCount, lRowIndex);
                    oControl.SetControlValue("2", ((CFavoriteActivityInfo)m_htFavorites[i]).m_LangId, lRowIndex);
                    oControl.SetControlValue("3", ((CFavoriteActivityInfo)m_htFavorites[i]).m_bstOuId, lRowIndex);
                    oControl.SetControlValue("4", ((CFavoriteActivityInfo)m_htFavorites[i]).m_bstRole, lRowIndex);
                    oControl.SetControlValue("5", lActId.ToString(), lRowIndex);
                    oControl.SetControlValue("6", sLoginUser, lRowIndex);
                    oControl.SetControlValue("7", ((CFavoriteActivityInfo)m_htFavorites[i]).m_sActivityName, lRowIndex);


                    lActId++;
                    lRowIndex++;

                }
            }
            // The launching OU is set on the screen object before the task runs, so the save task
            // can read it.
            oILBO.SetContextValue("ICT_LAUNCHINGOU", bsLaunchOu);
            //Call Save task for persisting control to UI database
            if (appServer == "CENTRALSQL")
                bStatus = oILBO.PerformTask("", "secmainsnsave21tr", "", out sError);
            else
                bStatus = oILBO.PerformTask("", "hiddentask", "", out sError);

        }
        catch (Exception ex)
        {
            // Failures make the method return false and are only traced, never rethrown.
            bStatus = false;
            DefaultTraceListener oDefaultTraceListener = new DefaultTraceListener();
            oDefaultTraceListener.WriteLine("\nSessionManager::SaveRecentActivity:- Exception while saving Recent Activities into the database \nError Message :- " + ex.Message);
            oDefaultTraceListener.Dispose();
        }
        // The screen object is disposed after both the success and the failure path. The text this
        // call returns replaces sError but is not part of the result.
        sError = DisposeScreenObject(bsActivityName, bsILBOName);

        // The result is the status from PerformTask, or false after an exception.
        return bStatus;
    }
    #endregion
    #endregion
    }
}
