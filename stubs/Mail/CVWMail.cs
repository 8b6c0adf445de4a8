// Stands for the web-layer mail component: sends the <servicemail> request built by the service
// executor (mailtype, servername, from, to with ccid/bccid lists, subject, body) through VWMail.MailDrop.
using System.Net.Mail;
using System.Xml;
using VWMail;

namespace Norvano.VW.RT.Mail
{
    public class CVWMail
    {
        /// <summary>
        /// Sends the mail described by <paramref name="sendMailXml"/>; result is "OK" once the message
        /// is handed to the transport. A malformed request or address throws.
        /// </summary>
        public void SendMail(string sendMailXml, ref string result)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sendMailXml);
            XmlElement root = doc.DocumentElement;
            XmlElement from = (XmlElement)root.SelectSingleNode("from");
            XmlElement to = (XmlElement)root.SelectSingleNode("to");
            using (MailMessage message = new MailMessage())
            {
                message.From = new MailAddress(from.GetAttribute("id"), from.GetAttribute("name"));
                if (to.GetAttribute("name").Length > 0)
                    message.To.Add(new MailAddress(to.GetAttribute("id"), to.GetAttribute("name")));
                else
                    message.To.Add(to.GetAttribute("id").Replace(';', ','));
                foreach (XmlElement cc in to.SelectNodes("ccid/cc"))
                    message.CC.Add(cc.GetAttribute("id").Replace(';', ','));
                foreach (XmlElement bcc in to.SelectNodes("bccid/bcc"))
                    message.Bcc.Add(bcc.GetAttribute("id").Replace(';', ','));
                message.Subject = root.SelectSingleNode("subject").InnerText;
                message.Body = root.SelectSingleNode("body").InnerText;
                MailDrop.Send(message);
            }
            result = "OK";
        }
    }
}
