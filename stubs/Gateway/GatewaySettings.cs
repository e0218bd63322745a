// Stand-in for the product's gateway server, written from the client's calls.
using System.Collections.Specialized;
using System.Globalization;

namespace Jallavex.Gateway.Stub;

// What the stand-in serves; Program fills it from appSettings, tests build it directly.
public class GatewaySettings
{
    public string ServiceAddress { get; set; } = "http://127.0.0.1:8733/JallavexSyncService";
    // The client's listener; null or empty sends no instant messages.
    public string ListenerAddress { get; set; } = "http://127.0.0.1:8734/JallavexListener";
    // Holds one folder per organization id; a relative path is taken from the current folder.
    public string RepositoryFolder { get; set; } = "repository";
    // "name:password" entries.
    public List<string> Users { get; set; } = new();
    public Dictionary<long, string> Organizations { get; set; } = new();
    // Shared folder name -> its owner; a folder not named here is owned by the session's user.
    public Dictionary<string, string> FolderOwners { get; set; } = new();
    // Shared folder names.
    public List<string> VaultFolders { get; set; } = new();
    public List<string> NoUploadFolders { get; set; } = new();
    // Document paths relative to the tenant folder, with '/'.
    public List<string> FrozenDocuments { get; set; } = new();
    public List<string> NoDownloadDocuments { get; set; } = new();
    public StorageAccessInfo Storage { get; set; } = new() { StorageType = "LOCAL" };
    public string SynchronizationServiceVersion { get; set; } = "1.0.0.0";
    public string SynchronizationDesktopVersion { get; set; } = "1.0.0.0";
    public string DownloadURL { get; set; } = "";
    public int DebounceMilliseconds { get; set; } = 500;

    public static GatewaySettings FromAppSettings(NameValueCollection appSettings, string baseFolder)
    {
        var settings = new GatewaySettings();
        Func<string, string, string> get = (key, defaultValue) => string.IsNullOrWhiteSpace(appSettings[key]) ? defaultValue : appSettings[key].Trim();
        settings.ServiceAddress = get("JallavexSyncService", settings.ServiceAddress);
        settings.ListenerAddress = get("JallavexListener", settings.ListenerAddress);
        settings.RepositoryFolder = Path.GetFullPath(Path.Combine(baseFolder, get("Repository", "repository")));
        settings.Users = List(appSettings["Users"]).ToList();
        foreach (var (key, value) in Pairs(appSettings["Organizations"]))
            settings.Organizations[long.Parse(key, CultureInfo.InvariantCulture)] = value;
        foreach (var (key, value) in Pairs(appSettings["FolderOwners"]))
            settings.FolderOwners[key] = value;
        settings.VaultFolders = List(appSettings["VaultFolders"]).ToList();
        settings.NoUploadFolders = List(appSettings["NoUploadFolders"]).ToList();
        settings.FrozenDocuments = List(appSettings["FrozenDocuments"]).ToList();
        settings.NoDownloadDocuments = List(appSettings["NoDownloadDocuments"]).ToList();
        foreach (var property in typeof(StorageAccessInfo).GetProperties()) // keys: the property names
            property.SetValue(settings.Storage, get(property.Name, property.Name == nameof(StorageAccessInfo.StorageType) ? "LOCAL" : ""));
        settings.SynchronizationServiceVersion = get(nameof(SynchronizationServiceVersion), settings.SynchronizationServiceVersion);
        settings.SynchronizationDesktopVersion = get(nameof(SynchronizationDesktopVersion), settings.SynchronizationDesktopVersion);
        settings.DownloadURL = get(nameof(DownloadURL), settings.DownloadURL);
        return settings;
    }

    static IEnumerable<string> List(string value) =>
        (value ?? "").Split(';').Select(x => x.Trim()).Where(x => x.Length > 0);

    // "key=value" entries.
    static IEnumerable<(string, string)> Pairs(string value) =>
        List(value).Select(x => (x.Substring(0, x.IndexOf('=')).Trim(), x.Substring(x.IndexOf('=') + 1).Trim()));
}
