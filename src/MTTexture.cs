/*
 * Wraps a GDI+ bitmap together with the OpenGL texture handle made from it. The constructors copy
 * or load the bitmap and, unless told not to, upload it at once. UploadToGL shrinks oversized
 * images to the GL size limit and reuses an existing handle when one is set. LockBits and
 * UnlockBits give byte-level pixel access as 32-bit ARGB by copying the pixels out into an array
 * and, in the two-argument unlock, back in.
 */
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;

namespace MindTexPro
{
    public class MTTexture
    {
        public Bitmap bitmap;
        /// <summary>
        /// Zero means nothing has been uploaded yet, so UploadToGL creates a new texture; after
        /// that it reuses this handle.
        /// </summary>
        public int glHandle = 0;

        public int Width { get { return bitmap.Width; } }
        public int Height { get { return bitmap.Height; } }
        public Size Size { get { return bitmap.Size; } }

        public MTTexture()
        {
        }

        public MTTexture(MTTexture original, bool uploadToGL = true, bool linearFilter = true)
        {
            bitmap = Copy(original.bitmap);
            if (uploadToGL) UploadToGL(linearFilter);
        }

        public MTTexture(Bitmap bitmap, bool uploadToGL = true, bool linearFilter = true)
        {
            this.bitmap = Copy(bitmap);
            if (uploadToGL) UploadToGL(linearFilter);
        }

        /// <summary>
        /// A copy drawn with new Bitmap(bitmap) keeps premultiplied pixels under libgdiplus, which
        /// loses the colour wherever alpha is 0, so 32-bit ARGB images are cloned instead (a clone
        /// keeps its source's pixel format there, so other formats are still drawn).
        /// </summary>
        static Bitmap Copy(Bitmap source)
        {
            if (source.PixelFormat == PixelFormat.Format32bppArgb) return source.Clone(new Rectangle(Point.Empty, source.Size), PixelFormat.Format32bppArgb);
            return new Bitmap(source);
        }

        public MTTexture(string filename, bool uploadToGL = true, bool linearFilter = true)
        {
            bitmap = new Bitmap(filename);
            if (uploadToGL) UploadToGL(linearFilter);
        }

        public int UploadToGL(bool linearFilter = true)
        {
            Bitmap uploadBitmap = bitmap;
            // Only the uploaded copy is shrunk, and bitmap itself keeps full size. Each side is
            // clamped separately, so with a limit of 4096 an 8000x2000 image is uploaded as
            // 4096x2000 rather than scaled proportionally.
            if (System.Math.Max(bitmap.Width, bitmap.Height) > GLTextureUtils.GetMaxSupportedGLTextureSize())
            {
                int resizeX = System.Math.Min(GLTextureUtils.GetMaxSupportedGLTextureSize(), Width);
                int resizeY = System.Math.Min(GLTextureUtils.GetMaxSupportedGLTextureSize(), Height);
                uploadBitmap = ImageProcessing.ResizeToBitmap(bitmap, resizeX, resizeY, 4);
            }

            if (glHandle != 0) glHandle = GLTextureUtils.LoadGLTexture(glHandle, uploadBitmap, linearFilter ? OpenTK.Graphics.TextureMinFilter.Linear : OpenTK.Graphics.TextureMinFilter.Nearest, linearFilter ? OpenTK.Graphics.TextureMagFilter.Linear : OpenTK.Graphics.TextureMagFilter.Nearest, false, false);
            else glHandle = GLTextureUtils.LoadGLTexture(uploadBitmap, linearFilter ? OpenTK.Graphics.TextureMinFilter.Linear : OpenTK.Graphics.TextureMinFilter.Nearest, linearFilter ? OpenTK.Graphics.TextureMagFilter.Linear : OpenTK.Graphics.TextureMagFilter.Nearest, false, false);
            // The resized bitmap is a temporary created here, so it is disposed after upload while
            // the original stays.
            if (uploadBitmap != bitmap) uploadBitmap.Dispose();
            return glHandle;
        }

        public MTTexture Clone(bool uploadToGL = true)
        {
            // Goes through Copy like the bitmap constructor and always asks for linear filtering.
            return new MTTexture(bitmap, uploadToGL, true);
        }

        // write access to bitmap data (leave as a 32 bit argb bitmap or OpenGL upload will fail, modified bitmap will be written back to the MTTexture on Unlock)
        public BitmapData LockBits(out byte[] pixels, out int bpp)
        {
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            bpp = 4;

            // With 4 bytes per pixel the rows hold width*4 bytes each, so one bulk copy of
            // width*height*4 bytes covers the whole locked area.
            pixels = new byte[bitmap.Width * bitmap.Height * bpp];
            System.Runtime.InteropServices.Marshal.Copy(bitmapData.Scan0, pixels, 0, pixels.Length);
            return bitmapData;
        }

        public void UnlockBits(ref BitmapData bitmapData, ref byte[] usePixels)
        {
            // Writes the whole array back before unlocking so edits reach the bitmap; the GL
            // texture changes only when UploadToGL runs again.
            System.Runtime.InteropServices.Marshal.Copy(usePixels, 0, bitmapData.Scan0, usePixels.Length);
            bitmap.UnlockBits(bitmapData);
        }

        public void UnlockBits(ref BitmapData bitmapData)
        {
            // Releases the lock without copying, so any changes made to the array are dropped.
            bitmap.UnlockBits(bitmapData);
        }
    }
}
