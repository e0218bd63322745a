/*
 * Starts the synchronizer: points the working directory at the executable's folder, copies an
 * embedded icon to disk if it is missing, starts the shared synchronization service, shows the
 * settings window, and stops the service once that window closes.
 */
using System;
using System.Windows.Forms;

namespace Jallavex.Synchronizer
{
    using System.IO;
    using System.Reflection;

    static class Program
    {
        static Jallavex.Synchronization.Service.JallavexSynchronizationService service = Jallavex.Synchronization.Service.JallavexSynchronizationService.Instance;


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            // Relative paths such as the icon path in MakePreChanges resolve against this
            // directory, so it must be set first.
            System.IO.Directory.SetCurrentDirectory
                (System.IO.Path.GetDirectoryName
                (asm.Location));

            // Any failure while writing the icon is ignored so startup continues.
            try
            {
                MakePreChanges();
            }
            catch { }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            service.OnStart(null);

            Application.Run(new SyncSettings());
            // Reached only after Application.Run returns, when the settings window closes.
            service.OnStop();
        }

        private static void MakePreChanges()
        {
            //Writes the folder icon to disk if it is not present
            if (!File.Exists("FolderIcon\\vault.ico"))
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                using (Stream strmIcon = asm.GetManifestResourceStream("Jallavex.Synchronizer.FolderIcon.vault.ico"))
                using (FileStream fs = File.Create("FolderIcon\\vault.ico"))
                {
                    // The buffer is sized to the resource's full length.
                    byte[] buf = new byte[strmIcon.Length];
                    strmIcon.Read(buf, 0, (int)strmIcon.Length);
                    fs.Write(buf, 0, (int)strmIcon.Length);
                    fs.Flush();
                }
            }
        }


    }
}
