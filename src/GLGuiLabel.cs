/*
 * Shows a line of text as a GL quad. SetString draws the text into the label's GLGuiTextRenderer
 * bitmap and uploads it as a texture. Draw paints a background quad and then the text texture over
 * it. Every SetString overload ends in the four-argument version, with the offset defaulting to
 * the origin when none is given. Hover is tracked only when hoverable is set, and Draw picks hover
 * or idle colours from it. CleanUp frees the renderer's bitmap and texture along with the base
 * control.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics;

namespace MindTexPro
{
    public class GLGuiLabel : GLGuiControl
    {
        public string text = "";
        /// <summary>
        /// The renderer is sized once, from the size given to the constructor.
        /// </summary>
        GLGuiTextRenderer textRenderer;
        public Font font;
        public bool hoverable;

        public GLGuiLabel(Font font, Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, bool visible=true)
        {
            BaseSetup(placementPos, size, anchor, colorDesc, visible);
            // GLGuiTextRenderer throws unless a GL context is current, so a label must be built on
            // the thread that owns the context.
            textRenderer = new GLGuiTextRenderer(size.Width, size.Height);
            this.font = font;
        }
        public SizeF MeasureString(string str)
        {
            return textRenderer.MeasureString(str, font);
        }
        public void SetString(string text, Point relativePos, bool centerX, bool centerY)
        {
            this.text = text;
            // Clearing to transparent first removes the previous string; without it the new text
            // would be drawn over the old glyphs.
            textRenderer.Clear(Color.Transparent);
            // The text is always drawn in white, so the colour set in Draw can tint it. A centring
            // flag replaces relativePos on that axis.
            textRenderer.BakeString(text, font, Brushes.White, new PointF(relativePos.X, relativePos.Y), centerX, centerY);
        }
        public void SetString(string text, Point relativePos, bool center)
        {
            SetString(text, relativePos, center, center);
        }
        public void SetString(string text)
        {
            SetString(text, true);
        }
        public void SetString(string text, bool center)
        {
            SetString(text, new Point(0, 0), center, center);
        }
        public void SetString(string text, bool centerX, bool centerY)
        {
            SetString(text, new Point(0, 0), centerX, centerY);
        }
        public override void OnMouseMove(MouseEventArgs e, ref bool stateChanged, ref bool isHovering)
        {
            // Once another control has claimed the hover during this move, the label skips its own
            // tracking, including the base handler.
            if (isHovering) return;

            base.OnMouseMove(e, ref stateChanged, ref isHovering);

            // A label that is not hoverable never sets hovering, so Draw always uses the idle
            // colours for it.
            if (!visible || !hoverable)
                return;

            if(bounds.Contains(e.Location))
            {
                if (!hovering)
                    stateChanged = true;

                hovering = isHovering = true;
            }
            else
            {
                // stateChanged is raised only when a flag actually changes, so moving outside the
                // label does not request a redraw every time.
                if (hovering || clicking)
                {
                    clicking = hovering = false;
                    stateChanged = true;
                }
            }
        }
        public override void OnMouseLeave(ref bool stateChanged)
        {
            base.OnMouseLeave(ref stateChanged);

            if (!hoverable)
                return;

            if (hovering || clicking)
            {
                hovering = clicking = false;
                stateChanged = true;
            }
        }

        public override void Draw()
        {
            if (!visible) return;

            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            GL.Translate(DrawPos);
            GL.Scale(DrawScale);

            // The same quad is drawn twice: first untextured (texture 0) as the background, then
            // with the text texture on top.
            if (hovering)
            {
                GL.Color4(NetInheritedColor(colorDesc.hoverBgColor));
                GL.BindTexture(TextureTarget.Texture2D, 0);
                GLGeometryManager.DrawQuad();
                GL.Color4(NetInheritedColor(colorDesc.hoverColor));
                GL.BindTexture(TextureTarget.Texture2D, textRenderer.textureHandle);
                GLGeometryManager.DrawQuad();
            }
            else
            {
                GL.Color4(NetInheritedColor(colorDesc.idleBgColor));
                GL.BindTexture(TextureTarget.Texture2D, 0);
                GLGeometryManager.DrawQuad();
                GL.Color4(NetInheritedColor(colorDesc.idleColor));
                GL.BindTexture(TextureTarget.Texture2D, textRenderer.textureHandle);
                GLGeometryManager.DrawQuad();
            }
        }
        public override void CleanUp()
        {
            base.CleanUp();
            textRenderer.CleanUp();
        }
    }
}
