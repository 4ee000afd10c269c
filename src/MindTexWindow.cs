/*
 * Hosts the main window: an OpenTK GL control fills the form, and when that control's Load event
 * fires the window sets up GL state, the geometry and material managers, the GUI overlay, the
 * license and update checks, and the workspace, and only then marks itself Loaded. Every input,
 * paint, resize and drag handler returns early until Loaded is true. After that, each event goes
 * to the GUI manager first and reaches the work panel or workspace only when the GUI did not
 * consume it. A frame is one Render pass: workspace, then GUI on top, then a buffer swap.
 * Current-user registry values hold the license key, its two hashes and the edge-gradient setting;
 * they are read at startup and written on activation and on close.
 */
using OpenTK;
using OpenTK.Graphics;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Net;
using System.Linq;
using System;
using System.IO;
using System.Management;
using Microsoft.Win32;
using MindTexPro.Properties;

namespace MindTexPro {
	public class MindTexWindow : Form {
		/// <summary>
		/// Assigned in the constructor, so it always refers to the most recently constructed
		/// window.
		/// </summary>
		public static MindTexWindow main;
		public GLGuiManager guiManager;
		public ActiveRenderManager activeRender;
		public GLControl MainGLControl;
		public WorkSpace workspace;
		public WorkPanelGUI workPanelGUI;
		public bool Loaded = false;
		GLGuiControl topLogoImage;
		GLGuiControl fullScreenGuiBtn;
		GLGuiControl exitFullScreenGuiBtn;
		public bool hasValidLicenseKey = false;
		/// <summary>
		/// In this file it only gates opening a project passed on the command line at load.
		/// </summary>
		public bool hasValidLicenseKeyOrIsOnTrial => hasValidLicenseKey || isOnTrial;
		public bool isOnTrial = false;
		/// <summary>
		/// Filled from WMI in StartUpChecks. ActivateLicenseKey hashes it, so activation must come
		/// after StartUpChecks for the stored hashes to match the ones recomputed on the next
		/// start.
		/// </summary>
		public string machineSerial = "";
		/// <summary>
		/// Saved when entering fullscreen and restored when leaving it.
		/// </summary>
		FormWindowState prevWindowState;
		/// <summary>
		/// Persisted as "1" or "0" when the form closes.
		/// </summary>
		public BoolVal showGradientEdgesInView = new(true);
        /// <summary>
        /// These batching fields only feed the window title: curBatchFile 3 with numBatchFiles 10
        /// adds " - 3/10 files".
        /// </summary>
        public bool isBatching = false;
        public int curBatchFile = 0;
        public int numBatchFiles = 0;
		private System.ComponentModel.IContainer components = null;

        #region Win32. DLLImport
        [DllImport("Shell32.dll")]
		static extern int SHChangeNotify(Int32 eventId, Int32 flags, IntPtr item1, IntPtr item2);
		#endregion

		public MindTexWindow() {
			InitializeComponent();

            // OpenTK GraphicsMode(color, depth, stencil, samples): 32-bit color, 24-bit depth,
            // 8-bit stencil and 8 samples, which the Multisample enable in GLSetupOnLoad relies
            // on.
            MainGLControl = new GLControl(new GraphicsMode(32, 24, 8, 8));
            // Only Load is hooked here; the other handlers are attached in MainGLControl_Load, so
            // none can fire before the GL context and managers exist.
            MainGLControl.Load += new EventHandler(this.MainGLControl_Load);
            MainGLControl.Dock = DockStyle.Fill;
            MainGLControl.Padding = new Padding(0);
            MainGLControl.Margin = new Padding(0);
            MainGLControl.AllowDrop = true;
            MainGLControl.BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(MainGLControl);
            main = this;
        }

        /// <summary>
        /// CreateSubKey opens or creates each level, so a first run gets empty keys rather than
        /// nulls. The license counts as valid for the Steam build, or when both stored hashes equal
        /// hashes recomputed from the stored key and this machine's serial. If any of the three
        /// values is missing, the flag stays false.
        /// </summary>
        public void StartUpChecks() {
            RegistryKey ffKey = Registry.CurrentUser.CreateSubKey("Software");
            RegistryKey ffSubKey = ffKey.CreateSubKey("TalveRex");
            RegistryKey settingsKey = ffSubKey.CreateSubKey("MindTex 2");

            object keyValue = settingsKey.GetValue("Key");
            object hash1Value = settingsKey.GetValue("LicenseHash1");
            object hash2Value = settingsKey.GetValue("LicenseHash2");

            //c# stuff is all terrible. get ready.
            ManagementObject wmi = new ManagementObject("Win32_OperatingSystem=@");
            // Mixing the OS serial into both hashes ties stored license values to this machine, so
            // copied registry values fail the comparison elsewhere.
            machineSerial = (string)wmi["SerialNumber"];
            //also its salty. get ready

            if(MindTexInfo.isSteamVersion) {
                hasValidLicenseKey = true;
            }
            else if (keyValue != null && hash1Value != null && hash2Value != null) {
                // Must stay identical to the strings built in ActivateLicenseKey; changing one
                // side alone invalidates every stored license.
                string checkHash1 = GetMd5Hash("l3l!" + (string)keyValue + "%awwhap[]*/''" + ((string)keyValue).Reverse() + "b3p1!5s" + machineSerial + "dwarp24$$3#@!");
                string checkHash2 = GetMd5Hash("uwotm8*@?!" + (string)keyValue + "%gditthis1s%4$$h@rd[]*/''" + ((string)keyValue).Reverse() + "b$p1!()s" + machineSerial + "okay&^#@!");

                if (checkHash1 == (string)hash1Value && checkHash2 == (string)hash2Value) {
					hasValidLicenseKey = true;
				}
            }

			object gradientEdgesValue = settingsKey.GetValue("UIEdgeGradient");
			if(gradientEdgesValue != null) {
				// Any stored value other than "0" turns gradients on; a missing value keeps the
				// default of true.
				showGradientEdgesInView.value = (string)gradientEdgesValue != "0";
            }

            if (!MindTexInfo.isSteamVersion) {
                // Only non-Steam builds check for updates.
                HttpWebRequest updateCheckClient = (HttpWebRequest)WebRequest.Create(Settings.Default.UpdateServer + "updatecheck-mt2.php");
                // Five-second timeout; a null Proxy makes the request go direct instead of through
                // the system proxy.
                updateCheckClient.Timeout = 5000;
                updateCheckClient.Proxy = null;
                try {
                    using HttpWebResponse resp = (HttpWebResponse)updateCheckClient.GetResponse();
                    using StreamReader responseReader = new(resp.GetResponseStream());
                    string resultString = responseReader.ReadToEnd();
                    // Expects the response split on '\n' into major, minor, patch and download
                    // link.
                    string[] results = resultString.Split("\n"[0]);
                    if (results.Length >= 4) {
                        int res = 0;
                        // Each failed parse sets the bit, so any unreadable number leaves res
                        // nonzero and suppresses the prompt.
                        res |= int.TryParse(results[0], out int major) ? 0 : 1;
                        res |= int.TryParse(results[1], out int minor) ? 0 : 1;
                        res |= int.TryParse(results[2], out int patch) ? 0 : 1;
                        string dlLink = results[3];
                        // Compares versions field by field: running 2.1.5 against 2.2.0 has equal
                        // majors and 1 < 2 in minor, so the update is offered, while 2.2.0 against
                        // 2.1.9 matches no clause.
                        if (res == 0 && (MindTexInfo.majorVersion < major || MindTexInfo.majorVersion == major && MindTexInfo.minorVersion < minor || MindTexInfo.majorVersion == major && MindTexInfo.minorVersion == minor && MindTexInfo.patchNumber < patch ) ) {
                            if (MessageBox.Show("A MindTex update is available (" + string.Format("{0}.{1}.{2}", major, minor, patch) + "). Download now?", "MindTex Update", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes) {
                                // Only absolute http or https links are opened; any other link is
                                // dropped silently after the user says Yes.
                                if (Uri.TryCreate(dlLink.Trim(), UriKind.Absolute, out Uri dlUri) && (dlUri.Scheme == Uri.UriSchemeHttp || dlUri.Scheme == Uri.UriSchemeHttps))
                                    Process.Start(dlUri.AbsoluteUri);
                            }
                        }
                    }
                    else {
                        // With fewer than four lines, the raw response is shown, titled with its
                        // line count.
                        MessageBox.Show(resultString, results.Length.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                } catch (WebException) {
                    //silently fail
                }
            }

            // Keys are closed in the reverse of the order they were opened.
            settingsKey.Close();
            ffSubKey.Close();
            ffKey.Close();
        }

        /// <summary>
        /// Stores the key with both machine-bound hashes and sets the flag at once. keyStr itself
        /// is not checked here; the next StartUpChecks accepts it because it recomputes the same
        /// hashes.
        /// </summary>
        public void ActivateLicenseKey(string keyStr) {
            RegistryKey ffKey = Registry.CurrentUser.CreateSubKey("Software");
            RegistryKey ffSubKey = ffKey.CreateSubKey("TalveRex");
            RegistryKey settingsKey = ffSubKey.CreateSubKey("MindTex 2");

            settingsKey.SetValue("Key", keyStr);
            settingsKey.SetValue("LicenseHash1", GetMd5Hash("l3l!" + keyStr + "%awwhap[]*/''" + (keyStr).Reverse() + "b3p1!5s" + machineSerial + "dwarp24$$3#@!"));
            settingsKey.SetValue("LicenseHash2", GetMd5Hash("uwotm8*@?!" + keyStr + "%gditthis1s%4$$h@rd[]*/''" + (keyStr).Reverse() + "b$p1!()s" + machineSerial + "okay&^#@!"));

            settingsKey.Close();
            ffSubKey.Close();
            ffKey.Close();

            hasValidLicenseKey = true;
        }

        /// <summary>
        /// MD5 of the UTF-8 bytes, written as lowercase hex with two characters per byte, so the
        /// result is always 32 characters long.
        /// </summary>
        public static string GetMd5Hash(string input) {
            using (MD5 md5Hash = MD5.Create()) {
                // Convert the input string to a byte array and compute the hash.
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

                // Create a new Stringbuilder to collect the bytes
                // and create a string.
                StringBuilder sBuilder = new StringBuilder();

                // Loop through each byte of the hashed data
                // and format each one as a hexadecimal string.
                for (int i = 0; i < data.Length; i++) {
                    sBuilder.Append(data[i].ToString("x2"));
                }

                // Return the hexadecimal string.
                return sBuilder.ToString();
            }
        }

		/// <summary>
		/// Shared by both fullscreen buttons and by double-clicking the top bar; ignored before
		/// Loaded because the buttons do not exist yet.
		/// </summary>
		public void fullscreenButtonCallback() {
            
			if(!this.Loaded) {
				return;
			}

			// A borderless window means fullscreen is active, so this branch restores the frame
			// and the saved state.
			if(this.FormBorderStyle == FormBorderStyle.None) {
				this.FormBorderStyle = FormBorderStyle.Sizable;
				this.WindowState = prevWindowState;
				fullScreenGuiBtn.visible = true;
				exitFullScreenGuiBtn.visible = false;
			}
			else {
				prevWindowState = this.WindowState;
				// Dropping to Normal first makes the later Maximized assignment a real state
				// change, so the borderless window is maximized again even when it was already
				// maximized.
				this.WindowState = FormWindowState.Normal;
				this.FormBorderStyle = FormBorderStyle.None;
				this.WindowState = FormWindowState.Maximized;
				fullScreenGuiBtn.visible = false;
				exitFullScreenGuiBtn.visible = true;
				// Switching TopMost on and off brings the window to the front without keeping it
				// above other windows.
				this.TopMost = true;
				this.TopMost = false;
			}

			// Redraws so the button swap shows at once.
			this.Render();
		}

		private void MainGLControl_Load(object sender, EventArgs e) {
			if(this.DesignMode) {
				return;
			}

			// Handlers are attached only here, after the context exists; each one still checks
			// Loaded, because setup below takes a while.
			MainGLControl.Paint += new PaintEventHandler(this.MainGLControl_Paint);
			MainGLControl.MouseDown += new MouseEventHandler(this.MainGLControl_MouseDown);
			MainGLControl.MouseMove += new MouseEventHandler(this.MainGLControl_MouseMove);
			MainGLControl.MouseUp += new MouseEventHandler(this.MainGLControl_MouseUp);
			MainGLControl.MouseLeave += new EventHandler(this.MainGLControl_MouseLeave);
			MainGLControl.SizeChanged += new EventHandler(this.MainGLControl_SizeChanged);
			MainGLControl.KeyDown += new KeyEventHandler(this.MainGLControl_KeyDown);
			MainGLControl.KeyUp += new KeyEventHandler(this.MainGLControl_KeyUp);
			MainGLControl.VSync = false;

			MainGLControl.AllowDrop = true;
			MainGLControl.DragDrop += new DragEventHandler(this.MainGLControl_DragDrop);
			MainGLControl.DragEnter += new DragEventHandler(this.MainGLControl_DragEnter);
			MainGLControl.DragLeave += new EventHandler(this.MainGLControl_DragLeave);
			MainGLControl.GotFocus += new EventHandler(this.GLControl_Focused);

            GraphicsContext.ShareContexts = true;
            MouseWheel += new MouseEventHandler(MainGLControl_MouseWheel);

            // The font bytes are pinned so their address stays fixed while AddMemoryFont reads
            // them; the "Young" family is used by the Beta label below.
            GCHandle gch = GCHandle.Alloc(MindTexPro.Properties.Resources.Young,GCHandleType.Pinned);
			IntPtr pFont = gch.AddrOfPinnedObject();
			PrivateFontCollection pfc = new PrivateFontCollection();
			pfc.AddMemoryFont(pFont, MindTexPro.Properties.Resources.Young.Length);
			gch.Free();

			// GLSetupOnLoad throws when required extensions are missing, which stops the load
			// before any manager is created.
			GLSetupOnLoad();
			GLGeometryManager.Initialize();
			GLMaterialManager.Initialize();
			guiManager = new GLGuiManager(MainGLControl);
			activeRender = new ActiveRenderManager();
			// Runs after the GUI manager exists but before the work panel, so license state is
			// known when the panel is built.
			StartUpChecks();
			// The work panel sits 20 px in, just below the logo's height.
			workPanelGUI = new WorkPanelGUI(this, new Point(20, 10 + MindTexPro.Properties.Resources.toplogo.Height));

            Bitmap logoBmp = MindTexPro.Properties.Resources.toplogo;
            topLogoImage = guiManager.AddChild(new GLGuiImage(logoBmp, new Point(20, 35), GLGuiAnchor.Top, GLGuiColorDesc.DefaultImage, true));
			if(MindTexInfo.isBeta) {
                GLGuiLabel label = new GLGuiLabel(new Font("Young", 11), new Point(topLogoImage.bounds.Right - 30, topLogoImage.bounds.Bottom), new Size(30, 24), GLGuiAnchor.Left | GLGuiAnchor.Top, GLGuiColorDesc.DefaultButton, true);
                guiManager.AddChild(label);
                label.SetString("Beta", true);
			}
			logoBmp = MindTexPro.Properties.Resources.fullScreen;
			// X is the control width minus the bitmap width minus 18, anchored right; for example,
			// 1264 − 32 − 18 = 1214.
			fullScreenGuiBtn = guiManager.AddChild(new GLGuiButton(logoBmp, new GLGuiControl.guiCallback(this.fullscreenButtonCallback), new Point(MainGLControl.Bounds.Width - logoBmp.Width - 18, 22), GLGuiAnchor.Right, GLGuiColorDesc.DefaultButton, 0, true));
			logoBmp = MindTexPro.Properties.Resources.exitFullscreen;
			// Placed exactly on the fullscreen button and created hidden; the two swap visibility
			// in fullscreenButtonCallback.
			exitFullScreenGuiBtn = guiManager.AddChild(new GLGuiButton(logoBmp, new GLGuiControl.guiCallback(this.fullscreenButtonCallback), new Point(fullScreenGuiBtn.placementPos.X, 22), GLGuiAnchor.Right, GLGuiColorDesc.DefaultButton, 0, false));

			workspace = new WorkSpace(this);
			this.SetupViewport();
			this.Render();
            this.SetDefaultWindowText();
            // Set last, so no handler acts on a half-built window.
            this.Loaded = true;

            if (hasValidLicenseKeyOrIsOnTrial) {
                string[] args = System.Environment.GetCommandLineArgs();
                // The first argument is opened only when it contains the project extension and the
                // user is licensed or on trial.
                if (args.Length > 1 && args[1].Contains(".mndtx2")) {
                    workPanelGUI.loadProject(args[1]);
                }
            }
        }

        /// <summary>
        /// The GUI sees the key first; wasTyping means a GUI field took it, so only a redraw
        /// follows. Otherwise the work panel handles it.
        /// </summary>
        void MainGLControl_KeyDown(object sender, KeyEventArgs e) {
			if(!Loaded) {
				return;
			}

			bool wasTyping = false;
			guiManager.OnKeyDown(e, ref wasTyping);
			if(!wasTyping) {
				workPanelGUI.OnKeyDown(e);
			}
			else {
				this.Render();
			}
		}

		void MainGLControl_KeyUp(object sender, KeyEventArgs e) {
			if(!Loaded) {
				return;
			}

			bool wasTyping = false;
			guiManager.OnKeyUp(e, ref wasTyping);
			if(!wasTyping) {
				workPanelGUI.OnKeyUp(e);
			}
			else { 
				this.Render();
			}
		}

		/// <summary>
		/// Arrow keys are intercepted here because WinForms handles them as navigation keys before
		/// KeyDown; returning true stops that default handling.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if(Loaded) {
				switch (keyData)
				{
					case Keys.Up:
					case Keys.Down:
					case Keys.Left:
					case Keys.Right:
                        bool wasTyping = false; 
						guiManager.OnArrowKeys(keyData, ref wasTyping);
						if(!wasTyping) {
							workPanelGUI.OnArrowKeys(keyData);
						}
						else {
							this.Render();
						}
						return true;
					default:
						break;
				}
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void MainGLControl_Paint(object sender, PaintEventArgs e) {
			if (!this.Loaded) {
				return;
			}

			this.Render();
		}

		/// <summary>
		/// Suffixes are appended in a fixed order: beta, trial, then the batch counter.
		/// </summary>
		public string GetWindowTextBase() {
			return "MindTex 2" + (MindTexInfo.isBeta ? " (Beta)" : "") + (isOnTrial ? " (Trial)" : "") + (isBatching ? $" - {curBatchFile}/{numBatchFiles} files" : "");
        }

		public void SetDefaultWindowText() {
            string baseStr = GetWindowTextBase();
            // Three forms: base only for an empty project, and title plus size and type, with "*"
            // after the title when unsaved. A 1024×512 unsaved project named Rock reads "Rock*
            // (1024 x 512 " followed by the type string and " Project)".
            if (MTProject.active.isEmpty) {
                this.Text = baseStr;
            }
            else if (MTProject.active.changedSinceLastSave) {
                this.Text = baseStr + " - " + MTProject.active.projectTitle + "* (" + (MTProject.active.baseTexture != null ? (MTProject.active.baseTexture.Width + " x " + MTProject.active.baseTexture.Height + " ") : "") + MTProject.active.projectBaseTypeStr + " Project)";
            }
            else {
				this.Text = baseStr + " - " + MTProject.active.projectTitle + " (" + (MTProject.active.baseTexture != null ? (MTProject.active.baseTexture.Width + " x " + MTProject.active.baseTexture.Height + " ") : "") + MTProject.active.projectBaseTypeStr + " Project)";
			}
        }

		/// <summary>
		/// GUI first. Otherwise a click in the strip above the logo's bottom edge only toggles
		/// fullscreen on a double click, clicks inside the work panel are dropped, and everything
		/// else goes to the workspace.
		/// </summary>
		public void MainGLControl_MouseDown(object sender, MouseEventArgs e) {
			if(!Loaded) {
				return;
			}
			bool wasClickedGui = false;
			guiManager.OnMouseDown(e, ref wasClickedGui);
			if(wasClickedGui) {
				this.Render();
			}
			else {
				if(e.Location.Y < topLogoImage.placementPos.Y + topLogoImage.originalSize.Height) {
					//toggle fullscreen by double clicking the top bar
					if(e.Clicks > 1) {
						fullscreenButtonCallback();
					}
				}
				else {
					if(workPanelGUI.bounds.Contains(e.Location)) {
						return;
					}
					workspace.OnMouseDown(e);
				}
			}
		}

        void MainGLControl_MouseUp(object sender, MouseEventArgs e) {
			if(!Loaded) {
				return;
			}
			// The workspace always gets the release first, even over the GUI, so a drag that ends
			// over the GUI still finishes.
			workspace.OnMouseUp(e);
			bool wasClickedGui = false;
			guiManager.OnMouseUp(e, ref wasClickedGui);
			if(wasClickedGui) {
				this.Render();
			}
		}

		private void MainGLControl_MouseMove(object sender, MouseEventArgs e) {
			if(!Loaded) {
				return;
			}

			// While the workspace holds both hover and cursor focus, the GUI is skipped entirely
			// and only a workspace change triggers a frame.
			if(workspace.HasHoverFocus && workspace.HasCursorFocus) { //dont bother re-rendering menubar stuff so long as the cursor isn't focused on top of it. performance
				if(workspace.OnMouseMove(e)) {
					if(activeRender.enabled) {
						activeRender.ActiveRenderUpdate();
					}
					else {
						this.Render();
					}
				}
				return;
			}
            bool wasHandled = false;
			bool cursorGoneFromGui = false;
            guiManager.OnMouseMove(e, ref wasHandled, ref cursorGoneFromGui);
			if(cursorGoneFromGui) {
				// The cursor left the GUI, so hover focus is cleared and the next move takes the
				// GUI path again.
				workspace.HasHoverFocus = false;
				this.Cursor = Cursors.Default;
				if(activeRender.enabled) {
					activeRender.ActiveRenderUpdate();
				}
				else {
					this.Render();
				}
			}
			else {
				if(e.Location.Y >= topLogoImage.placementPos.Y + topLogoImage.originalSize.Height) {
					this.Cursor = Cursors.Default;
					workspace.HasHoverFocus = true;
					// Short-circuits: the workspace only sees the move when the GUI did not
					// already handle it.
					wasHandled = wasHandled || workspace.OnMouseMove(e);
				}
				// With active rendering enabled, every move goes through ActiveRenderUpdate;
				// otherwise a frame is drawn only when something handled the move.
				if(activeRender.enabled) {
					activeRender.ActiveRenderUpdate();
				}
				else {
					if(wasHandled) {
                        this.Render();
                    }
                }
			}
		}

		/// <summary>
		/// Hooked on the form (see the Load handler), not on the GL control; the GUI is tried
		/// first, then the workspace.
		/// </summary>
		private void MainGLControl_MouseWheel(object sender, MouseEventArgs e) {
			if(!Loaded) {
				return;
			}
			bool wasHandled = false;
			guiManager.OnMouseWheel(e, ref wasHandled);
			if(wasHandled) {
				this.Render();
			}
			else if(workspace.OnMouseWheel(e)) {
				this.Render();
			}
		}

		private void MainGLControl_MouseLeave(object sender, EventArgs e) {
			if(!Loaded) {
				return;
			}

			bool cursorGoneFromGui = false;
			guiManager.OnMouseLeave(ref cursorGoneFromGui);
			if(cursorGoneFromGui) {
				this.Render();
			}
		}

		private void MainGLControl_SizeChanged(object sender, EventArgs e) {
			if(!Loaded) {
				return;
			}
			// Resizes the viewport and both projections; the Loaded check matters because
			// SetupViewport uses the workspace and GUI manager.
			SetupViewport();
		}

		private void MainGLControl_DragEnter(object sender, DragEventArgs e) {
			if(!this.Loaded) {
				return;
			}
			workPanelGUI.OnDragEnter(e);
		}

		private void MainGLControl_DragDrop(object sender, DragEventArgs e) {
			if(!Loaded) {
				return;
			}
			workPanelGUI.OnDragDrop(e);
		}

		private void MainGLControl_DragLeave(object sender, EventArgs e) {
			if(!Loaded) {
				return;
			}
			workPanelGUI.OnDragLeave(e);
		}

		private void MindTexWindow_MouseDown(object sender, MouseEventArgs e) {
        }

        private void MindTexWindow_MouseMove(object sender, MouseEventArgs e) {
        }

		/// <summary>
		/// Yes saves, and if the project is still marked changed afterwards the close is cancelled;
		/// Cancel also cancels; only No, or a successful save, lets the close proceed.
		/// </summary>
		private void MindTexWindow_FormClosing(object sender, FormClosingEventArgs e) {
			if(!Loaded)
				return;
			if(MTProject.active.changedSinceLastSave) {
				DialogResult res = MessageBox.Show("Save Changes to '" + MTProject.active.projectTitle + "'?", "Save Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
				if (res == DialogResult.Yes) {
					workPanelGUI.saveProject();
					res = MTProject.active.changedSinceLastSave ? DialogResult.Cancel : DialogResult.No;
				}
				if (res != DialogResult.No) {
					e.Cancel = true;
					return;
				}
			}

            RegistryKey ffKey = Registry.CurrentUser.CreateSubKey("Software");
            RegistryKey ffSubKey = ffKey.CreateSubKey("TalveRex");
            RegistryKey settingsKey = ffSubKey.CreateSubKey("MindTex 2");

			// Written as "1" or "0" to match the check in StartUpChecks.
			settingsKey.SetValue("UIEdgeGradient", (showGradientEdgesInView.value ? "1" : "0"));

			settingsKey.Close();
            ffSubKey.Close();
            ffKey.Close();

			// Settings are persisted before cleanup, while the project and managers still exist.
			MTProject.active.SaveMapExportPrefsToRegistry();

            workspace.CleanUp();
            guiManager.CleanUp();
			GLMaterialManager.CleanUp();
			ImageProcessing.CleanUp();
			activeRender.activeRenderProcessList.Clear();
		}

        #region GL Functions

        /// <summary>
        /// Checks extensions by substring in the extension string; for example, version "1.5.0" is
        /// reported as "1.5". The traced limits are only logged against the stated requirements,
        /// never enforced.
        /// </summary>
        private void GLSetupOnLoad() {
            string ext = GL.GetString(StringName.Extensions);

            if (!ext.Contains("GL_ARB_shading_language")) {
                throw new NotSupportedException(String.Format("MindTex requires OpenGL 2.0. Found {0}. Aborting.", GL.GetString(StringName.Version).Substring(0, 3)));
            }
            if (!ext.Contains("GL_ARB_texture_compression") || !ext.Contains("GL_EXT_texture_compression_s3tc")) {
                throw new NotSupportedException("MindTex requires support for texture compression. Aborting.");
            }

            int[] varInt = new int[1];
            GL.GetInteger(GetPName.MaxTextureImageUnits, out varInt[0]);
            Trace.WriteLine(varInt[0] + " TMU's for Fragment Shaders found. (2 required)");
            GL.GetInteger(GetPName.MaxVaryingFloats, out varInt[0]);
            Trace.WriteLine(varInt[0] + " varying floats between VS and FS allowed. (6 required)");
            GL.GetInteger(GetPName.MaxVertexUniformComponents, out varInt[0]);
            Trace.WriteLine(varInt[0] + " uniform components allowed in Vertex Shader. (6 required)");
            GL.GetInteger(GetPName.MaxFragmentUniformComponents, out varInt[0]);
            Trace.WriteLine(varInt[0] + " uniform components allowed in Fragment Shader. (11 required)");
            Trace.WriteLine("");

            GL.Disable(EnableCap.Dither);
            GL.FrontFace(FrontFaceDirection.Ccw);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);

            // Same dark gray as the form's BackColor, so resizing does not flash a different
            // color.
            GL.ClearColor(Color.FromArgb(255, 32, 32, 32));
            GL.Enable(EnableCap.DepthTest);
            GL.Enable(EnableCap.Blend);
            GL.Enable(EnableCap.Texture2D);
            GL.Enable(EnableCap.PointSmooth);
            GL.Enable(EnableCap.LineSmooth);
            GL.Enable(EnableCap.PolygonSmooth);
            GL.Enable(EnableCap.Multisample);
            GL.Enable(EnableCap.Normalize);
            GL.Hint(HintTarget.TextureCompressionHint, HintMode.Nicest);
            GL.Hint(HintTarget.PointSmoothHint, HintMode.Nicest);
            GL.Hint(HintTarget.LineSmoothHint, HintMode.Nicest);
            GL.Hint(HintTarget.PolygonSmoothHint, HintMode.Nicest);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
        }

        /// <summary>
        /// Needs the workspace and GUI manager to exist, which is why it is first called at the end
        /// of the Load handler.
        /// </summary>
        private void SetupViewport() {
            //gl stuff
            GL.Viewport(0, 0, MainGLControl.Width, MainGLControl.Height);
            workspace.SetupProjection(MainGLControl.Width, MainGLControl.Height);
			guiManager.SetupProjection();
        }

        /// <summary>
        /// Records lastMs from the active-render stopwatch, then draws the workspace before the GUI
        /// so the overlay lands on top; depth is cleared every frame.
        /// </summary>
        public void Render(bool isActiveRender = false) {
            activeRender.lastMs = activeRender.stopwatch.ElapsedMilliseconds;
            GL.ClearColor(Color.FromArgb(255, 32, 32, 32));
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            workspace.Draw();

			guiManager.Draw();

			this.MainGLControl.SwapBuffers();
        }

        #endregion

        void GLControl_Focused(object sender, EventArgs e) {
			if(!Loaded) {
				return;
			}
            // Under Mono a menu closed by Close() (a value box's Enter, the mouse wheel) keeps the
            // keyboard capture and eats every key; the view taking the focus back releases it.
            typeof(Application).GetProperty("KeyboardCapture", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)?.SetValue(null, null);
            // Hands the regained focus to the work panel.
            workPanelGUI.OnWindowFocus();
        }

		/// <summary>
		/// Disposes designer components only; GL resources are released in the FormClosing handler.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets a 1264×682 client size with a 900×600 minimum; the title set here is replaced by
		/// SetDefaultWindowText once loading finishes.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MindTexWindow));
			this.SuspendLayout();
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.FromArgb(32, 32, 32);
			this.ClientSize = new Size(1264, 682);
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			this.Margin = new Padding(2);
			this.MinimumSize = new Size(900, 600);
			this.Name = "MindTexWindow";
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.Text = "MindTex 2.0";
			this.FormClosing += new FormClosingEventHandler(this.MindTexWindow_FormClosing);
			this.MouseDown += new MouseEventHandler(this.MindTexWindow_MouseDown);
			this.MouseMove += new MouseEventHandler(this.MindTexWindow_MouseMove);
			this.ResumeLayout(false);
		}
    }
}
