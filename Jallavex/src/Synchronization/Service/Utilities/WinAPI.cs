/*
 * Declares the kernel32 call that fills BY_HANDLE_FILE_INFORMATION for an open file handle.
 */
using System;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace Jallavex.Synchronization.Service.Utilities
{
    internal static class WinAPI
    {
        /// <summary>
        /// Sequential layout makes the fields line up with the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BY_HANDLE_FILE_INFORMATION
        {
            public uint FileAttributes;
            public FILETIME CreationTime;
            public FILETIME LastAccessTime;
            public FILETIME LastWriteTime;
            public uint VolumeSerialNumber;
            public uint FileSizeHigh;
            public uint FileSizeLow;
            public uint NumberOfLinks;
            /// <summary>
            /// Together with VolumeSerialNumber, the high and low halves of the file index identify
            /// a file on its volume.
            /// </summary>
            public uint FileIndexHigh;
            public uint FileIndexLow;
        }

        /// <summary>
        /// SetLastError lets the caller read the error through Marshal.GetLastWin32Error after a
        /// false return.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetFileInformationByHandle(IntPtr hFile, out BY_HANDLE_FILE_INFORMATION lpFileInformation);
    }
}
