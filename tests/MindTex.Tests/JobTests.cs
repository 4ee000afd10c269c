/*
 * Drives whole jobs through the main window: opening an image as diffuse, height or normal, empty
 * projects, clipboard pasting, dropped files, saving and reopening, the save-changes prompt,
 * replacing the base image and editing a slot's sliders. Private window callbacks are reached by
 * reflection through Call, and each step that touches the window runs on its thread through
 * app.Ui. Most tests begin with Fresh, which opens the 64-pixel bricks image as a diffuse project
 * titled "bricks". The active project is global, so each test reads MTProject.active after its own
 * steps. Bricks, Temp, Call and OpenBricks are shared with the other test classes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MindTexPro;
using Xunit;

namespace MindTex.Tests
{
    /// <summary>The jobs, through the window's own callbacks and the methods they hand their files to.</summary>
    [Collection("window")]
    public class JobTests
    {
        readonly AppFixture app;
        /// <summary>
        /// Each instance sets the licence flag on the window's thread before any step runs, so the
        /// load and save callbacks are reached as for a licensed user.
        /// </summary>
        public JobTests(AppFixture app) { this.app = app; app.Ui(() => app.Window.hasValidLicenseKey = true); }

        /// <summary>
        /// Looks the method up by name on the target's runtime type, public or not, and returns its
        /// result, which is null for a void method. An overloaded name makes GetMethod throw, and a
        /// missing name leaves nothing to invoke.
        /// </summary>
        internal static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

        /// <summary>
        /// Columns where x mod 16 is under 2 and rows where y mod 8 is under 2 are dark mortar.
        /// Bricks are red, with green rising by one per column, so pixel (37, 35) is (200, 127,
        /// 60).
        /// </summary>
        internal static Bitmap Bricks(int size = 64)
        {
            Bitmap bmp = new Bitmap(size, size);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    bmp.SetPixel(x, y, (x % 16 < 2 || y % 8 < 2) ? Color.FromArgb(60, 50, 40) : Color.FromArgb(200, 90 + x, 60, 40));
            return bmp;
        }

        /// <summary>
        /// On a 64-pixel map this samples (37, 35), which falls inside a brick rather than on the
        /// mortar drawn by Bricks.
        /// </summary>
        static Color Mid(MTMapSlot slot) => slot.compositeTexture.bitmap.GetPixel(slot.compositeTexture.Width / 2 + 5, slot.compositeTexture.Height / 2 + 3);

        [Fact]
        public void OpenDiffuseGeneratesEveryMapSlot()
        {
            Fresh();
            MTProject p = MTProject.active;
            Assert.False(p.isEmpty);
            Assert.Equal(MapType.Diffuse, p.projectBaseType);
            foreach (var slot in new MTMapSlot[] { p.diffuseMapSlot, p.normalMapSlot, p.heightMapSlot, p.specularMapSlot, p.glossMapSlot, p.glowMapSlot, p.reflectMapSlot, p.ambOccMapSlot })
                Assert.Equal(new Size(64, 64), slot.compositeTexture.Size);
            Color diffuse = Mid(p.diffuseMapSlot);
            // The source pixel at the sample point is R 200 and G 127, so a diffuse that keeps the
            // image passes 200 > 167.
            Assert.True(diffuse.R > diffuse.G + 40, "diffuse keeps the image: " + diffuse);
            Color normal = Mid(p.normalMapSlot);
            Assert.True(normal.B > 180, "normal map is bluish: " + normal);
            Color occlusion = Mid(p.ambOccMapSlot);
            Assert.True(occlusion.B > 60, "ambient occlusion is lit on flat brick: " + occlusion);

            // A 128 by 64 image checks that the last layer in the normal slot keeps the 2:1 shape,
            // with its width twice its height.
            app.Ui(() => Call(app.Window.workPanelGUI, "loadDiffuseBmp", true, "wide", new Bitmap(Bricks(), 128, 64), true));
            MTTexture shape = MTProject.active.normalMapSlot.layers.Last().texture;
            Assert.Equal(shape.Height * 2, shape.Width);
        }

        /// <summary>
        /// Builds a new path in the temp folder from "mt-", a random name and the given suffix, so
        /// ".png" gives a name ending in .png. Nothing is created on disk here.
        /// </summary>
        internal static string Temp(string name) => Path.Combine(Path.GetTempPath(), "mt-" + Path.GetRandomFileName() + name);

        /// <summary>Opens the bricks image as a new diffuse project, behind the licence flag the test sets.</summary>
        internal static void OpenBricks(AppFixture app) => app.Ui(() =>
        {
            app.Window.hasValidLicenseKey = true;
            // The flag is cleared before the load as well as after it. That way neither the
            // previous test's edits nor the load itself leave the project marked changed for the
            // steps that follow.
            MTProject.active.changedSinceLastSave = false;
            Call(app.Window.workPanelGUI, "loadDiffuseBmp", true, "bricks", Bricks(), true);
            MTProject.active.changedSinceLastSave = false;
        });

        void Fresh() => OpenBricks(app);

        [Fact]
        public void OpenHeightGeneratesNormalsFromTheHeights()
        {
            app.Ui(() => Call(app.Window.workPanelGUI, "loadHeightBmp", true, "bumps", Bricks(), true));
            Assert.Equal(MapType.Height, MTProject.active.projectBaseType);
            Bitmap normal = MTProject.active.normalMapSlot.compositeTexture.bitmap;
            // Pixel (1, 4) lies in a mortar column and (8, 4) inside a brick, so heights taken
            // from the image give them different normals. The flat inside of a brick faces
            // straight out, which makes it blue.
            Assert.NotEqual(normal.GetPixel(1, 4), normal.GetPixel(8, 4));
            Assert.True(normal.GetPixel(8, 4).B > 150);
        }

        [Fact]
        public void OpenNormalDerivesTheHeight()
        {
            Bitmap tilted = new Bitmap(64, 64);
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                    tilted.SetPixel(x, y, x < 32 ? Color.FromArgb(200, 128, 220) : Color.FromArgb(56, 128, 220));
            app.Ui(() => Call(app.Window.workPanelGUI, "loadNormalBmp", true, "slopes", tilted, true));
            Assert.Equal(MapType.Normal, MTProject.active.projectBaseType);
            Bitmap height = MTProject.active.heightMapSlot.compositeTexture.bitmap;
            // Height is read from the alpha channel, as the other height checks in these tests do.
            Assert.NotEqual(height.GetPixel(2, 20).A, height.GetPixel(31, 20).A);

            // The diffuse built on the normal composite still reads it once the normal slot is rebuilt.
            Color diffuse = Mid(MTProject.active.diffuseMapSlot);
            // Slot 1, the normal, is rebuilt before slot 0, the diffuse, so the diffuse reads the
            // new normal composite.
            app.Ui(() => { MTProject.active.UpdateCompositeTexture(1); MTProject.active.UpdateCompositeTexture(0); });
            Assert.Equal(diffuse, Mid(MTProject.active.diffuseMapSlot));
        }

        [Fact]
        public void CopiedMapPastesAsANewProjectAndTextIsNoImage()
        {
            Fresh();
            // Text on the clipboard is not an image, so the paste leaves the bricks project open,
            // as the title check shows.
            app.Ui(() => { System.Windows.Forms.Clipboard.SetText("not an image"); Call(app.Window.workPanelGUI, "pasteNewProjCallback", MapType.Normal, true); });
            Assert.Equal("bricks", MTProject.active.projectTitle);
            Color diffuse = Mid(MTProject.active.diffuseMapSlot);
            // Copying the diffuse map and pasting it as a new diffuse project gives the clipboard
            // title and, within Near's tolerance, the same sampled colour.
            app.Ui(() => { Call(app.Window.workPanelGUI, "copyMapToClipboard", MTProject.active.diffuseMapSlot); Call(app.Window.workPanelGUI, "pasteNewProjCallback", MapType.Diffuse, true); });
            Assert.Equal("UntitledClipboard", MTProject.active.projectTitle);
            CompositeTests.Near(diffuse, Mid(MTProject.active.diffuseMapSlot));
        }

        [Fact]
        public void EmptyProjectStartsFromTheBlankMaps()
        {
            app.Ui(() => Call(app.Window.workPanelGUI, "createEmptyProj", true));
            Assert.False(MTProject.active.isEmpty);
            Assert.Equal(MapType.Custom, MTProject.active.projectBaseType);
            Assert.Null(MTProject.active.baseTexture);
            // An empty project has the Custom type and no base texture, and its diffuse starts as
            // a blank white map.
            Assert.Equal(Color.FromArgb(255, 255, 255, 255), Mid(MTProject.active.diffuseMapSlot));
        }

        [Fact]
        public void DroppedImageProjectAndModelOpenThroughTheDropMenu()
        {
            Fresh();
            string image = Temp(".png");
            Bricks(32).Save(image);
            // Builds a drop of one file at (100, 100) with Copy allowed, in the form the window's
            // drop handler receives.
            DragEventArgs Drop(string file) => new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, 100, 100, DragDropEffects.Copy, DragDropEffects.Copy);
            app.Ui(() => app.Window.workPanelGUI.OnDragDrop(Drop(image)));
            // A dropped image brings up a menu. This item makes height the new project's base, and
            // the base keeps the 32-pixel size of the saved file.
            Assert.True(app.ClickMenuItem("Create New and Import as Height"));
            Assert.Equal(MapType.Height, MTProject.active.projectBaseType);
            Assert.Equal(new Size(32, 32), MTProject.active.baseTexture.Size);

            string project = Temp(".mndtx2");
            app.Ui(() => MTProject.active.SaveProjectToFile(project));
            Fresh();
            app.Ui(() => app.Window.workPanelGUI.OnDragDrop(Drop(project)));
            // A dropped project file offers Open Project, which brings back the height project
            // saved above after Fresh had switched to a diffuse one.
            Assert.True(app.ClickMenuItem("Open Project"));
            Assert.Equal(MapType.Height, MTProject.active.projectBaseType);

            string model = Temp(".obj");
            // One triangle in OBJ form, with three positions, three texture coordinates and one
            // face, so the imported model has three vertices.
            File.WriteAllText(model, "v 0 0 0\nv 1 0 0\nv 0 1 0\nvt 0 0\nvt 1 0\nvt 0 1\nf 1/1 2/2 3/3\n");
            app.Ui(() => app.Window.workPanelGUI.OnDragDrop(Drop(model)));
            Assert.True(app.ClickMenuItem("Import Custom Model"));
            Assert.Equal("Import Custom...", MTProject.active.displayModelName);
            Assert.Equal(3, GLGeometryManager.GetNumVerts("Import Custom..."));

            // The name has no extension and the file is empty, so the drop answers with the
            // unsupported-format message.
            string bare = Path.Combine(Path.GetTempPath(), "mt-" + Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
            File.WriteAllText(bare, "");
            Assert.Equal("Error: Could not open '" + Path.GetFileName(bare) + "' - Unsupported file format", app.AnswerMessageBox(() => app.Window.workPanelGUI.OnDragDrop(Drop(bare))));
        }

        [Fact]
        public void SavedProjectOpensAgainWithItsValues()
        {
            Fresh();
            string file = Temp(".mndtx2");
            app.Ui(() =>
            {
                MTProject.active.diffuseMapSlot.brightness.value = 1.7;
                MTProject.active.UpdateCompositeTexture(0);
                MTProject.active.lightIntensity.value = 2.25;
                MTProject.active.mapExportSuffix[1].value = "_normal";
                // The custom model is cleaned up and still named as the display model, so
                // reopening the saved project reports a model import error.
                GLGeometryManager.CleanUpModel("Import Custom...");
                MTProject.active.displayModelName = "Import Custom...";
                // With lastSavePath set, Ctrl+S saves straight to that file, which the
                // changedSinceLastSave check below confirms.
                MTProject.active.lastSavePath = file;
                app.Window.workPanelGUI.OnKeyDown(new KeyEventArgs(Keys.Control | Keys.S));
            });
            Assert.False(MTProject.active.changedSinceLastSave);
            Color diffuse = Mid(MTProject.active.diffuseMapSlot);
            Fresh();
            // The model goes through the Temp folder beside the program, here the test host.
            string temp = Path.Combine(Application.StartupPath, "Temp");
            // Remembers whether the folder was made here, so that only a folder this test created
            // is deleted.
            bool made = !Directory.Exists(temp);
            Directory.CreateDirectory(temp);
            string box = app.AnswerMessageBox(() => app.Window.workPanelGUI.loadProject(file), DialogResult.OK, 10);
            if (made) Directory.Delete(temp, true);
            Assert.StartsWith("Model Import Error", box);
            // The display model goes back to Sphere so later tests don't carry the custom model
            // that failed to import.
            app.Ui(() => MTProject.active.displayModelName = "Sphere");
            // Slot brightness, light intensity, export suffix and diffuse colour all come back
            // from the reopened file.
            Assert.Equal(1.7, MTProject.active.diffuseMapSlot.brightness.value, 6);
            Assert.Equal(2.25, MTProject.active.lightIntensity.value, 6);
            Assert.Equal("_normal", MTProject.active.mapExportSuffix[1].value);
            CompositeTests.Near(diffuse, Mid(MTProject.active.diffuseMapSlot));
            Assert.Equal(MapType.Diffuse, MTProject.active.projectBaseType);
        }

        [Fact]
        public void ATruncatedProjectFileIsRefusedAndLeavesAnEmptyProject()
        {
            Fresh();
            string file = Temp(".mndtx2");
            app.Ui(() => MTProject.active.SaveProjectToFile(file));
            byte[] whole = File.ReadAllBytes(file);
            // Only the first half of the saved bytes is kept. The load then shows some message and
            // leaves an empty project of the Custom type.
            File.WriteAllBytes(file, whole.Take(whole.Length / 2).ToArray());
            string box = app.AnswerMessageBox(() => app.Window.workPanelGUI.loadProject(file), DialogResult.OK, 10);
            Assert.NotNull(box);
            Assert.Equal(MapType.Custom, MTProject.active.projectBaseType);
        }

        [Fact]
        public void NewProjectAsksToSaveChangesAndCancelKeepsTheProject()
        {
            Fresh();
            // Marking the project changed makes Ctrl+N ask to save it, and Cancel leaves the
            // project open.
            app.Ui(() => MTProject.active.changedSinceLastSave = true);
            KeyEventArgs ctrlN = new KeyEventArgs(Keys.Control | Keys.N);
            Assert.Equal("Save Changes: Save Changes to 'bricks'?", app.AnswerMessageBox(() => app.Window.workPanelGUI.OnKeyDown(ctrlN), DialogResult.Cancel));
            Assert.False(MTProject.active.isEmpty);
            // Yes with the save dialog cancelled saves nothing, so neither New nor Open goes on.
            Assert.Equal(1, app.AnswerFileDialog(() => app.Window.workPanelGUI.OnKeyDown(ctrlN), null, DialogResult.Yes));
            Assert.False(MTProject.active.isEmpty);
            Assert.Equal(1, app.AnswerFileDialog(() => app.Window.workPanelGUI.OnKeyDown(new KeyEventArgs(Keys.Control | Keys.O)), null, DialogResult.Yes));
            // No discards the changes and New goes on, which leaves an empty project.
            Assert.Equal("Save Changes: Save Changes to 'bricks'?", app.AnswerMessageBox(() => app.Window.workPanelGUI.OnKeyDown(ctrlN), DialogResult.No));
            Assert.True(MTProject.active.isEmpty);
        }

        [Fact]
        public void ReplacingTheBaseImageKeepsTheSettings()
        {
            Fresh();
            app.Ui(() => MTProject.active.diffuseMapSlot.contrast.value = 2.5);
            string image = Temp(".png");
            Bricks(48).Save(image);
            app.Ui(() => app.Window.workPanelGUI.OnDragDrop(new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { image }), 0, 100, 100, DragDropEffects.Copy, DragDropEffects.Copy)));
            Assert.True(app.ClickMenuItem("Replace Diffuse Base Image"));
            Assert.Equal(new Size(48, 48), MTProject.active.baseTexture.Size);
            Assert.Equal(2.5, MTProject.active.diffuseMapSlot.contrast.value, 6);
        }

        [Fact]
        public void EditingASlotsSliderRebuildsItsCompositeAndThumbnailAndResetUndoesIt()
        {
            Fresh();
            WorkPanelGUI gui = app.Window.workPanelGUI;
            // Selects the specular entry, index 3, and calls the dropdown's change callback
            // directly, which builds the active sliders for that slot.
            app.Ui(() => { gui.mapSlotDropDown.selectedItem = 3; Call(gui, "onMapSlotsDropDownChanged", 3, "Specular"); });
            MTSpecularMapSlot specular = MTProject.active.specularMapSlot;
            var sliders = (System.Collections.Generic.List<GLGuiSlider>)typeof(WorkPanelGUI).GetField("activeMapSliders", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gui);
            // The last slider that observes brightnessRGB is taken as the specular slot's own
            // brightness slider.
            GLGuiSlider brightness = sliders.Last(s => s.observedValue == specular.brightnessRGB);
            Color before = Mid(specular);
            // Raises the value to 3 and calls the slider's callback as a drag would. That rebuilds
            // the composite, points the thumbnail at the new composite handle and marks the
            // project changed.
            app.Ui(() => { specular.brightnessRGB.value = 3; brightness.onChangeCallback(); });
            Assert.True(Mid(specular).GetBrightness() > before.GetBrightness());
            var thumbnail = (GLGuiMixedChannelImage)typeof(WorkPanelGUI).GetField("mapThumbnail", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gui);
            Assert.Equal(specular.compositeTexture.glHandle, thumbnail.imageHandle);
            Assert.True(MTProject.active.changedSinceLastSave);

            // Answering Yes resets brightnessRGB to 0.5, and the composite returns to exactly the
            // colour it had before.
            Assert.Equal("Reset Blend Values: Reset blend values?", app.AnswerMessageBox(() => Call(gui, "resetActiveMapParams"), DialogResult.Yes));
            Assert.Equal(0.5, specular.brightnessRGB.value, 6);
            Assert.Equal(before, Mid(specular));

            // A rebuilt diffuse composite frees the one it replaces, unless another slot's layer holds it.
            MTDiffuseMapSlot diffuse = MTProject.active.diffuseMapSlot;
            int replaced = diffuse.compositeTexture.glHandle;
            app.Ui(() => MTProject.active.UpdateCompositeTexture(0));
            // After the rebuild, the handle of the replaced composite no longer names a GL
            // texture.
            Assert.False(app.Ui(() => OpenTK.Graphics.GL.IsTexture(replaced)));
            // In a project opened from a normal map, the specular slot's first layer texture is
            // still a live GL texture after the diffuse composite is rebuilt.
            app.Ui(() => { Call(gui, "loadNormalBmp", true, "flat", Bricks(), true); MTProject.active.UpdateCompositeTexture(0); });
            Assert.True(app.Ui(() => OpenTK.Graphics.GL.IsTexture(MTProject.active.specularMapSlot.layers[0].texture.glHandle)));
        }
    }
}
