using System;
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
            Thread ui = new Thread(() => typeof(MindTexWindow).Assembly.GetType("MindTexPro.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null));
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            for (int i = 0; i < 1200 && !(MindTexWindow.main?.Loaded ?? false); i++) Thread.Sleep(100);
            Assert.True(MindTexWindow.main?.Loaded ?? false, "the window did not load");
        }

        public T Ui<T>(Func<T> step) => (T)Window.Invoke(step);

        public void Ui(Action step) => Window.Invoke(step);
    }

    [CollectionDefinition("window")]
    public class WindowCollection : ICollectionFixture<AppFixture> { }
}
