/*
 * Loads base images, models and projects into the active project and writes its maps back out,
 * using file dialogs, drag and drop, the clipboard and a folder batch tool, and maps keyboard
 * shortcuts to view and project actions. The three base-image paths (height, normal, empty
 * project) share one refresh sequence: change MTProject.active, rebuild the texture controls,
 * refresh labels and environment thumbnails, move the map-slot dropdown to index 1, then render.
 * Map files are written only through saveMap, which blends a slot with its export settings and
 * writes the result with ImageMagick; the per-slot dialog calls it directly, and the all-maps
 * dialog and the batch tool reach it through saveAllMapsToLocation. A drop builds a context menu
 * whose items capture the dropped bitmap or model path and do the load only when clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using OpenTK;
using System.IO;
using ImageMagick;

namespace MindTexPro
{
    public partial class WorkPanelGUI
    {
        /// <summary>
        /// Makes bmp the project's height base image under imgTitle, then refreshes the panel in a
        /// fixed order: controls are rebuilt before the labels and thumbnails read the project, and
        /// the map-slot dropdown is moved last. resetAllSettings goes straight to the project: the
        /// batch tool and the "Replace Base Image" item pass false, and the drop menu's plain
        /// import items pass true. Passing false for createControls skips rebuilding the texture
        /// controls.
        /// </summary>
        void loadHeightBmp(bool resetAllSettings, string imgTitle, Bitmap bmp, bool createControls = true)
        {
            MTProject.active.LoadHeightBaseImage(imgTitle, bmp, resetAllSettings);
            if (createControls)
                createTextureControlsForProject();
            UpdateInfoLabel();
            updateSkyboxThumbs();
            // After index 1 is set, the label refresh and the change handler are called directly,
            // so the dropdown text and the slot panel follow the new index.
            mapSlotDropDown.selectedItem = 1;
            mapSlotDropDown.ForceUpdateLabel();
            onMapSlotsDropDownChanged(mapSlotDropDown.selectedItem, mapSlotDropDown.items[mapSlotDropDown.selectedItem]);
            workPanelMenuSelection.selectedItem = mapsSingleSelect;
            replaceBaseImageBtnLabel.SetString("Replace Height Base Image", true);
            UpdateMeshInfoLabel();
            MindTexWindow.main.Render(true);
        }
        /// <summary>
        /// Same sequence as loadHeightBmp, but it loads a normal base image and labels the replace
        /// button for normal images.
        /// </summary>
        void loadNormalBmp(bool resetAllSettings, string imgTitle, Bitmap bmp, bool createControls = true)
        {
            MTProject.active.LoadNormalBaseImage(imgTitle, bmp, resetAllSettings);
            if (createControls)
                createTextureControlsForProject();
            UpdateInfoLabel();
            updateSkyboxThumbs();
            mapSlotDropDown.selectedItem = 1;
            mapSlotDropDown.ForceUpdateLabel();
            onMapSlotsDropDownChanged(mapSlotDropDown.selectedItem, mapSlotDropDown.items[mapSlotDropDown.selectedItem]);
            workPanelMenuSelection.selectedItem = mapsSingleSelect;
            replaceBaseImageBtnLabel.SetString("Replace Normal Base Image", true);
            UpdateMeshInfoLabel();
            MindTexWindow.main.Render(true);
        }
        /// <summary>
        /// Resets the active project to an empty one and runs the loaders' refresh sequence,
        /// without the replace-button label. The batch tool calls it after a project file fails to
        /// load.
        /// </summary>
        void createEmptyProj(bool createControls = true)
        {
            MTProject.active.CreateEmptyProject(true);
            if (createControls)
                createTextureControlsForProject();
            UpdateInfoLabel();
            updateSkyboxThumbs();
            mapSlotDropDown.selectedItem = 1;
            mapSlotDropDown.ForceUpdateLabel();
            onMapSlotsDropDownChanged(mapSlotDropDown.selectedItem, mapSlotDropDown.items[mapSlotDropDown.selectedItem]);
            workPanelMenuSelection.selectedItem = mapsSingleSelect;
            UpdateMeshInfoLabel();
            MindTexWindow.main.Render(true);
        }

        /// <summary>
        /// Shows the vertex and triangle counts that GLGeometryManager holds under the project's
        /// current display model name. Call it again after that name changes or a model loads.
        /// </summary>
        public void UpdateMeshInfoLabel()
        {
            meshStatsLabel.SetString(String.Format("Current Mesh Info:\nVertices:\t{0}\nTriangles:\t{1}",
                GLGeometryManager.GetNumVerts(MTProject.active.displayModelName), GLGeometryManager.GetNumTriangles(MTProject.active.displayModelName)), true, false);
            MindTexWindow.main.Render(false);
        }


        #region General GUI Callbacks (non-class-accessible)
        /// <summary>
        /// Imports a model chosen in a dialog as the display model, registered under the fixed name
        /// "Import Custom...". Cancel or an unsupported extension puts the mesh selector back to
        /// prevMeshSelectionSS.
        /// </summary>
        void openCustomModel()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Import Custom Display Model";
            dlg.Filter = supportedModelFormatsFilter;
            dlg.FilterIndex = lastModelFormatFilterIndex;
            DialogResult result = dlg.ShowDialog();
            if (result.HasFlag(DialogResult.OK))
            {
                // The extension is the text after the last '.', lower-cased and tested with a
                // leading dot. For example, "C:\m\rock.OBJ" gives ".obj". A name with no '.' turns
                // the whole path into the extension and is rejected.
                string[] parts = dlg.FileName.Split(new char[] { '.' });
                string fileExt = parts[parts.Length - 1];
                bool supported = supportedModelFormatsArray.Contains("." + fileExt.ToLower());

                if (!supported)
                {
                    meshToUseSelection.selectedItem = prevMeshSelectionSS;
                    MessageBox.Show("Failed to load '" + dlg.SafeFileName + "' - Unsupported file format!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // The import flags come from the project's model options. Only a successful load
                // switches displayModelName; the filter index and the changed flag are updated
                // either way.
                if (GLGeometryManager.LoadFile("Import Custom...", dlg.FileName, MTProject.active.flipModelUVS.value, MTProject.active.invertModelFaces.value, MTProject.active.swapModelYZ.value, MTProject.active.autoScaleModel.value))
                    MTProject.active.displayModelName = "Import Custom...";
                lastModelFormatFilterIndex = dlg.FilterIndex;
                MTProject.active.changedSinceLastSave = true;
                MindTexWindow.main.Render(false);
            }
            else
            {
                meshToUseSelection.selectedItem = prevMeshSelectionSS;
            }
        }

        /// <summary>
        /// Exports the current display model through GLGeometryManager.SaveToFile. The filter lists
        /// the first two export formats that the Assimp context reports, built as
        /// "Description|*.ext|Description|*.ext" with no trailing bar. The filter index is
        /// remembered only when the save reports success.
        /// </summary>
        void saveCurrentModelToFile()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Export Display Model";
            dlg.OverwritePrompt = true;
            Assimp.ExportFormatDescription[] formats = GLGeometryManager.aiContext.GetSupportedExportFormats();
            bool saved;
            string exportFormats = "";
            for (int i = 0; i < 2; i++)
            {
                exportFormats += formats[i].Description + "|*." + formats[i].FileExtension + (i == 1 ? "" : "|");
            }
            dlg.Filter = exportFormats;
            dlg.FilterIndex = lastModelExportFormatFilterIndex;
            DialogResult result = dlg.ShowDialog();
            if (result.HasFlag(DialogResult.OK))
            {
                saved = GLGeometryManager.SaveToFile(MTProject.active.displayModelName, dlg.FileName);

                if (saved)
                    lastModelExportFormatFilterIndex = dlg.FilterIndex;
                MindTexWindow.main.Render(false);
            }
        }

        void batchInputBrowse()
        {
            // The chosen folder is kept only as the label's text; runBatchingTool reads it back
            // from there.
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            DialogResult result = dlg.ShowDialog();
            if (result.HasFlag(DialogResult.OK))
            {
                batchInputDirectoryLabel.SetString(dlg.SelectedPath, true);
            }
        }

        void batchOutputBrowse()
        {
            // Same as batchInputBrowse, but for the output folder label.
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            DialogResult result = dlg.ShowDialog();
            if (result.HasFlag(DialogResult.OK))
            {
                batchOutputDirectoryLabel.SetString(dlg.SelectedPath, true);
            }
        }

        /// <summary>
        /// Runs each matching file in the input folder through the current project and saves all
        /// enabled maps to the output folder. Files are gathered, filtered by extension, then
        /// processed one by one. While the loop runs, the main window's isBatching, curBatchFile
        /// and numBatchFiles fields track progress.
        /// </summary>
        void runBatchingTool()
        {
            string inPath = batchInputDirectoryLabel.text;
            string outPath = batchOutputDirectoryLabel.text;

            // Only the input folder is checked; the output path is used as given.
            if (!Directory.Exists(inPath))
            {
                MessageBox.Show("Input directory doesn't exist!", "Batching Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The filename filter is a ';'-separated list of search patterns, for example
            // "*.png;*.tga". An empty field splits into one empty string, which is replaced by "*"
            // so every file becomes a candidate.
            string[] filters = batchImportFilenameFilter.value.Split(new char[] { ';' });
            if (filters.Length == 0 || (filters.Length == 1 && filters[0].Length == 0))
                filters = new string[] { "*" };

            List<string> files = new List<string>();
            // Each pattern is searched separately in the top folder only. A file matched by two
            // patterns is therefore listed twice and processed twice.
            for (int i = 0; i < filters.Length; ++i)
                files.AddRange(Directory.GetFiles(inPath, filters[i], SearchOption.TopDirectoryOnly));

            // Removes files whose extension does not fit the batch mode: project mode keeps only
            // the project extension, and image mode keeps only supported image formats. Stepping i
            // back after RemoveAt stops the next file from being skipped. For example, "rock.PNG"
            // gives ".png" and stays in image mode.
            for (int i = 0; i < files.Count; ++i)
            {
                string[] parts = files[i].Split(new char[] { '.' });
                string fileExt = "." + parts[parts.Length - 1];
                if (batchExportType.selectedItem == batchExportTypeProjects)
                {
                    if (fileExt.ToLower() != MindTexInfo.projectFileExtension)
                    {
                        files.RemoveAt(i);
                        i--;
                    }
                }
                else
                {
                    if (!supportedImageFormatsArray.Contains(fileExt.ToLower()))
                    {
                        files.RemoveAt(i);
                        i--;
                    }
                }
            }

            // curBatchFile starts at 1 and goes up after each file, whether it succeeded or
            // failed.
            MindTexWindow.main.isBatching = true;
            MindTexWindow.main.curBatchFile = 1;
            MindTexWindow.main.numBatchFiles = files.Count;

            int failures = 0;
            for (int i = 0; i < files.Count; ++i)
            {
                if (batchExportType.selectedItem == batchExportTypeProjects)
                {
                    // A project that fails to load is replaced by an empty project and counted as
                    // a failure; nothing is saved for it.
                    if (!MTProject.active.LoadProjectFromFile(files[i]))
                    {
                        createEmptyProj();
                        failures++;
                    }
                    else
                    {
                        // The output name is the project title plus the lower-cased extension of
                        // the chosen batch format: title "rock" with "PNG" gives "rock.png".
                        // saveAllMapsToLocation then adds each slot's prefix and suffix.
                        saveAllMapsToLocation(Path.Combine(outPath, MTProject.active.projectTitle + "." + batchExportImageFormatsArray[batchOutputFormatDropdown.selectedItem].ToLower()));
                    }
                }
                else
                {
                    // The title is the file name without its folder and final extension, so
                    // "in/rock.a.png" gives "rock.a". Both separator styles are checked, and the
                    // later one wins.
                    int loc = Math.Max(files[i].LastIndexOf("/"), files[i].LastIndexOf("\\"));
                    string fileName = files[i].Substring(loc + 1);
                    string title = fileName.Substring(0, fileName.LastIndexOf("."));
                    try
                    {
                        ImageMagick.MagickImage img = new ImageMagick.MagickImage(files[i]);
                        // Normal and Height bases use their own loaders with resetAllSettings
                        // false. Any other base type goes through loadDiffuseBmp, which gets true
                        // only when the base type is Custom.
                        if (MTProject.active.projectBaseType == MapType.Normal)
                            loadNormalBmp(false, title, img.ToBitmap());
                        else if (MTProject.active.projectBaseType == MapType.Height)
                            loadHeightBmp(false, title, img.ToBitmap());
                        else
                            loadDiffuseBmp(MTProject.active.projectBaseType == MapType.Custom, title, img.ToBitmap());
                        // The decoded image is disposed only after its bitmap has been passed to
                        // the loader.
                        img.Dispose();

                        saveAllMapsToLocation(Path.Combine(outPath, MTProject.active.projectTitle + "." + batchExportImageFormatsArray[batchOutputFormatDropdown.selectedItem].ToLower()));
                    }
                    catch (ImageMagick.MagickException)
                    {
                        // Only ImageMagick errors are caught here. The failing file is reported
                        // and counted, and the loop goes on with the next file.
                        MessageBox.Show("Failed to load " + MTProject.active.projectBaseTypeStr.ToLower() + " image " + "'" + fileName + "'!", "Batching Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        failures++;
                    }
                }
                MindTexWindow.main.curBatchFile++;
            }
            // The batching flag is cleared and the window title restored before the summary box
            // appears.
            MindTexWindow.main.isBatching = false;
            MindTexWindow.main.SetDefaultWindowText();
            // Successes are the file count minus failures, so 10 files with 2 failures report "8
            // succeeded, 2 failed".
            MessageBox.Show(String.Format("Batching complete - {0} succeeded, {1} failed", files.Count - failures, failures), "Batching Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Opens a color dialog seeded from three sliders that hold 0..1 values, and writes the
        /// pick back. The scaling truncates: 0.5 shows as 127 in the dialog, and 127 comes back as
        /// 127/255 ≈ 0.498. Values must stay within 0..1, because Color.FromArgb rejects components
        /// outside 0..255. The slider labels are refreshed explicitly after their observed values
        /// change.
        /// </summary>
        void pickColor(GLGuiSlider r, GLGuiSlider g, GLGuiSlider b)
        {
            ColorDialog dlg = new ColorDialog();
            dlg.FullOpen = true;
            dlg.SolidColorOnly = true;
            dlg.Color = Color.FromArgb((int)(r.observedValue.value * 255), (int)(g.observedValue.value * 255), (int)(b.observedValue.value * 255));
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                r.observedValue.value = dlg.Color.R / 255.0;
                g.observedValue.value = dlg.Color.G / 255.0;
                b.observedValue.value = dlg.Color.B / 255.0;
                r.ForceUpdateSliderLabel();
                g.ForceUpdateSliderLabel();
                b.ForceUpdateSliderLabel();
                MindTexWindow.main.Render(false);
            }
        }

        /// <summary>
        /// Points the six environment-map thumbnails at the active project's cube faces. It is
        /// called after each base-image load and after an empty project is created.
        /// </summary>
        void updateSkyboxThumbs()
        {
            envMapFrontThumb.imageHandle = MTProject.active.environmentMapFront;
            envMapBackThumb.imageHandle = MTProject.active.environmentMapBack;
            envMapUpThumb.imageHandle = MTProject.active.environmentMapUp;
            envMapDownThumb.imageHandle = MTProject.active.environmentMapDown;
            envMapLeftThumb.imageHandle = MTProject.active.environmentMapLeft;
            envMapRightThumb.imageHandle = MTProject.active.environmentMapRight;
            MindTexWindow.main.Render(false);
        }

        #endregion

        void UpdateInfoLabel()
        {
        }

        #region Save / Load Callback Functions
        /// <summary>
        /// Saves only the slot selected in the map-slot dropdown, and the format filter starts at
        /// its first entry each time. The progress indicator and the "Saving..." status are
        /// rendered before the export starts, then cleared after it.
        /// </summary>
        void saveThisMapCallback(String titleText)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = titleText;
            dlg.OverwritePrompt = true;
            dlg.Filter = supportedImageFormatsFilter;
            dlg.FilterIndex = 1;
            DialogResult result = dlg.ShowDialog();
            if (result.HasFlag(DialogResult.OK))
            {
                MindTexWindow.main.workPanelGUI.progressIndicator.StartProcessing();
                MindTexWindow.main.workPanelGUI.statusLabel.SetString("Saving...", true);
                MindTexWindow.main.Render(true);

                MTMapSlot mapSlot = MTProject.active.GetMapSlotByIndex(mapSlotDropDown.selectedItem);
                saveMap(mapSlot, dlg.FileName);

                MindTexWindow.main.workPanelGUI.progressIndicator.StopProcessing();
                MindTexWindow.main.workPanelGUI.statusLabel.SetString("", true);
                MindTexWindow.main.Render(true);
            }
        }

        /// <summary>
        /// The chosen file is a base name only: saveAllMapsToLocation builds each enabled slot's
        /// file name from it. The dialog does not prompt on overwrite.
        /// </summary>
        void saveAllMaps()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Save All Maps";
            dlg.OverwritePrompt = false;
            dlg.Filter = supportedImageFormatsFilter;
            dlg.FilterIndex = 1;
            DialogResult result = dlg.ShowDialog();
            if (result.HasFlag(DialogResult.OK))
            {
                saveAllMapsToLocation(dlg.FileName);
            }
        }

        /// <summary>
        /// Writes each enabled map slot to a file built from path by wrapping the file name in the
        /// slot's export prefix and suffix, keeping the folder and extension. For example,
        /// "C:\out\rock.png" with prefix "T_" and suffix "_N" gives "C:\out\T_rock_N.png". The path
        /// needs a '.' for the name split. The first failed save ends the loop, and later slots are
        /// not written.
        /// </summary>
        void saveAllMapsToLocation(String path)
        {
            MindTexWindow.main.workPanelGUI.progressIndicator.StartProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("Saving...", true);
            MindTexWindow.main.Render(true);
            for (int i = 0; i < MTProject.NumMapSlots; ++i)
            {
                // Progress is the slot index over the slot count, so with four slots it reads 0,
                // 0.25, 0.5 and 0.75. It is set before every slot, whether the slot is enabled or
                // not.
                MindTexWindow.main.workPanelGUI.progressIndicator.SetProgress((double)i / MTProject.NumMapSlots, true);
                if (MTProject.active.mapSlotsEnabled[i].value)
                {
                    string savePath = path;
                    int loc = savePath.LastIndexOf('.');
                    // nameBegin is one past the last '/' or '\', or 0 when neither occurs, because
                    // both LastIndexOf calls then return -1.
                    int nameBegin = Math.Max(0, Math.Max(savePath.LastIndexOf('/') + 1, savePath.LastIndexOf('\\') + 1));
                    savePath = savePath.Substring(0, nameBegin) + MTProject.active.mapExportPrefix[i].value + savePath.Substring(nameBegin, loc - nameBegin) + MTProject.active.mapExportSuffix[i].value + savePath.Substring(loc);
                    MTMapSlot mapSlot = MTProject.active.GetMapSlotByIndex(i);
                    if (!saveMap(mapSlot, savePath))
                        break;
                }
            }
            MindTexWindow.main.workPanelGUI.progressIndicator.StopProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("", true);
            MindTexWindow.main.Render(true);
        }

        /// <summary>
        /// Blends the slot into one texture using the slot's export width, height,
        /// channel-generation string and format, then writes it with ImageMagick, which picks the
        /// file type from the path's extension. A false from ExportBlend is reported as a
        /// channel-generation syntax error. On either failure it shows a message and returns false,
        /// so saveAllMapsToLocation can stop.
        /// </summary>
        bool saveMap(MTMapSlot mapToSave, string filepath)
        {
            // Export settings are per-slot arrays, indexed by the slot's position in the project.
            int index = MTProject.active.GetIndexByMapSlot(mapToSave);
            MTTexture tex;
            if (ImageProcessing.ExportBlend(out tex, new Size(MTProject.active.mapExportWidths[index].value, MTProject.active.mapExportHeights[index].value), MTProject.active.mapExportChannelGeneration[index].value, MTProject.active.mapExportFormat[index].value))
            {
                try
                {
                    // The Magick image is disposed right after writing; only a MagickException is
                    // turned into a message.
                    using (ImageMagick.MagickImage mImg = tex.bitmap.ToMagickImage())
                        mImg.Write(filepath);
                }
                catch (ImageMagick.MagickException me)
                {
                    MessageBox.Show("Failed to save " + mapToSave.mapSlotName + " map! Export error:" + me.Message, "Map Export Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            else
            {
                MessageBox.Show("Failed to save " + mapToSave.mapSlotName + " map! Map Export Settings > Channel Generation: syntax error.", "Map Export Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Blends the slot with the same export settings as saveMap, but puts the result on the
        /// clipboard instead of in a file. A failed blend only shows a message.
        /// </summary>
        void copyMapToClipboard(MTMapSlot mapToCopy)
        {
            int index = MTProject.active.GetIndexByMapSlot(mapToCopy);
            MTTexture tex;
            if (ImageProcessing.ExportBlend(out tex, new Size(MTProject.active.mapExportWidths[index].value, MTProject.active.mapExportHeights[index].value), MTProject.active.mapExportChannelGeneration[index].value, MTProject.active.mapExportFormat[index].value))
            {
                Clipboard.SetImage(tex.bitmap);
            }
            else
                MessageBox.Show("Failed to copy " + mapToCopy.mapSlotName + " map to clipboard! Map Export Settings: Channel Generation syntax error.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// True when the clipboard currently holds an image; GetImage returns null otherwise.
        /// </summary>
        bool anyImageClipboardData()
        {
            return Clipboard.GetImage() != null;
        }

        #endregion
        #region Other Callbacks

        /// <summary>
        /// Accepts a drag as a copy when it carries bitmap data or files; anything else gets the
        /// no-drop effect.
        /// </summary>
        public void OnDragEnter(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.Bitmap) || e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Turns a drop into a context menu at the drop point. Bitmap data, or the first dropped
        /// file decoded by ImageMagick, becomes bmpToUse; a model file becomes modelFileToUse; a
        /// project file gets its own "Open Project" menu at once. An image file that fails to
        /// decode leaves bmpToUse null, so no menu follows its error message.
        /// </summary>
        public void OnDragDrop(DragEventArgs e)
        {
            // Drops are refused with a message unless the main window reports an active license or
            // trial.
            if (!MindTexWindow.main.hasValidLicenseKeyOrIsOnTrial)
            {
                MessageBox.Show("Please activate MindTex in order to open files", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            Bitmap bmpToUse = null;
            string modelFileToUse = "";
            string imageTitle = "UntitledDragDrop";
            // Dropped bitmap data is copied into a new Bitmap, so the menu actions work on an
            // image separate from the drag data.
            if (e.Data.GetDataPresent(DataFormats.Bitmap))
                bmpToUse = new Bitmap((Image)e.Data.GetData(DataFormats.Bitmap));
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Only the first of several dropped files is used.
                string fileToOpen = ((string[])e.Data.GetData(DataFormats.FileDrop))[0];

                int startIndex = 0;
                if (fileToOpen.Contains("\\"))
                    startIndex = Math.Max(fileToOpen.LastIndexOf("\\") + 1, startIndex);
                if (fileToOpen.Contains("/"))
                    startIndex = Math.Max(fileToOpen.LastIndexOf("/") + 1, startIndex);
                // Name between the last separator and the last '.'. Example: "C:\tex\rock.png"
                // gives startIndex 7, title "rock", extension ".png". A name with no '.' after the
                // last separator, such as a folder, gets an empty extension.
                int extIndex = fileToOpen.LastIndexOf(".") >= startIndex ? fileToOpen.LastIndexOf(".") : fileToOpen.Length;
                imageTitle = fileToOpen.Substring(startIndex, extIndex - startIndex);

                string loadingExt = fileToOpen.Substring(extIndex).ToLower();
                // The extension is matched against image formats first, then model formats, then
                // the project extension.
                if (supportedImageFormatsArray.Contains(loadingExt))
                {
                    try
                    {
                        ImageMagick.MagickImage img = new ImageMagick.MagickImage(fileToOpen);
                        bmpToUse = img.ToBitmap();
                    }
                    catch (FileNotFoundException)
                    {
                        MessageBox.Show("Image not found '" + fileToOpen + "'!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    catch (ImageMagick.MagickException)
                    {
                        MessageBox.Show("Failed to load image '" + imageTitle + loadingExt + "'!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else if (supportedModelFormatsArray.Contains(loadingExt))
                    modelFileToUse = fileToOpen;
                else if (loadingExt.ToLower() == MindTexInfo.projectFileExtension)
                {
                    // A project drop leaves bmpToUse null and modelFileToUse empty, so only this
                    // one-item menu is built.
                    ContextMenuStrip dragDropContextMenu = new ContextMenuStrip();
                    dragDropContextMenu.Font = new Font("Young", 10.0f);
                    dragDropContextMenu.ShowImageMargin = false;
                    // Turning the mouse wheel over the menu closes it.
                    dragDropContextMenu.MouseWheel += new MouseEventHandler((object o, MouseEventArgs mea) =>
                    {
                        dragDropContextMenu.Close();
                    });
                    dragDropContextMenu.Items.Add("Open Project", null, (object o, EventArgs ea) =>
                    {
                        // Yes saves, then goes on as No (as Cancel when the save was not done);
                        // Cancel leaves the current project untouched. The other "Create New"
                        // items repeat this pattern.
                        DialogResult result = DialogResult.No;
                        if (MTProject.active.changedSinceLastSave)
                        {
                            result = MessageBox.Show("Save Changes to '" + MTProject.active.projectTitle + "'?", "Save Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                            if (result == DialogResult.Yes)
                            {
                                saveProject();
                                result = MTProject.active.changedSinceLastSave ? DialogResult.Cancel : DialogResult.No;
                            }
                        }
                        if (result == DialogResult.No)
                        {
                            loadProject(fileToOpen);
                        }
                    });
                    dragDropContextMenu.ForeColor = Color.FromArgb(255, 150, 150, 150);
                    dragDropContextMenu.BackColor = Color.FromArgb(255, 25, 25, 25);
                    // Under Mono a closed menu keeps the keyboard focus, so the view takes it back.
                    dragDropContextMenu.Closed += (object o, ToolStripDropDownClosedEventArgs ea) => MindTexWindow.main.MainGLControl.Focus();
                    // DragEventArgs gives screen coordinates, and Show places the menu there.
                    dragDropContextMenu.Show(e.X, e.Y);
                    dragDropContextMenu.Focus();
                }
                else
                    MessageBox.Show("Could not open '" + fileToOpen.Substring(startIndex) + "' - Unsupported file format", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // This is the image menu. On an empty project the items import at once with
            // resetAllSettings true; otherwise each import first goes through the save-changes
            // prompt. All items share the same bmpToUse and imageTitle.
            if (bmpToUse != null)
            {
                ContextMenuStrip dragDropContextMenu = new ContextMenuStrip();
                dragDropContextMenu.Font = new Font("Young", 10.0f);
                dragDropContextMenu.ShowImageMargin = false;
                dragDropContextMenu.MouseWheel += new MouseEventHandler((object o, MouseEventArgs mea) =>
                {
                    dragDropContextMenu.Close();
                });
                if (MTProject.active.isEmpty)
                {
                    dragDropContextMenu.Items.Add("Import as Diffuse", null, (object o, EventArgs ea) =>
                    {
                        loadDiffuseBmp(true, imageTitle, bmpToUse);
                    });
                    dragDropContextMenu.Items.Add("Import as Height", null, (object o, EventArgs ea) =>
                    {
                        loadHeightBmp(true, imageTitle, bmpToUse);
                    });
                    dragDropContextMenu.Items.Add("Import as Normal", null, (object o, EventArgs ea) =>
                    {
                        loadNormalBmp(true, imageTitle, bmpToUse);
                    });
                }
                else
                {
                    dragDropContextMenu.Items.Add("Create New and Import as Diffuse", null, (object o, EventArgs ea) =>
                    {
                        DialogResult result = DialogResult.No;
                        if (MTProject.active.changedSinceLastSave)
                        {
                            result = MessageBox.Show("Save Changes to '" + MTProject.active.projectTitle + "'?", "Save Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                            if (result == DialogResult.Yes)
                            {
                                saveProject();
                                result = MTProject.active.changedSinceLastSave ? DialogResult.Cancel : DialogResult.No;
                            }
                        }
                        if (result == DialogResult.No)
                        {
                            loadDiffuseBmp(true, imageTitle, bmpToUse);
                        }
                    });
                    dragDropContextMenu.Items.Add("Create New and Import as Height", null, (object o, EventArgs ea) =>
                    {
                        DialogResult result = DialogResult.No;
                        if (MTProject.active.changedSinceLastSave)
                        {
                            result = MessageBox.Show("Save Changes to '" + MTProject.active.projectTitle + "'?", "Save Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                            if (result == DialogResult.Yes)
                            {
                                saveProject();
                                result = MTProject.active.changedSinceLastSave ? DialogResult.Cancel : DialogResult.No;
                            }
                        }
                        if (result == DialogResult.No)
                        {
                            loadHeightBmp(true, imageTitle, bmpToUse);
                        }
                    });
                    dragDropContextMenu.Items.Add("Create New and Import as Normal", null, (object o, EventArgs ea) =>
                    {
                        DialogResult result = DialogResult.No;
                        if (MTProject.active.changedSinceLastSave)
                        {
                            result = MessageBox.Show("Save Changes to '" + MTProject.active.projectTitle + "'?", "Save Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                            if (result == DialogResult.Yes)
                            {
                                saveProject();
                                result = MTProject.active.changedSinceLastSave ? DialogResult.Cancel : DialogResult.No;
                            }
                        }
                        if (result == DialogResult.No)
                        {
                            loadNormalBmp(true, imageTitle, bmpToUse);
                        }
                    });
                    // "Replace Base Image" is offered only when the base type is not Custom. It
                    // passes false for resetAllSettings, unlike the "Create New" items.
                    if (MTProject.active.projectBaseType != MapType.Custom)
                    {
                        dragDropContextMenu.Items.Add(new ToolStripSeparator());
                        dragDropContextMenu.Items.Add("Replace " + MTProject.active.projectBaseTypeStr + " Base Image", null, (object o, EventArgs ea) =>
                        {
                            DialogResult result = DialogResult.No;
                            if (MTProject.active.changedSinceLastSave)
                            {
                                result = MessageBox.Show("Save Changes to '" + MTProject.active.projectTitle + "'?", "Save Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                                if (result == DialogResult.Yes)
                                {
                                    saveProject();
                                    result = MTProject.active.changedSinceLastSave ? DialogResult.Cancel : DialogResult.No;
                                }
                            }
                            if (result == DialogResult.No)
                            {
                                if (MTProject.active.projectBaseType == MapType.Diffuse)
                                    loadDiffuseBmp(false, imageTitle, bmpToUse);
                                else if (MTProject.active.projectBaseType == MapType.Height)
                                    loadHeightBmp(false, imageTitle, bmpToUse);
                                else if (MTProject.active.projectBaseType == MapType.Normal)
                                    loadNormalBmp(false, imageTitle, bmpToUse);
                            }
                        });
                    }
                    dragDropContextMenu.Items.Add(new ToolStripSeparator());
                    // The label names the slot selected when the menu is built, but the callback
                    // reads mapSlotDropDown.selectedItem again when it is clicked.
                    dragDropContextMenu.Items.Add("Add as User Layer to " + MTProject.MapSlotStrings[mapSlotDropDown.selectedItem] + " Map Slot", null, (object o, EventArgs ea) =>
                    {
                        dragDropNewBlendLayerCallback(imageTitle, bmpToUse, MTProject.active.GetMapSlotByIndex(mapSlotDropDown.selectedItem));
                    });
                }
                dragDropContextMenu.ForeColor = Color.FromArgb(255, 150, 150, 150);
                dragDropContextMenu.BackColor = Color.FromArgb(255, 25, 25, 25);
                dragDropContextMenu.Closed += (object o, ToolStripDropDownClosedEventArgs ea) => MindTexWindow.main.MainGLControl.Focus();
                dragDropContextMenu.Show(e.X, e.Y);
                dragDropContextMenu.Focus();
            }
            else if (modelFileToUse.Length > 0)
            {
                // Models can be imported only into a non-empty project.
                if (MTProject.active.isEmpty)
                {
                    MessageBox.Show("Create or open a project to import custom models", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                ContextMenuStrip dragDropContextMenu = new ContextMenuStrip();
                dragDropContextMenu.Font = new Font("Young", 10.0f);
                dragDropContextMenu.ShowImageMargin = false;
                dragDropContextMenu.MouseWheel += new MouseEventHandler((object o, MouseEventArgs mea) =>
                {
                    dragDropContextMenu.Close();
                });
                dragDropContextMenu.Items.Add("Import Custom Model", null, (object o, EventArgs ea) =>
                {
                    // This is the same import as openCustomModel, with flags from the project. On
                    // success, the mesh selector is set to meshSingleSelects[9].
                    if (GLGeometryManager.LoadFile("Import Custom...", modelFileToUse, MTProject.active.flipModelUVS.value, MTProject.active.invertModelFaces.value, MTProject.active.swapModelYZ.value, MTProject.active.autoScaleModel.value))
                    {
                        MTProject.active.displayModelName = "Import Custom...";
                        meshToUseSelection.selectedItem = meshSingleSelects[9];
                    }
                });
                dragDropContextMenu.ForeColor = Color.FromArgb(255, 150, 150, 150);
                dragDropContextMenu.BackColor = Color.FromArgb(255, 25, 25, 25);
                dragDropContextMenu.Closed += (object o, ToolStripDropDownClosedEventArgs ea) => MindTexWindow.main.MainGLControl.Focus();
                dragDropContextMenu.Show(e.X, e.Y);
                dragDropContextMenu.Focus();
            }
        }

        public void OnDragLeave(EventArgs e)
        {

        }

        /// <summary>
        /// Handles the work panel's keyboard shortcuts. Each key test is independent and
        /// single-letter keys ignore modifiers, so Ctrl+R also resets the view zoom and Ctrl+F also
        /// runs the full-screen callback. Ctrl+S saves, Ctrl+Shift+S saves as, Ctrl+N starts a new
        /// project and Ctrl+O opens one. The view is re-rendered after every key, whether it was
        /// handled or not.
        /// </summary>
        public void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.OemMinus)
            {
                appInst.workspace.IncZoom(-1);
            }
            else if (e.KeyCode == Keys.Oemplus)
            {
                appInst.workspace.IncZoom(1);
            }
            // D2 and D3 are the top-row digit keys; they turn show2DDisplay on and off.
            if (e.KeyCode == Keys.D2)
            {
                MTProject.active.show2DDisplay.value = true;
            }
            if (e.KeyCode == Keys.D3)
            {
                MTProject.active.show2DDisplay.value = false;
            }
            if (e.KeyCode == Keys.V)
            {
                inArrowCallback();
            }
            if (e.KeyCode == Keys.F)
            {
                MindTexWindow.main.fullscreenButtonCallback();
            }
            if (e.Modifiers.HasFlag(Keys.Control))
            {
                if (e.KeyCode == Keys.S)
                {
                    if (e.Modifiers.HasFlag(Keys.Shift))
                        saveProjectAs();
                    else
                        saveProject();
                }
                else if (e.KeyCode == Keys.N)
                {
                    startNewProject();
                }
                else if (e.KeyCode == Keys.O)
                {
                    openProject();
                }
            }
            if (e.KeyCode == Keys.R)
            {
                MTProject.active.ResetViewZoom();
            }
            appInst.Render(false);
        }

        public void OnArrowKeys(Keys k)
        {
        }

        /// <summary>
        /// Releasing Print Screen while the base-image panel is visible refreshes the new-project
        /// screen and redraws it.
        /// </summary>
        public void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Snapshot && openBaseImagePanel.visible)
            {
                updateNewProjectScreen();
                appInst.Render(false);
            }
        }
        #endregion
    }
}
