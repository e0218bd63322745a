// Stand-in for the product's gateway server, written from the client's calls.
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Xml;

namespace Jallavex.Gateway.Stub;

// Hosts the service and turns repository changes into instant messages for the listener.
// Stop then Start works; the service object, and so its tokens, stays the same.
public class GatewayHost : IDisposable
{
    const string Folder = Repository.FolderFamilyCode, Modified = "MODIFIED", FileVersion = "SYNC_FILE_VERSION";
    static readonly Regex PartFile = new(@"^\..+\.[0-9a-f]{32}\.part$");
    readonly object gate = new();
    readonly Dictionary<string, (DateTime at, bool created)> pending = new();
    readonly HashSet<string> knownFolders = new();
    ServiceHost host;
    FileSystemWatcher watcher;
    ManualResetEvent stopping;
    BlockingCollection<SyncInstantMessage> outbox;

    public GatewayHost(GatewaySettings settings)
    {
        Settings = settings;
        Repository = new Repository(settings);
        Service = new JallavexSyncServiceStub(settings, Repository);
    }

    public GatewaySettings Settings { get; }
    public Repository Repository { get; }
    public JallavexSyncServiceStub Service { get; }
    // Raised on the sending thread for each instant message, before it is sent.
    public event Action<SyncInstantMessage> MessageRaised;

    public void Start()
    {
        lock (gate)
        {
            if (host != null) return;
            foreach (var t in Settings.Organizations.Keys) Directory.CreateDirectory(Repository.TenantRoot(t));
            lock (knownFolders)
            {
                knownFolders.Clear();
                knownFolders.UnionWith(Directory.GetDirectories(Repository.Root, "*", SearchOption.AllDirectories));
            }
            host = new ServiceHost(Service, new Uri(Settings.ServiceAddress));
            host.AddServiceEndpoint(typeof(IJallavexSyncService),
                new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, ReaderQuotas = XmlDictionaryReaderQuotas.Max }, "");
            host.Open();
            if (!string.IsNullOrEmpty(Settings.ListenerAddress))
            {
                var (box, to) = (outbox = new BlockingCollection<SyncInstantMessage>(), new EndpointAddress(Settings.ListenerAddress));
                new Thread(() => SendLoop(box, to)) { IsBackground = true }.Start();
            }
            watcher = new FileSystemWatcher(Repository.Root) { IncludeSubdirectories = true };
            watcher.Created += (o, e) => Note(e.FullPath, true);
            watcher.Changed += (o, e) => Note(e.FullPath, false);
            watcher.Deleted += (o, e) => Note(e.FullPath, false);
            watcher.Renamed += (o, e) => { Note(e.OldFullPath, false); Note(e.FullPath, true); };
            watcher.Error += (o, e) => Console.WriteLine("Watcher: " + e.GetException().Message);
            watcher.EnableRaisingEvents = true;
            // A thread of its own: a timer on the busy thread pool can lag by seconds under Mono.
            var stop = stopping = new ManualResetEvent(false);
            new Thread(() => { while (!stop.WaitOne(100)) Flush(); }) { IsBackground = true }.Start();
        }
    }

    public void Stop()
    {
        lock (gate)
        {
            if (host == null) return;
            watcher.Dispose();
            stopping.Set();
            try { host.Close(TimeSpan.FromSeconds(5)); } catch { host.Abort(); }
            outbox?.CompleteAdding();
            host = null; watcher = null; stopping = null; outbox = null;
            lock (pending) pending.Clear();
        }
    }

    public void Dispose() => Stop();

    void Note(string path, bool created)
    {
        lock (pending) pending[path] = (DateTime.UtcNow, created || (pending.TryGetValue(path, out var p) && p.created));
    }

    // Handles the paths quiet for the debounce time: what exists parents first, what is gone children first.
    void Flush()
    {
        List<KeyValuePair<string, (DateTime at, bool created)>> due;
        lock (pending)
        {
            var limit = DateTime.UtcNow.AddMilliseconds(-Settings.DebounceMilliseconds);
            due = pending.Where(p => p.Value.at <= limit).ToList();
            due.ForEach(p => pending.Remove(p.Key));
        }
        var paths = new HashSet<string>(due.Select(p => p.Key));
        foreach (var p in due.Select(p => new { p.Key, p.Value.created, gone = !File.Exists(p.Key) && !Directory.Exists(p.Key) })
                     .OrderBy(x => x.gone).ThenBy(x => x.gone ? -x.Key.Length : x.Key.Length))
            try { Raise(p.Key, p.created, paths); } catch (Exception e) { Console.WriteLine("Watcher " + p.Key + ": " + e.Message); }
    }

    // One settled path -> its instant message(s), from what is there now.
    void Raise(string path, bool created, HashSet<string> due)
    {
        if (!path.StartsWith(Repository.Root + Path.DirectorySeparatorChar, StringComparison.Ordinal)) return;
        if (PartFile.IsMatch(Path.GetFileName(path))) return; // the S3 stand-in writes ".<name>.<guid>.part", then renames it
        var segments = path.Substring(Repository.Root.Length + 1).Split(Path.DirectorySeparatorChar);
        if (segments.Length < 2 || !long.TryParse(segments[0], out var t) || !Settings.Organizations.ContainsKey(t)) return; // not a tenant's
        bool isDir = Directory.Exists(path), isFile = File.Exists(path), wasDir;
        lock (knownFolders)
        {
            wasDir = knownFolders.Contains(path);
            if (isDir) knownFolders.Add(path);
            else knownFolders.RemoveWhere(d => d == path || d.StartsWith(path + Path.DirectorySeparatorChar, StringComparison.Ordinal));
        }
        string top = segments[1];
        var topId = Repository.IdOf(t, top);
        if (segments.Length == 2)
        {
            if (isDir) { if (created || !wasDir) Send(Folder, topId, top, "SET", ""); }
            else if (wasDir) Send(Folder, topId, top, "UNSET", "");
            else Send(Repository.DocumentFamilyCode, topId, Path.GetFileNameWithoutExtension(top), isFile ? Modified : "UNSET", "");
        }
        else if (isDir)
        {
            if (created || !wasDir) // files moved in with a folder raise no events of their own
                foreach (var f in Repository.Documents(path).Where(f => !due.Contains(f)))
                    Send(Folder, topId, top, Modified, FileVersion, Repository.NewEvent(t, Repository.Relative(t, f)));
        }
        else Send(Folder, topId, top, Modified, isFile ? FileVersion : "DELETE_FILE", Repository.NewEvent(t, string.Join("/", segments.Skip(1))));
    }

    void Send(string family, Guid id, string name, string operation, string subType, Guid eventId = default(Guid))
    {
        Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} Instant message: {family} {id} '{name}' {operation} {subType} {eventId}");
        try
        {
            outbox?.Add(new SyncInstantMessage
            {
                SyncedObjectFamilyCode = family, SyncedObjectId = id, SyncedObjectDisplayName = name, ExternalToken = "",
                EventOperationCode = operation, EventSubType = subType, SyncedEventId = eventId,
            });
        }
        catch (InvalidOperationException) { } // stopped meanwhile
    }

    // Sends in order; a failure is logged and the message dropped. Under Mono a failed channel disposes its factory, so a new one is made.
    void SendLoop(BlockingCollection<SyncInstantMessage> box, EndpointAddress to)
    {
        ChannelFactory<IJallavexListener> factory = null;
        foreach (var m in box.GetConsumingEnumerable())
        {
            IJallavexListener channel = null;
            try
            {
                MessageRaised?.Invoke(m);
                factory = factory ?? new ChannelFactory<IJallavexListener>(new BasicHttpBinding { SendTimeout = TimeSpan.FromSeconds(10) }, to);
                channel = factory.CreateChannel();
                channel.Notify(m);
                ((IClientChannel)channel).Close();
            }
            catch (Exception e)
            {
                (channel as IClientChannel)?.Abort();
                factory?.Abort();
                factory = null;
                Console.WriteLine("Listener " + to + ": " + e.Message);
            }
        }
        factory?.Abort();
    }
}
