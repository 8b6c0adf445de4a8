/*
 * Holds a list of messages, each with a code, description, source, corrective action and severity.
 * Entries are read back by Int64 index through out parameters. A return URL is kept alongside, and
 * the list can be rendered into a given XML node.
 */
using System;

namespace Norvano.VW.RT.Web.Core
{
    public interface IMessage
    {

        void ClearMessages();
        void AddMessage(String sMessageCode, String sMessageDesc,
                        String bsErrorSource, String sMessageCorrectiveAction, String sMessageSeverity);
        Int64 GetNumMessages();
        void SetReturnURL(String sURL);
        String GetReturnURL();
        void GetMessage(Int64 lMessageInstance, out String sMessageCode, out String sMessageDesc,
                        out String sMessageSource, out String sCorrectiveAction, out String sSeverity);
        void RenderMessageXML(System.Xml.XmlNode pMessageNode);
        /// <summary>
        /// Adds a message like AddMessage, plus a focused control, view and instance, all passed as
        /// strings.
        /// </summary>
        void AddMessageEx(string sMessageCode, string sMessageDesc,
                          string bsErrorSource, string sMessageCorrectiveAction, string sMessageSeverity,
                           string sFocusedCtrl, string sFocusedView, string sFocusedInst);
    }
}
