/*
 * Reads a file's volume file index through the Win32 GetFileInformationByHandle call and returns
 * it as one 64-bit number.
 */
using System.Linq;

namespace Jallavex.Synchronization.Service.Utilities
{
	internal static class WinAPIFileIdentification
	{
		public static ulong GetUniqueFileId(string filePath)
		{
			try
			{
				WinAPI.BY_HANDLE_FILE_INFORMATION fileInfo = new WinAPI.BY_HANDLE_FILE_INFORMATION();
				System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
				// get a file handle, the easiest way is to take stream from FileInfo
				using (System.IO.FileStream fs = fi.Open(System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
				{
					WinAPI.GetFileInformationByHandle(fs.SafeFileHandle.DangerousGetHandle(), out fileInfo);
					fs.Close();
				}

				// The high half is shifted into the upper 32 bits, so high 1 and low 5 give
				// 4294967301.
				return ((ulong)fileInfo.FileIndexHigh << 32) + fileInfo.FileIndexLow;
			}
			catch
			{
				// Any failure, such as a missing or locked file, yields 0.
				return 0;
			}
		}
	}
}
