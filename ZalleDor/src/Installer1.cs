/*
 * Registers this assembly's COM classes with RegAsm when the assembly is installed and unregisters
 * them when it is uninstalled. Install and Uninstall take the same steps: find RegAsm, switch to
 * the DLL's folder, then run it hidden with /codebase on the DLL. Install fails if RegAsm reports
 * an error, while Uninstall only waits for it.
 */
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Diagnostics;
using System.Configuration.Install;
using System.Security.Permissions;

namespace ZalleDor
{
    /// <summary>
    /// RunInstaller(true) lets installer tooling find and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class Installer1 : Installer
    {
        private IContainer components;

        public Installer1()
        {
            InitializeComponent();
        }

        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
        }

        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            string regasmPath = @"C:\Windows\Microsoft.NET\Framework64\v4.0.30319\RegAsm.exe";
            // The 64-bit framework RegAsm is tried first; if it is absent, the current runtime's
            // copy is used.
            if (!File.Exists(regasmPath))
            {
                regasmPath = RuntimeEnvironment.GetRuntimeDirectory() + "regasm.exe";
                // If no RegAsm is found, Install returns quietly and nothing is registered.
                if (!File.Exists(regasmPath)) return;
            }

            // Location is the path of the loaded DLL, which is the file registered.
            string dll = typeof(Installer1).Assembly.Location;

            Directory.SetCurrentDirectory(Path.GetDirectoryName(dll));
            // /codebase records the DLL's file path in the registry, so COM loads it from this
            // folder.
            ProcessStartInfo processStartInfo = new ProcessStartInfo(regasmPath, @"/silent /codebase """ + dll + @"""");
            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Install waits for the registration, and a failed one fails the install.
            using (Process regasm = Process.Start(processStartInfo))
            {
                regasm.WaitForExit();
                if (regasm.ExitCode != 0)
                    throw new InstallException("RegAsm exited with code " + regasm.ExitCode + ".");
            }
        }




        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);

            string regasmPath = @"C:\Windows\Microsoft.NET\Framework64\v4.0.30319\RegAsm.exe";
            if (!File.Exists(regasmPath))
            {
                regasmPath = RuntimeEnvironment.GetRuntimeDirectory() + "regasm.exe";
                // As in Install, a missing RegAsm skips the unregistration quietly.
                if (!File.Exists(regasmPath)) return;
            }

            string dll = typeof(Installer1).Assembly.Location;
            Directory.SetCurrentDirectory(Path.GetDirectoryName(dll));
            // /u removes the entries that the matching Install call wrote.
            ProcessStartInfo processStartInfo = new ProcessStartInfo(regasmPath, @"/u /silent /codebase """ + dll + @"""");
            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Uninstall waits, so the entries are removed before the DLL's files are.
            using (Process regasm = Process.Start(processStartInfo))
                regasm.WaitForExit();
        }

        /// <summary>
        /// Frees the container created in InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
    
}
