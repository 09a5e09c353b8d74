/*
 * Holds the selected reader index and the culture name as user-scoped settings, reached through
 * one shared Default instance. Each property reads and writes the base class's indexer under its
 * own name.
 */
using System.Configuration;

namespace CardProg3.Properties
{
    /// <summary>
    /// Lector y idioma elegidos, guardados por usuario con Save().
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that calls from several threads are serialized.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        // 0 EVOLIS, 1 LGM_6600, 2 LGM_4200, 3 LGM_2200
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int device
        {
            get { return (int)this["device"]; }
            set { this["device"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("es-ES")]
        public string language
        {
            get { return (string)this["language"]; }
            set { this["language"] = value; }
        }
    }
}
