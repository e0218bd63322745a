using System.Xml.Serialization;

namespace Jallavex.Synchronization.Service.SyncFilesList
{
    /// <summary>
    /// One synced file: kid the document id, pth the local path, ts the remote modification ticks
    /// of the synced version, fid the shared folder id, ext the external token, wid the local
    /// file id.
    /// </summary>
    public class jallavex_sync_filesItem
    {
        [XmlAttribute]
        public string kid { get; set; }
        [XmlAttribute]
        public string pth { get; set; }
        [XmlAttribute]
        public string ts { get; set; }
        [XmlAttribute]
        public string fid { get; set; }
        [XmlAttribute]
        public string ext { get; set; }
        [XmlAttribute]
        public string wid { get; set; }
    }
}
