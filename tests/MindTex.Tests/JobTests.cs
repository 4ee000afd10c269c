using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using MindTexPro;
using Xunit;

namespace MindTex.Tests
{
    /// <summary>The jobs, through the window's own callbacks and the methods they hand their files to.</summary>
    [Collection("window")]
    public class JobTests
    {
        readonly AppFixture app;
        public JobTests(AppFixture app) { this.app = app; app.Ui(() => app.Window.hasValidLicenseKey = true); }

        internal static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

        internal static Bitmap Bricks(int size = 64)
        {
            Bitmap bmp = new Bitmap(size, size);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    bmp.SetPixel(x, y, (x % 16 < 2 || y % 8 < 2) ? Color.FromArgb(60, 50, 40) : Color.FromArgb(200, 90 + x, 60, 40));
            return bmp;
        }

        static Color Mid(MTMapSlot slot) => slot.compositeTexture.bitmap.GetPixel(slot.compositeTexture.Width / 2 + 5, slot.compositeTexture.Height / 2 + 3);

        [Fact]
        public void OpenDiffuseGeneratesEveryMapSlot()
        {
            app.Ui(() => { MTProject.active.changedSinceLastSave = false; Call(app.Window.workPanelGUI, "loadDiffuseBmp", true, "bricks", Bricks(), true); });
            MTProject p = MTProject.active;
            Assert.False(p.isEmpty);
            Assert.Equal(MapType.Diffuse, p.projectBaseType);
            foreach (var slot in new MTMapSlot[] { p.diffuseMapSlot, p.normalMapSlot, p.heightMapSlot, p.specularMapSlot, p.glossMapSlot, p.glowMapSlot, p.reflectMapSlot, p.ambOccMapSlot })
                Assert.Equal(new Size(64, 64), slot.compositeTexture.Size);
            Color diffuse = Mid(p.diffuseMapSlot);
            Assert.True(diffuse.R > diffuse.G + 40, "diffuse keeps the image: " + diffuse);
            Color normal = Mid(p.normalMapSlot);
            Assert.True(normal.B > 180, "normal map is bluish: " + normal);
            Color occlusion = Mid(p.ambOccMapSlot);
            Assert.True(occlusion.B > 60, "ambient occlusion is lit on flat brick: " + occlusion);
        }
    }
}
