using System;
using SeldaVik.Core;
using SeldaVik.Core.Configuration;

namespace SeldaVik.Player
{
    /// <summary>
    /// The player's settings, read from the application settings (App.config): a flag is on when
    /// its value is "true" or "1"; a setting not there is off, zero or Debug.
    /// </summary>
    public static class PlayerConfiguration
    {
        public static bool LogDiagnostics => ReadFlag("LogDiagnostics");

        public static bool LogFile => ReadFlag("LogFile");

        public static NotificationSeverity MinimumNotificationServerity =>
            Enum.TryParse(SettingsReader.Read("MinimumNotificationSeverity"), true, out NotificationSeverity severity) ? severity : NotificationSeverity.Debug;

        public static bool HideCursor => ReadFlag("HideCursor");

        public static bool AutoQuit => ReadFlag("AutoQuit");

        /// <summary>
        /// In seconds of timeline.
        /// </summary>
        public static double AutoQuitTime =>
            double.TryParse(SettingsReader.Read("AutoQuitTime"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double seconds) ? seconds : 0;

        public static bool AutoStartTimeline => ReadFlag("AutoStartTimeline");

        public static bool IsMaximized => ReadFlag("IsMaximized");

        private static bool ReadFlag(string key)
        {
            var value = SettingsReader.Read(key);
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
