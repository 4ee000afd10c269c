/*
 * Image button that flips a shared BoolVal on each click and then calls an optional change
 * callback. It draws a background quad, the tinted image and its children, choosing colors from
 * the value and from the hover or click state. The three constructors differ only in where the
 * texture and the size come from.
 */
using System.Drawing;
using OpenTK.Graphics;

namespace MindTexPro
{
	public class GLGuiCheckButton : GLGuiButton
	{
		/// <summary>
		/// Optional; when null, a click still toggles the value but nothing is notified.
		/// </summary>
		protected guiCheckButtonCallback onChanged;
		protected BoolVal boolVal = new BoolVal(false);

		public delegate void guiCheckButtonCallback(BoolVal boolVal);

		public GLGuiCheckButton(int imageHandle, ref BoolVal boolVal, Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, int clickMargins = 0, guiCheckButtonCallback onChanged = null, bool visible = true)
		{
			BaseSetup(placementPos, size, anchor, colorDesc, visible);
			this.imageHandle = imageHandle;
			this.onChanged = onChanged;

			onClickCallback = ItemClickedButtonCallback;
			// Keeps the caller's BoolVal object itself, so every holder of that object sees the
			// toggled value.
			this.boolVal = boolVal;
			this.clickMargins = clickMargins;
		}

		public GLGuiCheckButton(System.Drawing.Bitmap bitmap, ref BoolVal boolVal, Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, int clickMargins = 0, guiCheckButtonCallback onChanged = null, bool visible = true)
		{
			BaseSetup(placementPos, size, anchor, colorDesc, visible);
			// The bitmap is uploaded with nearest filtering, so the image is not smoothed when it
			// is scaled.
			this.imageHandle = GLTextureUtils.LoadGLTexture(bitmap, TextureMinFilter.Nearest, TextureMagFilter.Nearest);
			this.onChanged = onChanged;

			onClickCallback = ItemClickedButtonCallback;
			this.boolVal = boolVal;
			this.clickMargins = clickMargins;
		}

		public GLGuiCheckButton(System.Drawing.Bitmap bitmap, ref BoolVal boolVal, Point placementPos, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, int clickMargins = 0, guiCheckButtonCallback onChanged = null, bool visible = true)
		{
			// Takes its size from the bitmap, so the button matches the image's pixel dimensions.
			BaseSetup(placementPos, bitmap.Size, anchor, colorDesc, visible);
			this.imageHandle = GLTextureUtils.LoadGLTexture(bitmap, TextureMinFilter.Nearest, TextureMagFilter.Nearest);
			this.onChanged = onChanged;

			onClickCallback = ItemClickedButtonCallback;
			this.boolVal = boolVal;
			this.clickMargins = clickMargins;
		}

		private void ItemClickedButtonCallback()
		{
			// Toggles before notifying, so the callback receives the new value.
			boolVal.value = !boolVal.value; //toggle

			if (onChanged != null)
			{
				onChanged(boolVal);
			}
		}

		public override void Draw()
		{
			if (!visible) { return; }

			GL.MatrixMode(MatrixMode.Modelview);
			// Resets the modelview matrix so that the translation and scale apply only to this
			// button.
			GL.LoadIdentity();

			GL.Translate(DrawPos);
			GL.Scale(DrawScale);

			//draw checkbutton bg
			if (boolVal.value) //selected
			{
				// The checked state takes priority over clicking and hovering. Each branch draws
				// the background with texture 0 bound, which gives a flat fill, and then leaves
				// the foreground color set to tint the image quad below.
				GL.Color4(NetInheritedColor(colorDesc.selectedBgColor));
				GL.BindTexture(TextureTarget.Texture2D, 0);
				GLGeometryManager.DrawQuad();

				GL.Color4(NetInheritedColor(colorDesc.selectedColor));
			}
			else if (clicking) //clicking
			{
				GL.Color4(NetInheritedColor(colorDesc.clickBgColor));
				GL.BindTexture(TextureTarget.Texture2D, 0);
				GLGeometryManager.DrawQuad();

				GL.Color4(NetInheritedColor(colorDesc.clickColor));
			}
			else if (hovering) //hovering
			{
				GL.Color4(NetInheritedColor(colorDesc.hoverBgColor));
				GL.BindTexture(TextureTarget.Texture2D, 0);
				GLGeometryManager.DrawQuad();

				GL.Color4(NetInheritedColor(colorDesc.hoverColor));
			}
			else //idle
			{
				GL.Color4(NetInheritedColor(colorDesc.idleBgColor));
				GL.BindTexture(TextureTarget.Texture2D, 0);
				GLGeometryManager.DrawQuad();

				GL.Color4(NetInheritedColor(colorDesc.idleColor));
			}

			//draw image
			GL.BindTexture(TextureTarget.Texture2D, imageHandle);
			GLGeometryManager.DrawQuad();

			//draw children
			if (!boolVal.value && !clicking && !hovering)
			{
				// The children's colorDesc is overwritten on every draw: an idle button gives them
				// the single-select colors, while a checked, clicked or hovered button gives them
				// the image colors.
				for (int i = 0; i < children.Count; i++)
				{
					children[i].colorDesc = GLGuiColorDesc.DefaultSingleSelect;
					children[i].Draw();
				}
			}
			else
			{
				for (int i = 0; i < children.Count; i++)
				{
					children[i].colorDesc = GLGuiColorDesc.DefaultImage;
					children[i].Draw();
				}
			}
		}
	}
}
