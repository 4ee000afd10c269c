/*
 * Uploads System.Drawing bitmaps or raw byte arrays into OpenGL 2D textures and six-face cube
 * maps, and returns the GL texture name. Each overload without a handle gets a new name from
 * GL.GenTexture and forwards it to the overload that takes an existing name, so callers can also
 * refill a texture they already own. Every upload binds the target, sets filtering and wrapping,
 * sends pixel level 0, and then binds 0 so later GL calls do not change this texture by accident.
 * A GL context must be current on the calling thread. The maximum texture size is queried once and
 * kept in a static field.
 */
using OpenTK.Graphics;

namespace MindTexPro
{
    static class GLTextureUtils
    {
        /// <summary>
        /// Creates a texture/gl-buffer
        /// </summary>
        /// <param name="bmp">the bitmap/image</param>
        /// <returns>the gl texture handle</returns>
        public static int LoadGLTexture(System.Drawing.Bitmap bmp, TextureMinFilter minFilter = TextureMinFilter.Linear, TextureMagFilter magFilter = TextureMagFilter.Linear, bool mipMaps = false, bool clamp = false)
        {
            return LoadGLTexture(GL.GenTexture(), bmp, minFilter, magFilter, mipMaps, clamp);
        }
        /// <summary>
        /// Re-specifying level 0 of an existing name replaces its previous pixels and size, so this
        /// overload can reload a texture in place.
        /// </summary>
        public static int LoadGLTexture(int tex, System.Drawing.Bitmap bmp, TextureMinFilter minFilter = TextureMinFilter.Linear, TextureMagFilter magFilter = TextureMagFilter.Linear, bool mipMaps = false, bool clamp = false)
        {
            GL.BindTexture(TextureTarget.Texture2D, tex);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)minFilter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)magFilter);
            // With clamp, edge texels are repeated outward instead of blending with the opposite
            // edge under linear filtering. Without it, Repeat tiles the image across texture
            // coordinates outside 0..1.
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, clamp?(int)TextureWrapMode.ClampToEdge:(int)TextureWrapMode.Repeat);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, clamp ? (int)TextureWrapMode.ClampToEdge : (int)TextureWrapMode.Repeat);
            // GenerateMipmap must be set before TexImage2D, because the mip chain is built
            // whenever the base level changes. The levels are only sampled if minFilter is one of
            // the mipmap filters, so the default Linear never reads them.
            if (mipMaps) { GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.GenerateMipmap, (int)All.Texture2D); }

            // Locking as Format32bppArgb gives 4 bytes per pixel, stored in memory as B,G,R,A on
            // little-endian machines. That matches the Bgra/UnsignedByte source format below. The
            // bitmap's top row is the first row in memory, and GL places that row at t = 0.
            System.Drawing.Imaging.BitmapData bitmapData = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, bitmapData.Width, bitmapData.Height, 0,
                OpenTK.Graphics.PixelFormat.Bgra, PixelType.UnsignedByte, bitmapData.Scan0);

            // Unlocking comes after TexImage2D because GL reads from Scan0 during that call.
            // Unlocking first would release the buffer it points to.
            bmp.UnlockBits(bitmapData);

            GL.BindTexture(TextureTarget.Texture2D, 0);

            return tex;
        }

        public static int LoadGLTexture(byte[] data, int width, int height, TextureMinFilter minFilter = TextureMinFilter.Linear, TextureMagFilter magFilter = TextureMagFilter.Linear, bool mipMaps = false, bool clamp = false)
        {
            return LoadGLTexture(GL.GenTexture(), data, width, height, minFilter, magFilter, mipMaps, clamp);
        }
        /// <summary>
        /// The data array must hold at least width*height*4 bytes in B,G,R,A order. For example, a
        /// 256x128 texture needs 131072 bytes, and rows are packed with no padding.
        /// </summary>
        public static int LoadGLTexture(int tex, byte[] data, int width, int height, TextureMinFilter minFilter = TextureMinFilter.Linear, TextureMagFilter magFilter = TextureMagFilter.Linear, bool mipMaps = false, bool clamp = false)
        {
            GL.BindTexture(TextureTarget.Texture2D, tex);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)minFilter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)magFilter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, clamp ? (int)TextureWrapMode.ClampToEdge : (int)TextureWrapMode.Repeat);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, clamp ? (int)TextureWrapMode.ClampToEdge : (int)TextureWrapMode.Repeat);
            if (mipMaps) { GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.GenerateMipmap, (int)All.Texture2D); }

            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, width, height, 0,
                OpenTK.Graphics.PixelFormat.Bgra, PixelType.UnsignedByte, data);

            GL.BindTexture(TextureTarget.Texture2D, 0);

            return tex;
        }

        /// <summary>
        /// The bitmaps are passed in the order front, back, up, down, left, right. The handle
        /// overload decides which cube face each one fills.
        /// </summary>
        public static int LoadGLCubemap(System.Drawing.Bitmap bmpFront, System.Drawing.Bitmap bmpBack, System.Drawing.Bitmap bmpUp, System.Drawing.Bitmap bmpDown, System.Drawing.Bitmap bmpLeft, System.Drawing.Bitmap bmpRight,
            TextureMinFilter minFilter = TextureMinFilter.Linear, TextureMagFilter magFilter = TextureMagFilter.Linear, OpenTK.Graphics.PixelFormat srcFormat = OpenTK.Graphics.PixelFormat.Bgra)
        {
            return LoadGLCubemap(GL.GenTexture(), bmpFront, bmpBack, bmpUp, bmpDown, bmpLeft, bmpRight, minFilter, magFilter, srcFormat);
        }

        /// <summary>
        /// All three wrap axes use ClampToEdge so that sampling near a face border does not pull in
        /// texels from the far side of the same face.
        /// </summary>
        public static int LoadGLCubemap(int tex, System.Drawing.Bitmap bmpFront, System.Drawing.Bitmap bmpBack, System.Drawing.Bitmap bmpUp, System.Drawing.Bitmap bmpDown, System.Drawing.Bitmap bmpLeft, System.Drawing.Bitmap bmpRight,
            TextureMinFilter minFilter = TextureMinFilter.Linear, TextureMagFilter magFilter = TextureMagFilter.Linear, OpenTK.Graphics.PixelFormat srcFormat = OpenTK.Graphics.PixelFormat.Bgra)
        {
            GL.BindTexture(TextureTarget.TextureCubeMap, tex);
            GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureMinFilter, (int)minFilter);
            GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureMagFilter, (int)magFilter);
            GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapR, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);

            // Front fills NegativeZ, back PositiveZ, left NegativeX, right PositiveX, up PositiveY
            // and down NegativeY. The internal format Rgb discards the alpha channel. For the cube
            // map to be complete in GL, every face must be square and all six must be the same
            // size.
            System.Drawing.Imaging.BitmapData bitmapData = bmpFront.LockBits(new System.Drawing.Rectangle(0, 0, bmpFront.Width, bmpFront.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            GL.TexImage2D(TextureTarget.TextureCubeMapNegativeZ, 0, PixelInternalFormat.Rgb, bmpFront.Width, bmpFront.Height, 0,
                OpenTK.Graphics.PixelFormat.Bgra, PixelType.UnsignedByte, bitmapData.Scan0);
            bmpFront.UnlockBits(bitmapData);

            // The same bitmapData variable is reused for each face. Each bitmap is locked,
            // uploaded and unlocked before the next face starts, so only one bitmap is locked at a
            // time.
            bitmapData = bmpBack.LockBits(new System.Drawing.Rectangle(0, 0, bmpBack.Width, bmpBack.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            GL.TexImage2D(TextureTarget.TextureCubeMapPositiveZ, 0, PixelInternalFormat.Rgb, bmpBack.Width, bmpBack.Height, 0,
                OpenTK.Graphics.PixelFormat.Bgra, PixelType.UnsignedByte, bitmapData.Scan0);
            bmpBack.UnlockBits(bitmapData);

            bitmapData = bmpLeft.LockBits(new System.Drawing.Rectangle(0, 0, bmpLeft.Width, bmpLeft.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            GL.TexImage2D(TextureTarget.TextureCubeMapNegativeX, 0, PixelInternalFormat.Rgb, bmpLeft.Width, bmpLeft.Height, 0,
                OpenTK.Graphics.PixelFormat.Bgra, PixelType.UnsignedByte, bitmapData.Scan0);
            bmpLeft.UnlockBits(bitmapData);

            bitmapData = bmpRight.LockBits(new System.Drawing.Rectangle(0, 0, bmpRight.Width, bmpRight.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            GL.TexImage2D(TextureTarget.TextureCubeMapPositiveX, 0, PixelInternalFormat.Rgb, bmpRight.Width, bmpRight.Height, 0,
                OpenTK.Graphics.PixelFormat.Bgra, PixelType.UnsignedByte, bitmapData.Scan0);
            bmpRight.UnlockBits(bitmapData);

            bitmapData = bmpUp.LockBits(new System.Drawing.Rectangle(0, 0, bmpUp.Width, bmpUp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            GL.TexImage2D(TextureTarget.TextureCubeMapPositiveY, 0, PixelInternalFormat.Rgb, bmpUp.Width, bmpUp.Height, 0,
                OpenTK.Graphics.PixelFormat.Bgra, PixelType.UnsignedByte, bitmapData.Scan0);
            bmpUp.UnlockBits(bitmapData);

            bitmapData = bmpDown.LockBits(new System.Drawing.Rectangle(0, 0, bmpDown.Width, bmpDown.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            GL.TexImage2D(TextureTarget.TextureCubeMapNegativeY, 0, PixelInternalFormat.Rgb, bmpDown.Width, bmpDown.Height, 0,
                OpenTK.Graphics.PixelFormat.Bgra, PixelType.UnsignedByte, bitmapData.Scan0);
            bmpDown.UnlockBits(bitmapData);

            GL.BindTexture(TextureTarget.TextureCubeMap, 0);

            return tex;
        }

        /// <summary>
        /// Returns GL's MaxTextureSize, the largest width or height a texture upload accepts. For
        /// example, a driver reporting 16384 rejects a 20000-pixel-wide bitmap. The first call
        /// needs a current context, and its result is then reused for the rest of the process.
        /// </summary>
        public static int GetMaxSupportedGLTextureSize()
        {
            if (maxGLSupportedTextureSize == -1)
            {
                GL.GetInteger(GetPName.MaxTextureSize, out maxGLSupportedTextureSize);
            }
            return maxGLSupportedTextureSize;
        }

        /// <summary>
        /// A value of -1 means the size has not been queried yet. The field is shared by all
        /// callers and is set without a lock.
        /// </summary>
        private static int maxGLSupportedTextureSize = -1;
    }
}
