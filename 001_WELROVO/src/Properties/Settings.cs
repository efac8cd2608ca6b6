using System.Configuration;

namespace WELROVO.Properties
{
    /// <summary>
    /// WELROVO's settings: the camera exposure kept between starts, and the folder of the camera
    /// pair, relative to the data folder unless it is a full path.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int Exposure
        {
            get => (int)this["Exposure"];
            set => this["Exposure"] = value;
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Camera")]
        public string CameraFolder => (string)this["CameraFolder"];
    }
}
