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
    public StorageAccessInfo Storage { get; set; } = new() { StorageType = "LOCAL" };
    public string SynchronizationServiceVersion { get; set; } = "1.0.0.0";
    public string SynchronizationDesktopVersion { get; set; } = "1.0.0.0";
    public string DownloadURL { get; set; } = "";
    public int DebounceMilliseconds { get; set; } = 500;

    public static GatewaySettings FromAppSettings(NameValueCollection a, string baseFolder)
    {
        var s = new GatewaySettings();
        Func<string, string, string> get = (key, def) => string.IsNullOrWhiteSpace(a[key]) ? def : a[key].Trim();
        s.ServiceAddress = get("JallavexSyncService", s.ServiceAddress);
        s.ListenerAddress = get("JallavexListener", s.ListenerAddress);
        s.RepositoryFolder = Path.GetFullPath(Path.Combine(baseFolder, get("Repository", "repository")));
        s.Users = List(a["Users"]).ToList();
        foreach (var o in List(a["Organizations"]))
        {
            var i = o.IndexOf('=');
            s.Organizations[long.Parse(o.Substring(0, i).Trim(), CultureInfo.InvariantCulture)] = o.Substring(i + 1).Trim();
        }
        foreach (var p in typeof(StorageAccessInfo).GetProperties()) // keys: the property names
            p.SetValue(s.Storage, get(p.Name, p.Name == nameof(StorageAccessInfo.StorageType) ? "LOCAL" : ""));
        s.SynchronizationServiceVersion = get(nameof(SynchronizationServiceVersion), s.SynchronizationServiceVersion);
        s.SynchronizationDesktopVersion = get(nameof(SynchronizationDesktopVersion), s.SynchronizationDesktopVersion);
        s.DownloadURL = get(nameof(DownloadURL), s.DownloadURL);
        return s;
    }

    static IEnumerable<string> List(string value) =>
        (value ?? "").Split(';').Select(x => x.Trim()).Where(x => x.Length > 0);
}
