/*
 * Holds the agent's settings as a process-wide cache that is loaded once from the registry and
 * written back on demand. The first read of Current fills every known key from its registry key
 * and value name. After that the indexer reads and writes only the cache, and Save copies the
 * non-null values back. One lock guards the singleton, the cache and Save.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace Jallavex.Synchronization.Service.Settings
{
    /// <summary>
    /// The agent's settings, kept in the registry under SettingsRegKeys so that the overlay
    /// handler reads the same sync folder. Values set through the indexer are written by Save.
    /// </summary>
    public class SettingsManager
    {
        /// <summary>
        /// Maps each setting key to the registry key path and value name passed to
        /// Registry.GetValue and SetValue. Only these keys are loaded and saved.
        /// </summary>
        private static readonly Dictionary<string, string[]> registryNames = new Dictionary<string, string[]>
        {
            { SettingKeys.Username, new[] { SettingsRegKeys.RegKeyUsername, SettingsRegKeys.RegUsername } },
            { SettingKeys.token, new[] { SettingsRegKeys.RegKeyToken, SettingsRegKeys.RegToken } },
            { SettingKeys.folder, new[] { SettingsRegKeys.RegKeySyncFolder, SettingsRegKeys.RegSyncFolder } },
            { SettingKeys.LastLogin, new[] { SettingsRegKeys.RegKeyLogin, SettingsRegKeys.RegLogin } },
            { SettingKeys.Organization, new[] { SettingsRegKeys.RegKeyOrganization, SettingsRegKeys.RegOrganization } },
        };

        private static readonly object sync = new object();
        private static SettingsManager current;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static SettingsManager Current
        {
            get
            {
                lock (sync)
                {
                    if (current == null)
                    {
                        current = new SettingsManager();
                        foreach (var setting in registryNames)
                            current.values[setting.Key] = Registry.GetValue(setting.Value[0], setting.Value[1], null) as string;
                    }
                    return current;
                }
            }
        }

        public string this[string key]
        {
            get
            {
                lock (sync)
                {
                    string value;
                    // An unknown key reads as null rather than throwing.
                    return values.TryGetValue(key, out value) ? value : null;
                }
            }
            set
            {
                lock (sync)
                    values[key] = value;
            }
        }

        public static void Save()
        {
            lock (sync)
            {
                foreach (var setting in registryNames)
                {
                    // Current takes the lock that is already held here, which Monitor allows on
                    // the same thread.
                    string value = Current[setting.Key];
                    // Null values are skipped, so a setting set to null leaves its registry value
                    // unchanged.
                    if (value != null)
                        Registry.SetValue(setting.Value[0], setting.Value[1], value);
                }
            }
        }
    }
}
