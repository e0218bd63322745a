using System.Xml.Serialization;
using Jallavex.Synchronization.Service.SyncFilesList;

namespace Jallavex.Sync.Shared.DataContracts
{
    /// <summary>
    /// The files index in its XML form.
    /// </summary>
    [XmlRoot("jallavex_sync_files")]
    public class jallavex_sync_files
    {
        [XmlElement("item")]
        public jallavex_sync_filesItem[] items { get; set; } = new jallavex_sync_filesItem[0];
    }
}
