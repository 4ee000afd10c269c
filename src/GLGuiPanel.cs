/*
 * Rectangular container that fills its bounds with the idle background colour and draws its
 * children on top, clipped to its bounds when clipBounds is set. With flow layout on, Draw also
 * places the children on each frame, in rows from left to right that wrap at the right edge. It
 * can also grow the panel's height to fit those rows.
 */
using System.Windows.Forms;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics;


namespace MindTexPro
{
    public class GLGuiPanel : GLGuiControl
    {
        bool flowLayout = false;
        bool flowAutoSizeVertical = false;
        int flowItemPadding = 0;

        protected GLGuiPanel()
        {

        }
        public GLGuiPanel(Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, bool clipBounds=false, bool visible=true)
        {
            BaseSetup(placementPos, size, anchor, colorDesc, visible);
            this.clipBounds = clipBounds;
        }
        public GLGuiPanel(Point placementPos, Size size, bool isFlowLayout, bool flowAutoSizeVertical, int flowItemPadding, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, bool clipBounds = false, bool visible = true)
        {
            BaseSetup(placementPos, size, anchor, colorDesc, visible);
            this.clipBounds = clipBounds;
            this.flowLayout = isFlowLayout;
            this.flowItemPadding = flowItemPadding;
            // Vertical auto-size works only together with flow layout. VResizeConstant is removed
            // from the anchor because Draw rewrites the height.
            this.flowAutoSizeVertical = flowAutoSizeVertical && flowLayout;

            if (this.flowAutoSizeVertical)
                this.anchor &= ~GLGuiAnchor.VResizeConstant;
        }

        public override void Draw()
        {
            if (!visible) return;

            if (flowLayout)
            {
                int rowHeight = 0;
                Point flowPos = bounds.Location;

                for (int i = 0; i < children.Count; i++)
                {
                    // Flow layout overrides each child's anchor, so the placementPos set below
                    // alone decides where the child goes.
                    children[i].anchor = GLGuiAnchor.None;

                    int endX = flowPos.X + children[i].bounds.Width + flowItemPadding;

                    // A wrap happens only when the row already holds an item, so an item wider
                    // than the panel stays at the start of its row. Example with X=0, Right=100,
                    // padding 5 and widths 40, 40, 40: the first item goes at 0 (endX 45), the
                    // second at 45 (endX 90), and the third would end at 135, so it moves to X=0
                    // on the next row and the cursor becomes 45.
                    if (flowPos.X > bounds.X && endX >= bounds.Right)
                    {
                        flowPos.Y += rowHeight + flowItemPadding; rowHeight = 0;
                        flowPos.X = bounds.X;
                        children[i].placementPos = flowPos;
                        flowPos.X = bounds.X + children[i].bounds.Width + flowItemPadding;
                    }
                    else
                    {
                        children[i].placementPos = flowPos;
                        flowPos.X = endX;
                    }

                    // rowHeight is the tallest child in the current row. It is reset on each wrap
                    // and sets how far the next row moves down.
                    if (children[i].bounds.Height > rowHeight)
                        rowHeight = children[i].bounds.Height;
                }

                if (flowAutoSizeVertical)
                    originalSize.Height = flowPos.Y + rowHeight + flowItemPadding - bounds.Y;
            }

            if (clipBounds) BoundsClipDrawStart();

            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            // The unit quad is centred on the bounds and scaled to their size, which fills the
            // panel.
            GL.Translate(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0);
            GL.Scale(bounds.Width, bounds.Height, 0);
            GL.Color4(NetInheritedColor(colorDesc.idleBgColor));
            GL.BindTexture(TextureTarget.Texture2D, 0);
            GLGeometryManager.DrawQuad();

            for (int i = 0; i < children.Count; i++)
            {
                children[i].Draw();
            }

            if (clipBounds) BoundsClipDrawEnd();
        }
    }
}
