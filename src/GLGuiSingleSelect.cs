/*
 * Image buttons that act as a radio group. Items built with the same GLGuiSingleSelectionVar share
 * that object, and a click stores the clicked item in it and calls the optional onSelectionChanged
 * with the item's name. Draw reads the shared holder on each frame, so the selected look moves to
 * the newly clicked item without the other items being told. The colour order is selected, then
 * clicking, then hovering, then idle. Children are switched between two preset colour sets to
 * match.
 */
using System.Drawing;
using OpenTK;
using OpenTK.Graphics;


namespace MindTexPro
{
    /// <summary>
    /// A reference type, so every item given the same instance sees one selection. A null
    /// selectedItem means nothing is selected and every item draws unselected.
    /// </summary>
    public class GLGuiSingleSelectionVar
    {
        public GLGuiSingleSelect selectedItem;
    }
    public class GLGuiSingleSelect : GLGuiButton
    {
        public string itemName;
        protected GLGuiSingleSelectionVar curSelectionVar;
        protected guiSingleSelectCallback onSelectionChanged;

        /// <summary>
        /// The constructor only reads curSelectionVar; items are linked because each one stores the
        /// same object.
        /// </summary>
        public GLGuiSingleSelect(int imageHandle, string itemName, ref GLGuiSingleSelectionVar curSelectionVar, Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, int clickMargins = 0, guiSingleSelectCallback onSelectionChanged = null, bool visible = true)
        {
            BaseSetup(placementPos, size, anchor, colorDesc, visible);
            // Uses a texture handle supplied by the caller. The Bitmap overloads instead load
            // their own texture with nearest filtering.
            this.imageHandle = imageHandle;
            this.itemName = itemName;
            this.onSelectionChanged = onSelectionChanged;

            // Clicks from the base button are routed to ItemClickedButtonCallback, which updates
            // the shared selection.
            onClickCallback = ItemClickedButtonCallback;
            this.curSelectionVar = curSelectionVar;
            this.clickMargins = clickMargins;
        }
        public GLGuiSingleSelect(Bitmap bitmap, string itemName, ref GLGuiSingleSelectionVar curSelectionVar, Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, int clickMargins = 0, guiSingleSelectCallback onSelectionChanged = null, bool visible = true)
        {
            BaseSetup(placementPos, size, anchor, colorDesc, visible);
            imageHandle = GLTextureUtils.LoadGLTexture(bitmap, TextureMinFilter.Nearest, TextureMagFilter.Nearest, false, false);
            this.itemName = itemName;
            this.onSelectionChanged = onSelectionChanged;

            onClickCallback = ItemClickedButtonCallback;
            this.curSelectionVar = curSelectionVar;
            this.clickMargins = clickMargins;
        }
        public GLGuiSingleSelect(Bitmap bitmap, string itemName, ref GLGuiSingleSelectionVar curSelectionVar, Point placementPos, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, int clickMargins = 0, guiSingleSelectCallback onSelectionChanged = null, bool visible = true)
        {
            // The control's size is taken from the bitmap's dimensions instead of being passed in.
            BaseSetup(placementPos, bitmap.Size, anchor, colorDesc, visible);
            imageHandle = GLTextureUtils.LoadGLTexture(bitmap, TextureMinFilter.Nearest, TextureMagFilter.Nearest, false, false);
            this.itemName = itemName;
            this.onSelectionChanged = onSelectionChanged;

            onClickCallback = ItemClickedButtonCallback;
            this.curSelectionVar = curSelectionVar;
            this.clickMargins = clickMargins;
        }

        void ItemClickedButtonCallback()
        {
            // Clicking the item that is already selected still calls onSelectionChanged.
            curSelectionVar.selectedItem = this;
            if (onSelectionChanged!=null) onSelectionChanged(itemName, this);
        }

        public override void Draw()
        {
            if (!visible) return;

            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            GL.Translate(DrawPos);
            GL.Scale(DrawScale);

            // Selection overrides the click and hover looks, so a selected item keeps its selected
            // colours under the pointer.
            if (curSelectionVar.selectedItem == this)
            {
                GL.Color4(NetInheritedColor(colorDesc.selectedBgColor));
                GL.BindTexture(TextureTarget.Texture2D, 0);
                GLGeometryManager.DrawQuad();
                GL.Color4(NetInheritedColor(colorDesc.selectedColor));
            }
            else if (clicking)
            {
                GL.Color4(NetInheritedColor(colorDesc.clickBgColor));
                GL.BindTexture(TextureTarget.Texture2D, 0);
                GLGeometryManager.DrawQuad();
                GL.Color4(NetInheritedColor(colorDesc.clickColor));
            }
            else if (hovering)
            {
                GL.Color4(NetInheritedColor(colorDesc.hoverBgColor));
                GL.BindTexture(TextureTarget.Texture2D, 0);
                GLGeometryManager.DrawQuad();
                GL.Color4(NetInheritedColor(colorDesc.hoverColor));
            }
            else
            {
                GL.Color4(NetInheritedColor(colorDesc.idleBgColor));
                GL.BindTexture(TextureTarget.Texture2D, 0);
                GLGeometryManager.DrawQuad();
                GL.Color4(NetInheritedColor(colorDesc.idleColor));
            }

            // The image quad is tinted by the foreground colour set in the branch above.
            GL.BindTexture(TextureTarget.Texture2D, imageHandle);
            GLGeometryManager.DrawQuad();

            
            // Each child's colorDesc is overwritten on every draw: DefaultImage when the item is
            // selected, hovered or clicked, and DefaultSingleSelect otherwise. A colour a caller
            // assigns to a child is therefore replaced.
            if(curSelectionVar.selectedItem == this || hovering || clicking)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    children[i].colorDesc = GLGuiColorDesc.DefaultImage;
                    children[i].Draw();
                }
            }
            else
            {
                for (int i = 0; i < children.Count; i++)
                {
                    children[i].colorDesc = GLGuiColorDesc.DefaultSingleSelect;
                    children[i].Draw();
                }
            }
        }

        public delegate void guiSingleSelectCallback(string selection, GLGuiSingleSelect ss);
    }
}
