/*
 * Drives the running window through the shared fixture to check the 3D and 2D view. Key presses go
 * straight to the panel's OnKeyDown. Pointer drags and clicks go through xdotool on the X display.
 * Results are read back from the active project's fields or from GL pixels. The constructor
 * reopens the bricks project, switches to 3D and resets the zoom, so every test starts from the
 * same view. Frame samples the rendered view so tests can compare images exactly or by mean
 * brightness, and every touch of window, project or GL state is wrapped in app.Ui.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MindTexPro;
using OpenTK.Graphics;
using Xunit;

namespace MindTex.Tests
{
    /// <summary>The view, model, skybox, lighting, tiling, help and window jobs, through the window's keys and callbacks.</summary>
    [Collection("window")]
    public class ViewTests
    {
        readonly AppFixture app;
        /// <summary>
        /// Captured once per test instance, so Field and the bounds lookups all read this same
        /// panel object.
        /// </summary>
        readonly WorkPanelGUI gui;
        public ViewTests(AppFixture app)
        {
            this.app = app;
            gui = app.Window.workPanelGUI;
            // Reopening the project undoes camera, tiling, lighting or skybox changes a previous
            // test left behind.
            JobTests.OpenBricks(app);
            app.Ui(() =>
            {
                MTProject.active.show2DDisplay.value = false;
                MTProject.active.ResetViewZoom();
            });
        }

        /// <summary>
        /// Reads a private instance field of the panel by reflection and casts it. A misspelt name
        /// makes GetField return null, which then fails on GetValue.
        /// </summary>
        T Field<T>(string name) => (T)typeof(WorkPanelGUI).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gui);

        /// <summary>
        /// Calls the handler directly with no modifiers, so the key takes effect whichever control
        /// has focus.
        /// </summary>
        void Key(Keys key) => app.Ui(() => gui.OnKeyDown(new KeyEventArgs(key)));

        /// <summary>Renders the window and reads the 3D view's half of it back.</summary>
        Color[] Frame() => app.Ui(() =>
        {
            app.Window.Render();
            int w = app.Window.MainGLControl.Width, h = app.Window.MainGLControl.Height;
            // Four bytes per pixel, because the read asks for BGRA as unsigned bytes.
            byte[] pixels = new byte[w * h * 4];
            // Reads the back buffer that Render has just drawn into.
            GL.ReadBuffer(ReadBufferMode.Back);
            GL.ReadPixels(0, 0, w, h, PixelFormat.Bgra, PixelType.UnsignedByte, pixels);
            List<Color> view = new List<Color>();
            // Samples every fourth pixel in both directions over the middle half of the rows and
            // the right half of the columns. For an 800 by 600 control that is rows 150 to 449 and
            // columns 400 to 799, which gives 75 by 100, or 7500 colours. Since the band is
            // centred, GL's bottom-up row order does not change which rows are sampled.
            for (int y = h / 4; y < 3 * h / 4; y += 4)
                for (int x = w / 2; x < w; x += 4)
                {
                    int i = (y * w + x) * 4;
                    // Byte i is blue, i+1 green and i+2 red, and alpha is dropped, so colours
                    // compare on RGB alone.
                    view.Add(Color.FromArgb(pixels[i + 2], pixels[i + 1], pixels[i]));
                }
            return view.ToArray();
        });

        /// <summary>
        /// Mean of R+G+B over the sampled pixels, from 0 to 765.
        /// </summary>
        static double Brightness(Color[] frame) => frame.Average(c => c.R + c.G + c.B);

        [Fact]
        public void KeysZoomSwitchBetween2DAnd3DAndResetTheView()
        {
            float start = MTProject.active.cameraDistance;
            Key(Keys.Oemplus);
            Assert.True(MTProject.active.cameraDistance < start);
            Key(Keys.OemMinus);
            // Zooming out after zooming in must return the distance to within three decimal
            // places.
            Assert.Equal(start, MTProject.active.cameraDistance, 3);
            Key(Keys.D2);
            Assert.True(MTProject.active.show2DDisplay.value);
            // The 2D pan keeps a fraction of an image unit.
            app.Ui(() => { MTProject.active.offset2DView = new OpenTK.Vector2(0.4f, -0.3f); app.Window.Render(); });
            Assert.Equal(0.4f, MTProject.active.offset2DView.X, 4);
            Key(Keys.D3);
            Assert.False(MTProject.active.show2DDisplay.value);
            app.Ui(() => { MTProject.active.cameraAngleX = 60; MTProject.active.cameraDistance = 5; });
            // R resets the camera, which the next lines check as a distance of 2.5 and an X angle
            // of 30.
            Key(Keys.R);
            Assert.Equal(2.5f, MTProject.active.cameraDistance);
            Assert.Equal(30f, MTProject.active.cameraAngleX);
            app.Ui(() => app.Window.workspace.ToggleAnimateCamera());
            Assert.True(app.Window.workspace.animatingCamera);
            // Toggled a second time so later tests do not run with the camera animating.
            app.Ui(() => app.Window.workspace.ToggleAnimateCamera());
        }

        /// <summary>Polls until done holds or the seconds have passed; the caller asserts.</summary>
        static void WaitFor(Func<bool> done, int seconds)
        {
            // Uses the wall clock and returns quietly on timeout, leaving the assertion to the
            // caller.
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < deadline && !done()) System.Threading.Thread.Sleep(100);
        }

        /// <summary>The middle of the 3D view, on the screen.</summary>
        Point ViewCentre() => app.Ui(() => app.Window.MainGLControl.PointToScreen(new Point((gui.bounds.Right + app.Window.MainGLControl.Width) / 2, app.Window.MainGLControl.Height / 2)));

        /// <summary>
        /// Drags with a real pointer over the view on the X display, as a user does: presses the
        /// button (with a key held), moves, releases, then waits until the drag has moved the view
        /// and the window has ended it.
        /// </summary>
        void Drag(string button, string key, Func<bool> moved)
        {
            // Starts the pointer 5 pixels left of the centre and moves it onto the centre before
            // the press. After the press it moves in two steps of 20 by 10, so 40 by 20 in all,
            // and the sleeps pace the events. xdotool buttons 1, 2 and 3 are left, middle and
            // right.
            Point at = ViewCentre();
            string hold = key == null ? "" : " keydown " + key, free = key == null ? "" : " keyup " + key;
            System.Diagnostics.Process.Start("xdotool", $"mousemove {at.X - 5} {at.Y} sleep 0.3 mousemove {at.X} {at.Y} sleep 0.3{hold} mousedown {button} sleep 0.3 mousemove_relative 20 10 sleep 0.3 mousemove_relative 20 10 sleep 0.3 mouseup {button}{free}").WaitForExit();
            // Waits up to 30 seconds for both the change and the release of cursor focus. It then
            // asserts each one on its own, so a failure names which half did not happen.
            WaitFor(() => app.Ui(moved) && !app.Ui(() => app.Window.workspace.HasCursorFocus), 30);
            Assert.True(app.Ui(moved), "the drag did not move the view");
            Assert.False(app.Ui(() => app.Window.workspace.HasCursorFocus), "the drag did not end on release");
        }

        [Fact]
        public void MouseDragsRotatePanLightAndOffsetTheViewAndEndOnRelease()
        {
            MTProject view = MTProject.active;
            // A left drag rotates, a middle drag pans, a right drag turns the light, and ctrl with
            // a right drag shifts the texture U offset. In 2D, a left drag moves the 2D offset.
            Drag("1", null, () => view.cameraAngleY != 225);
            Drag("2", null, () => view.panOffset.Length > 0);
            Drag("3", null, () => view.lightAngleY != 0);
            Drag("3", "ctrl", () => view.textureUOffset.value != 0);
            Key(Keys.D2);
            Drag("1", null, () => view.offset2DView.X != 0);
            // R, D3 and ResetTiling put back the view, the 3D mode and the texture offset that the
            // drags changed.
            Key(Keys.R);
            Key(Keys.D3);
            app.Ui(() => view.ResetTiling());
        }

        [Fact]
        public void KeysReachTheViewAfterAChoiceFromTheMapSlotDropDownAndAValueBoxClosedWithEnter()
        {
            Point view = ViewCentre();
            void PressTwoOverTheView(string after)
            {
                // xdotool types into whichever window holds keyboard focus, so the switch to 2D
                // shows that focus came back to the view.
                System.Diagnostics.Process.Start("xdotool", $"mousemove {view.X} {view.Y} sleep 0.3 key 2").WaitForExit();
                WaitFor(() => MTProject.active.show2DDisplay.value, 10);
                Assert.True(MTProject.active.show2DDisplay.value, "the key did not reach the view after " + after);
                // Back to 3D, so the second check again starts with the 2D display off.
                Key(Keys.D3);
            }
            Rectangle box = gui.mapSlotDropDown.bounds;
            // The control's bounds are in GL control coordinates and are converted to screen
            // coordinates for the click.
            Point dropDown = app.Ui(() => app.Window.MainGLControl.PointToScreen(new Point(box.X + box.Width / 2, box.Y + box.Height / 2)));
            System.Diagnostics.Process.Start("xdotool", $"mousemove {dropDown.X} {dropDown.Y} sleep 0.3 click 1 sleep 0.5").WaitForExit();
            Assert.True(app.ClickMenuItem("Height"));
            PressTwoOverTheView("a choice from the drop-down");

            // Takes the first visible slider from the private list, because hidden sliders have no
            // place on screen to click.
            GLGuiSlider slider = app.Ui(() => Field<List<GLGuiSlider>>("activeMapSliders").First(s => s.visible));
            Rectangle value = slider.valueLabel.bounds;
            Point valueBox = app.Ui(() => app.Window.MainGLControl.PointToScreen(new Point(value.X + value.Width / 2, value.Y + value.Height / 2)));
            System.Diagnostics.Process.Start("xdotool", $"mousemove {valueBox.X} {valueBox.Y} sleep 0.3 click 1").WaitForExit();
            WaitFor(() => app.ShownMenus().Any(), 5);
            // ctrl+a selects the existing text so that typing 1 replaces it, and Return commits
            // it; the slider must then hold 1.
            System.Diagnostics.Process.Start("xdotool", "sleep 0.3 key ctrl+a type 1").WaitForExit();
            System.Diagnostics.Process.Start("xdotool", "sleep 0.3 key Return sleep 0.5").WaitForExit();
            Assert.Equal(1, slider.observedValue.value);
            PressTwoOverTheView("a value box closed with Enter");
        }

        [Fact]
        public void FullScreenAndBackKeepsTheViewDrawing()
        {
            Color[] before = Frame();
            Key(Keys.F);
            Assert.Equal(FormBorderStyle.None, app.Window.FormBorderStyle);
            // The diffuse composite texture must still be a live GL texture after the switch to
            // full screen and after the switch back.
            Assert.True(app.Ui(() => GL.IsTexture(MTProject.active.diffuseMapSlot.compositeTexture.glHandle)));
            Key(Keys.F);
            Assert.Equal(FormBorderStyle.Sizable, app.Window.FormBorderStyle);
            Assert.True(app.Ui(() => GL.IsTexture(MTProject.active.diffuseMapSlot.compositeTexture.glHandle)));
            // The view must still draw after the round trip, at more than half its earlier
            // brightness.
            Assert.True(Brightness(Frame()) > Brightness(before) * 0.5);
        }

        [Fact]
        public void LightingAndTilingChangeTheLitModelAndResetRestoresIt()
        {
            Color[] lit = Frame();
            app.Ui(() => { MTProject.active.lightIntensity.value = 0; MTProject.active.ambientIntensity.value = 0; });
            // With both light and ambient at zero, the model must come out below 80% of its lit
            // brightness.
            Assert.True(Brightness(Frame()) < Brightness(lit) * 0.8);
            app.Ui(() => MTProject.active.ResetLighting());
            // Reset must restore the lit frame pixel for pixel, not just roughly.
            Assert.Equal(lit, Frame());

            // Scaling U by 3 and offsetting V by 0.37 must change the sampled pixels. ResetTiling
            // must then give back the exact lit frame.
            app.Ui(() => { MTProject.active.textureUScaling.value = 3; MTProject.active.textureVOffset.value = 0.37; });
            Assert.NotEqual(lit, Frame());
            app.Ui(() => MTProject.active.ResetTiling());
            Assert.Equal(lit, Frame());
        }

        [Fact]
        public void SkyboxWireframeAndIndicatorsDrawWhenSwitchedOn()
        {
            Color[] plain = Frame();
            foreach (BoolVal option in new[] { MTProject.active.showSkybox, MTProject.active.showWireframe, MTProject.active.showLightIndicators })
            {
                // Each option is switched on, must change the frame, and is switched off before
                // the next one, so only one overlay is on at a time.
                app.Ui(() => option.value = true);
                Assert.NotEqual(plain, Frame());
                app.Ui(() => option.value = false);
            }
            app.Ui(() => MTProject.active.draw2Sided.value = false);
            // Turning off two-sided drawing is checked only in that the frame still renders at the
            // same sample count.
            Assert.Equal(plain.Length, Frame().Length);
            app.Ui(() => MTProject.active.draw2Sided.value = true);
        }

        Color CubeFace(TextureTarget face) => app.Ui(() =>
        {
            // Reads mip level 0 of one face of the environment cube map into a buffer sized for
            // 128 by 128 BGRA. It unbinds the texture afterwards and returns the first texel's
            // colour.
            GL.BindTexture(TextureTarget.TextureCubeMap, MTProject.active.environmentMap);
            byte[] pixels = new byte[128 * 128 * 4];
            GL.GetTexImage(face, 0, PixelFormat.Bgra, PixelType.UnsignedByte, pixels);
            GL.BindTexture(TextureTarget.TextureCubeMap, 0);
            return Color.FromArgb(pixels[2], pixels[1], pixels[0]);
        });

        [Fact]
        public void ASkyboxFaceChangesOnApplyAndTheDefaultSkyboxComesBack()
        {
            Color original = CubeFace(TextureTarget.TextureCubeMapNegativeZ);
            string red = JobTests.Temp(".png");
            using (var image = new ImageMagick.MagickImage(ImageMagick.MagickColors.Red, 128, 128)) image.Write(red);
            // ImageMagick writes a plain red image as 1-bit indexed, so face loading must also
            // accept an indexed bitmap.
            using (Bitmap indexed = new Bitmap(red)) Assert.Equal(System.Drawing.Imaging.PixelFormat.Format1bppIndexed, indexed.PixelFormat);
            string unreadable = JobTests.Temp(".png");
            File.WriteAllText(unreadable, "not an image");
            Bitmap front = MTProject.active.environmentMapFrontTex.bitmap;
            app.AnswerFileDialog(() => JobTests.Call(gui, "openNewSkyboxFaceFileCallback", "Change Skybox Front Face", MTProject.active.environmentMapFrontTex), unreadable);
            // A file that is not an image must leave the face's bitmap object unchanged.
            Assert.Same(front, MTProject.active.environmentMapFrontTex.bitmap);
            app.AnswerFileDialog(() => JobTests.Call(gui, "openNewSkyboxFaceFileCallback", "Change Skybox Front Face", MTProject.active.environmentMapFrontTex), red);
            // The new face reaches the cube map only after the environment map is rebuilt.
            app.Ui(() => MTProject.active.CreateEnvironmentMap(true, false));
            Assert.Equal(Color.FromArgb(255, 0, 0), CubeFace(TextureTarget.TextureCubeMapNegativeZ));

            // A project saved with the custom face brings it back when opened.
            string project = JobTests.Temp(".mndtx2");
            // Saving, falling back to the default map and then loading must bring the red face
            // back from the project file.
            app.Ui(() => { MTProject.active.SaveProjectToFile(project); MTProject.active.UseDefaultEnvironmentMap(); gui.loadProject(project); });
            Assert.Equal(Color.FromArgb(255, 0, 0), CubeFace(TextureTarget.TextureCubeMapNegativeZ));
            app.Ui(() => MTProject.active.UseDefaultEnvironmentMap());
            Assert.Equal(original, CubeFace(TextureTarget.TextureCubeMapNegativeZ));
            // Going back to the default must restore the original face and clear the custom-map
            // flag.
            Assert.False(MTProject.active.hasCustomEnvMap);
        }

        [Fact]
        public void PreviewModelsImportAndExport()
        {
            GLGuiSingleSelect box = Field<GLGuiSingleSelect[]>("meshSingleSelects").First(s => s.itemName == "Box");
            // Calls the button's private click callback directly instead of clicking on screen.
            var click = (GLGuiControl.guiCallback)typeof(GLGuiButton).GetField("onClickCallback", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
            app.Ui(() => click());
            Assert.Equal("Box", MTProject.active.displayModelName);

            string obj = JobTests.Temp(".obj");
            // One quad face over four vertices with texture coordinates, so the import must split
            // it into 2 triangles.
            File.WriteAllText(obj, "v 0 0 0\nv 1 0 0\nv 1 0 2\nv 0 0 2\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\nf 1/1 2/2 3/3 4/4\n");
            Assert.True(app.Ui(() => GLGeometryManager.LoadFile("Import Custom...", obj, true, false, true, true)));
            Assert.Equal(2, GLGeometryManager.GetNumTriangles("Import Custom..."));
            string dae = JobTests.Temp(".dae");
            Assert.True(app.Ui(() => GLGeometryManager.SaveToFile("Import Custom...", dae)));
            // The COLLADA export must contain vertex data as a float_array.
            Assert.Contains("<float_array", File.ReadAllText(dae));
            // An unknown extension must end in a message box with this exact text, not a written
            // file.
            Assert.Equal("Model Export Error: Unsupported model format: .xyz", app.AnswerMessageBox(() => GLGeometryManager.SaveToFile("Import Custom...", JobTests.Temp(".xyz"))));
        }

        [Fact]
        public void HelpTopicShowsItsOwnPage()
        {
            GLGuiDropDown topics = gui.documentationDropDown;
            GLGuiPanel help = Field<GLGuiPanel>("helpPanel");
            // The help panel's children are its pages, one per documentation title.
            var pages = ((List<GLGuiControl>)typeof(GLGuiControl).GetField("children", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(help)).ToList();
            app.Ui(() => topics.selectedItem = 3);
            // Choosing topic 3 must leave exactly page 3 visible.
            Assert.Equal(new[] { 3 }, Enumerable.Range(0, pages.Count).Where(i => pages[i].visibleTest()).ToArray());
            Assert.Equal(MindTexDocumentation.documentationTitles.Length, pages.Count);
        }

        [Fact]
        public void GradientEdgesSettingIsReadBackFromTheRegistryAtStart()
        {
            foreach (string stored in new[] { "0", "1" })
            {
                // Writes the value under the current user's key, then runs the start-up checks so
                // the window reads it back. Both "0" and "1" are tried so the setting is shown to
                // follow the stored value.
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software").CreateSubKey("TalveRex").CreateSubKey("MindTex 2"))
                    key.SetValue("UIEdgeGradient", stored);
                app.Ui(() => app.Window.StartUpChecks());
                Assert.Equal(stored == "1", app.Window.showGradientEdgesInView.value);
            }
        }

        [Fact]
        public void ClosingWithChangesAsksToSaveAndCancelKeepsTheWindow()
        {
            // Marked as changed so that closing must ask. Answering Cancel must cancel the close
            // and leave the window loaded and visible.
            app.Ui(() => MTProject.active.changedSinceLastSave = true);
            FormClosingEventArgs closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
            Assert.Equal("Save Changes: Save Changes to 'bricks'?", app.AnswerMessageBox(() => JobTests.Call(app.Window, "MindTexWindow_FormClosing", app.Window, closing), DialogResult.Cancel));
            Assert.True(closing.Cancel);
            Assert.True(app.Window.Loaded && app.Window.Visible);
        }
    }
}
