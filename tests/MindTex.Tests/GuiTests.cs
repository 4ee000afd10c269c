/*
 * Checks three rules of the GL GUI controls on the shared window: how a flow panel places its
 * children when drawn, that a fade-out can chain a fade-in through its completion callback, and
 * how far the scroll height reaches into nested controls. Drawing and fading run on the window's
 * thread through app.Ui, and a fade only moves on when the window's render update runs.
 */
using System.Drawing;
using System.Reflection;
using System.Threading;
using MindTexPro;
using Xunit;

namespace MindTex.Tests
{
    /// <summary>The GL GUI's rules the panels rest on: flow layout, fades and scroll areas.</summary>
    [Collection("window")]
    public class GuiTests
    {
        readonly AppFixture app;
        public GuiTests(AppFixture app) { this.app = app; }

        /// <summary>
        /// Sets only the placement and original size, the two values the flow and scroll rules
        /// read.
        /// </summary>
        static GLGuiControl Box(int x, int y, int width, int height) => new GLGuiControl { placementPos = new Point(x, y), originalSize = new Size(width, height) };

        [Fact]
        public void AFlowPanelWrapsItsRowsInsideItself()
        {
            GLGuiPanel panel = new GLGuiPanel(new Point(100, 0), new Size(100, 100), true, false, 0, GLGuiAnchor.None, GLGuiColorDesc.BlankButton);
            GLGuiControl[] items = { Box(0, 0, 40, 10), Box(0, 0, 40, 10), Box(0, 0, 40, 10), Box(0, 0, 40, 10) };
            foreach (GLGuiControl item in items) panel.AddChild(item);
            app.Ui(() => panel.Draw());
            // The panel starts at x 100 and is 100 wide. Two 40-wide boxes fit on a row, at 100
            // and 140. A third would end at 220, so it wraps to y 10, under the 10-high row.
            Assert.Equal(new[] { new Point(100, 0), new Point(140, 0), new Point(100, 10), new Point(140, 10) }, System.Array.ConvertAll(items, i => i.placementPos));
        }

        [Fact]
        public void AFadeOutCanChainAFadeInThatFinishesVisible()
        {
            GLGuiControl control = Box(0, 0, 10, 10);
            bool fadedIn = false;
            app.Ui(() =>
            {
                control.FadeOut(100, null, () => control.FadeIn(100, null, () => fadedIn = true));
                // Fades move on only when the render updates, so up to ten 20 ms ticks are run by
                // hand. That is about 200 ms for the two 100 ms fades.
                for (int i = 0; i < 10 && !fadedIn; i++) { Thread.Sleep(20); app.Window.activeRender.ActiveRenderUpdate(); }
            });
            Assert.True(fadedIn);
            Assert.True(control.visible);
        }

        [Fact]
        public void AScrollAreaReachesTheLowestGrandchild()
        {
            GLGuiControl area = Box(0, 0, 100, 100), child = Box(0, 200, 100, 10);
            area.AddChild(child);
            child.AddChild(Box(0, 300, 100, 10));
            object[] args = { 0, 0 };
            // The method is non-public and hands back its results through its parameters. It is
            // therefore invoked by reflection and the first slot of args is read back: a
            // grandchild at y 300 that is 10 high gives 310.
            typeof(GLGuiControl).GetMethod("GetScrollAreaHeight", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(area, args);
            Assert.Equal(310, args[0]);
        }
    }
}
