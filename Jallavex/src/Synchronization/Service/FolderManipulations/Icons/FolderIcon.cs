using System.IO;

namespace Jallavex.Synchronization.Service.FolderManipulations.Icons
{
    /// <summary>
    /// Gives a folder its own icon and info tip through the folder's desktop.ini.
    /// </summary>
    public class FolderIcon
    {
        private readonly string folderPath;

        public FolderIcon(string folderPath)
        {
            this.folderPath = folderPath;
        }

        private string IniPath
        {
            get { return Path.Combine(folderPath, "desktop.ini"); }
        }

        /// <summary>
        /// Writes desktop.ini as a hidden system file and marks the folder as a system folder, which
        /// is what makes the shell read the file.
        /// </summary>
        public void CreateFolderIcon(string iconPath, string infoTip)
        {
            Directory.CreateDirectory(folderPath);
            if (File.Exists(IniPath))
                File.SetAttributes(IniPath, FileAttributes.Normal);
            File.WriteAllLines(IniPath, new[] { "[.ShellClassInfo]", "IconResource=" + iconPath + ",0", "InfoTip=" + infoTip });
            File.SetAttributes(IniPath, FileAttributes.Hidden | FileAttributes.System);
            var folder = new DirectoryInfo(folderPath);
            folder.Attributes |= FileAttributes.System;
        }

        public void Remove()
        {
            if (File.Exists(IniPath))
            {
                File.SetAttributes(IniPath, FileAttributes.Normal);
                File.Delete(IniPath);
            }
            var folder = new DirectoryInfo(folderPath);
            if (folder.Exists)
                folder.Attributes &= ~FileAttributes.System;
        }
    }
}
