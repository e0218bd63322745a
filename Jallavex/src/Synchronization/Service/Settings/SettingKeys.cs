/*
 * Lowercase string keys for username, token, folder, last login and organization; LastLogin's
 * value is "login".
 */
namespace Jallavex.Synchronization.Service.Settings
{
    public struct SettingKeys
    {
        public const string Username = "username";
        public const string token = "token";
        public const string folder = "folder";
        public const string LastLogin = "login";
        public const string Organization = "organization";
    }
}
