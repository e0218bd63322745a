// Stand-in for the product's gateway server, written from the client's calls.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Amazon.S3;
using Amazon.S3.Model;

namespace Jallavex.Gateway.Stub;

// Root/<tenant id>/: each top-level folder a shared folder, every file below it one of its documents,
// each top-level file one of the user's own documents. "rel" paths are tenant-relative with '/'.
public class Repository
{
    public const string DocumentFamilyCode = "DOCUMENT", FolderFamilyCode = "FOLDER";
    static readonly char Sep = Path.DirectorySeparatorChar;
    readonly ConcurrentDictionary<Guid, (long tenant, string rel)> events = new();
    readonly GatewaySettings settings;

    // The settings are read on each use, so storage and permissions can be switched while the host runs.
    public Repository(GatewaySettings settings) { Root = Path.GetFullPath(settings.RepositoryFolder); this.settings = settings; }

    public string Root { get; }
    public StorageAccessInfo Storage => settings.Storage;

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
            [Folders.Base.Owner] = (settings.FolderOwners.TryGetValue(name, out var o) ? o : owner).ToLowerInvariant(),
            [Folders.Base.IsVault] = settings.VaultFolders.Contains(name).ToString(),
            [AssetAccessLink.AllowUpload] = (!settings.NoUploadFolders.Contains(name)).ToString(),
            [GatewayKeys.FamilyCode] = FolderFamilyCode,
        };
    }

    public Dictionary<string, string> DocumentInfo(long t, string file)
    {
        var rel = Relative(t, file);
        var segments = rel.Split('/');
        var own = segments.Length == 1;
        var id = IdOf(t, rel);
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
            [Assets.Base.IsAssetFrozen] = settings.FrozenDocuments.Contains(rel).ToString(),
            [AssetAccessLink.AllowDownload] = (!settings.NoDownloadDocuments.Contains(rel)).ToString(),
            [AssetAccessLink.AllowUpdateVersions] = "True",
            [Assets.Base.AttachedFolderID] = (own ? Guid.Empty : IdOf(t, segments[0])).ToString(),
            [GatewayKeys.ExternalToken] = "",
            [GatewayKeys.FamilyCode] = DocumentFamilyCode,
        };
    }

    // Event id -> the file it is about, for GetSyncFolderInfo(eventId).
    public Guid NewEvent(long t, string rel) { var id = Guid.NewGuid(); events[id] = (t, rel); return id; }
    public string EventFile(long t, Guid eventId) => events.TryGetValue(eventId, out var e) && e.tenant == t ? FullPath(t, e.rel) : null;

    // Storage: only these know LOCAL from AWS. With AWS the repository lies in the bucket's folder of the S3
    // stand-in (<JALLAVEX_S3_ROOT>/<AWSAppBucket>/...), a file's key is its path below that folder with '/',
    // and content goes through the S3 client; the listing still reads the folder.
    bool IsLocal => (Storage.StorageType ?? "LOCAL").ToUpperInvariant() switch
    {
        "LOCAL" => true, "AWS" => false,
        _ => throw new NotSupportedException("Storage type " + Storage.StorageType + " is not served by the gateway stand-in"),
    };
    AmazonS3Client S3() => new AmazonS3Client(Storage.AWSAccessKey, Storage.AWSSecretKey);

    public string Key(string file)
    {
        var bucket = Path.GetFullPath(Path.Combine(AmazonS3Client.Root, Storage.AWSAppBucket ?? "")) + Sep;
        if (!file.StartsWith(bucket, StringComparison.Ordinal))
            throw new InvalidOperationException("With AWS storage the repository must lie in the bucket's folder " + bucket);
        return file.Substring(bucket.Length).Replace(Sep, '/');
    }

    // FILE_PATH: the repository file's absolute path (LOCAL) or its object key.
    public string StorageReference(long t, string file) => IsLocal ? file : Key(file);

    // Moves an upload from its temp path (LOCAL) or its key under AWSTempFolder (AWS) into a repository file.
    public void Store(string reference, string file)
    {
        if (IsLocal)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var content = File.OpenRead(reference))
            using (var target = new FileStream(file, FileMode.Create, FileAccess.Write)) content.CopyTo(target);
            File.Delete(reference);
            return;
        }
        var temp = (Storage.AWSTempFolder ?? "").Trim('/');
        if (temp.Length > 0 && !reference.StartsWith(temp + "/", StringComparison.Ordinal))
            throw new InvalidOperationException("The upload " + reference + " is not under the temp folder " + temp);
        string bucket = Storage.AWSAppBucket, key = Key(file);
        using (var s3 = S3())
        {
            s3.CopyObject(new CopyObjectRequest { SourceBucket = bucket, SourceKey = reference, DestinationBucket = bucket, DestinationKey = key }).Dispose();
            s3.DeleteObject(new DeleteObjectRequest { BucketName = bucket, Key = reference }).Dispose();
        }
    }
}
