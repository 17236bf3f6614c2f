using System.Configuration;

namespace sellaFen.Properties
{
    /// <summary>
    /// What the downloader remembers between runs: the log folder, the last image and its type.
    /// OzFrmMain reads them when it opens and saves them when it closes.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string savedLogDir
        {
            get { return (string)this["savedLogDir"]; }
            set { this["savedLogDir"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string savedLastImage
        {
            get { return (string)this["savedLastImage"]; }
            set { this["savedLastImage"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public uint savedImgType
        {
            get { return (uint)this["savedImgType"]; }
            set { this["savedImgType"] = value; }
        }
    }
}
