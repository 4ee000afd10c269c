/*
 * Partial part of the work panel GUI class: it declares the panel's widget fields (sliders,
 * buttons, drop-downs, thumbnails, labels) and the numbers that drive the panel's slide animation,
 * and holds two methods that talk to the license server over HTTP. tryConnectTrialServer sends a
 * serial derived from the machine serial and reports the trial state. tryConnectActivateLicense
 * sends the entered key, checks the server's echoed hash, and activates the key on a match. Both
 * methods block until a response arrives or the 20-second timeout ends, and report every outcome
 * in a message box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Assimp;
using System.IO;
using System.Net;
using System.Drawing.Imaging;

namespace MindTexPro
{
    public partial class WorkPanelGUI
    {
        /// <summary>
        /// Returns Rectangle.Empty until workPanel exists, so callers can read the bounds before
        /// the panel is built without a null check.
        /// </summary>
        public System.Drawing.Rectangle bounds { get { return workPanel != null ? workPanel.bounds : System.Drawing.Rectangle.Empty; } }

        /// <summary>
        /// The filter alternates description and pattern separated by '|', the format a file dialog
        /// filter expects; the last pair matches every file.
        /// </summary>
        const string supportedModelFormatsFilter = "3ds Max 3DS (.3ds)|*.3ds|Wavefront Object (.obj)|*.obj|Collada (.dae)|*.dae|Blender 3D (.blend)|*.blend|LightWave (.lwo)|*.lwo|Modo (.lxo)|*.lxo|DirectX X (.x)|*.x|AC3D (.ac)|*.ac|Milkshape 3D (.ms3d)|*.ms3d|Quake I (.mdl)|*.mdl|Quake II (.md2)|*.md2|Quake III Mesh (.md3)|*.md3|Doom 3 (.md5)|*.md5|Valve Model (.smd, .vta)|*smd;*.vta|Starcraft II M3 (.m3)|*.m3|Unreal (.3d)|*.3d|Autodesk FBX 2011-2013 (.fbx)|*.fbx|All Files (*.*)|*.*";

        public GLGuiProgressIndicator progressIndicator;

        public GLGuiLabel statusLabel;
        public GLGuiLabel infoLabel;
        public GLGuiLabel toolTipLabel;

        GLGuiPanel workPanel = null, menuHeaderPanel = null, workspaceAnimPanel = null, viewPanel = null, meshPanel = null,
            optionsPanel = null, utilsPanel = null, helpPanel = null;
        GLGuiSlider uScalingSlider, vScalingSlider, uOffsetSlider, vOffsetSlider, uScrollSlider, vScrollSlider,
            lightAmbRSlider, lightAmbGSlider, lightAmbBSlider,
            lightARSlider, lightAGSlider, lightABSlider, lightBRSlider, lightBGSlider, lightBBSlider,
            lightSpreadSlider, lightDistSlider, lightIntenSlider, ambIntenSlider;
        GLGuiImage workPanelBg;
        GLGuiPanel openBaseImagePanel, mapExportSettingsPanel;
        GLGuiLabel openBaseImagePanelOrLabel;
        GLGuiButton blankProjBtn, openDiffBtn, openHeightBtn, openNormBtn, pasteDiffBtn, pasteHeightBtn, pasteNormBtn, replaceBaseImgBtn;

        int orLabelYPos0 = 64, orLabelYPos1 = 164, blankProjYPos0 = 102, blankProjYPos1 = 222;

        GLGuiPanel texturesHeaderPanel;
        public GLGuiDropDown mapSlotDropDown, documentationDropDown;

        bool showEditSkyboxPanel = false;

        GLGuiSingleSelect batchExportTypeImages, batchExportTypeProjects;
        GLGuiLabel batchInputDirectoryLabel, batchOutputDirectoryLabel;
        GLGuiDropDown batchOutputFormatDropdown;

        GLGuiImage dropDownArrow;
        GLGuiMixedChannelImage mapThumbnail;
        GLGuiScrollPanel browsePanel;
        GLGuiButton inArrowBtn;
        GLGuiImage topDottedDivider, topDottedDivider2, hDivider;
        GLGuiLabel replaceBaseImageBtnLabel;
        GLGuiButton saveAsBtn, saveBtn, openBtn, newBtn;
        GLGuiLabel meshStatsLabel;
        GLGuiSingleSelect prevMeshSelectionSS, viewSingleSelect, mapsSingleSelect;

        MindTexWindow appInst;

        GLGuiImage envMapFrontThumb, envMapBackThumb, envMapLeftThumb, envMapRightThumb, envMapUpThumb, envMapDownThumb;

        /// <summary>
        /// Public progress value for the work panel's slide; the start and end fields below hold
        /// the endpoints that the progress moves between.
        /// </summary>
        public double workPanelOffsetLerp = 0.0;
        double workPanelLerpVelocity = 0.0;
        int workPanelLerpStart, workPanelLerpEnd, workPanelOrigWidth;
        int inArrowLerpStart = 0, inArrowLerpEnd = 0;
        int workspaceAnimPanelWidthStart, workspaceAnimPanelWidthEnd, workspaceAnimPanelXStart, workspaceAnimPanelXEnd;

        private void tryConnectTrialServer()
        {
            // The trial serial is the machine serial hashed with a salt, so the raw machine serial
            // itself is never sent.
            string sn = MindTexWindow.GetMd5Hash(MindTexWindow.main.machineSerial + "TRIAL_SERIAL_SALT");
            // A second hash of the derived serial with another salt is sent alongside it, giving
            // the server a pair it can check against each other.
            string snh = MindTexWindow.GetMd5Hash(sn + "TRIAL_SERIAL_HASH_SALT");

            HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(Properties.Settings.Default.LicenseServer + "triallogin-mt2.php?p=SERVER_PASSWORD&sn=" + sn + "&snh=" + snh);
            // 20000 ms is 20 seconds; GetResponse blocks the calling thread for up to that long.
            webReq.Timeout = 20000;
            // With no proxy, the request goes directly to the server and skips the system proxy
            // lookup.
            webReq.Proxy = null;

            try
            {
                // The using blocks dispose the response and the reader on every path, including
                // when a branch below shows a message box.
                using (HttpWebResponse webResp = (HttpWebResponse)webReq.GetResponse())
                using (StreamReader sr = new StreamReader(webResp.GetResponseStream()))
                {
                    string respStr = sr.ReadToEnd();

                    // Markers are tested in this order and the first match wins, so a response
                    // containing both an error marker and <YES> counts as an error.
                    if (respStr.Contains("<NO_0>"))
                    {
                        MessageBox.Show("Error communicating with trial server", "Trial Authentication Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (respStr.Contains("<NO_1>"))
                    {
                        MessageBox.Show("Trial period has expired!", "Trial Authentication Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (respStr.Contains("<YES>"))
                    {
                        MindTexWindow.main.isOnTrial = true;
                        // The success reply carries the day count as its second ';' field; for
                        // example "<YES>;12" shows "12 days remaining".
                        MessageBox.Show(respStr.Split(';')[1] + " days remaining", "MindTex 2 Trial", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // Runs after isOnTrial is set, so the refreshed title can reflect the
                        // trial state.
                        MindTexWindow.main.SetDefaultWindowText();
                    }
                    else
                    {
                        MessageBox.Show("Unknown error has occurred", "Trial Authentication Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            catch (WebException e)
            {
                // Only WebException is caught, which covers connection failures, timeouts and HTTP
                // error statuses; any other exception reaches the caller.
                MessageBox.Show("Could not connect to trial server (" + e.Message + ")", "Trial Authentication Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void tryConnectActivateLicense()
        {
            // The key is sent together with its salted hash, so the server can check that the pair
            // matches.
            string lkh = MindTexWindow.GetMd5Hash(licenseKeyEntryString.value + "LICENSE_KEY_SALT");

            HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(Properties.Settings.Default.LicenseServer + "activate-mt2.php?p=SERVER_PASSWORD&lk=" + licenseKeyEntryString.value + "&lkh=" + lkh);
            webReq.Timeout = 20000;
            webReq.Proxy = null;

            try
            {
                using (HttpWebResponse webResp = (HttpWebResponse)webReq.GetResponse())
                using (StreamReader sr = new StreamReader(webResp.GetResponseStream()))
                {
                    string respStr = sr.ReadToEnd();

                    if (respStr.Contains("<NO_0>"))
                    {
                        MessageBox.Show("Error communicating with activation server", "License Activation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (respStr.Contains("<NO_1>"))
                    {
                        MessageBox.Show("Invalid license key", "License Activation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (respStr.Contains("<NO_2>"))
                    {
                        // <NO_2> is checked before <YES>, so an over-used key is reported even if
                        // the reply also contains <YES>.
                        MessageBox.Show("License key has been activated too many times", "License Activation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (respStr.Contains("<YES>"))
                    {
                        // The server must echo the key hashed with a different salt as the second
                        // ';' field; for example "<YES>;h" activates only when h equals that hash.
                        // A reply that only contains <YES> fails this check.
                        if (respStr.Split(';')[1] == MindTexWindow.GetMd5Hash(licenseKeyEntryString.value + "LICENSE_RESPONSE_SALT"))
                        {
                            MessageBox.Show("License Activated Successfully!", "License Activated", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            // The key is activated only after the success box is closed, because
                            // MessageBox.Show blocks until the user dismisses it.
                            MindTexWindow.main.ActivateLicenseKey(licenseKeyEntryString.value);
                        }
                        else
                        {
                            MessageBox.Show("Server response validation error", "License Activation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }

                        // The title is refreshed in both <YES> branches, even when validation
                        // fails.
                        MindTexWindow.main.SetDefaultWindowText();
                    }
                    else
                    {
                        MessageBox.Show("Unknown error has occurred", "License Activation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            catch (WebException e)
            {
                // As in the trial method, only WebException is handled here; other exceptions
                // reach the caller.
                MessageBox.Show("Could not connect to license activation server (" + e.Message + ")", "License Activation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
