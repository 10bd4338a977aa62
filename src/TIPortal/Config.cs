using System.Configuration;

namespace TIPortal
{
    /// <summary>
    /// The portal's settings (appSettings of web.config).
    /// </summary>
    public class Config
    {
        public static int ReadInt(string key, int defaultValue)
        {
            int value;
            return int.TryParse(ConfigurationManager.AppSettings[key], out value) ? value : defaultValue;
        }
    }

    /// <summary>
    /// Report settings that depend on who asks: a gateway user or an administrator.
    /// </summary>
    public class GlobalProfile
    {
        /// <summary>The query timeout in seconds (0 keeps the gateway's).</summary>
        public int Timeout;

        public GlobalProfile(bool userProfile)
        {
            Timeout = Config.ReadInt(userProfile ? "UserQueryTimeout" : "QueryTimeout", 0);
        }
    }
}
