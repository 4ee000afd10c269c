using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MindTexPro;
using Xunit;

namespace MindTex.Tests
{
    /// <summary>
    /// Starts the program once, as its entry point does, on a thread of its own; tests run their
    /// steps on that thread through Ui.
    /// </summary>
    public sealed class AppFixture
    {
        public MindTexWindow Window => MindTexWindow.main;

        public AppFixture()
        {
            PointSettingsAt(Nowhere);
            Thread ui = new Thread(() => typeof(MindTexWindow).Assembly.GetType("MindTexPro.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null));
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            for (int i = 0; i < 1200 && !(MindTexWindow.main?.Loaded ?? false); i++) Thread.Sleep(100);
            Assert.True(MindTexWindow.main?.Loaded ?? false, "the window did not load");
        }

        /// <summary>An address on this machine where nothing listens.</summary>
        internal const string Nowhere = "http://127.0.0.1:9/mindtex/server/";

        internal static void PointSettingsAt(string address)
        {
            MindTexPro.Properties.Settings.Default["UpdateServer"] = address;
            MindTexPro.Properties.Settings.Default["LicenseServer"] = address;
        }

        public T Ui<T>(Func<T> step) => (T)Window.Invoke(step);

        public void Ui(Action step) => Window.Invoke(step);

        /// <summary>The context menus the program shows.</summary>
        public ToolStripDropDown[] ShownMenus() => Ui(() =>
        {
            var windows = (System.Collections.Hashtable)typeof(Control).Assembly.GetType("System.Windows.Forms.Hwnd").GetField("windows", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var menus = new System.Collections.Generic.List<ToolStripDropDown>();
            foreach (object hwnd in new System.Collections.ArrayList(windows.Values))
                if (Control.FromHandle((IntPtr)hwnd.GetType().GetProperty("Handle").GetValue(hwnd)) is ToolStripDropDown menu && menu.Visible && !menus.Contains(menu)) menus.Add(menu);
            return menus.ToArray();
        });

        /// <summary>Clicks the item of the context menu the program shows; false when none shows it.</summary>
        public bool ClickMenuItem(string text) => Ui(() =>
        {
            foreach (ToolStripDropDown menu in ShownMenus())
            {
                foreach (ToolStripItem item in menu.Items)
                {
                    if (item.Text != text) continue;
                    menu.Close();
                    item.PerformClick();
                    return true;
                }
            }
            return false;
        });

        /// <summary>
        /// Runs a step that may show a message box without waiting for it, then answers the box
        /// it shows and returns "caption: text", or null when none comes within the time given.
        /// Given openMs, the box is read that long and answered with the real pointer, as a user
        /// does. The step must return once the box is answered.
        /// </summary>
        public string AnswerMessageBox(Action step, DialogResult answer = DialogResult.OK, int seconds = 30, int openMs = 0)
        {
            IAsyncResult running = Window.BeginInvoke(step);
            for (int i = 0; i < seconds * 10; i++)
            {
                Form box = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.GetType().Name == "MessageBoxForm"));
                if (box != null)
                {
                    string found = Ui(() => box.Text + ": " + (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                    if (openMs > 0)
                    {
                        Thread.Sleep(openMs);
                        System.Drawing.Point at = Ui(() =>
                        {
                            Control button = box.Controls.OfType<Button>().First(b => b.Text == answer.ToString());
                            return button.PointToScreen(new System.Drawing.Point(button.Width / 2, button.Height / 2));
                        });
                        System.Diagnostics.Process.Start("xdotool", $"mousemove {at.X} {at.Y} click 1").WaitForExit();
                    }
                    else Ui(() => box.DialogResult = answer);
                    Assert.True(running.AsyncWaitHandle.WaitOne(seconds * 1000), "the step did not return once its box was answered");
                    Window.EndInvoke(running);
                    return found;
                }
                if (running.IsCompleted) return null;
                Thread.Sleep(100);
            }
            return null;
        }

        /// <summary>
        /// Runs a step that shows file dialogs without waiting for it, answers each with the path
        /// given (null cancels it) and each message box with the answer given, and returns how many
        /// file dialogs it answered.
        /// </summary>
        public int AnswerFileDialog(Action step, string path, DialogResult boxAnswer = DialogResult.OK)
        {
            IAsyncResult running = Window.BeginInvoke(step);
            var answered = new System.Collections.Generic.HashSet<Form>();
            for (int i = 0; i < 300 && !running.IsCompleted; i++)
            {
                Ui(() =>
                {
                    foreach (Form form in new System.Collections.ArrayList(Application.OpenForms))
                    {
                        if (form.GetType().Name == "MessageBoxForm") form.DialogResult = boxAnswer;
                        if (form.GetType().Name != "DialogForm" || !answered.Add(form)) continue;
                        object dialog = form.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                        if (path != null)
                            ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).Text = path;
                        typeof(FileDialog).GetMethod(path != null ? "OnClickOpenSaveButton" : "OnClickCancelButton", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { null, EventArgs.Empty });
                        return;
                    }
                });
                Thread.Sleep(100);
            }
            Window.EndInvoke(running);
            return answered.Count;
        }
    }

    [CollectionDefinition("window")]
    public class WindowCollection : ICollectionFixture<AppFixture> { }
}
