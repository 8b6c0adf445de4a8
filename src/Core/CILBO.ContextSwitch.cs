/*
 * Part of CILBO that handles the context switch between OU and role, applies user screen defaults,
 * releases the screen's controls and builds the relative state path. ContextSwitchRoleChange fills
 * the OU list with the OUs that match the role chosen in the role control, then renders that list.
 * ApplyContextSwitch later reads the chosen OU and role, checks them with the security broker, and
 * only then stores them as launching context values. The context-switch and defaults methods trace
 * their step, log failures under their own error code and rethrow the original exception.
 */
#region Using Directives
using System;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Web;
using System.Net.Mail;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Configuration;
using System.Web.Caching;
using Norvano.VW.RT.Web.Utility;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.Controls.Data.Pivot;
using Norvano.VW.RT.IClientCommunicator;

#endregion

namespace Norvano.VW.RT.Web.Core
{
    public partial class CILBO : IAsyncILBO, IILBOControls, IILBO, IContext
    {
        #region Private Methods 1
        private void ContextSwitchRoleChange(XmlNode nodeScreenInfo)
        {
            string stepInfo = string.Empty;

            try
            {
                stepInfo = "ContextSwitchRoleChange()";

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, stepInfo);

                // Without context switch data, the OU list is left as it was and nothing is
                // rendered.
                if (uiCtxtSwData != null)
                {
                    // The hidden role control holds the role code that OU rows are matched
                    // against.
                    string wfRole = _ctxtswrole.GetControlValue("hctxtswrole"); 

                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "OU Loop Binding");

                    int ouCount = uiCtxtSwData.MTAGetRecordCount("rvw-ou");
                    string ouInstId = string.Empty;
                    string ouInsText = string.Empty;
                    string roleName = string.Empty;

                    // The OU list is rebuilt from scratch on each role change.
                    _ctxtswouinstance.Clear();
                    List<string> buffer = new List<string>();
                    // Rows are 1-based. The record pointer is set before the field reads because
                    // the reads come from the current row.
                    for (int rowNo = 1; rowNo <= ouCount; rowNo++)
                    {
                        uiCtxtSwData.MTASetRecordPtr("rvw-ou", rowNo);
                        ouInstId = uiCtxtSwData.MTAGetFieldValue("rvw-ouinstid");
                        ouInsText = uiCtxtSwData.MTAGetFieldValue("rvw-ouinstname");
                        roleName = uiCtxtSwData.MTAGetFieldValue("rvw-rolename");
                        // Role names match ignoring case, by comparing their lower-invariant forms
                        // ordinally.
                        if (string.CompareOrdinal(roleName.ToLowerInvariant(), wfRole.ToLowerInvariant()) == 0)
                        {
                            // An OU ID that appears under the role more than once is listed only
                            // once, at the row number of its first match. The hidden list gets the
                            // ID and the visible list gets the OU name.
                            if (!buffer.Contains(ouInstId))
                            {
                                buffer.Add(ouInstId);

                                _ctxtswouinstance.AddListItem("hctxtswouinstance", rowNo, ouInstId);
                                _ctxtswouinstance.AddListItem("ctxtswouinstance", rowNo, ouInsText);
                            }
                        }
                    }
                    buffer.Clear();
                    buffer = null;

                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Rendering Context Switch Role Change Data to Client.");

                    XmlDocument doc = nodeScreenInfo.OwnerDocument;
                    XmlElement elemInfo = GetControlInfoElement(doc, nodeScreenInfo);
                    // The whole OU list is sent, not just the changes.
                    _ctxtswouinstance.RenderAsXML(RenderType.renderComplete, elemInfo);
               }
            }
            catch (Exception e)
            {
                LogTraceException(stepInfo, "CILBO-PST-11", e);
                // throw; keeps the original stack trace after logging.
                throw;
            }
        }

        private void ApplyContextSwitch()
        {
            string stepInfo = string.Empty;

            try
            {
                stepInfo = "ApplyContextSwitch()";

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, stepInfo);

                // The login language is read from the session-wide context object, not from this
                // screen's context.
                ISessionManager objSessionManager = (ISessionManager)HttpContext.Current.Session["SessionManager"];
                IContext objContext = objSessionManager.GetContextObject();

                //Assuming the Login data would be available 
                String loginLangId = objContext.GetContextValue("SCT_LOGINLANGID") as string;

                // The hidden controls carry the codes and the visible ones carry the display
                // names.
                string sws_ouinstid = _ctxtswouinstance.GetControlValue("hctxtswouinstance");
                string wfOuName = _ctxtswouinstance.GetControlValue("ctxtswouinstance");
                string wfRole = _ctxtswrole.GetControlValue("hctxtswrole");
                string wfRoleName = _ctxtswrole.GetControlValue("ctxtswrole");

                ISecurityBroker objSecBroker = new ServiceExecutor();
                // The security check runs before any context value is written; if it throws or
                // refuses, the launching OU and role keep their previous values.
                if (!objSecBroker.AssertUserRoleOUActIlbo(LoginUser, wfRole, sws_ouinstid, loginLangId, _activityName, _ilboCode))
                {
                    // On refusal, the error is set and the method returns without throwing.
                    SetErrorMessage("CILBO-ACS-12", string.Format("Role \"{0}\" in OU \"{1}\" may not use this screen.", wfRole, sws_ouinstid), 5);
                    return;
                }

                // All four values are written together, so the OU and role codes stay in step with
                // their names.
                SetContextValue("ICT_LAUNCHINGOU", sws_ouinstid);
                SetContextValue("ICT_LAUNCHINGOUName", wfOuName);
                SetContextValue("ICT_LAUNCHINGROLE", wfRole);
                SetContextValue("ICT_LAUNCHINGROLEDesc", wfRoleName);
            }
            catch (Exception e)
            {
                LogTraceException(stepInfo, "CILBO-ACS-11", e);
                throw;
            }
        }
        #endregion Private Methods

        #region Private Methods 2
        private void ApplyUserDefaults(string templateID, XmlNode nodeScreenInfo)
        {
            string stepInfo = string.Empty;

            try
            {
                stepInfo = string.Format("ApplyUserDefaults(templateID={0}, XmlNode nodeScreenInfo)", templateID);

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, stepInfo);

                // The template is looked up by ID among the screen-default templates in the user's
                // personalization file.
                XElement xeTemplateData = GetTemplateData(GetUserPersonalizationFilePath(), templateID, TemplateType.ScreenDefaults);

                if (xeTemplateData != null)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Applying User Personalization..");

                    // Values are applied as user-set properties.
                    ApplyTemplateContent(xeTemplateData, PropertySetter.User, GetUserPersonalizationFilePath());
                }
                else
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "No User Personalization Template available for the Id : " + templateID);
                }
            }
            catch (Exception e)
            {
                LogTraceException(stepInfo, "CILBO-AUD-11", e);
                throw;
            }
        }
        #endregion Private Methods

        /// <summary>
        /// Disposes all the controls inside this object
        /// </summary>
        protected internal void Dispose()
        {
            try
            {
                // Entries in _iEDKControls are dropped, not disposed. Layout and tab controls are
                // disposed before their dictionaries are cleared, and those dictionaries stay
                // allocated.
                if (_iEDKControls != null)
                {
                    _iEDKControls.Clear();
                    _iEDKControls = null;
                }

                if (_iEDKLayoutControls != null)
                {
                    foreach (ILayoutControl controlLayout in _iEDKLayoutControls.Values)
                    {
                        controlLayout.Dispose();
                    }
                    _iEDKLayoutControls.Clear();
                }

                if (_tabControls != null)
                {
                    foreach (ITabControl tabControl in _tabControls.Values)
                    {
                        tabControl.Dispose();
                    }
                    _tabControls.Clear();
                }

                _UI = null;

                if (_contextItems != null)
                {
                    _contextItems.Clear();
                    _contextItems = null;
                }

                // Each context-switch control is cleared, then disposed, but its field keeps the
                // reference.
                if (_ctxtswlanguage != null)
                {
                    _ctxtswlanguage.Clear();
                    _ctxtswlanguage.Dispose();
                }

                if (_ctxtswouinstance != null)
                {
                    _ctxtswouinstance.Clear();
                    _ctxtswouinstance.Dispose();
                }

                if (_ctxtswrole != null)
                {
                    _ctxtswrole.Clear();
                    _ctxtswrole.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Only the message of the failure is carried into the new exception.
                throw new Exception("CILBO::Clear : Error in Clearing the value : " + ex.Message);
            }
        }

        private string GetStateXMLPath(string componentName)
        {
            bool isEDKScreen = false;
            String statePath = string.Empty;

            // The ICT_EDKSCREEN context value picks the root folder: "true" in any case selects
            // EDK webxml, and anything else, or no value, selects State. For component X, the
            // result is ../State/<SegmentationKey>/X/, with a trailing slash.
            String screenPath = GetContextValue("ICT_EDKSCREEN") as String;

            if (!String.IsNullOrEmpty(screenPath) && screenPath.ToLower() == "true")
            {
                isEDKScreen = true;
            }

            if (isEDKScreen)
                statePath = String.Format("../EDK/webxml/{0}/{1}/", SegmentationKey, componentName);
            else
                statePath = String.Format("../State/{0}/{1}/", SegmentationKey, componentName);

            return statePath;
        }

        /// <summary>
        /// Base, webVC and Default share None's value, so they compare equal to it and cannot be
        /// separate switch cases.
        /// </summary>
        private enum ExtensionType
        {
            None,
            iEDKILBO,
            ExtnILBO,
            // A plain screen with no extension, under the names the screen code uses.
            Base = None,
            webVC = None,
            Default = None
        };
    }
}
