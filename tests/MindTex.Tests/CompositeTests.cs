/*
 * Checks the map-compositing code by building small textures pixel by pixel and running them
 * through ImageProcessing.CreateCompositeTexture. Each call is made on the window's thread through
 * AppFixture.Ui, and the result is read back into a grid indexed [x, y]. The tests compare the GPU
 * path with the processor path, check how blend modes, channel mapping and alpha masking combine
 * layers, and check that each post adjustment moves a chosen pixel its own way while neutral
 * settings leave the image unchanged. A final test checks that normal-map output stays unit
 * length.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using MindTexPro;
using OpenTK;
using Xunit;

namespace MindTex.Tests
{
    /// <summary>The map generation shaders, through ImageProcessing.CreateCompositeTexture as the map slots call it.</summary>
    [Collection("window")]
    public class CompositeTests
    {
        /// <summary>
        /// Every test texture and every composite result is this many pixels square, so the pixel
        /// coordinates the tests read must lie between 0 and 15.
        /// </summary>
        const int Size = 16;
        readonly AppFixture app;
        public CompositeTests(AppFixture app) { this.app = app; }

        /// <summary>
        /// The bitmap is filled on the test thread, but the MTTexture is constructed on the
        /// window's thread, like every other program call in these tests.
        /// </summary>
        MTTexture Image(Func<int, int, Color> pixel)
        {
            Bitmap bmp = new Bitmap(Size, Size, PixelFormat.Format32bppArgb);
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                    bmp.SetPixel(x, y, pixel(x, y));
            return app.Ui(() => new MTTexture(bmp, true, false));
        }

        /// <summary>
        /// The defaults are the neutral settings: brightness and contrast of 1, and everything else
        /// zero. The neutral check in the adjustment theory relies on them leaving pixels within 2
        /// of the source.
        /// </summary>
        public class Adjust
        {
            public Vector4d Brightness = new Vector4d(1), Contrast = new Vector4d(1), Inversion = Vector4d.Zero, Wear = Vector4d.Zero, Highlight = Vector4d.Zero;
            public double Hue, Saturation, ShapeInversion, Flatten, AutoTile;
        }

        /// <summary>
        /// A null adjust becomes a fresh neutral Adjust, and the post-layer lists default to empty.
        /// The returned grid is indexed [x, y], so tests read [column, row].
        /// </summary>
        Color[,] Composite(List<MTMapLayer> layers, List<MTLayerInputChannelDesc> descs, Adjust adjust = null, MTTexture baseTex = null, bool normalMap = false, bool cpu = false, double bias = 2, List<MTMapLayer> post = null, List<MTLayerInputChannelDesc> postDescs = null)
        {
            adjust ??= new Adjust();
            return app.Ui(() =>
            {
                ImageProcessing.CreateCompositeTexture(new Size(Size, Size), adjust.AutoTile, normalMap, new Vector4d(0.5, 0.5, 0.5, 1), new Vector4d(1), bias,
                    TextureChannelFlags.R, TextureChannelFlags.G, TextureChannelFlags.B, TextureChannelFlags.A,
                    TextureChannelFlags.R, TextureChannelFlags.G, TextureChannelFlags.B, TextureChannelFlags.A,
                    baseTex, layers, descs, post ?? new List<MTMapLayer>(), postDescs ?? new List<MTLayerInputChannelDesc>(),
                    adjust.Brightness, adjust.Contrast, adjust.Hue, adjust.Saturation, adjust.Inversion, adjust.ShapeInversion, adjust.Flatten,
                    adjust.Wear, adjust.Highlight, out MTTexture result, cpu);
                Color[,] pixels = new Color[Size, Size];
                for (int y = 0; y < Size; y++)
                    for (int x = 0; x < Size; x++)
                        pixels[x, y] = result.bitmap.GetPixel(x, y);
                return pixels;
            });
        }

        static MTMapLayer Layer(MTTexture tex, double weight, LayerBlendType type = LayerBlendType.Normal) => new MTMapLayer("layer", tex, weight, type);

        /// <summary>
        /// Every channel, alpha included, must be within tolerance. For example, 100 against 103
        /// fails with the default of 2 but passes with the GPU comparison's 4.
        /// </summary>
        internal static void Near(Color expected, Color actual, int tolerance = 2)
        {
            Assert.True(Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance && Math.Abs(expected.B - actual.B) <= tolerance && Math.Abs(expected.A - actual.A) <= tolerance,
                "expected " + expected + " but got " + actual);
        }

        /// <summary>
        /// x * 16 runs from 0 to 240 for x up to 15, so each channel stays in byte range. For
        /// example, (3, 5) gives R 48, G 80, B 15.
        /// </summary>
        static readonly Func<int, int, Color> Pattern = (x, y) => Color.FromArgb(255, x * 16, y * 16, (x * y) % 256);

        [Fact]
        public void NormalBlendOnTheGpuMatchesTheProcessorPath()
        {
            // Only the second layer's G blend value is changed, so the two paths are compared with
            // a per-channel setting that differs from the other channels.
            var layers = new List<MTMapLayer> { Layer(Image(Pattern), 0.6), Layer(Image((x, y) => Color.FromArgb(40 + x * 12, 200, 255 - y * 10, 30)), 0.7) };
            layers[1].blendValG.value = 0.2;
            var descs = new List<MTLayerInputChannelDesc> { new MTLayerInputChannelDesc(), new MTLayerInputChannelDesc() };
            Color[,] gpu = Composite(layers, descs, bias: 0.25);
            Color[,] cpu = Composite(layers, descs, bias: 0.25, cpu: true);
            // The processor keeps full precision between layers and truncates; the GPU rounds to 8 bits after each pass.
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                    Near(cpu[x, y], gpu[x, y], 4);
        }

        [Fact]
        public void MultiplyChannelMappingAndAlphaMaskingFollowTheirRules()
        {
            MTTexture base1 = Image((x, y) => Color.FromArgb(255, 200, 100, 50));
            MTTexture half = Image((x, y) => Color.FromArgb(255, 128, 128, 128));
            var one = new MTLayerInputChannelDesc();
            // Multiply by 128 scales each channel by 128/255: 200 gives about 100.4, 100 about
            // 50.2 and 50 about 25.1. That is (100, 50, 25) within the tolerance of 2. The images
            // are uniform, so any pixel would do.
            Near(Color.FromArgb(255, 100, 50, 25), Composite(new List<MTMapLayer> { Layer(base1, 1), Layer(half, 1, LayerBlendType.Multiply) }, new List<MTLayerInputChannelDesc> { one, one })[3, 3]);

            // One gives 1, Blank gives 0, and a channel may read another.
            var mapped = new MTLayerInputChannelDesc(TextureChannel.One, TextureChannel.Blank, TextureChannel.R, TextureChannel.A);
            // Traced from base1 (A 255, R 200): R is One (255), G is Blank (0), B reads R (200)
            // and A reads A (255). That gives ARGB 255, 255, 0, 200.
            Near(Color.FromArgb(255, 255, 0, 200), Composite(new List<MTMapLayer> { Layer(base1, 1) }, new List<MTLayerInputChannelDesc> { mapped })[5, 9]);

            // With alpha masking a layer half transparent moves the result only half way.
            MTMapLayer masked = Layer(Image((x, y) => Color.FromArgb(128, 255, 255, 255)), 1);
            masked.useAlphaMasking.value = true;
            // White at alpha 128 over black: 128/255 is about 0.5, so R lands near 128. The range
            // 120 to 136 allows for rounding on either path.
            Color c = Composite(new List<MTMapLayer> { Layer(Image((x, y) => Color.Black), 1), masked }, new List<MTLayerInputChannelDesc> { one, one })[0, 0];
            Assert.InRange((int)c.R, 120, 136);
        }

        /// <summary>
        /// Each name must match a case in the switch of the theory. That switch has no default, so
        /// a row whose name matches no case would pass without any check.
        /// </summary>
        public static IEnumerable<object[]> Adjustments()
        {
            yield return new object[] { "brightness", new Action<Adjust>(a => a.Brightness = new Vector4d(1.5, 1.5, 1.5, 1)) };
            yield return new object[] { "contrast", new Action<Adjust>(a => a.Contrast = new Vector4d(2, 2, 2, 1)) };
            yield return new object[] { "hue", new Action<Adjust>(a => a.Hue = 0.33) };
            yield return new object[] { "saturation", new Action<Adjust>(a => a.Saturation = -0.5) };
            yield return new object[] { "inversion", new Action<Adjust>(a => a.Inversion = new Vector4d(1, 1, 1, 0)) };
            yield return new object[] { "wear", new Action<Adjust>(a => a.Wear = new Vector4d(0.5, 0.5, 0.5, 0)) };
            yield return new object[] { "highlight", new Action<Adjust>(a => a.Highlight = new Vector4d(1, 1, 1, 0)) };
            yield return new object[] { "flatten", new Action<Adjust>(a => a.Flatten = 1) };
            yield return new object[] { "seam", new Action<Adjust>(a => a.AutoTile = 1) };
        }

        [Theory]
        [MemberData(nameof(Adjustments))]
        public void EachPostAdjustmentMovesThePixelsItsWayAndNeutralLeavesThem(string name, Action<Adjust> set)
        {
            // A reddish left half fading to a dark right half; the base image is dark grey on the left, bright yellow on the right.
            MTTexture image = Image((x, y) => Color.FromArgb(255, 220 - x * 8, 60 + y * 4, 40));
            // The left half (x below 8) of the base is dark and the right half bright. The wear
            // and highlight cases compare x = 2 against x = 12 to see how each adjustment follows
            // the base.
            MTTexture baseTex = Image((x, y) => x < Size / 2 ? Color.FromArgb(255, 40, 40, 40) : Color.FromArgb(255, 255, 230, 0));
            var layers = new List<MTMapLayer> { Layer(image, 1) };
            var descs = new List<MTLayerInputChannelDesc> { new MTLayerInputChannelDesc() };
            Color[,] neutral = Composite(layers, descs, new Adjust(), baseTex);
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                    Near(image.bitmap.GetPixel(x, y), neutral[x, y]);

            Adjust adjust = new Adjust();
            set(adjust);
            Color[,] moved = Composite(layers, descs, adjust, baseTex);
            // Before any adjustment, pixel (2, 8) is R 220 - 16 = 204, G 60 + 32 = 92, B 40.
            Color before = neutral[2, 8], after = moved[2, 8];
            switch (name)
            {
                case "brightness": Assert.True(after.GetBrightness() > before.GetBrightness() + 0.1); break;
                // Doubling contrast pushes R at 204, above the midpoint, up, and B at 40, below
                // it, down, each by more than 20.
                case "contrast": Assert.True(after.R > before.R + 20 && after.B < before.B - 20); break;
                case "hue": Assert.True(Math.Abs(after.GetHue() - before.GetHue()) > 60); break;
                case "saturation": Assert.True(after.GetSaturation() < 0.05); break;
                // Inverting 204, 92, 40 gives about 51, 163, 215.
                case "inversion": Near(Color.FromArgb(255, 255 - before.R, 255 - before.G, 255 - before.B), after); break;
                // Over the dark base, R at x = 2 drops below 10. At x = 12, over the yellow base,
                // R stays nonzero and within 2 of its neutral 220 - 96 = 124.
                case "wear": Assert.True(after.R < 10 && moved[12, 8].R > 0 && Math.Abs(moved[12, 8].R - neutral[12, 8].R) <= 2); break;
                case "highlight": Assert.True(after.R < 10 && moved[12, 8].R > 200); break;
                // Either the pixel at x = 2 moves toward mid brightness, or the pixel at x = 13
                // changes brightness by more than 0.05.
                case "flatten": Assert.True(Math.Abs(after.GetBrightness() - 0.5) < Math.Abs(before.GetBrightness() - 0.5) || Math.Abs(moved[13, 8].GetBrightness() - neutral[13, 8].GetBrightness()) > 0.05); break;
                // Unadjusted, the edge pixels differ sharply: R is 220 at x = 0 and 220 - 120 =
                // 100 at x = 15. With AutoTile set to 1, the two edges must come within 24 of each
                // other.
                case "seam": Near(moved[0, 8], moved[Size - 1, 8], 24); Assert.True(Math.Abs(neutral[0, 8].R - neutral[Size - 1, 8].R) > 100); break;
            }
        }

        [Fact]
        public void ANormalMapStaysUnitLengthAndShapeInversionFlipsItsSlopes()
        {
            // Decoded, this colour is about (0.41, -0.22, 0.73), whose length is only about 0.86.
            // The composite therefore has to normalize it to pass the unit-length check.
            MTTexture tilted = Image((x, y) => Color.FromArgb(200, 180, 100, 220));
            var layers = new List<MTMapLayer> { Layer(tilted, 1) };
            var descs = new List<MTLayerInputChannelDesc> { new MTLayerInputChannelDesc() };
            // Only the x and y contrast is doubled, which steepens the slopes while z stays the
            // same.
            Adjust steeper = new Adjust { Contrast = new Vector4d(2, 2, 1, 1) };
            foreach (Adjust adjust in new[] { new Adjust(), steeper, new Adjust { ShapeInversion = 1 } })
            {
                Color c = Composite(layers, descs, adjust, normalMap: true)[4, 4];
                // Each byte maps from 0..255 onto -1..1: 0 gives -1, 127.5 gives 0 and 255 gives
                // 1.
                double nx = c.R / 127.5 - 1, ny = c.G / 127.5 - 1, nz = c.B / 127.5 - 1;
                Assert.InRange(Math.Sqrt(nx * nx + ny * ny + nz * nz), 0.97, 1.03);
                // The input slopes are nx > 0 and ny < 0, so inversion must flip both signs. The
                // input alpha of 200 must also come out below 128.
                if (adjust.ShapeInversion == 1) Assert.True(nx < 0 && ny > 0 && c.A < 128);
            }
        }
    }
}
