/*
 * A COM-visible icon overlay handler whose fixed GUID identifies it to COM; it changes only the
 * icon path, adding Sync.ico to the base folder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using ZalleDor;

namespace ZalleDor
{
    [Guid("182c247c-842c-4ed0-954f-b9fa35578826")]
    [ComVisible(true)]
    public class RenroLio : JallavexIconOverlayHandlers.JallavexOverlayHandlerBase
    {
        protected override string OverlayIconFilePath
        {
            get
            {
                return Path.Combine(base.OverlayIconFilePath, @"Sync.ico");
            }
        }
    }
}
