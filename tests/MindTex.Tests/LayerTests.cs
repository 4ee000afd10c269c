/*
 * Tests user blend layers on a bricks project that the constructor opens anew for each test.
 * Layers are added through the window's drop callback with small solid images. They are then
 * switched off and on, renamed through their label's menu, reordered and deleted, and each step is
 * checked on the centre pixel of the slot's composite. Window calls run through app.Ui, and
 * private members of the work panel are reached by reflection.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MindTexPro;
using Xunit;

namespace MindTex.Tests
{
    /// <summary>User blend layers: added by drop, switched off and on, renamed, reordered and removed as their label's callback and menu do.</summary>
    [Collection("window")]
    public class LayerTests
    {
        readonly AppFixture app;
        readonly object gui;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from a freshly loaded
        /// bricks project.
        /// </summary>
        public LayerTests(AppFixture app)
        {
            this.app = app;
            gui = app.Window.workPanelGUI;
            JobTests.OpenBricks(app);
        }

        /// <summary>
        /// An 8 by 8 bitmap of one colour, enough to show a layer's effect on the composite's
        /// centre.
        /// </summary>
        static Bitmap Solid(Color c) { Bitmap b = new Bitmap(8, 8); using (Graphics g = Graphics.FromImage(b)) g.Clear(c); return b; }

        /// <summary>
        /// Reads the composite's pixel (32, 32) on the window's thread.
        /// </summary>
        Color Centre(MTMapSlot slot) => app.Ui(() => slot.compositeTexture.bitmap.GetPixel(32, 32));

        /// <summary>
        /// Finds a layer's slider by its label text and takes the last match, so two layers with
        /// the same name resolve to the later slider.
        /// </summary>
        GLGuiSlider SliderOf(MTMapLayer layer) => app.Ui(() => ((List<GLGuiSlider>)gui.GetType().GetField("activeMapSliders", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gui)).Last(s => s.label.text == layer.name));

        [Fact]
        public void ADroppedLayerCanBeSwitchedOffAndOnAgain()
        {
            MTMapSlot diffuse = MTProject.active.diffuseMapSlot;
            Color without = Centre(diffuse);
            app.Ui(() => JobTests.Call(gui, "dragDropNewBlendLayerCallback", "green", Solid(Color.Lime), diffuse));
            MTMapLayer layer = diffuse.postLayers.Single();
            Color with = Centre(diffuse);
            // A lime layer over the diffuse turns the centre green, with G above 200 and R under
            // 60.
            Assert.True(with.G > 200 && with.R < 60, "the layer shows: " + with);
            Assert.NotNull(SliderOf(layer).onLabelClickCallback);

            // Disabling the layer and rebuilding slot 0 restores the earlier centre colour, and
            // enabling it again restores the layered colour.
            app.Ui(() => { layer.enabled = false; MTProject.active.UpdateCompositeTexture(0); });
            Assert.Equal(without, Centre(diffuse));
            app.Ui(() => { layer.enabled = true; MTProject.active.UpdateCompositeTexture(0); });
            Assert.Equal(with, Centre(diffuse));

            // Values exported from the slot import back into it with the layer kept.
            app.Ui(() => { MTMapSlotValues values = diffuse.ExportMapSlotValues(); diffuse.ImportMapSlotValues(ref values); });
            // Exporting the slot's values and importing them back keeps the very same layer
            // object.
            Assert.Same(layer, diffuse.postLayers.Single());
        }

        [Fact]
        public void ARenamedLayerMovesAndTheOtherLabelsMenuOpensAfterIt()
        {
            MTMapSlot diffuse = MTProject.active.diffuseMapSlot;
            app.Ui(() => JobTests.Call(gui, "dragDropNewBlendLayerCallback", "first", Solid(Color.Lime), diffuse));
            app.Ui(() => JobTests.Call(gui, "dragDropNewBlendLayerCallback", "second", Solid(Color.Red), diffuse));
            MTMapLayer first = diffuse.postLayers[0], second = diffuse.postLayers[1];

            // The user clicks into the label's box, types and presses Enter, which closes the menu.
            app.Ui(() => SliderOf(second).onLabelClickCallback());
            // The only menu shown is the label's. Its text box gets focus and the new name, and
            // closing the menu applies the name and marks the project changed.
            app.Ui(() => { ToolStripDropDown menu = app.ShownMenus().Single(); ToolStripTextBox box = menu.Items.OfType<ToolStripTextBox>().Single(); box.Focus(); box.Text = "renamed"; menu.Close(); });
            Assert.Equal("renamed", second.name);
            Assert.True(MTProject.active.changedSinceLastSave);

            app.Ui(() => SliderOf(second).onLabelClickCallback());
            // Decrease Layer Order moves the second layer in front of the first.
            Assert.True(app.ClickMenuItem("Decrease Layer Order"));
            Assert.Equal(new[] { second, first }, diffuse.postLayers);
            // Focus moving to the other label's box ends the first box's focus; the window's loop
            // reports what that throws.
            var thrown = new List<System.Exception>();
            // The handler is attached only around the next steps, so it records just what is
            // thrown while focus moves to the other label's box and the menu closes.
            System.Threading.ThreadExceptionEventHandler record = (o, e) => thrown.Add(e.Exception);
            Application.ThreadException += record;
            app.Ui(() => { SliderOf(first).onLabelClickCallback(); app.ShownMenus().Single().Items.OfType<ToolStripTextBox>().Single().Focus(); app.ShownMenus().Single().Close(); });
            Application.ThreadException -= record;
            Assert.Empty(thrown);
            Assert.Equal("renamed", SliderOf(second).label.text);
        }

        [Fact]
        public void ALayerOnTheHeightSlotRaisesTheHeightAndAnUnreadableFileAddsNone()
        {
            MTMapSlot height = MTProject.active.heightMapSlot;
            // A white layer on the height slot lifts the height, read from alpha, above 240.
            app.Ui(() => JobTests.Call(gui, "dragDropNewBlendLayerCallback", "white", Solid(Color.White), height));
            Assert.True(Centre(height).A > 240, "height follows the layer: " + Centre(height));

            string unreadable = JobTests.Temp(".png");
            System.IO.File.WriteAllText(unreadable, "not an image");
            // The file dialog is answered with a text file, so the add-layer callback adds no
            // layer to the diffuse slot.
            app.AnswerFileDialog(() => JobTests.Call(gui, "openNewBlendLayerFileCallback", "Add Blend Layer", MTProject.active.diffuseMapSlot), unreadable);
            Assert.Empty(MTProject.active.diffuseMapSlot.postLayers);
        }

        [Fact]
        public void MovingALayerChangesWhichOneIsOnTopAndRemovingItDropsItEverywhere()
        {
            MTNormalMapSlot normal = MTProject.active.normalMapSlot;
            // The two normal layers tilt opposite ways along x, left at R 40 and right at R 215.
            // The one added later lies on top, so the centre's R is high.
            app.Ui(() => JobTests.Call(gui, "dragDropNewBlendLayerCallback", "left", Solid(Color.FromArgb(255, 40, 128, 255)), normal));
            app.Ui(() => JobTests.Call(gui, "dragDropNewBlendLayerCallback", "right", Solid(Color.FromArgb(255, 215, 128, 255)), normal));
            MTMapLayer left = normal.postLayers[0], right = normal.postLayers[1];
            MTLayerInputChannelDesc leftChannels = normal.postLayersChannelDesc[0], rightChannels = normal.postLayersChannelDesc[1];
            Assert.True(Centre(normal).R > 160);

            // Moving right by -1 puts it first, and its channel description moves with it. Left is
            // now on top, so R drops below 100.
            app.Ui(() => { normal.MovePostBlendLayer(right, -1); normal.GenerateCompositeTexture(MTProject.active.baseTexture); });
            Assert.Equal(new[] { right, left }, normal.postLayers);
            Assert.Equal(new[] { rightChannels, leftChannels }, normal.postLayersChannelDesc);
            Assert.True(Centre(normal).R < 100);

            // Deleting a normal layer also drops one entry from the height slot's
            // hidePostLayerFromUser list, so the count is taken first.
            int hidden = MTProject.active.heightMapSlot.hidePostLayerFromUser.Count;
            app.Ui(() => { normal.DeletePostBlendLayer(left); normal.GenerateCompositeTexture(MTProject.active.baseTexture); });
            Assert.Equal(new[] { right }, normal.postLayers);
            Assert.Equal(hidden - 1, MTProject.active.heightMapSlot.hidePostLayerFromUser.Count);
            Assert.Single(normal.postLayersChannelDesc);
            // With left gone, right is on top again and R is back above 160.
            Assert.True(Centre(normal).R > 160);
        }
    }
}
