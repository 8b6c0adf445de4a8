// Stands for the mail transport (an SMTP server): messages are written as files into a pickup folder.
using System;
using System.Configuration;
using System.IO;
using System.Net.Mail;

namespace VWMail
{
    /// <summary>
    /// The pickup folder that takes every outgoing message: appSettings "MailPickupFolder", resolved
    /// against the application base folder when relative (default App_Data\MailPickup).
    /// </summary>
    public static class MailDrop
    {
        public static string Folder
        {
            get
            {
                string folder = ConfigurationManager.AppSettings["MailPickupFolder"];
                if (string.IsNullOrEmpty(folder))
                    folder = "App_Data\\MailPickup";
                if (!Path.IsPathRooted(folder))
                    folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>Delivers a message through SmtpClient into the pickup folder (one .eml file).</summary>
        public static void Send(MailMessage message)
        {
            using (SmtpClient client = new SmtpClient())
            {
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = Folder;
                client.Send(message);
            }
        }
    }
}
