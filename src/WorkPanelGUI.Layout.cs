/*
 * Builds the whole work-panel interface in one constructor: background gradients, the row of file
 * buttons, a scrollable browse area with its header strip, the left-hand menu selectors, the
 * progress area, the workspace overlay buttons, and then the content of each browse page. Pages
 * are never added or removed. Each page panel is stacked on the browse panel's exact bounds, and
 * its visibleTest delegate picks whether it draws. Those tests read shared state:
 * workPanelMenuSelection, openBaseImagePanel.visible, mapExportSettingsPanel.visible,
 * showEditSkyboxPanel, license flags and whether the active project is empty. Most controls are
 * placed relative to whatever the reused control variable last held, so moving a statement shifts
 * every control after it. Many controls bind by ref to MTProject.active values and set
 * changedSinceLastSave on edit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using OpenTK;

namespace MindTexPro
{
	public partial class WorkPanelGUI
	{
		/// <summary>
		/// One page panel per map slot. The array length is MTProject.NumMapSlots, and the slot
		/// loop in the constructor fills every index with a panel covering the browse panel's
		/// bounds.
		/// </summary>
		GLGuiPanel[] mapSlotPanels = new GLGuiPanel[MTProject.NumMapSlots];
		/// <summary>
		/// Holds the format dropdown of each row in the export settings table. The Reset All Values
		/// handler writes each project's stored format index back into its dropdown and refreshes
		/// the label. Entries are assigned inside the loop over MTProject.MapSlotStrings.
		/// </summary>
		GLGuiDropDown[] mapExportFormatDropDowns = new GLGuiDropDown[MTProject.NumMapSlots];
        List<GLGuiSlider> activeMapSliders = new List<GLGuiSlider>();

        /// <summary>
        /// Shared selection state for the Images and Projects batch import selectors. Both register
        /// against it by ref, so choosing one deselects the other. The constructor makes Images the
        /// starting choice.
        /// </summary>
        GLGuiSingleSelectionVar batchExportType = new GLGuiSingleSelectionVar();
        /// <summary>
        /// Bound by ref to the batch filename filter entry, which limits it to 128 characters. The
        /// on-screen hint tells users to write * wildcards and separate patterns with ;. Starts
        /// empty.
        /// </summary>
        StringVal batchImportFilenameFilter = new StringVal("");
        /// <summary>
        /// Bound by ref to the license key text entry on the new-project page, which accepts up to
        /// 128 characters. Starts empty.
        /// </summary>
        StringVal licenseKeyEntryString = new StringVal("");
        /// <summary>
        /// Shared by the five left-hand menu selectors: Maps, View, Model, Utilities and Help. Each
        /// browse page's visibleTest compares selectedItem.itemName with one of those label
        /// strings, so the labels act as routing keys. Renaming a selector's label without changing
        /// the matching string in the tests leaves its page hidden. The constructor assigns Maps
        /// right after creating it, so selectedItem is set before any test dereferences it.
        /// </summary>
        GLGuiSingleSelectionVar workPanelMenuSelection = new GLGuiSingleSelectionVar();
        /// <summary>
        /// Shared by the ten model choice selectors on the Model page, so picking one deselects the
        /// others.
        /// </summary>
        GLGuiSingleSelectionVar meshToUseSelection = new GLGuiSingleSelectionVar();
        /// <summary>
        /// Filled in order at indices 0 to 9 with Sphere, Teapot, Box, Smooth Box, Cylinder, Smooth
        /// Cylinder, Terrain Patch A, Terrain Patch B, Plane and Import Custom.... The array length
        /// must stay equal to the number of selectors created.
        /// </summary>
        GLGuiSingleSelect[] meshSingleSelects = new GLGuiSingleSelect[10];
        GLGuiSingleSelectionVar importTypeSelection = new GLGuiSingleSelectionVar();

        /// <summary>
        /// Each font is created once per panel and shared by every label built below. Within a
        /// family only the point size differs. The Verdana sizes run from 9 for table values,
        /// through 11, to 14 for the progress text and the centered workspace messages.
        /// </summary>
        Font labelFont = new Font("Verdana", 9f);
        Font medLabelFont = new Font("Verdana", 11f);
        Font progressLabelFont = new Font("Verdana", 14f);
        Font smallMenuLabelFont = new Font("Young", 8f);
        Font contextMenuLabelFont = new Font("Young", 9f);
        Font statusLabelFont = new Font("Young", 10f);
        Font medMenuLabelFont = new Font("Young", 11f);
        Font menuLabelFont = new Font("Young", 12f);

        /// <summary>
        /// A file dialog filter written as alternating description|pattern entries. Inside one
        /// entry, ; joins several patterns, and the last entry matches every file.
        /// </summary>
        string supportedImageFormatsFilter = "JPEG Files (.jpg, .jpeg)|*.jpg;*.jpeg|PNG Files (.png)|*.png|Targa Files (.tga, .icb, .vda, .vst)|*.tga;*.icb;*.vda;*.vst|DDS Files (.dds)|*.dds|TIFF Files (.tif, .tiff)|*.tif;*.tiff|Photoshop Files (.psd)|*.psd|BMP Files (.bmp)|*.bmp|GIF Files (.gif)|*.gif|ICO Files (.ico)|*.ico|All Files (*.*)|*.*";
        /// <summary>
        /// The same extensions as the filter above, lowercase with a leading dot and without the
        /// catch-all. This form suits a direct comparison against a file's extension.
        /// </summary>
        string[] supportedImageFormatsArray = new string[] { ".jpg", ".jpeg", ".png", ".tga", ".icb", ".vda", ".vst", ".dds", ".tif", ".tiff", ".psd", ".bmp", ".gif", ".ico" };
        /// <summary>
        /// Item list of the batch output format dropdown, so an entry's index is the dropdown's
        /// selectedItem. The dropdown starts at index 0, which makes JPG the default.
        /// </summary>
        string[] batchExportImageFormatsArray = new string[] { "JPG", "PNG", "TGA", "DDS", "TIFF", "PSD", "BMP", "GIF", "ICO" };
        /// <summary>
        /// Model file extensions, lowercase with a leading dot, in the same form as the image
        /// extension list.
        /// </summary>
        string[] supportedModelFormatsArray = new string[] { ".3ds", ".obj", ".dae", ".blend", ".lwo", ".lxo", ".x", ".ac", ".ms3d", ".mdl", ".md2", ".md3", ".md5", ".smd", ".vta", ".m3", ".3d", ".fbx" };

        // Constructor
        public WorkPanelGUI(MindTexWindow applicationInstance, Point workPanelPos)
		{
			// Stored before anything else because later visibleTest delegates, such as the
			// in-arrow's window-width check, read appInst.Width.
			appInst = applicationInstance;
			// Controls added straight to dispManager are top-level siblings of workPanel, not its
			// children, so they are positioned against the whole display.
			GLGuiManager dispManager = appInst.guiManager;
			Bitmap icon;
			Bitmap img;
			GLGuiControl control;
			GLGuiLabel tmpLabel;
			GLGuiImage iconImage;
			string label;
			// Tint shared by the three background gradients: the default image colors with the
			// idle color set to dark gray 32,32,32.
			GLGuiColorDesc gradientColor = GLGuiColorDesc.DefaultImage;
			gradientColor.idleColor = Color.FromArgb(32, 32, 32);

			// create gradient background image
			dispManager.AddChild(workPanelBg = new GLGuiImage(Properties.Resources.gradient_vertical, new Point(0, -50), new Size(dispManager.bounds.Width, 300), GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, gradientColor, true, true));
            // Each gradient's visibility follows showGradientEdgesInView, the flag toggled by the
            // UI Edge Gradient check button in view settings. workPanelBg is reassigned for each
            // of the three gradients, so after construction the field refers only to the
            // main-panel gradient.
            workPanelBg.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.showGradientEdgesInView.value; });

            // create gradient background image for bottom
            dispManager.AddChild(workPanelBg = new GLGuiImage(Properties.Resources.gradient_vertical, new Point(0, dispManager.bounds.Height - 250), new Size(dispManager.bounds.Width, 300), GLGuiAnchor.Left | GLGuiAnchor.Bottom | GLGuiAnchor.HResizeConstant, gradientColor, true, true));
            // The bottom strip starts 250 above the display bottom and is 300 tall. Like the top
            // strip, which starts at -50, it overhangs its edge by 50 pixels. Its Bottom anchor
            // keeps it at the bottom edge on resize.
            workPanelBg.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.showGradientEdgesInView.value; });
            // Draws the same vertical gradient image mirrored vertically, so the bottom strip is
            // the mirror image of the top one.
            workPanelBg.flipYOnDraw = true;

            // create gradient background image for main panel
            dispManager.AddChild(workPanelBg = new GLGuiImage(Properties.Resources.gradient,
				new Point(0, 0), new Size((int)(0.75 * dispManager.bounds.Width), dispManager.bounds.Height), GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.VResizeConstant | GLGuiAnchor.HResizePercent, gradientColor, true, true));
            workPanelBg.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.showGradientEdgesInView.value; });

            // create main work panel
            dispManager.AddChild(workPanel = new GLGuiPanel(new Point(0, workPanelPos.Y), new Size(540, dispManager.bounds.Height - workPanelPos.Y), GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.VResizeConstant | GLGuiAnchor.HResizePercent, GLGuiColorDesc.Transparent, false, true));

			// Slide range for the work panel. The start is its placed X and the end is one full
			// width further left. With X = 0 and the 540-pixel width given above, interpolation
			// runs from 0 to -540, which leaves the panel fully past the left edge.
			workPanelLerpStart = workPanel.placementPos.X;
			workPanelLerpEnd = workPanelLerpStart - workPanel.originalSize.Width;
			workPanelOrigWidth = workPanel.originalSize.Width;
			// Save As uses 52. buttonWidth is changed to 48 before the Save, Open and New buttons
			// are built, while buttonHeight stays 52 for all four.
			int buttonWidth = 52;
			int buttonHeight = 52;
			// Every file button uses this blank button color set. colorDesc is reassigned further
			// down for the header strip and page panels.
			GLGuiColorDesc colorDesc = GLGuiColorDesc.BlankButton;

            // save as button
            icon = Properties.Resources.saveAsBtn;
            // The four file buttons form a row, built right to left from the panel's right edge at
            // Y 22. Save As sits at 540 - 20 - 52 = 468. Each later button takes the previous X
            // minus 48, giving Save at 420, Open at 372 and New at 324.
            control = dispManager.AddChild(saveAsBtn = new GLGuiButton(0, saveProjectAs, new Point(workPanel.originalSize.Width - 20 - buttonWidth, 22), new Size(buttonWidth, buttonHeight), GLGuiAnchor.Left, colorDesc, 0, true));
            // Centers the icon horizontally in the button at X + (52 - iconWidth) / 2. Its top
            // matches the button top.
            control.AddChild(new GLGuiImage(icon, new Point(control.placementPos.X + (buttonWidth - icon.Width) / 2, control.placementPos.Y), icon.Size, GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true, false));
            label = "   Save As...";
            // Each file button's caption is a strip of this height at the bottom of the button.
            int labelHeight = 12;
            // The caption strip starts at Y + 52 - 12 = Y + 40 and spans the full button width.
            control.AddChild(tmpLabel = new GLGuiLabel(smallMenuLabelFont, new Point(control.placementPos.X, control.placementPos.Y + buttonHeight - labelHeight), new Size(buttonWidth, labelHeight), GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, new Point(0, 0), true);
            // Save As shows only for a non-empty active project and, like every file action, only
            // with a valid key or an active trial.
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MTProject.active.isEmpty && MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });

            // save button
            buttonWidth = 48;
            icon = Properties.Resources.saveBtn;
            // control still holds Save As here, so Save's X is Save As's X minus the new 48-pixel
            // width. Each following button repeats this chaining.
            control = dispManager.AddChild(saveBtn = new GLGuiButton(0, saveProject, new Point(control.placementPos.X - buttonWidth, 22), new Size(buttonWidth, buttonHeight), GLGuiAnchor.Left, colorDesc, 0, true));
            control.AddChild(new GLGuiImage(icon, new Point(control.placementPos.X + (buttonWidth - icon.Width) / 2, control.placementPos.Y), icon.Size, GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true, false));
            label = "Save";
            control.AddChild(tmpLabel = new GLGuiLabel(smallMenuLabelFont, new Point(control.placementPos.X, control.placementPos.Y + buttonHeight - labelHeight), new Size(buttonWidth, labelHeight), GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, new Point(0, 0), true);
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MTProject.active.isEmpty && MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });
            
            // open button
            icon = Properties.Resources.openBtn;
            control = dispManager.AddChild(openBtn = new GLGuiButton(0, openProject, new Point(control.placementPos.X - buttonWidth, 22), new Size(buttonWidth, buttonHeight), GLGuiAnchor.Left, colorDesc, 0, true));
            control.AddChild(new GLGuiImage(icon, new Point(control.placementPos.X + (buttonWidth - icon.Width) / 2, control.placementPos.Y), icon.Size, GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true, false));
            label = "Open";
            control.AddChild(tmpLabel = new GLGuiLabel(smallMenuLabelFont, new Point(control.placementPos.X, control.placementPos.Y + buttonHeight - labelHeight), new Size(buttonWidth, labelHeight), GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, new Point(0, 0), true);
            // Open does not need a loaded project, only the key-or-trial check.
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });

            // new project button
            icon = Properties.Resources.newBtn;
            // New ends up leftmost. Its position is the reference for the dotted divider built
            // next.
            control = dispManager.AddChild(newBtn = new GLGuiButton(0, startNewProject, new Point(control.placementPos.X - buttonWidth, 22), new Size(buttonWidth, buttonHeight), GLGuiAnchor.Left, colorDesc, 0, true));
            control.AddChild(new GLGuiImage(icon, new Point(control.placementPos.X + (buttonWidth - icon.Width) / 2, control.placementPos.Y), icon.Size, GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true, false));
            label = "New";
            control.AddChild(tmpLabel = new GLGuiLabel(smallMenuLabelFont, new Point(control.placementPos.X, control.placementPos.Y + buttonHeight - labelHeight), new Size(buttonWidth, labelHeight), GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, new Point(0, 0), true);
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });

            // create top divider
            GLGuiColorDesc dividerColor = new GLGuiColorDesc(Color.FromArgb(50, Color.White), Color.Transparent, Color.FromArgb(150, Color.White), Color.Transparent);
            // A dotted divider with translucent white colors at alpha 50 and 150.
            icon = Properties.Resources.smallDottedDivider;
            // The divider sits 35 pixels left of the New button and is centered vertically on it
            // at 22 + buttonHeight / 2 - iconHeight / 2.
            control = dispManager.AddChild(topDottedDivider = new GLGuiImage(icon, new Point(control.placementPos.X - icon.Width - 35, 22 + control.originalSize.Height / 2 - icon.Height / 2), GLGuiAnchor.Left, dividerColor, true, false));
			control.minClientSizeForDisplay.Width = 720;
            // Shown whenever there is a key or trial, whether or not a project is open.
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });

            // A second divider that reuses the first one's image handle and size. It sits 35
            // pixels right of Save As, at the first divider's Y. It shares its visibility
            // condition with the Replace Base Image button beside it.
            control = dispManager.AddChild(topDottedDivider2 = new GLGuiImage(topDottedDivider.imageHandle, new Point(saveAsBtn.bounds.Right + 35, control.bounds.Y), topDottedDivider.originalSize, GLGuiAnchor.Left, dividerColor, true));
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MTProject.active.isEmpty && (MTProject.active.projectBaseType != MapType.Custom); });

            // replace base image
            icon = Properties.Resources.replaceBaseImageIco;
            // Replace Base Image sits 22 pixels right of the second divider. It is 140 wide so its
            // longer caption fits, and its icon and caption are centered across that width.
            control = dispManager.AddChild(replaceBaseImgBtn = new GLGuiButton(0, replaceBaseImage, new Point(control.bounds.Right + 22, 22), new Size(140, buttonHeight), GLGuiAnchor.Left, colorDesc, 0, true));
            control.AddChild(new GLGuiImage(icon, new Point(control.placementPos.X + (140 - icon.Width) / 2, control.placementPos.Y), icon.Size, GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true, false));
            label = "Replace Base Image";
            // The caption label is also stored in replaceBaseImageBtnLabel.
            control.AddChild(tmpLabel = replaceBaseImageBtnLabel = new GLGuiLabel(smallMenuLabelFont, new Point(control.placementPos.X, control.placementPos.Y + buttonHeight - labelHeight), new Size(140, labelHeight), GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, new Point(0, 0), true);
            // Hidden for empty projects and for projects whose base type is MapType.Custom.
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MTProject.active.isEmpty && (MTProject.active.projectBaseType != MapType.Custom); });
            
            // One anchor shared by the scroll panel and every page stacked inside it.
            GLGuiAnchor browseAnchor = GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.VResizeConstant | GLGuiAnchor.HResizeConstant;

            // create file browse panel
            workPanel.AddChild(browsePanel = new GLGuiScrollPanel(new Point(workPanelPos.X, workPanel.placementPos.Y + saveAsBtn.originalSize.Height + 5 + 30), new Size(workPanel.originalSize.Width - workPanelPos.X - 4, (int)(dispManager.bounds.Height * 0.55f - workPanelPos.Y) + 5), browseAnchor, GLGuiColorDesc.DefaultPanel, true));
			// Colors for the header strip: an opaque dark background at 21,21,21 in idle, hover
			// and click states, with a transparent foreground. Hovering or clicking therefore
			// changes nothing.
			colorDesc = GLGuiColorDesc.DefaultPanel;
			colorDesc.idleBgColor = Color.FromArgb(21, 21, 21);
			colorDesc.clickBgColor = colorDesc.hoverBgColor = colorDesc.idleBgColor;
			colorDesc.clickColor = colorDesc.hoverColor = colorDesc.idleColor = Color.Transparent;
			// The header is 4 pixels wider than the browse panel and exactly 30 tall, so it ends
			// at the browse panel's top.
			workPanel.AddChild(menuHeaderPanel = new GLGuiPanel(new Point(browsePanel.bounds.X, browsePanel.bounds.Y - 30), new Size(browsePanel.bounds.Width + 4, 30), GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, colorDesc, true, true));
			// colorDesc is reset to a translucent black background at alpha 65, again the same in
			// every state. This value styles the dropdowns, text entries and section header bars
			// created later.
			colorDesc = GLGuiColorDesc.DefaultPanel;
			colorDesc.idleBgColor = Color.FromArgb(65, Color.Black);
			colorDesc.clickBgColor = colorDesc.hoverBgColor = colorDesc.idleBgColor;
			colorDesc.clickColor = colorDesc.hoverColor = colorDesc.idleColor = Color.Transparent;

            // set up open base image image panel
            browsePanel.AddChild(openBaseImagePanel = new GLGuiPanel(browsePanel.bounds.Location, browsePanel.bounds.Size, browseAnchor, GLGuiColorDesc.Transparent, false, true));
            openBaseImagePanel.minControlSize.Width = 345;
            // Header titles are centered over the page at X + Width / 2 - 150 with a width of 300.
            menuHeaderPanel.AddChild(tmpLabel = new GLGuiLabel(menuLabelFont, new Point(openBaseImagePanel.bounds.X + openBaseImagePanel.bounds.Width / 2 - 150, menuHeaderPanel.bounds.Y + 7), new Size(300, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("New Project", new Point(0, 0), true);
            // This title and the label after it are exclusive on the key-or-trial flag. Both show
            // only while the new-project page is visible.
            tmpLabel.visibleTest = new GLGuiControl.visibleTestFn(() => { return openBaseImagePanel.visible && MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });
            menuHeaderPanel.AddChild(tmpLabel = new GLGuiLabel(menuLabelFont, new Point(openBaseImagePanel.bounds.X + openBaseImagePanel.bounds.Width / 2 - 150, menuHeaderPanel.bounds.Y + 7), new Size(300, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("", new Point(0, 0), true);
            tmpLabel.visibleTest = new GLGuiControl.visibleTestFn(() => { return openBaseImagePanel.visible && !MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });

            // create map export settings panel
            browsePanel.AddChild(mapExportSettingsPanel = new GLGuiPanel(browsePanel.bounds.Location, browsePanel.bounds.Size, browseAnchor, GLGuiColorDesc.Transparent, false, true));
            // The same centering as the other titles, using a 200-pixel width: X + Width / 2 -
            // 100.
            menuHeaderPanel.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(mapExportSettingsPanel.bounds.X + mapExportSettingsPanel.bounds.Width / 2 - 100, menuHeaderPanel.bounds.Y + 7), new Size(200, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Map Export Settings", true, true);
            // This test stores its result as well as returning it. While the new-project page is
            // visible, it writes false into mapExportSettingsPanel.visible, so opening that page
            // also closes the export settings.
            tmpLabel.visibleTest = new GLGuiControl.visibleTestFn(() => { return mapExportSettingsPanel.visible = mapExportSettingsPanel.visible && !openBaseImagePanel.visible; });
            control = menuHeaderPanel.AddChild(new GLGuiButton(0,
                new GLGuiControl.guiCallback(() =>
                {
                    // Closing export settings refreshes the map thumbnail and re-renders, so the
                    // maps page comes back up to date.
                    mapExportSettingsPanel.visible = false;
                    updateMapThumbnail();
                    MindTexWindow.main.Render(false);
                }),
                new Point(menuHeaderPanel.bounds.X + 8, menuHeaderPanel.bounds.Y + (menuHeaderPanel.bounds.Height - 18) / 2), new Size(45, 18), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.BlankButton, 0, true));
            // The caption sits (18 - 10) / 2 = 4 pixels down inside the 18-pixel button. The
            // button itself is centered in the 30-pixel header at (30 - 18) / 2 = 6.
            control.AddChild(tmpLabel = new GLGuiLabel(smallMenuLabelFont, new Point(control.bounds.X, control.bounds.Y + (control.bounds.Height - 10) / 2), new Size(control.bounds.Width, 12), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("< Back", true, true);
            // Shown whenever export settings are visible, whatever the menu selection.
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return mapExportSettingsPanel.visible; });

            // create view settings panel
            browsePanel.AddChild(viewPanel = new GLGuiPanel(browsePanel.bounds.Location, browsePanel.bounds.Size, browseAnchor, GLGuiColorDesc.Transparent, false, true));
            // View page, hidden while the new-project page is shown.
            viewPanel.visibleTest = new GLGuiControl.visibleTestFn(() => { return workPanelMenuSelection.selectedItem.itemName == "View" && !openBaseImagePanel.visible; });
            img = Properties.Resources.dropDownArrow;
            // This image is never added to a parent. It serves as a template: each dropdown's
            // arrow below reuses its imageHandle and originalSize. Its computed position is not
            // used by those copies.
            dropDownArrow = new GLGuiImage(img, new Point(control.bounds.Right - img.Width - 8, control.bounds.Bottom - img.Height - (control.bounds.Height - img.Height) / 2), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true, false);
            menuHeaderPanel.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(mapExportSettingsPanel.bounds.X + mapExportSettingsPanel.bounds.Width / 2 - 100, menuHeaderPanel.bounds.Y + 7), new Size(200, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("View Settings", true, true);
            // The View Settings and Skybox Settings titles differ only in the showEditSkyboxPanel
            // term, so exactly one of them shows on the View page.
            tmpLabel.visibleTest = new GLGuiControl.visibleTestFn(() => { return workPanelMenuSelection.selectedItem.itemName == "View" && !openBaseImagePanel.visible && !mapExportSettingsPanel.visible && !showEditSkyboxPanel; });
            menuHeaderPanel.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(mapExportSettingsPanel.bounds.X + mapExportSettingsPanel.bounds.Width / 2 - 100, menuHeaderPanel.bounds.Y + 7), new Size(200, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Skybox Settings", true, true);
            tmpLabel.visibleTest = new GLGuiControl.visibleTestFn(() => { return workPanelMenuSelection.selectedItem.itemName == "View" && !openBaseImagePanel.visible && !mapExportSettingsPanel.visible && showEditSkyboxPanel; });
            // A header back button that leaves the skybox editor by clearing showEditSkyboxPanel.
            control = menuHeaderPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(() => { showEditSkyboxPanel = false; }), new Point(menuHeaderPanel.bounds.X + 8, menuHeaderPanel.bounds.Y + (menuHeaderPanel.bounds.Height - 18) / 2), new Size(45, 18), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.BlankButton, 0, true));
            control.AddChild(tmpLabel = new GLGuiLabel(smallMenuLabelFont, new Point(control.bounds.X, control.bounds.Y + (control.bounds.Height - 10) / 2), new Size(control.bounds.Width, 12), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("< Back", true, true);
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return workPanelMenuSelection.selectedItem.itemName == "View" && !openBaseImagePanel.visible && !mapExportSettingsPanel.visible && showEditSkyboxPanel; });

            // create mesh panel
            browsePanel.AddChild(meshPanel = new GLGuiPanel(browsePanel.bounds.Location, browsePanel.bounds.Size, browseAnchor, GLGuiColorDesc.Transparent, false, true));
            // Model page, hidden while the new-project page or export settings are shown.
            meshPanel.visibleTest = new GLGuiControl.visibleTestFn(() => { return workPanelMenuSelection.selectedItem.itemName == "Model" && !openBaseImagePanel.visible && !mapExportSettingsPanel.visible; });
            menuHeaderPanel.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(mapExportSettingsPanel.bounds.X + mapExportSettingsPanel.bounds.Width / 2 - 100, menuHeaderPanel.bounds.Y + 7), new Size(200, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Select Model To Use", true, true);
            // The title uses the same condition as the Model page.
            tmpLabel.visibleTest = new GLGuiControl.visibleTestFn(() => { return workPanelMenuSelection.selectedItem.itemName == "Model" && !openBaseImagePanel.visible && !mapExportSettingsPanel.visible; });

            // create selection panel
            browsePanel.AddChild(optionsPanel = new GLGuiPanel(browsePanel.bounds.Location, browsePanel.bounds.Size, browseAnchor, GLGuiColorDesc.Transparent, false, true));
            optionsPanel.visibleTest = new GLGuiControl.visibleTestFn(() => { return workPanelMenuSelection.selectedItem.itemName == "Options" && !openBaseImagePanel.visible && !mapExportSettingsPanel.visible; });

            // create utilities panel
            browsePanel.AddChild(utilsPanel = new GLGuiPanel(browsePanel.bounds.Location, browsePanel.bounds.Size, browseAnchor, GLGuiColorDesc.Transparent, false, true));
            // Utilities page, following the same pattern as Model.
            utilsPanel.visibleTest = new GLGuiControl.visibleTestFn(() => { return workPanelMenuSelection.selectedItem.itemName == "Utilities" && !openBaseImagePanel.visible && !mapExportSettingsPanel.visible; });
            menuHeaderPanel.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(mapExportSettingsPanel.bounds.X + mapExportSettingsPanel.bounds.Width / 2 - 100, menuHeaderPanel.bounds.Y + 7), new Size(200, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Utilities", true, true);
            tmpLabel.visibleTest = new GLGuiControl.visibleTestFn(() => { return workPanelMenuSelection.selectedItem.itemName == "Utilities" && !openBaseImagePanel.visible && !mapExportSettingsPanel.visible; });
            
            // create help panel
            browsePanel.AddChild(helpPanel = new GLGuiPanel(browsePanel.bounds.Location, browsePanel.bounds.Size, browseAnchor, GLGuiColorDesc.Transparent, false, true));
            // Help page.
            helpPanel.visibleTest = new GLGuiControl.visibleTestFn(() => { return workPanelMenuSelection.selectedItem.itemName == "Help" && !openBaseImagePanel.visible && !mapExportSettingsPanel.visible; });
            // control is set to this label so the topic dropdown can be placed 10 pixels to its
            // right.
            control = menuHeaderPanel.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(menuHeaderPanel.bounds.X + 10, menuHeaderPanel.bounds.Y + 3), new Size(100, 26), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Help Topic:", true, true);
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return workPanelMenuSelection.selectedItem.itemName == "Help" && !openBaseImagePanel.visible && !mapExportSettingsPanel.visible; });
            // Choosing a topic resets browsePanel.childOffset to (0, 0). The new topic's page then
            // starts at the top of the scroll panel instead of at the previous topic's offset.
            control = menuHeaderPanel.AddChild(documentationDropDown = new GLGuiDropDown(0, MindTexDocumentation.documentationTitles, 0, new GLGuiDropDown.guiDropDownCallback((int index, string item) => { browsePanel.childOffset = new Point(0, 0); }), new Point(control.bounds.Right + 10, menuHeaderPanel.bounds.Y + 3), new Size(182, 24), GLGuiAnchor.Left | GLGuiAnchor.Top, colorDesc, 0, true));
            // The dropdown's visibility matches the Help page.
            documentationDropDown.visibleTest = new GLGuiControl.visibleTestFn(() => { return workPanelMenuSelection.selectedItem.itemName == "Help" && !openBaseImagePanel.visible && !mapExportSettingsPanel.visible; });
            // The arrow is right-aligned 8 pixels inside the dropdown and centered vertically at
            // Bottom - h - (H - h) / 2. For an 8-pixel-high arrow in the 24-pixel dropdown, that
            // puts its top at Bottom - 16.
            documentationDropDown.AddChild(new GLGuiImage(dropDownArrow.imageHandle, new Point(control.bounds.Right - dropDownArrow.originalSize.Width - 8, control.bounds.Bottom - dropDownArrow.originalSize.Height - (control.bounds.Height - dropDownArrow.originalSize.Height) / 2), dropDownArrow.originalSize, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            // The label is inset 8 pixels right and 4 down. It shows the title at the dropdown's
            // starting index 0, and assigning it to dropDownLabel links it to the dropdown.
            documentationDropDown.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(documentationDropDown.placementPos.X + 8, documentationDropDown.placementPos.Y + 4), new Size(documentationDropDown.originalSize.Width - 10, documentationDropDown.originalSize.Height - 4), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(MindTexDocumentation.documentationTitles[documentationDropDown.selectedItem], false, true);
            documentationDropDown.dropDownLabel = tmpLabel;

            // create textures header
            browsePanel.AddChild(texturesHeaderPanel = new GLGuiPanel(browsePanel.bounds.Location, browsePanel.bounds.Size, browseAnchor, GLGuiColorDesc.Transparent, false, true));
            // Header panel of the Maps page, with the same visibility as the slot pages.
            texturesHeaderPanel.visibleTest = new GLGuiControl.visibleTestFn(() => { return workPanelMenuSelection.selectedItem.itemName == "Maps" && !openBaseImagePanel.visible && !mapExportSettingsPanel.visible; });

            // create map slot file browsers
            for (int i = 0; i < mapSlotPanels.Length; i++)
            {
                // The slot pages all share one test that does not depend on i, so the closure
                // captures nothing from the loop.
                browsePanel.AddChild(mapSlotPanels[i] = new GLGuiPanel(browsePanel.bounds.Location, browsePanel.bounds.Size, browseAnchor, GLGuiColorDesc.Transparent, false, true));
                mapSlotPanels[i].visibleTest = new GLGuiControl.visibleTestFn(() => { return workPanelMenuSelection.selectedItem.itemName == "Maps" && !openBaseImagePanel.visible && !mapExportSettingsPanel.visible; });
            }

            // The slot dropdown lists MTProject.MapSlotStrings, starts at slot 0 and reports
            // changes to onMapSlotsDropDownChanged.
            control = menuHeaderPanel.AddChild(mapSlotDropDown = new GLGuiDropDown(0, MTProject.MapSlotStrings, 0, onMapSlotsDropDownChanged, new Point(menuHeaderPanel.bounds.X + 10, menuHeaderPanel.bounds.Y + 3), new Size(152, 24), GLGuiAnchor.Left | GLGuiAnchor.Top, colorDesc, 0, true));
            mapSlotDropDown.visibleTest = new GLGuiControl.visibleTestFn(() => { return workPanelMenuSelection.selectedItem.itemName == "Maps" && !openBaseImagePanel.visible && !mapExportSettingsPanel.visible; });
            mapSlotDropDown.AddChild(new GLGuiImage(dropDownArrow.imageHandle, new Point(control.bounds.Right - dropDownArrow.originalSize.Width - 8, control.bounds.Bottom - dropDownArrow.originalSize.Height - (control.bounds.Height - dropDownArrow.originalSize.Height) / 2), dropDownArrow.originalSize, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            mapSlotDropDown.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(mapSlotDropDown.placementPos.X + 8, mapSlotDropDown.placementPos.Y + 4), new Size(mapSlotDropDown.originalSize.Width - 10, mapSlotDropDown.originalSize.Height - 4), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            // The starting label text is the slot name at the dropdown's initial index.
            tmpLabel.SetString(MTProject.MapSlotStrings[mapSlotDropDown.selectedItem], false, true);
            mapSlotDropDown.dropDownLabel = tmpLabel;
            
            // save maps and export map settings buttons
            int tmpHeight = 18;
            // Save All Maps sits 22 pixels right of the slot dropdown, is 96 wide and calls
            // saveAllMaps.
            control = menuHeaderPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(saveAllMaps), new Point(mapSlotDropDown.bounds.Right + 22, mapSlotDropDown.bounds.Y + (mapSlotDropDown.bounds.Height - tmpHeight) / 2), new Size(96, tmpHeight), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.BlankButton, 0, true));
            // The Save As icon is drawn at 18 by 18, filling the button's height at its left. The
            // caption starts 5 pixels right of it.
            control.AddChild(iconImage = new GLGuiImage(Properties.Resources.saveAsBtn, control.placementPos, new Size(tmpHeight, tmpHeight), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true, true));
            control.AddChild(tmpLabel = new GLGuiLabel(smallMenuLabelFont, new Point(iconImage.bounds.Right + 5, control.bounds.Y + (control.bounds.Height - 10) / 2), new Size(control.bounds.Width - iconImage.bounds.Width - 5, 12), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Save All Maps", false, true);
            // Reuses the slot dropdown's delegate, so this button shows exactly when the dropdown
            // does.
            control.visibleTest = mapSlotDropDown.visibleTest;
            // Opens the export settings page by setting its flag. The other pages then hide
            // through their !mapExportSettingsPanel.visible terms.
            control = menuHeaderPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(() => { mapExportSettingsPanel.visible = true; }), new Point(control.bounds.Right + 15, control.bounds.Y), new Size(140, tmpHeight), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.BlankButton, 0, true));
            img = Properties.Resources.projectSettingsSelect;
            // The settings icon is inset 5 pixels from the button's left and drawn at 18 by 18.
            control.AddChild(iconImage = new GLGuiImage(img, new Point(control.placementPos.X + 5, control.placementPos.Y), new Size(tmpHeight, tmpHeight), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true, true));
            control.AddChild(tmpLabel = new GLGuiLabel(smallMenuLabelFont, new Point(iconImage.bounds.Right + 2, control.bounds.Y + (control.bounds.Height - 10) / 2), new Size(control.bounds.Width - iconImage.bounds.Width - 10, 12), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Map Export Settings...", false, true);
            // The full caption shows only in windows wider than 1000. At 1000 or narrower, the
            // next label shows just "..." in a 32-pixel width, and the icon stays.
            tmpLabel.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.Width > 1000; });
            control.AddChild(tmpLabel = new GLGuiLabel(smallMenuLabelFont, new Point(iconImage.bounds.Right + 2, control.bounds.Y + (control.bounds.Height - 10) / 2), new Size(32, 12), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("...", false, true);
            tmpLabel.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.Width <= 1000; });
            // The export settings button shares the slot dropdown's visibility too.
            control.visibleTest = mapSlotDropDown.visibleTest;

            //
            // create single selector buttons
            //

            // create divider
            icon = Properties.Resources.divider;
			// The main horizontal divider, 20 pixels below the browse panel. It resizes with the
			// panel width, and later section headers reuse its imageHandle, size and colors.
			control = workPanel.AddChild(hDivider = new GLGuiImage(icon, new Point(0, browsePanel.placementPos.Y + browsePanel.originalSize.Height + 20), new Size(browsePanel.originalSize.Width + workPanelPos.X, icon.Height), GLGuiAnchor.Left | GLGuiAnchor.Bottom | GLGuiAnchor.HResizePercent, GLGuiColorDesc.DefaultImage, true, false));
			GLGuiColorDesc dividerImageColor = GLGuiColorDesc.DefaultImage;
			dividerImageColor.idleColor = Color.FromArgb(150, 150, 150);
            // A thin edge just above the browse panel, tinted gray 150.
            workPanel.AddChild(new GLGuiImage(icon, new Point(browsePanel.bounds.X, browsePanel.bounds.Y - icon.Height), new Size(browsePanel.bounds.Width, icon.Height), GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, dividerImageColor, true, false)).dontDeleteGlHandle = true;
            // Gray 40 for the bottom edge.
            dividerImageColor.idleColor = Color.FromArgb(40, 40, 40);
            // The bottom edge sits 4 pixels right of the browse panel's X, at its bottom. It is
            // twice the icon's height.
            GLGuiControl bottomDivider = workPanel.AddChild(new GLGuiImage(icon, new Point(browsePanel.bounds.X + 4, browsePanel.bounds.Bottom), new Size(browsePanel.bounds.Width, icon.Height * 2), GLGuiAnchor.Left | GLGuiAnchor.Bottom | GLGuiAnchor.HResizeConstant, dividerImageColor, true, false));
            // The bottom edge is also mirrored horizontally.
            bottomDivider.flipXOnDraw = true;
            bottomDivider.dontDeleteGlHandle = true;

            // utilize a callback to disable mapExportSettingsPanel visibility on value select
            GLGuiSingleSelect.guiSingleSelectCallback ssCallback = new GLGuiSingleSelect.guiSingleSelectCallback((string sel, GLGuiSingleSelect ss) => { mapExportSettingsPanel.visible = false; });

            // map display settings button panel selection
            int fontSpacing = 10;
			icon = Properties.Resources.mapGenSelect;
			label = "Maps";
            // The Maps selector sits 10 pixels left of workPanelPos.X and 17 below the divider, at
            // 135 by 25. The other selectors copy its size.
            control = workPanel.AddChild(mapsSingleSelect = new GLGuiSingleSelect(0, label, ref workPanelMenuSelection, new Point(workPanelPos.X - 10, control.placementPos.Y + 17), new Size(135, 25), GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.BlankButton, fontSpacing / 2, ssCallback, true));
            // The menu selectors appear only once a project is open.
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MTProject.active.isEmpty; });
            // Must come after the selector exists and before any visibleTest runs, since those
            // tests dereference selectedItem.itemName.
            workPanelMenuSelection.selectedItem = mapsSingleSelect;
            control.AddChild(new GLGuiImage(icon, control.placementPos, icon.Size, GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true, false));
			// labelOffset keeps the caption clear of the icon at the selector's left. The label
			// takes the remaining 95 of 135 pixels.
			int labelOffset = 40;
			control.AddChild(tmpLabel = new GLGuiLabel(menuLabelFont, new Point(control.placementPos.X + labelOffset, control.placementPos.Y), new Size(control.originalSize.Width - labelOffset, control.originalSize.Height), GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true));
			// The caption text is drawn 5 pixels down inside the 25-pixel label.
			tmpLabel.SetString(label, new Point(0, 5), false);

            // display panel settings selection
            icon = Properties.Resources.viewSettingsSelect;
			label = "View";
			// Each selector sits 25 + 10 = 35 below the previous one: Maps at y, View at y + 35,
			// Model at y + 70, Utilities at y + 105 and Help at y + 140.
			control = workPanel.AddChild(viewSingleSelect = new GLGuiSingleSelect(0, label, ref workPanelMenuSelection, new Point(control.placementPos.X, control.placementPos.Y + control.originalSize.Height + fontSpacing), mapsSingleSelect.originalSize, GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.BlankButton, fontSpacing / 2, ssCallback, true));
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MTProject.active.isEmpty; });
            control.AddChild(new GLGuiImage(icon, control.placementPos, icon.Size, GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true, false));
			control.AddChild(tmpLabel = new GLGuiLabel(menuLabelFont, new Point(control.placementPos.X + labelOffset, control.placementPos.Y), new Size(control.originalSize.Width - labelOffset, control.originalSize.Height), GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true));
			tmpLabel.SetString(label, new Point(0, 5), false);

            // mesh panel selection
            icon = Properties.Resources.previewModelSelect;
			label = "Model";
			// The Model, Utilities and Help selectors are not stored in fields. They are reachable
			// only through the shared selection.
			control = workPanel.AddChild(new GLGuiSingleSelect(0, label, ref workPanelMenuSelection, new Point(control.placementPos.X, control.placementPos.Y + control.originalSize.Height + fontSpacing), mapsSingleSelect.originalSize, GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.BlankButton, fontSpacing / 2, ssCallback, true));
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MTProject.active.isEmpty; });
            control.AddChild(new GLGuiImage(icon, control.placementPos, icon.Size, GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true, false));
			control.AddChild(tmpLabel = new GLGuiLabel(menuLabelFont, new Point(control.placementPos.X + labelOffset, control.placementPos.Y), new Size(control.originalSize.Width - labelOffset, control.originalSize.Height), GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true));
			tmpLabel.SetString(label, new Point(0, 5), false);

            // utilities panel selection
            icon = Properties.Resources.utilitiesSelect;
			label = "Utilities";
			control = workPanel.AddChild(new GLGuiSingleSelect(0, label, ref workPanelMenuSelection, new Point(control.placementPos.X, control.placementPos.Y + control.originalSize.Height + fontSpacing), mapsSingleSelect.originalSize, GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.BlankButton, fontSpacing / 2, ssCallback, true));
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MTProject.active.isEmpty; });
            control.AddChild(new GLGuiImage(icon, control.placementPos, icon.Size, GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true, false));
			control.AddChild(tmpLabel = new GLGuiLabel(menuLabelFont, new Point(control.placementPos.X + labelOffset, control.placementPos.Y), new Size(control.originalSize.Width - labelOffset, control.originalSize.Height), GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true));
			tmpLabel.SetString(label, new Point(0, 5), false);

            // help panel selection
            icon = Properties.Resources.documentationSelect;
			label = "Help";
			control = workPanel.AddChild(new GLGuiSingleSelect(0, label, ref workPanelMenuSelection, new Point(control.placementPos.X, control.placementPos.Y + control.originalSize.Height + fontSpacing), mapsSingleSelect.originalSize, GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.BlankButton, fontSpacing / 2, ssCallback, true));
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MTProject.active.isEmpty; });
            control.AddChild(new GLGuiImage(icon, control.placementPos, icon.Size, GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true, false));
			control.AddChild(tmpLabel = new GLGuiLabel(menuLabelFont, new Point(control.placementPos.X + labelOffset, control.placementPos.Y), new Size(control.originalSize.Width - labelOffset, control.originalSize.Height), GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true));
			tmpLabel.SetString(label, new Point(0, 5), false);

            // create in control
            icon = Properties.Resources.inarrow;
			// The in-arrow sits at the panel's right edge. Its Y is mapsY + 35 × 2.5 - iconHeight
			// / 2 - 8, so before int truncation its center lands at mapsY + 79.5. That falls
			// within the Model selector's span of mapsY + 70 to mapsY + 95.
			control = workPanel.AddChild(inArrowBtn = new GLGuiButton(icon, inArrowCallback, new Point(workPanel.bounds.X + workPanel.bounds.Width - icon.Width, (int)(mapsSingleSelect.placementPos.Y + (mapsSingleSelect.originalSize.Height + fontSpacing) * 2.5f - icon.Height / 2f - 8f)), GLGuiAnchor.Right | GLGuiAnchor.Bottom, dividerColor, 0, true, false));
            inArrowLerpStart = inArrowBtn.placementPos.X;
            // Slide range for the arrow: it moves right by its own width plus 20.
            inArrowLerpEnd = inArrowLerpStart + inArrowBtn.originalSize.Width + 20;
            // Hidden only while processing in a window 980 pixels wide or narrower.
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !progressIndicator.IsProcessing || appInst.Width > 980; });

            // create divider below bottom button
            icon = Properties.Resources.dottedDivider;
            // A dotted divider 20 pixels right of the selectors, centered vertically on the arrow,
            // because control still holds the arrow here.
            control = workPanel.AddChild(new GLGuiImage(icon, new Point(mapsSingleSelect.bounds.Right + 20, control.placementPos.Y + control.originalSize.Height / 2 - icon.Height / 2), GLGuiAnchor.Left | GLGuiAnchor.Bottom, dividerColor, true, false));
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MTProject.active.isEmpty; });

            //
            // create progress monitor and message area
            //

            GLGuiPanel progressPanel;
            // The progress area spans from that divider's X to the arrow's X, so its width is
            // arrowX - dividerX. Its height matches the divider's.
            control = workPanel.AddChild(progressPanel = new GLGuiPanel(new Point(control.placementPos.X, inArrowBtn.placementPos.Y), new Size(inArrowBtn.placementPos.X - control.placementPos.X, control.originalSize.Height), GLGuiAnchor.Left | GLGuiAnchor.Bottom | GLGuiAnchor.HResizeConstant, GLGuiColorDesc.Transparent, false, true));
            icon = Properties.Resources.progressSpinner;
			// The spinner sits 15 pixels above the arrow's Y, horizontally centered in the
			// progress area and then shifted 30 to the right.
			progressPanel.AddChild(progressIndicator = new GLGuiProgressIndicator(icon, progressLabelFont, new Point(progressPanel.placementPos.X + progressPanel.originalSize.Width / 2 - icon.Width / 2 + 30, inArrowBtn.placementPos.Y - 15), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultImage, true));
			// Status text is a 300-by-50 label centered under the spinner, added as the spinner's
			// child.
			control = progressIndicator.AddChild(statusLabel = new GLGuiLabel(statusLabelFont, new Point(progressIndicator.placementPos.X + progressIndicator.originalSize.Width / 2 - 150, progressIndicator.placementPos.Y + progressIndicator.originalSize.Height - 10), new Size(300, 50), GLGuiAnchor.Left | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultSingleSelect, true));
			// The tooltip label fills the progress area, using the spinner's anchor and the status
			// label's colors.
			control = progressPanel.AddChild(toolTipLabel = new GLGuiLabel(statusLabelFont, progressPanel.bounds.Location, progressPanel.bounds.Size, progressIndicator.anchor, control.colorDesc, true));
			// Hidden during processing, so the tooltip never overlaps the spinner and status text.
			control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !progressIndicator.IsProcessing; });

            // create workspace animation panel
            dispManager.AddChild(workspaceAnimPanel = new GLGuiPanel(new Point(workPanel.bounds.Right, workPanel.bounds.Y), new Size(dispManager.bounds.Width - workPanel.bounds.Right, dispManager.bounds.Height), GLGuiAnchor.Right | GLGuiAnchor.Top | GLGuiAnchor.VResizeConstant | GLGuiAnchor.HResizePercent, GLGuiColorDesc.Transparent, false, true));
            // Animation range for this panel: its width grows from the starting width to the full
            // display width.
            workspaceAnimPanelWidthStart = workspaceAnimPanel.bounds.Width;
            workspaceAnimPanelWidthEnd = dispManager.bounds.Width;
            workspaceAnimPanelXStart = workspaceAnimPanel.bounds.X;
            // Its X moves from the work panel's right edge to the display's X, so at the end it
            // covers the space the work panel leaves.
            workspaceAnimPanelXEnd = dispManager.bounds.X;
            // "Please enter valid license key to activate" label
            workspaceAnimPanel.AddChild(tmpLabel = new GLGuiLabel(progressLabelFont,
                new Point(workspaceAnimPanel.bounds.X + workspaceAnimPanel.bounds.Width / 2 - 175, dispManager.bounds.Height / 2 - 15),
                new Size(350, 30), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultButton, true));
            // Three messages share one 350-by-30 slot centered at mid-height. This one shows when
            // there is neither a key nor a trial.
            tmpLabel.SetString("( Activate to continue )", true);
            tmpLabel.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });
            // "Open something to get started" label
            workspaceAnimPanel.AddChild(tmpLabel = new GLGuiLabel(progressLabelFont,
                new Point(workspaceAnimPanel.bounds.X + workspaceAnimPanel.bounds.Width / 2 - 175, dispManager.bounds.Height / 2 - 15),
                new Size(350, 30), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultButton, true));
            // Shown with a key or trial, an empty project and no processing.
            tmpLabel.SetString("( Open something to get started )", true);
            tmpLabel.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial && MTProject.active.isEmpty && !progressIndicator.IsProcessing; });
            // "Working..." message
            workspaceAnimPanel.AddChild(tmpLabel = new GLGuiLabel(progressLabelFont,
                new Point(workspaceAnimPanel.bounds.X + workspaceAnimPanel.bounds.Width / 2 - 175, dispManager.bounds.Height / 2 - 15),
                new Size(350, 30), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultButton, true));
            // Shown while processing with an empty project.
            tmpLabel.SetString("( Working... )", true);
            tmpLabel.visibleTest = new GLGuiControl.visibleTestFn(() => { return MTProject.active.isEmpty && progressIndicator.IsProcessing; });

            // animation play button
            int buttonSize = 17;
            img = Properties.Resources.playBtn;
            // Play and pause occupy the same spot and swap on workspace.animatingCamera. The spot
            // is at center - (14 × 17) / 2 + 10 = center - 109. Both hide in the 2D display and
            // for empty projects.
            control = workspaceAnimPanel.AddChild(new GLGuiButton(img, new GLGuiControl.guiCallback(() => { MindTexWindow.main.workspace.ToggleAnimateCamera(); }), new Point(workspaceAnimPanel.bounds.X + workspaceAnimPanel.bounds.Width / 2 - (14 * buttonSize) / 2 + 10, inArrowBtn.placementPos.Y + (inArrowBtn.originalSize.Height - buttonSize) / 2 + 50), new Size(16, buttonSize), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultButton, 16, true, true));
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MindTexWindow.main.workspace.animatingCamera && !MTProject.active.show2DDisplay.value && !MTProject.active.isEmpty; });
            // animation pause button
            img = Properties.Resources.pauseBtn;
            control = workspaceAnimPanel.AddChild(new GLGuiButton(img, new GLGuiControl.guiCallback(() => { MindTexWindow.main.workspace.ToggleAnimateCamera(); }), new Point(workspaceAnimPanel.bounds.X + workspaceAnimPanel.bounds.Width / 2 - (14 * buttonSize) / 2 + 10, inArrowBtn.placementPos.Y + (inArrowBtn.originalSize.Height - buttonSize) / 2 + 50), new Size(16, buttonSize), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultButton, 16, true, true));
            // The pause button shows only while the camera animates.
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.workspace.animatingCamera && !MTProject.active.show2DDisplay.value && !MTProject.active.isEmpty; });
            // 2D display button
            img = Properties.Resources._2dIcon;
            // The 2D and 3D buttons share a spot at center - 119 / 2 + 10 = center - 49 after int
            // division, and are (int)(17 × 1.8) = 30 wide. Both toggle show2DDisplay, so the 2D
            // icon shows while the view is 3D and the 3D icon while it is 2D.
            control = workspaceAnimPanel.AddChild(new GLGuiButton(img, new GLGuiControl.guiCallback(() => { MTProject.active.show2DDisplay.value = !MTProject.active.show2DDisplay.value; }), new Point(workspaceAnimPanel.bounds.X + workspaceAnimPanel.bounds.Width / 2 - (7 * buttonSize) / 2 + 10, inArrowBtn.placementPos.Y + (inArrowBtn.originalSize.Height - buttonSize) / 2 + 50), new Size((int)(buttonSize * 1.8), buttonSize), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultButton, 16, true, true));
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MTProject.active.show2DDisplay.value && !MTProject.active.isEmpty; });
            // 3D display button
            img = Properties.Resources._3dIcon;
            control = workspaceAnimPanel.AddChild(new GLGuiButton(img, new GLGuiControl.guiCallback(() => { MTProject.active.show2DDisplay.value = !MTProject.active.show2DDisplay.value; }), new Point(workspaceAnimPanel.bounds.X + workspaceAnimPanel.bounds.Width / 2 - (7 * buttonSize) / 2 + 10, inArrowBtn.placementPos.Y + (inArrowBtn.originalSize.Height - buttonSize) / 2 + 50), new Size((int)(buttonSize * 1.8), buttonSize), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultButton, 16, true, true));
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return MTProject.active.show2DDisplay.value && !MTProject.active.isEmpty; });
            // reset project button
            img = Properties.Resources.resetParams;
            // Reset sits at center + 17 / 2 + 10 = center + 18, one pixel lower than the others.
            // It resets the view zoom and re-renders without refreshing.
            control = workspaceAnimPanel.AddChild(new GLGuiButton(img, new GLGuiControl.guiCallback(() => { MTProject.active.ResetViewZoom(); MindTexWindow.main.Render(false); }), new Point(workspaceAnimPanel.bounds.X + workspaceAnimPanel.bounds.Width / 2 + buttonSize / 2 + 10, inArrowBtn.placementPos.Y + (inArrowBtn.originalSize.Height - buttonSize) / 2 + 51), new Size(buttonSize, buttonSize), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultButton, 16, true, true));
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MTProject.active.isEmpty; });
            // start animating the UVs
            buttonSize = 15;
            img = Properties.Resources.uvPlayBtn;
            control = workspaceAnimPanel.AddChild(new GLGuiButton(img, new GLGuiControl.guiCallback(() => { MindTexWindow.main.workspace.ToggleAnimateUVs(); }), new Point(workspaceAnimPanel.bounds.X + workspaceAnimPanel.bounds.Width / 2 + buttonSize * 4 + 10, inArrowBtn.placementPos.Y + (inArrowBtn.originalSize.Height - buttonSize) / 2 + 50), new Size(buttonSize * 3, buttonSize), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultButton, 16, true, true));
            // Starting UV animation is offered only in 3D with a project open and UVs not already
            // animating.
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MindTexWindow.main.workspace.animatingUvs && !MTProject.active.show2DDisplay.value && !MTProject.active.isEmpty; });
            // stop animating the UVs
            img = Properties.Resources.uvPauseBtn;
            // Stopping also sets animatedUVOffset to zero, so the texture goes back to its
            // unscrolled position. The start button leaves the offset as it is.
            control = workspaceAnimPanel.AddChild(new GLGuiButton(img, new GLGuiControl.guiCallback(() => { MindTexWindow.main.workspace.ToggleAnimateUVs(); MindTexWindow.main.workspace.animatedUVOffset = Vector2.Zero; }), new Point(workspaceAnimPanel.bounds.X + workspaceAnimPanel.bounds.Width / 2 + buttonSize * 4 + 10, inArrowBtn.placementPos.Y + (inArrowBtn.originalSize.Height - buttonSize) / 2 + 50), new Size(buttonSize * 3, buttonSize), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Bottom, GLGuiColorDesc.DefaultButton, 16, true, true));
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.workspace.animatingUvs && !MTProject.active.show2DDisplay.value && !MTProject.active.isEmpty; });
            
            // local variables for open new project panel display
			int panelY = browsePanel.bounds.Top;
            // The clipboard is sampled once, here. The result sets the starting visibility of the
            // three paste buttons and picks between the two stored Y positions for the Or label
            // and the empty project button.
            bool hasClipboardImage = anyImageClipboardData();

            #region Open Base Image Panel

            // if user doesn't have a license key, ask for one
            control = openBaseImagePanel.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont,
                new Point(openBaseImagePanel.bounds.X + openBaseImagePanel.bounds.Width / 2 - 170, openBaseImagePanel.bounds.Y + 30),
                new Size(340, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Enter License Key:", new Point(0, 0), true);
            // Shown only when both flags are false, that is with neither a valid key nor a trial.
            // The key entry, Activate, "Or..." and trial controls share this condition.
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MindTexWindow.main.hasValidLicenseKey && !MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });
            // text entry panel for license key
            control = openBaseImagePanel.AddChild(new GLGuiTextEntry(medMenuLabelFont, 128, ref licenseKeyEntryString,
                new Point(openBaseImagePanel.bounds.X + openBaseImagePanel.bounds.Width / 2 - 150, control.bounds.Bottom + 10),
                new Size(300, 22), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, colorDesc, null, true));
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MindTexWindow.main.hasValidLicenseKey && !MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });
            // button for connecting / activating the license key
            control = openBaseImagePanel.AddChild(new GLGuiButton(0, tryConnectActivateLicense,
                new Point(openBaseImagePanel.bounds.X + openBaseImagePanel.bounds.Width / 2 - 50, control.bounds.Bottom + 15),
                new Size(100, 22), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.BlankButton, 0, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(control.bounds.X, control.bounds.Y + 2), new Size(control.bounds.Width, control.bounds.Height), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Activate", true);
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MindTexWindow.main.hasValidLicenseKey && !MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });
            // label
            control = openBaseImagePanel.AddChild(tmpLabel = new GLGuiLabel(menuLabelFont, 
                new Point(openBaseImagePanel.bounds.X + openBaseImagePanel.bounds.Width / 2 - 150, control.bounds.Bottom + 45),
                new Size(300, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Or...", new Point(0, 0), true);
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MindTexWindow.main.hasValidLicenseKey && !MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });
            // button to connect to usage server for trial
            control = openBaseImagePanel.AddChild(new GLGuiButton(0, tryConnectTrialServer,
                new Point(openBaseImagePanel.bounds.X + openBaseImagePanel.bounds.Width / 2 - 150, control.bounds.Bottom + 15),
                new Size(300, 22), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.BlankButton, 0, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(control.bounds.X, control.bounds.Y + 2), new Size(control.bounds.Width, control.bounds.Height), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Use 30-Day Trial", true);
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return !MindTexWindow.main.hasValidLicenseKey && !MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });

            // load diffuse base image from file
            icon = Properties.Resources.diffFromFileIcon;
            // The open buttons stand in three columns at one quarter, one half and three quarters
            // of the page width, each shifted by -iconWidth / 2 + 20: diffuse, height and normal.
            // Each button is drawn at half its icon's pixel size. Each passes a dialog title and
            // its MapType to openNewProjFileCallback.
            control = openBaseImagePanel.AddChild(openDiffBtn = new GLGuiButton(icon, new GLGuiControl.guiCallback(() => { openNewProjFileCallback("Open Diffuse Base Image", MapType.Diffuse, true); }), new Point(openBaseImagePanel.bounds.X + openBaseImagePanel.originalSize.Width / 4 - icon.Width / 2 + 20, panelY + 15), new Size(icon.Width / 2, icon.Height / 2), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, 20, true, true));
            // Captions are 300-wide labels centered on their button, 4 pixels below it.
            control.AddChild(tmpLabel = new GLGuiLabel(statusLabelFont, new Point(control.placementPos.X + control.originalSize.Width / 2 - 150, control.bounds.Y + control.bounds.Height + 4), new Size(300, 20), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Open Diffuse", new Point(0, 0), true);
            // The open buttons need a key or trial but do not depend on the clipboard.
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });
            // load diffuse base image from clipboard button
            icon = Properties.Resources.diffFromClipboardIcon;
            // Each paste button sits 35 pixels below the open button in its column and calls
            // pasteNewProjCallback with that column's MapType.
            control = openBaseImagePanel.AddChild(pasteDiffBtn = new GLGuiButton(icon, new GLGuiControl.guiCallback(() => { pasteNewProjCallback(MapType.Diffuse, true); }), new Point(control.placementPos.X, control.bounds.Bottom + 35), new Size(icon.Width / 2, icon.Height / 2), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, 20, true, true));
            control.AddChild(tmpLabel = new GLGuiLabel(statusLabelFont, new Point(control.placementPos.X + control.originalSize.Width / 2 - 150, control.bounds.Y + control.bounds.Height + 4), new Size(300, 20), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Paste Diffuse", new Point(0, 0), true);
            // Starting visibility comes from the clipboard sample. The visibleTest set after it
            // adds the key-or-trial condition.
            control.visible = hasClipboardImage;
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });
            // load height base image from file button
            icon = Properties.Resources.heightFromFileIcon;
            // Middle column: height.
            control = openBaseImagePanel.AddChild(openHeightBtn = new GLGuiButton(icon, new GLGuiControl.guiCallback(() => { openNewProjFileCallback("Open Height Base Image", MapType.Height, true); }), new Point(openBaseImagePanel.bounds.X + openBaseImagePanel.originalSize.Width / 2 - icon.Width / 2 + 20, panelY + 15), new Size(icon.Width / 2, icon.Height / 2), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, 20, true, true));
            control.AddChild(tmpLabel = new GLGuiLabel(statusLabelFont, new Point(control.placementPos.X + control.originalSize.Width / 2 - 150, control.bounds.Y + control.bounds.Height + 4), new Size(300, 20), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Open Height", new Point(0, 0), true);
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });
            // load height base image from clipboard button
            icon = Properties.Resources.heightFromClipboardIcon;
            control = openBaseImagePanel.AddChild(pasteHeightBtn = new GLGuiButton(icon, new GLGuiControl.guiCallback(() => { pasteNewProjCallback(MapType.Height, true); }), new Point(control.placementPos.X, control.bounds.Bottom + 35), new Size(icon.Width / 2, icon.Height / 2), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, 20, true, true));
            control.AddChild(tmpLabel = new GLGuiLabel(statusLabelFont, new Point(control.placementPos.X + control.originalSize.Width / 2 - 150, control.bounds.Y + control.bounds.Height + 4), new Size(300, 20), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Paste Height", new Point(0, 0), true);
            control.visible = hasClipboardImage;
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });
            // load normal base image from file button
            icon = Properties.Resources.normFromFileIcon;
            // Right column: normal, at 3 × Width / 4.
            control = openBaseImagePanel.AddChild(openNormBtn = new GLGuiButton(icon, new GLGuiControl.guiCallback(() => { openNewProjFileCallback("Open Normal Base Image", MapType.Normal, true); }), new Point(openBaseImagePanel.bounds.X + 3 * openBaseImagePanel.originalSize.Width / 4 - icon.Width / 2 + 20, panelY + 15), new Size(icon.Width / 2, icon.Height / 2), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, 20, true, true));
            control.AddChild(tmpLabel = new GLGuiLabel(statusLabelFont, new Point(control.placementPos.X + control.originalSize.Width / 2 - 150, control.bounds.Y + control.bounds.Height + 4), new Size(300, 20), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Open Normal", new Point(0, 0), true);
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });
            // load normal base image from clipboard button
            icon = Properties.Resources.normFromClipboardIcon;
			// Captured before the paste normal button replaces control, so it holds the bottom of
			// the open row. The layout uses it when the paste row is hidden.
			int openButtonsBottom = control.bounds.Bottom;
            control = openBaseImagePanel.AddChild(pasteNormBtn = new GLGuiButton(icon, new GLGuiControl.guiCallback(() => { pasteNewProjCallback(MapType.Normal, true); }), new Point(control.placementPos.X, control.bounds.Bottom + 35), new Size(icon.Width / 2, icon.Height / 2), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, 20, true, true));
            control.AddChild(tmpLabel = new GLGuiLabel(statusLabelFont, new Point(control.placementPos.X + control.originalSize.Width / 2 - 150, control.bounds.Y + control.bounds.Height + 4), new Size(300, 20), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Paste Normal", new Point(0, 0), true);
            control.visible = hasClipboardImage;
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });
            // label 1 (: "OR")
			orLabelYPos0 = control.bounds.Bottom + 55;
			orLabelYPos1 = openButtonsBottom + 55;
			// Both candidates stay in fields. The one used now depends on hasClipboardImage.
			control = openBaseImagePanel.AddChild(openBaseImagePanelOrLabel = new GLGuiLabel(menuLabelFont, new Point(openBaseImagePanel.bounds.Width / 2 - 150 + 20, (hasClipboardImage ? orLabelYPos0 : orLabelYPos1)), new Size(300, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            openBaseImagePanelOrLabel.SetString("Or...", new Point(0, 0), true);
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });
			// The empty project button sits 20 (the label height) + 25 = 45 below each candidate.
			// That gives 400 or 300 in the example above.
			blankProjYPos0 = orLabelYPos0 + control.bounds.Height + 25;
			blankProjYPos1 = orLabelYPos1 + control.bounds.Height + 25;
			// create a blank image (A build without generation button)
			icon = Properties.Resources.fileIconLarge;
            // Centered at half the page width with the same +20 offset. It calls
            // createEmptyProj(true) for the project the caption calls "(No Generation)".
            control = openBaseImagePanel.AddChild(blankProjBtn = new GLGuiButton(icon, new GLGuiControl.guiCallback(() => { createEmptyProj(true); }), new Point(openBaseImagePanel.bounds.X + openBaseImagePanel.originalSize.Width / 2 - icon.Width / 2 + 20, hasClipboardImage ? blankProjYPos0 : blankProjYPos1), new Size(icon.Width / 2, icon.Height / 2), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, 20, true, true));
            control.AddChild(tmpLabel = new GLGuiLabel(statusLabelFont, new Point(control.placementPos.X + control.originalSize.Width / 2 - 150, control.bounds.Y + control.bounds.Height + 4), new Size(300, 35), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            // The caption has two lines, so its label is 35 tall instead of 20.
            tmpLabel.SetString("  Empty Project\n(No Generation)", new Point(0, 0), true);
            control.visibleTest = new GLGuiControl.visibleTestFn(() => { return MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial; });
            openBaseImagePanel.AddChild(new GLGuiLabel(statusLabelFont, new Point(0, blankProjYPos0 + control.bounds.Height + 20), new Size(300, 20), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));

            #endregion

            #region Map Export Settings

            // setup map export settings panel
            int valSpacing = 8;
            GLGuiPanel subPanel;
            // The table's sub panel sits 60 pixels below the page top and is 215 tall. Its minimum
            // size is fixed at its starting size.
            mapExportSettingsPanel.AddChild(subPanel = new GLGuiPanel(new Point(mapExportSettingsPanel.bounds.X, mapExportSettingsPanel.bounds.Y + 60), new Size(mapExportSettingsPanel.bounds.Width, 215), GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, colorDesc, false, true));
            subPanel.minControlSize = subPanel.bounds.Size;
            // Column headers chain left to right, each 8 pixels past the previous label's right
            // edge. With widths 65, 75, 140, 40, 40, 40 and 40, and X0 = page X + 16, they start
            // at X0, +73, +156, +304, +352, +400 and +448. The asterisks refer to the note at the
            // page bottom.
            subPanel.AddChild(tmpLabel = new GLGuiLabel(contextMenuLabelFont, new Point(mapExportSettingsPanel.bounds.X + 16, mapExportSettingsPanel.bounds.Y + 35), new Size(65, 20), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Enabled*", true, true);
            subPanel.AddChild(tmpLabel = new GLGuiLabel(contextMenuLabelFont, new Point(tmpLabel.bounds.Right + valSpacing, mapExportSettingsPanel.bounds.Y + 35), new Size(75, 20), tmpLabel.anchor, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Format", true, true);
            subPanel.AddChild(tmpLabel = new GLGuiLabel(contextMenuLabelFont, new Point(tmpLabel.bounds.Right + valSpacing, mapExportSettingsPanel.bounds.Y + 35), new Size(140, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Channel Generation", true, true);
            subPanel.AddChild(tmpLabel = new GLGuiLabel(contextMenuLabelFont, new Point(tmpLabel.bounds.Right + valSpacing, mapExportSettingsPanel.bounds.Y + 35), new Size(40, 20), GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Prefix*", true, true);
            subPanel.AddChild(tmpLabel = new GLGuiLabel(contextMenuLabelFont, new Point(tmpLabel.bounds.Right + valSpacing, mapExportSettingsPanel.bounds.Y + 35), new Size(40, 20), tmpLabel.anchor, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Suffix*", true, true);
            subPanel.AddChild(tmpLabel = new GLGuiLabel(contextMenuLabelFont, new Point(tmpLabel.bounds.Right + valSpacing, mapExportSettingsPanel.bounds.Y + 35), new Size(40, 20), tmpLabel.anchor, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Width", true, true);
            subPanel.AddChild(tmpLabel = new GLGuiLabel(contextMenuLabelFont, new Point(tmpLabel.bounds.Right + valSpacing, mapExportSettingsPanel.bounds.Y + 35), new Size(40, 20), tmpLabel.anchor, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Height", true, true);
            // lastTextEntry threads Tab focus through the whole table. Within a row it goes
            // channel, prefix, suffix, width, height, then on to the next row's channel entry.
            GLGuiTextEntry tmpTextEntry = null, lastTextEntry = null;
			string[] formatItems;
			GLGuiDropDown tmpDropDown;
			// One row per map slot name. Each row holds a check button, a format dropdown and five
			// text entries, all bound to index i of the project's arrays.
			for (int i = 0; i < MTProject.MapSlotStrings.Length; i++)
			{
				// The headers sit at Y + 35 and slot 0 sits at Y + 45 + 25 = Y + 70,
				// with each further slot 25 lower.
				int rowOffset = (i + 1) * 25;

                // create check boxes and labels
                control = subPanel.AddChild(new GLGuiCheckButton(0, ref MTProject.active.mapSlotsEnabled[i], new Point(mapExportSettingsPanel.bounds.X + 16, mapExportSettingsPanel.bounds.Y + 45 + rowOffset), new Size(65, 20), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.BlankButton, 0, (BoolVal val) => { MTProject.active.changedSinceLastSave = true; UpdateInfoLabel(); }, true));
                // The slot name label covers the whole check button, so clicking the name toggles
                // it.
                control.AddChild(tmpLabel = new GLGuiLabel(contextMenuLabelFont, control.placementPos, control.originalSize, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
                tmpLabel.SetString(MTProject.MapSlotStrings[i], true, true);
				// create drop down for map export format
				formatItems = new string[] { "RGBA", "RGB", "Gray" };
				// Declared inside the loop, so each dropdown's callback captures its own slot's
				// IntVal. The callback writes the value and marks the project changed only when
				// the index differs, so picking the current item again changes nothing.
				IntVal tmpIntVal = MTProject.active.mapExportFormat[i];
                // The dropdown starts at the format index stored in the project and is 75 wide. It
                // is also kept in mapExportFormatDropDowns for the reset handler.
                subPanel.AddChild(tmpDropDown = mapExportFormatDropDowns[i] = new GLGuiDropDown(0, formatItems, MTProject.active.mapExportFormat[i].value,
    				(int itemIndex, string itemName) =>
    				{
    					if (tmpIntVal.value != itemIndex)
    					{
    						tmpIntVal.value = itemIndex;
    						MTProject.active.changedSinceLastSave = true;
    					}
    				},
					new Point(tmpLabel.bounds.Right + valSpacing, mapExportSettingsPanel.bounds.Y + 45 + rowOffset), new Size(75, 20), GLGuiAnchor.Left | GLGuiAnchor.Top, colorDesc, 0, true));
				// The arrow is centered against the dropdown's originalSize height and
				// right-aligned 8 pixels in, like the header dropdowns.
				tmpDropDown.AddChild(new GLGuiImage(dropDownArrow.imageHandle, new Point(tmpDropDown.bounds.Right - dropDownArrow.originalSize.Width - 8, tmpDropDown.bounds.Bottom - dropDownArrow.originalSize.Height - (tmpDropDown.originalSize.Height - dropDownArrow.originalSize.Height) / 2), dropDownArrow.originalSize, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
                tmpDropDown.AddChild(tmpLabel = new GLGuiLabel(labelFont, new Point(tmpDropDown.placementPos.X + 8, tmpDropDown.placementPos.Y + 4), new Size(tmpDropDown.originalSize.Width - 10, tmpDropDown.originalSize.Height - 4), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
                tmpDropDown.dropDownLabel = tmpLabel;
				// Shows the name of the starting index, which comes from the project's stored
				// format.
				tmpLabel.SetString(formatItems[tmpDropDown.selectedItem], false, true);

				// create text box for map export channel generation string
				control = subPanel.AddChild(tmpTextEntry = new GLGuiTextEntry(labelFont, 32, ref MTProject.active.mapExportChannelGeneration[i], new Point(tmpLabel.bounds.Right + valSpacing, mapExportSettingsPanel.bounds.Y + 45 + rowOffset), new Size(140, 20), GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizePercent, colorDesc, new GLGuiControl.guiCallback(() => { MTProject.active.changedSinceLastSave = true; }), true));
				tmpTextEntry.parentScrollPanel = browsePanel;
				// Links the previous entry, either earlier in this row or at the end of the last
				// row, to this one. Row 0's first entry has nothing before it.
				if (lastTextEntry != null) lastTextEntry.nextTextEntryOnTab = tmpTextEntry;
				lastTextEntry = tmpTextEntry;

				// create text box for map export prefix string
                control = subPanel.AddChild(tmpTextEntry = new GLGuiTextEntry(labelFont, 6, ref MTProject.active.mapExportPrefix[i], new Point(control.bounds.Right + valSpacing, mapExportSettingsPanel.bounds.Y + 45 + rowOffset), new Size(40, 20), GLGuiAnchor.Right | GLGuiAnchor.Top, colorDesc, new GLGuiControl.guiCallback(() => { MTProject.active.changedSinceLastSave = true; }), true));
				tmpTextEntry.parentScrollPanel = browsePanel;
				if (lastTextEntry != null) lastTextEntry.nextTextEntryOnTab = tmpTextEntry;
				lastTextEntry = tmpTextEntry;

				// create text box for map export suffix string
                control = subPanel.AddChild(tmpTextEntry = new GLGuiTextEntry(labelFont, 6, ref MTProject.active.mapExportSuffix[i], new Point(control.bounds.Right + valSpacing, mapExportSettingsPanel.bounds.Y + 45 + rowOffset), new Size(40, 20), GLGuiAnchor.Right | GLGuiAnchor.Top, colorDesc, new GLGuiControl.guiCallback(() => { MTProject.active.changedSinceLastSave = true; }), true));
				tmpTextEntry.parentScrollPanel = browsePanel;
				if (lastTextEntry != null) lastTextEntry.nextTextEntryOnTab = tmpTextEntry;
				lastTextEntry = tmpTextEntry;

				// create text box for map export width
                control = subPanel.AddChild(tmpTextEntry = new GLGuiTextEntry(labelFont, 6, ref MTProject.active.mapExportWidths[i], new Point(control.bounds.Right + valSpacing, mapExportSettingsPanel.bounds.Y + 45 + rowOffset), new Size(40, 20), GLGuiAnchor.Right | GLGuiAnchor.Top, colorDesc, new GLGuiControl.guiCallback(() => { MTProject.active.changedSinceLastSave = true; }), true));
				tmpTextEntry.parentScrollPanel = browsePanel;
				if (lastTextEntry != null) lastTextEntry.nextTextEntryOnTab = tmpTextEntry;
				lastTextEntry = tmpTextEntry;

                // create text box for map export height
                control = subPanel.AddChild(tmpTextEntry = new GLGuiTextEntry(labelFont, 6, ref MTProject.active.mapExportHeights[i], new Point(control.bounds.Right + valSpacing, mapExportSettingsPanel.bounds.Y + 45 + rowOffset), new Size(40, 20), GLGuiAnchor.Right | GLGuiAnchor.Top, colorDesc, new GLGuiControl.guiCallback(() => { MTProject.active.changedSinceLastSave = true; }), true));
				tmpTextEntry.parentScrollPanel = browsePanel;
				if (lastTextEntry != null) lastTextEntry.nextTextEntryOnTab = tmpTextEntry;
				lastTextEntry = tmpTextEntry;
			}

            // After the loop, control holds the last row's height entry. The two buttons sit 35
            // below it, each 200 wide, with a 10-pixel gap centered on the page at center - 205
            // and center + 5.
            control = mapExportSettingsPanel.AddChild(new GLGuiButton(0,
				new GLGuiControl.guiCallback(() =>
				{
					// Hides the page and re-renders. Unlike the header's back button, this one
					// does not call updateMapThumbnail.
					mapExportSettingsPanel.visible = false;
					MindTexWindow.main.Render(false);
				}),
                new Point(mapExportSettingsPanel.bounds.X + mapExportSettingsPanel.bounds.Width / 2 - 200 - 5, control.bounds.Bottom + 35), new Size(200, 22), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, colorDesc, 0, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("< Back", true);
            control = mapExportSettingsPanel.AddChild(new GLGuiButton(0,
				new GLGuiControl.guiCallback(() =>
				{
					// Asks first. On Yes, ResetMapExportSettings(false) resets the project's
					// values. Each format dropdown then gets the new index and redraws its label,
					// because a dropdown keeps its own selectedItem.
					if (System.Windows.Forms.MessageBox.Show("Reset Map Export Settings values to defaults?", "Reset Map Export Settings", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						MTProject.active.ResetMapExportSettings(false);
						for (int i = 0; i < mapExportFormatDropDowns.Length; i++)
						{
							mapExportFormatDropDowns[i].selectedItem = MTProject.active.mapExportFormat[i].value;
							mapExportFormatDropDowns[i].ForceUpdateLabel();
						}
						// The reset counts as an edit, so the project is marked changed before the
						// re-render.
						MTProject.active.changedSinceLastSave = true;
						MindTexWindow.main.Render(false);
					}
				}),
                new Point(mapExportSettingsPanel.bounds.X + mapExportSettingsPanel.bounds.Width / 2 + 5, control.bounds.Y), new Size(200, 22), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, colorDesc, 0, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Reset All Values", true);
            // Note label 35 pixels below the buttons, explaining the asterisked columns.
            mapExportSettingsPanel.AddChild(tmpLabel = new GLGuiLabel(smallMenuLabelFont, new Point(mapExportSettingsPanel.bounds.X + mapExportSettingsPanel.bounds.Width / 2 - 125, control.bounds.Bottom + 35), new Size(250, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("*Only applies when saving all maps", true, true);
            mapExportSettingsPanel.AddChild(new GLGuiLabel(statusLabelFont, new Point(0, blankProjYPos0 + control.bounds.Height + 20), new Size(300, 20), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));

            #endregion

            #region Model Settings

            // The Model page grid has two columns of 150-by-22 buttons. The left column is at page
            // X + 105 and the right at page X + 150 + 10 + 105 = +265. smallSpace is the 5-pixel
            // gap between rows and smallSpaceY the 10-pixel gap between columns.
            Size gridButtonSize = new Size(150, 22);
			int spaceBetweenButtons = 105;
			int smallSpace = 5;
			int smallSpaceY = 10;
			GLGuiAnchor gridAnchor = GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top;
			GLGuiColorDesc gridColorDesc = GLGuiColorDesc.BlankButton;
			// All six state colors start at gray 44. The assignment after it darkens the hover and
			// click backgrounds to translucent black.
			gridColorDesc.clickColor = gridColorDesc.clickBgColor = gridColorDesc.hoverColor = gridColorDesc.hoverBgColor = gridColorDesc.idleColor = gridColorDesc.idleBgColor = Color.FromArgb(44, 44, 44);
			gridColorDesc.clickBgColor = gridColorDesc.hoverBgColor = Color.FromArgb(65, Color.Black);
			// Picking "Import Custom..." runs openCustomModel and leaves displayModelName and
			// prevMeshSelectionSS unchanged. Any other pick stores the selector's label as
			// displayModelName, records the selector and marks the project changed, so the label
			// strings double as model names. Both paths refresh the model info label and
			// re-render.
			GLGuiSingleSelect.guiSingleSelectCallback onMeshSelectionChange = new GLGuiSingleSelect.guiSingleSelectCallback((string sel, GLGuiSingleSelect ss) =>
			{
				if (sel == "Import Custom...") openCustomModel();
				else
				{
					MTProject.active.displayModelName = sel;
					prevMeshSelectionSS = ss;
					MTProject.active.changedSinceLastSave = true;
				}
				UpdateMeshInfoLabel();
				MindTexWindow.main.Render(false);
			});

            // create render mesh selector
            control = menuHeaderPanel;
            // add sphere option
            label = "Sphere";
            // Options come in pairs, one pair per row. Even indices go in the left column and odd
            // ones in the right at the same Y. Each new left item starts 5 pixels below the
            // previous row.
            control = meshPanel.AddChild(meshSingleSelects[0] = new GLGuiSingleSelect(0, label, ref meshToUseSelection, new Point(meshPanel.bounds.X + spaceBetweenButtons, control.bounds.Bottom + 15), gridButtonSize, gridAnchor, gridColorDesc, 0, onMeshSelectionChange, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
			// add teapot option
            label = "Teapot";
            // The right column takes control's Y, which is the left item of the same row.
            control = meshPanel.AddChild(meshSingleSelects[1] = new GLGuiSingleSelect(0, label, ref meshToUseSelection, new Point(meshPanel.bounds.X + gridButtonSize.Width + smallSpaceY + spaceBetweenButtons, control.bounds.Y), gridButtonSize, gridAnchor, gridColorDesc, 0, onMeshSelectionChange, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
			// add box option
            label = "Box";
            control = meshPanel.AddChild(meshSingleSelects[2] = new GLGuiSingleSelect(0, label, ref meshToUseSelection, new Point(meshPanel.bounds.X + spaceBetweenButtons, control.bounds.Bottom + smallSpace), gridButtonSize, gridAnchor, gridColorDesc, 0, onMeshSelectionChange, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
			// add smooth box option
            label = "Smooth Box";
            control = meshPanel.AddChild(meshSingleSelects[3] = new GLGuiSingleSelect(0, label, ref meshToUseSelection, new Point(meshPanel.bounds.X + gridButtonSize.Width + smallSpaceY + spaceBetweenButtons, control.bounds.Y), gridButtonSize, gridAnchor, gridColorDesc, 0, onMeshSelectionChange, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
			// add cylinder option
            label = "Cylinder";
            control = meshPanel.AddChild(meshSingleSelects[4] = new GLGuiSingleSelect(0, label, ref meshToUseSelection, new Point(meshPanel.bounds.X + spaceBetweenButtons, control.bounds.Bottom + smallSpace), gridButtonSize, gridAnchor, gridColorDesc, 0, onMeshSelectionChange, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
			// add smooth cylinder option
            label = "Smooth Cylinder";
            control = meshPanel.AddChild(meshSingleSelects[5] = new GLGuiSingleSelect(0, label, ref meshToUseSelection, new Point(meshPanel.bounds.X + gridButtonSize.Width + smallSpaceY + spaceBetweenButtons, control.bounds.Y), gridButtonSize, gridAnchor, gridColorDesc, 0, onMeshSelectionChange, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
			// add terrain patch A option
            label = "Terrain Patch A";
            control = meshPanel.AddChild(meshSingleSelects[6] = new GLGuiSingleSelect(0, label, ref meshToUseSelection, new Point(meshPanel.bounds.X + spaceBetweenButtons, control.bounds.Bottom + smallSpace), gridButtonSize, gridAnchor, gridColorDesc, 0, onMeshSelectionChange, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
			// add terrain patch B option
            label = "Terrain Patch B";
            control = meshPanel.AddChild(meshSingleSelects[7] = new GLGuiSingleSelect(0, label, ref meshToUseSelection, new Point(meshPanel.bounds.X + gridButtonSize.Width + smallSpaceY + spaceBetweenButtons, control.bounds.Y), gridButtonSize, gridAnchor, gridColorDesc, 0, onMeshSelectionChange, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
			// add plane option
            label = "Plane";
            control = meshPanel.AddChild(meshSingleSelects[8] = new GLGuiSingleSelect(0, label, ref meshToUseSelection, new Point(meshPanel.bounds.X + spaceBetweenButtons, control.bounds.Bottom + smallSpace), gridButtonSize, gridAnchor, gridColorDesc, 0, onMeshSelectionChange, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
			// add custom mesh option
            label = "Import Custom...";
            // The last selector's label matches the string the selection callback checks before
            // opening the import dialog.
            control = meshPanel.AddChild(meshSingleSelects[9] = new GLGuiSingleSelect(0, label, ref meshToUseSelection, new Point(meshPanel.bounds.X + gridButtonSize.Width + smallSpaceY + spaceBetweenButtons, control.bounds.Y), gridButtonSize, gridAnchor, gridColorDesc, 0, onMeshSelectionChange, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
			// add custom model options
			control = meshPanel.AddChild(tmpLabel = new GLGuiLabel(menuLabelFont, new Point(meshPanel.bounds.Width / 2 - 150, control.bounds.Bottom + 25), new Size(300, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
			tmpLabel.SetString("Custom Model Import Options:", new Point(0, 0), true);
			label = "Flip UVs";
			// The four import options are check buttons bound by ref to project flags, laid out in
			// the same two-column grid. Toggling one marks the project changed.
			control = meshPanel.AddChild(new GLGuiCheckButton(0, ref MTProject.active.flipModelUVS, new Point(meshPanel.bounds.X + spaceBetweenButtons, control.bounds.Bottom + smallSpace), gridButtonSize, gridAnchor, gridColorDesc, 0, (BoolVal val) => { MTProject.active.changedSinceLastSave = true; }, true));
			control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			tmpLabel.SetString(label, true);
			label = "Invert Faces";
			control = meshPanel.AddChild(new GLGuiCheckButton(0, ref MTProject.active.invertModelFaces, new Point(meshPanel.bounds.X + gridButtonSize.Width + smallSpaceY + spaceBetweenButtons, control.bounds.Y), gridButtonSize, gridAnchor, gridColorDesc, 0, (BoolVal val) => { MTProject.active.changedSinceLastSave = true; }, true));
			control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			tmpLabel.SetString(label, true);
			label = "Auto Scale";
			control = meshPanel.AddChild(new GLGuiCheckButton(0, ref MTProject.active.autoScaleModel, new Point(meshPanel.bounds.X + spaceBetweenButtons, control.bounds.Bottom + smallSpace), gridButtonSize, gridAnchor, gridColorDesc, 0, (BoolVal val) => { MTProject.active.changedSinceLastSave = true; }, true));
			control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			tmpLabel.SetString(label, true);
			label = "Swap Y & Z";
			control = meshPanel.AddChild(new GLGuiCheckButton(0, ref MTProject.active.swapModelYZ, new Point(meshPanel.bounds.X + gridButtonSize.Width + smallSpaceY + spaceBetweenButtons, control.bounds.Y), gridButtonSize, gridAnchor, gridColorDesc, 0, (BoolVal val) => { MTProject.active.changedSinceLastSave = true; }, true));
			control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			tmpLabel.SetString(label, true);

            // create export button and model stats
            control = meshPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(saveCurrentModelToFile), new Point(meshPanel.bounds.X + (gridButtonSize.Width + smallSpaceY) / 2 + spaceBetweenButtons, control.bounds.Bottom + 35), gridButtonSize, gridAnchor, gridColorDesc, 0, true));
            // A 16-by-16 save icon inset 8 pixels right and 3 down, with the caption starting 5
            // pixels after it.
            control.AddChild(iconImage = new GLGuiImage(Properties.Resources.saveBtn, new Point(control.placementPos.X + 8, control.placementPos.Y + 3), new Size(16, 16), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(iconImage.bounds.Right + 5, control.bounds.Y + 1), new Size(control.bounds.Width - iconImage.bounds.Width - 5, gridButtonSize.Height), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Export Mesh...", false, true);
            // A 300-by-300 label for model statistics, starting with only its heading. It is
            // stored in meshStatsLabel.
            control = meshPanel.AddChild(meshStatsLabel = new GLGuiLabel(medMenuLabelFont, new Point(meshPanel.bounds.X + meshPanel.bounds.Width / 2 - 160, control.bounds.Bottom + 35), new Size(300, 300), gridAnchor, GLGuiColorDesc.DefaultButton, true));
            meshStatsLabel.SetString("Current Model Info:", true, false);
            // A 2-by-2 transparent panel 15 pixels below the page's last control, closing off the
            // content. The skybox and utilities pages end the same way.
            meshPanel.AddChild(new GLGuiPanel(new Point(meshPanel.bounds.X, control.bounds.Bottom + 15), new Size(2, 2), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.Transparent, false, true));

            #endregion

            #region View Settings

            // setup view settings panel
            control = menuHeaderPanel;
            // The main view settings sub panel, hidden while the skybox editor is open. The skybox
            // sub panel uses the opposite test, so exactly one of the two is visible on the View
            // page.
            viewPanel.AddChild(subPanel = new GLGuiPanel(viewPanel.placementPos, viewPanel.originalSize, GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, GLGuiColorDesc.Transparent, false, true));
            subPanel.visibleTest = new GLGuiControl.visibleTestFn(() => { return !showEditSkyboxPanel; });
            label = "Draw 2-Sided";
            // Check buttons form two 180-wide columns: the left at center - (180 + 5) = center -
            // 185, the right at center + 5. None passes a callback, so these toggles do not set
            // changedSinceLastSave here.
            control = subPanel.AddChild(new GLGuiCheckButton(0, ref MTProject.active.draw2Sided, new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 - (180 + smallSpaceY / 2), control.bounds.Bottom + 20), new Size(180, gridButtonSize.Height), gridAnchor, gridColorDesc, 0, null, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
            label = "Wireframe Overlay";
            // Right-column items reuse control's Y, and the next row starts 10 pixels below.
            control = subPanel.AddChild(new GLGuiCheckButton(0, ref MTProject.active.showWireframe, new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 + smallSpaceY / 2, control.bounds.Y), new Size(180, gridButtonSize.Height), gridAnchor, gridColorDesc, 0, null, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
            label = "Show Light Indicators";
            control = subPanel.AddChild(new GLGuiCheckButton(0, ref MTProject.active.showLightIndicators, new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 - (180 + smallSpaceY / 2), control.bounds.Bottom + 10), new Size(180, gridButtonSize.Height), gridAnchor, gridColorDesc, 0, null, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
            label = "UI Edge Gradient";
            // Bound to the window's flag rather than the project's, so it switches the three
            // background gradients.
            control = subPanel.AddChild(new GLGuiCheckButton(0, ref MindTexWindow.main.showGradientEdgesInView, new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 + smallSpaceY / 2, control.bounds.Y), new Size(180, gridButtonSize.Height), gridAnchor, gridColorDesc, 0, null, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
            label = "Show Skybox in View";
            control = subPanel.AddChild(new GLGuiCheckButton(0, ref MTProject.active.showSkybox, new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 - (180 + smallSpaceY / 2), control.bounds.Bottom + 10), new Size(180, gridButtonSize.Height), gridAnchor, gridColorDesc, 0, null, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
            label = "Skybox Settings...";
            // Opens the skybox editor page by setting showEditSkyboxPanel.
            control = subPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(() => { showEditSkyboxPanel = true; }), new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 + smallSpaceY / 2, control.bounds.Y), new Size(180, gridButtonSize.Height), gridAnchor, gridColorDesc, 0, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
            // Section header: a 24-tall bar in colorDesc, the shared divider image under it, and a
            // 150-wide title centered 3 pixels down.
            control = subPanel.AddChild(new GLGuiPanel(new Point(subPanel.bounds.X, control.bounds.Bottom + 25), new Size(subPanel.bounds.Width, 24), GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, colorDesc, false, true));
            subPanel.AddChild(new GLGuiImage(hDivider.imageHandle, new Point(control.bounds.X, control.bounds.Bottom), hDivider.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, hDivider.colorDesc, true));
            control = subPanel.AddChild(tmpLabel = new GLGuiLabel(menuLabelFont, new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 - 75, control.bounds.Y + 3), new Size(150, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("UV Tiling:", new Point(0, 0), true);
            // The row label sits 45 pixels left of the title's X and 16 below it.
            control = subPanel.AddChild(tmpLabel = new GLGuiLabel(labelFont, 
                new Point(control.placementPos.X - 45, control.bounds.Bottom + 16), new Size(75, 22), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Scaling", true);
            // Value-only sliders: hideSlider hides the track, leaving the 25-wide "U:" label and a
            // 40-wide value. U sits 50 right of the row label and 8 lower. V sits 80 right of U,
            // because control holds the U slider by then.
            control = subPanel.AddChild(uScalingSlider = new GLGuiSlider(labelFont, "U:", 25, MTProject.active.textureUScaling, 2, null, new Point(control.bounds.Right + 50, control.bounds.Y + 8), 40, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true));
            uScalingSlider.hideSlider = true;
            uScalingSlider.parentScrollPanel = browsePanel;
            // The Tab chain runs U then V for scaling, offset and scroll speed. Each next slider
            // is created inline as the previous one's nextSliderOnTab and added afterwards.
            uScalingSlider.nextSliderOnTab = vScalingSlider = new GLGuiSlider(labelFont, "V:", 25, MTProject.active.textureVScaling, 2, null, new Point(control.bounds.Right + 80, control.bounds.Y), 40, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(vScalingSlider);
            vScalingSlider.hideSlider = true;
            vScalingSlider.parentScrollPanel = browsePanel;
            // Each row label reuses the first row label's X and sits 10 pixels below the previous
            // V slider.
            control = subPanel.AddChild(tmpLabel = new GLGuiLabel(labelFont, new Point(tmpLabel.placementPos.X, control.bounds.Bottom + 10), new Size(75, 22), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Offset", true);
            vScalingSlider.nextSliderOnTab = uOffsetSlider = new GLGuiSlider(labelFont, "U:", 25, MTProject.active.textureUOffset, 2, null, new Point(control.bounds.Right + 50, control.bounds.Y + 8), 40, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(uOffsetSlider);
            uOffsetSlider.hideSlider = true;
            uOffsetSlider.parentScrollPanel = browsePanel;
            uOffsetSlider.nextSliderOnTab = vOffsetSlider = new GLGuiSlider(labelFont, "V:", 25, MTProject.active.textureVOffset, 2, null, new Point(control.bounds.Right + 80, control.bounds.Y), 40, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(vOffsetSlider);
            vOffsetSlider.hideSlider = true;
            vOffsetSlider.parentScrollPanel = browsePanel;
            control = subPanel.AddChild(tmpLabel = new GLGuiLabel(labelFont, new Point(tmpLabel.placementPos.X, control.bounds.Bottom + 10), new Size(75, 22), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Scroll Speed", true);
            vOffsetSlider.nextSliderOnTab = uScrollSlider = new GLGuiSlider(labelFont, "U:", 25, MTProject.active.textureUScrollSpeed, 2, null, new Point(control.bounds.Right + 50, control.bounds.Y + 8), 40, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(uScrollSlider);
            uScrollSlider.hideSlider = true;
            uScrollSlider.parentScrollPanel = browsePanel;
            uScrollSlider.nextSliderOnTab = vScrollSlider = new GLGuiSlider(labelFont, "V:", 25, MTProject.active.textureVScrollSpeed, 2, null, new Point(control.bounds.Right + 80, control.bounds.Y), 40, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(vScrollSlider);
            vScrollSlider.hideSlider = true;
            vScrollSlider.parentScrollPanel = browsePanel;
            // Button size for the tiling reset, 150 by 22.
            Size tmpSize = gridButtonSize;
            tmpSize.Width = 150;
            
            // create reset buttons
            label = "       Reset Tiling";
            // The confirmation defaults to No (Button2). On Yes, ResetTiling resets the project
            // values, each of the six sliders rebuilds its label, and Render(true) redraws.
            control = subPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(() => { if (System.Windows.Forms.MessageBox.Show("Reset Tiling Values?", "Reset Tiling", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes) { MTProject.active.ResetTiling(); uScalingSlider.ForceUpdateSliderLabel(); vScalingSlider.ForceUpdateSliderLabel(); uOffsetSlider.ForceUpdateSliderLabel(); vOffsetSlider.ForceUpdateSliderLabel(); uScrollSlider.ForceUpdateSliderLabel(); vScrollSlider.ForceUpdateSliderLabel(); MindTexWindow.main.Render(true); } }), new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 - tmpSize.Width / 2, control.bounds.Bottom + 25), tmpSize, gridAnchor, gridColorDesc, 0, true));
            // A 14-by-14 reset icon 20 pixels in. The caption's leading spaces keep the full-width
            // centered text clear of it.
            control.AddChild(new GLGuiImage(Properties.Resources.resetParams, new Point(control.placementPos.X + 20, control.placementPos.Y + 3), new Size(14, 14), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
            // Lighting section header in the same bar, divider and title pattern as UV Tiling.
            control = subPanel.AddChild(new GLGuiPanel(new Point(subPanel.bounds.X, control.bounds.Bottom + 25), new Size(subPanel.bounds.Width, 24), GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, colorDesc, false, true));
            subPanel.AddChild(new GLGuiImage(hDivider.imageHandle, new Point(control.bounds.X, control.bounds.Bottom), hDivider.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, hDivider.colorDesc, true));
            control = subPanel.AddChild(tmpLabel = new GLGuiLabel(menuLabelFont, new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 - 75, control.bounds.Y + 3), new Size(150, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Lighting:", new Point(0, 0), true);

            // ambient light color
            label = "Ambient Light";
            // Ambient row: a 120-by-20 panel at page X + 175 holding the caption.
            control = subPanel.AddChild(new GLGuiPanel(new Point(subPanel.bounds.X + spaceBetweenButtons + 40 + 30, control.bounds.Bottom + 20), new Size(120, 20), gridAnchor, GLGuiColorDesc.Transparent, false, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(control.bounds.Location.X, control.bounds.Location.Y + 1), control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString(label, true);
            GLGuiButton colorButton;
            // The color button sits at meshPanel X + 300, which matches subPanel because every
            // page shares the browse panel's X. Its callback reads the three slider fields when
            // clicked, after the statements below have assigned them.
            control = subPanel.AddChild(colorButton = new GLGuiButton(0, new GLGuiControl.guiCallback(() => { pickColor(lightAmbRSlider, lightAmbGSlider, lightAmbBSlider); }), new Point(meshPanel.bounds.X + 100 + 15 + 50 + spaceBetweenButtons + 30, control.bounds.Y + 1), new Size(40, 18), gridAnchor, GLGuiColorDesc.DefaultImage, 0, true));
            // Each color slider's width is (W - 30) / 3 - 110. For W = 520 that is 490 / 3 = 163,
            // minus 110, giving 53, and sliderX = 100 + 26 = 126.
            int sliderW = (subPanel.bounds.Width - 30) / 3 - 110;
            int sliderX = 100 + sliderW / 2;
            GLGuiSlider lastSlider;
            // R, G and B sit at X + 30 + 126, X + 60 + 126 + 53 and X + 90 + 126 + 106, which is
            // +156, +239 and +322 in that example. The color button's colorMulR, G and B take the
            // same project values the sliders edit.
            control = subPanel.AddChild(lastSlider = lightAmbRSlider = new GLGuiSlider(labelFont, "R:", 15, colorButton.colorMulR = MTProject.active.lightAmbientColorR, 3, null, new Point(subPanel.bounds.X + 30 + sliderX, control.bounds.Bottom + 18), sliderW, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true));
            lastSlider.hideSlider = true;
            lastSlider.parentScrollPanel = browsePanel;
            // One Tab chain runs through every lighting slider: ambient R, G, B, light A R, G, B,
            // light B R, G, B, then angle, distance, intensity and ambient intensity. lastSlider
            // carries the link from one section to the next.
            lastSlider.nextSliderOnTab = lightAmbGSlider = new GLGuiSlider(labelFont, "G:", 15, colorButton.colorMulG = MTProject.active.lightAmbientColorG, 3, null, new Point(subPanel.bounds.X + 60 + sliderX + sliderW, control.bounds.Y), sliderW, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(lastSlider = lightAmbGSlider);
            lastSlider.hideSlider = true;
            lastSlider.parentScrollPanel = browsePanel;
            lastSlider.nextSliderOnTab = lightAmbBSlider = new GLGuiSlider(labelFont, "B:", 15, colorButton.colorMulB = MTProject.active.lightAmbientColorB, 3, null, new Point(subPanel.bounds.X + 90 + sliderX + sliderW * 2, control.bounds.Y), sliderW, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(lastSlider = lightAmbBSlider);
            lastSlider.hideSlider = true;
            lastSlider.parentScrollPanel = browsePanel;

            // light A
            label = "Light A";
            // Light A's on/off check button is 100 by 20 at X + 185, 32 pixels below the ambient
            // sliders.
            control = subPanel.AddChild(new GLGuiCheckButton(0, ref MTProject.active.useLightA, new Point(subPanel.bounds.X + spaceBetweenButtons + 50 + 30, control.bounds.Bottom + 32), new Size(100, 20), gridAnchor, gridColorDesc, 0, null, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(control.bounds.Location.X, control.bounds.Location.Y + 1), control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
            // colorButton is switched to this light's button before its sliders are made, so the
            // colorMul values attach to the right button.
            control = subPanel.AddChild(colorButton = new GLGuiButton(0, new GLGuiControl.guiCallback(() => { pickColor(lightARSlider, lightAGSlider, lightABSlider); }), new Point(meshPanel.bounds.X + 100 + 15 + 50 + spaceBetweenButtons + 30, control.bounds.Y + 1), new Size(40, 18), gridAnchor, GLGuiColorDesc.DefaultImage, 0, true));
            // Light A's sliders repeat the ambient row's layout below the check button.
            lastSlider.nextSliderOnTab = lightARSlider = new GLGuiSlider(labelFont, "R:", 15, colorButton.colorMulR = MTProject.active.lightAColorR, 3, null, new Point(subPanel.bounds.X + 30 + sliderX, control.bounds.Bottom + 18), sliderW, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(lastSlider = lightARSlider);
            lastSlider.hideSlider = true;
            lastSlider.parentScrollPanel = browsePanel;
            lastSlider.nextSliderOnTab = lightAGSlider = new GLGuiSlider(labelFont, "G:", 15, colorButton.colorMulG = MTProject.active.lightAColorG, 3, null, new Point(subPanel.bounds.X + 60 + sliderX + sliderW, control.bounds.Y), sliderW, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(lastSlider = lightAGSlider);
            lastSlider.hideSlider = true;
            lastSlider.parentScrollPanel = browsePanel;
            lastSlider.nextSliderOnTab = lightABSlider = new GLGuiSlider(labelFont, "B:", 15, colorButton.colorMulB = MTProject.active.lightAColorB, 3, null, new Point(subPanel.bounds.X + 90 + sliderX + sliderW * 2, control.bounds.Y), sliderW, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(lastSlider = lightABSlider);
            lastSlider.hideSlider = true;
            lastSlider.parentScrollPanel = browsePanel;

            // light B
            label = "Light B";
            // Light B repeats the Light A layout, 32 pixels below Light A's sliders.
            control = subPanel.AddChild(new GLGuiCheckButton(0, ref MTProject.active.useLightB, new Point(subPanel.bounds.X + spaceBetweenButtons + 50 + 30, control.bounds.Bottom + 32), new Size(100, 20), gridAnchor, gridColorDesc, 0, null, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(control.bounds.Location.X, control.bounds.Location.Y + 1), control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
            control = subPanel.AddChild(colorButton = new GLGuiButton(0, new GLGuiControl.guiCallback(() => { pickColor(lightBRSlider, lightBGSlider, lightBBSlider); }), new Point(meshPanel.bounds.X + 100 + 15 + 50 + spaceBetweenButtons + 30, control.bounds.Y + 1), new Size(40, 18), gridAnchor, GLGuiColorDesc.DefaultImage, 0, true));
            lastSlider.nextSliderOnTab = lightBRSlider = new GLGuiSlider(labelFont, "R:", 15, colorButton.colorMulR = MTProject.active.lightBColorR, 3, null, new Point(subPanel.bounds.X + 30 + sliderX, control.bounds.Bottom + 18), sliderW, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(lastSlider = lightBRSlider);
            lastSlider.hideSlider = true;
            lastSlider.parentScrollPanel = browsePanel;
            lastSlider.nextSliderOnTab = lightBGSlider = new GLGuiSlider(labelFont, "G:", 15, colorButton.colorMulG = MTProject.active.lightBColorG, 3, null, new Point(subPanel.bounds.X + 60 + sliderX + sliderW, control.bounds.Y), sliderW, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(lastSlider = lightBGSlider);
            lastSlider.hideSlider = true;
            lastSlider.parentScrollPanel = browsePanel;
            lastSlider.nextSliderOnTab = lightBBSlider = new GLGuiSlider(labelFont, "B:", 15, colorButton.colorMulB = MTProject.active.lightBColorB, 3, null, new Point(subPanel.bounds.X + 90 + sliderX + sliderW * 2, control.bounds.Y), sliderW, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(lastSlider = lightBBSlider);
            lastSlider.hideSlider = true;
            lastSlider.parentScrollPanel = browsePanel;

            // light placement and intensity
            lastSlider.nextSliderOnTab = lightSpreadSlider = new GLGuiSlider(labelFont, "Angle Between Lights", 150, MTProject.active.lightSpread, 2, null, new Point(subPanel.bounds.X + 150 + 85, control.bounds.Bottom + 45), subPanel.bounds.Width - 150 - 170, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(lightSpreadSlider);
            lightSpreadSlider.parentScrollPanel = browsePanel;
            lightSpreadSlider.nextSliderOnTab = lightDistSlider = new GLGuiSlider(labelFont, "Light Distance", 150, MTProject.active.lightDistance, 2, null, new Point(subPanel.bounds.X + 150 + 85, control.bounds.Bottom + 25), subPanel.bounds.Width - 150 - 170, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(lightDistSlider);
            lightDistSlider.parentScrollPanel = browsePanel;
            lightDistSlider.nextSliderOnTab = lightIntenSlider = new GLGuiSlider(labelFont, "Light Intensity", 150, MTProject.active.lightIntensity, 2, null, new Point(subPanel.bounds.X + 150 + 85, control.bounds.Bottom + 25), subPanel.bounds.Width - 150 - 170, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(lightIntenSlider);
            lightIntenSlider.parentScrollPanel = browsePanel;
            lightIntenSlider.nextSliderOnTab = ambIntenSlider = new GLGuiSlider(labelFont, "Ambient Intensity", 150, MTProject.active.ambientIntensity, 2, null, new Point(subPanel.bounds.X + 150 + 85, control.bounds.Bottom + 25), subPanel.bounds.Width - 150 - 170, GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultSlider, true);
            control = subPanel.AddChild(ambIntenSlider);
            ambIntenSlider.parentScrollPanel = browsePanel;
            label = "       Reset Lighting";
            // Resets lighting after a confirmation that defaults to No, then refreshes all
            // thirteen lighting slider labels before redrawing.
            control = subPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(() => { if (System.Windows.Forms.MessageBox.Show("Reset Lighting Values?", "Reset Lighting", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes) { MTProject.active.ResetLighting(); lightAmbRSlider.ForceUpdateSliderLabel(); lightAmbGSlider.ForceUpdateSliderLabel(); lightAmbBSlider.ForceUpdateSliderLabel(); lightARSlider.ForceUpdateSliderLabel(); lightAGSlider.ForceUpdateSliderLabel(); lightABSlider.ForceUpdateSliderLabel(); lightBRSlider.ForceUpdateSliderLabel(); lightBGSlider.ForceUpdateSliderLabel(); lightBBSlider.ForceUpdateSliderLabel(); lightSpreadSlider.ForceUpdateSliderLabel(); lightDistSlider.ForceUpdateSliderLabel(); lightIntenSlider.ForceUpdateSliderLabel(); ambIntenSlider.ForceUpdateSliderLabel(); MindTexWindow.main.Render(true); } }), new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 - 75, control.bounds.Bottom + 35), new Size(150, gridButtonSize.Height), gridAnchor, gridColorDesc, 0, true));
            // The reset icon sits 16 pixels in, with the caption padded by leading spaces as in
            // Reset Tiling.
            control.AddChild(new GLGuiImage(Properties.Resources.resetParams, new Point(control.placementPos.X + 16, control.placementPos.Y + 3), new Size(14, 14), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
            
            #endregion

            #region Skybox Settings

            // setup env map edit panel
            control = menuHeaderPanel;
            // The skybox editor sub panel, on the same View page, shown only while
            // showEditSkyboxPanel is true.
            viewPanel.AddChild(subPanel = new GLGuiPanel(viewPanel.placementPos, viewPanel.originalSize, GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, GLGuiColorDesc.Transparent, false, true));
            subPanel.visibleTest = new GLGuiControl.visibleTestFn(() => { return showEditSkyboxPanel; });
            // Thumbnails are square at thumbSize.Width, 100 by 100. The full thumbSize, 100 by 24,
            // is the face button size.
            Size thumbSize = new Size(100, 24);
            int spaceBetweenThumbs = 35;
            label = "< Back";
            // Three 140-wide buttons at center - 210, center - 60 and center + 90, leaving
            // 10-pixel gaps.
            control = subPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(() => { showEditSkyboxPanel = false; }), new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 - 210, control.bounds.Bottom + 15), new Size(140, gridButtonSize.Height), gridAnchor, gridColorDesc, 0, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
            label = "Load Default";
			control = subPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(() =>
			{
				// After the project switches to the default environment map, updateSkyboxThumbs
				// refreshes the six thumbnails.
				MTProject.active.UseDefaultEnvironmentMap();
				updateSkyboxThumbs();
			}), new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 - 60, control.bounds.Y), new Size(140, gridButtonSize.Height), gridAnchor, gridColorDesc, 0, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
            label = "Apply Changes";
            // Apply Changes rebuilds the environment map through CreateEnvironmentMap(true,
            // false).
            control = subPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(() => { MTProject.active.CreateEnvironmentMap(true, false); }), new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 + 90, control.bounds.Y), new Size(140, gridButtonSize.Height), gridAnchor, gridColorDesc, 0, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
            // The note sits 20 pixels below the button row.
            control = subPanel.AddChild(tmpLabel = new GLGuiLabel(smallMenuLabelFont, new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 - 170, control.bounds.Bottom + 20), new Size(340, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Note: Skybox images must all be square and the same dimensions", true, true);
            GLGuiImage thumb;
            // front face
            label = "Front";
			// Faces come in pairs. The left column is at center - 100 - 17 and the right at center
			// + 17, since 35 / 2 truncates to 17. Each button sits 8 pixels below its thumbnail,
			// and the next pair starts 15 below the buttons. Thumbnails show environmentMapFront
			// and the other faces, while buttons pass the face name and the matching *Tex value to
			// changeSkyboxFace.
			subPanel.AddChild(thumb = envMapFrontThumb = new GLGuiImage(MTProject.active.environmentMapFront, new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 - thumbSize.Width - spaceBetweenThumbs / 2, control.bounds.Bottom + 35), new Size(thumbSize.Width, thumbSize.Width), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			control = subPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(() => { changeSkyboxFace("Front", MTProject.active.environmentMapFrontTex); }), new Point(thumb.bounds.X, thumb.bounds.Bottom + 8), thumbSize, gridAnchor, gridColorDesc, 0, true));
			control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			tmpLabel.SetString(label, true);
			// back face
			label = "Back";
			// Right-column items take their Y from the left item of the same pair: the thumbnail
			// from the front thumbnail, the button from the front button.
			subPanel.AddChild(thumb = envMapBackThumb = new GLGuiImage(MTProject.active.environmentMapBack, new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 + spaceBetweenThumbs / 2, thumb.bounds.Y), new Size(thumbSize.Width, thumbSize.Width), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			control = subPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(() => { changeSkyboxFace("Back", MTProject.active.environmentMapBackTex); }), new Point(thumb.bounds.X, control.bounds.Y), thumbSize, gridAnchor, gridColorDesc, 0, true));
			control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			tmpLabel.SetString(label, true);
			// left face
			label = "Left";
			// The Left and Right pair forms the second row.
			subPanel.AddChild(thumb = envMapLeftThumb = new GLGuiImage(MTProject.active.environmentMapLeft, new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 - thumbSize.Width - spaceBetweenThumbs / 2, control.bounds.Bottom + 15), new Size(thumbSize.Width, thumbSize.Width), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			control = subPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(() => { changeSkyboxFace("Left", MTProject.active.environmentMapLeftTex); }), new Point(thumb.bounds.X, thumb.bounds.Bottom + 8), thumbSize, gridAnchor, gridColorDesc, 0, true));
			control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			tmpLabel.SetString(label, true);
			// right face
			label = "Right";
			subPanel.AddChild(thumb = envMapRightThumb = new GLGuiImage(MTProject.active.environmentMapRight, new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 + spaceBetweenThumbs / 2, thumb.bounds.Y), new Size(thumbSize.Width, thumbSize.Width), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			control = subPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(() => { changeSkyboxFace("Right", MTProject.active.environmentMapRightTex); }), new Point(thumb.bounds.X, control.bounds.Y), thumbSize, gridAnchor, gridColorDesc, 0, true));
			control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			tmpLabel.SetString(label, true);
			// top face
			label = "Top";
			// The Top and Bottom pair forms the third row.
			subPanel.AddChild(thumb = envMapUpThumb = new GLGuiImage(MTProject.active.environmentMapUp, new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 - thumbSize.Width - spaceBetweenThumbs / 2, control.bounds.Bottom + 15), new Size(thumbSize.Width, thumbSize.Width), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			control = subPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(() => { changeSkyboxFace("Top", MTProject.active.environmentMapUpTex); }), new Point(thumb.bounds.X, thumb.bounds.Bottom + 8), thumbSize, gridAnchor, gridColorDesc, 0, true));
			control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			tmpLabel.SetString(label, true);
			// bottom face
			label = "Bottom";
			subPanel.AddChild(thumb = envMapDownThumb = new GLGuiImage(MTProject.active.environmentMapDown, new Point(subPanel.bounds.X + subPanel.bounds.Width / 2 + spaceBetweenThumbs / 2, thumb.bounds.Y), new Size(thumbSize.Width, thumbSize.Width), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			control = subPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(() => { changeSkyboxFace("Bottom", MTProject.active.environmentMapDownTex); }), new Point(thumb.bounds.X, control.bounds.Y), thumbSize, gridAnchor, gridColorDesc, 0, true));
			control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			tmpLabel.SetString(label, true);
			// A trailing spacer below the last face button, added to viewPanel itself.
			viewPanel.AddChild(new GLGuiPanel(new Point(viewPanel.bounds.X, control.bounds.Bottom + 15), new Size(2, 2), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.Transparent, false, true));
			#endregion

			#region Utilities Settings

			// batch tools panel
			control = menuHeaderPanel;
			// control is the header panel here, so this section bar sits 5 pixels below its
			// bottom.
			control = utilsPanel.AddChild(new GLGuiPanel(new Point(utilsPanel.bounds.X, control.bounds.Bottom + 5), new Size(utilsPanel.bounds.Width, 24), GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, colorDesc, false, true));
            // The shared divider image goes under the bar.
            utilsPanel.AddChild(new GLGuiImage(hDivider.imageHandle, new Point(control.bounds.X, control.bounds.Bottom), hDivider.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, hDivider.colorDesc, true));
            control = utilsPanel.AddChild(tmpLabel = new GLGuiLabel(menuLabelFont, new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 - 75, control.bounds.Y + 3), new Size(150, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Batch Generation:", new Point(0, 0), true);
            control = utilsPanel.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 - 75, control.bounds.Bottom + 25), new Size(150, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Batch Import Type:", new Point(0, 0), true);
            label = "Images";
            // Two 100-wide import type choices with a 10-pixel gap, centered on the page, with no
            // callback.
            control = utilsPanel.AddChild(batchExportTypeImages = new GLGuiSingleSelect(0, label, ref batchExportType, new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 - 100 - 5, control.bounds.Bottom + 10), new Size(100, 20), gridAnchor, gridColorDesc, 0, null, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
            // Images is the starting choice.
            batchExportType.selectedItem = batchExportTypeImages;
            label = "Projects";
            control = utilsPanel.AddChild(batchExportTypeProjects = new GLGuiSingleSelect(0, label, ref batchExportType, new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 + 5, control.bounds.Y), new Size(100, 20), gridAnchor, gridColorDesc, 0, null, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, control.bounds.Location, control.bounds.Size, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString(label, true);
            // A two-line note, so the label is 35 tall.
            control = utilsPanel.AddChild(tmpLabel = new GLGuiLabel(smallMenuLabelFont, new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 - 170, control.bounds.Bottom + 10), new Size(340, 35), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Images use current project settings to generate. If generating from\n an empty project, images use default diffuse generation settings.", new Point(0, 0), true);
            control = utilsPanel.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 - 100, control.bounds.Bottom + 25), new Size(200, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Batch Input Directory:", new Point(0, 0), true);
            // The input path label is 500 wide and starts by showing the C: drive root. It is
            // stored in batchInputDirectoryLabel.
            control = utilsPanel.AddChild(tmpLabel = batchInputDirectoryLabel = new GLGuiLabel(smallMenuLabelFont, new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 - 250, control.bounds.Bottom + 2), new Size(500, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("C:\\", new Point(0, 0), true);
            // The Browse button calls batchInputBrowse and shows the open icon at 16 by 16.
            control = utilsPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(batchInputBrowse), new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 - 50, control.bounds.Bottom + 5), new Size(100, 20), gridAnchor, gridColorDesc, 0, true));
            control.AddChild(iconImage = new GLGuiImage(Properties.Resources.openBtn, new Point(control.placementPos.X + 5, control.placementPos.Y + 2), new Size(16, 16), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(iconImage.bounds.Right + 3, control.bounds.Y), new Size(control.bounds.Width - iconImage.bounds.Width - 5, gridButtonSize.Height), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Browse...", false, true);
            control = utilsPanel.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 - 170, control.bounds.Bottom + 30), new Size(340, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Batch Input Filename Filter:", new Point(0, 0), true);
            // The filter entry is bound by ref to batchImportFilenameFilter and takes up to 128
            // characters.
            control = utilsPanel.AddChild(new GLGuiTextEntry(medMenuLabelFont, 128, ref batchImportFilenameFilter, new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 - 150, control.bounds.Bottom + 10), new Size(300, 25), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, gridColorDesc, null, true));
            control = utilsPanel.AddChild(tmpLabel = new GLGuiLabel(smallMenuLabelFont, new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 - 200, control.bounds.Bottom + 10), new Size(400, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Use * for wildcard. To include multiple filters, separate each with ;", new Point(0, 0), true);
            control = utilsPanel.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 - 150, control.bounds.Bottom + 25), new Size(300, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Batch Output Directory:", new Point(0, 0), true);
            // The output path label follows the same pattern and is stored in
            // batchOutputDirectoryLabel.
            control = utilsPanel.AddChild(tmpLabel = batchOutputDirectoryLabel = new GLGuiLabel(smallMenuLabelFont, new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 - 250, control.bounds.Bottom + 2), new Size(500, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("C:\\", new Point(0, 0), true);
            // Output Browse calls batchOutputBrowse and shows the save icon.
            control = utilsPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(batchOutputBrowse), new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 - 50, control.bounds.Bottom + 5), new Size(100, 20), gridAnchor, gridColorDesc, 0, true));
            control.AddChild(iconImage = new GLGuiImage(Properties.Resources.saveBtn, new Point(control.placementPos.X + 5, control.placementPos.Y + 2), new Size(16, 16), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true, true));
            control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(iconImage.bounds.Right + 3, control.bounds.Y), new Size(control.bounds.Width - iconImage.bounds.Width - 5, gridButtonSize.Height), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            tmpLabel.SetString("Browse...", false, true);
            control = utilsPanel.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 - 150, control.bounds.Bottom + 25), new Size(300, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
            tmpLabel.SetString("Batch Output Format:", new Point(0, 0), true);
            // The output format dropdown is 100 wide, starts at index 0 (JPG) and has no change
            // callback.
            control = utilsPanel.AddChild(batchOutputFormatDropdown = new GLGuiDropDown(0, batchExportImageFormatsArray, 0, null, new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 - 50, control.bounds.Bottom + 10), new Size(100, 20), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, colorDesc, 0, true));
            batchOutputFormatDropdown.AddChild(new GLGuiImage(dropDownArrow.imageHandle, new Point(control.bounds.Right - dropDownArrow.originalSize.Width - 8, control.bounds.Bottom - dropDownArrow.originalSize.Height - (control.bounds.Height - dropDownArrow.originalSize.Height) / 2), dropDownArrow.originalSize, GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            batchOutputFormatDropdown.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(batchOutputFormatDropdown.placementPos.X + 8, batchOutputFormatDropdown.placementPos.Y + 4), new Size(batchOutputFormatDropdown.originalSize.Width - 10, batchOutputFormatDropdown.originalSize.Height - 4), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
            // The starting text is the format at the dropdown's initial index.
            tmpLabel.SetString(batchExportImageFormatsArray[batchOutputFormatDropdown.selectedItem], false, true);
            batchOutputFormatDropdown.dropDownLabel = tmpLabel;
			// Run Batching Tool sits 35 pixels below the format dropdown, is 160 by 25 and calls
			// runBatchingTool.
			control = utilsPanel.AddChild(new GLGuiButton(0, new GLGuiControl.guiCallback(runBatchingTool), new Point(utilsPanel.bounds.X + utilsPanel.bounds.Width / 2 - 80, control.bounds.Bottom + 35), new Size(160, 25), gridAnchor, gridColorDesc, 0, true));
			control.AddChild(iconImage = new GLGuiImage(Properties.Resources.utilitiesSelect, new Point(control.placementPos.X + 5, control.placementPos.Y + 5), new Size(16, 16), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true, true));
			control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(iconImage.bounds.Right + 2, control.bounds.Y + 3), new Size(control.bounds.Width - iconImage.bounds.Width - 5, gridButtonSize.Height), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			tmpLabel.SetString("Run Batching Tool", false, true);
			// A trailing spacer below the run button.
			utilsPanel.AddChild(new GLGuiPanel(new Point(utilsPanel.bounds.X, control.bounds.Bottom + 15), new Size(2, 2), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.Transparent, false, true));

			#endregion

			#region Help Panel Settings
			
			// setup help panel
            for (int i = 0; i < MindTexDocumentation.documentationTitles.Length; i++)
            {
                // A copy of i is needed because a C# for-loop variable is one variable shared by
                // every iteration. A lambda capturing i would see its final value, while tmpIndex
                // gives each page's visibleTest its own index.
                int tmpIndex = i;
                // One page per topic. Topic 2 is 2300 tall and the others 800. The label is 35
                // shorter (2265 or 765) to match its 35-pixel top offset.
                control = helpPanel.AddChild(new GLGuiPanel(new Point(helpPanel.bounds.X, menuHeaderPanel.bounds.Bottom), new Size(helpPanel.bounds.Width, (i != 2) ? 800 : 2300), GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.HResizeConstant, colorDesc, false, true));
                // The minimum size is 1000 tall and the help panel's width.
                control.minControlSize = new Size(helpPanel.bounds.Width, 1000);
                // Only the page whose index matches the dropdown's selection draws.
                control.visibleTest = new GLGuiControl.visibleTestFn(() => { return documentationDropDown.selectedItem == tmpIndex; });
                control.AddChild(tmpLabel = new GLGuiLabel(medMenuLabelFont, new Point(control.bounds.X + 20, control.bounds.Y + 35), new Size(helpPanel.bounds.Width, (i != 2) ? 765 : 2265), GLGuiAnchor.Left | GLGuiAnchor.Right | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true));
                // Content is looked up by the same index as the title, so documentationContent
                // must have at least as many entries as documentationTitles.
                tmpLabel.SetString(MindTexDocumentation.documentationContent[i], new Point(0, 0), false);
            }

            #endregion
        }
	}
}
