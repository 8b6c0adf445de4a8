// Stands for the one-time passcode gateway (e-mail and SMS senders): an e-mail goes through
// VWMail.MailDrop, a text message is written as a .sms.txt file into the same pickup folder.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Mail;
using VWMail;

namespace Norvano.VW.RT.Mail.SecondFactor
{
    public interface ISendOneTimePasscode
    {
        /// <summary>
        /// Sends <paramref name="passcode"/> to the receiver: receiverDetails holds receiverToIDs,
        /// receiverCCIDs, receiverBCCIDs and receiverMobileID.
        /// </summary>
        void SendPassCode(string userName, IDictionary<string, string> receiverDetails, string passcode, int messageType, string segment, int languageId);
    }

    public class CSendOneTimePasscode
    {
        /// <summary>
        /// The sender for a communication type: "EMAIL", "SMS" or "BOTH" (any case); others throw.
        /// </summary>
        public ISendOneTimePasscode GetSendOneTimePasscodeType(string communicationType, string segment)
        {
            switch (communicationType.ToUpperInvariant())
            {
                case "EMAIL": return new PickupPasscodeSender(true, false);
                case "SMS": return new PickupPasscodeSender(false, true);
                case "BOTH": return new PickupPasscodeSender(true, true);
                default: throw new ArgumentException("Unknown passcode communication type '" + communicationType + "'.");
            }
        }

        private sealed class PickupPasscodeSender : ISendOneTimePasscode
        {
            private readonly bool _mail, _sms;

            public PickupPasscodeSender(bool mail, bool sms)
            {
                _mail = mail;
                _sms = sms;
            }

            public void SendPassCode(string userName, IDictionary<string, string> receiverDetails, string passcode, int messageType, string segment, int languageId)
            {
                string text = string.Format("One-time passcode for user {0}: {1}", userName, passcode);
                if (_mail)
                {
                    using (MailMessage message = new MailMessage())
                    {
                        message.From = new MailAddress(ConfigurationManager.AppSettings["MailFromAddress"] ?? "noreply@localhost");
                        message.To.Add(receiverDetails["receiverToIDs"]);
                        if (receiverDetails["receiverCCIDs"].Length > 0)
                            message.CC.Add(receiverDetails["receiverCCIDs"]);
                        if (receiverDetails["receiverBCCIDs"].Length > 0)
                            message.Bcc.Add(receiverDetails["receiverBCCIDs"]);
                        message.Subject = "One-time passcode";
                        message.Body = text;
                        MailDrop.Send(message);
                    }
                }
                if (_sms)
                {
                    string file = Path.Combine(MailDrop.Folder, string.Format("{0}_{1}.sms.txt", receiverDetails["receiverMobileID"], Guid.NewGuid().ToString("N")));
                    File.WriteAllText(file, receiverDetails["receiverMobileID"] + Environment.NewLine + text);
                }
            }
        }
    }
}
