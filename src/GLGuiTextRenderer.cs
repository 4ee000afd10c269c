/*
 * Offscreen GDI+ canvas for text that is copied into a GL texture. The constructor creates an ARGB
 * bitmap, a Graphics to draw on it and a texture loaded from it. BakeString draws onto the bitmap
 * and uploads the whole bitmap again. Clear wipes only the bitmap. A GL context must be current
 * for construction, BakeString and CleanUp, and CleanUp frees the bitmap, the graphics and the
 * texture.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using OpenTK;
using OpenTK.Graphics;


namespace MindTexPro
{
    public class GLGuiTextRenderer
    {
        Bitmap bmp;
        Graphics gfx;
        public int textureHandle;

        public GLGuiTextRenderer(int width, int height)
        {
            if (GraphicsContext.CurrentContext == null)
                throw new InvalidOperationException("No GraphicsContext is current on the calling thread.");

            bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            gfx = Graphics.FromImage(bmp);
            gfx.TextRenderingHint = TextRenderingHint.AntiAlias;

            textureHandle = GLTextureUtils.LoadGLTexture(bmp, TextureMinFilter.Nearest, TextureMagFilter.Nearest, false, true);
            // The texture is created from the bitmap before this clear, and the clear reaches the
            // texture only at the next upload.
            Clear(Color.Transparent);
        }
        /// <summary>
        /// Only the bitmap is cleared; the texture shows the old text until BakeString uploads
        /// again.
        /// </summary>
        public void Clear(Color color)
        {
            gfx.Clear(color);
        }
        public SizeF MeasureString(string str, Font font)
        {
           return gfx.MeasureString(str, font);
        }
        public void BakeString(string text, Font font, Brush brush, PointF point, bool centerX, bool centerY)
        {
            SizeF strSize = gfx.MeasureString(text, font);
   
            // A centring flag replaces the given coordinate: 80-pixel-wide text on a 200-pixel
            // bitmap starts at X = 60.
            if (centerX) point.X = bmp.Width / 2.0f - strSize.Width / 2.0f;
            if (centerY) point.Y = bmp.Height / 2.0f - strSize.Height / 2.0f;

            gfx.DrawString(text, font, brush, point);

            UploadBitmap();
        }
        void UploadBitmap()
        {
            BitmapData textData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            GL.BindTexture(TextureTarget.Texture2D, textureHandle);
            // GDI+ 32bpp ARGB stores bytes as B, G, R, A in memory, so the upload declares Bgra to
            // keep the channels correct.
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, bmp.Width, bmp.Height, 0, OpenTK.Graphics.PixelFormat.Bgra,
                OpenTK.Graphics.PixelType.UnsignedByte, textData.Scan0);

            bmp.UnlockBits(textData);
        }
        public void CleanUp()
        {
            // After this call, no further method may be used on the instance.
            bmp.Dispose();
            gfx.Dispose();
            GL.DeleteTexture(textureHandle);
        }
    }
}
