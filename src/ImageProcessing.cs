/*
 * Builds texture maps from bitmaps with two engines. CPU filters (blur, luminance, emboss, normal
 * and height derivation, bilinear resize and layer blending) work on 32-bit BGRA byte arrays.
 * OpenGL passes composite layers through two ping-pong render targets. Each filter reads from a
 * buffer separate from the one it writes, splits the image into horizontal bands with one worker
 * thread per processor, and lets the calling thread wait until the last worker signals, mostly
 * polling to update progress and redraw the window. Pixel coordinates wrap on both axes, so every
 * image is treated as tiling. The render targets live in static fields, are created on first use
 * and are rebuilt after CleanUp or when a different size is requested.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MindTexPro;
using System.Drawing;
using System.Threading;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using OpenTK.Graphics;

namespace MindTexPro
{
    /// <summary>
    /// Every member is static, so all callers share the Gaussian kernel and the single pair of
    /// render targets with their size and rebuild flag.
    /// </summary>
    public class ImageProcessing
    {
        /// <summary>
        /// Built once from the two constants below; constants are compile-time values, so declaring
        /// them after this field does not leave them zero. With a 3×3 size and spread 9.25 the
        /// normalized weights are nearly uniform: about 0.112 at the center and 0.111 at edges and
        /// corners, summing to 1.
        /// </summary>
        static double[,] gaussianKernel = GaussianKernel(gaussianKernelLength, 9.25);
        const int gaussianKernelLength = 3;
        /// <summary>
        /// Distance from the kernel center to its edge: 1 for a length of 3, so the blur loops run
        /// from -1 to 1.
        /// </summary>
        const int gaussianKernelHalfLength = gaussianKernelLength / 2;

        /// <summary>
        /// Weighted sum of red, green and blue with the Rec. 709 luma coefficients, which add up to
        /// 1, so white (1,1,1) yields 1 and alpha is ignored. The emboss and normal filters use it
        /// as the height of a pixel.
        /// </summary>
        static double Luminance(OpenTK.Vector4d color)
        {
            return (0.2126 * color.X) + (0.7152 * color.Y) + (0.0722 * color.Z);
        }

        /// <summary>
        /// Unweighted mean of the three color channels; unlike Luminance, pure green (0,1,0) gives
        /// 0.333 rather than 0.7152.
        /// </summary>
        static double Grayscale(OpenTK.Vector4d color)
        {
            return ((color.X + color.Y + color.Z) / 3);
        }

        /// <summary>
        /// Modulo that never returns a negative result, so out-of-range coordinates wrap. For
        /// example n = -1, m = 5 gives ((-1 % 5) + 5) % 5 = 4, and n = 7, m = 5 gives 2. An m of
        /// zero throws DivideByZeroException.
        /// </summary>
        static int ArrayModulus(int n, int m)
        {
            return ((n % m) + m) % m;
        }

        /// <summary>
        /// Converts a pixel coordinate to the byte offset of that pixel's first (blue) byte,
        /// wrapping both axes so neighbour lookups past an edge read the opposite side. Rows are
        /// assumed to lie exactly width * bytesPerPixel bytes apart. Example: width 4, height 3, 4
        /// bytes per pixel, x = -1, y = 3 wraps to (3, 0) and gives (3 + 0 * 4) * 4 = 12.
        /// </summary>
        static int CoordToIndex(int x, int y, int width, int height, int bytesPerPixel)
        {
            return ((ArrayModulus(x, width) + (ArrayModulus(y, height) * width)) * bytesPerPixel);
        }

        /// <summary>
        /// Linear interpolation without clamping: n = 0 returns a, n = 1 returns b, and a = 0, b =
        /// 8, n = 0.25 returns 2. Values of n outside 0..1 extrapolate.
        /// </summary>
        static double Lerp(double a, double b, double n)
        {
            return (a * (1 - n)) + (b * n);
        }

        /// <summary>
        /// Interpolates all four components, alpha included, by the same factor.
        /// </summary>
        static OpenTK.Vector4d Lerp(OpenTK.Vector4d a, OpenTK.Vector4d b, double n)
        {
            return new OpenTK.Vector4d(Lerp(a.X, b.X, n), Lerp(a.Y, b.Y, n), Lerp(a.Z, b.Z, n), Lerp(a.W, b.W, n));
        }

        /// <summary>
        /// The defaults restrict a value to the 0..1 color range; StoreRGBAVectorTo passes 0..255
        /// instead.
        /// </summary>
        static double Clamp(double n, double min = 0, double max = 1)
        {
            return Math.Max(min, Math.Min(max, n));
        }

        /// <summary>
        /// These four readers take each pixel as blue, green, red, alpha at offsets 0 to 3. That is
        /// the byte order of 32-bit ARGB bitmap data and of the BGRA OpenGL readbacks in this file.
        /// An alpha byte of 255 gives 1.0 and 0 gives 0.0.
        /// </summary>
        static double PixelAToDouble(int index, ref byte[] pixels)
        {
            return Clamp((double)pixels[index + 3] / 255, 0, 1);
        }

        static double PixelRToDouble(int index, ref byte[] pixels)
        {
            return Clamp((double)pixels[index + 2] / 255, 0, 1);
        }

        static double PixelGToDouble(int index, ref byte[] pixels)
        {
            return Clamp((double)pixels[index + 1] / 255, 0, 1);
        }

        static double PixelBToDouble(int index, ref byte[] pixels)
        {
            return Clamp((double)pixels[index + 0] / 255, 0, 1);
        }

        /// <summary>
        /// Height of one pixel, taken as its luminance; alpha does not contribute.
        /// </summary>
        static double PixelLuminanceToDouble(int index, ref byte[] pixels)
        {
            return Luminance(PixelToRGBAVector(index, ref pixels));
        }

        /// <summary>
        /// Builds (R, G, B, A) in 0..1 from the BGRA bytes at index, so X is red even though red is
        /// the third byte in memory.
        /// </summary>
        static OpenTK.Vector4d PixelToRGBAVector(int index, ref byte[] pixels)
        {
            return new OpenTK.Vector4d(PixelRToDouble(index, ref pixels), PixelGToDouble(index, ref pixels), PixelBToDouble(index, ref pixels), PixelAToDouble(index, ref pixels));
        }

        /// <summary>
        /// Inverse of PixelToRGBAVector, writing BGRA order. Each component is scaled by 255,
        /// clamped to 0..255 and truncated by the byte cast, so 0.5 becomes 127, not 128, and
        /// values above 1 saturate at 255.
        /// </summary>
        static void StoreRGBAVectorTo(OpenTK.Vector4d vec, int index, ref byte[] pixels)
        {
            pixels[index + 0] = (byte)Clamp(vec.Z * 255, 0, 255);
            pixels[index + 1] = (byte)Clamp(vec.Y * 255, 0, 255);
            pixels[index + 2] = (byte)Clamp(vec.X * 255, 0, 255);
            pixels[index + 3] = (byte)Clamp(vec.W * 255, 0, 255);
        }

        /// <summary>
        /// Overlay of one channel. At or below 0.5 the base multiplies the doubled blend; above 0.5
        /// it screens, and both branches give cBlend at cBase = 0.5. Example: base 0.25 and blend
        /// 0.5 give 2 * 0.25 * 0.5 = 0.25; base 0.75 and blend 0.5 give 1 - (1 - 0.5) * 0.5 = 0.75.
        /// Inputs outside 0..1 are not clamped.
        /// </summary>
        static double Overlay(double cBase, double cBlend)
        {
            if (cBase > 0.5)
            {
                return 1 - ((1 - 2 * (cBase - 0.5)) * (1 - cBlend));
            }
            return 2 * cBase * cBlend;
        }

        /// <summary>
        /// Applies the channel overlay to red, green and blue and returns the base alpha unchanged;
        /// the blend alpha is ignored.
        /// </summary>
        static OpenTK.Vector4d Overlay(ref OpenTK.Vector4d cBase, ref OpenTK.Vector4d cBlend)
        {
            return new OpenTK.Vector4d(Overlay(cBase.X, cBlend.X), Overlay(cBase.Y, cBlend.Y), Overlay(cBase.Z, cBlend.Z), cBase.W);
        }

        /// <summary>
        /// Builds a length×length Gaussian with standard deviation weight, then divides every cell
        /// by the total so the weights sum to 1. Because of that division the 1/(2πσ²) factor q
        /// does not change the result. The loops run offsets from -hLength to hLength, which fills
        /// exactly length cells when length is odd. A larger weight flattens the kernel toward an
        /// even average.
        /// </summary>
        public static double[,] GaussianKernel(int length, double weight)
        {
            double[,] retVal = new double[length, length];

            double totVal = 0;
            int hLength = length / 2;
            double e = 0;
            double weightSquare = weight * weight;
            double q = 1.0 / (2.0 * Math.PI * weightSquare);

            for (int x = -hLength; x <= hLength; x++)
            {
                for (int y = -hLength; y <= hLength; y++)
                {
                    // Squared distance from the center over 2σ². For the corner (1,1) with σ =
                    // 9.25 this is 2 / 171.125 ≈ 0.0117, so exp(-e) ≈ 0.988 against 1 at the
                    // center.
                    e = ((y * y) + (x * x)) / (2.0 * weightSquare);
                    retVal[x + hLength, y + hLength] = q * Math.Exp(-e);
                    totVal += retVal[x + hLength, y + hLength];
                }
            }

            // Fix the total.
            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < length; j++)
                {
                    // Multiplying by the reciprocal of the sum normalizes, so a blur with these
                    // weights keeps overall brightness.
                    retVal[i, j] = retVal[i, j] * (1.0 / totVal);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Bilinear sample at texture coordinates (u, v), where 0..1 spans the image once. The four
        /// surrounding texels are found with wrapping, so u = 1 samples the same as u = 0 and the
        /// right and bottom edges blend into the left and top. Example with width 4: u = 0.375
        /// gives sampleU = 1.5, columns 1 and 2, and a horizontal weight of 0.5. When sampleU is a
        /// whole number, floor and ceiling match and that texel is returned exactly.
        /// </summary>
        static OpenTK.Vector4d LinearWrapSample(double u, double v, int pixelsWidth, int pixelsHeight, int bpp, ref byte[] pixels)
        {
            double sampleU = pixelsWidth * u;
            double sampleV = pixelsHeight * v;

            int floorX = (int)Math.Floor(sampleU);
            int ceilX = (int)Math.Ceiling(sampleU);
            int floorY = (int)Math.Floor(sampleV);
            int ceilY = (int)Math.Ceiling(sampleV);

            int topLeftIndex = CoordToIndex(floorX, floorY, pixelsWidth, pixelsHeight, bpp);
            int topRightIndex = CoordToIndex(ceilX, floorY, pixelsWidth, pixelsHeight, bpp);
            int bottomLeftIndex = CoordToIndex(floorX, ceilY, pixelsWidth, pixelsHeight, bpp);
            int bottomRightIndex = CoordToIndex(ceilX, ceilY, pixelsWidth, pixelsHeight, bpp);

            // Fractional parts of the sample position. They stay in 0..1 even for negative u or v
            // because floorX and floorY come from Math.Floor: sampleU = -0.5 gives floor -1 and a
            // weight of 0.5.
            double horzInterp = sampleU - floorX;
            double vertInterp = sampleV - floorY;

            // Blends the top row (floorY) and the bottom row (ceilY) horizontally first, then
            // mixes the two results vertically.
            OpenTK.Vector4d topInterp = Lerp(PixelToRGBAVector(topLeftIndex, ref pixels), PixelToRGBAVector(topRightIndex, ref pixels), horzInterp);
            OpenTK.Vector4d bottomInterp = Lerp(PixelToRGBAVector(bottomLeftIndex, ref pixels), PixelToRGBAVector(bottomRightIndex, ref pixels), horzInterp);

            return Lerp(topInterp, bottomInterp, vertInterp);
        }


        /// <summary>
        /// Every filter in this file starts one worker per logical processor reported here,
        /// whatever the image size.
        /// </summary>
        public static int GetIdealThreadCount()
        {
            return Environment.ProcessorCount;
        }

        /// <summary>
        /// Sets the longer side to 128 × 2^detailLevel and derives the other side from the base
        /// aspect ratio, rounding up. Example: a 1000×500 base at detail level 2 gives width 512
        /// and height ceil(512 × 0.5) = 256. A square base takes the first branch and gets equal
        /// sides. The result can be larger than the base, so ResizeToBitmap may upscale.
        /// </summary>
        private static void CalcLayerSize(int baseWidth, int baseHeight, int detailLevel, out int layerWidth, out int layerHeight)
        {
            layerWidth = baseWidth;
            layerHeight = baseHeight;
            if (layerHeight >= layerWidth)
            {
                layerHeight = 128 << detailLevel;
                layerWidth = (int)Math.Ceiling(layerHeight * ((float)baseWidth / baseHeight));
            }
            else
            {
                layerWidth = 128 << detailLevel;
                layerHeight = (int)Math.Ceiling(layerWidth * ((float)baseHeight / baseWidth));
            }
        }

        /// <summary>
        /// Produces a normal map with height in alpha for one detail level. It resizes the base to
        /// the layer size, blurs, turns luminance into normals, then blurs again. Coarser levels
        /// get more blur and stronger relief, both driven by maxDetailLevels - detailLevel - 1.
        /// Example: maxDetailLevels 4 and detailLevel 1 give 2 blurs before, 2 after and elevation
        /// 12.5 × 2 × 2 = 50. Progress is split 35% / 30% / 35% across the stages.
        /// </summary>
        public static void GenerateNormalAndHeightFromDiffOrHeightBase(MTTexture diffuseBase, out MTTexture normalHeight, int detailLevel, int maxDetailLevels, double progressAmount)
        {
            int layerHeight;
            int layerWidth;
            CalcLayerSize(diffuseBase.Width, diffuseBase.Height, detailLevel, out layerWidth, out layerHeight);

            // Blur passes on each side of CalcNormal: 0 at the finest level (detailLevel =
            // maxDetailLevels - 1), never negative. At 0 both blur loops are skipped and only the
            // normal pass adds progress.
            int nhBlurLevel = Math.Max(0, maxDetailLevels - detailLevel - 1);

            // The resized copy becomes the output texture; the source bitmap is only read by
            // ResizeToBitmap.
            normalHeight = new MTTexture(ResizeToBitmap(diffuseBase.bitmap, layerWidth, layerHeight, 4), false, true);

            int threads = GetIdealThreadCount();
            int nmBytesPerPixel;
            byte[] nmPixels;
            // All filtering below works on nmPixels between this LockBits and the matching
            // UnlockBits, which runs before the upload.
            BitmapData nmData = normalHeight.LockBits(out nmPixels, out nmBytesPerPixel);

            for (int i = 0; i < nhBlurLevel; i++)
            {
                // Pre-blur of the resized source before gradients are taken. Each pass reads a
                // snapshot of the previous pass's output, so the passes compound.
                GaussianBlur(layerWidth, layerHeight, nmBytesPerPixel, nmPixels, threads, progressAmount * 0.35 / nhBlurLevel);
            }

            double nmElevation = 12.5;
            // Doubles the elevation once per level below the finest: with three levels remaining
            // it is 12.5 × 8 = 100. Lower detail levels produce smaller layers (128 <<
            // detailLevel), and this steepens their normals.
            for (int i = 0; i < maxDetailLevels - detailLevel - 1; i++)
            {
                nmElevation *= 2;
            }
            // Writes the encoded normals to RGB and each pixel's luminance, its height, to alpha.
            CalcNormal(nmElevation, layerWidth, layerHeight, nmBytesPerPixel, nmPixels, threads, progressAmount * 0.3);

            for (int i = 0; i < nhBlurLevel; i++)
            {
                // This post-blur smooths the encoded normals and the alpha height together.
                GaussianBlur(layerWidth, layerHeight, nmBytesPerPixel, nmPixels, threads, progressAmount * 0.35 / nhBlurLevel);
            }

            normalHeight.UnlockBits(ref nmData, ref nmPixels);
            normalHeight.UploadToGL(true);
        }

        /// <summary>
        /// Derives a height from an existing full-size normal map and stores it in alpha, keeping
        /// the normal RGB, then blurs twice. The progress shares are 0.5 for CalcHeight and 0.25
        /// per blur, adding up to 1.0.
        /// </summary>
        public static void GenerateHeightFromNormalBase(MTTexture normalBase, out MTTexture heightBase)
        {
            heightBase = new MTTexture(ResizeToBitmap(normalBase.bitmap, normalBase.Width, normalBase.Height, 4), false, true);
            int threads = GetIdealThreadCount();
            int hBytesPerPixel;
            byte[] hPixels;
            BitmapData nmData = heightBase.LockBits(out hPixels, out hBytesPerPixel);
            // Snapshot of the unmodified normals. CalcHeight reads neighbours from this copy while
            // overwriting hPixels, so no pixel reads an already processed neighbour.
            byte[] sourceNmPixels = (byte[])hPixels.Clone();

            CalcHeight(heightBase.Width, heightBase.Height, hBytesPerPixel, hPixels, sourceNmPixels, threads, 0.5);

            for (int i = 0; i < 2; i++)
            {
                GaussianBlur(heightBase.Width, heightBase.Height, hBytesPerPixel, hPixels, threads, 0.25);
            }

            heightBase.UnlockBits(ref nmData, ref hPixels);
            heightBase.UploadToGL(true);
        }

        /// <summary>
        /// Creates a same-size copy of the texture softened by eight successive 3×3 blurs, each
        /// adding 0.125 progress for 1.0 in total. Because each pass samples with wrapping, colors
        /// bleed across opposite edges and the result stays tileable.
        /// </summary>
        public static void GenerateSoftLayer(MTTexture baseTex, out MTTexture softTex)
        {
            softTex = new MTTexture(ResizeToBitmap(baseTex.bitmap, baseTex.Width, baseTex.Height, 4), false, true);
            int threads = GetIdealThreadCount();
            int bytesPerPixel;
            byte[] softPixels;
            BitmapData softData = softTex.LockBits(out softPixels, out bytesPerPixel);

            for (int i = 0; i < 8; i++)
            {
                GaussianBlur(softTex.Width, softTex.Height, bytesPerPixel, softPixels, threads, 0.125);
            }

            softTex.UnlockBits(ref softData, ref softPixels);
            softTex.UploadToGL(true);
        }

        /// <summary>
        /// Applies the 3×3 kernel once to the whole image in place. Workers read only
        /// pixelsOriginal, a copy taken before any write, so the result does not depend on thread
        /// timing, and each worker writes only its own rows. Edge pixels average in the opposite
        /// edge through CoordToIndex wrapping. Meanwhile the calling thread waits in a 15 ms
        /// polling loop that updates progress and redraws the window.
        /// </summary>
        static void GaussianBlur(int imageWidth, int imageHeight, int bytesPerPixel, byte[] pixels, int threadCount, double progressAmount)
        {
            // Progress is reported relative to this starting value, so consecutive calls that each
            // add a fraction of a larger amount accumulate.
            double origProgress = MindTexWindow.main.workPanelGUI.progressIndicator.GetProgress();

            byte[] pixelsOriginal = (byte[])pixels.Clone();
            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                // Counts the workers still running. The local function captures it, each worker
                // decrements it atomically, and the polling loop reads it without locking only to
                // estimate progress.
                int threadCounter = threadCount;

                void proc(object threadParams)
                {
                    int[] _params = (int[])threadParams;
                    Size size = new Size(_params[0], _params[1]);
                    int rowsBegin = _params[2];
                    int y = _params[3];
                    // Clamps the band to the image. The last band may be shorter, and bands
                    // starting past the bottom get zero or negative rows and do no work, but they
                    // still decrement the counter.
                    int rows = Math.Min(rowsBegin, size.Height - y);
                    for (int i = 0; i < rows; i++)
                    {
                        int row = i + y;
                        for (int j = 0; j < size.Width; j++)
                        {
                            int index = CoordToIndex(j, row, size.Width, size.Height, bytesPerPixel);

                            OpenTK.Vector4d basePixel = OpenTK.Vector4d.Zero;
                            for (int k = -gaussianKernelHalfLength; k <= gaussianKernelHalfLength; k++)
                            {
                                for (int l = -gaussianKernelHalfLength; l <= gaussianKernelHalfLength; l++)
                                {
                                    int gaussianIndex = CoordToIndex(j + k, row + l, size.Width, size.Height, bytesPerPixel);

                                    // k steps along x and l along y; the kernel is symmetric, so
                                    // swapping its indices would give the same weights.
                                    basePixel += (PixelToRGBAVector(gaussianIndex, ref pixelsOriginal) * gaussianKernel[k + gaussianKernelHalfLength, l + gaussianKernelHalfLength]);
                                }
                            }

                            StoreRGBAVectorTo(basePixel, index, ref pixels);
                        }
                    }

                    // Interlocked.Decrement returns the new value, so only the last worker to
                    // finish sees 0 and releases the waiting thread.
                    if (Interlocked.Decrement(ref threadCounter) == 0)
                    {
                        resetEvent.Set();
                    }
                }

                // Band height i = ceil(height / threads). The loop runs n from 0 to i × threads -
                // 1 and starts a thread at each multiple of i, giving exactly threadCount threads
                // so the counter can reach 0. Each thread gets {width, height, band height, first
                // row}. Example: height 10 with 4 threads gives i = 3 and bands at rows 0, 3, 6
                // and 9, the last covering only row 9. With height 2 and 4 threads, the bands at
                // rows 2 and 3 are empty.
                for (int i = (int)Math.Ceiling((float)imageHeight / threadCount), n = 0; n < i * threadCount; n++)
                {
                    if (n % i == 0) new Thread(proc).Start(new int[] { imageWidth, imageHeight, i, n });
                }

                // Waits up to 15 ms at a time. Between waits it advances the progress bar by the
                // fraction of finished workers and renders. Example: progressAmount 0.25 with 4
                // threads and 1 finished adds 0.0625 to the starting value.
                while (!resetEvent.WaitOne(15))
                {
                    MindTexWindow.main.workPanelGUI.progressIndicator.SetProgress(origProgress + (progressAmount * (threadCount - threadCounter) / threadCount), false);
                    MindTexWindow.main.activeRender.ActiveRenderUpdate();
                    MindTexWindow.main.Render(false);
                }
            }

            // Sets the exact end value once all workers are done, because the polling loop can
            // exit before it shows the last worker's share.
            MindTexWindow.main.workPanelGUI.progressIndicator.SetProgress(origProgress + progressAmount, false);
            MindTexWindow.main.activeRender.ActiveRenderUpdate();
            MindTexWindow.main.Render(false);
        }

        /// <summary>
        /// Replaces each pixel with its luminance in all four channels. The single-value Vector4d
        /// constructor fills X, Y, Z and W, so alpha also becomes the luminance. Banding, wrapping
        /// and progress work as in GaussianBlur.
        /// </summary>
        static void Luminance(int imageWidth, int imageHeight, int bytesPerPixel, byte[] pixels, int threadCount, double progressAmount)
        {
            double origProgress = MindTexWindow.main.workPanelGUI.progressIndicator.GetProgress();

            byte[] pixelsOriginal = (byte[])pixels.Clone();
            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                int threadCounter = threadCount;

                void proc(object threadParams)
                {
                    int[] _params = (int[])threadParams;
                    Size size = new Size(_params[0], _params[1]);
                    int rowsBegin = _params[2];
                    int y = _params[3];
                    int rows = Math.Min(rowsBegin, size.Height - y);
                    for (int i = 0; i < rows; i++)
                    {
                        int row = i + y;
                        for (int j = 0; j < size.Width; j++)
                        {
                            int index = CoordToIndex(j, row, size.Width, size.Height, bytesPerPixel);

                            OpenTK.Vector4d basePixel = PixelToRGBAVector(index, ref pixelsOriginal);
                            // Example: a pure red pixel (1,0,0) gives 0.2126, stored as 0.2126 ×
                            // 255 = 54.2, truncated to 54, in every byte.
                            double lumVal = Luminance(basePixel);
                            OpenTK.Vector4d col2 = new OpenTK.Vector4d(lumVal);
                            basePixel.W = 1;
                            StoreRGBAVectorTo(col2, index, ref pixels);
                        }
                    }

                    if (Interlocked.Decrement(ref threadCounter) == 0)
                    {
                        resetEvent.Set();
                    }
                }

                for (int i = (int)Math.Ceiling((float)imageHeight / threadCount), n = 0; n < i * threadCount; n++)
                {
                    if (n % i == 0) new Thread(proc).Start(new int[] { imageWidth, imageHeight, i, n });
                }

                while (!resetEvent.WaitOne(15))
                {
                    MindTexWindow.main.workPanelGUI.progressIndicator.SetProgress(origProgress + (progressAmount * (threadCount - threadCounter) / threadCount), false);
                    MindTexWindow.main.activeRender.ActiveRenderUpdate();
                    MindTexWindow.main.Render(false);
                }
            }

            MindTexWindow.main.workPanelGUI.progressIndicator.SetProgress(origProgress + progressAmount, false);
            MindTexWindow.main.activeRender.ActiveRenderUpdate();
            MindTexWindow.main.Render(false);
        }

        /// <summary>
        /// Shades a relief derived from luminance. Differences of the four direct neighbours give a
        /// slope that depth scales; the slope is normalized into a surface normal and lit by three
        /// directional lights whose terms are combined with Overlay. The gray result goes to all
        /// four channels. Snapshot, bands and progress work as in GaussianBlur.
        /// </summary>
        static void ShapeEmboss(double depth, int imageWidth, int imageHeight, int bytesPerPixel, byte[] pixels, int threadCount, double progressAmount)
        {
            double origProgress = MindTexWindow.main.workPanelGUI.progressIndicator.GetProgress();

            byte[] pixelsOriginal = (byte[])pixels.Clone();
            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                int threadCounter = threadCount;

                void proc(object threadParams)
                {
                    int[] _params = (int[])threadParams;
                    Size size = new Size(_params[0], _params[1]);
                    int rowsBegin = _params[2];
                    int y = _params[3];
                    int rows = Math.Min(rowsBegin, size.Height - y);
                    for (int i = 0; i < rows; i++)
                    {
                        int row = i + y;
                        for (int j = 0; j < size.Width; j++)
                        {
                            double pushX = Luminance(PixelToRGBAVector(CoordToIndex(j - 1, row, size.Width, size.Height, bytesPerPixel), ref pixelsOriginal));
                            double pushY = Luminance(PixelToRGBAVector(CoordToIndex(j, row - 1, size.Width, size.Height, bytesPerPixel), ref pixelsOriginal));
                            double pullX = Luminance(PixelToRGBAVector(CoordToIndex(j + 1, row, size.Width, size.Height, bytesPerPixel), ref pixelsOriginal));
                            double pullY = Luminance(PixelToRGBAVector(CoordToIndex(j, row + 1, size.Width, size.Height, bytesPerPixel), ref pixelsOriginal));

                            // Slope vector: x is right minus left luminance, y is the next row
                            // minus the previous row, and z stays 1 before scaling, so a larger
                            // depth tilts normals further from (0,0,1). Example: left 0.2, right
                            // 0.6, no vertical change and depth 2 give (0.8, 0, 1) before
                            // normalizing.
                            OpenTK.Vector3d cVal = new OpenTK.Vector3d((pullX - pushX), (pullY - pushY), 1);
                            cVal.X *= depth;
                            cVal.Y *= depth;
                            cVal.Normalize();

                            // The light direction is the unit vector (Y, Z, W) = (cos thetaX cos
                            // thetaZ, cos thetaX sin thetaZ, sin thetaX): thetaX sets its
                            // elevation and thetaZ its angle around the z axis. X only holds cos
                            // thetaX for reuse.
                            OpenTK.Vector4d randomAngle = new OpenTK.Vector4d();
                            double thetaX = 0.7166758241001715;
                            double thetaZ = Math.PI * (2.0 / 3.0);
                            randomAngle.X = Math.Cos(thetaX);
                            randomAngle.Y = randomAngle.X * Math.Cos(thetaZ);
                            randomAngle.Z = randomAngle.X * Math.Sin(thetaZ);
                            randomAngle.W = Math.Sin(thetaX);

                            // First light at thetaZ = 120°, with its diffuse term halved.
                            double tCol = OpenTK.Vector3d.Dot(cVal, randomAngle.Yzw) / 2;

                            // Second light at 60°, overlaid onto the first term as the blend
                            // layer.
                            thetaZ = Math.PI * (1.0 / 3.0);
                            randomAngle.Y = randomAngle.X * Math.Cos(thetaZ);
                            randomAngle.Z = randomAngle.X * Math.Sin(thetaZ);
                            double tCol2 = Overlay(tCol, OpenTK.Vector3d.Dot(cVal, randomAngle.Yzw));

                            // Third light at 0° around z (Y = cos thetaX, Z = 0), overlaid onto
                            // the second result.
                            randomAngle.Y = randomAngle.X;
                            randomAngle.Z = 0;
                            double tCol3 = Overlay(tCol2, OpenTK.Vector3d.Dot(cVal, randomAngle.Yzw));

                            int index = CoordToIndex(j, row, size.Width, size.Height, bytesPerPixel);
                            StoreRGBAVectorTo(new OpenTK.Vector4d(tCol3), index, ref pixels);
                        }
                    }

                    if (Interlocked.Decrement(ref threadCounter) == 0)
                    {
                        resetEvent.Set();
                    }
                }

                for (int i = (int)Math.Ceiling((float)imageHeight / threadCount), n = 0; n < i * threadCount; n++)
                {
                    if (n % i == 0) new Thread(proc).Start(new int[] { imageWidth, imageHeight, i, n });
                }

                while (!resetEvent.WaitOne(15))
                {
                    MindTexWindow.main.workPanelGUI.progressIndicator.SetProgress(origProgress + (progressAmount * (threadCount - threadCounter) / threadCount), false);
                    MindTexWindow.main.activeRender.ActiveRenderUpdate();
                    MindTexWindow.main.Render(false);
                }
            }

            MindTexWindow.main.workPanelGUI.progressIndicator.SetProgress(origProgress + progressAmount, false);
            MindTexWindow.main.activeRender.ActiveRenderUpdate();
            MindTexWindow.main.Render(false);
        }

        /// <summary>
        /// Turns luminance into a normal map. It samples the 3×3 luminance neighbourhood, forms
        /// four overlapping 2×2 sums, builds two normals from the slopes between them with cross
        /// products and averages them. The normals are encoded into 0..1 per channel, and the
        /// center luminance is kept in alpha as height. Snapshot, bands and progress follow
        /// GaussianBlur.
        /// </summary>
        static void CalcNormal(double depth, int imageWidth, int imageHeight, int bytesPerPixel, byte[] pixels, int threadCount, double progressAmount)
        {
            double origProgress = MindTexWindow.main.workPanelGUI.progressIndicator.GetProgress();

            byte[] pixelsOriginal = (byte[])pixels.Clone();
            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                int threadCounter = threadCount;

                void proc(object threadParams)
                {
                    int[] _params = (int[])threadParams;
                    Size size = new Size(_params[0], _params[1]);
                    int rowsBegin = _params[2];
                    int y = _params[3];
                    int rows = Math.Min(rowsBegin, size.Height - y);
                    for (int i = 0; i < rows; i++)
                    {
                        int row = i + y;
                        for (int j = 0; j < size.Width; j++)
                        {
                            int index = CoordToIndex(j, row, size.Width, size.Height, bytesPerPixel);

                            double navZero = Luminance(PixelToRGBAVector(CoordToIndex(j - 1, row - 1, size.Width, size.Height, bytesPerPixel), ref pixelsOriginal));
                            double navUp = Luminance(PixelToRGBAVector(CoordToIndex(j + 0, row - 1, size.Width, size.Height, bytesPerPixel), ref pixelsOriginal));
                            double navDiag = Luminance(PixelToRGBAVector(CoordToIndex(j + 1, row - 1, size.Width, size.Height, bytesPerPixel), ref pixelsOriginal));
                            // Sides
                            double navLeft = Luminance(PixelToRGBAVector(CoordToIndex(j - 1, row + 0, size.Width, size.Height, bytesPerPixel), ref pixelsOriginal));
                            double navCenter = Luminance(PixelToRGBAVector(index, ref pixelsOriginal));
                            double navRight = Luminance(PixelToRGBAVector(CoordToIndex(j + 1, row + 0, size.Width, size.Height, bytesPerPixel), ref pixelsOriginal));

                            double navDown = Luminance(PixelToRGBAVector(CoordToIndex(j - 1, row + 1, size.Width, size.Height, bytesPerPixel), ref pixelsOriginal));
                            double navUnder = Luminance(PixelToRGBAVector(CoordToIndex(j + 0, row + 1, size.Width, size.Height, bytesPerPixel), ref pixelsOriginal));
                            double navDiagUnder = Luminance(PixelToRGBAVector(CoordToIndex(j + 1, row + 1, size.Width, size.Height, bytesPerPixel), ref pixelsOriginal));

                            // 2×2 blocks around the center: sum0 upper-left, sum2 upper-right,
                            // sum4 lower-right, sum6 lower-left. Differences between blocks give
                            // the slope, with some smoothing from the four-sample sums.
                            double sum0 = navZero + navUp + navLeft + navCenter;
                            double sum2 = navUp + navDiag + navCenter + navRight;
                            double sum4 = navCenter + navRight + navDiagUnder + navUnder;
                            double sum6 = navLeft + navCenter + navUnder + navDown;

                            // n0 crosses a y edge (0, 4, rise from sum0 to sum6) with an x edge
                            // (4, 0, rise from sum0 to sum2), the rises scaled by -depth; n1 does
                            // the same from the opposite block sum4. On flat input every rise is
                            // 0: (0,4,0) × (4,0,0) = (0, 0, -16), normalized to (0, 0, -1), and n1
                            // is also (0, 0, -1).
                            OpenTK.Vector3d n0 = OpenTK.Vector3d.Cross(new OpenTK.Vector3d(0, 4, -depth * (sum6 - sum0)), new OpenTK.Vector3d(4, 0, -depth * (sum2 - sum0)));
                            n0.Normalize();

                            OpenTK.Vector3d n1 = OpenTK.Vector3d.Cross(new OpenTK.Vector3d(0, -4, -depth * (sum2 - sum4)), new OpenTK.Vector3d(-4, 0, -depth * (sum6 - sum4)));
                            n1.Normalize();

                            // The average is not renormalized, so where n0 and n1 differ its
                            // length is below 1.
                            OpenTK.Vector3d normalVector = (n0 + n1) * 0.5;
                            // Maps -1..1 to 0..1 and negates Z, so the flat normal (0, 0, -1) is
                            // stored as (0.5, 0.5, 1): bytes R 127, G 127, B 255. Alpha holds
                            // navCenter, the center pixel's luminance.
                            OpenTK.Vector4d finalVector = new OpenTK.Vector4d(normalVector.X * 0.5 + 0.5, normalVector.Y * 0.5 + 0.5, -normalVector.Z * 0.5 + 0.5, navCenter);

                            StoreRGBAVectorTo(finalVector, index, ref pixels);
                        }
                    }

                    if (Interlocked.Decrement(ref threadCounter) == 0)
                    {
                        resetEvent.Set();
                    }
                }

                for (int i = (int)Math.Ceiling((float)imageHeight / threadCount), n = 0; n < i * threadCount; n++)
                {
                    if (n % i == 0) new Thread(proc).Start(new int[] { imageWidth, imageHeight, i, n });
                }

                while (!resetEvent.WaitOne(15))
                {
                    MindTexWindow.main.workPanelGUI.progressIndicator.SetProgress(origProgress + (progressAmount * (threadCount - threadCounter) / threadCount), false);
                    MindTexWindow.main.activeRender.ActiveRenderUpdate();
                    MindTexWindow.main.Render(false);
                }
            }

            MindTexWindow.main.workPanelGUI.progressIndicator.SetProgress(origProgress + progressAmount, false);
            MindTexWindow.main.activeRender.ActiveRenderUpdate();
            MindTexWindow.main.Render(false);
        }

        /// <summary>
        /// Estimates a height from a normal map. For each pixel it adds the red difference of the
        /// right and left neighbours to the green difference of the next and previous rows, shapes
        /// the sum and stores it in alpha, copying the pixel's own RGB unchanged. Only nmPixels is
        /// read, so the caller passes a separate snapshot; writes go to pixels band by band as in
        /// GaussianBlur.
        /// </summary>
        static void CalcHeight(int imageWidth, int imageHeight, int bytesPerPixel, byte[] pixels, byte[] nmPixels, int threadCount, double progressAmount)
        {
            double origProgress = MindTexWindow.main.workPanelGUI.progressIndicator.GetProgress();

            byte[] pixelsOriginal = (byte[])pixels.Clone();
            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                int threadCounter = threadCount;

                void proc(object threadParams)
                {
                    int[] _params = (int[])threadParams;
                    Size size = new Size(_params[0], _params[1]);
                    int rowsBegin = _params[2];
                    int y = _params[3];
                    int rows = Math.Min(rowsBegin, size.Height - y);
                    for (int i = 0; i < rows; i++)
                    {
                        int row = i + y;
                        for (int j = 0; j < size.Width; j++)
                        {
                            int index = CoordToIndex(j, row, size.Width, size.Height, bytesPerPixel);
                            OpenTK.Vector4d nPixel = PixelToRGBAVector(index, ref nmPixels);

                            double nRight = PixelToRGBAVector(CoordToIndex(j + 1, row - 0, size.Width, size.Height, bytesPerPixel), ref nmPixels).X;
                            double nUp = PixelToRGBAVector(CoordToIndex(j - 0, row + 1, size.Width, size.Height, bytesPerPixel), ref nmPixels).Y;
                            double nLeft = PixelToRGBAVector(CoordToIndex(j - 1, row - 0, size.Width, size.Height, bytesPerPixel), ref nmPixels).X;
                            double nDown = PixelToRGBAVector(CoordToIndex(j + 0, row - 1, size.Width, size.Height, bytesPerPixel), ref nmPixels).Y;

                            // The 0.5 offset keeps flat areas mid-range before shaping: flat
                            // normals give 0.5, then 0.5² × 1.5 = 0.375, Overlay(0.375, 0.375) =
                            // 0.28125, and × 0.75 = 0.2109, stored as byte 53. Steep regions can
                            // push col2 above 1 before the final clamp.
                            double col2 = 0.5 + (nRight - nLeft) + (nUp - nDown);
                            col2 = col2 * col2 * 1.5;
                            col2 = Overlay(col2, col2);

                            col2 *= 0.75;
                            // Limits the shaped height to 0..1 after Overlay and scaling, neither
                            // of which clamps.
                            col2 = Math.Min(1, Math.Max(col2, 0));

                            StoreRGBAVectorTo(new OpenTK.Vector4d(nPixel.Xyz, col2), index, ref pixels);
                        }
                    }

                    if (Interlocked.Decrement(ref threadCounter) == 0)
                    {
                        resetEvent.Set();
                    }
                }

                for (int i = (int)Math.Ceiling((float)imageHeight / threadCount), n = 0; n < i * threadCount; n++)
                {
                    if (n % i == 0) new Thread(proc).Start(new int[] { imageWidth, imageHeight, i, n });
                }

                while (!resetEvent.WaitOne(15))
                {
                    MindTexWindow.main.workPanelGUI.progressIndicator.SetProgress(origProgress + (progressAmount * (threadCount - threadCounter) / threadCount), false);
                    MindTexWindow.main.activeRender.ActiveRenderUpdate();
                    MindTexWindow.main.Render(false);
                }
            }

            MindTexWindow.main.workPanelGUI.progressIndicator.SetProgress(origProgress + progressAmount, false);
            MindTexWindow.main.activeRender.ActiveRenderUpdate();
            MindTexWindow.main.Render(false);
        }

        /// <summary>
        /// Resamples pixelsFrom into pixelsTo with wrapped bilinear filtering; destination pixel
        /// (j, row) samples at u = j / toWidth, v = row / toHeight. Example, 2 wide to 4 wide: j =
        /// 1 gives source x 0.5, an even mix of columns 0 and 1, while j = 3 gives x 1.5, mixing
        /// column 1 with column 0 through wrapping. Bands are split as in GaussianBlur, but the
        /// caller blocks on WaitOne without progress updates or redraws.
        /// </summary>
        static void ResizeFromTo(int fromWidth, int fromHeight, int toWidth, int toHeight, int bytesPerPixel, byte[] pixelsFrom, byte[] pixelsTo, int threadCount)
        {
            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                int threadCounter = threadCount;

                void proc(object threadParams)
                {
                    int[] _params = (int[])threadParams;
                    Size fromSize = new Size(_params[0], _params[1]);
                    Size toSize = new Size(_params[2], _params[3]);
                    int rowsBegin = _params[4];
                    int y = _params[5];
                    // Same band clamping as the filters, with rowsBegin reused as the row count.
                    rowsBegin = Math.Min(rowsBegin, toSize.Height - y);
                    for (int i = 0; i < rowsBegin; i++)
                    {
                        int row = i + y;
                        for (int j = 0; j < toSize.Width; j++)
                        {
                            int index = CoordToIndex(j, row, toSize.Width, toSize.Height, bytesPerPixel);
                            double colU = (double)j / toSize.Width;
                            double colV = (double)row / toSize.Height;
                            OpenTK.Vector4d colorSample = LinearWrapSample(colU, colV, fromSize.Width, fromSize.Height, bytesPerPixel, ref pixelsFrom);
                            StoreRGBAVectorTo(colorSample, index, ref pixelsTo);
                        }
                    }

                    if (Interlocked.Decrement(ref threadCounter) == 0)
                    {
                        resetEvent.Set();
                    }
                }

                for (int i = (int)Math.Ceiling((float)toHeight / threadCount), n = 0; n < i * threadCount; n++)
                {
                    if (n % i == 0) new Thread(proc).Start(new int[] { fromWidth, fromHeight, toWidth, toHeight, i, n });
                }

                resetEvent.WaitOne();
            }
        }

        /// <summary>
        /// Returns a new bitmap of the target size resampled from the source, which is locked
        /// read-only. Both locks use 32-bit ARGB, and the arrays are sized width × height × bpp.
        /// That matches the locked rows when bpp is 4, which every caller in this file passes. The
        /// result is copied into the output bitmap before both bitmaps are unlocked.
        /// </summary>
        public static Bitmap ResizeToBitmap(Bitmap sourceBmp, int targetWidth, int targetHeight, int bpp)
        {
            BitmapData sourceData = sourceBmp.LockBits(new Rectangle(0, 0, sourceBmp.Width, sourceBmp.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            byte[] sourcePixels = new byte[sourceBmp.Width * sourceBmp.Height * bpp];
            Marshal.Copy(sourceData.Scan0, sourcePixels, 0, sourcePixels.Length);
            Bitmap retVal = new Bitmap(targetWidth, targetHeight);
            BitmapData outputData = retVal.LockBits(new Rectangle(0, 0, retVal.Width, retVal.Height), ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            byte[] outPixels = new byte[retVal.Width * retVal.Height * bpp];
            // Copies in the new bitmap's initial bytes; ResizeFromTo then overwrites every
            // destination pixel.
            Marshal.Copy(outputData.Scan0, outPixels, 0, outPixels.Length);

            ResizeFromTo(sourceBmp.Width, sourceBmp.Height, retVal.Width, retVal.Height, bpp, sourcePixels, outPixels, GetIdealThreadCount());

            Marshal.Copy(outPixels, 0, outputData.Scan0, outPixels.Length);
            retVal.UnlockBits(outputData);
            sourceBmp.UnlockBits(sourceData);
            return retVal;
        }

        /// <summary>
        /// CPU compositing: each output pixel starts from baseColor and is pulled toward each layer
        /// in order by per-channel factors. Layers are sampled at the output pixel's 0..1
        /// coordinates, so layers of any size stretch to the output. lerpFactorsR sets the layer
        /// count, and the other factor arrays, layerSizes and layerPixels must be at least that
        /// long. Progress is set as an absolute 0..100 value, not added to the current one.
        /// </summary>
        static void BlendMaps(OpenTK.Vector4d baseColor, double blendingBias, double[] lerpFactorsR, double[] lerpFactorsG, double[] lerpFactorsB, double[] lerpFactorsA, Size[] layerSizes, int imageWidth, int imageHeight, int bytesPerPixel, byte[][] layerPixels, byte[] outPixels, int threadCount)
        {
            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                int threadCounter = threadCount;

                void proc(object threadParams)
                {
                    int[] _params = (int[])threadParams;
                    Size size = new Size(_params[0], _params[1]);
                    int rowsBegin = _params[2];
                    int y = _params[3];
                    int rows = Math.Min(rowsBegin, size.Height - y);
                    for (int i = 0; i < rows; i++)
                    {
                        int row = i + y;
                        for (int j = 0; j < size.Width; j++)
                        {
                            int index = CoordToIndex(j, row, size.Width, size.Height, bytesPerPixel);
                            // A fresh array for each pixel; entry x holds the color after x
                            // layers.
                            OpenTK.Vector4d[] layers = new OpenTK.Vector4d[lerpFactorsR.Length + 1];
                            layers[0] = baseColor;

                            double colU = (double)j / size.Width;
                            double colV = (double)row / size.Height;

                            for (int x = 1; x < layers.Length; x++)
                            {
                                var _layerPixels = layerPixels[x - 1];
                                var colorSample = LinearWrapSample(colU, colV, layerSizes[x - 1].Width, layerSizes[x - 1].Height, bytesPerPixel, ref _layerPixels);

                                //NOTE - the bias lets you pull the opacity UP, but not hide things more than they already are (such as when using another image as a mask).
                                double blendingBiasMod = Math.Min(1, Math.Abs(colorSample.W - layers[x - 1].W) + blendingBias);
                                // Example with bias 0.2: equal alphas give 0.2 times the layer's
                                // channel factor, while a layer of alpha 0 over a result of alpha
                                // 1 gives min(1, 1 + 0.2) = 1. The same modifier scales all four
                                // channels.
                                layers[x].X = Lerp(layers[x - 1].X, colorSample.X, lerpFactorsR[x - 1] * blendingBiasMod);
                                layers[x].Y = Lerp(layers[x - 1].Y, colorSample.Y, lerpFactorsG[x - 1] * blendingBiasMod);
                                layers[x].Z = Lerp(layers[x - 1].Z, colorSample.Z, lerpFactorsB[x - 1] * blendingBiasMod);
                                layers[x].W = Lerp(layers[x - 1].W, colorSample.W, lerpFactorsA[x - 1] * blendingBiasMod);
                            }

                            // Only the final accumulated color is written; with no layers that is
                            // baseColor.
                            StoreRGBAVectorTo(layers[layers.Length - 1], index, ref outPixels);
                        }
                    }

                    if (Interlocked.Decrement(ref threadCounter) == 0)
                    {
                        resetEvent.Set();
                    }
                }

                for (int i = (int)Math.Ceiling((float)imageHeight / threadCount), n = 0; n < i * threadCount; n++)
                {
                    if (n % i == 0) new Thread(proc).Start(new int[] { imageWidth, imageHeight, i, n });
                }

                while (!resetEvent.WaitOne(15))
                {
                    // Percentage of finished workers; for example 3 of 4 done shows 75.
                    MindTexWindow.main.workPanelGUI.progressIndicator.SetProgress((double)(threadCount - threadCounter) / threadCount * 100, false);
                }
            }

            MindTexWindow.main.workPanelGUI.progressIndicator.SetProgress(100, false);
        }

        /// <summary>
        /// Two render-target textures and their framebuffers, used as a ping-pong pair: one is read
        /// while the other is drawn into. Index i of each array belongs together.
        /// </summary>
        static int[] compositeRts = new int[2];
        static int[] compositeRtFbos = new int[2];
        /// <summary>
        /// Set by CleanUp and cleared by CreateRTs. It is checked together with curRtSize before
        /// each GPU composite or export.
        /// </summary>
        static bool needsRTsCreated = true;
        /// <summary>
        /// Size the current targets were created with; a request at a different size rebuilds both.
        /// </summary>
        static Size curRtSize = new Size(0, 0);

        /// <summary>
        /// Recreates both render targets at size. It first deletes the old ones through CleanUp,
        /// then allocates two RGBA textures with no initial data, linear filtering and repeat
        /// wrapping, and attaches each to its own framebuffer. Framebuffer status and some context
        /// limits go to the console; an incomplete framebuffer is only logged, not reported to the
        /// caller. It ends with framebuffer 0 bound and the size recorded, so later calls reuse the
        /// targets.
        /// </summary>
        public static void CreateRTs(Size size)
        {
            CleanUp();

            for (int i = 0; i < 2; i++)
            {
                compositeRts[i] = GL.GenTexture();
                GL.BindTexture(TextureTarget.Texture2D, compositeRts[i]);
                GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, size.Width, size.Height, 0, OpenTK.Graphics.PixelFormat.Bgra, PixelType.UnsignedByte, IntPtr.Zero);

                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.Repeat);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.Repeat);
            }

            GL.GenFramebuffers(2, compositeRtFbos);
            for (int i = 0; i < 2; i++)
            {
                GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, compositeRtFbos[i]);
                GL.Ext.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, TextureTarget.Texture2D, compositeRts[i], 0);
                // Status is checked while the new framebuffer is still bound, and each case only
                // prints a message.
                switch (GL.Ext.CheckFramebufferStatus(FramebufferTarget.Framebuffer))
                {
                    case FramebufferErrorCode.FramebufferComplete:
                        Console.WriteLine("FBO: The framebuffer is complete and valid for rendering.");
                        break;
                    case FramebufferErrorCode.FramebufferIncompleteAttachment:
                        Console.WriteLine("FBO: One or more attachment points are not framebuffer attachment complete. This could mean there’s no texture attached or the format isn’t renderable. For color textures this means the base format must be RGB or RGBA and for depth textures it must be a DEPTH_COMPONENT format. Other causes of this error are that the width or height is zero or the z-offset is out of range in case of render to volume.");
                        break;
                    case FramebufferErrorCode.FramebufferIncompleteMissingAttachment:
                        Console.WriteLine("FBO: There are no attachments.");
                        break;
                    case FramebufferErrorCode.FramebufferIncompleteDimensionsExt:
                        Console.WriteLine("FBO: Attachments are of different size. All attachments must have the same width and height.");
                        break;
                    case FramebufferErrorCode.FramebufferIncompleteFormatsExt:
                        Console.WriteLine("FBO: The color attachments have different format. All color attachments must have the same format.");
                        break;
                    case FramebufferErrorCode.FramebufferIncompleteDrawBuffer:
                        Console.WriteLine("FBO: An attachment point referenced by GL.DrawBuffers() doesn’t have an attachment.");
                        break;
                    case FramebufferErrorCode.FramebufferIncompleteReadBuffer:
                        Console.WriteLine("FBO: The attachment point referenced by GL.ReadBuffers() doesn’t have an attachment.");
                        break;
                    case FramebufferErrorCode.FramebufferUnsupported:
                        Console.WriteLine("FBO: This particular FBO configuration is not supported by the implementation.");
                        break;
                    default:
                        Console.WriteLine("FBO: Status unknown. (yes, this is really bad.)");
                        break;
                }

                // Diagnostic output: reads six context values into temp and prints them, followed
                // by the last OpenGL error.
                int[] temp = new int[6];
                GL.GetInteger(GetPName.MaxColorAttachments, out temp[0]);
                GL.GetInteger(GetPName.AuxBuffers, out temp[1]);
                GL.GetInteger(GetPName.MaxDrawBuffers, out temp[2]);
                GL.GetInteger(GetPName.Stereo, out temp[3]);
                GL.GetInteger(GetPName.Samples, out temp[4]);
                GL.GetInteger(GetPName.Doublebuffer, out temp[5]);

                System.Console.WriteLine("max. ColorBuffers: " + temp[0] + " max. AuxBuffers: "
                    + temp[1] + " max. DrawBuffers: " + temp[2]
                    + "\nStereo: " + temp[3] + " Samples: " + temp[4] + " DoubleBuffer: " + temp[5]);

                System.Console.WriteLine("Last GL Error: " + GL.GetError());
            }
            GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, 0);

            curRtSize = size;
            needsRTsCreated = false;
        }

        /// <summary>
        /// Deletes both framebuffers and textures and raises needsRTsCreated, so the next composite
        /// or export calls CreateRTs first. CreateRTs also calls this before allocating.
        /// </summary>
        public static void CleanUp()
        {
            GL.DeleteFramebuffers(2, compositeRtFbos);
            GL.DeleteTextures(2, compositeRts);
            needsRTsCreated = true;
        }

        /// <summary>
        /// Composites a map slot into a new texture. Starting from baseColor, it blends each layer,
        /// then each enabled post layer, and finishes with one adjustment pass. On the GPU path
        /// each step draws a quad with a blend material that reads the previous result from one
        /// render target and writes the other. The CPU path (useCpu) blends only the main layers
        /// through BlendMaps with blendVal factors, without post layers or adjustments. The output
        /// size is the slot size clamped to the largest supported texture size.
        /// </summary>
        public static void CreateCompositeTexture(Size slotCompositeSize, double autoTile, bool isNormalMap, OpenTK.Vector4d baseColor, OpenTK.Vector4d channelBlendMultipliers, double blendingBias, TextureChannelFlags rBlendTexChannelFlags, TextureChannelFlags gBlendTexChannelFlags, TextureChannelFlags bBlendTexChannelFlags, TextureChannelFlags aBlendTexChannelFlags, TextureChannelFlags rPostBlendTexChannelFlags, TextureChannelFlags gPostBlendTexChannelFlags, TextureChannelFlags bPostBlendTexChannelFlags, TextureChannelFlags aPostBlendTexChannelFlags, MTTexture baseTexture, List<MTMapLayer> layers, List<MTLayerInputChannelDesc> layersChannelDesc, List<MTMapLayer> postLayers, List<MTLayerInputChannelDesc> postLayersChannelDesc, OpenTK.Vector4d brightnessAdj, OpenTK.Vector4d contrastAdj, double hueAdj, double saturationAdj, OpenTK.Vector4d colorInversion, double shapeInversion, double flattenLighting, OpenTK.Vector4d wearThreshold, OpenTK.Vector4d saturationHighlight, out MTTexture compositeTexture, bool useCpu = false)
        {
            var actualSize = slotCompositeSize;
            actualSize.Width = Math.Min(GLTextureUtils.GetMaxSupportedGLTextureSize(), actualSize.Width);
            actualSize.Height = Math.Min(GLTextureUtils.GetMaxSupportedGLTextureSize(), actualSize.Height);
            if (!useCpu)
            {
                // Rebuilds the targets on first use, after CleanUp, or when the clamped size
                // differs from the current one; an export at another size in between also forces a
                // rebuild here.
                if (needsRTsCreated || curRtSize != actualSize)
                {
                    CreateRTs(actualSize);
                }

                // Saves the viewport so PopAttrib at the end restores the caller's. Depth test,
                // blending and polygon smoothing are switched off so each quad overwrites the
                // target instead of mixing with it.
                GL.PushAttrib(AttribMask.ViewportBit);
                GL.Disable(EnableCap.DepthTest);
                GL.Disable(EnableCap.Blend);
                GL.Disable(EnableCap.PolygonSmooth);

                GL.Viewport(0, 0, actualSize.Width, actualSize.Height);
                // Both targets start as baseColor, so the first layer, which reads target 1,
                // blends over the base color.
                for (int i = 0; i < 2; i++)
                {
                    GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, compositeRtFbos[i]);
                    GL.ClearColor((float)baseColor.X, (float)baseColor.Y, (float)baseColor.Z, (float)baseColor.W);
                    GL.Clear(ClearBufferMask.ColorBufferBit);
                }

                // Orthographic volume of width × height units, with the camera on the z axis 4.5
                // units out looking at the origin. The projection, modelview and scale by the
                // target size are reloaded before every draw, because the material calls in
                // between may change the current matrix state.
                var matProjection = OpenTK.Matrix4.CreateOrthographic(actualSize.Width, actualSize.Height, 0.1f, 100);
                var matModelview = OpenTK.Matrix4.LookAt(0.0f, 0.0f, 4.5f, 0.0f, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f);

                // Index of the target to draw into next; the other one holds the latest result.
                // Example: layer 0 reads RT1 (base color) and writes RT0, layer 1 reads RT0 and
                // writes RT1, and so on, with each draw flipping the index.
                int curPingPongIndex = 0;
                for (int i = 0; i < layers.Count; i++)
                {
                    GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, compositeRtFbos[curPingPongIndex]);

                    GL.MatrixMode(MatrixMode.Projection);
                    GL.LoadMatrix(ref matProjection);

                    GL.MatrixMode(MatrixMode.Modelview);
                    GL.LoadMatrix(ref matModelview);
                    GL.Scale((float)actualSize.Width, (float)actualSize.Height, 1);

                    GL.ActiveTexture(TextureUnit.Texture0);
                    // Texture unit 0 gets the previous result and unit 1 the layer texture: the
                    // two inputs of this draw.
                    GL.BindTexture(TextureTarget.Texture2D, compositeRts[(curPingPongIndex + 1) % 2]);

                    GL.ActiveTexture(TextureUnit.Texture1);
                    GL.BindTexture(TextureTarget.Texture2D, layers[i].texture.glHandle);

                    // Per-channel strength: the layer's blend value for the selected flags times
                    // the matching slot multiplier.
                    float rVal = (float)(layers[i].GetBlendVal(rBlendTexChannelFlags).value * channelBlendMultipliers.X);
                    float gVal = (float)(layers[i].GetBlendVal(gBlendTexChannelFlags).value * channelBlendMultipliers.Y);
                    float bVal = (float)(layers[i].GetBlendVal(bBlendTexChannelFlags).value * channelBlendMultipliers.Z);
                    float aVal = (float)(layers[i].GetBlendVal(aBlendTexChannelFlags).value * channelBlendMultipliers.W);

                    GLMaterialManager.SetMapBlendMaterial((int)layersChannelDesc[i].rInputChannel, (int)layersChannelDesc[i].gInputChannel, (int)layersChannelDesc[i].bInputChannel, (int)layersChannelDesc[i].aInputChannel,
                                                          new OpenTK.Vector4(rVal, gVal, bVal, aVal), layers[i].blendType, (float)blendingBias, layers[i].useAlphaMasking.value ? 1 : 0);

                    GLGeometryManager.DrawQuad();

                    GLMaterialManager.ClearMaterial();

                    // Main layers fill 0..50% of progress; with 4 layers it shows 0, 12.5, 25 and
                    // 37.5.
                    MindTexWindow.main.workPanelGUI.progressIndicator.SetProgress(50.0 * i / layers.Count, false);
                    curPingPongIndex = (curPingPongIndex + 1) % 2;
                }

                for (int i = 0; i < postLayers.Count; i++)
                {
                    // Disabled post layers are skipped without flipping the ping-pong index, so
                    // the next draw still reads the latest result.
                    if (!postLayers[i].enabled) continue;
                    GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, compositeRtFbos[curPingPongIndex]);

                    GL.MatrixMode(MatrixMode.Projection);
                    GL.LoadMatrix(ref matProjection);

                    GL.MatrixMode(MatrixMode.Modelview);
                    GL.LoadMatrix(ref matModelview);
                    GL.Scale((float)actualSize.Width, (float)actualSize.Height, 1);

                    GL.ActiveTexture(TextureUnit.Texture0);
                    GL.BindTexture(TextureTarget.Texture2D, compositeRts[(curPingPongIndex + 1) % 2]);

                    GL.ActiveTexture(TextureUnit.Texture1);
                    GL.BindTexture(TextureTarget.Texture2D, postLayers[i].texture.glHandle);

                    float rVal = (float)(postLayers[i].GetBlendVal(rPostBlendTexChannelFlags).value * channelBlendMultipliers.X);
                    float gVal = (float)(postLayers[i].GetBlendVal(gPostBlendTexChannelFlags).value * channelBlendMultipliers.Y);
                    float bVal = (float)(postLayers[i].GetBlendVal(bPostBlendTexChannelFlags).value * channelBlendMultipliers.Z);
                    float aVal = (float)(postLayers[i].GetBlendVal(aPostBlendTexChannelFlags).value * channelBlendMultipliers.W);

                    GLMaterialManager.SetMapBlendMaterial((int)postLayersChannelDesc[i].rInputChannel, (int)postLayersChannelDesc[i].gInputChannel, (int)postLayersChannelDesc[i].bInputChannel, (int)postLayersChannelDesc[i].aInputChannel,
                                                          new OpenTK.Vector4(rVal, gVal, bVal, aVal), postLayers[i].blendType, (float)blendingBias, postLayers[i].useAlphaMasking.value ? 1 : 0);

                    GLGeometryManager.DrawQuad();

                    GLMaterialManager.ClearMaterial();

                    // Post layers fill 50..100% of progress.
                    MindTexWindow.main.workPanelGUI.progressIndicator.SetProgress(50.0 + 50.0 * i / postLayers.Count, false);
                    curPingPongIndex = (curPingPongIndex + 1) % 2;
                }

                // Final adjustment pass: draws into the current target while unit 0 holds the
                // latest result and unit 1 the base texture, or texture name 0 when there is none.
                GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, compositeRtFbos[curPingPongIndex]);

                GL.MatrixMode(MatrixMode.Projection);
                GL.LoadMatrix(ref matProjection);

                GL.MatrixMode(MatrixMode.Modelview);
                GL.LoadMatrix(ref matModelview);
                GL.Scale((float)actualSize.Width, (float)actualSize.Height, 1);

                GL.ActiveTexture(TextureUnit.Texture0);
                GL.BindTexture(TextureTarget.Texture2D, compositeRts[(curPingPongIndex + 1) % 2]);

                GL.ActiveTexture(TextureUnit.Texture1);
                GL.BindTexture(TextureTarget.Texture2D, (baseTexture == null) ? 0 : baseTexture.glHandle);

                GLMaterialManager.SetMapPostBlendMaterial(actualSize.Height, new OpenTK.Vector4((float)brightnessAdj.X, (float)brightnessAdj.Y, (float)brightnessAdj.Z, (float)brightnessAdj.W),
                    new OpenTK.Vector4((float)contrastAdj.X, (float)contrastAdj.Y, (float)contrastAdj.Z, (float)contrastAdj.W), (float)hueAdj, (float)saturationAdj, new OpenTK.Vector4((float)colorInversion.X, (float)colorInversion.Y, (float)colorInversion.Z, (float)colorInversion.W), (float)shapeInversion, (float)flattenLighting,
                    new OpenTK.Vector4((float)wearThreshold.X, (float)wearThreshold.Y, (float)wearThreshold.Z, (float)wearThreshold.W), new OpenTK.Vector4((float)saturationHighlight.X, (float)saturationHighlight.Y, (float)saturationHighlight.Z, (float)saturationHighlight.W), (float)autoTile, isNormalMap);

                GLGeometryManager.DrawQuad();
                GLMaterialManager.ClearMaterial();

                // A new blank bitmap of the clamped size, whose pixels the readback below
                // overwrites.
                compositeTexture = new MTTexture(new Bitmap(actualSize.Width, actualSize.Height), false, true);
                int compositeBytesPerPixel;
                byte[] compositePixels;
                BitmapData compositeData = compositeTexture.LockBits(out compositePixels, out compositeBytesPerPixel);
                // Reads the finished target while its framebuffer is still bound. OpenGL returns
                // rows starting from the bottom of the target, in BGRA byte order matching the
                // pixel helpers above.
                GL.ReadPixels(0, 0, actualSize.Width, actualSize.Height, OpenTK.Graphics.PixelFormat.Bgra, PixelType.UnsignedByte, compositePixels);
                compositeTexture.UnlockBits(ref compositeData, ref compositePixels);
                compositeTexture.UploadToGL(true);

                // Restores the default framebuffer, turns blending and polygon smoothing back on,
                // and pops the saved viewport.
                GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
                GL.Enable(EnableCap.PolygonSmooth);
                GL.Enable(EnableCap.Blend);
                GL.PopAttrib();
            }
            else
            {
                // Locks the output and every layer texture, builds per-layer factors from
                // blendValR..A times the slot multipliers, blends, then unlocks the layers and the
                // output before uploading.
                int threads = GetIdealThreadCount();

                compositeTexture = new MTTexture(new Bitmap(actualSize.Width, actualSize.Height), false, true);
                int compositeBytesPerPixel;
                byte[] compositePixels;
                BitmapData compositeData = compositeTexture.LockBits(out compositePixels, out compositeBytesPerPixel);
                BitmapData[] layerTextures = new BitmapData[layers.Count];
                byte[][] layerTexturesArrays = new byte[layers.Count][];
                double[] lerpFactorsR = new double[layers.Count];
                double[] lerpFactorsG = new double[layers.Count];
                double[] lerpFactorsB = new double[layers.Count];
                double[] lerpFactorsA = new double[layers.Count];
                Size[] sizes = new Size[layers.Count];
                for (int i = 0; i < layers.Count; i++)
                {
                    byte[] _pixels;
                    // compositeBytesPerPixel is overwritten by each layer's lock, so BlendMaps
                    // uses the last layer's pixel size for the output and for every layer. With no
                    // layers it keeps the output's value, and the result is plain baseColor.
                    layerTextures[i] = layers[i].texture.LockBits(out _pixels, out compositeBytesPerPixel);
                    layerTexturesArrays[i] = _pixels;
                    lerpFactorsR[i] = layers[i].blendValR.value * channelBlendMultipliers.X;
                    lerpFactorsG[i] = layers[i].blendValG.value * channelBlendMultipliers.Y;
                    lerpFactorsB[i] = layers[i].blendValB.value * channelBlendMultipliers.Z;
                    lerpFactorsA[i] = layers[i].blendValA.value * channelBlendMultipliers.W;

                    // Layer sizes are passed so each layer is sampled at its own resolution.
                    sizes[i] = layers[i].texture.Size;
                }

                BlendMaps(baseColor, blendingBias, lerpFactorsR, lerpFactorsG, lerpFactorsB, lerpFactorsA, sizes, actualSize.Width, actualSize.Height, compositeBytesPerPixel, layerTexturesArrays, compositePixels, threads);

                for (int i = 0; i < layers.Count; i++)
                {
                    layers[i].texture.UnlockBits(ref layerTextures[i], ref layerTexturesArrays[i]);
                }

                compositeTexture.UnlockBits(ref compositeData, ref compositePixels);
                compositeTexture.UploadToGL(true);
            }
        }

        /// <summary>
        /// Renders one export image at outputSize from all map slot composites, using a program
        /// built from channelBlendStr and channelFormat, and reads it back into a new texture.
        /// Returns false with an empty MTTexture when CreateMapExportMaterial returns 0. Only
        /// render target 0 is used, cleared to transparent black. The shared targets are rebuilt
        /// when the size differs, so the next composite at another size rebuilds them again. Unlike
        /// CreateCompositeTexture, the result is not uploaded to OpenGL.
        /// </summary>
        public static bool ExportBlend(out MTTexture outputTex, Size outputSize, string channelBlendStr, int channelFormat)
        {
            int exportProgram = GLMaterialManager.CreateMapExportMaterial(channelBlendStr, channelFormat);
            if (exportProgram == 0)
            {
                outputTex = new MTTexture();
                return false;
            }

            if (needsRTsCreated || outputSize != curRtSize)
            {
                CreateRTs(outputSize);
            }

            GL.PushAttrib(AttribMask.ViewportBit);
            GL.Disable(EnableCap.DepthTest);
            GL.Disable(EnableCap.Blend);
            GL.Disable(EnableCap.PolygonSmooth);

            GL.Viewport(0, 0, outputSize.Width, outputSize.Height);
            GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, compositeRtFbos[0]);
            GL.ClearColor(0.0f, 0.0f, 0.0f, 0.0f);
            GL.Clear(ClearBufferMask.ColorBufferBit);

            var matProjection = OpenTK.Matrix4.CreateOrthographic(outputSize.Width, outputSize.Height, 0.1f, 100);
            var matModelview = OpenTK.Matrix4.LookAt(0.0f, 0.0f, 4.5f, 0.0f, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f);

            GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, compositeRtFbos[0]);
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadMatrix(ref matProjection);

            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadMatrix(ref matModelview);
            GL.Scale((float)outputSize.Width, (float)outputSize.Height, 1);

            // Binds the slot composites as inputs before the export material is set and the quad
            // drawn.
            MTProject.active.BindAllMapSlotComposites();

            GLMaterialManager.SetMapExportMaterial(exportProgram);

            GLGeometryManager.DrawQuad();

            // Releases the program once the draw is issued; a new one is created on every export.
            GLMaterialManager.ClearAndCleanupMapExportMaterial(exportProgram);

            outputTex = new MTTexture(new Bitmap(outputSize.Width, outputSize.Height), false, true);
            int exportBytesPerPixel;
            byte[] exportPixels;
            BitmapData exportData = outputTex.LockBits(out exportPixels, out exportBytesPerPixel);
            // Reads from render target 0, still bound, in BGRA byte order, with rows starting from
            // the bottom of the target.
            GL.ReadPixels(0, 0, outputSize.Width, outputSize.Height, OpenTK.Graphics.PixelFormat.Bgra, PixelType.UnsignedByte, exportPixels);
            outputTex.UnlockBits(ref exportData, ref exportPixels);

            // Restores the default framebuffer, blending and polygon smoothing, then pops the
            // saved viewport.
            GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            GL.Enable(EnableCap.PolygonSmooth);
            GL.Enable(EnableCap.Blend);
            GL.PopAttrib();

            return true;
        }
    }
}
