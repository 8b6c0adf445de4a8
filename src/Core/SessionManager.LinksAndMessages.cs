/*
 * Forwards screen, link, subscription, transfer and data-broker requests for the session to
 * _windowModel, keeps the session's message list as XML, and holds the permitted components and
 * activities built up by AddPermittedActivity. Each forwarding method traces its arguments and
 * passes the call on unchanged. If the call throws, it records several coded messages through
 * m_IMessage and then throws a new Exception that carries the original as its inner exception.
 * Messages live in m_XMLMessageDocument as "msg" elements under a root named "mi", which
 * ClearMessages creates. RenderMessageXML copies that root into a caller's node and checks the
 * last message for audit status. The permitted-component methods share m_pCurrComponent: a
 * component must be selected through GetPermittedComponent or TryGetPermittedComponent before its
 * activities are counted or read.
 */
#region

using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Norvano.VW.RT.State;

#endregion

namespace Norvano.VW.RT.Web.Core
{
    public partial class SessionManager : ISessionManager
    {
        #region ISessionManager Members

        /// <summary>
        /// Returns whatever _windowModel.GetEDKScreenObject returns for the activity and ILBO code
        /// pair and its parent pair; this method adds only tracing and error recording around that
        /// call.
        /// </summary>
        public IILBO GetEDKScreenObject(
            string sActivityName,
            string sILBOCode,
            string sParentActivityName,
            string sParentILBOCode)
        {
            try
            {
                // Trace.WriteLineIf checks the switch inside the call, so the argument string is
                // concatenated on every call even when TraceInfo is off. The category
                // "SessionManager " groups these lines in trace output.
                Trace.WriteLineIf(
                    m_ILTraceSwitch.TraceInfo,
                    "GetEDKScreenObject(sActivityName = \""
                    + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\", sParentActivityName = \""
                    + sParentActivityName + "\", sParentILBOCode = \"" + sParentILBOCode + "\")",
                    "SessionManager ");

                return _windowModel.GetEDKScreenObject(sActivityName,
                    sILBOCode, sParentActivityName,
                                                      sParentILBOCode);
            }
            catch (Exception Ex)
            {
                // The three failure entries share one source string so they can be matched up in
                // the message list. The first marks an exception, the second carries the exception
                // text, and the third names the operation that failed.
                m_IMessage.AddMessage(
                    "SM-GEDKSO-0001",
                    "Exception",
                    "SessionManager : GetEDKScreenObject(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\", sParentActivityName = \"" + sParentActivityName + "\", sParentILBOCode = \"" + sParentILBOCode + "\")",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-GEDKSO-0002",
                    Ex.Message,
                    "SessionManager : GetEDKScreenObject(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\", sParentActivityName = \"" + sParentActivityName + "\", sParentILBOCode = \"" + sParentILBOCode + "\")",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-GEDKSO-0003",
                    "LaunchEDKScreenObject() failed",
                    "SessionManager : GetEDKScreenObject(sActivityName = \"" + sActivityName + "\", sILBOCode = \"" + sILBOCode + "\", sParentActivityName = \"" + sParentActivityName + "\", sParentILBOCode = \"" + sParentILBOCode + "\")",
                    "Callup Support Engineer",
                    "Error");

                // Wrapping in a plain Exception means callers cannot catch the original exception
                // type directly. The first exception is still reachable through InnerException.
                throw new Exception(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Passes the parent and child activity/ILBO pairs and sLinkId to
        /// _windowModel.SubscribeLink and returns its long result unchanged.
        /// </summary>
        public long SubscribeLink(
                string sParentActivityName,
                string sParentILBOCode,
                string sChildActivityName,
                string sChildILBOCode,
                string sLinkId)
        {
            try
            {
                Trace.WriteLineIf(
                    m_ILTraceSwitch.TraceInfo,
                    "SubscribeLink(sParentActivityName = \""
                    + sParentActivityName + "\", sParentILBOCode = \"" + sParentILBOCode
                    + "\", sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \""
                    + sChildILBOCode + "\", sLinkId = \"" + sLinkId + "\")",
                    "SessionManager ");

                return _windowModel.SubscribeLink(sParentActivityName, sParentILBOCode,
                                                  sChildActivityName,
                                                  sChildILBOCode, sLinkId);
            }
            catch (Exception Ex)
            {
                // Uses the same three-entry pattern as the other forwarding methods, with codes
                // SM-SL-0001 to 0003, before rethrowing.
                m_IMessage.AddMessage(
                    "SM-SL-0001",
                    "Exception",
                    "SessionManager : SubscribeLink(sParentActivityName = \"" + sParentActivityName + "\", sParentILBOCode = \"" + sParentILBOCode + "\", sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\", sLinkId = \"" + sLinkId + "\")",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-SL-0002",
                    Ex.Message,
                    "SubscribeLink(sParentActivityName = \"" + sParentActivityName + "\", sParentILBOCode = \"" + sParentILBOCode + "\", sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\", sLinkId = \"" + sLinkId + "\")",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-SL-0003",
                    "Failed to Store Subscribe Information",
                    "SessionManager : SubscribeLink(sParentActivityName = \"" + sParentActivityName + "\", sParentILBOCode = \"" + sParentILBOCode + "\", sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\", sLinkId = \"" + sLinkId + "\")",
                    "Callup Support Engineer",
                    "Error");

                throw new Exception(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Forwards one data-item subscription, identified by lSubscriptionID, to _windowModel
        /// together with flow direction, the multiple-retrieval flag, ILBO code, control ID and
        /// view name.
        /// </summary>
        public void SubscribeData(
                long lSubscriptionID,
                string sDataItemName,
                FlowAttribute flowDir,
                bool bRetrieveMultiple,
                string sILBOCode,
                string sControlID,
                string viewName)
        {
            try
            {
                // flowDir and bRetrieveMultiple become text through string concatenation and
                // ToString, so the trace shows their string forms rather than raw values.
                Trace.WriteLineIf(
                    m_ILTraceSwitch.TraceInfo,
                    "SubscribeData(lSubscriptionID = "
                    + lSubscriptionID
                    + ", sDataItemName = \""
                    + sDataItemName
                    + "\", flowDir = \""
                    + flowDir
                    + "\", bRetrieveMultiple = "
                    + bRetrieveMultiple.ToString()
                    + ", sILBOCode = \""
                    + sILBOCode + "\", sControlID = \"" + sControlID + "\", viewName = \"" + viewName + "\")",
                    "SessionManager ");

                _windowModel.SubscribeData(lSubscriptionID, sDataItemName,
                                           flowDir, bRetrieveMultiple, sILBOCode, sControlID, viewName);
            }
            catch (Exception Ex)
            {
                // Records SM-SD-0001 to 0003 with the full argument list as the source, so a
                // failing subscription can be identified from the message list alone.
                m_IMessage.AddMessage(
                    "SM-SD-0001",
                    "Exception",
                    "SessionManager : SubscribeData(lSubscriptionID = "
                    + lSubscriptionID
                    + ", sDataItemName = \""
                    + sDataItemName
                    + "\", flowDir = \""
                    + flowDir
                    + "\", bRetrieveMultiple = "
                    + bRetrieveMultiple.ToString()
                    + ", sILBOCode = \""
                    + sILBOCode + "\", sControlID = \"" + sControlID + "\", viewName = \"" + viewName + "\")",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-SD-0002",
                    Ex.Message,
                    "SubscribeData(lSubscriptionID = "
                    + lSubscriptionID
                    + ", sDataItemName = \""
                    + sDataItemName
                    + "\", flowDir = \""
                    + flowDir
                    + "\", bRetrieveMultiple = "
                    + bRetrieveMultiple.ToString()
                    + ", sILBOCode = \""
                    + sILBOCode + "\", sControlID = \"" + sControlID + "\", viewName = \"" + viewName + "\")",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-SD-0003",
                    "Failed to Store Subscribe Information",
                    "SessionManager : SubscribeData(lSubscriptionID = "
                    + lSubscriptionID
                    + ", sDataItemName = \""
                    + sDataItemName
                    + "\", flowDir = \""
                    + flowDir
                    + "\", bRetrieveMultiple = "
                    + bRetrieveMultiple.ToString()
                    + ", sILBOCode = \""
                    + sILBOCode + "\", sControlID = \"" + sControlID + "\", viewName = \"" + viewName + "\")",
                    "Callup Support Engineer",
                    "Error");

                throw new Exception(Ex.Message, Ex);
            }
        }

        public void SubscribeDataToVariable(
                long lSubscriptionID,
                string sDataItemName,
                FlowAttribute flowDir,
                bool bRetrieveMultiple,
                string sILBOCode,
                string sVariableName)
        {
        }

        /// <summary>
        /// Passes the transfer direction and target child activity/ILBO to _windowModel.Transfer.
        /// Any failure is recorded and rethrown as a wrapped Exception.
        /// </summary>
        public void Transfer(
                TransferDirection transferDir,
                string sChildActivityName,
                string sChildILBOCode)
        {
            try
            {
                Trace.WriteLineIf(
                    m_ILTraceSwitch.TraceInfo,
                    "Transfer(transferDir = \""
                    + transferDir + "\", sChildActivityName = \""
                    + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\")",
                    "SessionManager ");

                _windowModel.Transfer(transferDir, sChildActivityName,
                                      sChildILBOCode);
            }
            catch (Exception Ex)
            {
                // These entries use a source string without the "SessionManager : " prefix. Code
                // that searches messages by that prefix will not match Transfer failures.
                m_IMessage.AddMessage(
                    "SM-T-0001",
                    "Exception",
                    "Transfer(transferDir = \"" + transferDir + "\", sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\")",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-T-0002",
                    Ex.Message,
                    "Transfer(transferDir = \"" + transferDir + "\", sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\")",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-T-0003",
                    "Failed to Store Subscribe Information",
                    "Transfer(transferDir = \"" + transferDir + "\", sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\")",
                    "Callup Support Engineer",
                    "Error");

                throw new Exception(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Removes subscriptions for a child activity/ILBO pair by delegating to
        /// _windowModel.RemoveSubscription.
        /// </summary>
        public void RemoveSubscription(
            string sChildActivityName, string sChildILBOCode)
        {
            try
            {
                Trace.WriteLineIf(
                    m_ILTraceSwitch.TraceInfo,
                    "RemoveSubscription(sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\")",
                    "SessionManager ");

                _windowModel.RemoveSubscription(sChildActivityName,
                                                sChildILBOCode);
            }
            catch (Exception Ex)
            {
                m_IMessage.AddMessage(
                    "SM-RS-0001",
                    "Exception",
                    "RemoveSubscription(sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\")",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-RS-0002",
                    Ex.Message,
                    "RemoveSubscription(sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\")",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-RS-0003",
                    "Failed to Remove Subscription Information",
                    "RemoveSubscription(sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\")",
                    "Callup Support Engineer",
                    "Error");

                throw new Exception(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Same as RemoveSubscription, but lILBOInstanceId is also passed through so _windowModel
        /// can target one instance. The instance id is not part of the trace or message text.
        /// </summary>
        public void RemoveSubscriptionEx(string sChildActivityName, string sChildILBOCode, long lILBOInstanceId)
        {
            try
            {
                Trace.WriteLineIf(
                    m_ILTraceSwitch.TraceInfo,
                    "RemoveSubscriptionEx(sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\")",
                    "SessionManager ");

                _windowModel.RemoveSubscriptionEx(sChildActivityName, sChildILBOCode, lILBOInstanceId);
            }
            catch (Exception Ex)
            {
                m_IMessage.AddMessage(
                    "SM-RSEx-0001",
                    "Exception",
                    "RemoveSubscriptionEx(sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\")",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-RSEx-0002",
                    Ex.Message,
                    "RemoveSubscriptionEx(sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\")",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-RS-0003",
                    "Failed to Remove Subscription Information",
                    "RemoveSubscription(sChildActivityName = \"" + sChildActivityName + "\", sChildILBOCode = \"" + sChildILBOCode + "\")",
                    "Callup Support Engineer",
                    "Error");

                throw new Exception(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Has no arguments and only forwards to _windowModel.ResetDataBroker, wrapping failures in
        /// the same recording-and-rethrow pattern.
        /// </summary>
        public void ResetDataBroker()
        {
            try
            {
                Trace.WriteLineIf(
                    m_ILTraceSwitch.TraceInfo,
                    "ResetDataBroker()",
                    "SessionManager ");

                _windowModel.ResetDataBroker();
            }
            catch (Exception Ex)
            {
                m_IMessage.AddMessage(
                    "SM-RDB-0001",
                    "Exception",
                    "ResetDataBroker()",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-RDB-0002",
                    Ex.Message,
                    "ResetDataBroker()",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-RDB-0003",
                    "ResetDataBroker Failed",
                    "ResetDataBroker()",
                    "Callup Support Engineer",
                    "Error");

                throw new Exception(Ex.Message, Ex);
            }
        }

        #endregion ISessionManager Members

        #region IMessage Members

        /// <summary>
        /// Throws away all recorded messages by replacing m_XMLMessageDocument with a fresh
        /// document. After this call GetNumMessages returns 0 and AddMessageEx has an empty "mi"
        /// root to append to.
        /// </summary>
        public void ClearMessages()
        {
            try
            {
                Trace.WriteLineIf(
                    m_ILTraceSwitch.TraceInfo,
                    "ClearMessages()",
                    "SessionManager ");
                // A new XmlDocument is created instead of removing children, so any XmlNode
                // references taken from the old document stay attached to the old one.
                m_XMLMessageDocument = new XmlDocument();
                XmlElement m = m_XMLMessageDocument.CreateElement("mi");
                // The root must be named "mi", because GetNumMessages, GetMessage and AddMessageEx
                // look the list up with SelectSingleNode("mi").
                m_XMLMessageDocument.AppendChild(m);
            }
            catch (Exception Ex)
            {
                // Failure is recorded through m_IMessage with codes SM-CM-0001 and 0002 and then
                // rethrown wrapped.
                m_IMessage.AddMessage(
                    "SM-CM-0001",
                    Ex.Message,
                    "SessionManager : ClearMessages()",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-CM-0002",
                    "Failed to clear messages",
                    "SessionManager : ClearMessages()",
                    "Callup Support Engineer",
                    "Error");

                throw new Exception(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Records a message with no focus information by calling AddMessageEx with empty strings
        /// for the focused control, view and instance. As a result, no "fc", "fv" or "fi"
        /// attributes are written.
        /// </summary>
        public void AddMessage(
                string sMessageCode,
                string sMessageDesc,
                string bsErrorSource,
                string sMessageCorrectiveAction,
                string sMessageSeverity)
        {
            try
            {
                Trace.WriteLineIf(
                    m_ILTraceSwitch.TraceInfo,
                    "AddMessage(sMessageCode = \"" + sMessageCode + "\", sMessageDesc = \"" + sMessageDesc + "\", bsErrorSource = " + bsErrorSource + ", sMessageCorrectiveAction = \"" + sMessageCorrectiveAction + "\", sMessageSeverity = \"" + sMessageSeverity + "\")",
                    "SessionManager ");
                
                AddMessageEx(sMessageCode, sMessageDesc, bsErrorSource, sMessageCorrectiveAction, sMessageSeverity, string.Empty, string.Empty,string.Empty);
            }
            catch (Exception Ex)
            {
                // The catch writes only to Trace at TraceError level and adds nothing to the
                // message list. The failure came from adding a message, so it is rethrown without
                // another attempt to record it.
                Trace.WriteLineIf(
                    m_ILTraceSwitch.TraceError, Ex.Message,
                    "SessionManager - AddMessage(sMessageCode = \"" + sMessageCode + "\", sMessageDesc = \"" + sMessageDesc + "\", bsErrorSource = " + bsErrorSource + ", sMessageCorrectiveAction = \"" + sMessageCorrectiveAction + "\", sMessageSeverity = \"" + sMessageSeverity + "\")");

                Trace.WriteLineIf(
                    m_ILTraceSwitch.TraceError,
                    "Unexpected Error",
                    "SessionManager - AddMessage(sMessageCode = \"" + sMessageCode + "\", sMessageDesc = \"" + sMessageDesc + "\", bsErrorSource = " + bsErrorSource + ", sMessageCorrectiveAction = \"" + sMessageCorrectiveAction + "\", sMessageSeverity = \"" + sMessageSeverity + "\")");

                Trace.WriteLineIf(
                    m_ILTraceSwitch.TraceError,
                    "Failed to add message to the message collection",
                    "SessionManager - AddMessage(sMessageCode = \"" + sMessageCode + "\", sMessageDesc = \"" + sMessageDesc + "\", bsErrorSource = " + bsErrorSource + ", sMessageCorrectiveAction = \"" + sMessageCorrectiveAction + "\", sMessageSeverity = \"" + sMessageSeverity + "\")");

                throw new Exception(Ex.Message, Ex);
            }
        }

		/// <summary>
		/// Appends one "msg" element to the root of m_XMLMessageDocument. Its attributes are sr
		/// (source), cd (code), sv (severity), ds (description) and ca (corrective action), plus
		/// fc, fv and fi when focus values are supplied. The configuration can replace the message
		/// with a single generic one.
		/// </summary>
		public void AddMessageEx(
			string sMessageCode,
			string sMessageDesc,
			string bsErrorSource,
			string sMessageCorrectiveAction,
			string sMessageSeverity,
			string sFocusedCtrl,
			string sFocusedView,
			string sFocusedInst)
		{
			try
			{
				Trace.WriteLineIf(
					m_ILTraceSwitch.TraceInfo,
					"AddMessage(sMessageCode = \""
					+ sMessageCode + "\", sMessageDesc = \"" + sMessageDesc
					+ "\", bsErrorSource = " + bsErrorSource + ", sMessageCorrectiveAction = \""
					+ sMessageCorrectiveAction + "\", sMessageSeverity = \"" + sMessageSeverity + "\")",
					"SessionManager ");

				// A new Cwebconfig is created on every call to read the "DetailedRTError" setting,
				// so a change to the setting takes effect on the next message.
				com.norvano.vw.config.Cwebconfig webconfig = new com.norvano.vw.config.Cwebconfig();

				// append the message to the list
				XmlElement m;
				// Detail is hidden only when the setting is exactly "0" and the source is not
				// "app" in any letter case; a missing setting keeps full detail. Because &&
				// short-circuits, bsErrorSource is lowercased only when the setting is "0", and
				// only then does a null source throw. Example: with "0", an "App" message is
				// stored as given, while an "Error" source is replaced by the generic entry.
				if (webconfig.GetAppSettings("DetailedRTError") == "0" && string.CompareOrdinal(bsErrorSource.ToLowerInvariant(),"app") != 0)
				{
					// When detail is hidden, a non-"app" message is dropped if the list already
					// holds any entry. Example: two framework failures in a row leave one generic
					// entry, and a framework failure after an "app" message adds nothing.
					if (m_XMLMessageDocument.SelectSingleNode("mi").HasChildNodes)
					{
						return;
					}
					// The parameters are overwritten in place, so if a later step throws, the
					// catch traces the replaced generic values rather than the caller's.
					bsErrorSource = "FRX";
					sMessageCode = "RT";
					// Severity "5" is one of the two values RenderMessageXML treats as a failure
					// when it checks the last message for auditing.
					sMessageSeverity = "5";
					sMessageDesc = "Virtualworks Runtime Error Occured";
					sMessageCorrectiveAction = "Callup Support Engineer";
				}
				// The element is created by the same document it is appended to, which
				// XmlNode.AppendChild requires.
				m = m_XMLMessageDocument.CreateElement("msg");
				// Appending to DocumentElement means the message goes under whatever root
				// ClearMessages created. If the document has no root element, this throws and the
				// catch rethrows.
				m_XMLMessageDocument.DocumentElement.AppendChild(m);
				m.SetAttribute("sr", bsErrorSource);
				m.SetAttribute("cd", sMessageCode);
				m.SetAttribute("sv", sMessageSeverity);
				m.SetAttribute("ds", sMessageDesc);
				m.SetAttribute("ca", sMessageCorrectiveAction);
				// Focus attributes are written only for non-null, non-empty values, so consumers
				// must treat a missing fc, fv or fi as "no focus".
				if (!(sFocusedCtrl == null || sFocusedCtrl.Equals(string.Empty)))
					m.SetAttribute("fc", sFocusedCtrl);
				if (!(sFocusedView == null || sFocusedView.Equals(string.Empty)))
					m.SetAttribute("fv", sFocusedView);
				if (!(sFocusedInst == null || sFocusedInst.Equals(string.Empty)))
					m.SetAttribute("fi", sFocusedInst);
			}
			catch (Exception Ex)
			{
				// Like AddMessage, the catch reports only through Trace before rethrowing, so a
				// failing message never tries to record itself.
				Trace.WriteLineIf(
					m_ILTraceSwitch.TraceError,Ex.Message,
					"SessionManager - AddMessageEx(sMessageCode = \""
					+ sMessageCode + "\", sMessageDesc = \"" + sMessageDesc + "\", bsErrorSource = " + bsErrorSource + ", sMessageCorrectiveAction = \"" + sMessageCorrectiveAction + "\", sMessageSeverity = \"" + sMessageSeverity + "\")");

				Trace.WriteLineIf(
					m_ILTraceSwitch.TraceError,
					"Unexpected Error",
					"SessionManager - AddMessageEx(sMessageCode = \""
					+ sMessageCode + "\", sMessageDesc = \"" + sMessageDesc + "\", bsErrorSource = " + bsErrorSource + ", sMessageCorrectiveAction = \"" + sMessageCorrectiveAction + "\", sMessageSeverity = \"" + sMessageSeverity + "\")");

				Trace.WriteLineIf(
					m_ILTraceSwitch.TraceError,
					"Failed to add message to the message collection",
					"SessionManager - AddMessageEx(sMessageCode = \""
					+ sMessageCode + "\", sMessageDesc = \"" + sMessageDesc + "\", bsErrorSource = " + bsErrorSource + ", sMessageCorrectiveAction = \"" + sMessageCorrectiveAction + "\", sMessageSeverity = \"" + sMessageSeverity + "\")");

				throw new Exception(Ex.Message, Ex);
			}
		}

        /// <summary>
        /// Counts every child node of the "mi" root, so after ClearMessages and two AddMessage
        /// calls it returns 2. It returns 0 when the document has no root named "mi".
        /// </summary>
        public long GetNumMessages()
        {
            try
            {
                Trace.WriteLineIf(
                    m_ILTraceSwitch.TraceInfo,
                    "GetNumMessages()",
                    "SessionManager ");

                // SelectSingleNode("mi") on the document finds only a root element with that name.
                // The lookup is repeated on the next line rather than cached.
                if (m_XMLMessageDocument.SelectSingleNode("mi") != null)
                    return m_XMLMessageDocument.SelectSingleNode("mi").ChildNodes.Count;

                return 0;
            }
            catch (Exception Ex)
            {
                // If counting fails, for example when m_XMLMessageDocument is null, four entries
                // SM-GNM-0001 to 0004 are recorded through m_IMessage before the wrapped rethrow.
                m_IMessage.AddMessage(
                    "SM-GNM-0001",
                    "Exception",
                    "SessionManager : GetNumMessages()",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-GNM-0002",
                    Ex.Message,
                    "SessionManager : GetNumMessages()",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-GNM-0003",
                    "Unexpected Error",
                    "SessionManager : GetNumMessages()",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-GNM-0004",
                    "Failed to get number of messages from the message collection",
                    "SessionManager : GetNumMessages()",
                    "Callup Support Engineer",
                    "Error");

                throw new Exception(Ex.Message, Ex);
            }
        }

        public void SetReturnURL(string sURL)
        {
        }

        public string GetReturnURL()
        {
            return null;
        }

        /// <summary>
        /// Reads one recorded message by zero-based position. Valid indexes run from 0 to
        /// GetNumMessages() - 1, so after two AddMessage calls index 1 gives the second message.
        /// There is no try/catch here, so failures propagate directly without recording anything.
        /// </summary>
        public void GetMessage(
                long lMessageInstance,
                out string sMessageCode,
                out string sMessageDesc,
                out string sMessageSource,
                out string sCorrectiveAction,
                out string sSeverity)
        {
           
            // When the document has no "mi" root, every out value is set to null instead of
            // throwing. Callers must check for null before using the strings.
            if (m_XMLMessageDocument.SelectSingleNode("mi") != null)
            {
                // The long index is narrowed to int for the ChildNodes indexer, and the node is
                // cast to XmlElement, so the child at that position must be an element for the
                // attribute reads to work.
                XmlElement m = (XmlElement)m_XMLMessageDocument.SelectSingleNode("mi").ChildNodes[(int)lMessageInstance];

                // Only the five core attributes are returned; fc, fv and fi written by
                // AddMessageEx are not exposed through this method.
                sMessageCode = m.GetAttribute("cd");
                sMessageDesc = m.GetAttribute("ds");
                sMessageSource = m.GetAttribute("sr");
                sCorrectiveAction = m.GetAttribute("ca");
                sSeverity = m.GetAttribute("sv");
            }
            else
            {
                sMessageCode = null;
                sMessageDesc = null;
                sMessageSource = null;
                sCorrectiveAction = null;
                sSeverity = null;
            }
        }

        /// <summary>
        /// Copies the whole message root into the caller's XML and optionally sets sTskStatus to
        /// "FAILURE" based on the last message. It then stores m_XMLMessageDocument.OuterXml in
        /// _lastMessageXml, even when there were no messages to copy.
        /// </summary>
        public void RenderMessageXML(XmlNode pMessageNode)
        {
            try
            {
                Trace.WriteLineIf(
                    m_ILTraceSwitch.TraceInfo,
                    "RenderMessageXML()",
                    "SessionManager ");

                // HasChildNodes on the document is true once ClearMessages has added the root,
                // even if the root has no "msg" children, so an empty "mi" element is still
                // copied.
                if (m_XMLMessageDocument.HasChildNodes)
                {
                    // ImportNode with deep = true is needed because a node from one XmlDocument
                    // cannot be appended into another. If pMessageNode is itself an XmlDocument,
                    // its OwnerDocument is null and this line throws into the catch.
                    pMessageNode.AppendChild(
                        pMessageNode.OwnerDocument.ImportNode(
                            m_XMLMessageDocument.DocumentElement, true));
                   
                    
                    // A new Cwebconfig reads "AuditState"; the block continues only when that
                    // lookup returns non-null.
                    com.norvano.vw.config.Cwebconfig webconfig = new com.norvano.vw.config.Cwebconfig();
                    string sAuditState = webconfig.GetAppSettings("AuditState"); ;

                    if (sAuditState != null)
                    {

                        // The audit check also requires the AuditState entry in
                        // ConfigurationManager.AppSettings to be non-empty and at least 2.
                        // Example: "3" runs the check and "1" skips it. A non-numeric value makes
                        // Convert.ToInt32 throw, which the outer catch records and rethrows.
                        if (System.Configuration.ConfigurationManager.AppSettings["AuditState"] != "" && Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["AuditState"]) >= 2)
                        {
                            // This reads the last child of the first "mi" element under
                            // pMessageNode, which is the most recent message. It sits outside the
                            // inner try, so if pMessageNode has no "mi" child the null reference
                            // reaches the outer catch.
                            XmlElement objMessageNode = (XmlElement)pMessageNode.SelectSingleNode("mi").LastChild;

                            try
                            {
                                if (objMessageNode != null)
                                {
                                    string sMessageSeverity = objMessageNode.GetAttribute("sv");
                                    // Only the last message decides the status. Example: an entry
                                    // with severity "Error" followed by one with "Info" leaves
                                    // sTskStatus unchanged. Severity is trimmed, so " 5 " also
                                    // counts.
                                    if (sMessageSeverity.Trim() == "5" || sMessageSeverity.Trim() == "Error")
                                    {
                                        // sTskStatus is only ever set to "FAILURE" here, never
                                        // reset, so a failure stays recorded for later renders on
                                        // the same instance.
                                        sTskStatus = "FAILURE";
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                // Audit-check errors go straight to a DefaultTraceListener and are
                                // not rethrown, so a bad message node does not stop rendering.
                                DefaultTraceListener objILAuditTrace = new DefaultTraceListener();
                                objILAuditTrace.WriteLine("ILRT - Error :: - " + "AuditActivityFailed" + " ::" + ex.Message);
                                objILAuditTrace.Dispose();
                            }
                            finally
                            {
                                if (objMessageNode != null) { objMessageNode = null; }
                            }
                        }
                    }
                }
                // save the xml for logging at the end
                this._lastMessageXml = m_XMLMessageDocument.OuterXml;
            }
            catch (Exception Ex)
            {
                // Rendering failures record SM-RMX-0001 to 0004 through m_IMessage and rethrow
                // wrapped. When this happens, _lastMessageXml is not updated.
                m_IMessage.AddMessage(
                    "SM-RMX-0001",
                    "Exception",
                    "SessionManager : RenderMessageXML()",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-RMX-0002",
                    Ex.Message,
                    "SessionManager : RenderMessageXML()",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-RMX-0003",
                    "Unexpected Error",
                    "SessionManager : RenderMessageXML()",
                    "Callup Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-RMX-0004",
                    "Failed to render as xml",
                    "SessionManager : RenderMessageXML()",
                    "Callup Support Engineer",
                    "Error");

                throw new Exception(Ex.Message, Ex);
            }
        }

        #endregion IMessage Members

        #region ISecurity Members

        /// <summary>
        /// Groups consecutive calls by component name into m_htComponents. Example: (A, a1), (A,
        /// a2), (B, b1), (A, a3) gives component 1 = A with activities 1 = a1 and 2 = a2, component
        /// 2 = B with 1 = b1, and component 3 = A with 1 = a3. Only adjacent calls with the same
        /// name share a component.
        /// </summary>
        public void AddPermittedActivity(
                string sComponentName,
                string sComponentDesc,
                string sActivityname,
                long lActivitySeqNo,
                string sActivityDesc,
            string sStartILBOCode, int extendedActivityType)
        {
            Trace.WriteLineIf(
                m_ILTraceSwitch.TraceInfo,
                "AddPermittedActivity(sComponentName = \"" + sComponentName
                + "\", sComponentDesc = \"" + sComponentDesc + "\", sActivityname = \""
                + sActivityname + "\", lActivitySeqNo = " + lActivitySeqNo + ", sActivityDesc = \""
                + sActivityDesc + "\", sStartILBOCode = \"" + sStartILBOCode + "\", extendedActivityType = " + extendedActivityType.ToString() + ")",
                "SessionManager ");

            //	If the component is different from the last component addded, add a new one else update the latest one
            if (m_sLastComponentName != sComponentName)
            {
                // The component counter is incremented before use and the activity counter is
                // reset, so every new component starts its activity keys at 1.
                m_lComponentCount++;
                m_lActivityCount = 0;
                m_sLastComponentName = sComponentName;
                // Keys are boxed long values. Lookups in GetPermittedComponent and
                // TryGetPermittedComponent also pass longs, which they must for the hashed keys to
                // match.
                m_htComponents[m_lComponentCount] = new CComponentInfo();
            }
            // The activity counter goes up before the new CActivityInfo is stored. The component
            // name and description are rewritten on every call, so the last description passed for
            // a run of calls is the one kept.
            m_lActivityCount++;

            ((CComponentInfo)m_htComponents[m_lComponentCount]).m_htActivityInfo[m_lActivityCount] =
                    new CActivityInfo();

            ((CComponentInfo)m_htComponents[m_lComponentCount]).m_sComponentName = sComponentName;
            ((CComponentInfo)m_htComponents[m_lComponentCount]).m_sComponentDesc = sComponentDesc;

            ((CActivityInfo)((CComponentInfo)m_htComponents[m_lComponentCount]).m_htActivityInfo[m_lActivityCount]).m_sActivityName = sActivityname;
            ((CActivityInfo)((CComponentInfo)m_htComponents[m_lComponentCount]).m_htActivityInfo[m_lActivityCount]).m_lActivitySeqNo = lActivitySeqNo;
            ((CActivityInfo)((CComponentInfo)m_htComponents[m_lComponentCount]).m_htActivityInfo[m_lActivityCount]).m_sActivityDesc = sActivityDesc;
            ((CActivityInfo)((CComponentInfo)m_htComponents[m_lComponentCount]).m_htActivityInfo[m_lActivityCount]).ExtendedActivityType = extendedActivityType;
              ((CActivityInfo)((CComponentInfo)m_htComponents[m_lComponentCount]).m_htActivityInfo[m_lActivityCount]).m_sStartILBOCode = sStartILBOCode;
        }

        /// <summary>
        /// Returns how many components AddPermittedActivity created, or 0 if the table was never
        /// created. Components are read back by the keys AddPermittedActivity assigned, not by
        /// zero-based position.
        /// </summary>
        public long GetNumPermittedComponents()
        {
            Trace.WriteLineIf(
                m_ILTraceSwitch.TraceInfo,
                "GetNumPermittedComponents()",
                "SessionManager ");

            if (m_htComponents == null)
                return 0;
            return m_htComponents.Count;
        }

        /// <summary>
        /// Looks up a component by key and stores it in m_pCurrComponent, which
        /// GetNumPermittedActivities and TryGetPermittedActivity then read. For an unknown key, the
        /// lookup gives null, m_pCurrComponent becomes null, and reading the name throws into the
        /// catch.
        /// </summary>
        public void GetPermittedComponent(long lComponentIndex, out string sComponentName, out string sComponentDesc)
        {
            try
            {
                Trace.WriteLineIf(
                    m_ILTraceSwitch.TraceInfo,
                    "GetPermittedComponent(lComponentIndex = " + lComponentIndex + ")",
                    "SessionManager ");

                //	get the component name
                m_pCurrComponent = ((CComponentInfo)m_htComponents[lComponentIndex]);

                //	return the component name
                sComponentName = m_pCurrComponent.m_sComponentName;
                sComponentDesc = m_pCurrComponent.m_sComponentDesc;
            }
            catch (Exception Ex)
            {
                // Four entries, SM-GPC-0001 to 0004, are recorded through m_IMessage before the
                // wrapped rethrow.
                m_IMessage.AddMessage(
                    "SM-GPC-0001",
                    "Exception",
                    "SessionManager : GetPermittedComponent(lComponentIndex = " + lComponentIndex + ")",
                    "Callup RVW Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-GPC-0002",
                    Ex.Message,
                    "SessionManager : GetPermittedComponent(lComponentIndex = " + lComponentIndex + ")",
                    "Callup RVW Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-GPC-0003",
                    "Unexpected Error",
                    "SessionManager : GetPermittedComponent(lComponentIndex = " + lComponentIndex + ")",
                    "Callup RVW Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-GPC-0004",
                    "Failed to get details of Permitted component instance",
                    "SessionManager : GetPermittedComponent(lComponentIndex = " + lComponentIndex + ")",
                    "Callup RVW Support Engineer",
                    "Error");

                throw new Exception(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Like GetPermittedComponent, but an unknown key returns false with empty strings instead
        /// of throwing. m_pCurrComponent is still overwritten, with null in that case, so the
        /// activity methods must not be called after a false result.
        /// </summary>
        public bool TryGetPermittedComponent(long lComponentIndex, out string sComponentName, out string sComponentDesc)
        {
            Trace.WriteLineIf(
                m_ILTraceSwitch.TraceInfo,
                "TryGetPermittedComponent(lComponentIndex = " + lComponentIndex + ")",
                "SessionManager ");

            //	get the component name
            m_pCurrComponent = ((CComponentInfo)m_htComponents[lComponentIndex]);

            //	return the component name
            if (m_pCurrComponent == null)
            {
                // Even on the non-throwing path, four entries are recorded through m_IMessage, so
                // a false result still leaves entries in the message list.
                m_IMessage.AddMessage(
                    "SM-GPC-0001",
                    "Exception",
                    "SessionManager : GetPermittedComponent(lComponentIndex = " + lComponentIndex + ")",
                    "Callup RVW Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-GPC-0002",
                    "Component Name is Null",
                    "SessionManager : GetPermittedComponent(lComponentIndex = " + lComponentIndex + ")",
                    "Callup RVW Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-GPC-0003",
                    "Unexpected Error",
                    "SessionManager : GetPermittedComponent(lComponentIndex = " + lComponentIndex + ")",
                    "Callup RVW Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-GPC-0004",
                    "Failed to get details of Permitted component instance",
                    "SessionManager : GetPermittedComponent(lComponentIndex = " + lComponentIndex + ")",
                    "Callup RVW Support Engineer",
                    "Error");

                // Empty strings rather than null are returned on failure, so callers can rely on
                // the return value alone.
                sComponentName = string.Empty;
                sComponentDesc = string.Empty;
                return false;
            }

            sComponentName = m_pCurrComponent.m_sComponentName;
            sComponentDesc = m_pCurrComponent.m_sComponentDesc;
            return true;
        }

        /// <summary>
        /// The count comes from m_pCurrComponent, the component most recently selected;
        /// sComponentName is used only in the trace and messages. If no component is selected, the
        /// null dereference is caught, recorded as SM-GNPA-0001 to 0004, and rethrown.
        /// </summary>
        public long GetNumPermittedActivities(string sComponentName)
        {
            try
            {
                Trace.WriteLineIf(
                    m_ILTraceSwitch.TraceInfo,
                    "GetNumPermittedActivities(sComponentName = \"" + sComponentName + "\")",
                    "SessionManager ");

                return m_pCurrComponent.m_htActivityInfo.Count;
            }
            catch (Exception Ex)
            {
                m_IMessage.AddMessage(
                    "SM-GNPA-0001",
                    "Exception",
                    "SessionManager : GetNumPermittedActivities(sComponentName = \"" + sComponentName + "\")",
                    "Callup RVW Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-GNPA-0002",
                    Ex.Message,
                    "SessionManager : GetNumPermittedActivities(sComponentName = \"" + sComponentName + "\")",
                    "Callup RVW Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-GNPA-0003",
                    "Unexpected Error",
                    "SessionManager : GetNumPermittedActivities(sComponentName = \"" + sComponentName + "\")",
                    "Callup RVW Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-GNPA-0004",
                    "Failed to get the number of permitted activities for the component",
                    "SessionManager : GetNumPermittedActivities(sComponentName = \"" + sComponentName + "\")",
                    "Callup RVW Support Engineer",
                    "Error");

                throw new Exception(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Reads one activity of the selected component by the key AddPermittedActivity gave it,
        /// starting at 1 within each component. It returns false with default out values when the
        /// key is missing.
        /// </summary>
        public bool TryGetPermittedActivity(
                string sComponentName,
                long lActivityIndex,
                out string sActivityName,
                out long lActivitySeqNo,
                out string sActivityDesc,
            out string sStartILBOCode,
            out int extendedActivityType)
        {
            Trace.WriteLineIf(
                m_ILTraceSwitch.TraceInfo,
                "GetPermittedActivity(sComponentName = \"" + sComponentName + "\", lActivityIndex = " + lActivityIndex + ")",
                "SessionManager ");

            // m_pCurrComponent must already be set. If it is null this line throws, and because
            // the method has no try/catch nothing is recorded.
            CActivityInfo pActivityInfo = (CActivityInfo)m_pCurrComponent.m_htActivityInfo[lActivityIndex];

            // An unknown key yields null from the table lookup. This branch records two entries,
            // SM-GPA-0001 and 0004, then fills the out values with defaults.
            if (pActivityInfo == null)
            {
                m_IMessage.AddMessage(
                    "SM-GPA-0001",
                    "Exception",
                    "SessionManager : GetPermittedActivity(sComponentName = \"" + sComponentName + "\", lActivityIndex = " + lActivityIndex + ")",
                    "Callup RVW Support Engineer",
                    "Error");

                m_IMessage.AddMessage(
                    "SM-GPA-0004",
                    "Failed to get details of permitted activity instance",
                    "SessionManager : GetPermittedActivity(sComponentName = \"" + sComponentName + "\", lActivityIndex = " + lActivityIndex + ")",
                    "Callup RVW Support Engineer",
                    "Error");

                // Every out parameter must be assigned before returning, so the failure path sets
                // empty strings and zeros.
                sActivityName = string.Empty;
                lActivitySeqNo = 0;
                sActivityDesc = string.Empty;
                extendedActivityType = 0;
                sStartILBOCode = string.Empty;
                return false;
            }

            // On success all five fields are copied from the stored CActivityInfo, in the order
            // they were set by AddPermittedActivity.
            sActivityName = pActivityInfo.m_sActivityName;
            lActivitySeqNo = pActivityInfo.m_lActivitySeqNo;
            sActivityDesc = pActivityInfo.m_sActivityDesc;
            extendedActivityType = pActivityInfo.ExtendedActivityType;
            sStartILBOCode = pActivityInfo.m_sStartILBOCode;

            return true;
        }

        #endregion ISecurity Members
    }
}
