// Stand-in for the product's gateway server, written from the client's calls.
using System.Collections.Concurrent;
using Jallavex.Gateway.WS.Sync;

namespace Jallavex.Gateway.Stub;

// IJallavexSyncService over a Repository. Tokens live as long as this object.
[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
public class JallavexSyncServiceStub(GatewaySettings settings, Repository repository) : IJallavexSyncService
{
    public const string NotInContext = "APP10186 The document does not belong to the current user's context";
    const string BadToken = "The session token is not valid";
    readonly ConcurrentDictionary<string, string> globalTokens = new();
    readonly ConcurrentDictionary<string, (string user, long tenant)> sessions = new();

    static string NewToken() => Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
    bool TryGetSession(string token, out (string user, long tenant) s) { s = default; return token != null && sessions.TryGetValue(token, out s); }

    public AuthenticationResult UserAuthenticationGlobal(string username, string password)
    {
        var user = settings.Users.Select(u => u.Split(new[] { ':' }, 2)).FirstOrDefault(u =>
            u.Length == 2 && string.Equals(u[0], username, StringComparison.OrdinalIgnoreCase) && u[1] == password);
        if (user == null) return null;
        var token = NewToken();
        globalTokens[token] = user[0];
        return new AuthenticationResult { Token = token, Organizations = new Dictionary<long, string>(settings.Organizations) };
    }

    public string UserAuthenticationLocalPublic(long actualTenantId, string token)
    {
        if (token == null || !globalTokens.TryGetValue(token, out var user) || !settings.Organizations.ContainsKey(actualTenantId)) return null;
        var session = NewToken();
        sessions[session] = (user, actualTenantId);
        return session;
    }

    public void Ping(string token) { if (!TryGetSession(token, out _)) throw new FaultException(BadToken); }

    public LatestVersionDetails GetLatestVersionDetails() => new LatestVersionDetails
    {
        SynchronizationServiceVersion = settings.SynchronizationServiceVersion,
        SynchronizationDesktopVersion = settings.SynchronizationDesktopVersion,
        DownloadURL = settings.DownloadURL,
    };

    public SyncFolderInfo GetSyncFolderInfo(string token, Guid folderId, Guid eventId, bool withAllFiles)
    {
        if (!TryGetSession(token, out var s)) throw new FaultException(BadToken);
        var t = s.tenant;
        var files = new List<IDictionary<string, string>>();
        if (folderId == Guid.Empty) // the root: shared folders and own documents
        {
            files.AddRange(repository.SharedFolders(t).Select(d => repository.FolderInfo(t, d, s.user)));
            files.AddRange(repository.OwnDocuments(t).Select(f => repository.DocumentInfo(t, f)));
            return new SyncFolderInfo { Files = files, Result = new Dictionary<string, string>
            {
                [Folders.Base.ObjectId] = Guid.Empty.ToString(), [Folders.Base.FolderName] = "",
                [Assets.Base.DirectoryPath] = "", [Folders.Base.Owner] = s.user.ToLowerInvariant(),
            } };
        }
        var folder = repository.FindFolder(t, folderId);
        if (folder == null) return new SyncFolderInfo { Files = files, Result = Error("APP10186 The folder does not belong to the current user's context") };
        var eventFile = withAllFiles ? null : repository.EventFile(t, eventId);
        files.AddRange(repository.Documents(folder).Where(f => withAllFiles || f == eventFile).Select(f => repository.DocumentInfo(t, f)));
        if (eventFile != null && !File.Exists(eventFile) && eventFile.StartsWith(folder + Path.DirectorySeparatorChar))
            files.Add(repository.DocumentInfo(t, eventFile)); // the event removed it: it is still named
        return new SyncFolderInfo { Result = repository.FolderInfo(t, folder, s.user), Files = files };
    }

    public JallavexGenericResult FillValues(string token, string key, string[] parameters = null)
    {
        if (!TryGetSession(token, out var s)) return new JallavexGenericResult { Result = Error("SEC10001 " + BadToken) };
        try { return new JallavexGenericResult { Result = Fill(s.tenant, key, parameters ?? new string[0]) }; }
        catch (Exception e) { Console.WriteLine("FillValues " + key + ": " + e); return new JallavexGenericResult { Result = Error("APP10000 " + e.Message) }; }
    }

    Dictionary<string, string> Fill(long t, string key, string[] parameters)
    {
        Func<int, string> at = i => i < parameters.Length ? parameters[i] ?? "" : "";
        switch (key)
        {
            case GatewayKeys.DocumentInfo: // [id, external token, folder id]
                return Document(t, at(0)) is string doc ? repository.DocumentInfo(t, doc) : Error(NotInContext);
            case GatewayKeys.StorageInfo:
                return typeof(StorageAccessInfo).GetProperties().ToDictionary( // keys: the property names
                    x => x.Name, x => (string)x.GetValue(repository.Storage) ?? "");
            case GatewayKeys.UploadDocument: // [temp path or key, file name, shared folder id, folder path]
                var segments = at(3).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).Where(x => x != "." && x != "..");
                var folder = Guid.TryParse(at(2), out var folderId) && folderId != Guid.Empty ? repository.FindFolder(t, folderId) : null;
                // The path's first segment is the client's name for the shared folder, which may differ from the server's.
                var dir = Path.Combine((folder != null ? segments.Skip(1).Prepend(folder) : segments.Prepend(repository.TenantRoot(t))).ToArray());
                var name = Path.GetFileName(at(1).Replace('\\', '/'));
                if (name.Length == 0) return Error("APP10000 No file name");
                repository.Store(at(0), Path.Combine(dir, name));
                return repository.DocumentInfo(t, Path.Combine(dir, name));
            case GatewayKeys.UploadVersion: // [temp path or key, document id, external token]
                if (!(Document(t, at(1)) is string file)) return Error(NotInContext);
                repository.Store(at(0), file);
                return repository.DocumentInfo(t, file);
            default:
                return Error("APP10000 Unknown key " + key);
        }
    }

    string Document(long t, string id) => Guid.TryParse(id, out var g) ? repository.FindDocument(t, g) : null;
    static Dictionary<string, string> Error(string message) => new() { [GatewayKeys.Error] = message };
}
