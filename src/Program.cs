using System;
using System.Windows.Forms;
using OpenTK;

namespace MindTexPro
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Application.Idle += HandleApplicationIdle;
            Application.Run(new MindTexWindow());
            
        }

        private static void HandleApplicationIdle(Object sender, EventArgs e)
        {
            // Idle can fire before the window finishes loading.
            if (MindTexWindow.main.Loaded)
            {
                // Spins until rendering is disabled; DoEvents keeps the window responsive and lets
                // the flag be cleared. A message box's loop raises Idle too and can end only once
                // this returns, so the window being disabled under a box stops the spin.
                while (MindTexWindow.main.activeRender.enabled && MindTexWindow.main.Enabled)
                {
                    MindTexWindow.main.activeRender.ActiveRenderUpdate();
                    Application.DoEvents();
                }
            }
        }
    }
}
