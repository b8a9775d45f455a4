using System;
using System.Globalization;
using Microsoft.Win32;

namespace DorreTor.Module
{
    /// <summary>
    /// Values kept under HKCU\Software\DorreTor, the key the auto process watches. Values are
    /// stored as strings (invariant culture) and come back converted to the type of the default.
    /// </summary>
    public static class RegistryHelper
    {
        private const string KeyPath = "Software\\DorreTor";

        /// <summary>
        /// The stored value converted to def's type; def when nothing is stored or it cannot be
        /// converted. With def null, the stored string or null.
        /// </summary>
        public static object Get(string name, object def)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath, false))
                {
                    object value = key == null ? null : key.GetValue(name);
                    if (value == null)
                        return def;
                    if (def == null)
                        return Convert.ToString(value, CultureInfo.InvariantCulture);
                    return Convert.ChangeType(value, def.GetType(), CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                return def;
            }
        }

        /// <summary>
        /// Stores value as a string; null removes the value.
        /// </summary>
        public static void Set(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                if (value == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Whether the auto process changes the wallpaper on a timer. Off by default.
        /// </summary>
        public static bool AutoChanged
        {
            get { return (bool)Get("AutoChanged", false); }
            set { Set("AutoChanged", value); }
        }

        /// <summary>
        /// Restamped to tell a running auto process to close; empty when never written.
        /// </summary>
        public static string AutoLast
        {
            get { return (string)Get("AutoLast", string.Empty); }
            set { Set("AutoLast", value); }
        }

        /// <summary>
        /// Minutes between automatic changes, one of the settings page's steps. 5 by default.
        /// </summary>
        public static int Minute
        {
            get { return (int)Get("Minute", 5); }
            set { Set("Minute", value); }
        }

        /// <summary>
        /// Whether the auto process shows its tray icon. On by default.
        /// </summary>
        public static bool ShowNotifyIcon
        {
            get { return (bool)Get("ShowNotifyIcon", true); }
            set { Set("ShowNotifyIcon", value); }
        }

        /// <summary>
        /// Ticks of the last automatic change; now when never written.
        /// </summary>
        public static long LastAutoChangedTime
        {
            get { return (long)Get("LastAutoChangedTime", DateTime.Now.Ticks); }
            set { Set("LastAutoChangedTime", value); }
        }

        /// <summary>
        /// The path of the desktop's current wallpaper (HKCU\Control Panel\Desktop\Wallpaper), or
        /// null.
        /// </summary>
        public static string CurrentBackground
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Control Panel\\Desktop", false))
                    {
                        return key == null ? null : key.GetValue("Wallpaper") as string;
                    }
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
