/*
 * Stops a running synchronizer process, runs the upgrade through IUpgrade, logs the outcome via
 * LoggerManager and relaunches the process from its own executable path. Main works in order: find
 * and kill the process, upgrade, log, restart. The path captured before the kill is the only state
 * carried across these steps. Two helpers stop or start a Windows service by name, waiting for the
 * target status and logging instead of throwing.
 */
using System;
using JallavexUpgradeProject;
using JallavexUpgradeProject.Logger;
using System.ServiceProcess;
using System.Diagnostics;


namespace ConsoleProject
{
    class Program
    {
        /// <summary>
        /// Compared as a prefix against lowercased process names, so it must stay lowercase; a
        /// process named jallavex.synchronizer.host would also match.
        /// </summary>
        private const string SYNCHRONIZER_PROCESS_NAME = "jallavex.synchronizer";
        private const string WINDOWS_SERVICE_PROCESS_NAME = "Jallavex Synchronization Service";
        private const string MSG_DOUPGRADE_SUCCEED = "The sources were updated.";
        private const string MSG_DOUPGRADE_FAILED = "The sources weren't updated.";
        private const string MSG_START_SERVICE = "Couldn't start the windows service.";
        private const string MSG_STOP_SERVICE = "Couldn't stop the windows service.";
        private const string MSG_START_PROCESS = "Couldn't start the process.";
        private const string MSG_STOP_PROCESS = "Couldn't stop the process.";
        /// <summary>
        /// Milliseconds, so 60000 is one minute.
        /// </summary>
        private const int TIMEOUT = 60000;      

        static void Main(string[] args)
        {
            IUpgrade upgrade = new Upgrade();
            string processPath = string.Empty;
            bool synchronizerStopped = false;
            Process[] processes = Process.GetProcesses();

            foreach (Process process in processes)
            {
                if (process.ProcessName.ToLower().StartsWith(SYNCHRONIZER_PROCESS_NAME))
                {
                    // Modules[0] is the main module, whose FileName is the executable path; it is
                    // read before Kill so the process can be started again later.
                    processPath = process.Modules[0].FileName;
                    process.Kill();                    
                    // Kill only starts the ending, so the upgrade waits until the process and its
                    // locks on the files are gone.
                    process.WaitForExit(TIMEOUT);
                    synchronizerStopped = true;
                    // Only the first matching process is stopped and later relaunched.
                    break;
                }
            }
           
            if (!synchronizerStopped) 
            {
                LoggerManager.WriteMessage(MSG_DOUPGRADE_SUCCEED, EventLogEntryType.Information);
            }
            if (upgrade.DoUpgrade())
            {
                LoggerManager.WriteMessage(MSG_DOUPGRADE_SUCCEED, EventLogEntryType.Information);
            }
            else 
            {
                LoggerManager.WriteMessage(MSG_DOUPGRADE_FAILED, EventLogEntryType.Information);
            }

            // processPath stays empty when no synchronizer was found, so nothing is started;
            // otherwise the same executable restarts whether or not the upgrade succeeded.
            if (!string.IsNullOrEmpty(processPath))
            {
                Process.Start(processPath);
            }
        }
       
        /// <summary>
        /// Waits until the service reports Stopped or the timeout passes; any exception, including
        /// the wait timing out, is caught and logged.
        /// </summary>
        private static void StopService(string serviceName, int timeoutMilliseconds)
        {
            ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch
            {               
                LoggerManager.WriteMessage(MSG_STOP_SERVICE, EventLogEntryType.Information);
            }
        }
        /// <summary>
        /// Starts the service and waits for Running, logging a fixed message instead of throwing if
        /// the start or the wait fails.
        /// </summary>
        private static void StartService(string serviceName, int timeoutMilliseconds)
        {
            ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch
            {              
                LoggerManager.WriteMessage(MSG_START_SERVICE, EventLogEntryType.Information);
            }
        }
    }
}
