/*
 * Checks map saving, export settings and the batch tool by calling, on the window's thread, the
 * private methods their dialogs hand paths to, and reading the written files back through
 * Magick.NET. xUnit builds a new instance for each test, so the constructor opens the bricks
 * project and resets the export settings before every test. Any message box a call raises is
 * answered through AppFixture.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ImageMagick;
using MindTexPro;
using Xunit;

namespace MindTex.Tests
{
    /// <summary>Saving maps, export settings and the batch tool, through the methods their dialogs hand the chosen paths to.</summary>
    [Collection("window")]
    public class ExportTests
    {
        readonly AppFixture app;
        readonly WorkPanelGUI gui;
        public ExportTests(AppFixture app)
        {
            this.app = app;
            gui = app.Window.workPanelGUI;
            JobTests.OpenBricks(app);
            app.Ui(() => MTProject.active.ResetMapExportSettings(false));
        }

        /// <summary>
        /// Magick.NET is used so that TGA and DDS files can be decoded as well as PNG and JPEG.
        /// </summary>
        static Bitmap Read(string file) { using (var image = new MagickImage(file)) return image.ToBitmap(); }

        [Fact]
        public void SaveThisMapWritesTheChannelsItsGenerationStringAsks()
        {
            string file = JobTests.Temp(".tga");
            // All three generation entries are the same, so the test expects equal R, G and B with
            // opaque alpha.
            app.Ui(() => { MTProject.active.mapExportChannelGeneration[0].value = "D.g; D.g; D.g"; MTProject.active.mapExportFormat[0].value = 1; });
            Assert.True(app.Ui(() => (bool)JobTests.Call(gui, "saveMap", MTProject.active.diffuseMapSlot, file)));
            Bitmap written = Read(file);
            Assert.Equal(new Size(64, 64), written.Size);
            Color c = written.GetPixel(20, 20);
            Assert.True(c.R == c.G && c.G == c.B && c.A == 255);
            // The file is flipped vertically against the composite bitmap: row 20 of the 64-high
            // file matches row 63 - 20 = 43 of the composite.
            Assert.InRange(c.G - MTProject.active.diffuseMapSlot.compositeTexture.bitmap.GetPixel(20, 63 - 20).G, -2, 2);
        }

        [Fact]
        public void AChannelGenerationSyntaxErrorIsReportedAndSaveAllMapsEndsThere()
        {
            string dir = JobTests.Temp("-bad");
            Directory.CreateDirectory(dir);
            // The box has to be answered before saveAllMapsToLocation returns, so the Call runs
            // through AnswerMessageBox.
            app.Ui(() => MTProject.active.mapExportChannelGeneration[2].value = "H.r +; ;");
            // The box is read for a while before it is answered; the save then returns.
            Assert.Equal("Map Export Error: Failed to save Height map! Map Export Settings > Channel Generation: syntax error.",
                app.AnswerMessageBox(() => JobTests.Call(gui, "saveAllMapsToLocation", Path.Combine(dir, "rock.png")), DialogResult.OK, 30, 1500));
            // Only the diffuse and normal maps exist afterwards, so the maps after the failing
            // height map are not written.
            Assert.Equal(new[] { "rock_d.png", "rock_n.png" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, System.StringComparer.Ordinal));
            // The progress indicator must be cleared even though the save ended in an error.
            Assert.False(gui.progressIndicator.IsProcessing);
        }

        [Fact]
        public void SaveAllMapsWritesEachEnabledMapWithItsPrefixAndSuffix()
        {
            string dir = JobTests.Temp("-all");
            Directory.CreateDirectory(dir);
            // Index 3 takes the prefix, giving T_rock_s, and index 1 takes a 32 by 16 size, which
            // is checked on rock_n.
            app.Ui(() => { MTProject.active.mapExportPrefix[3].value = "T_"; MTProject.active.mapExportWidths[1].value = 32; MTProject.active.mapExportHeights[1].value = 16; });
            app.Ui(() => JobTests.Call(gui, "saveAllMapsToLocation", Path.Combine(dir, "rock.dds")));
            // An ordinal sort puts "T_" first, because 'T' (84) sorts before any lowercase letter.
            Assert.Equal(new[] { "T_rock_s.dds", "rock_ao.dds", "rock_d.dds", "rock_g.dds", "rock_h.dds", "rock_n.dds" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, System.StringComparer.Ordinal));
            Assert.Equal(new Size(32, 16), Read(Path.Combine(dir, "rock_n.dds")).Size);
        }

        [Fact]
        public void ExportSettingsAreKeptInTheRegistry()
        {
            app.Ui(() =>
            {
                MTProject p = MTProject.active;
                p.mapSlotsEnabled[6].value = true;
                p.mapExportSuffix[6].value = "_refl";
                p.mapExportFormat[6].value = 0;
                // Saving, resetting and loading shows that the values come back from the registry.
                // The final reset and save leave default settings behind for later tests.
                p.SaveMapExportPrefsToRegistry();
                p.ResetMapExportSettings(false);
                Assert.False(p.mapSlotsEnabled[6].value);
                p.LoadMapExportPrefsFromRegistry();
                Assert.True(p.mapSlotsEnabled[6].value);
                Assert.Equal("_refl", p.mapExportSuffix[6].value);
                Assert.Equal(0, p.mapExportFormat[6].value);
                p.ResetMapExportSettings(false);
                p.SaveMapExportPrefsToRegistry();
            });
        }

        /// <summary>
        /// The batch inputs are private fields, so they are set by reflection. The filter admits
        /// only .png and .jpg files, which is why notes.txt is skipped.
        /// </summary>
        void SetBatchFolders(string input, string output) => app.Ui(() =>
        {
            ((GLGuiLabel)typeof(WorkPanelGUI).GetField("batchInputDirectoryLabel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gui)).SetString(input, true);
            ((GLGuiLabel)typeof(WorkPanelGUI).GetField("batchOutputDirectoryLabel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gui)).SetString(output, true);
            ((StringVal)typeof(WorkPanelGUI).GetField("batchImportFilenameFilter", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gui)).value = "*.png;*.jpg";
        });

        [Fact]
        public void BatchToolGeneratesTheMapsOfEveryMatchingImage()
        {
            string input = JobTests.Temp("-in"), output = JobTests.Temp("-out");
            Directory.CreateDirectory(input);
            Directory.CreateDirectory(output);
            JobTests.Bricks(32).Save(Path.Combine(input, "one.png"));
            JobTests.Bricks(48).Save(Path.Combine(input, "two.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
            File.WriteAllText(Path.Combine(input, "notes.txt"), "skipped");
            SetBatchFolders(input, output);
            // The batch run is given 120 seconds to show its box instead of the default 30.
            Assert.Equal("Batching Complete: Batching complete - 2 succeeded, 0 failed", app.AnswerMessageBox(() => JobTests.Call(gui, "runBatchingTool"), DialogResult.OK, 120));
            // Two images at six maps each, as the save-all test writes by default, give twelve
            // files.
            Assert.Equal(12, Directory.GetFiles(output).Length);
            // Each output keeps its input's size and extension: the 48-pixel JPEG gives a 48 by 48
            // two_n.jpg.
            Assert.Equal(new Size(48, 48), Read(Path.Combine(output, "two_n.jpg")).Size);

            string empty = JobTests.Temp("-empty");
            Directory.CreateDirectory(empty);
            SetBatchFolders(empty, output);
            // A folder with no matching images still ends with a completion box that reports zero
            // for both counts.
            Assert.Equal("Batching Complete: Batching complete - 0 succeeded, 0 failed", app.AnswerMessageBox(() => JobTests.Call(gui, "runBatchingTool")));
        }
    }
}
