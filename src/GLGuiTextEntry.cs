/*
 * A clickable GL button that shows a bound string or integer value in a child label and, when
 * clicked, opens a WinForms context menu holding one text box to edit it. Typing writes straight
 * into the shared StringVal or IntVal and sets a flag when the value really changes. Losing focus
 * trims the label to fit and calls the finished-changing callback only if that flag is set. Tab
 * closes the menu and starts editing on the linked next entry, so entries can be chained. Draw
 * re-reads the bound value on each call and refreshes the label when it no longer matches or fits.
 */
using System;
using System.Drawing;
using OpenTK.Graphics;

namespace MindTexPro
{
	public class GLGuiTextEntry : GLGuiButton
	{
		public GLGuiScrollPanel parentScrollPanel;
		/// <summary>
		/// Cleared at each editing start, set by TextChanged when a keystroke alters the bound
		/// value, and read on focus loss to decide whether onFinishedChanging runs.
		/// </summary>
		bool valueChangedFromDirectTyping;
		/// <summary>
		/// Entry that Tab moves editing to; when null, Tab only closes the menu.
		/// </summary>
		public GLGuiTextEntry nextTextEntryOnTab;

		/// <summary>
		/// Only one of these two is set, chosen by the constructor; intVal being null is the test
		/// used everywhere to pick string mode.
		/// </summary>
		protected StringVal stringVal;
		protected IntVal intVal;
		protected guiCallback onFinishedChanging;
		protected GLGuiLabel valueLabel;
		public int maxLength;

		public GLGuiTextEntry(Font labelFont, int maxLength, ref StringVal stringVal, Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, guiCallback onFinishedChanging = null, bool visible = true)
		{
			BaseSetup(placementPos, size, anchor, colorDesc, visible);
			onClickCallback = ItemClickedButtonCallback;

			this.stringVal = stringVal;
			this.onFinishedChanging = onFinishedChanging;
			this.maxLength = maxLength;
			
			// The label sits 3 pixels in from the left and is maxLength times the font height
			// wide, e.g. 10 characters at height 12 gives 120 pixels; it is attached as a child
			// only in OnAddedAsChild.
			valueLabel = new GLGuiLabel(labelFont, new Point(bounds.X + 3, bounds.Y), new Size(maxLength * labelFont.Height, size.Height), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.LightButton, true);
			valueLabel.SetString(stringVal.value, false);
		}
		
		public GLGuiTextEntry(Font labelFont, int maxLength, ref IntVal intVal, Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, guiCallback onFinishedChanging = null, bool visible = true)
		{
			BaseSetup(placementPos, size, anchor, colorDesc, visible);
			onClickCallback = ItemClickedButtonCallback;

			this.intVal = intVal;
			this.onFinishedChanging = onFinishedChanging;
			this.maxLength = maxLength;
			
			valueLabel = new GLGuiLabel(labelFont, new Point(bounds.X + 3, bounds.Y), new Size(maxLength * labelFont.Height, size.Height), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.LightButton, true);
			valueLabel.SetString(string.Format("{0}", intVal.value), false);
		}

		public override void OnAddedAsChild()
		{
			AddChild(valueLabel);
		}

		void StartDirectValueTyping()
		{
			if (parentScrollPanel != null)
			{
				// If either corner of the entry lies outside the scroll panel, add how far its
				// bottom overhangs (clamped at zero) to the panel offset and redraw before the
				// menu is placed.
				if (!parentScrollPanel.bounds.Contains(bounds.Location) || !parentScrollPanel.bounds.Contains(new Point(bounds.Right, bounds.Bottom)))
				{
					parentScrollPanel.childOffset.Y += Math.Max(0, bounds.Bottom - parentScrollPanel.bounds.Bottom);
					MindTexWindow.main.Render(false);
				}
			}
			
			// Filling the text box at the end fires TextChanged with the current value, which
			// writes an equal value, so the flag stays false until the user actually types a
			// change.
			valueChangedFromDirectTyping = false;
			
			var valueTypeContextMenu = new System.Windows.Forms.ContextMenuStrip();
			valueTypeContextMenu.ShowImageMargin = false;
			valueTypeContextMenu.ShowCheckMargin = false;
			valueTypeContextMenu.MaximumSize = new System.Drawing.Size(bounds.Width + 10, valueTypeContextMenu.MaximumSize.Height);
			valueTypeContextMenu.Padding = new System.Windows.Forms.Padding(0);
			valueTypeContextMenu.Margin = new System.Windows.Forms.Padding(0);
			valueTypeContextMenu.AutoClose = true;
			// Any mouse wheel over the menu closes it.
			valueTypeContextMenu.MouseWheel += delegate (object o, System.Windows.Forms.MouseEventArgs mea)
			{
				valueTypeContextMenu.Close();
			};

			var tstb = new System.Windows.Forms.ToolStripTextBox();
			tstb.AutoSize = false;
			tstb.AcceptsReturn = true;
			tstb.AcceptsTab = true;
			tstb.TextBox.Multiline = true;
			tstb.Width = bounds.Width;
			tstb.Height = bounds.Height;
			tstb.Font = valueLabel.font;
			tstb.MaxLength = maxLength;
			tstb.Alignment = System.Windows.Forms.ToolStripItemAlignment.Left;
			tstb.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// In int mode, text that does not parse (empty, a lone minus sign, out of range) is
			// ignored and the last valid value stays; in string mode every edit is stored,
			// including an empty one.
			tstb.TextChanged += delegate (object o, EventArgs ea)
			{
				if (intVal != null)
				{
					int newVal;
					if (int.TryParse(tstb.Text, out newVal))
					{
						var oldVal = intVal.value;
						intVal.value = newVal;
						if (intVal.value != oldVal)
						{
							valueChangedFromDirectTyping = true;
						}
					}
				}
				else
				{
					var oldVal = stringVal.value;
					stringVal.value = tstb.Text;
					if (stringVal.value != oldVal)
					{
						valueChangedFromDirectTyping = true;
					}
				}
			};
			tstb.Padding = new System.Windows.Forms.Padding(0);
			tstb.Margin = new System.Windows.Forms.Padding(0);
			// Suppressing the key press keeps Tab and Enter out of the multiline text box; Escape
			// only closes the menu and does not restore the earlier value, which was already
			// written while typing.
			tstb.KeyDown += delegate (object o, System.Windows.Forms.KeyEventArgs ea)
			{
				if (ea.KeyCode == System.Windows.Forms.Keys.Tab)
				{
					ea.SuppressKeyPress = true;
					ea.Handled = true;
					valueTypeContextMenu.Close();
					if (nextTextEntryOnTab != null)
					{
						nextTextEntryOnTab.StartDirectValueTyping();
					}
				}
				else if (ea.KeyCode == System.Windows.Forms.Keys.Enter || ea.KeyCode == System.Windows.Forms.Keys.Return || ea.KeyCode == System.Windows.Forms.Keys.Escape)
				{
					ea.SuppressKeyPress = true;
					ea.Handled = true;
					valueTypeContextMenu.Close();
				}
			};
			tstb.LostFocus += delegate (object o, EventArgs ea)
			{
				var newString = "";
				if (intVal != null)
				{
					newString = string.Format("{0}", intVal.value);
				}
				else
				{
					newString = stringVal.value;
				}
				// Drops characters from the end until the text measures no wider than the entry.
				while (valueLabel.MeasureString(newString).Width > bounds.Width)
				{
					newString = newString.Substring(0, newString.Length - 1);
				}
				valueLabel.SetString(newString, false);
				// Callback runs only if some keystroke in this editing session changed the value.
				if (valueChangedFromDirectTyping && onFinishedChanging != null)
				{
					onFinishedChanging();
				}
				MindTexWindow.main.Render(false);
			};
			valueTypeContextMenu.Items.Add(tstb);

			valueTypeContextMenu.ForeColor = System.Drawing.Color.FromArgb(255, 150, 150, 150);
			valueTypeContextMenu.BackColor = System.Drawing.Color.FromArgb(255, 25, 25, 25);

			// Under Mono a closed menu keeps the keyboard focus, so the view takes it back.
			valueTypeContextMenu.Closed += (object o, System.Windows.Forms.ToolStripDropDownClosedEventArgs ea) => parentGLControl.Focus();
			// Menu opens at the label position shifted 7 pixels up and left, converted to screen
			// coordinates.
			valueTypeContextMenu.Show(parentGLControl.PointToScreen(new System.Drawing.Point(valueLabel.bounds.Location.X - 7, valueLabel.bounds.Location.Y - 7)));

			// Text is filled after Show, then focused and fully selected, so the first keystroke
			// replaces the old value.
			tstb.Text = (intVal == null) ? stringVal.value : string.Format("{0}", intVal.value);
			tstb.Focus();
			tstb.SelectAll();
		}

		void ItemClickedButtonCallback()
		{
			StartDirectValueTyping();
		}

		public override void Draw()
		{
			if (!visible)
			{
				return;
			}

			var valueString = (intVal == null) ? stringVal.value : string.Format("{0}", intVal.value);
			// Rebuild the label when the value is too wide, or when the shown text is more than 16
			// pixels narrower than the entry so a trimmed value can show more; otherwise only when
			// the text differs.
			if (valueLabel.MeasureString(valueString).Width > bounds.Width || valueLabel.MeasureString(valueLabel.text).Width < bounds.Width - 16)
			{
				while (valueLabel.MeasureString(valueString).Width > bounds.Width)
				{
					valueString = valueString.Substring(0, valueString.Length - 1);
				}
				valueLabel.SetString(valueString, false);
			}
			else if (valueString != valueLabel.text)
			{
				valueLabel.SetString(valueString, false);
			}

			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadIdentity();
			GL.Translate(DrawPos);
			GL.Scale(DrawScale);

			// Background quad is drawn untextured in the state colour, then the foreground colour
			// for that state is left set for the image quad below.
			if (clicking)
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

			GL.BindTexture(TextureTarget.Texture2D, imageHandle);
			GLGeometryManager.DrawQuad();

			// Children, the label included, get their colours reassigned each frame: single-select
			// colours when idle, image colours while hovered or pressed.
			if (!(clicking == true || hovering == true))
			{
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
