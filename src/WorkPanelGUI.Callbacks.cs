/*
 * Drives the work panel's interactive callbacks: sliding the panel out of view and back, small
 * context menus that offer "from file" or "via paste" when the clipboard holds an image, and a
 * per-layer menu for renaming, reordering, masking, blending and deleting user layers. Images
 * reach the active project from three sources: file dialogs (Magick for base images,
 * System.Drawing for layers and skybox faces), the clipboard, or drag and drop. Nearly every
 * change follows one sequence: update the map slot or texture, regenerate the slot's composite
 * from the project base texture, rebuild the texture controls, set changedSinceLastSave, then
 * render. The slide animation shares workPanelOffsetLerp and workPanelLerpVelocity with a
 * render-loop step function, and the file dialogs share remembered filter indices.
 */
using OpenTK;
using System.Linq;
using System.Drawing;
using System;
using System.IO;
using System.Drawing.Imaging;
using ImageMagick;
using System.Windows.Forms;

namespace MindTexPro
{
    public partial class WorkPanelGUI
    {
        /// <summary>
        /// Toggles the work panel between shown (offset 0) and collapsed (offset 1). It does not
        /// move anything itself; it sets a velocity and registers inArrowLerpActiveRender, which
        /// moves the controls frame by frame. Both branches fade with the same value, 4, that is
        /// used as the speed, so the fades and the slide advance at comparable rates.
        /// </summary>
        void inArrowCallback()
        {
            // A nonzero velocity means a slide is still running, so a repeated click is ignored
            // instead of reversing or restarting it halfway.
            if (workPanelLerpVelocity != 0)
            {
                return;
            }
            // Offset values strictly between 0 and 1 occur only during a slide, and the guard
            // above already rejects those, so one of the two branches always runs here.
            if (workPanelOffsetLerp == 0)
            {
                workPanelBg.FadeOut(4);
                saveAsBtn.FadeOut(4);
                openBtn.FadeOut(4);
                saveBtn.FadeOut(4);
                newBtn.FadeOut(4);
                topDottedDivider.FadeOut(4);
                topDottedDivider2.FadeOut(4);
                browsePanel.FadeOut(4);
                replaceBaseImgBtn.FadeOut(4);
                // The width is taken from the panel's current bounds at the moment of collapsing,
                // so the slide distance matches whatever size the panel has been resized to.
                workPanel.originalSize.Width = workPanel.bounds.Width;
                // The end position is the start shifted left by one panel width; for example, a
                // start of 0 and a width of 300 give an end of -300. The expand branch does not
                // recompute this value and reuses it.
                workPanelLerpEnd = workPanelLerpStart - workPanel.originalSize.Width;
                // The percentage-based horizontal resize is switched off so the panel keeps a
                // fixed width while it moves off screen. The expand branch turns it back on.
                workPanel.anchor = workPanel.anchor & ~GLGuiAnchor.HResizePercent;
                inArrowBtn.flipXOnDraw = true;
                // A positive velocity drives the offset from 0 up to 1 (collapsed). The expand
                // branch below uses -4 to drive it back down to 0.
                workPanelLerpVelocity = 4;
                appInst.activeRender.activeRenderProcessList.Add(new ActiveRenderManager.activeRenderProcess(inArrowLerpActiveRender));
            }
            else if (workPanelOffsetLerp == 1)
            {
                workPanelBg.FadeIn(4);
                saveAsBtn.FadeIn(4);
                openBtn.FadeIn(4);
                saveBtn.FadeIn(4);
                newBtn.FadeIn(4);
                topDottedDivider.FadeIn(4);
                topDottedDivider2.FadeIn(4);
                browsePanel.FadeIn(4);
                replaceBaseImgBtn.FadeIn(4);
                // Restores the width saved earlier as workPanelOrigWidth, not the width captured
                // when collapsing, before the percentage anchor is restored.
                workPanel.originalSize.Width = workPanelOrigWidth;
                workPanel.anchor = workPanel.anchor | GLGuiAnchor.HResizePercent;
                inArrowBtn.flipXOnDraw = false;
                workPanelLerpVelocity = -4;
                appInst.activeRender.activeRenderProcessList.Add(new ActiveRenderManager.activeRenderProcess(inArrowLerpActiveRender));
            }
        }

        /// <summary>
        /// Makes sure the work panel is visible before switching it to the view tab. If the panel
        /// is collapsed, the expand slide is started, and the tab change happens right away without
        /// waiting for the slide to finish.
        /// </summary>
        void showLightSettingsCb()
        {
            if (workPanelOffsetLerp == 1)
            {
                inArrowCallback();
            }
            workPanelMenuSelection.selectedItem = viewSingleSelect;
            MindTexWindow.main.Render(false);
        }

        /// <summary>
        /// Does the same as showLightSettingsCb, expanding a collapsed panel and then selecting the
        /// view tab.
        /// </summary>
        void showTilingSettingsCb()
        {
            if (workPanelOffsetLerp == 1)
            {
                inArrowCallback();
            }
            workPanelMenuSelection.selectedItem = viewSingleSelect;
            MindTexWindow.main.Render(false);
        }

        /// <summary>
        /// Advances the panel slide by one step and returns true only on the step that reaches an
        /// end. A dt of zero or less leaves everything unchanged and returns false.
        /// </summary>
        bool inArrowLerpActiveRender(double dt)
        {
            if (dt > 0)
            {
                // The offset moves by dt times the velocity. For example, with a velocity of 4 and
                // a dt of 0.1 per call, the offset goes 0.4, then 0.8, then 1.2, which is clamped
                // to 1, so the slide takes three calls.
                workPanelOffsetLerp += dt * workPanelLerpVelocity;
                bool complete = false;
                // The clamp checks the direction as well as the value, so overshooting past either
                // end snaps to exactly 0 or 1 and marks the slide complete.
                if (workPanelOffsetLerp >= 1 && workPanelLerpVelocity > 0)
                {
                    workPanelOffsetLerp = 1;
                    complete = true;
                }
                else if (workPanelOffsetLerp <= 0 && workPanelLerpVelocity < 0)
                {
                    workPanelOffsetLerp = 0;
                    complete = true;
                }
                // Each position is a linear blend between its start and end values. For example, a
                // start of 0, an end of -300 and an offset of 0.4 give -120. The result is
                // truncated to an int.
                workPanel.placementPos.X = (int)(workPanelLerpStart * (1.0 - workPanelOffsetLerp) + workPanelLerpEnd * workPanelOffsetLerp);
                inArrowBtn.placementPos.X = (int)(inArrowLerpStart * (1.0 - workPanelOffsetLerp) + inArrowLerpEnd * workPanelOffsetLerp);

                // The workspace panel moves and resizes over the same offset, so it grows into the
                // space the work panel gives up.
                workspaceAnimPanel.placementPos.X = (int)(workspaceAnimPanelXStart * (1.0 - workPanelOffsetLerp) + workspaceAnimPanelXEnd * workPanelOffsetLerp);
                workspaceAnimPanel.originalSize.Width = (int)(workspaceAnimPanelWidthStart * (1.0 - workPanelOffsetLerp) + workspaceAnimPanelWidthEnd * workPanelOffsetLerp);

                if (complete)
                {
                    // Resetting the velocity to zero clears the busy guard in inArrowCallback so
                    // the next toggle is accepted.
                    workPanelLerpVelocity = 0;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces the project's base image. When the clipboard holds an image, the user chooses
        /// between file and paste through a menu; otherwise the file dialog opens directly. Both
        /// paths pass false for resetting all map settings.
        /// </summary>
        void replaceBaseImage()
        {
            if (anyImageClipboardData())
            {
                ContextMenuStrip replaceContextMenu = new ContextMenuStrip();
                // Scrolling the mouse wheel closes the menu instead of leaving it open over the
                // view.
                replaceContextMenu.MouseWheel += (object o, MouseEventArgs mea)=>{
                    replaceContextMenu.Close();
                };
                replaceContextMenu.Font = contextMenuLabelFont;
                replaceContextMenu.ShowImageMargin = true;
                // The labels are built from the project when the menu opens, but the click
                // handlers read MTProject.active again at the moment they are clicked.
                replaceContextMenu.Items.Add("Replace " + MTProject.active.projectBaseTypeStr + " Base Image via File", null, (object o, EventArgs ea) =>
                {
                    openNewProjFileCallback("Replace " + MTProject.active.projectBaseTypeStr + " Base Image", MTProject.active.projectBaseType, false);
                });
                // Items.Count - 1 refers to the item that was just added, so the icon and
                // background go onto that item.
                replaceContextMenu.Items[replaceContextMenu.Items.Count - 1].Image = MindTexPro.Properties.Resources.fileContextIco;
                replaceContextMenu.Items[replaceContextMenu.Items.Count - 1].BackgroundImage = MindTexPro.Properties.Resources.contextMenuBgFill;
                replaceContextMenu.Items.Add("Replace " + MTProject.active.projectBaseTypeStr + " Base Image via Paste", null, (object o, EventArgs ea) =>
                {
                    pasteNewProjCallback(MTProject.active.projectBaseType, false);
                });
                replaceContextMenu.Items[replaceContextMenu.Items.Count - 1].Image = MindTexPro.Properties.Resources.clipboardContextIco;
                replaceContextMenu.Items[replaceContextMenu.Items.Count - 1].BackgroundImage = MindTexPro.Properties.Resources.contextMenuBgFill;
                replaceContextMenu.ForeColor = System.Drawing.Color.FromArgb(255, 150, 150, 150);
                replaceContextMenu.BackColor = System.Drawing.Color.FromArgb(255, 18, 18, 18);
                // The menu is shifted left by a quarter of its width, so it opens straddling the
                // cursor.
                // Under Mono a closed menu keeps the keyboard focus, so the view takes it back.
                replaceContextMenu.Closed += (object o, ToolStripDropDownClosedEventArgs ea) => MindTexWindow.main.MainGLControl.Focus();
                replaceContextMenu.Show(System.Windows.Forms.Cursor.Position.X - replaceContextMenu.Size.Width / 4, System.Windows.Forms.Cursor.Position.Y);
                replaceContextMenu.Focus();
                return;
            }
            openNewProjFileCallback("Replace " + MTProject.active.projectBaseTypeStr + " Base Image", MTProject.active.projectBaseType, false);

        }
    
        /// <summary>
        /// Adds a user blend layer to the map slot currently selected in the drop-down, either from
        /// a file or from the clipboard, using the same menu pattern as replaceBaseImage.
        /// </summary>
        void addBlendLayer()
        {
            // The slot is resolved once, when the menu is built, and captured by both menu
            // actions. Changing the drop-down while the menu is open therefore does not change the
            // target.
            MTMapSlot targetSlot = MTProject.active.GetMapSlotByIndex(mapSlotDropDown.selectedItem);
            if (anyImageClipboardData())
            {
                ContextMenuStrip addBlendLayerContextMenu = new ContextMenuStrip();
                addBlendLayerContextMenu.MouseWheel += (object o, MouseEventArgs mea) => {
                    addBlendLayerContextMenu.Close();
                };
                addBlendLayerContextMenu.Font = contextMenuLabelFont;
                addBlendLayerContextMenu.ShowImageMargin = true;
                addBlendLayerContextMenu.Items.Add("Add " + targetSlot.mapSlotName + " Blend Layer from File", null, (object o, EventArgs ea) =>
                {
                    openNewBlendLayerFileCallback("Add " + targetSlot.mapSlotName + " Blend Layer", targetSlot);
                });
                addBlendLayerContextMenu.Items[addBlendLayerContextMenu.Items.Count - 1].Image = MindTexPro.Properties.Resources.fileContextIco;
                addBlendLayerContextMenu.Items[addBlendLayerContextMenu.Items.Count - 1].BackgroundImage = MindTexPro.Properties.Resources.contextMenuBgFill;
                addBlendLayerContextMenu.Items.Add("Add " + targetSlot.mapSlotName + " Blend Layer via Paste", null, (object o, EventArgs ea) =>
                {
                    pasteNewBlendLayerCallback(targetSlot);
                });
                addBlendLayerContextMenu.Items[addBlendLayerContextMenu.Items.Count - 1].Image = MindTexPro.Properties.Resources.clipboardContextIco;
                addBlendLayerContextMenu.Items[addBlendLayerContextMenu.Items.Count - 1].BackgroundImage = MindTexPro.Properties.Resources.contextMenuBgFill;
                addBlendLayerContextMenu.ForeColor = System.Drawing.Color.FromArgb(255, 150, 150, 150);
                addBlendLayerContextMenu.BackColor = System.Drawing.Color.FromArgb(255, 18, 18, 18);
                addBlendLayerContextMenu.Closed += (object o, ToolStripDropDownClosedEventArgs ea) => MindTexWindow.main.MainGLControl.Focus();
                // Width and Size.Width give the same value here, so this placement matches the
                // replace-image menu.
                addBlendLayerContextMenu.Show(System.Windows.Forms.Cursor.Position.X - addBlendLayerContextMenu.Width / 4, System.Windows.Forms.Cursor.Position.Y);
                addBlendLayerContextMenu.Focus();
                return;
            }
            openNewBlendLayerFileCallback("Add " + targetSlot.mapSlotName + " Blend Layer", targetSlot);
        }

        /// <summary>
        /// Sets one skybox face texture, either from a file or from the clipboard. faceNameStr is
        /// used only in labels and titles; faceToChange is the texture object that receives the new
        /// bitmap.
        /// </summary>
        void changeSkyboxFace(string faceNameStr, MTTexture faceToChange)
        {
            if (anyImageClipboardData())
            {
                ContextMenuStrip skyboxFaceContextMenu = new ContextMenuStrip();
                skyboxFaceContextMenu.MouseWheel += (object o, MouseEventArgs mea) => {
                    skyboxFaceContextMenu.Close();
                };
                skyboxFaceContextMenu.Font = contextMenuLabelFont;
                skyboxFaceContextMenu.ShowImageMargin = true;
                skyboxFaceContextMenu.Items.Add("Change Skybox " + faceNameStr + " Face from File", null, (object o, EventArgs ea) =>
                {
                    openNewSkyboxFaceFileCallback("Change Skybox " + faceNameStr + " Face", faceToChange);
                });
                skyboxFaceContextMenu.Items[skyboxFaceContextMenu.Items.Count - 1].Image = MindTexPro.Properties.Resources.fileContextIco;
                skyboxFaceContextMenu.Items[skyboxFaceContextMenu.Items.Count - 1].BackgroundImage = MindTexPro.Properties.Resources.contextMenuBgFill;
                skyboxFaceContextMenu.Items.Add("Change Skybox " + faceNameStr + " Face via Paste", null, (object o, EventArgs ea) =>
                {
                    pasteNewSkyboxFaceCallback(faceToChange);
                });
                skyboxFaceContextMenu.Items[skyboxFaceContextMenu.Items.Count - 1].Image = MindTexPro.Properties.Resources.clipboardContextIco;
                skyboxFaceContextMenu.Items[skyboxFaceContextMenu.Items.Count - 1].BackgroundImage = MindTexPro.Properties.Resources.contextMenuBgFill;
                skyboxFaceContextMenu.ForeColor = System.Drawing.Color.FromArgb(255, 150, 150, 150);
                skyboxFaceContextMenu.BackColor = System.Drawing.Color.FromArgb(255, 18, 18, 18);
                skyboxFaceContextMenu.Closed += (object o, ToolStripDropDownClosedEventArgs ea) => MindTexWindow.main.MainGLControl.Focus();
                skyboxFaceContextMenu.Show(System.Windows.Forms.Cursor.Position.X - skyboxFaceContextMenu.Width / 4, System.Windows.Forms.Cursor.Position.Y);
                skyboxFaceContextMenu.Focus();
                return;
            }
            openNewSkyboxFaceFileCallback("Change Skybox " + faceNameStr + " Face", faceToChange);
        }

        /// <summary>
        /// Opens an editing menu placed over a user layer's label. The first item is a text box for
        /// renaming the layer, followed by commands for layer order, alpha masking, blend type and
        /// deletion.
        /// </summary>
        void onUserLayerLabelClicked(MTMapSlot mapSlot, GLGuiLabel label, MTMapLayer layer)
        {
            ContextMenuStrip layerLabelContextMenu = new ContextMenuStrip();
            layerLabelContextMenu.ShowImageMargin = false;
            layerLabelContextMenu.ShowCheckMargin = false;
            // The menu is capped at 45 pixels wider than the label, so the text box fills nearly
            // all of its width.
            layerLabelContextMenu.MaximumSize = new System.Drawing.Size(label.bounds.Width + 45, layerLabelContextMenu.MaximumSize.Height);
            layerLabelContextMenu.Padding = new Padding(0);
            layerLabelContextMenu.Margin = new Padding(0);
            layerLabelContextMenu.AutoClose = true;
            layerLabelContextMenu.MouseWheel += (object o, MouseEventArgs mea) => {
                layerLabelContextMenu.Close();
            };
            ToolStripTextBox tstb = new ToolStripTextBox();
            tstb.AutoSize = false;
            tstb.AcceptsReturn = true;
            tstb.AcceptsTab = false;
            tstb.Width = label.bounds.Width ;
            tstb.Height = label.bounds.Height ;
            tstb.Font = label.font;
            tstb.Alignment = ToolStripItemAlignment.Left;
            tstb.TextAlign = ContentAlignment.MiddleLeft;
            tstb.Padding = new Padding(0);
            tstb.Margin = new Padding(0);
            // Enter, Return and Escape all close the menu. Because closing runs commitRename,
            // Escape also keeps the typed text rather than discarding it.
            tstb.KeyDown += (object o, KeyEventArgs ea) => {
                if (ea.KeyCode == Keys.Enter || ea.KeyCode == Keys.Return || ea.KeyCode == Keys.Escape)
                {
                    // The key press is suppressed and marked handled so the text box does not also
                    // act on the key.
                    ea.SuppressKeyPress = true;
                    ea.Handled = true;
                    layerLabelContextMenu.Close();
                }
            };
            // The rename is committed once, on focus loss or when the menu closes (under Mono the
            // text box keeps its focus then, and loses it only after a later menu item may have
            // rebuilt the controls without this label). The project is flagged as changed only
            // when the text actually differs from the layer name.
            bool renameCommitted = false;
            EventHandler commitRename = (object o, EventArgs ea) => {
                if (renameCommitted)
                    return;
                renameCommitted = true;
                if (tstb.Text != layer.name)
                {
                    layer.name = tstb.Text;
                    MTProject.active.changedSinceLastSave = true;
                }
                // The label is refreshed with the text box contents and the view is rendered even
                // when the name did not change.
                label.SetString(tstb.Text, false);
                MindTexWindow.main.Render(false);
            };
            tstb.LostFocus += commitRename;
            layerLabelContextMenu.Closed += (object o, ToolStripDropDownClosedEventArgs ea) => commitRename(o, ea);
            layerLabelContextMenu.Closed += (object o, ToolStripDropDownClosedEventArgs ea) => MindTexWindow.main.MainGLControl.Focus();
            layerLabelContextMenu.Items.Add(tstb);
            layerLabelContextMenu.Items.Add(new ToolStripSeparator());

            // Order commands appear only when the slot has at least two post layers. Each command
            // appears only when a move in that direction is possible. For example, with three
            // layers, index 0 offers only Increase, index 2 offers only Decrease, and index 1
            // offers both.
            if (mapSlot.postLayers.Count > 1)
            {
                int layerIndex = mapSlot.GetLayerIndex(layer);
                if (layerIndex > 0)
                {
                    layerLabelContextMenu.Items.Add(new ToolStripButton("Decrease Layer Order", null, (object o, EventArgs ea) => {
                        // After moving the layer, the composite is rebuilt and all texture
                        // controls are recreated, so this label and menu belong to controls that
                        // are then replaced.
                        mapSlot.MovePostBlendLayer(layer, -1);
                        mapSlot.GenerateCompositeTexture(MTProject.active.baseTexture);
                        createTextureControlsForProject();
                        MTProject.active.changedSinceLastSave = true;
                        MindTexWindow.main.Render(false);
                    }));
                    layerLabelContextMenu.Items[layerLabelContextMenu.Items.Count - 1].Font = contextMenuLabelFont;
                }
                if (layerIndex < mapSlot.postLayers.Count - 1)
                {
                    layerLabelContextMenu.Items.Add(new ToolStripButton("Increase Layer Order", null, (object o, EventArgs ea) => {
                        mapSlot.MovePostBlendLayer(layer, 1);
                        mapSlot.GenerateCompositeTexture(MTProject.active.baseTexture);
                        createTextureControlsForProject();
                        MTProject.active.changedSinceLastSave = true;
                        MindTexWindow.main.Render(false);
                    }));
                    layerLabelContextMenu.Items[layerLabelContextMenu.Items.Count - 1].Font = contextMenuLabelFont;
                }
                layerLabelContextMenu.Items.Add(new ToolStripSeparator());
            }
            // Each toggle's caption reflects the layer state when the menu opened; a click flips
            // that state.
            layerLabelContextMenu.Items.Add(new ToolStripButton(layer.useAlphaMasking.value ? "Don't Use Alpha Masking" : "Use Alpha Masking", null, (object o, EventArgs ea) => {
                layer.useAlphaMasking.value = !layer.useAlphaMasking.value;
                mapSlot.GenerateCompositeTexture(MTProject.active.baseTexture);
                createTextureControlsForProject();
                MTProject.active.changedSinceLastSave = true;
                MindTexWindow.main.Render(false);
            }));
            layerLabelContextMenu.Items[layerLabelContextMenu.Items.Count - 1].Font = contextMenuLabelFont;
            // The blend type alternates only between Multiply and Normal. Any value other than
            // Multiply becomes Multiply.
            layerLabelContextMenu.Items.Add(new ToolStripButton(layer.blendType == LayerBlendType.Multiply ? "Set Blend to Normal" : "Set Blend to Multiply", null, (object o, EventArgs ea) => {
                layer.blendType = layer.blendType == LayerBlendType.Multiply ? LayerBlendType.Normal : LayerBlendType.Multiply;
                mapSlot.GenerateCompositeTexture(MTProject.active.baseTexture);
                createTextureControlsForProject();
                MTProject.active.changedSinceLastSave = true;
                MindTexWindow.main.Render(false);
            }));
            layerLabelContextMenu.Items[layerLabelContextMenu.Items.Count - 1].Font = contextMenuLabelFont;
            layerLabelContextMenu.Items.Add(new ToolStripButton("Delete Layer", null, (object o, EventArgs ea) => {
                // The confirmation defaults to No (Button2), so pressing Enter on the dialog does
                // not delete the layer.
                if (System.Windows.Forms.MessageBox.Show("Delete user layer \"" + layer.name + "\" from " + mapSlot.mapSlotName + "?", "Delete " + mapSlot.mapSlotName + " User Layer", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    mapSlot.DeletePostBlendLayer(layer);
                    mapSlot.GenerateCompositeTexture(MTProject.active.baseTexture);
                    createTextureControlsForProject();
                    MTProject.active.changedSinceLastSave = true;
                    MindTexWindow.main.Render(false);
                }
            }));
            layerLabelContextMenu.Items[layerLabelContextMenu.Items.Count - 1].Font = contextMenuLabelFont;

            layerLabelContextMenu.ForeColor = System.Drawing.Color.FromArgb(255, 150, 150, 150);
            layerLabelContextMenu.BackColor = System.Drawing.Color.FromArgb(255, 25, 25, 25);
            // The menu is positioned 7 pixels up and left of the label's top-left corner,
            // converted from window coordinates to screen coordinates.
            layerLabelContextMenu.Show(MindTexWindow.main.PointToScreen(new System.Drawing.Point(label.bounds.Location.X - 7, label.bounds.Location.Y - 7)));

            // The text is filled in and selected after Show, so the current name is highlighted
            // and typing replaces it.
            tstb.Text = label.text;
            tstb.SelectAll();
        }

        /// <summary>
        /// Responds to a new map slot selection. Only the panel at itemIndex is made visible, and
        /// null entries in either array are skipped.
        /// </summary>
        void onMapSlotsDropDownChanged(int itemIndex, string itemStr)
        {
            for (int a = 0; a < mapSlotPanels.Length; a++)
            {
                if (mapSlotPanels[a] != null)
                {
                    mapSlotPanels[a].visible = a == itemIndex;
                }
            }
            for (int a = 0; a < activeMapSliders.Count; a++)
            {
                if (activeMapSliders[a] != null)
                {
                    // Slider labels are refreshed because the sliders now show values from the
                    // newly selected slot.
                    activeMapSliders[a].ForceUpdateSliderLabel();
                }
            }
            // Resets the browse panel's scroll offset to the top for the new slot.
            browsePanel.childOffset = new System.Drawing.Point(0, 0);
            updateMapThumbnail();
            UpdateInfoLabel();
        }

        /// <summary>
        /// Resets the selected slot's layer values to their defaults after confirmation (the
        /// default answer is No), then refreshes the sliders, the composite texture and the
        /// thumbnail.
        /// </summary>
        void resetActiveMapParams()
        {
            if (System.Windows.Forms.MessageBox.Show("Reset blend values?", "Reset Blend Values", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                MTMapSlot targetSlot = MTProject.active.GetMapSlotByIndex(mapSlotDropDown.selectedItem);
                targetSlot.ResetLayerValuesToDefault();
                for (int a = 0; a < activeMapSliders.Count; a++)
                {
                    if (activeMapSliders[a] != null)
                    {
                        activeMapSliders[a].ForceUpdateSliderLabel();
                    }
                }
                targetSlot.GenerateCompositeTexture(MTProject.active.baseTexture);
                updateMapThumbnail();
                MTProject.active.changedSinceLastSave = true;
            }
        }

        /// <summary>
        /// Points both the 2D workspace view and the thumbnail at the selected slot's composite
        /// texture. A null slot clears the thumbnail with image handle 0 and also sets the
        /// workspace slot to null.
        /// </summary>
        void updateMapThumbnail()
        {
            MTMapSlot displayMapSlot = MTProject.active.GetMapSlotByIndex(mapSlotDropDown.selectedItem);
            MindTexWindow.main.workspace.mapSlotToShow2dView = displayMapSlot;
            if (displayMapSlot == null)
            {
                mapThumbnail.imageHandle = 0;
                return;
            }
            mapThumbnail.imageHandle = displayMapSlot.compositeTexture.glHandle;
            // The RGB channels come from the slot's display settings. Alpha is always Blank, so
            // the thumbnail is drawn without transparency.
            mapThumbnail.rTexChannel = displayMapSlot.displayChannelR;
            mapThumbnail.gTexChannel = displayMapSlot.displayChannelG;
            mapThumbnail.bTexChannel = displayMapSlot.displayChannelB;
            mapThumbnail.aTexChannel = TextureChannel.Blank;
        }

        /// <summary>
        /// Starts a new project base from an image file of the given map type. result starts as No,
        /// so an unchanged project goes straight to the dialog, while Cancel at the save prompt
        /// stops before any dialog opens.
        /// </summary>
        void openNewProjFileCallback(string titleText, MapType mapType, bool resetAllMapSettings)
        {
            DialogResult result = DialogResult.No;
            if (MTProject.active.changedSinceLastSave)
            {
                result = System.Windows.Forms.MessageBox.Show("Save Changes to '" + MTProject.active.projectTitle + "'?", "Save Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                {
                    // After saving, Yes is treated as No so that loading continues, or as Cancel
                    // when the save was not done.
                    saveProject();
                    result = MTProject.active.changedSinceLastSave ? DialogResult.Cancel : DialogResult.No;
                }
            }
            if (result == DialogResult.No)
            {
                OpenFileDialog openImageDialog = new OpenFileDialog();
                openImageDialog.Title = titleText;
                openImageDialog.Filter = supportedImageFormatsFilter;
                // The dialog opens on the filter used last. The remembered index is updated only
                // when the user confirms a file.
                openImageDialog.FilterIndex = lastMapImageFormatFilterIndex;
                DialogResult dr = openImageDialog.ShowDialog();
                if (dr == DialogResult.OK)
                {
                    lastMapImageFormatFilterIndex = openImageDialog.FilterIndex;
                    // The extension is the text after the last '.' in the full path, lowercased
                    // and prefixed with '.' before it is looked up. For example, rock.PNG gives
                    // ".png".
                    string[] lastSplits = openImageDialog.FileName.Split(new char[] { '.' });
                    string suffix = lastSplits[lastSplits.Length - 1];
                    if (!supportedImageFormatsArray.Contains(("." + suffix).ToLower()))
                    {
                        MessageBox.Show("Failed to load '" + openImageDialog.SafeFileName + "' - Unsupported file format!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }
                    // A map type other than Diffuse, Height or Normal passes the extension check
                    // but loads nothing.
                    if (mapType == MapType.Diffuse)
                    {
                        try
                        {
                            // The file is decoded with Magick and then converted to a Bitmap, and the
                            // Magick image is disposed. Only MagickException is caught and reported.
                            System.Drawing.Bitmap tempBmp;
                            using (MagickImage img = new MagickImage(openImageDialog.FileName)) tempBmp = img.ToBitmap();
                            // The project title is the file name up to its last '.'; for example,
                            // rock.tga gives "rock".
                            loadDiffuseBmp(resetAllMapSettings, openImageDialog.SafeFileName.Substring(0, openImageDialog.SafeFileName.LastIndexOf(".")), tempBmp);
                        }
                        catch (MagickException)
                        {
                            MessageBox.Show("Failed to load diffuse image '" + openImageDialog.SafeFileName + "'!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    else if (mapType == MapType.Height)
                    {
                        try
                        {
                            System.Drawing.Bitmap tempBmp;
                            using (MagickImage img = new MagickImage(openImageDialog.FileName)) tempBmp = img.ToBitmap();
                            loadHeightBmp(resetAllMapSettings, openImageDialog.SafeFileName.Substring(0, openImageDialog.SafeFileName.LastIndexOf(".")), tempBmp);
                        }
                        catch (MagickException)
                        {
                            MessageBox.Show("Failed to load height image '" + openImageDialog.SafeFileName + "'!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    else if (mapType == MapType.Normal)
                    {
                        try
                        {
                            System.Drawing.Bitmap tempBmp;
                            using (MagickImage img = new MagickImage(openImageDialog.FileName)) tempBmp = img.ToBitmap();
                            loadNormalBmp(resetAllMapSettings, openImageDialog.SafeFileName.Substring(0, openImageDialog.SafeFileName.LastIndexOf(".")), tempBmp);
                        }
                        catch (MagickException)
                        {
                            MessageBox.Show("Failed to load normal image '" + openImageDialog.SafeFileName + "'!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one user layer from a file to targetSlot. Unlike the base-image path, there is no
        /// save prompt, because the existing project is only extended.
        /// </summary>
        void openNewBlendLayerFileCallback(string titleText, MTMapSlot targetSlot)
        {
            OpenFileDialog openImageDialog = new OpenFileDialog();
            openImageDialog.Title = titleText;
            openImageDialog.Filter = supportedImageFormatsFilter;
            openImageDialog.FilterIndex = lastMapImageFormatFilterIndex;
            DialogResult dr = openImageDialog.ShowDialog();
            if (dr == DialogResult.OK)
            {
                string[] lastSplits = openImageDialog.FileName.Split(new char[] { '.' });
                string suffix = lastSplits[lastSplits.Length - 1];
                if (!supportedImageFormatsArray.Contains(("." + suffix).ToLower()))
                {
                    MessageBox.Show("Failed to load '" + openImageDialog.SafeFileName + "' - Unsupported file format!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                string layerTitle = openImageDialog.SafeFileName.Substring(0, openImageDialog.SafeFileName.LastIndexOf("."));

                // Blend layers load through System.Drawing rather than Magick. They are added at
                // opacity 1 with Normal blending before the composite is rebuilt. A file that
                // System.Drawing cannot decode is reported and adds nothing.
                System.Drawing.Bitmap layerBmp;
                try
                {
                    layerBmp = new System.Drawing.Bitmap(openImageDialog.FileName);
                }
                catch (ArgumentException)
                {
                    MessageBox.Show("Failed to load '" + openImageDialog.SafeFileName + "'!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                targetSlot.AddPostBlendLayer(layerTitle, new MTTexture(layerBmp, true, true), 1, LayerBlendType.Normal);
                targetSlot.GenerateCompositeTexture(MTProject.active.baseTexture);
                createTextureControlsForProject();
                MTProject.active.changedSinceLastSave = true;
                MindTexWindow.main.Render(true);
                // The filter index is remembered only after a layer has been added successfully;
                // the base-image path stores it before loading.
                lastMapImageFormatFilterIndex = openImageDialog.FilterIndex;
            }
        }

        /// <summary>
        /// Loads an image file into one skybox face and rebuilds the environment map from the
        /// faces.
        /// </summary>
        void openNewSkyboxFaceFileCallback(string titleText, MTTexture targetSkyboxFace)
        {
            OpenFileDialog openImageDialog = new OpenFileDialog();
            openImageDialog.Title = titleText;
            openImageDialog.Filter = supportedImageFormatsFilter;
            openImageDialog.FilterIndex = lastSkyboxImageFormatFilterIndex;
            DialogResult dr = openImageDialog.ShowDialog();
            if (dr == DialogResult.OK)
            {
                // Skybox faces skip the extension check and keep their own remembered filter
                // index. Image.FromFile reports a file it cannot decode as OutOfMemoryException.
                try
                {
                    // The decoded image is copied into a new Bitmap before it is assigned to the
                    // face.
                    targetSkyboxFace.bitmap = new System.Drawing.Bitmap(System.Drawing.Image.FromFile(openImageDialog.FileName));
                }
                catch (OutOfMemoryException)
                {
                    MessageBox.Show("Failed to load '" + openImageDialog.SafeFileName + "'!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                MTProject.active.CreateEnvironmentMap(false, true);
                updateSkyboxThumbs();
                MTProject.active.changedSinceLastSave = true;
                lastSkyboxImageFormatFilterIndex = openImageDialog.FilterIndex;
                // Marks the environment map as user-supplied after any face has been replaced.
                MTProject.active.hasCustomEnvMap = true;
            }
        }

        /// <summary>
        /// Clipboard version of openNewProjFileCallback. It uses the same save prompt and
        /// Yes-to-No/Cancel mapping, then loads a copy of the clipboard image under the title
        /// "UntitledClipboard".
        /// </summary>
        void pasteNewProjCallback(MapType sourceType, bool resetAllMapSettings)
        {
            DialogResult result = DialogResult.No;
            if (MTProject.active.changedSinceLastSave)
            {
                result = System.Windows.Forms.MessageBox.Show("Save Changes to '" + MTProject.active.projectTitle + "'?", "Save Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                {
                    saveProject();
                    result = MTProject.active.changedSinceLastSave ? DialogResult.Cancel : DialogResult.No;
                }
            }
            if (result == DialogResult.No)
            {
                // A clipboard without an image yields null, and then nothing is loaded; no message
                // is shown.
                Image img = Clipboard.GetImage();
                if (img != null)
                {
                    if (sourceType == MapType.Diffuse)
                    {
                        loadDiffuseBmp(resetAllMapSettings, "UntitledClipboard", new System.Drawing.Bitmap(img));
                    }
                    else if(sourceType == MapType.Height)
                    {
                        loadHeightBmp(resetAllMapSettings, "UntitledClipboard", new System.Drawing.Bitmap(img));
                    }
                    else if (sourceType == MapType.Normal)
                    {
                        loadNormalBmp(resetAllMapSettings, "UntitledClipboard", new System.Drawing.Bitmap(img));
                    }
                }
            }
        }

        /// <summary>
        /// Adds the clipboard image as a new user layer in targetSlot, with full opacity and Normal
        /// blending. Nothing happens if the clipboard holds no image.
        /// </summary>
        void pasteNewBlendLayerCallback(MTMapSlot targetSlot)
        {
            Image img = Clipboard.GetImage();
            if (img != null)
            {
                // The name uses the layer count before the add, so a slot that already has two
                // post layers gets "PastedLayer2".
                string layerTitle = string.Format("PastedLayer{0}", targetSlot.postLayers.Count);

                targetSlot.AddPostBlendLayer(layerTitle, new MTTexture(new System.Drawing.Bitmap(img), true, true), 1, LayerBlendType.Normal);
                targetSlot.GenerateCompositeTexture(MTProject.active.baseTexture);
                createTextureControlsForProject();
                MTProject.active.changedSinceLastSave = true;
                MindTexWindow.main.Render(true);
            }
        }

        /// <summary>
        /// Adds a bitmap supplied by a drag-and-drop caller as a user layer, under the caller's
        /// title. A null bitmap is ignored.
        /// </summary>
        void dragDropNewBlendLayerCallback(string imageTitle, System.Drawing.Bitmap bmp, MTMapSlot targetSlot)
        {
            if (bmp != null)
            {
                targetSlot.AddPostBlendLayer(imageTitle, new MTTexture(bmp, true, true), 1, LayerBlendType.Normal);
                targetSlot.GenerateCompositeTexture(MTProject.active.baseTexture);
                createTextureControlsForProject();
                MTProject.active.changedSinceLastSave = true;
                MindTexWindow.main.Render(true);
            }
        }

        /// <summary>
        /// Clipboard version of openNewSkyboxFaceFileCallback. Here the project is marked changed
        /// before the environment map is rebuilt, and the filter index is not touched.
        /// </summary>
        void pasteNewSkyboxFaceCallback(MTTexture targetSkyboxFace)
        {
            Image img = Clipboard.GetImage();
            if (img != null)
            {
                targetSkyboxFace.bitmap = new System.Drawing.Bitmap(img);
                MTProject.active.changedSinceLastSave = true;
                MTProject.active.CreateEnvironmentMap(false, true);
                updateSkyboxThumbs();
                MTProject.active.hasCustomEnvMap = true;
            }
        }

        /// <summary>
        /// Finishes loading a diffuse base image and brings the panel into a consistent state.
        /// Texture controls are rebuilt only when createControls is true.
        /// </summary>
        void loadDiffuseBmp(bool resetAllSettings, string imgTitle, System.Drawing.Bitmap bmp, bool createControls = true)
        {
            MTProject.active.LoadDiffuseBaseImage(imgTitle, bmp, resetAllSettings);
            if (createControls)
            {
                createTextureControlsForProject();
            }
            UpdateInfoLabel();
            updateSkyboxThumbs();
            // Selects drop-down entry 1 and calls the change handler directly, so slot panels,
            // sliders, the thumbnail and the info label all follow the new selection.
            mapSlotDropDown.selectedItem = 1;
            mapSlotDropDown.ForceUpdateLabel();
            onMapSlotsDropDownChanged(mapSlotDropDown.selectedItem, mapSlotDropDown.items[mapSlotDropDown.selectedItem]);
            workPanelMenuSelection.selectedItem = mapsSingleSelect;
            // Updates the replace button's label to match a diffuse base before the view is
            // redrawn.
            replaceBaseImageBtnLabel.SetString("Replace Diffuse Base Image", true);
            UpdateMeshInfoLabel();
            MindTexWindow.main.Render(true);
        }
    }
}
