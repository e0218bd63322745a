/*
 * String constants naming registry values and the keys that hold them, in groups of four per
 * setting: a value name, a full path under HKEY_LOCAL_MACHINE, the same path without the hive
 * name, and a path under Wow6432Node. Every group points at the same key, so only the value names
 * differ between settings.
 */
using System.IO;
using Jallavex.Synchronization.Service.Utilities;

namespace Jallavex.Synchronization.Service.Settings
{
    /// <summary>
    /// Holds only constants, so members are read through the type name and no instance is needed.
    /// </summary>
    public struct SettingsRegKeys
    {
        /// <summary>
        /// Value name for the sync directory, paired with the three key paths that follow it.
        /// </summary>
        public const string RegSyncFolder = "Sync Directory";

        public const string RegKeySyncFolder = @"HKEY_LOCAL_MACHINE\SOFTWARE\Jallavex\Jallavex Synchronizer";

        /// <summary>
        /// Same key as the full path above, but without the hive prefix, written relative to
        /// HKEY_LOCAL_MACHINE.
        /// </summary>
        public const string RegKeySyncFolderSub = @"SOFTWARE\Jallavex\Jallavex Synchronizer";

        /// <summary>
        /// On 64-bit Windows, registry access under SOFTWARE by 32-bit processes is redirected to
        /// Wow6432Node, so this path reaches that view of the key.
        /// </summary>
        public const string RegKeySyncFolder64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Jallavex\Jallavex Synchronizer";

        public const string RegToken = "Token";

        public const string RegKeyToken = @"HKEY_LOCAL_MACHINE\SOFTWARE\Jallavex\Jallavex Synchronizer";

        public const string RegKeyTokenSub = @"SOFTWARE\Jallavex\Jallavex Synchronizer";

        public const string RegKeyToken64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Jallavex\Jallavex Synchronizer";

        public const string RegUsername = "Username";

        public const string RegKeyUsername = @"HKEY_LOCAL_MACHINE\SOFTWARE\Jallavex\Jallavex Synchronizer";

        public const string RegKeyUsernameSub = @"SOFTWARE\Jallavex\Jallavex Synchronizer";

        public const string RegKeyUsername64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Jallavex\Jallavex Synchronizer";

        /// <summary>
        /// The name of the registry key that stores the current user's login name
        /// </summary>
        public const string RegLogin = "Login";

        /// <summary>
        /// Identical to the key paths of every other setting in this struct.
        /// </summary>
        public const string RegKeyLogin = @"HKEY_LOCAL_MACHINE\SOFTWARE\Jallavex\Jallavex Synchronizer";

        /// <summary>
        /// The local registry folder within which the login folder resides (subkey syntax)
        /// </summary>
        public const string RegKeyLoginSub = @"SOFTWARE\Jallavex\Jallavex Synchronizer";

        /// <summary>
        /// The 64 bit registry folder within which the login folder resides
        /// </summary>
        public const string RegKeyLogin64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Jallavex\Jallavex Synchronizer";

        /// <summary>
        /// Channel and Organization follow the same four-constant pattern as the groups above.
        /// </summary>
        public const string RegChannel = "Channel";

        public const string RegKeyChannel = @"HKEY_LOCAL_MACHINE\SOFTWARE\Jallavex\Jallavex Synchronizer";

        public const string RegKeyChannelSub = @"SOFTWARE\Jallavex\Jallavex Synchronizer";

        public const string RegKeyChannel64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Jallavex\Jallavex Synchronizer";

        public const string RegOrganization = "Organization";

        public const string RegKeyOrganization = @"HKEY_LOCAL_MACHINE\SOFTWARE\Jallavex\Jallavex Synchronizer";

        public const string RegKeyOrganizationSub = @"SOFTWARE\Jallavex\Jallavex Synchronizer";

        public const string RegKeyOrganization64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Jallavex\Jallavex Synchronizer";
    }
}
