using System.Configuration;

namespace TelsaNo.DineIn.Properties
{
    /// <summary>
    /// Application-scoped settings. Each default works on a local machine; the host's App.config
    /// overrides them under applicationSettings/TelsaNo.DineIn.Properties.Settings.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Every AuthKey, and the Dine-In ServiceKey header, is checked against this key.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("local-service-key")]
        public string ServiceKey
        {
            get { return (string)this["ServiceKey"]; }
        }

        /// <summary>
        /// The online database (PostgreSQL).
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("Host=127.0.0.1;Port=5432;Database=backend;Username=backend;Password=backend")]
        public string OnlineDBPath
        {
            get { return (string)this["OnlineDBPath"]; }
        }

        /// <summary>
        /// The Enterprise Dine-In dashboard database (SQL Server).
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("Data Source=127.0.0.1,14330;Initial Catalog=backend;User ID=sa;Password=backend")]
        public string DashboardDBPath
        {
            get { return (string)this["DashboardDBPath"]; }
        }

        /// <summary>
        /// Passphrase of the branch connection strings.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("local-encryption-key")]
        public string EncryptionKey
        {
            get { return (string)this["EncryptionKey"]; }
        }

        /// <summary>
        /// Money per loyalty point.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("0.01")]
        public decimal PointValue
        {
            get { return (decimal)this["PointValue"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("50")]
        public decimal GiftVoucherBFAmount
        {
            get { return (decimal)this["GiftVoucherBFAmount"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("30")]
        public int GiftVoucherBFValidDays
        {
            get { return (int)this["GiftVoucherBFValidDays"]; }
        }
    }
}
