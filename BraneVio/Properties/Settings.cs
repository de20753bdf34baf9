/*
 * Exposes two user-scoped settings through the ApplicationSettingsBase indexer, keyed by each
 * property's own name, so renaming a property means changing its key string too.
 */
using System.Configuration;

namespace BraneVio.Properties
{
    /// <summary>
    /// User settings of the toolkit: the last address and port that connected.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// A single shared instance, wrapped by Synchronized so that access from several threads is
        /// serialised.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default { get { return defaultInstance; } }

        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string LastIP
        {
            get { return (string)this["LastIP"]; }
            set { this["LastIP"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("800")]
        public int LastPort
        {
            get { return (int)this["LastPort"]; }
            set { this["LastPort"] = value; }
        }
    }
}
