/*
 * The settings window of the synchronizer, built in code with fixed positions. Each button hands
 * its call to Run. Run disables the button, calls the engine on a pool thread and then checks
 * whether the change took. Back on the UI thread, it re-enables the button, shows the outcome and
 * refreshes the status. A two-second timer also refreshes the agent status and the latest synced
 * paths; it starts when the window loads and is disposed when it closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Jallavex.Synchronizer.WCF;

namespace Jallavex.Synchronizer
{
    /// <summary>
    /// The settings window: login, organization, sync folder, Sync now, and the engine's status and
    /// latest synced files, refreshed while it is open. It reaches the engine only through
    /// InternalCommunicationServiceClient, whose failures come back as fallbacks.
    /// </summary>
    public class SyncSettings : Form
    {
        /// <summary>
        /// The count passed to GetSyncedFiles on each refresh.
        /// </summary>
        private const int LatestFiles = 20;
        private readonly InternalCommunicationServiceClient client = new InternalCommunicationServiceClient();
        /// <summary>
        /// This is a Windows Forms timer, so Tick runs on the UI thread and RefreshStatus can touch
        /// the controls directly.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 2000 };
        internal readonly TextBox user = new TextBox(), password = new TextBox { UseSystemPasswordChar = true }, folder = new TextBox();
        // Items are tenant id -> name; the saved organization, whose id is not kept, has id -1.
        internal readonly ComboBox organizations = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Value" };
        internal readonly Button logIn = new Button { Text = "Log in" }, browse = new Button { Text = "Browse..." },
            setFolder = new Button { Text = "Set" }, syncNow = new Button { Text = "Sync now" };
        internal readonly Label message = new Label(), status = new Label();
        internal readonly ListBox files = new ListBox { HorizontalScrollbar = true };

        public SyncSettings()
        {
            Text = "Jallavex Synchronizer";
            ClientSize = new Size(520, 420);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Add(new Label { Text = "User name" }, 12, 15, 95);
            Add(user, 110, 12, 200);
            Add(new Label { Text = "Password" }, 12, 43, 95);
            Add(password, 110, 40, 200);
            // Add returns the control, so its event can be wired on the same line.
            Add(logIn, 320, 38, 90).Click += (s, e) => LogIn();
            Add(new Label { Text = "Organization" }, 12, 71, 95);
            // SelectionChangeCommitted fires only when the user picks an item, not when code sets
            // SelectedIndex as the constructor does below.
            Add(organizations, 110, 68, 200).SelectionChangeCommitted += (s, e) => PickOrganization();
            Add(new Label { Text = "Sync folder" }, 12, 99, 95);
            Add(folder, 110, 96, 200);
            Add(browse, 320, 94, 90).Click += (s, e) => Browse();
            Add(setFolder, 418, 94, 90).Click += (s, e) => SetFolder();
            Add(syncNow, 110, 124, 90).Click += (s, e) => SyncNow();
            Add(message, 12, 158, 496);
            // The status text spans two lines, so its label is made taller.
            Add(status, 12, 182, 496).Height = 34;
            Add(new Label { Text = "Latest synced files" }, 12, 220, 200);
            Add(files, 12, 244, 496).Height = 166;
            timer.Tick += (s, e) => RefreshStatus();

            // Fills the fields from the saved settings before the first status refresh.
            var settings = client.GetCurrentSettings();
            user.Text = settings.Username;
            folder.Text = settings.SyncFolder;
            if (!string.IsNullOrEmpty(settings.Organization))
                organizations.SelectedIndex = organizations.Items.Add(new KeyValuePair<long, string>(-1, settings.Organization));
            // A saved session token; the agent's status shows whether the gateway still accepts it.
            Say(settings.hasPassword ? "Saved login found." : "Not logged in: enter the user name and password.");
            RefreshStatus();
        }

        private T Add<T>(T control, int x, int y, int width) where T : Control
        {
            // Keeps the control's default height; callers change Height afterwards where needed.
            control.SetBounds(x, y, width, control.Height);
            Controls.Add(control);
            return control;
        }

        private void Say(string text, bool error = false)
        {
            message.Text = text;
            message.ForeColor = error ? Color.Firebrick : SystemColors.ControlText;
        }

        internal void LogIn()
        {
            // The texts are read here on the UI thread, before the work moves to a pool thread.
            string name = user.Text, secret = password.Text;
            IDictionary<long, string> found = null;
            // found is null when the login gets no result and empty when the user has no
            // organization. Both cases become messages, while done fills the list with whatever
            // came back.
            Run(logIn, "Logging in...", () => found = client.SetUserCredentials(name, secret), "Logged in: pick an organization.",
                () => found == null ? "Login refused: wrong user name or password, or the gateway did not answer."
                    : found.Count == 0 ? "Logged in, but the user has no organization." : null,
                () =>
                {
                    organizations.Items.Clear();
                    // A null result clears the list and adds nothing.
                    foreach (var organization in found ?? new Dictionary<long, string>())
                        organizations.Items.Add(organization);
                });
        }

        internal void PickOrganization()
        {
            // The cast holds because every item added to the list is a KeyValuePair<long, string>.
            var picked = (KeyValuePair<long, string>)organizations.SelectedItem;
            // Key -1 marks the saved organization, which has no id to send.
            if (picked.Key < 0)
                return;
            // SetOrganization reports nothing: the saved settings tell whether it took.
            Run(organizations, "Setting the organization...", () => client.SetOrganization(picked.Key, picked.Value),
                "Organization set: " + picked.Value + ".",
                () => client.GetCurrentSettings().Organization == picked.Value ? null : "The organization was not set (see the event log).");
        }

        private void Browse()
        {
            // The dialog opens at the folder typed so far.
            using (var dialog = new FolderBrowserDialog { SelectedPath = folder.Text })
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    folder.Text = dialog.SelectedPath;
        }

        private void SetFolder()
        {
            // The trimmed path is both sent and compared afterwards with the saved folder.
            string path = folder.Text.Trim();
            if (path.Length == 0)
            {
                Say("Choose a folder first.", true);
                return;
            }
            Run(setFolder, "Setting the sync folder...", () => client.SetSyncFolder(path), "Sync folder set: " + path,
                () => client.GetCurrentSettings().SyncFolder == path ? null : "The sync folder was not set (see the event log).");
        }

        private void SyncNow()
        {
            // Checks the saved settings rather than the fields, so a folder typed but not yet set
            // does not count.
            var settings = client.GetCurrentSettings();
            if (!settings.hasPassword || string.IsNullOrEmpty(settings.SyncFolder))
            {
                Say("Log in, pick an organization and set the sync folder first.", true);
                return;
            }
            // StartSync keeps a running session as it is and starts one after a new login.
            Run(syncNow, "Syncing...", () => { client.StartSync(); client.SyncNow(); }, "Sync requested.", () => null);
        }

        /// <summary>
        /// Runs a call to the engine off the UI thread, with its control disabled until it returns;
        /// failure, asked afterwards, names what did not happen or is null, and done then runs on the UI thread.
        /// </summary>
        private void Run(Control control, string busy, Action work, string success, Func<string> failure, Action done = null)
        {
            // Disabling the control keeps a second click from starting the same call while the
            // first is running.
            control.Enabled = false;
            Say(busy);
            // work and failure run off the UI thread, so they only call the client and never touch
            // controls.
            Task.Run(() =>
            {
                work();
                // failure is asked only after work returns, so it sees the state the call left
                // behind.
                string failed = failure();
                try
                {
                    // BeginInvoke queues the UI update to the window's thread without waiting for
                    // it.
                    BeginInvoke((Action)(() =>
                    {
                        control.Enabled = true;
                        // done runs before the message is set, so LogIn's list is already filled
                        // when its success text shows.
                        done?.Invoke();
                        Say(failed ?? success, failed != null);
                        // Refreshes right away instead of waiting for the next tick.
                        RefreshStatus();
                    }));
                }
                catch (InvalidOperationException)
                {
                    // The window closed meanwhile.
                }
            });
        }

        internal void RefreshStatus()
        {
            var s = client.GetCurrentStatus();
            // The \n splits the status into the label's two lines.
            status.Text = string.Format("Agent: {0}   Synchronization: {1}\nFiles in sync: {2}   Upgrade check: {3}",
                s.AgentStatus, s.SyncronizationStatus, s.FilesInSync, s.UpgradeCheckStatus);
            var synced = client.GetSyncedFiles(LatestFiles);
            // A null answer shows one placeholder line in place of the paths.
            var lines = synced == null ? new[] { "(the list could not be read)" } : synced.items.Select(item => item.pth).ToArray();
            // The list is rebuilt only when the paths differ, so the two-second refresh does not
            // reset the user's selection and scroll position each time.
            if (!lines.SequenceEqual(files.Items.Cast<string>()))
            {
                files.Items.Clear();
                files.Items.AddRange(lines);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The timer starts only once the window loads, so no tick runs before the window is
            // shown.
            timer.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Disposing stops the timer, so no tick reaches the closed window.
            timer.Dispose();
            base.OnFormClosed(e);
        }
    }
}
