/*
 * Checks licence activation, the trial and the update check against a local Python licence script
 * started for each test. The constructor writes a version file, starts the script with it, reads
 * the port the script prints and points the program's settings at that port. Dispose stops the
 * script and points the settings back at AppFixture.Nowhere, so later tests reach no server.
 * Replies are read from the message boxes through app.AnswerMessageBox.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MindTexPro;
using Xunit;

namespace MindTex.Tests
{
    /// <summary>
    /// Activation, the trial and the update check against the stand-in server (stubs/licence_server.py),
    /// with the program's settings pointed at it by the test.
    /// </summary>
    [Collection("window")]
    public class LicenceTests : IDisposable
    {
        readonly AppFixture app;
        readonly Process server;
        readonly string versionFile = Path.GetTempFileName();

        public LicenceTests(AppFixture app)
        {
            this.app = app;
            // The version file holds major, minor and patch on separate lines, then a download
            // link. The update test rewrites it to 2, 1, 0.
            File.WriteAllText(versionFile, "2\n0\n4\nhttp://127.0.0.1/download\n");
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/licence_server.py");
            server = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" 0 \"" + versionFile + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // The first line the script writes is its port, and it is read before any test talks
            // to the server.
            AppFixture.PointSettingsAt("http://127.0.0.1:" + server.StandardOutput.ReadLine().Trim() + "/mindtex/server/");
        }

        public void Dispose()
        {
            server.Kill();
            AppFixture.PointSettingsAt(AppFixture.Nowhere);
        }

        /// <summary>
        /// Clears both the licence flag and the trial flag, so the activation and trial replies are
        /// seen from an unlicensed state.
        /// </summary>
        void Unlicensed() => app.Ui(() => { app.Window.hasValidLicenseKey = false; app.Window.isOnTrial = false; });

        [Fact]
        public void ActivateRefusesTheKeyAndLeavesTheProgramUnlicensed()
        {
            Unlicensed();
            object gui = app.Window.workPanelGUI;
            var entry = (StringVal)gui.GetType().GetField("licenseKeyEntryString", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gui);
            entry.value = "ABCD-1234-EFGH";
            // The server turns this key down, which both the message text and the combined flag
            // staying false confirm.
            Assert.Equal("License Activation Error: Invalid license key", app.AnswerMessageBox(() => JobTests.Call(gui, "tryConnectActivateLicense")));
            Assert.False(app.Window.hasValidLicenseKeyOrIsOnTrial);
        }

        [Fact]
        public void TrialIsRefusedAsExpired()
        {
            Unlicensed();
            Assert.Equal("Trial Authentication Error: Trial period has expired!", app.AnswerMessageBox(() => JobTests.Call(app.Window.workPanelGUI, "tryConnectTrialServer")));
            Assert.False(app.Window.hasValidLicenseKeyOrIsOnTrial);
        }

        [Fact]
        public void UpdateCheckOffersANewerVersionOnly()
        {
            // With 2.0.4 on file no update prompt appears. After the file is raised to 2.1.0, the
            // prompt names that version.
            Assert.Null(app.AnswerMessageBox(() => app.Window.StartUpChecks(), DialogResult.No, 5));
            File.WriteAllText(versionFile, "2\n1\n0\nhttp://127.0.0.1/download\n");
            Assert.Equal("MindTex Update: A MindTex update is available (2.1.0). Download now?", app.AnswerMessageBox(() => app.Window.StartUpChecks(), DialogResult.No));
        }

        [Fact]
        public void AnUnreachableServerLeavesTheProgramRunning()
        {
            Unlicensed();
            AppFixture.PointSettingsAt(AppFixture.Nowhere);
            // With the settings pointing nowhere, the start-up checks show no box, the trial call
            // reports a connection error, and the window stays loaded and visible.
            Assert.Null(app.AnswerMessageBox(() => app.Window.StartUpChecks(), DialogResult.No, 10));
            Assert.StartsWith("Trial Authentication Error: Could not connect to trial server", app.AnswerMessageBox(() => JobTests.Call(app.Window.workPanelGUI, "tryConnectTrialServer")));
            Assert.True(app.Ui(() => app.Window.Loaded && app.Window.Visible));
        }
    }
}
