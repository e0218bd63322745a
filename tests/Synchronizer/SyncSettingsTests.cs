/*
 * Drives the settings window against a logged-in engine: it must open with the saved user, folder
 * and organization, show a refusal and no organizations for a wrong password, list both
 * organizations for the right one, and save a picked organization. After each click or pick,
 * window messages are pumped until that control is enabled again, so the assertions see the
 * engine's answer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Backend.Tests.Synchronization;
using Jallavex.Synchronization.Service.Settings;
using Jallavex.Synchronization.Service.WCF.Services;
using Jallavex.Synchronizer;
using Xunit;

namespace Backend.Tests.Synchronizer
{
    /// <summary>
    /// The settings window as Program creates it, against the engine and gateway stand-in of the
    /// Engine collection (needs a display: Xvfb in CI).
    /// </summary>
    [Collection("Engine")]
    public class SyncSettingsTests
    {
        private readonly EngineFixture engine;

        public SyncSettingsTests(EngineFixture engine)
        {
            this.engine = engine;
        }

        [Fact]
        public void OpensWithTheSavedSettingsAndLogInListsTheOrganizations()
        {
            engine.LogIn();
            // Read after the fixture's login, so the window's fields are checked against what the
            // engine holds now.
            var saved = InternalCommunicationService.GetCurrentSettings();

            using (var window = new SyncSettings())
            {
                window.Show();
                Assert.Equal(saved.Username, window.user.Text);
                // A null sync folder shows as an empty text box.
                Assert.Equal(saved.SyncFolder ?? "", window.folder.Text);
                Assert.Equal(saved.Organization, window.organizations.Text);

                window.user.Text = "user1";
                window.password.Text = "wrong";
                window.logIn.PerformClick();
                // Without this wait the assertions would run before the engine's reply reached the
                // window.
                Answered(window.logIn);
                Assert.Empty(window.organizations.Items);
                Assert.StartsWith("Login refused", window.message.Text);

                window.password.Text = "pass1";
                window.logIn.PerformClick();
                Answered(window.logIn);
                var names = window.organizations.Items.Cast<KeyValuePair<long, string>>().Select(o => o.Value);
                // The list order is not relied on, so the names are sorted first.
                Assert.Equal(new[] { "Organization One", "Organization Two" }, names.OrderBy(n => n));

                // The fixture's login saved the same organization: only the pick can save it again.
                SettingsManager.Current[SettingKeys.Organization] = "";
                // The index is looked up by name for the same reason.
                window.organizations.SelectedIndex = names.ToList().IndexOf("Organization One");
                window.PickOrganization();
                Answered(window.organizations);
                Assert.Equal("Organization set: Organization One.", window.message.Text);
                Assert.Equal("Organization One", InternalCommunicationService.GetCurrentSettings().Organization);
                window.Close();
            }
        }

        /// <summary>Pumps the window's messages until the engine call behind control has answered.</summary>
        private static void Answered(Control control)
        {
            EngineFixture.WaitFor(() =>
            {
                // Lets the window handle the messages that re-enable the control; WaitFor repeats
                // this until it returns true.
                Application.DoEvents();
                return control.Enabled;
            });
        }
    }
}
