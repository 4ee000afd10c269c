/*
 * Panel with a vertical scrollbar just right of its bounds that scrolls the children by changing
 * childOffset.Y. Draw measures the content height into scrollableArea, clamps the offset and
 * computes the handle rectangle. The mouse and key handlers read that stored handle geometry, so
 * they act on what was last drawn. Dragging the handle, clicking the bar, the wheel,
 * PageUp/PageDown and the Up/Down arrows all move the offset and clamp it between 0 and the
 * content height minus the visible height. Clipping is switched on, so children scrolled out of
 * view are cut at the bounds.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics;


namespace MindTexPro
{
    public class GLGuiScrollPanel : GLGuiPanel
    {
        /// <summary>
        /// Written only in Draw, and only while the content overflows. Otherwise it keeps its last
        /// values.
        /// </summary>
        Rectangle scrollHandle;
        /// <summary>
        /// Only Height is updated, in Draw. Width stays at the size given to the constructor.
        /// </summary>
        Size scrollableArea;
        /// <summary>
        /// Handle travel is the panel height minus scrollAreaEndPadding, and the handle starts
        /// scrollBarEndPadding below the top. A 200-pixel panel therefore gives 190 pixels of
        /// travel.
        /// </summary>
        const int scrollHandleWidth = 6, scrollBarWidth = 4, scrollAreaEndPadding = 10, scrollBarEndPadding=5;
        /// <summary>
        /// Mouse position from which the next drag delta is measured.
        /// </summary>
        Point scrollClickPos;
        GLGuiColorDesc scrollHandleColorDesc;
        

        public GLGuiScrollPanel(Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, bool visible = true)
        {
            BaseSetup(placementPos, size, anchor, colorDesc, visible);
            scrollableArea = size;
            scrollHandleColorDesc = GLGuiColorDesc.DefaultScrollHandle;
            // Clipping is forced on so content scrolled outside the bounds is not drawn.
            clipBounds = true;
        }
        public GLGuiScrollPanel(Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, GLGuiColorDesc scrollHandleColorDesc, bool visible = true)
        {
            BaseSetup(placementPos, size, anchor, colorDesc, visible);
            scrollableArea = size;
            this.scrollHandleColorDesc = scrollHandleColorDesc;
            clipBounds = true;
        }

        //mouse stuff needed for scrolling functionality

        public override void OnMouseDown(MouseEventArgs e, ref bool isInteracting)
        {
            base.OnMouseDown(e, ref isInteracting);

            //the area that the handle can move inside
            int scrollMoveableRelativeHeight = bounds.Height - scrollAreaEndPadding;
            //the total height that the handle can have
            int scrollHandleTotalHeight = scrollMoveableRelativeHeight - scrollHandle.Height;

            // Clicks scroll only while the handle, at its last drawn height, does not fill the
            // whole travel.
            if (e.Button == MouseButtons.Left && visible && scrollHandleTotalHeight>0)
            {
                if (scrollHandle.Contains(e.Location) && visible)
                {
                    isInteracting = clicking = hovering = true;
                    scrollClickPos = e.Location;
                }
                else
                {
                    // The hit area for the bar starts at bounds.Right - 1, is as wide as the last
                    // drawn handle and spans the full panel height.
                    Rectangle scrollBar = new Rectangle(bounds.Right - 1, bounds.Y, scrollHandle.Width, bounds.Height);

                    if (scrollBar.Contains(e.Location))
                    {
                        int scrollHandleOffsetAreaHeight = scrollableArea.Height - bounds.Height;

                        isInteracting = clicking = hovering = true;
                        scrollClickPos = e.Location;

                        //move child offset to the the correct place based on mouse down position
                        childOffset.Y = (int)(((float)(scrollClickPos.Y - scrollBar.Y) / scrollMoveableRelativeHeight) * scrollHandleOffsetAreaHeight);
                        // The click maps in proportion onto the offset range. With a 200-pixel
                        // panel (travel 190) and 600-pixel content (range 400), a click 95 pixels
                        // down gives 95/190*400 = 200. The clamp stops clicks in the bottom
                        // padding from going past 400.
                        childOffset.Y = Math.Min(scrollHandleOffsetAreaHeight, Math.Max(0, childOffset.Y));
                    }
                }
            }
        }

        public override void OnMouseUp(MouseEventArgs e, ref bool stateChanged)
        {
            base.OnMouseUp(e, ref stateChanged);

            // Releasing the left button ends a drag or a bar click.
            if (e.Button == MouseButtons.Left && clicking)
            {
                clicking = false;
                stateChanged = true;
            }
        }
        public override void OnMouseMove(MouseEventArgs e, ref bool stateChanged, ref bool isHovering)
        {
            base.OnMouseMove(e, ref stateChanged, ref isHovering);

            if (!visible) return;

            if (clicking)
            {
                // Drag distance is scaled by the travel minus the handle height, because that is
                // how far the handle's top can move. With travel 190, a handle of 63 and range
                // 400, a 10-pixel drag moves the offset by (int)(10/127*400) = 31.
                int scrollMoveableRelativeHeight = bounds.Height - scrollAreaEndPadding - scrollHandle.Height, scrollHandleOffsetAreaHeight = scrollableArea.Height - bounds.Height;

                int offsetStep = 0;
                if (scrollMoveableRelativeHeight > 0)
                {
                    offsetStep = (int)(((float)(e.Location.Y - scrollClickPos.Y) / scrollMoveableRelativeHeight) * scrollHandleOffsetAreaHeight);
                    childOffset.Y += offsetStep;
                    childOffset.Y = Math.Min(scrollHandleOffsetAreaHeight, Math.Max(0, childOffset.Y));
                }

                // Resetting the click position once the offset moves makes each move apply only the
                // new delta, while a move too small to shift the offset keeps adding up.
                if (offsetStep != 0)
                    scrollClickPos = e.Location;
                // While dragging, the panel keeps hover and claims isHovering even if the pointer
                // has left the handle.
                isHovering = hovering = stateChanged = true;
            }
            else if (scrollHandle.Contains(e.Location))
            {
                if (!hovering)
                    stateChanged = true;

                // Hovering over the handle only changes its colour in Draw; it does not scroll.
                hovering = isHovering = true; 
            }
            else
            {
                if (hovering || clicking)
                {
                    clicking = hovering = false;
                    stateChanged = true;
                }
            }
        }
        public override void OnMouseWheel(MouseEventArgs e, ref bool isInteracting)
        {
            base.OnMouseWheel(e, ref isInteracting);
            if (!visible) return;

            if (bounds.Contains(e.Location))
            {
                // Each wheel event moves 25 pixels whatever the size of Delta. A positive Delta
                // lowers the offset, scrolling toward the top.
                int scrollMoveableRelativeHeight = bounds.Height - scrollAreaEndPadding - scrollHandle.Height, scrollHandleOffsetAreaHeight = scrollableArea.Height - bounds.Height;

                if (scrollMoveableRelativeHeight > 0)
                {
                    childOffset.Y -= Math.Sign(e.Delta) * 25;
                    childOffset.Y = Math.Min(scrollHandleOffsetAreaHeight, Math.Max(0, childOffset.Y));
                }
                // isInteracting is set whenever the pointer is over the panel, even when there is
                // nothing to scroll.
                isInteracting = true;
            }
        }

        public override void OnKeyDown(KeyEventArgs e, ref bool isInteracting)
        {
            base.OnKeyDown(e, ref isInteracting);
            if (!visible) return;

            // Key events carry no position, so the cursor is mapped into the main window's client
            // area, and only a panel under the cursor responds.
            if (bounds.Contains(MindTexWindow.main.PointToClient(Cursor.Position)))
            {
                //the area that the handle can move inside
                int scrollMoveableRelativeHeight = bounds.Height - scrollAreaEndPadding - scrollHandle.Height, scrollHandleOffsetAreaHeight = scrollableArea.Height - bounds.Height;
                int scrollDirection = 0;

                // PageUp and PageDown move the same 25 pixels as one wheel step.
                if (e.KeyCode == Keys.PageUp)
                { scrollDirection = 1; }
                else if(e.KeyCode == Keys.PageDown)
                { scrollDirection = -1; }

                if (scrollDirection != 0)
                {
                    if (scrollMoveableRelativeHeight > 0)
                    {
                        childOffset.Y -= scrollDirection * 25;
                        childOffset.Y = Math.Min(scrollHandleOffsetAreaHeight, Math.Max(0, childOffset.Y));
                    }
                    // The key counts as handled even when the content does not overflow.
                    isInteracting = true;
                }
            }
        }
        public override void OnArrowKeys(Keys k, ref bool isInteracting)
        {
            base.OnArrowKeys(k, ref isInteracting);
            if (!visible) return;

            if (bounds.Contains(MindTexWindow.main.PointToClient(Cursor.Position)))
            {
                //the area that the handle can move inside
                int scrollMoveableRelativeHeight = bounds.Height - scrollAreaEndPadding - scrollHandle.Height, scrollHandleOffsetAreaHeight = scrollableArea.Height - bounds.Height;
                int scrollDirection = 0;

                // The Up and Down arrows use the same 25-pixel step and direction as PageUp and
                // PageDown.
                if (k == Keys.Up)
                { scrollDirection = 1; }
                else if (k == Keys.Down)
                { scrollDirection = -1; }

                if (scrollDirection != 0)
                {
                    if (scrollMoveableRelativeHeight > 0)
                    {
                        childOffset.Y -= scrollDirection * 25;
                        childOffset.Y = Math.Min(scrollHandleOffsetAreaHeight, Math.Max(0, childOffset.Y));
                    }
                    isInteracting = true;
                }
            }
        }

        public override void OnMouseLeave(ref bool stateChanged)
        {
            base.OnMouseLeave(ref stateChanged);

            // Losing the mouse also ends a drag, so the handle does not stay stuck in the clicking
            // state.
            if (hovering || clicking)
            {
                hovering = clicking = false;
                stateChanged = true;
            }
        }
        public override void Draw()
        {
            // The base draws the background and children first, so the scrollbar painted below
            // lies on top of them.
            base.Draw();

            if (!visible) return;

            //calculate the scrollable area;
            int maxChildHeight = bounds.Height;
            // The measurement starts from the visible height and is passed by ref with the end
            // padding. The result becomes scrollableArea.Height.
            GetScrollAreaHeight(ref maxChildHeight, scrollAreaEndPadding);

            scrollableArea.Height = maxChildHeight;

            //draw scrollbar
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            // The bar track sits centred just right of bounds.Right, shifted 1 pixel left, spans
            // the panel height and uses a fixed dark grey.
            GL.Translate(bounds.Right + scrollBarWidth / 2 - 1, bounds.Y + bounds.Height / 2, 0);
            GL.Scale(scrollBarWidth, bounds.Height, 0);
            GL.Color4(NetInheritedColor(Color.FromArgb(255, 40, 40, 40)));
            GL.BindTexture(TextureTarget.Texture2D, 0);
            GLGeometryManager.DrawQuad();

            //the area that the handle can move inside
            int scrollMoveableRelativeHeight = bounds.Height - scrollAreaEndPadding;

            // A handle is drawn only when the content is taller than the panel. Otherwise the
            // offset is reset to 0 so the content returns to the top.
            if (scrollableArea.Height > bounds.Height)
            {
                scrollHandle.Width = scrollHandleWidth;
                scrollHandle.X = bounds.Right - scrollHandleWidth / 2 + scrollBarWidth / 2;

                int scrollHandleOffsetAreaHeight = scrollableArea.Height - bounds.Height;
                childOffset.Y = Math.Min(scrollHandleOffsetAreaHeight, Math.Max(0, childOffset.Y));

                // Handle height is in proportion to the visible share of the content: 190*200/600
                // = 63 for a 200-pixel panel over 600 pixels of content.
                scrollHandle.Height = (int)((float)scrollMoveableRelativeHeight * bounds.Height / scrollableArea.Height);
                // The handle's top moves in proportion to the offset over the travel left after
                // its own height. With offset 200 of 400 and bounds.Y = 0, it lands at (int)(5 +
                // 127*0.5) = 68.
                scrollHandle.Y = (int)(bounds.Y + scrollBarEndPadding + (float)(scrollMoveableRelativeHeight - scrollHandle.Height) * childOffset.Y / scrollHandleOffsetAreaHeight);
            
                GL.LoadIdentity();
                GL.Translate(scrollHandle.X + scrollHandle.Width / 2, scrollHandle.Y + scrollHandle.Height / 2, 0);
                GL.Scale(scrollHandle.Width, scrollHandle.Height, 0);

                // Hover and drag both set hovering, so the handle uses the hover colour during a
                // drag too.
                if (hovering)
                    GL.Color4(NetInheritedColor(scrollHandleColorDesc.hoverBgColor));
                else
                    GL.Color4(NetInheritedColor(scrollHandleColorDesc.idleBgColor));

                GLGeometryManager.DrawQuad();
            }
            else
            {
                childOffset.Y = 0;
            }
        }
    }
}
