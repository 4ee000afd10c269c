/*
 * Draws a texture as a fixed, non-interactive quad over a background colour, using only the idle
 * colours from colorDesc. The texture is either passed in or uploaded from a bitmap. CleanUp
 * deletes it unless dontDeleteGlHandle is set.
 */
using OpenTK.Graphics;
using System.Drawing;

namespace MindTexPro
{
    public class GLGuiImage : GLGuiControl
    {
        public int imageHandle;
        public GLGuiImage(int imageHandle, Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, bool visible = true) {
            BaseSetup(placementPos, size, anchor, colorDesc, visible);
            this.imageHandle = imageHandle;
        }
        /// <summary>
        /// Uploads the bitmap as a texture this image owns and sizes the control to the bitmap.
        /// linearFilter chooses the filtering for both directions.
        /// </summary>
        public GLGuiImage(Bitmap bitmap, Point placementPos, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, bool visible = true, bool linearFilter = false) {
            BaseSetup(placementPos, bitmap.Size, anchor, colorDesc, visible);
            this.imageHandle = GLTextureUtils.LoadGLTexture(bitmap, linearFilter ? TextureMinFilter.Linear : TextureMinFilter.Nearest, linearFilter ? TextureMagFilter.Linear : TextureMagFilter.Nearest, false, true);
        }
        public GLGuiImage(Bitmap bitmap, Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, bool visible = true, bool linearFilter = false) {
            BaseSetup(placementPos, size, anchor, colorDesc, visible);
            this.imageHandle = GLTextureUtils.LoadGLTexture(bitmap, linearFilter ? TextureMinFilter.Linear : TextureMinFilter.Nearest, linearFilter ? TextureMagFilter.Linear : TextureMagFilter.Nearest, false, true);
        }

        /// <summary>
        /// Only the idle colours are used, so the hover and click flags have no effect, and
        /// children are not drawn.
        /// </summary>
        public override void Draw() {
            if (!visible) return;
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            GL.Translate(DrawPos);
            GL.Scale(DrawScale);

            GL.Color4(NetInheritedColor(colorDesc.idleBgColor));
            GL.BindTexture(TextureTarget.Texture2D, 0);
            GLGeometryManager.DrawQuad();
            GL.Color4(NetInheritedColor(colorDesc.idleColor));
            GL.BindTexture(TextureTarget.Texture2D, imageHandle);
            GLGeometryManager.DrawQuad();
        }

        public override void CleanUp() {
            base.CleanUp();
            // Handle 0 and handles marked dontDeleteGlHandle are skipped, as in the button.
            if (imageHandle != 0 && !dontDeleteGlHandle) {
                GL.DeleteTexture(imageHandle);
            }
        }
    }
}
