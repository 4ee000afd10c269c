/*
 * Runs the project lifecycle of the work panel: starting a new project, saving, opening and
 * loading project files, and rebuilding every map slot's texture controls after a load. New and
 * Open first offer to save unsaved changes. They go on only when the answer ends up as No, so a
 * save that leaves changedSinceLastSave set stops them. loadProject passes the file to
 * MTProject.active. On success it rebuilds the controls through createTextureControlsForProject
 * and selects slot 1; on failure it falls back to createEmptyProj. The rebuild destroys the header
 * panel, every slot panel and activeMapSliders, then creates them again and restores the scroll
 * position.
 */
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Input;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MindTexPro
{
	public partial class WorkPanelGUI
	{
		public void OnWindowFocus()
		{
			// The start screen's paste buttons depend on clipboard contents, so they are refreshed
			// whenever the window regains focus while that screen is showing.
			if (openBaseImagePanel.visible)
			{
				updateNewProjectScreen();
			}
			MindTexWindow.main.Render(true);
		}

		/// <summary>
		/// Rebuilds the composite texture of a single slot; the loop below rebuilds slots 0 to
		/// NumMapSlots - 1.
		/// </summary>
		private void updateMapSlotComposite(int slotIndex)
		{
			MTProject.active.UpdateCompositeTexture(slotIndex);
		}
		private void updateAllMapSlotComposites()
		{
			for (int s = 0; s<MTProject.NumMapSlots; ++s)
				MTProject.active.UpdateCompositeTexture(s);
		}

		private void startNewProject()
		{
			// Without a valid license or trial, the command returns silently, with no prompt and
			// no change.
			if (!MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial)
				return;

			// dgRes starts as No, so with the start screen already showing or no unsaved changes,
			// no prompt appears and the reset runs at once. Cancel, or closing the box, leaves
			// dgRes as Cancel, which skips everything below.
			DialogResult dgRes = DialogResult.No;
			if (!openBaseImagePanel.visible && MTProject.active.changedSinceLastSave)
			{
				dgRes = MessageBox.Show("Save Changes to '" + MTProject.active.projectTitle + "'?", "Save Changes",
										MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
			}

			if (dgRes == DialogResult.Yes)
			{
				//	save file
				saveProject();
				// A save that was not done (its file dialog cancelled) leaves the changes unsaved
				// and is treated as Cancel; otherwise as No, so the reset below still runs.
				dgRes = MTProject.active.changedSinceLastSave ? DialogResult.Cancel : DialogResult.No;
			}

			if(dgRes == DialogResult.No)
			{
				// CleanUp runs before ResetAllToDefaults, so the project is put back to defaults
				// only after the current one has been cleaned up.
				MTProject.active.CleanUp(true);
				MTProject.active.ResetAllToDefaults();

				// Returns the UI to the start screen and hides the export and skybox panels, which
				// would otherwise show over it.
				openBaseImagePanel.visible = true;
				mapExportSettingsPanel.visible = showEditSkyboxPanel = false;

				// Every slot panel loses its controls, and activeMapSliders is emptied because all
				// the sliders it held were children of those panels.
				for (int i = 0; i<mapSlotPanels.Length; ++i)
					mapSlotPanels[i].DestroyAndClearChildren();
				
				activeMapSliders.Clear();

				updateNewProjectScreen();
				MindTexWindow.main.Render(false);
			}
		}

		private void saveProjectAs()
		{
			// An empty project returns at once, without showing a dialog.
			if (MTProject.active.isEmpty)
				return;

			SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
			sfd.Title = "Save MindTex 2 Project";
			sfd.OverwritePrompt = true;
			sfd.Filter = MindTexInfo.projectFileFilter;
			sfd.FilterIndex = 1;

			DialogResult res = sfd.ShowDialog();

			// Only on OK is the file written; cancelling writes nothing, so changedSinceLastSave
			// keeps its value, and the callers in New and Open read that as Cancel.
			if (res.HasFlag(DialogResult.OK))
			{
				MTProject.active.SaveProjectToFile(sfd.FileName);
				MindTexWindow.main.Render(false);
			}
		}

		public void saveProject()
		{
			if (MTProject.active.isEmpty)
				return;
			// A project with no stored save path has never been saved, so the user is sent to Save
			// As to choose a file.
			if (MTProject.active.lastSavePath == "")
			{
				saveProjectAs();
				return;
			}

			MTProject.active.SaveProjectToFile(MTProject.active.lastSavePath);
			MindTexWindow.main.Render(false);
		}

		private void openProject()
		{
			if (!MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial)
				return;

			// The same save prompt as in startNewProject; the file dialog opens only when dgRes
			// ends up as No.
			DialogResult dgRes = DialogResult.No;
			if (!openBaseImagePanel.visible && MTProject.active.changedSinceLastSave)
			{
				dgRes = MessageBox.Show("Save Changes to '" + MTProject.active.projectTitle + "'?", "Save Changes",
										MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
			}

			if (dgRes == DialogResult.Yes)
			{
				//	save file
				saveProject();
				// As in startNewProject, changes still unsaved after the save attempt turn into
				// Cancel, so no file dialog opens.
				dgRes = MTProject.active.changedSinceLastSave ? DialogResult.Cancel : DialogResult.No;
			}

			if (dgRes == DialogResult.No)
			{
				OpenFileDialog ofd = new OpenFileDialog();
				ofd.Title = "Open MindTex 2 Project";
				ofd.Filter = MindTexInfo.projectFileFilter;
				ofd.FilterIndex = 1;

				dgRes = ofd.ShowDialog();

				if (dgRes.HasFlag(DialogResult.OK))
				{
					lastMapImageFormatFilterIndex = ofd.FilterIndex;

					//	only allow loading MT 2 file types
					string[] words = ofd.FileName.Split('.');
					string ext = words[words.Length - 1];

					// The extension is lowercased and given a leading '.' before the comparison,
					// so differences in letter case in the chosen file name do not matter.
					if (MindTexInfo.projectFileExtension != "." + ext.ToLower())
					{
						MessageBox.Show("Failed to load '" + ofd.SafeFileName + "' - Unsupported file format!", "Error",
											 MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return;
					}

					loadProject(ofd.FileName);
				}
			}
		}

		public void loadProject(string filename)
		{
			// No extension check happens here, since this method is public and takes any path. If
			// the load fails, the UI is replaced by an empty project.
			if (MTProject.active.LoadProjectFromFile(filename))
			{
				createTextureControlsForProject();
				UpdateInfoLabel();
				updateSkyboxThumbs();

				// Slot 1 is always selected after a load. The label is refreshed and the change
				// handler is called directly with that item, as a user selection would call it.
				mapSlotDropDown.selectedItem = 1;
				mapSlotDropDown.ForceUpdateLabel();
				onMapSlotsDropDownChanged(mapSlotDropDown.selectedItem, mapSlotDropDown.items[mapSlotDropDown.selectedItem]);

				workPanelMenuSelection.selectedItem = mapsSingleSelect;
				// The replace button's label names the base type, except for Custom projects,
				// which keep the label they already had.
				if (MTProject.active.projectBaseType != MapType.Custom)
				{
					replaceBaseImageBtnLabel.SetString("Replace " + MTProject.active.projectBaseTypeStr + " Base Image", true);
				}

				UpdateMeshInfoLabel();

				MindTexWindow.main.Render(true);
			}
			else
				createEmptyProj(true);
		}

		private void updateNewProjectScreen()
		{
			// The paste buttons show only when the clipboard holds an image. The "or" label and
			// the blank-project button then use their ...YPos0 positions, otherwise the ...YPos1
			// ones.
			bool anyClipboardImgs = anyImageClipboardData();

			pasteDiffBtn.visible = pasteHeightBtn.visible = pasteNormBtn.visible = anyClipboardImgs;

			openBaseImagePanelOrLabel.placementPos.Y = anyClipboardImgs ? orLabelYPos0 : orLabelYPos1;
			blankProjBtn.placementPos.Y = anyClipboardImgs ? blankProjYPos0 : blankProjYPos1;
			
		}

		/// <summary>
		/// Forces the labels of the two UV offset sliders and the two UV scaling sliders to redraw
		/// from their current values.
		/// </summary>
		public void forceUvTilingLabelUpdate()
		{
			uOffsetSlider.ForceUpdateSliderLabel();
			vOffsetSlider.ForceUpdateSliderLabel();

			uScalingSlider.ForceUpdateSliderLabel();
			vScalingSlider.ForceUpdateSliderLabel();
		}

		/// <summary>
		/// Rebuilds every control that depends on the loaded project: the header buttons, the
		/// preview thumbnail and each slot panel's sliders. All of them are destroyed first and
		/// then created again, so calling this twice does not leave duplicate controls.
		/// </summary>
		private void createTextureControlsForProject()
		{
			//	select proj stored mesh
			for (int i = 0; i < meshSingleSelects.Length; ++i)
			{
				// The mesh choice is matched by item name. If no item matches, meshToUseSelection
				// and prevMeshSelectionSS keep their earlier values.
				if (meshSingleSelects[i].itemName == MTProject.active.displayModelName)
				{
					prevMeshSelectionSS = meshToUseSelection.selectedItem = meshSingleSelects[i];
					break;
				}
			}

			//	remember scroll offset
			float scrollY = (float)browsePanel.childOffset.Y / browsePanel.bounds.Height;
			browsePanel.ResetChildOffset();

			//	destroy controls in scroll panel
			int prevSlotIndex = 1;
			if(mapSlotDropDown != null)
				prevSlotIndex = mapSlotDropDown.selectedItem;

			//	reset positions & set old scroll
			openBaseImagePanel.visible = false;
			for(int i = 0; i<mapSlotPanels.Length; ++i)
			{
				// Only the panel of the previously selected slot stays visible; the others are
				// hidden before being emptied.
				mapSlotPanels[i].visible = i == prevSlotIndex;
				mapSlotPanels[i].DestroyAndClearChildren();
			}
			texturesHeaderPanel.DestroyAndClearChildren();

			// The slider list is emptied because its sliders were children of the panels just
			// destroyed, and the list is refilled below.
			activeMapSliders.Clear();

			//	re-add controls
			GLGuiPanel outerPanel = null;
			int btnHeight = 18, btnWidth = 132;

			// The panel background is black at alpha 65 in all states, so it does not react to
			// hover or click, and its outline colors are transparent.
			GLGuiColorDesc panelDesc = GLGuiColorDesc.DefaultPanel;
			panelDesc.idleBgColor = Color.FromArgb(65, Color.Black);
			panelDesc.hoverBgColor = panelDesc.clickBgColor = panelDesc.idleBgColor;

			panelDesc.clickColor = panelDesc.hoverColor = panelDesc.idleColor = Color.Transparent;
			const int buffDist = 12;

			//	map slots dropDown
			mapSlotDropDown.selectedItem = prevSlotIndex;
			// The panel sits 12 px below the dropdown. Its height of 156 fits the 140 px thumbnail
			// placed 8 px inside it: 8 + 140 + 8 = 156.
			texturesHeaderPanel.AddChild(outerPanel = new GLGuiPanel(new Point(mapSlotDropDown.bounds.X, mapSlotDropDown.bounds.Bottom + buffDist),
																		new Size(texturesHeaderPanel.bounds.Width - 30, 156),
																		GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, panelDesc, false));			

			//	disable control
			GLGuiControl ctr = texturesHeaderPanel.AddChild(
				new GLGuiButton(0, new GLGuiControl.guiCallback(() => { MTProject.active.mapSlotsEnabled[mapSlotDropDown.selectedItem].value = !MTProject.active.mapSlotsEnabled[mapSlotDropDown.selectedItem].value;
					// The toggle flips the enabled flag of whichever slot is selected at click
					// time, not the one selected when the button was built, and marks the project
					// as changed.
					UpdateInfoLabel();
					MindTexWindow.main.Render(false);
					MTProject.active.changedSinceLastSave = true;
				}),
								new Point(mapSlotDropDown.bounds.Right + 25, outerPanel.bounds.Top + 12), new Size(btnWidth, btnHeight),
								GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.BlankButton, 0));

			// Each button holds an icon and a label as children. The label's Y puts roughly 10 px
			// of text inside the 18 px button: (18 - 10) / 2 + 1 = 5 px below its top.
			GLGuiImage img;
			ctr.AddChild(img = new GLGuiImage(MindTexPro.Properties.Resources.mapGenSelect, ctr.placementPos, new Size(btnHeight, btnHeight),
											 GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage));
			GLGuiLabel lbl;
			ctr.AddChild(lbl = new GLGuiLabel(smallMenuLabelFont, new Point(img.bounds.Right + 5, ctr.bounds.Y + (ctr.bounds.Height - 10) / 2 + 1),
														new Size(ctr.bounds.Width - img.bounds.Width - 5, 12),
														GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage));
			lbl.SetString("Disable Map", false, true);

			// Both icon and label pairs sit at the same place. The "Disable" pair shows while the
			// slot is enabled and the "Enable" pair while it is disabled, so the button's face
			// follows the flag.
			img.visibleTest = lbl.visibleTest = () => { return MTProject.active.mapSlotsEnabled[mapSlotDropDown.selectedItem].value; };

			//	enable control
			ctr.AddChild(img = new GLGuiImage(MindTexPro.Properties.Resources.mapDisabled, ctr.placementPos, new Size(btnHeight, btnHeight),
											 GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage));
			ctr.AddChild(lbl = new GLGuiLabel(smallMenuLabelFont, new Point(img.bounds.Right + 5, ctr.bounds.Y + (ctr.bounds.Height - 10) / 2 + 1),
														new Size(ctr.bounds.Width - img.bounds.Width - 5, 12),
														GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage));
			lbl.SetString("Enable Map", false, true);

			img.visibleTest = lbl.visibleTest = () => { return !MTProject.active.mapSlotsEnabled[mapSlotDropDown.selectedItem].value; };

			//	save button
			texturesHeaderPanel.AddChild(ctr = new GLGuiButton(0, new GLGuiControl.guiCallback(() => { saveThisMapCallback("Save " + MTProject.MapSlotStrings[mapSlotDropDown.selectedItem] + " Map"); }),
													new Point(ctr.bounds.X, ctr.bounds.Bottom + 11), new Size(btnWidth, btnHeight),
													GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.BlankButton, 0));

			// The save button sits 11 px below the toggle. Its dialog title is built from
			// MapSlotStrings at click time, so it names the currently selected slot.
			ctr.AddChild(img = new GLGuiImage(MindTexPro.Properties.Resources.saveBtn, ctr.placementPos, new Size(btnHeight, btnHeight),
											 GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage));
			ctr.AddChild(lbl = new GLGuiLabel(smallMenuLabelFont, new Point(img.bounds.Right + 5, ctr.bounds.Y + (ctr.bounds.Height - 10) / 2 + 1),
														new Size(ctr.bounds.Width - img.bounds.Width - 5, 12),
														GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage));
			lbl.SetString("Save This Map", false, true);

			//	copy to clipboard
			texturesHeaderPanel.AddChild(ctr = new GLGuiButton(0, new GLGuiControl.guiCallback(() => { copyMapToClipboard(MTProject.active.GetMapSlotByIndex(mapSlotDropDown.selectedItem)); }),
													new Point(ctr.bounds.X, ctr.bounds.Bottom + 10), new Size(btnWidth, btnHeight),
													GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.BlankButton, 0));
			
			// The icon is scaled to the 18 px button height while keeping its aspect ratio. A
			// 36x24 image, for example, becomes 36 * 18 / 24 = 27 px wide; the float math avoids
			// integer truncation before the cast.
			System.Drawing.Bitmap buttonImage = MindTexPro.Properties.Resources.copyToClipboard;
			ctr.AddChild(img = new GLGuiImage(buttonImage, new Point(ctr.placementPos.X + 5, ctr.placementPos.Y), new Size((int)((float)buttonImage.Width * btnHeight / buttonImage.Height), btnHeight),
											 GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage));
			ctr.AddChild(lbl = new GLGuiLabel(smallMenuLabelFont, new Point(img.bounds.Right + 8, ctr.bounds.Y + (ctr.bounds.Height - 10) / 2 + 1),
														new Size(ctr.bounds.Width - img.bounds.Width - 10, 12),
														GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage));
			lbl.SetString("Copy To Clipboard", false, true);


			//	reset values
			texturesHeaderPanel.AddChild(ctr = new GLGuiButton(0, resetActiveMapParams,
													new Point(ctr.bounds.X, ctr.bounds.Bottom + 11), new Size(btnWidth, btnHeight),
													GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.BlankButton, 0));

			// The reset button calls resetActiveMapParams directly; its icon is a fixed 12x12,
			// unlike the scaled clipboard icon.
			buttonImage = MindTexPro.Properties.Resources.resetParams;
			ctr.AddChild(img = new GLGuiImage(buttonImage, new Point(ctr.placementPos.X + 5, ctr.placementPos.Y + 2), new Size(12, 12),
											 GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage));
			ctr.AddChild(lbl = new GLGuiLabel(smallMenuLabelFont, new Point(img.bounds.Right + 5, ctr.bounds.Y + (ctr.bounds.Height - 10) / 2 - 1),
														new Size(ctr.bounds.Width - img.bounds.Width - 10, 12),
														GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage));
			lbl.SetString("Reset Map Values", false, true);

			//	add blend layer
			texturesHeaderPanel.AddChild(ctr = new GLGuiButton(0, new GLGuiControl.guiCallback(addBlendLayer), new Point(ctr.bounds.X, ctr.bounds.Bottom + 9), new Size(btnWidth, btnHeight),
													GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.BlankButton, 0));

			// The last header button adds a blend layer through addBlendLayer, using the same
			// 12x12 icon layout as the reset button.
			buttonImage = MindTexPro.Properties.Resources.addMap;
			ctr.AddChild(img = new GLGuiImage(buttonImage, new Point(ctr.placementPos.X + 6, ctr.placementPos.Y + 2), new Size(12, 12),
											 GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage));
			ctr.AddChild(lbl = new GLGuiLabel(smallMenuLabelFont, new Point(img.bounds.Right + 4, ctr.bounds.Y + (ctr.bounds.Height - 10) / 2 - 1),
														new Size(ctr.bounds.Width - img.bounds.Width - 10, 12),
														GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage));
			lbl.SetString("Add Blend Layer", false, true);

			//	preview image
			ctr = outerPanel.AddChild(mapThumbnail = new GLGuiMixedChannelImage(0, new Point(outerPanel.bounds.X + 8, outerPanel.bounds.Y + 8),
				new Size(140, 140), GLGuiAnchor.Left | GLGuiAnchor.Top, TextureChannel.R, TextureChannel.G, TextureChannel.B, TextureChannel.A));			
			// The thumbnail is filled right after creation, so it is not blank until the first
			// parameter change.
			updateMapThumbnail();

			//	toggle 2d / 3d
			GLGuiColorDesc coldesc = GLGuiColorDesc.BlankButton;
			coldesc.hoverBgColor = coldesc.clickBgColor = Color.FromArgb(45, Color.Black);
			outerPanel.AddChild(ctr = new GLGuiButton(0, () => { MTProject.active.show2DDisplay.value = !MTProject.active.show2DDisplay.value;
				MindTexWindow.main.Render(false);
			}, ctr.bounds.Location, ctr.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, coldesc, 0));


			//	blend layer sliders & fields panel
			for (int i = 0; i< mapSlotPanels.Length; ++i)
			{
				// offsetX is the running Y position within the slot panel, starting 24 px below
				// outerPanel. Rows step 30 px, and headers take 1.5 rows (45 px). The size-entry
				// row comes (int)(30 * 1.25) = 37 px below its header.
				int startY = 30;
				int ddHeight = startY;

				int labelWidth = 120;
				int offsetX = outerPanel.bounds.Bottom + 24;
				// Labels are 120 px wide. Sliders start 134 px right of the thumbnail's X and are
				// 138 px narrower than outerPanel.
				int sliderWidth = outerPanel.bounds.Width - labelWidth - 18;

				int sliderX = mapThumbnail.bounds.X + labelWidth + 14;
				
				MTMapSlot curMapSlot = MTProject.active.GetMapSlotByIndex(i);

				// A slot with no MTMapSlot gets no controls, so its panel stays empty.
				if (curMapSlot != null)
				{
					lbl = new GLGuiLabel(labelFont, new Point(mapSlotPanels[i].bounds.Width / 2 - 175, offsetX),
											 new Size(350, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true);
					lbl.SetString("Texture Preview Size", true);
					mapSlotPanels[i].AddChild(lbl);
					offsetX += (int)(ddHeight * 1.25);

					GLGuiTextEntry widthEntry;
					// The width and height entries are passed the project's display size by ref
					// and placed around the panel centre, with a 20 px "x" label between them.
					// Since the size applies to the whole project, a change rebuilds the
					// composites of all slots.
					mapSlotPanels[i].AddChild(widthEntry = new GLGuiTextEntry(labelFont, 6, ref MTProject.active.textureDisplayWidth, new Point(browsePanel.bounds.Width / 2 - 15 - 60, offsetX), 
											 new Size(60, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top,
											 panelDesc, () => { updateAllMapSlotComposites(); updateMapThumbnail(); 
												 MTProject.active.changedSinceLastSave = true; }));
					widthEntry.parentScrollPanel = browsePanel;

					lbl = new GLGuiLabel(labelFont, new Point(browsePanel.bounds.Width / 2 - 10, offsetX),
											 new Size(20, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true);
					lbl.SetString("x", true);
					mapSlotPanels[i].AddChild(lbl);

					GLGuiTextEntry heightEntry = new GLGuiTextEntry(labelFont, 6, ref MTProject.active.textureDisplayHeight, new Point(browsePanel.bounds.Width / 2 + 15, offsetX),
											 new Size(60, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top,
											 panelDesc, () => { updateAllMapSlotComposites(); updateMapThumbnail();
												 MTProject.active.changedSinceLastSave = true; });
					// Pressing Tab in the width entry moves to the height entry.
					widthEntry.nextTextEntryOnTab = heightEntry;
					mapSlotPanels[i].AddChild(heightEntry);
					heightEntry.parentScrollPanel = browsePanel;
					offsetX += (int)(startY * 1.5);

					int sliderIndex = 0;

					// Every slot panel gets its own Auto Seam Fix slider on the same project-wide
					// autoTile value, so its callback rebuilds every composite rather than one
					// slot's.
					GLGuiSlider slider = new GLGuiSlider(labelFont, "Auto Seam Fix", labelWidth, MTProject.active.autoTile, 2, () => {
						MTProject.active.UpdateAllComposites();
						updateMapThumbnail();
						MTProject.active.changedSinceLastSave = true;
					}, new Point(sliderX, offsetX), sliderWidth,
										  GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, GLGuiColorDesc.DefaultSlider);
					mapSlotPanels[i].AddChild(slider);
					slider.parentScrollPanel = browsePanel;
					
					// activeMapSliders collects sliders from all panels in build order. This
					// slider is added without being linked from the list's previous last entry, so
					// each panel's Tab chain starts here and never crosses into another panel.
					activeMapSliders.Add(slider);

					offsetX += startY;
					sliderIndex++;

					// The header appears only when at least one layer is visible to the user.
					// Hidden layers get neither a slider nor any space.
					bool anyLayers = false;
					for (int isSpcInt = 0; isSpcInt < curMapSlot.layers.Count; ++isSpcInt)
					{
						if (!curMapSlot.hideLayerFromUser[isSpcInt])
						{
							anyLayers = true;
							break;
						}
					}

					if(anyLayers)
					{
						lbl = new GLGuiLabel(labelFont, new Point(mapSlotPanels[i].bounds.Width / 2 - 175, offsetX),
												 new Size(350, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true);
						lbl.SetString("Blend Layers", true);
						mapSlotPanels[i].AddChild(lbl);
						offsetX += (int)(startY * 1.5);
					}

					//	combine layers
					for (int isSpcInt = 0; isSpcInt < curMapSlot.layers.Count; ++isSpcInt)
					{
						MTMapLayer curMapLayer = curMapSlot.layers[isSpcInt];

						if (curMapSlot.hideLayerFromUser[isSpcInt])
							continue;

						// The callback rebuilds the composite of mapSlotDropDown.selectedItem,
						// not slot i.
						slider = new GLGuiSlider(labelFont, curMapLayer.name, labelWidth, curMapLayer.GetBlendVal(curMapSlot.affectedTextureChannels), 2, () => { MTProject.active.UpdateCompositeTexture(mapSlotDropDown.selectedItem);
							updateMapThumbnail(); MTProject.active.changedSinceLastSave = true; }, new Point(sliderX, offsetX), sliderWidth,
										  GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, GLGuiColorDesc.DefaultSlider);
						mapSlotPanels[i].AddChild(slider);
						slider.parentScrollPanel = browsePanel;
						if (sliderIndex > 0)
							activeMapSliders[activeMapSliders.Count - 1].nextSliderOnTab = slider;
						activeMapSliders.Add(slider);

						offsetX += startY;
						sliderIndex++;

                        // A half-row gap (15 px) follows the last layer. Hidden layers continue
                        // before this check, so the gap is added only when the final layer itself
                        // is visible.
                        if (isSpcInt == curMapSlot.layers.Count - 1)
						{
							offsetX += startY / 2;
						}
					}

					bool anyPostLayers = false;
					for (int isSpcInt = 0; isSpcInt < curMapSlot.postLayers.Count; ++isSpcInt)
					{
						if (!curMapSlot.hidePostLayerFromUser[isSpcInt])
						{
							anyPostLayers = true;
							break;
						}
					}

					if (anyPostLayers)
					{
						lbl = new GLGuiLabel(labelFont, new Point(mapSlotPanels[i].bounds.Width / 2 - 175, offsetX),
												 new Size(350, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true);
						lbl.SetString("User Blend Layers", true);
						mapSlotPanels[i].AddChild(lbl);
						offsetX += (int)(startY * 1.5);
					}
					for (int isSpcInt = 0; isSpcInt < curMapSlot.postLayers.Count; ++isSpcInt)
					{
						MTMapLayer curMapLayer = curMapSlot.postLayers[isSpcInt];

						if (curMapSlot.hidePostLayerFromUser[isSpcInt])
							continue;

						// User layers read their blend value through postAffectedTextureChannels,
						// while the built-in layers above use affectedTextureChannels.
						GLGuiSlider layerSlider = new GLGuiSlider(labelFont, curMapLayer.name, labelWidth, curMapLayer.GetBlendVal(curMapSlot.postAffectedTextureChannels), 2,
							() => { MTProject.active.UpdateCompositeTexture(mapSlotDropDown.selectedItem); updateMapThumbnail(); MTProject.active.changedSinceLastSave = true; }, new Point(sliderX, offsetX), sliderWidth,
										  GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, GLGuiColorDesc.DefaultSlider);

						// Ctrl+click on the label switches the layer on or off and greys its
						// label. A plain click opens the layer's menu. curMapLayer and layerSlider
						// are declared inside the loop, so each closure captures its own layer and
						// slider.
						layerSlider.onLabelClickCallback = () => { if (Control.ModifierKeys == Keys.Control)
							{
								curMapLayer.enabled = !curMapLayer.enabled;
								(layerSlider.label as GLGuiLabel).colorDesc = curMapLayer.enabled ? GLGuiColorDesc.DefaultLabel : GLGuiColorDesc.TabGrayed;
								MTProject.active.UpdateCompositeTexture(mapSlotDropDown.selectedItem);
								updateMapThumbnail();
								MindTexWindow.main.Render(false);
								MTProject.active.changedSinceLastSave = true;
							}
							else { onUserLayerLabelClicked(curMapSlot, layerSlider.label as GLGuiLabel, curMapLayer); } };

						mapSlotPanels[i].AddChild(layerSlider);
						layerSlider.parentScrollPanel = browsePanel;
						if (sliderIndex > 0)
							activeMapSliders[activeMapSliders.Count - 1].nextSliderOnTab = layerSlider;
						activeMapSliders.Add(layerSlider);

						offsetX += startY;
						sliderIndex++;

						if (isSpcInt == curMapSlot.postLayers.Count - 1)
						{
							offsetX += startY / 2;
						}
					}

					// The header shows only when the slot has extra fields. Each field then gets a
					// slider, in the collection's enumeration order, that edits its DoubleValue
					// and rebuilds the selected slot's composite.
					if (curMapSlot.additionalFields.Count > 0)
					{
						lbl = new GLGuiLabel(labelFont, new Point(mapSlotPanels[i].bounds.Width / 2 - 175, offsetX),
												 new Size(350, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true);
						lbl.SetString("Image Parameters", true);
						mapSlotPanels[i].AddChild(lbl);
						offsetX += (int)(startY * 1.5);
					}
					foreach (KeyValuePair<string, DoubleValue> kvp in curMapSlot.additionalFields)
					{
						slider = new GLGuiSlider(labelFont, kvp.Key, labelWidth, kvp.Value, 2, () => { MTProject.active.UpdateCompositeTexture(mapSlotDropDown.selectedItem);
							updateMapThumbnail(); MTProject.active.changedSinceLastSave = true; }, new Point(sliderX, offsetX), sliderWidth,
										  GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, GLGuiColorDesc.DefaultSlider);
						mapSlotPanels[i].AddChild(slider);
						slider.parentScrollPanel = browsePanel;
						if (sliderIndex > 0)
							activeMapSliders[activeMapSliders.Count - 1].nextSliderOnTab = slider;
						activeMapSliders.Add(slider);

						offsetX += startY;
						sliderIndex++;
					}

					//	add some space
					offsetX += startY;

					//	footnote
					if (curMapSlot.footNote.Length > 0)
					{
						// The footnote uses the small font and advances the layout by only half a
						// row (15 px), so the padding panel added after it ends close below the
						// text.
						lbl = new GLGuiLabel(smallMenuLabelFont, new Point(mapSlotPanels[i].bounds.Width / 2 - 175, offsetX),
												 new Size(350, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true);
						lbl.SetString(curMapSlot.footNote, true);
						mapSlotPanels[i].AddChild(lbl);
						offsetX += startY / 2;
					}

					//	visual padding
					mapSlotPanels[i].AddChild(new GLGuiPanel(new Point(0, offsetX - 10), new Size(10, 10),
											 GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.Transparent, false));
				}
			}

			//	reset size of control panel so it doesn't get to small
			outerPanel.minControlSize.Width = 360;

			//	reset old scroll offset
			browsePanel.childOffset.Y = (int)(scrollY * browsePanel.bounds.Height);
		}
	}
}
