using System.Configuration;

namespace com.norvano.vw.config
{
    /// <summary>Reads the runtime's settings from the appSettings of web.config.</summary>
    public class Cwebconfig
    {
        /// <summary>The appSettings value of key, or null when it is not set.</summary>
        public string GetAppSettings(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>The mail server name (appSettings "ServerName"), or "" when it is not set.</summary>
        public string GetServerName()
        {
            return GetAppSettings("ServerName") ?? string.Empty;
        }
    }
}
