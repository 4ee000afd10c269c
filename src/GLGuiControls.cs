/*
 * Provides GL-drawn GUI controls: a drop-down button that opens a WinForms menu of strings, an
 * image whose output channels are remapped through a flat material, a spinning progress indicator,
 * a horizontal slider bound to a clamped DoubleValue, and small value holders that let settings be
 * shared by reference. Each control is placed with BaseSetup and draws in Draw by loading an
 * identity modelview, translating by DrawPos, scaling by DrawScale and drawing a quad from
 * GLGeometryManager. Popup menus are opened at screen points from parentGLControl.PointToScreen
 * and hand focus back to that control when they close. Edits made through popups call
 * MindTexWindow.main.Render(false) so the view is redrawn.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics;
using Assimp;

using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;


namespace MindTexPro
{
    /// <summary>
    /// A button whose click opens a menu of the strings in items; choosing one stores its index in
    /// selectedItem, reports it through the callback and updates dropDownLabel when that is set.
    /// </summary>
    public class GLGuiDropDown : GLGuiButton
    {
        /// <summary>
        /// Receives the chosen index and its text; both refer to the same entry of items.
        /// </summary>
        public delegate void guiDropDownCallback(int itemIndex, string itemName);
        /// <summary>
        /// May stay null: the menu then uses a fallback font and no label text is updated, but
        /// ForceUpdateLabel needs it set.
        /// </summary>
        public GLGuiLabel dropDownLabel;
        public string[] items;
        /// <summary>
        /// Index into items; it is not range-checked here, and ForceUpdateLabel indexes with it
        /// directly.
        /// </summary>
        public int selectedItem;
        protected guiDropDownCallback onSelectionChanged;

        /// <summary>
        /// Uses an existing texture handle. The base button's click is routed to
        /// ItemClickedButtonCallback, so cb runs only when a menu entry is picked, not on the click
        /// itself.
        /// </summary>
        public GLGuiDropDown(int imageHandle, string[] items, int selectedItem, guiDropDownCallback cb, Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, int clickMargins = 0, bool visible = true)
        {
            BaseSetup(placementPos, size, anchor, colorDesc, visible);
            this.imageHandle = imageHandle;
            this.items = items;
            this.selectedItem = selectedItem;
            onSelectionChanged = cb;
            onClickCallback = ItemClickedButtonCallback;
            this.clickMargins = clickMargins;
        }
        public GLGuiDropDown(Bitmap bitmap, string[] items, int selectedItem, guiDropDownCallback cb, Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, int clickMargins = 0, bool visible = true)
        {
            BaseSetup(placementPos, size, anchor, colorDesc, visible);
            // Loads the bitmap as a new texture with nearest filtering, so the icon keeps hard
            // pixel edges when scaled.
            imageHandle = GLTextureUtils.LoadGLTexture(bitmap, TextureMinFilter.Nearest, TextureMagFilter.Nearest, false, false);
            this.items = items;
            this.selectedItem = selectedItem;
            onSelectionChanged = cb;
            onClickCallback = ItemClickedButtonCallback;
            this.clickMargins = clickMargins;
        }
        public GLGuiDropDown(Bitmap bitmap, string[] items, int selectedItem, guiDropDownCallback cb, Point placementPos, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, int clickMargins = 0, bool visible = true)
        {
            // Takes the control's size from the bitmap, so the button is laid out at the image's
            // pixel size.
            BaseSetup(placementPos, bitmap.Size, anchor, colorDesc, visible);
            imageHandle = GLTextureUtils.LoadGLTexture(bitmap, TextureMinFilter.Nearest, TextureMagFilter.Nearest, false, false);
            this.items = items;
            this.selectedItem = selectedItem;
            onSelectionChanged = cb;
            onClickCallback = ItemClickedButtonCallback;
            this.clickMargins = clickMargins;
        }

        /// <summary>
        /// Builds a new ContextMenuStrip on every click, with one ToolStripButton per item, all
        /// wired to dropDownContextMenuCb. The menu is capped to the control's width and opened
        /// just below its bottom-left corner.
        /// </summary>
        void ItemClickedButtonCallback()
        {
            var dropDownContextMenu = new ContextMenuStrip();
            dropDownContextMenu.Font = dropDownLabel != null ? dropDownLabel.font : new Font("Young", 11);
            dropDownContextMenu.ShowImageMargin = false;
            dropDownContextMenu.ShowCheckMargin = false;
            // Keeps the menu's current maximum height and caps only its width at the control's
            // width.
            dropDownContextMenu.MaximumSize = new Size(bounds.Width, dropDownContextMenu.MaximumSize.Height);
            // Scrolling the wheel closes the menu rather than scrolling its entries.
            dropDownContextMenu.MouseWheel += delegate (object o, MouseEventArgs mea) {
                dropDownContextMenu.Close();
            };
            for (int i = 0; i < items.Length; ++i)
            {
                var tsi = new ToolStripButton(items[i], null, dropDownContextMenuCb);
                // AutoSize is off so the Width set next stays in effect and every entry spans the
                // control's width.
                tsi.AutoSize = false;
                tsi.Width = bounds.Width;
                tsi.Alignment = ToolStripItemAlignment.Left;
                tsi.TextAlign = ContentAlignment.MiddleLeft;
                dropDownContextMenu.Items.Add(tsi);
            }

            dropDownContextMenu.ForeColor = Color.FromArgb(0xFF, 150, 150, 150);
            dropDownContextMenu.BackColor = Color.FromArgb(0xFF, 20, 20, 20);

            // Under Mono a closed menu keeps the keyboard focus, so the view takes it back.
            dropDownContextMenu.Closed += (object o, ToolStripDropDownClosedEventArgs ea) => parentGLControl.Focus();
            // bounds are relative to the GL control, so they are converted to screen coordinates
            // for the popup.
            dropDownContextMenu.Show(parentGLControl.PointToScreen(new Point(bounds.X, bounds.Bottom)));
            dropDownContextMenu.Focus();
        }

        /// <summary>
        /// Maps the clicked text back to an index by linear search. With duplicate strings the
        /// first match wins; if nothing matches, index 0 is kept. It then calls the callback,
        /// updates the label and redraws.
        /// </summary>
        private void dropDownContextMenuCb(object o, EventArgs ea)
        {
            string selectedKey = ((ToolStripButton)o).Text;
            selectedItem = 0;
            for (int i = 0; i < items.Length; ++i)
            {
                if (items[i] == selectedKey)
                {
                    selectedItem = i;
                    break;
                }
            }
            if (onSelectionChanged != null)
            {
                onSelectionChanged(selectedItem, selectedKey);
            }
            if (dropDownLabel != null)
            {
                dropDownLabel.SetString(selectedKey, false, true);
            }
            MindTexWindow.main.Render(false);
        }
        /// <summary>
        /// Throws if dropDownLabel is null or selectedItem lies outside items.
        /// </summary>
        public void ForceUpdateLabel()
        {
            dropDownLabel.SetString(items[selectedItem], false, true);
        }
        /// <summary>
        /// Draws a flat background quad in the state's background color, then the image quad tinted
        /// with the state's foreground color. Children are recolored on every draw, so any
        /// colorDesc set on them elsewhere is overwritten here.
        /// </summary>
        public override void Draw()
        {
            if (!visible)
            {
                return;
            }
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            GL.Translate(DrawPos);
            GL.Scale(DrawScale);
            if (clicking)
            {
                GL.Color4(NetInheritedColor(colorDesc.clickBgColor));
                // Unbinding the texture makes the background quad a flat color before the image is
                // drawn over it.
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

            // Idle children get DefaultSingleSelect; hovered or clicked ones get DefaultImage.
            if (!clicking && !hovering)
            {
                for (int i = 0; i < children.Count; ++i)
                {
                    children[i].colorDesc = GLGuiColorDesc.DefaultSingleSelect;
                    children[i].Draw();
                }
            }
            else
            {
                for (int i = 0; i < children.Count; ++i)
                {
                    children[i].colorDesc = GLGuiColorDesc.DefaultImage;
                    children[i].Draw();
                }
            }            
        }
    }

    /// <summary>
    /// Draws a texture through a flat material that picks which source channel feeds each output
    /// channel; with the default arguments R, G, B and A map to themselves.
    /// </summary>
    public class GLGuiMixedChannelImage : GLGuiControl
    {
        public int imageHandle;

        public TextureChannel rTexChannel;
        public TextureChannel gTexChannel;
        public TextureChannel bTexChannel;
        public TextureChannel aTexChannel;
        
        /// <summary>
        /// dontDeleteGlHandle defaults to true, so by default CleanUp leaves the texture alone and
        /// whoever created it must free it.
        /// </summary>
        public GLGuiMixedChannelImage(int imageHandle, Point placementPos, Size size, GLGuiAnchor anchor, TextureChannel r = TextureChannel.R, TextureChannel g = TextureChannel.G, TextureChannel b = TextureChannel.B, TextureChannel a = TextureChannel.A, bool dontDeleteGlHandle = true, bool visible = true)
        {
            BaseSetup(placementPos, size, anchor, GLGuiColorDesc.Transparent, visible);
            this.imageHandle = imageHandle;
            this.rTexChannel = r;
            this.gTexChannel = g;
            this.bTexChannel = b;
            this.aTexChannel = a;
            this.dontDeleteGlHandle = dontDeleteGlHandle;
        }

        public override void Draw()
        {
            // A zero handle means there is no texture, so nothing is drawn.
            if (!visible || imageHandle == 0)
                return;
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            GL.Translate(DrawPos);
            GL.Scale(DrawScale);
            
            // The channel material is set just for this quad and cleared right after, so later
            // draws are not remapped.
            GLMaterialManager.SetFlatMaterial(rTexChannel, gTexChannel, bTexChannel, aTexChannel);

            GL.BindTexture(TextureTarget.Texture2D, imageHandle);
            GLGeometryManager.DrawQuad();

            GLMaterialManager.ClearMaterial();
        }

        /// <summary>
        /// Deletes the texture only when this control was told it owns it and the handle is
        /// non-zero.
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();
            if (imageHandle != 0 && !dontDeleteGlHandle)
                GL.DeleteTexture(imageHandle);
        }

    }

    /// <summary>
    /// Shows a rotating spinner and a percentage label while a task runs, and echoes the status and
    /// percentage in the main window title. StartProcessing and StopProcessing add and remove a
    /// per-frame callback that turns the spinner.
    /// </summary>
    public class GLGuiProgressIndicator : GLGuiControl
    {
        /// <summary>
        /// Milliseconds between the last StartProcessing and the StopProcessing that followed it.
        /// </summary>
        public double lastTaskElapsedTime = 0;


        Stopwatch stopwatch = new Stopwatch();
        double progressVal = 0;
        bool isProcessing = false;
        GLGuiLabel progressLabel;
        int spinnerTexture = 0;

        /// <summary>
        /// Spinner angle in degrees; ActiveRenderDraw lowers it each frame and Draw applies it.
        /// </summary>
        double rotationVal = 0;

        public double GetProgress()
        {
            return progressVal;
        }
        /// <summary>
        /// Clamps progress to 0..1 and updates only when the clamped value changes or forceRedraw
        /// is set. For example, 0.456 becomes "46%" with F0, and the title becomes the base text +
        /// "  -  " + status + ".....46%". Needs progressLabel, which the constructor creates first.
        /// </summary>
        public void SetProgress(double progress, bool forceRedraw = false)
        {
            var newProgressVal = Math.Max(0.0, Math.Min(1.0, progress));
            if (progressVal != newProgressVal || forceRedraw)
            {
                progressVal = newProgressVal;
                string progressText = string.Format("{0:F0}%", progressVal * 100);
                progressLabel.SetString(progressText, new Point(0, 0), true);
                MindTexWindow.main.Text = MindTexWindow.main.GetWindowTextBase() + "  -  "
                    + MindTexWindow.main.workPanelGUI.statusLabel.text + "....." + progressText;
            }
        }
        public bool IsProcessing
        {
            get { return isProcessing; }
        }

        /// <summary>
        /// Restarts the stopwatch and registers ActiveRenderDraw only when not already processing,
        /// so a repeated call adds no second callback. progressVal is reset directly, leaving the
        /// label text as it was; SetProgress with forceRedraw true rewrites it even when the value
        /// is unchanged.
        /// </summary>
        public void StartProcessing()
        {
            MindTexWindow.main.Text = MindTexWindow.main.GetWindowTextBase() + " -  "
                + MindTexWindow.main.workPanelGUI.statusLabel.text + ".....0%";
            stopwatch.Restart();
            if (!isProcessing)
            {
                MindTexWindow.main.activeRender.activeRenderProcessList.Add(new ActiveRenderManager.activeRenderProcess(ActiveRenderDraw));
            }
            isProcessing = true;
            progressVal = 0;
        }
        public void StopProcessing()
        {
            MindTexWindow.main.SetDefaultWindowText();
            if (isProcessing)
            {
                // Removes the callback by passing a new instance built from the same method. This
                // relies on it comparing equal to the one added in StartProcessing.
                MindTexWindow.main.activeRender.activeRenderProcessList.Remove(new ActiveRenderManager.activeRenderProcess(ActiveRenderDraw));
            }
            isProcessing = false;
            progressVal = 0;

            // The stopwatch is stopped before it is read, so the elapsed time covers exactly the
            // Start-to-Stop span.
            stopwatch.Stop();
            lastTaskElapsedTime = stopwatch.ElapsedMilliseconds;
        }

        public GLGuiProgressIndicator(Bitmap spinnerBmp, Font progressFont, Point placementPos, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, bool visible = true)
        {
            // The size comes from the progressSpinner resource, not from spinnerBmp, so a
            // different spinner bitmap is still laid out at that size. The label gets the same
            // position and size.
            BaseSetup(placementPos, MindTexPro.Properties.Resources.progressSpinner.Size, anchor, colorDesc, visible);
            spinnerTexture = GLTextureUtils.LoadGLTexture(spinnerBmp, TextureMinFilter.Linear, TextureMagFilter.Linear, false, false);
            progressLabel = new GLGuiLabel(progressFont, placementPos, MindTexPro.Properties.Resources.progressSpinner.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, colorDesc, true);
            SetProgress(0, false);
        }
        /// <summary>
        /// The label joins the child list only when this control is attached, so it draws through
        /// the children loop in Draw.
        /// </summary>
        public override void OnAddedAsChild()
        {
            AddChild(progressLabel);
        }

        /// <summary>
        /// Draws nothing unless processing. The rotation is applied after translating to DrawPos,
        /// so the spinner turns about its own position, and it is drawn at 75% scale. The matrix is
        /// reset before the children draw so the label does not rotate.
        /// </summary>
        public override void Draw()
        {
            if (!visible || !isProcessing)
            {
                return;
            }
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            GL.Translate(DrawPos);
            GL.Rotate((float)rotationVal, Vector3.UnitZ);
            GL.Scale(DrawScale * 0.75f);
            GL.Color4(NetInheritedColor(colorDesc.idleColor));
            GL.BindTexture(TextureTarget.Texture2D, spinnerTexture);
            GLGeometryManager.DrawQuad();
            GL.LoadIdentity();            
            for (int i = 0; i < children.Count; ++i)
            {
                children[i].Draw();
            }
        }

        /// <summary>
        /// Per-frame callback: turns the spinner by 180 degrees per unit of dt (dt 0.5 lowers the
        /// angle by 90). It returns false while processing and true once isProcessing is cleared.
        /// </summary>
        bool ActiveRenderDraw(double dt)
        {            
            rotationVal -= 180.0 * dt;
            if (!isProcessing)            
                return true;            
            return false;
        }

        public override void CleanUp()
        {
            base.CleanUp();
        }

    }

    /// <summary>
    /// Holds a number that is clamped to [minVal, maxVal] on every read, can be rounded to an
    /// integer, and can copy each write into a linked DoubleValue; every setting can be restored to
    /// its constructor value.
    /// </summary>
    public class DoubleValue
    {
        public bool roundToInt;
        /// <summary>
        /// Raw stored value; it is not clamped on write, only when read.
        /// </summary>
        private double _value;

        /// <summary>
        /// Snapshot of the constructor arguments, used by ResetToInitialValue.
        /// </summary>
        public bool initialRoundToInt;
        public double initialValue;

        /// <summary>
        /// Bounds used on every read; the constructor defaults them to 0 and 1.
        /// </summary>
        public double minVal, maxVal;

        public DoubleValue linkedValue;
        public DoubleValue initialLinkedValue;

        public BoolVal roundToIntBv;
        public BoolVal initialRoundToIntBv;

        public BoolVal linkedValBv;
        public BoolVal initialLinkedValBv;

        public DoubleValue(double value, bool roundToInt = false, double min = 0, double max = 1, DoubleValue linkedValue = null, BoolVal roundBv = null, BoolVal linkedValBv = null)
        {
            // Assigned before the link fields are set, so the first value is never copied to
            // linkedValue at construction.
            this.value = this.initialValue = value;
            this.roundToInt = this.initialRoundToInt = roundToInt;
            this.minVal = min;
            this.maxVal = max;
            this.linkedValue = this.initialLinkedValue = linkedValue;
            this.roundToIntBv = this.initialRoundToIntBv = roundBv;
            this.linkedValBv = this.initialLinkedValBv = linkedValBv;
        }

        /// <summary>
        /// value is restored first, while the current link settings still apply, so the restored
        /// number may be copied into the linked value before the link fields themselves are
        /// restored.
        /// </summary>
        public void ResetToInitialValue()
        {
            value = initialValue;
            roundToInt = initialRoundToInt;
            linkedValue = initialLinkedValue;
            roundToIntBv = initialRoundToIntBv;
            linkedValBv = initialLinkedValBv;
        }

        /// <summary>
        /// Either roundToInt or a set roundToIntBv turns rounding on. Rounding uses Math.Round,
        /// which rounds halves to even: with bounds 0..10, a raw 12.7 reads 10, 3.5 reads 4 and 2.5
        /// reads 2.
        /// </summary>
        public double value
        {
            get
            {
                if (roundToInt || (roundToIntBv != null && roundToIntBv.value)) //Always overrides bounds
                {
                    // Here the clamped, rounded result is written back into _value, so rounding
                    // permanently discards the raw value; without rounding the raw value is kept
                    // and only the returned copy is clamped.
                    _value = Math.Round(Math.Max(minVal, Math.Min(maxVal, _value)));
                    return _value;
                }
                return Math.Max(minVal, Math.Min(maxVal, _value));
            }
            set
            {
                // Writes the raw value. When both link fields are set and linkedValBv is true, the
                // same raw number goes straight into the linked _value, bypassing its setter, so
                // the copy does not chain further. The linked object then clamps it with its own
                // bounds when read.
                _value = value;
                if (linkedValBv != null && linkedValue != null && linkedValBv.value)
                {
                    linkedValue._value = _value;
                }

            }
        }
    }

    public class GLGuiSlider : GLGuiControl
    {      
        /// <summary>
        /// Hides the base class's label member with the slider's own name label.
        /// </summary>
        public new GLGuiLabel label;
        /// <summary>
        /// When set, the track and handle are neither drawn nor hit-tested, but both labels still
        /// draw and respond to clicks.
        /// </summary>
        public bool hideSlider;
        public GLGuiLabel valueLabel;
        /// <summary>
        /// Tab in the typing box closes it and opens the same box on this slider.
        /// </summary>
        public GLGuiSlider nextSliderOnTab;
        Point clickStartPos;
        public guiCallback onChangeCallback;
        public guiCallback onLabelClickCallback;
        /// <summary>
        /// Shared value holder; the slider reads and writes through it, so other holders of the
        /// same DoubleValue see changes at once.
        /// </summary>
        public DoubleValue observedValue;

        /// <summary>
        /// Used only to scroll the slider into view before the typing box opens.
        /// </summary>
        public GLGuiScrollPanel parentScrollPanel;

        protected GLGuiSlider() { } //protected constructor for derived classes

        public GLGuiSlider(Font labelFont, string labelText, int labelWidth, DoubleValue observedValue, int numDecimalPlacesToShow, guiCallback onLabelClickedCallback, guiCallback onChangeCallback, Point placementPos, int width, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, bool visible = true)
        {
            // The track is width - 60 wide (a 10 px gap plus the 50 px value label) and 4 px tall.
            // The name label sits labelWidth + 10 to its left, the value label 10 to its right,
            // both 5 px above the track's top. For example, width 200 gives a 140 px track.
            BaseSetup(placementPos, new Size(width - 10 - 50, 4), anchor, colorDesc, visible);
            this.observedValue = observedValue;
            this.onChangeCallback = onChangeCallback;
            this.onLabelClickCallback = onLabelClickedCallback;

            label = new GLGuiLabel(labelFont, new Point(bounds.Left - labelWidth - 10, bounds.Y - 5), new Size(labelWidth, 20), GLGuiAnchor.Left | GLGuiAnchor.Top, onLabelClickedCallback == null ? GLGuiColorDesc.DefaultImage : GLGuiColorDesc.LightButton, true);
            label.SetString(labelText);

            // For example, 2 decimal places gives "{0:F2}".
            valueLabelFormatString = "{0:"+ string.Format("F{0}", numDecimalPlacesToShow) + "}";
            valueLabel = new GLGuiLabel(labelFont, new Point(bounds.Right + 10, bounds.Y - 5), new Size(50, 20), GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.LightButton, true);            
            valueLabel.SetString(string.Format(valueLabelFormatString, observedValue.value));


        }
        public GLGuiSlider(Font labelFont, string labelText, int labelWidth, DoubleValue observedValue, int numDecimalPlacesToShow, guiCallback onChangeCallback, Point placementPos, int width, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, bool visible = true)
        {
            BaseSetup(placementPos, new Size(width - 10 - 50, 4), anchor, colorDesc, visible);
            this.observedValue = observedValue;
            this.onChangeCallback = onChangeCallback;

            label = new GLGuiLabel(labelFont, new Point(bounds.Left - labelWidth - 10, bounds.Y - 5), new Size(labelWidth, 20), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true);
            // This overload has no label callback; both labels are marked hoverable.
            label.hoverable = true;
            label.SetString(labelText);

            valueLabelFormatString = "{0:"+ string.Format("F{0}", numDecimalPlacesToShow) + "}";
            valueLabel = new GLGuiLabel(labelFont, new Point(bounds.Right + 10, bounds.Y - 5), new Size(50, 20), GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.LightButton, true);
            valueLabel.hoverable = true;
            valueLabel.SetString(string.Format(valueLabelFormatString, observedValue.value));
        }

        public override void OnAddedAsChild()
        {
            // The name label's color is decided again here from whether a label callback exists,
            // overriding what the constructor chose.
            label.colorDesc = (onLabelClickCallback == null ? GLGuiColorDesc.DefaultImage : GLGuiColorDesc.LightButton);
            AddChild(label);            
            AddChild(valueLabel);            
        }

        /// <summary>
        /// Refreshes the value text when the value changed while the slider was hidden.
        /// </summary>
        protected override void OnMadeVisible()
        {
            var desiredValueLabelString = string.Format(valueLabelFormatString, observedValue.value);
            if (valueLabel != null && valueLabel.text != desiredValueLabelString)
                valueLabel.SetString(desiredValueLabelString);
        }

        Size sliderHandleSize = new Size(8, 16);
        /// <summary>
        /// Maps the value into the track. For example, bounds 0..10, value 2.5, track X 100 and
        /// width 140 give 0.25, so the handle's left edge is 100 + 35 - 4 = 131, and it is centered
        /// vertically on the track.
        /// </summary>
        Rectangle sliderHandleRect
        {
            get
            {
                var val = (observedValue.value - observedValue.minVal) / (observedValue.maxVal - observedValue.minVal);
                var b = bounds;
                return new Rectangle(b.X + (int)(b.Width * val) - sliderHandleSize.Width / 2, b.Y + b.Height / 2 - sliderHandleSize.Height / 2, sliderHandleSize.Width, sliderHandleSize.Height);
            }
        }

        string valueLabelFormatString = "{0:F1}";

        /// <summary>
        /// Set when typing changes the value; read and cleared when the text box loses focus.
        /// </summary>
        bool valueChangedFromDirectTyping = false;
        /// <summary>
        /// Opens a one-line text box over the value label. Parsable text is applied on every
        /// change, and the change callback runs once when the box loses focus.
        /// </summary>
        void StartDirectValueTyping()
        {
            //scroll into view if panel is present                        
            if (parentScrollPanel != null && !(parentScrollPanel.bounds.Contains(bounds.Location) &&
                parentScrollPanel.bounds.Contains(new Point(bounds.Right, bounds.Bottom + valueLabel.bounds.Height / 2))))
            {
                // Pushes the offset down only by how far the slider plus half the value label
                // overshoots the panel's bottom. With panel bottom 400, bounds.Bottom 410 and a 20
                // px label, offset.Y grows by 20; a slider above the panel's top gets a shift of
                // 0.
                var offset = parentScrollPanel.childOffset;
                offset.Y += Math.Max(0, (bounds.Bottom + valueLabel.bounds.Height / 2) - parentScrollPanel.bounds.Bottom);
                parentScrollPanel.childOffset = offset;
                MindTexWindow.main.Render(false);
            }            

            valueChangedFromDirectTyping = false;
            var valueTypeContextMenu = new ContextMenuStrip();
            valueTypeContextMenu.ShowImageMargin = false;
            valueTypeContextMenu.ShowCheckMargin = false;
            valueTypeContextMenu.MaximumSize = new Size(valueLabel.bounds.Width + 10, valueTypeContextMenu.MaximumSize.Height);
            valueTypeContextMenu.Padding = new Padding(0);
            valueTypeContextMenu.Margin = new Padding(0);
            valueTypeContextMenu.AutoClose = true;
            valueTypeContextMenu.TabStop = false;
            valueTypeContextMenu.MouseWheel += delegate (object o, MouseEventArgs mea) {
                valueTypeContextMenu.Close();
            };
            var tstb = new ToolStripTextBox();
            tstb.AutoSize = false;
            // Return is only accepted by a multiline box, hence Multiline. AcceptsTab keeps Tab in
            // the box, so the KeyDown handler below sees both keys.
            tstb.AcceptsReturn = true;
            tstb.AcceptsTab = true;
            tstb.TextBox.Multiline = true;
            tstb.Width = valueLabel.bounds.Width;
            tstb.Height = valueLabel.bounds.Height;
            tstb.Font = valueLabel.font;
            tstb.Alignment = ToolStripItemAlignment.Left;
            // The shown text is the label's formatted text, so the box opens with the rounded
            // figure.
            tstb.TextAlign = ContentAlignment.MiddleLeft;
            // The shown text is set before the TextChanged handler is attached, so opening the box
            // leaves the value as it is, even where the label rounds it.
            tstb.Text = valueLabel.text;
            // Each parsable edit is written through DoubleValue at once; unparsable text such as
            // an empty box or "-" is ignored, keeping the last value. The flag compares the values
            // read back, which are clamped and maybe rounded, so a typed number that clamps to the
            // old value does not set it.
            tstb.TextChanged += delegate (object o, EventArgs ea) {

                
                double val;
                if (double.TryParse(tstb.Text, out val))
                {
                    var oldVal = observedValue.value;
                    observedValue.value = val;
                    if (observedValue.value != oldVal)
                    {
                        valueChangedFromDirectTyping = true;
                    }
                    
                }
            };
            tstb.Padding = new Padding(0);
            tstb.Margin = new Padding(0);
            // Tab closes this box and opens the next slider's. Enter and Escape only close it;
            // Escape does not undo the value, which TextChanged has already stored.
            tstb.KeyDown += delegate (object o, KeyEventArgs ea) {
                if (ea.KeyCode == Keys.Tab)
                {
                    ea.SuppressKeyPress = true;
                    ea.Handled = true;
                    valueTypeContextMenu.Close();
                    if (nextSliderOnTab != null)
                        nextSliderOnTab.StartDirectValueTyping();
                    
                }
                else if (ea.KeyCode == Keys.Enter || ea.KeyCode == Keys.Return || ea.KeyCode == Keys.Escape)
                {
                    ea.SuppressKeyPress = true;
                    ea.Handled = true;
                    valueTypeContextMenu.Close();
                }
            };
            // Commits once per editing session: the label is reformatted, onChangeCallback runs
            // and the view is redrawn, but only if some edit changed the value.
            tstb.LostFocus += delegate(object o, EventArgs ea) {
                if (valueChangedFromDirectTyping)
                {
                    valueLabel.SetString(string.Format(valueLabelFormatString, observedValue.value));
                    if (onChangeCallback != null)
                        onChangeCallback();
                    MindTexWindow.main.Render(false);
                    valueChangedFromDirectTyping = false;
                }
            };
            valueTypeContextMenu.Items.Add(tstb);
            
            valueTypeContextMenu.ForeColor = Color.FromArgb(0xFF, 150, 150, 150);
            valueTypeContextMenu.BackColor = Color.FromArgb(0xFF, 25, 25, 25);

            valueTypeContextMenu.Closed += (object o, ToolStripDropDownClosedEventArgs ea) => parentGLControl.Focus();
            // The -7 offset lines the popup's text box up with the value label.
            valueTypeContextMenu.Show(parentGLControl.PointToScreen(new Point(valueLabel.bounds.Location.X - 7, valueLabel.bounds.Location.Y - 7)));
            // Focus and select-all let the first keystroke replace the whole value.
            tstb.Focus();
            tstb.SelectAll();

        }

        /// <summary>
        /// Does nothing if another control already took the click. Hit tests run in order: name
        /// label (runs its callback), value label (opens typing), then the track, whose hit area is
        /// widened vertically to the handle's height.
        /// </summary>
        public override void OnMouseDown(MouseEventArgs e, ref bool isInteracting)
        {
            if (isInteracting)
            {
                return;
            }
            base.OnMouseDown(e, ref isInteracting);
            if (e.Button == MouseButtons.Left && visible)
            {
                Rectangle thisBounds = bounds;
                // For a track at Y 100 with height 4, Y moves up by 8 + 2 to 90 and height grows
                // by 16 to 20, covering 90..110, which includes the handle's 94..110.
                thisBounds.Y -= sliderHandleSize.Height / 2 + thisBounds.Height / 2;
                thisBounds.Height += sliderHandleSize.Height;
                if (label.bounds.Contains(e.Location))
                {
                    if (onLabelClickCallback != null)
                        onLabelClickCallback();
                }
                else if (valueLabel.bounds.Contains(e.Location))
                {
                    StartDirectValueTyping();
                }
                else
                {
                    if (!hideSlider)
                    {
                        if (thisBounds.Contains(e.Location) || sliderHandleRect.Contains(e.Location))
                        {
                            clicking = isInteracting = true;
                            clickStartPos = e.Location;
                            // Maps x linearly to the value range and clamps it to 0..1. With track
                            // X 100, width 140 and bounds 0..10, a click at x 135 gives 0.25 and
                            // stores 2.5.
                            double val = (double)(e.Location.X - bounds.X) / bounds.Width;
                            val = Math.Min(1, Math.Max(0, val));
                            observedValue.value = (observedValue.minVal * (1.0 - val)) + (observedValue.maxVal * val);
                            valueLabel.SetString(string.Format(valueLabelFormatString, observedValue.value));
                        }
                    }
                }
            }
        }

        public void ForceUpdateSliderLabel()
        {
            valueLabel.SetString(string.Format(valueLabelFormatString, observedValue.value));
        }

        /// <summary>
        /// Ends a drag and runs onChangeCallback once, so listeners see the final value rather than
        /// every move.
        /// </summary>
        public override void OnMouseUp(MouseEventArgs e, ref bool stateChanged)
        {            
            base.OnMouseUp(e, ref stateChanged);
            if (e.Button == MouseButtons.Left)
            {
                if (clicking)
                {
                    if (onChangeCallback != null)
                        onChangeCallback();
                    clicking = false;
                    stateChanged = true;
                }
            }
        }

        /// <summary>
        /// If a drag is still active when this hook runs, onChangeCallback still fires, so that
        /// drag also reports its value.
        /// </summary>
        protected override void OnPreHoverClickCleared()
        {
            base.OnPreHoverClickCleared();
            if (clicking && onChangeCallback != null)
                onChangeCallback();
        }

        /// <summary>
        /// Updates hover over the widened track area and, while dragging, stores the value under
        /// the cursor. The position is not clamped here; DoubleValue clamps on read. For example, x
        /// 300 on a track from 100 and 140 wide stores about 14.3 raw, which reads as 10 for bounds
        /// 0..10.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs e, ref bool stateChanged, ref bool isHovering)
        {
            if (isHovering)
                return;
            base.OnMouseMove(e, ref stateChanged, ref isHovering);
            if (!visible)
                return;
            Rectangle thisBounds = bounds;
            thisBounds.Y -= sliderHandleSize.Height / 2 + thisBounds.Height / 2;
            thisBounds.Height += sliderHandleSize.Height;
            if (!hideSlider)
            {
                if (thisBounds.Contains(e.Location) || sliderHandleRect.Contains(e.Location))
                {
                    if(!hovering)
                        stateChanged = true;
                    isHovering = hovering = true;
                }
                else
                {
                    if (hovering && !clicking)
                    {
                        hovering = false;
                        stateChanged = true;
                    }
                }
            }
            else
            {
                if (hovering && !clicking)
                {
                    hovering = false;
                    stateChanged = true;
                }
            }
            if (clicking)
            {
                var val = (double)(e.Location.X - bounds.X) / bounds.Width;
                observedValue.value = (observedValue.minVal * (1.0 - val)) + (observedValue.maxVal * val);
                // Keeps the slider hovered and reports isHovering during a drag, even when the
                // cursor leaves the track, so no other control takes hover.
                clicking = isHovering = hovering = true;
                stateChanged = true;
            }
            double parsedLabelValue;
            // Rewrites the value text only when it parses as a number and differs from the current
            // value; the comparison is against the formatted text, so a value finer than the shown
            // decimals is always rewritten.
            if (valueLabel != null && double.TryParse(valueLabel.text, out parsedLabelValue) && observedValue.value != parsedLabelValue)
            {
                valueLabel.SetString(string.Format(valueLabelFormatString, observedValue.value));
            }
        }

        /// <summary>
        /// Ends hover and any drag without running onChangeCallback.
        /// </summary>
        public override void OnMouseLeave(ref bool stateChanged)
        {
            base.OnMouseLeave(ref stateChanged);
            if (hovering || clicking)
            {
                hovering = clicking = false;
                stateChanged = true;
            }
        }

        /// <summary>
        /// Draws the track in the hover or idle background color, then the handle in the click,
        /// hover or idle foreground color, and finally the two labels directly rather than through
        /// a children loop.
        /// </summary>
        public override void Draw()
        {         
            if (!visible)
                return;
            if (!hideSlider)
            {
                GL.MatrixMode(MatrixMode.Modelview);
                GL.LoadIdentity();
                GL.Translate(DrawPos);
                GL.Scale(DrawScale);
                if (clicking || hovering)
                {
                    GL.Color4(NetInheritedColor(colorDesc.hoverBgColor));
                }
                else
                {
                    GL.Color4(NetInheritedColor(colorDesc.idleBgColor));
                }
                GL.BindTexture(TextureTarget.Texture2D, 0);
                GLGeometryManager.DrawQuad();



                // The matrix is reset so the handle is placed from its own rectangle and is not
                // scaled by the track's DrawScale.
                GL.LoadIdentity();
                Rectangle sliderRect = sliderHandleRect;
                // Translates to the handle rectangle's center and scales by its size, the same way
                // the track is placed with DrawPos and DrawScale.
                Vector3 transVec = new Vector3(sliderRect.X + sliderRect.Width / 2, sliderRect.Y + sliderRect.Height / 2, 0);
                Vector3 scaleVec = new Vector3(sliderRect.Width, sliderRect.Height, 1);
                GL.Translate(transVec);
                GL.Scale(scaleVec);
                if (clicking)
                {
                    GL.Color4(NetInheritedColor(colorDesc.clickColor));
                    GLGeometryManager.DrawQuad();
                }
                else if(hovering)
                {
                    GL.Color4(NetInheritedColor(colorDesc.hoverColor));
                    GLGeometryManager.DrawQuad();
                }
                else
                {
                    GL.Color4(NetInheritedColor(colorDesc.idleColor));
                    GLGeometryManager.DrawQuad();
                }
            }            
            UpdateBoundsHierarchy();
            label.Draw();
            valueLabel.Draw();
        }

        public override void CleanUp()
        {
            base.CleanUp();
        }

    }

    //Most of the GUI value classes are wrappers to allow them to be passed by reference
    public class StringVal
    {
        /// <summary>
        /// value and initialValue start equal; ResetToInitialValue copies initialValue back into
        /// value.
        /// </summary>
        public string value;
        public string initialValue;
        public StringVal(string initialValue)
        {
            this.value = this.initialValue = initialValue;
        }
        public void ResetToInitialValue()
        {
            value = initialValue;
        }
    }


}
