/*
 * Implements a clickable image control that tracks hover and press state from mouse events passed
 * down the control tree and runs a callback on release. The control's bounds, widened by
 * clickMargins on every side, decide hits. A press sets clicking, and moving out of that area or
 * leaving the window cancels it. A left release while clicking is still set runs the callback.
 * Draw reads the same two flags to pick a background and tint from colorDesc, draws the texture,
 * then restyles and draws the children on top.
 */
using OpenTK.Graphics;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MindTexPro
{
    public class GLGuiButton : GLGuiControl
    {
        public int imageHandle;
        /// <summary>
        /// Runs on a left release that ends a press begun inside the hit area. It may be null, in
        /// which case the release only clears state.
        /// </summary>
        protected guiCallback onClickCallback;
        /// <summary>
        /// Pixels added on each side of bounds for hit testing only. Drawing keeps the unpadded
        /// bounds.
        /// </summary>
        public int clickMargins;

        protected GLGuiButton() : base() { }

        /// <summary>
        /// Uses an existing texture, which CleanUp deletes unless dontDeleteGlHandle is set. Set
        /// that flag when the texture is shared.
        /// </summary>
        public GLGuiButton(int imageHandle, guiCallback onClickCallback, Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, int clickMargins = 0, bool visible = true) {
            BaseSetup(placementPos, size, anchor, colorDesc, visible);
            this.onClickCallback = onClickCallback;
            this.imageHandle = imageHandle;
            this.clickMargins = clickMargins;
        }
        /// <summary>
        /// Sizes the control to the bitmap and uploads it as a new texture that this button owns.
        /// linearFilter chooses linear over nearest filtering for both minification and
        /// magnification.
        /// </summary>
        public GLGuiButton(Bitmap bitmap, guiCallback onClickCallback, Point placementPos, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, int clickMargins = 0, bool visible = true, bool linearFilter = false) {
            BaseSetup(placementPos, bitmap.Size, anchor, colorDesc, visible);
            this.onClickCallback = onClickCallback;
            this.imageHandle = GLTextureUtils.LoadGLTexture(bitmap, linearFilter ? TextureMinFilter.Linear : TextureMinFilter.Nearest, linearFilter ? TextureMagFilter.Linear : TextureMagFilter.Nearest, false, false);
            this.clickMargins = clickMargins;
        }

        public GLGuiButton(Bitmap bitmap, guiCallback onClickCallback, Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, int clickMargins = 0, bool visible = true, bool linearFilter = false) {
            BaseSetup(placementPos, size, anchor, colorDesc, visible);
            this.onClickCallback = onClickCallback;
            this.imageHandle = GLTextureUtils.LoadGLTexture(bitmap, linearFilter ? TextureMinFilter.Linear : TextureMinFilter.Nearest, linearFilter ? TextureMagFilter.Linear : TextureMagFilter.Nearest, false, false);
            this.clickMargins = clickMargins;
        }

        public override void OnMouseDown(MouseEventArgs e, ref bool isInteracting) {
            // A press the caller has already claimed is ignored and is not passed on to the
            // children either.
            if (isInteracting)
                return;
            base.OnMouseDown(e, ref isInteracting);
            // Example: bounds (10,10,20x20) with clickMargins 3 gives a hit rectangle of
            // (7,7,26x26).
            Rectangle expBounds = bounds;
            expBounds.X -= clickMargins;
            expBounds.Width += clickMargins * 2;
            expBounds.Y -= clickMargins;
            expBounds.Height += clickMargins * 2;

            if (e.Button == MouseButtons.Left && visible && expBounds.Contains(e.Location)) {
                clicking = isInteracting = true;
            }
        }
        public override void OnMouseUp(MouseEventArgs e, ref bool stateChanged) {
            base.OnMouseUp(e, ref stateChanged);
            // The release position is not tested. Dragging out of the hit area has already cleared
            // clicking in OnMouseMove, and that is what cancels the click.
            if (e.Button == MouseButtons.Left && clicking) {
                if (onClickCallback != null) {
                    onClickCallback();
                }
                clicking = false;
                stateChanged = true;
            }

        }
        public override void OnMouseMove(MouseEventArgs e, ref bool stateChanged, ref bool isHovering) {
            // An earlier control already holds the hover, so this one neither hovers nor passes
            // the move on.
            if (isHovering)
                return;
            base.OnMouseMove(e, ref stateChanged, ref isHovering);
            if (!visible) return;
            Rectangle expBounds = bounds;
            expBounds.X -= clickMargins;
            expBounds.Width += clickMargins * 2;
            expBounds.Y -= clickMargins;
            expBounds.Height += clickMargins * 2;
            if (expBounds.Contains(e.Location)) {
                // stateChanged is raised only on the move into hover, not on every move inside the
                // area.
                if(!hovering)
                    stateChanged = true;
                hovering = isHovering = true;
            }
            else {
                if(hovering || clicking) {
                    clicking = hovering = false;
                    stateChanged = true;
                }
            }
        }
        public override void OnMouseLeave(ref bool stateChanged) {
            base.OnMouseLeave(ref stateChanged);
            if (hovering || clicking) {
                hovering = clicking = false;
                stateChanged = true;
            }
        }

        public override void Draw() {
            if (!visible) return;
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            GL.Translate(DrawPos);
            GL.Scale(DrawScale);
            // clicking takes priority over hovering. In each state the background quad is drawn
            // with texture 0 bound, so only its colour shows, and then the tint for the image quad
            // is set.
            if (clicking) {
                GL.Color4(NetInheritedColor(colorDesc.clickBgColor));
                GL.BindTexture(TextureTarget.Texture2D, 0);
                GLGeometryManager.DrawQuad();
                GL.Color4(NetInheritedColor(colorDesc.clickColor));
            }
            else if (hovering) {
                GL.Color4(NetInheritedColor(colorDesc.hoverBgColor));
                GL.BindTexture(TextureTarget.Texture2D, 0);
                GLGeometryManager.DrawQuad();
                GL.Color4(NetInheritedColor(colorDesc.hoverColor));
            }
            else {
                GL.Color4(NetInheritedColor(colorDesc.idleBgColor));
                GL.BindTexture(TextureTarget.Texture2D, 0);
                GLGeometryManager.DrawQuad();
                GL.Color4(NetInheritedColor(colorDesc.idleColor));
            }
            GL.BindTexture(TextureTarget.Texture2D, imageHandle);
            GLGeometryManager.DrawQuad();


            // Children draw after the button, so they appear on top. Their colorDesc is
            // overwritten on every draw: DefaultImage while hovered or pressed, DefaultButton
            // otherwise.
            if (clicking || hovering) {
                for (int i = 0; i < children.Count; i++) {
                    children[i].colorDesc = GLGuiColorDesc.DefaultImage;
                    children[i].Draw();
                }
            }
            else {
                for (int i = 0; i < children.Count; i++) {
                    children[i].colorDesc = GLGuiColorDesc.DefaultButton;
                    children[i].Draw();
                }
            }

        }

        public override void CleanUp() {
            base.CleanUp();
            // base.CleanUp runs first, so the children release their resources before this texture
            // is deleted.
            if (imageHandle != 0 && !dontDeleteGlHandle) {
                GL.DeleteTexture(imageHandle);
            }
        }

    }
}
