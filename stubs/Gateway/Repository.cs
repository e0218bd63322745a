// Stand-in for the product's gateway server, written from the client's calls.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace Jallavex.Gateway.Stub;

// Root/<tenant id>/: each top-level folder a shared folder, every file below it one of its documents,
// each top-level file one of the user's own documents. "rel" paths are tenant-relative with '/'.
public class Repository
{
    public const string DocumentFamilyCode = "DOCUMENT";
    static readonly char Sep = Path.DirectorySeparatorChar;
    readonly ConcurrentDictionary<Guid, (long tenant, string rel)> events = new();

    public Repository(string root, StorageAccessInfo storage) { Root = Path.GetFullPath(root); Storage = storage; }

    public string Root { get; }
    public StorageAccessInfo Storage { get; }

    // Stable ids: folders and documents alike, from tenant and path, so deleted paths have theirs too.
    public static Guid IdOf(long tenantId, string rel) => Hash(tenantId + "/" + rel.Replace(Sep, '/').Trim('/'));

    static Guid Hash(string text)
    {
        using (var md5 = MD5.Create()) return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
    }

    public string TenantRoot(long t) => Path.Combine(Root, t.ToString());
    public string Relative(long t, string full) => full.Substring(TenantRoot(t).Length).Replace(Sep, '/').Trim('/');
    public string FullPath(long t, string rel) => Path.Combine(TenantRoot(t), rel.Replace('/', Sep));
    public string[] SharedFolders(long t) => Directory.Exists(TenantRoot(t)) ? Directory.GetDirectories(TenantRoot(t)) : new string[0];
    public string[] OwnDocuments(long t) => Directory.Exists(TenantRoot(t)) ? Directory.GetFiles(TenantRoot(t)) : new string[0];
    public string[] Documents(string folder) => Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories) : new string[0];
    public string FindFolder(long t, Guid id) => SharedFolders(t).FirstOrDefault(d => IdOf(t, Relative(t, d)) == id);
    public string FindDocument(long t, Guid id) => Documents(TenantRoot(t)).FirstOrDefault(f => IdOf(t, Relative(t, f)) == id);

    public Dictionary<string, string> FolderInfo(long t, string folder, string owner)
    {
        var name = Path.GetFileName(folder);
        return new Dictionary<string, string>
        {
            [Folders.Base.ObjectId] = IdOf(t, name).ToString(),
            [Folders.Base.FolderName] = name,
            [Assets.Base.DirectoryPath] = name,
            [Folders.Base.Owner] = owner.ToLowerInvariant(),
            [Folders.Base.IsVault] = "False",
            [AssetAccessLink.AllowUpload] = "True",
            [GatewayKeys.FamilyCode] = GatewayKeys.FolderFamilyCode,
        };
    }

    public Dictionary<string, string> DocumentInfo(long t, string file)
    {
        var segments = Relative(t, file).Split('/');
        var own = segments.Length == 1;
        var id = IdOf(t, Relative(t, file));
        var ticks = File.GetLastWriteTimeUtc(file).Ticks.ToString();
        return new Dictionary<string, string>
        {
            [Folders.Base.ObjectId] = id.ToString(),
            [Assets.Base.AssetName] = Path.GetFileNameWithoutExtension(file),
            [VersionColumns.CurrentVersionExtension] = Path.GetExtension(file),
            [VersionColumns.CurrentVersionId] = Hash(id.ToString("N") + "/" + ticks).ToString(),
            [Assets.Base.DirectoryPath] = own ? "" : string.Join(Sep.ToString(), segments, 0, segments.Length - 1),
            [Assets.Base.FilePath] = StorageReference(t, file),
            [Assets.Base.ModificationDate] = ticks,
            [Assets.Base.IsAssetFrozen] = "False",
            [AssetAccessLink.AllowDownload] = "True",
            [AssetAccessLink.AllowUpdateVersions] = "True",
            [Assets.Base.AttachedFolderID] = (own ? Guid.Empty : IdOf(t, segments[0])).ToString(),
            [GatewayKeys.ExternalToken] = "",
            [GatewayKeys.FamilyCode] = DocumentFamilyCode,
        };
    }

    // Event id -> the file it is about, for GetSyncFolderInfo(eventId).
    public Guid NewEvent(long t, string rel) { var id = Guid.NewGuid(); events[id] = (t, rel); return id; }
    public string EventFile(long t, Guid eventId) => events.TryGetValue(eventId, out var e) && e.tenant == t ? FullPath(t, e.rel) : null;

    // Storage: only these know LOCAL from AWS, which is not served yet.
    bool IsLocal => string.Equals(Storage.StorageType ?? "LOCAL", "LOCAL", StringComparison.OrdinalIgnoreCase);
    Exception NotServed() => new NotSupportedException("Storage type " + Storage.StorageType + " is not served by the gateway stand-in yet");

    // FILE_PATH: the repository file's absolute path (LOCAL) or its object key.
    public string StorageReference(long t, string file) => IsLocal ? file : throw NotServed();
    // Uploaded content behind a temp path (LOCAL) or key.
    public Stream ReadContent(string reference) => IsLocal ? File.OpenRead(reference) : throw NotServed();
    public void DeleteContent(string reference) { if (IsLocal) File.Delete(reference); else throw NotServed(); }

    public void WriteContent(string file, Stream content)
    {
        if (!IsLocal) throw NotServed();
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        using (var target = new FileStream(file, FileMode.Create, FileAccess.Write)) content.CopyTo(target);
    }

    // Moves an upload from its temp place into a repository file.
    public void Store(string reference, string file)
    {
        using (var content = ReadContent(reference)) WriteContent(file, content);
        DeleteContent(reference);
    }
}
