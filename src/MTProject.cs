/*
 * Keeps one editable texture project: the base image, eight map slots, their export settings,
 * camera, light, UV and display values, and an environment cubemap built from six face bitmaps.
 * The instance is created on first use of the active property. Its constructor reads export
 * preferences from the per-user registry and writes out the built-in models, then the defaults are
 * applied. Each Load…BaseImage method frees the old slots and rebuilds them in dependency order,
 * and can carry layer values over through export and import. SaveProjectToFile and
 * LoadProjectFromFile write and read one binary layout field by field, so any change to one must
 * be mirrored in the other.
 */
using System;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics;
using System.IO;
using System.Management;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Forms;

namespace MindTexPro
{
	public class MTProject
	{
		/// <summary>
		/// Backing field for active; it stays null until the first read, so every caller shares a
		/// single project.
		/// </summary>
		static MTProject _activeProject = null;
		/// <summary>
		/// The first read constructs the project and calls ResetAllToDefaults, and both run OpenGL
		/// calls. That first read must therefore happen only once a GL context is current.
		/// </summary>
		public static MTProject active
		{
			get
			{
				if (_activeProject == null)
				{
					_activeProject = new MTProject();
					_activeProject.ResetAllToDefaults();
				}
				return _activeProject;
			}
		}
		
		/// <summary>
		/// The getter reports false whenever isEmpty is true, so a freshly cleaned project never
		/// shows as unsaved. The setter refreshes the title of the main window, so it needs that
		/// window to exist.
		/// </summary>
		public bool changedSinceLastSave
		{
			get
			{
				return _changedSinceLastSave && !isEmpty;
			}
			set
			{
				_changedSinceLastSave = value;
				MindTexWindow.main.SetDefaultWindowText();
			}
		}
		bool _changedSinceLastSave = false;
		
		/// <summary>
		/// CleanUp sets this to true and the project builders set it back to false. Each change
		/// also refreshes the window title, because the title depends on changedSinceLastSave,
		/// which reads this flag.
		/// </summary>
		public bool isEmpty
		{
			get
			{
				return _isEmpty;
			}
			set
			{
				_isEmpty = value;
				MindTexWindow.main.SetDefaultWindowText();
			}
		}
		
		/// <summary>
		/// The project starts empty until one of the load or create methods finishes.
		/// </summary>
		bool _isEmpty = true;
		
		#region main project data
		
		//project title
		public string projectTitle = "";
		/// <summary>
		/// Set to the path of the last save or load; a new base image or empty project clears it to
		/// "".
		/// </summary>
		public string lastSavePath = "";
		
		//main properties
		public string baseImageName = "";
		/// <summary>
		/// Display label set alongside projectBaseType by each builder: "Diffuse", "Normal",
		/// "Height" or "Empty".
		/// </summary>
		public string projectBaseTypeStr = "Unknown";
		/// <summary>
		/// Decides how the slots are wired to each other, and whether saving embeds the base image
		/// (any type but Custom does).
		/// </summary>
		public MapType projectBaseType;
		/// <summary>
		/// Name under which the viewer's model is registered with GLGeometryManager. "Import
		/// Custom..." marks a user model whose geometry is stored inside the project file.
		/// </summary>
		public string displayModelName = "";
		/// <summary>
		/// These four model flags are written to and read from the project file in this order.
		/// </summary>
		public BoolVal autoScaleModel = new BoolVal(true);
		public BoolVal flipModelUVS = new BoolVal(true);
		public BoolVal invertModelFaces = new BoolVal(false);
		public BoolVal swapModelYZ = new BoolVal(false);
		
		//user values
		public DoubleValue autoTile = new DoubleValue(0, true, 0, 1);
		/// <summary>
		/// The constructor narrows the display size to the range from 1 to the largest GL texture
		/// size. The base-image loaders then fit it to the image.
		/// </summary>
		public IntVal textureDisplayWidth = new IntVal(1024);
		public IntVal textureDisplayHeight = new IntVal(1024);
		
		//environment variables
		public bool hasCustomEnvMap;
		
		//camera variables
		public float cameraAngleY;
		/// <summary>
		/// The camera angles, distance and pan are set by ResetViewZoom and saved as floats.
		/// </summary>
		public float cameraAngleX;
		public float cameraDistance;
		public Vector3 panOffset = Vector3.Zero;
		
		//light variables
		public DoubleValue lightSpread = new DoubleValue(30, false, -180d, 180d);
		/// <summary>
		/// Each DoubleValue carries a default followed by a lower and upper bound. For example, the
		/// light distance defaults to 1.2 within 0.8 to 1.6.
		/// </summary>
		public DoubleValue lightDistance = new DoubleValue(1.2, false, 0.8, 1.6);
		public DoubleValue lightIntensity = new DoubleValue(1, false, 0, 3);
		public DoubleValue ambientIntensity = new DoubleValue(1, false, 0, 3);
		
		/// <summary>
		/// Colour components of the two lights and of the ambient term, each in the range 0 to 1.
		/// ResetLighting puts them back to these defaults.
		/// </summary>
		public DoubleValue lightAColorR = new DoubleValue(0.4, false, 0, 1);
		public DoubleValue lightAColorG = new DoubleValue(0.65, false, 0, 1);
		public DoubleValue lightAColorB = new DoubleValue(0.8, false, 0, 1);
		
		public DoubleValue lightBColorR = new DoubleValue(0.8, false, 0, 1);
		public DoubleValue lightBColorG = new DoubleValue(0.65, false, 0, 1);
		public DoubleValue lightBColorB = new DoubleValue(0.4, false, 0, 1);
		
		/// <summary>
		/// All three ambient components share one default, so the ambient colour starts out grey.
		/// </summary>
		public DoubleValue lightAmbientColorR = new DoubleValue(0.12549019607843137, false, 0, 1);
		public DoubleValue lightAmbientColorG = new DoubleValue(0.12549019607843137, false, 0, 1);
		public DoubleValue lightAmbientColorB = new DoubleValue(0.12549019607843137, false, 0, 1);
		
		/// <summary>
		/// The light angles are zeroed by ResetViewZoom in 3D mode and saved after the camera
		/// values.
		/// </summary>
		public float lightAngleX;
		public float lightAngleY;
		/// <summary>
		/// Display toggles. ResetAllToDefaults resets showSkybox here; useLightA and useLightB are
		/// reset by ResetLighting.
		/// </summary>
		public BoolVal showSkybox = new BoolVal(false);
		public BoolVal showLightIndicators = new BoolVal(false);
		public BoolVal useLightA = new BoolVal(true);
		public BoolVal useLightB = new BoolVal(true);
		
		//uv variables
		public DoubleValue textureUScaling = new DoubleValue(1, false, 0, 8);
		/// <summary>
		/// UV scale, offset and scroll values are reset together by ResetTiling. They are saved as
		/// six doubles in the order U offset, V offset, U scale, V scale, U speed, V speed.
		/// </summary>
		public DoubleValue textureVScaling = new DoubleValue(1, false, 0, 8);
		public DoubleValue textureUOffset = new DoubleValue(0, false, -1, 1);
		public DoubleValue textureVOffset = new DoubleValue(0, false, -1, 1);
		public DoubleValue textureUScrollSpeed = new DoubleValue(0, false, -1, 1);
		public DoubleValue textureVScrollSpeed = new DoubleValue(-0.1, false, -1, 1);
		
		//display variables
		public BoolVal draw2Sided = new BoolVal(true);
		/// <summary>
		/// draw2Sided and showWireframe are reset by ResetAllToDefaults and stored in the project
		/// file.
		/// </summary>
		public BoolVal showWireframe = new BoolVal(false);
		
		//height variables
		public DoubleValue heightDisplacement = new DoubleValue(0.5, false, 0, 1);
		
		//specular variables
		public DoubleValue specularIntensity = new DoubleValue(1, false, 0, 1);
		
		//gloss variables
		public DoubleValue glossIntensity = new DoubleValue(0.7, false, 0, 1);
		
		//base texture
		public MTTexture baseTexture;
		
		//2d display
		public BoolVal show2DDisplay = new BoolVal(false);
		/// <summary>
		/// The 2D view's pan and zoom are used only while show2DDisplay is on, which is when
		/// ResetViewZoom resets them (zoom back to 0.5).
		/// </summary>
		public Vector2 offset2DView = Vector2.Zero;
		public float zoom2DView = 0.5f;
		
		//main map slots (not affected by projectBaseType)
		public const int NumMapSlots = 8;
		/// <summary>
		/// One entry per slot, in the index order of GetMapSlotByIndex and MapSlotStrings; every
		/// export array here has NumMapSlots entries. Entries 5 and 6, the glow and reflect slots,
		/// start disabled.
		/// </summary>
		public BoolVal[] mapSlotsEnabled = new BoolVal[]
		{
			new BoolVal(true),
			new BoolVal(true),
			new BoolVal(true),
			new BoolVal(true),
			new BoolVal(true),
			new BoolVal(false),
			new BoolVal(false),
			new BoolVal(true)
		};
		
		/// <summary>
		/// The export channel recipe for each slot, as a string. It is saved in the project file
		/// and in the registry, and reset by ResetMapExportSettings(false).
		/// </summary>
		public StringVal[] mapExportChannelGeneration = new StringVal[]
		{
			new StringVal("D.r; D.g; D.b; D.a"),
			new StringVal("N.r; N.g; N.b"),
			new StringVal("H.r"),
			new StringVal("S.r; S.g; S.b"),
			new StringVal("G.r"),
			new StringVal("I.r"),
			new StringVal("R.r"),
			new StringVal("O.r"),
		};
		
		/// <summary>
		/// The export format for each slot, kept as an int. It is stored in the registry as a
		/// DWORD, which is why loading it back casts the value to int.
		/// </summary>
		public IntVal[] mapExportFormat = new IntVal[]
		{
			new IntVal(0),
			new IntVal(1),
			new IntVal(2),
			new IntVal(1),
			new IntVal(2),
			new IntVal(2),
			new IntVal(2),
			new IntVal(2),
		};
		
		/// <summary>
		/// The prefix and suffix wrap each exported file name. The suffix defaults differ per slot;
		/// for example, the diffuse slot gets "_d" and the ambient-occlusion slot gets "_ao".
		/// </summary>
		public StringVal[] mapExportPrefix = new StringVal[]
		{
			new StringVal(""),
			new StringVal(""),
			new StringVal(""),
			new StringVal(""),
			new StringVal(""),
			new StringVal(""),
			new StringVal(""),
			new StringVal(""),
		};
		
		public StringVal[] mapExportSuffix = new StringVal[]
		{
			new StringVal("_d"),
			new StringVal("_n"),
			new StringVal("_h"),
			new StringVal("_s"),
			new StringVal("_g"),
			new StringVal("_si"),
			new StringVal("_r"),
			new StringVal("_ao")
		};
		
		/// <summary>
		/// Export sizes start at 128 with a minimum of 1. ResetMapExportSettings lowers the maximum
		/// to the largest GL texture size. The loaders set both the value and initialValue to the
		/// base image size, so later resets return to that size.
		/// </summary>
		public IntVal[] mapExportWidths = new IntVal[]
		{
			new IntVal(128, 1, int.MaxValue),
			new IntVal(128, 1, int.MaxValue),
			new IntVal(128, 1, int.MaxValue),
			new IntVal(128, 1, int.MaxValue),
			new IntVal(128, 1, int.MaxValue),
			new IntVal(128, 1, int.MaxValue),
			new IntVal(128, 1, int.MaxValue),
			new IntVal(128, 1, int.MaxValue),
		};
		
		public IntVal[] mapExportHeights = new IntVal[]
		{
			new IntVal(128, 1, int.MaxValue),
			new IntVal(128, 1, int.MaxValue),
			new IntVal(128, 1, int.MaxValue),
			new IntVal(128, 1, int.MaxValue),
			new IntVal(128, 1, int.MaxValue),
			new IntVal(128, 1, int.MaxValue),
			new IntVal(128, 1, int.MaxValue),
			new IntVal(128, 1, int.MaxValue),
		};
		
		#endregion
		
		#region environment map values
		
		/// <summary>
		/// The built-in face bitmaps are kept so that UseDefaultEnvironmentMap can put them back
		/// after a custom map.
		/// </summary>
		Bitmap defaultEnvMapFront = Properties.Resources.environmentMapFront;
		Bitmap defaultEnvMapBack = Properties.Resources.environmentMapBack;
		Bitmap defaultEnvMapUp = Properties.Resources.environmentMapUp;
		Bitmap defaultEnvMapDown = Properties.Resources.environmentMapDown;
		Bitmap defaultEnvMapLeft = Properties.Resources.environmentMapLeft;
		Bitmap defaultEnvMapRight = Properties.Resources.environmentMapRight;
		
		/// <summary>
		/// GL texture names for the cubemap and its six separate face textures.
		/// CleanUpEnvironmentMap sets them to 0 once they are deleted.
		/// </summary>
		public int environmentMap;
		public int environmentMapFront;
		public int environmentMapBack;
		public int environmentMapUp;
		public int environmentMapDown;
		public int environmentMapLeft;
		public int environmentMapRight;
		
		/// <summary>
		/// Wrappers that hold the current face bitmaps. CreateEnvironmentMap creates them on first
		/// use, and custom maps or defaults are swapped in by replacing their bitmaps.
		/// </summary>
		public MTTexture environmentMapFrontTex;
		public MTTexture environmentMapBackTex;
		public MTTexture environmentMapUpTex;
		public MTTexture environmentMapDownTex;
		public MTTexture environmentMapLeftTex;
		public MTTexture environmentMapRightTex;
		
		#endregion
		
		#region individual map slots
		
		/// <summary>
		/// The eight slots are rebuilt by every project builder and set to null by CleanUp.
		/// GetMapSlotByIndex maps them to indexes 0 to 7 in this order.
		/// </summary>
		public MTDiffuseMapSlot diffuseMapSlot;
		public MTNormalMapSlot normalMapSlot;
		public MTHeightMapSlot heightMapSlot;
		public MTSpecularMapSlot specularMapSlot;
		public MTGlossMapSlot glossMapSlot;
		public MTGlowMapSlot glowMapSlot;
		public MTReflectMapSlot reflectMapSlot;
		public MTAmbOccMapSlot ambOccMapSlot;
		
		#endregion
		
		//loads export prefs, creates the blank textures and loads the built-in display models
		MTProject()
		{
			// Field initializers have already built the export arrays, so registry values can
			// overwrite their defaults here.
			LoadMapExportPrefsFromRegistry();
			
			textureDisplayWidth.minVal = textureDisplayHeight.minVal = 1;
			// The upper limit is read from GL, so construction needs a current GL context.
			textureDisplayWidth.maxVal = textureDisplayHeight.maxVal = GLTextureUtils.GetMaxSupportedGLTextureSize();
			
			// Shared fallback textures. BindAllMapSlotComposites binds these before any slot binds
			// its composite.
			blankDiff = new MTTexture(Properties.Resources.blankDiff, true, false);
			blankNorm = new MTTexture(Properties.Resources.blankNorm, true, false);
			blankSIRAO = new MTTexture(Properties.Resources.blankSIRAO, true, false);
			
			// The models are kept in a "Data" folder under the roaming application-data folder,
			// which is created if it is missing.
			string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Data");
			if (!Directory.Exists(dataDir))
			{
				Directory.CreateDirectory(dataDir);
			}
			
			//built-in models, written out once and then loaded from disk
			string[] modelNames = new string[]
			{
				"Sphere",
				"Cylinder",
				"Plane",
				"Smooth Cylinder",
				"Box",
				"Smooth Box",
				"Terrain Patch A",
				"Terrain Patch B",
				"Teapot",
			};
			// modelFiles and modelData are index-aligned with modelNames; entry i of each
			// describes the same model.
			string[] modelFiles = new string[]
			{
				"sphere.obj",
				"cylinder.obj",
				"plane.obj",
				"smoothCylinder.obj",
				"box.obj",
				"smoothBox.obj",
				"terrainPatchA.obj",
				"terrainPatchB.obj",
				"teapot.obj",
			};
			byte[][] modelData = new byte[][]
			{
				Properties.Resources.sphere,
				Properties.Resources.cylinder,
				Properties.Resources.plane,
				Properties.Resources.smoothCylinder,
				Properties.Resources.box,
				Properties.Resources.smoothBox,
				Properties.Resources.terrainPatchA,
				Properties.Resources.terrainPatchB,
				Properties.Resources.teapot,
			};
			
			// A model file is written only when it does not exist yet, so a file already on disk
			// is what gets loaded. Each model is registered under its display name, for example
			// "Sphere", which displayModelName refers to.
			for (int i = 0; i < modelNames.Length; i++)
			{
				string modelPath = dataDir + "/" + modelFiles[i];
				if (!File.Exists(modelPath))
				{
					File.WriteAllBytes(modelPath, modelData[i]);
				}
				GLGeometryManager.LoadFile(modelNames[i], modelPath, true, false, false, true);
			}
		}
		
		//initialies default texture with the provided parameters, resetting all settings if specified
		public void LoadDiffuseBaseImage(string baseImgName, Bitmap image, bool resetAllSettings = true)
		{
			#region save List values for after initialization
			
			// These stay null when settings are reset; they hold the old layer values only when
			// the slots are to keep them.
			MTMapSlotValues diffSlotValues = null;
			MTMapSlotValues normalSlotValues = null;
			MTMapSlotValues heightSlotValues = null;
			MTMapSlotValues specularSlotValues = null;
			MTMapSlotValues glossSlotValues = null;
			MTMapSlotValues glowSlotValues = null;
			MTMapSlotValues reflectSlotValues = null;
			MTMapSlotValues ambOccSlotValues = null;
			
			// Keeping settings exports from the current slots, so a project must already be loaded
			// or created, or these calls hit null slots.
			if (resetAllSettings)
			{
				ResetAllToDefaults();
			}
			else
			{
				diffSlotValues = diffuseMapSlot.ExportMapSlotValues();
				normalSlotValues = normalMapSlot.ExportMapSlotValues();
				heightSlotValues = heightMapSlot.ExportMapSlotValues();
				specularSlotValues = specularMapSlot.ExportMapSlotValues();
				glossSlotValues = glossMapSlot.ExportMapSlotValues();
				glowSlotValues = glowMapSlot.ExportMapSlotValues();
				reflectSlotValues = reflectMapSlot.ExportMapSlotValues();
				ambOccSlotValues = ambOccMapSlot.ExportMapSlotValues();
			}
			
			#endregion
			
			// The longer side is capped at 1024 and the other side is scaled to keep the aspect
			// ratio, truncated to an int. For example, 2048×1024 becomes 1024×512, 600×1200
			// becomes 512×1024, and 300×200 stays 300×200. A square image takes the else branch.
			int maxDimension = 1024;
			if (image.Height > image.Width)
			{
				textureDisplayHeight.value = Math.Min(image.Height, maxDimension);
				textureDisplayWidth.value = (int)((double)textureDisplayHeight.value * image.Width / image.Height);
			}
			else
			{
				textureDisplayWidth.value = Math.Min(image.Width, maxDimension);
				textureDisplayHeight.value = (int)((double)textureDisplayWidth.value * image.Height / image.Width);
			}
			
			projectTitle = baseImgName;
			lastSavePath = "";
			// isEmpty is still whatever it was before, so the getter may read false until isEmpty
			// is cleared at the end.
			changedSinceLastSave = true;
			baseImageName = baseImgName;
			projectBaseTypeStr = "Diffuse";
			projectBaseType = MapType.Diffuse;

			// Only the slots are freed here. The environment map and display model stay, and
			// isEmpty becomes true until this method ends.
			CleanUp(true);
			
			// The new base texture has to exist before the export sizes and the slots below are
			// derived from it.
			baseTexture = new MTTexture(image);
			
			// The slots are null at this point, so the size reset cannot trigger any composite
			// updates.
			ResetMapExportSettings(true);
			for (int i = 0; i < mapExportWidths.Length; i++)
			{
				// Setting initialValue too makes later size resets return to the base image size;
				// a 2048×1024 image gives 2048×1024 for every slot.
				mapExportWidths[i].value = mapExportWidths[i].initialValue = baseTexture.Width;
			}
			for (int i = 0; i < mapExportHeights.Length; i++)
			{
				mapExportHeights[i].value = mapExportHeights[i].initialValue = baseTexture.Height;
			}
			
			// The build order follows the constructor arguments: height is built on normal,
			// specular on diffuse, gloss on specular, and ambient occlusion and glow on reflect.
			// Each slot must exist before a slot that takes it.
			diffuseMapSlot = new MTDiffuseMapSlot(baseTexture, MapType.Diffuse);
			normalMapSlot = new MTNormalMapSlot(baseTexture, MapType.Diffuse);
			heightMapSlot = new MTHeightMapSlot(normalMapSlot, MapType.Diffuse);
			specularMapSlot = new MTSpecularMapSlot(diffuseMapSlot, baseTexture);
			glossMapSlot = new MTGlossMapSlot(specularMapSlot);
			reflectMapSlot = new MTReflectMapSlot(baseTexture, diffuseMapSlot, normalMapSlot, MapType.Diffuse);
			ambOccMapSlot = new MTAmbOccMapSlot(baseTexture, reflectMapSlot);
			glowMapSlot = new MTGlowMapSlot(baseTexture, reflectMapSlot);

			#region reset all values
			
			// Values are imported into each parent slot and the slots built on it. Only then is
			// the parent's composite regenerated, so it sees the restored values.
			if (!resetAllSettings)
			{
				diffuseMapSlot.ImportMapSlotValues(ref diffSlotValues);
				diffuseMapSlot.GenerateCompositeTexture(baseTexture);
				
				normalMapSlot.ImportMapSlotValues(ref normalSlotValues);
				heightMapSlot.ImportMapSlotValues(ref heightSlotValues);
				normalMapSlot.GenerateCompositeTexture(baseTexture);
				
				specularMapSlot.ImportMapSlotValues(ref specularSlotValues);
				glossMapSlot.ImportMapSlotValues(ref glossSlotValues);
				specularMapSlot.GenerateCompositeTexture(baseTexture);
				
				glowMapSlot.ImportMapSlotValues(ref glowSlotValues);
				reflectMapSlot.ImportMapSlotValues(ref reflectSlotValues);
				ambOccMapSlot.ImportMapSlotValues(ref ambOccSlotValues);
				reflectMapSlot.GenerateCompositeTexture(baseTexture);
			}
			
			#endregion
			
			// Clearing isEmpty last makes changedSinceLastSave report true, and the window title
			// is refreshed.
			isEmpty = false;
		}
		
		//initialies default texture with the provided parameters, resetting all settings if specified
		public void LoadNormalBaseImage(string baseImgName, Bitmap image, bool resetAllSettings)
		{
			#region save List values for after initialization
			
			// Same carry-over scheme as LoadDiffuseBaseImage. Unlike the other loaders,
			// resetAllSettings has no default here.
			MTMapSlotValues diffSlotValues = null;
			MTMapSlotValues normalSlotValues = null;
			MTMapSlotValues heightSlotValues = null;
			MTMapSlotValues specularSlotValues = null;
			MTMapSlotValues glossSlotValues = null;
			MTMapSlotValues glowSlotValues = null;
			MTMapSlotValues reflectSlotValues = null;
			MTMapSlotValues ambOccSlotValues = null;
			
			if (resetAllSettings)
			{
				ResetAllToDefaults();
			}
			else
			{
				diffSlotValues = diffuseMapSlot.ExportMapSlotValues();
				normalSlotValues = normalMapSlot.ExportMapSlotValues();
				heightSlotValues = heightMapSlot.ExportMapSlotValues();
				specularSlotValues = specularMapSlot.ExportMapSlotValues();
				glossSlotValues = glossMapSlot.ExportMapSlotValues();
				glowSlotValues = glowMapSlot.ExportMapSlotValues();
				reflectSlotValues = reflectMapSlot.ExportMapSlotValues();
				ambOccSlotValues = ambOccMapSlot.ExportMapSlotValues();
			}
			
			#endregion
			
			// The display size is fitted the same way as in LoadDiffuseBaseImage: the long side is
			// capped at 1024 and the aspect ratio is kept.
			int maxDimension = 1024;
			if (image.Height > image.Width)
			{
				textureDisplayHeight.value = Math.Min(image.Height, maxDimension);
				textureDisplayWidth.value = (int)((double)textureDisplayHeight.value * image.Width / image.Height);
			}
			else
			{
				textureDisplayWidth.value = Math.Min(image.Width, maxDimension);
				textureDisplayHeight.value = (int)((double)textureDisplayWidth.value * image.Height / image.Width);
			}

			projectTitle = baseImgName;
			lastSavePath = "";
			changedSinceLastSave = true;
			baseImageName = baseImgName;
			projectBaseTypeStr = "Normal";
			// A Normal project takes the base image as its normal map; every other slot is derived
			// from it.
			projectBaseType = MapType.Normal;

			CleanUp(true);
			
			baseTexture = new MTTexture(image);
			
			ResetMapExportSettings(true);
			for (int i = 0; i < mapExportWidths.Length; i++)
			{
				mapExportWidths[i].value = mapExportWidths[i].initialValue = baseTexture.Width;
			}
			for (int i = 0; i < mapExportHeights.Length; i++)
			{
				mapExportHeights[i].value = mapExportHeights[i].initialValue = baseTexture.Height;
			}
			
			// Here the normal slot comes first. The diffuse slot is built from the height slot's
			// composite rather than from the base image.
			normalMapSlot = new MTNormalMapSlot(baseTexture, MapType.Normal);
			heightMapSlot = new MTHeightMapSlot(normalMapSlot, MapType.Normal);
			diffuseMapSlot = new MTDiffuseMapSlot(heightMapSlot.compositeTexture, MapType.Normal);
			// The normal slot frees the composite it replaces, so it hands the new one on to the
			// diffuse slot built on it.
			normalMapSlot.dependents.Add(diffuseMapSlot);
			// Specular, reflect, glow and ambient occlusion take the diffuse composite as their
			// source image, where the diffuse and height builders pass baseTexture.
			specularMapSlot = new MTSpecularMapSlot(diffuseMapSlot, diffuseMapSlot.compositeTexture);
			glossMapSlot = new MTGlossMapSlot(specularMapSlot);
			reflectMapSlot = new MTReflectMapSlot(diffuseMapSlot.compositeTexture, diffuseMapSlot, normalMapSlot, MapType.Normal);
			glowMapSlot = new MTGlowMapSlot(diffuseMapSlot.compositeTexture, reflectMapSlot);
			ambOccMapSlot = new MTAmbOccMapSlot(diffuseMapSlot.compositeTexture, reflectMapSlot);

			#region reset all values
			
			// The import and regeneration order matches LoadDiffuseBaseImage, and every composite
			// is again regenerated from baseTexture.
			if (!resetAllSettings)
			{
				diffuseMapSlot.ImportMapSlotValues(ref diffSlotValues);
				diffuseMapSlot.GenerateCompositeTexture(baseTexture);
				
				normalMapSlot.ImportMapSlotValues(ref normalSlotValues);
				heightMapSlot.ImportMapSlotValues(ref heightSlotValues);
				normalMapSlot.GenerateCompositeTexture(baseTexture);
				
				specularMapSlot.ImportMapSlotValues(ref specularSlotValues);
				glossMapSlot.ImportMapSlotValues(ref glossSlotValues);
				specularMapSlot.GenerateCompositeTexture(baseTexture);
				
				glowMapSlot.ImportMapSlotValues(ref glowSlotValues);
				reflectMapSlot.ImportMapSlotValues(ref reflectSlotValues);
				ambOccMapSlot.ImportMapSlotValues(ref ambOccSlotValues);
				reflectMapSlot.GenerateCompositeTexture(baseTexture);
			}
			
			#endregion
			
			isEmpty = false;
		}
		
		//initialies default texture with the provided parameters, resetting all settings if specified
		public void LoadHeightBaseImage(string baseImgName, Bitmap image, bool resetAllSettings = true)
		{
			#region save List values for after initialization
			
			// Same carry-over scheme and display-size fit as LoadDiffuseBaseImage.
			MTMapSlotValues diffSlotValues = null;
			MTMapSlotValues normalSlotValues = null;
			MTMapSlotValues heightSlotValues = null;
			MTMapSlotValues specularSlotValues = null;
			MTMapSlotValues glossSlotValues = null;
			MTMapSlotValues glowSlotValues = null;
			MTMapSlotValues reflectSlotValues = null;
			MTMapSlotValues ambOccSlotValues = null;
			
			if (resetAllSettings)
			{
				ResetAllToDefaults();
			}
			else
			{
				diffSlotValues = diffuseMapSlot.ExportMapSlotValues();
				normalSlotValues = normalMapSlot.ExportMapSlotValues();
				heightSlotValues = heightMapSlot.ExportMapSlotValues();
				specularSlotValues = specularMapSlot.ExportMapSlotValues();
				glossSlotValues = glossMapSlot.ExportMapSlotValues();
				glowSlotValues = glowMapSlot.ExportMapSlotValues();
				reflectSlotValues = reflectMapSlot.ExportMapSlotValues();
				ambOccSlotValues = ambOccMapSlot.ExportMapSlotValues();
			}
			#endregion
			
			int maxDimension = 1024;
			if (image.Height > image.Width)
			{
				textureDisplayHeight.value = Math.Min(image.Height, maxDimension);
				textureDisplayWidth.value = (int)((double)textureDisplayHeight.value * image.Width / image.Height);
			}
			else
			{
				textureDisplayWidth.value = Math.Min(image.Width, maxDimension);
				textureDisplayHeight.value = (int)((double)textureDisplayWidth.value * image.Height / image.Width);
			}
			
			projectTitle = baseImgName;
			lastSavePath = "";
			changedSinceLastSave = true;
			baseImageName = baseImgName;
			projectBaseTypeStr = "Height";
			projectBaseType = MapType.Height;

			CleanUp(true);
			
			baseTexture = new MTTexture(image);
			
			ResetMapExportSettings(true);
			for (int i = 0; i < mapExportWidths.Length; i++)
			{
				mapExportWidths[i].value = mapExportWidths[i].initialValue = baseTexture.Width;
			}
			for (int i = 0; i < mapExportHeights.Length; i++)
			{
				mapExportHeights[i].value = mapExportHeights[i].initialValue = baseTexture.Height;
			}
			
			// The wiring matches the diffuse builder; only the MapType passed to the slots
			// differs.
			diffuseMapSlot = new MTDiffuseMapSlot(baseTexture, MapType.Height);
			normalMapSlot = new MTNormalMapSlot(baseTexture, MapType.Height);
			heightMapSlot = new MTHeightMapSlot(normalMapSlot, MapType.Height);
			specularMapSlot = new MTSpecularMapSlot(diffuseMapSlot, baseTexture);
			glossMapSlot = new MTGlossMapSlot(specularMapSlot);
			reflectMapSlot = new MTReflectMapSlot(baseTexture, diffuseMapSlot, normalMapSlot, MapType.Height);
			ambOccMapSlot = new MTAmbOccMapSlot(baseTexture, reflectMapSlot);
			glowMapSlot = new MTGlowMapSlot(baseTexture, reflectMapSlot);

			#region reset all values
			
			if (!resetAllSettings)
			{
				diffuseMapSlot.ImportMapSlotValues(ref diffSlotValues);
				diffuseMapSlot.GenerateCompositeTexture(baseTexture);
				
				normalMapSlot.ImportMapSlotValues(ref normalSlotValues);
				heightMapSlot.ImportMapSlotValues(ref heightSlotValues);
				normalMapSlot.GenerateCompositeTexture(baseTexture);
				
				specularMapSlot.ImportMapSlotValues(ref specularSlotValues);
				glossMapSlot.ImportMapSlotValues(ref glossSlotValues);
				specularMapSlot.GenerateCompositeTexture(baseTexture);
				
				glowMapSlot.ImportMapSlotValues(ref glowSlotValues);
				reflectMapSlot.ImportMapSlotValues(ref reflectSlotValues);
				ambOccMapSlot.ImportMapSlotValues(ref ambOccSlotValues);
				reflectMapSlot.GenerateCompositeTexture(baseTexture);
			}
			
			#endregion
			
			isEmpty = false;
		}
		
		//initializes an empty project, cleaning up any leftover mem
		public void CreateEmptyProject(bool resetAllSettings = true)
		{
			// Without a reset, the current display size is kept and is used below for the export
			// sizes. Layer values are not carried over.
			if (resetAllSettings)
			{
				ResetAllToDefaults();
			}

			// An empty project is titled "Untitled" and uses MapType.Custom, so saving it writes
			// no base image.
			projectTitle = "Untitled";
			lastSavePath = "";
			// A new empty project starts with nothing to save.
			changedSinceLastSave = false;
			baseImageName = "Untitled";
			projectBaseTypeStr = "Empty";
			projectBaseType = MapType.Custom;
			
			// CleanUp is called after the title is set, so isEmpty is true for the moment until
			// the slots are rebuilt.
			CleanUp(true);
			
			// With no base image, the slots below are given null sources, and composites
			// regenerated later receive a null base texture.
			baseTexture = null;
			
			ResetMapExportSettings(true);
			for (int i = 0; i < mapExportWidths.Length; i++)
			{
				// Export sizes come from the display size, which is 1024×1024 by default after a
				// reset.
				mapExportWidths[i].value = mapExportWidths[i].initialValue = textureDisplayWidth.value;
			}
			for (int i = 0; i < mapExportHeights.Length; i++)
			{
				mapExportHeights[i].value = mapExportHeights[i].initialValue = textureDisplayHeight.value;
			}
			
			diffuseMapSlot = new MTDiffuseMapSlot(null, MapType.Custom);
			normalMapSlot = new MTNormalMapSlot(null, MapType.Custom);
			heightMapSlot = new MTHeightMapSlot(normalMapSlot, MapType.Custom);
			specularMapSlot = new MTSpecularMapSlot(diffuseMapSlot, null);
			glossMapSlot = new MTGlossMapSlot(specularMapSlot);
			reflectMapSlot = new MTReflectMapSlot(null, diffuseMapSlot, normalMapSlot, MapType.Custom);
			ambOccMapSlot = new MTAmbOccMapSlot(null, reflectMapSlot);
			glowMapSlot = new MTGlowMapSlot(null, reflectMapSlot);
			
			// Even with no image, the project counts as not empty, so it can be saved and shows in
			// the title.
			isEmpty = false;
		}
		
		//resets all user-modifiable settings to initial / set values
		public void ResetAllToDefaults()
		{
			// Export settings and the base type are left untouched here; ResetMapExportSettings
			// handles the export settings.
			autoTile.ResetToInitialValue();
			textureDisplayWidth.ResetToInitialValue();
			textureDisplayHeight.ResetToInitialValue();
			
			// This rebuilds the cubemap and faces from whatever bitmaps the face wrappers hold, so
			// a custom map stays in place. On the first call the wrappers are created from the
			// defaults.
			CreateEnvironmentMap(true, true);
			// Only the view currently shown is reset, because show2DDisplay itself is not reset
			// here.
			ResetViewZoom();
			ResetLighting();
			ResetTiling();
			
			showLightIndicators.ResetToInitialValue();
			showSkybox.ResetToInitialValue();
			showWireframe.ResetToInitialValue();
			draw2Sided.ResetToInitialValue();
			
			// "Sphere" is one of the built-in models registered by the constructor.
			displayModelName = "Sphere";
		}
		
		//binds all composite textures
		public void BindAllMapSlotComposites()
		{
			//2D
			
			GL.ActiveTexture(TextureUnit.Texture0);
			// Units 0 to 3 get fallbacks first, so any slot that binds nothing leaves a blank
			// texture rather than a stale one. Unit 2 is bound to 0.
			GL.BindTexture(TextureTarget.Texture2D, blankDiff.glHandle);
			
			GL.ActiveTexture(TextureUnit.Texture1);
			GL.BindTexture(TextureTarget.Texture2D, blankNorm.glHandle);
			
			GL.ActiveTexture(TextureUnit.Texture2);
			GL.BindTexture(TextureTarget.Texture2D, 0);
			
			GL.ActiveTexture(TextureUnit.Texture3);
			GL.BindTexture(TextureTarget.Texture2D, blankSIRAO.glHandle);

			// Each slot binds its own composite and may replace the fallbacks above. Null checks
			// allow this to be called after CleanUp.
			if (diffuseMapSlot != null)
			{
				diffuseMapSlot.BindCompositeTexture();
			}
			
			if (normalMapSlot != null)
			{
				normalMapSlot.BindCompositeTexture();
			}
			
			if (heightMapSlot != null)
			{
				heightMapSlot.BindCompositeTexture();
			}
			
			if (specularMapSlot != null)
			{
				specularMapSlot.BindCompositeTexture();
			}
			
			if (glossMapSlot != null)
			{
				glossMapSlot.BindCompositeTexture();
			}
			
			if (glowMapSlot != null)
			{
				glowMapSlot.BindCompositeTexture();
			}
			
			if (reflectMapSlot != null)
			{
				reflectMapSlot.BindCompositeTexture();
			}
			
			if (ambOccMapSlot != null)
			{
				ambOccMapSlot.BindCompositeTexture();
			}
			
			//3D
			
			GL.ActiveTexture(TextureUnit.Texture8);
			// The environment cubemap always goes to unit 8, separate from the 2D slot units.
			GL.BindTexture(TextureTarget.TextureCubeMap, environmentMap);
		}
		
		//generates composite texture for a map slot by index
		public void UpdateCompositeTexture(int slotIndex)
		{
			MTMapSlot slot = null;
			// An index outside 0 to 7, or a slot that is null, is ignored silently.
			if ((slot = GetMapSlotByIndex(slotIndex)) != null)
			{
				// The slot regenerates from baseTexture, which is null in an empty project.
				slot.GenerateCompositeTexture(baseTexture);
			}
		}
		
		//generates all composite textures
		public void UpdateAllComposites()
		{
			// Slots are regenerated in index order, from diffuse (0) to ambient occlusion (7).
			for (int i = 0; i < NumMapSlots; i++)
			{
				UpdateCompositeTexture(i);
			}
		}
		
		//cleans up bitmap refs and OpenGL refs
		public void CleanUp(bool onlyMapSlots = false)
		{
			// Each slot is released and set to null, so calling CleanUp twice frees nothing twice.
			if (diffuseMapSlot != null)
			{
				diffuseMapSlot.CleanUp();
				diffuseMapSlot = null;
			}
			
			if (normalMapSlot != null)
			{
				normalMapSlot.CleanUp();
				normalMapSlot = null;
			}
			
			if (heightMapSlot != null)
			{
				heightMapSlot.CleanUp();
				heightMapSlot = null;
			}
			
			if (specularMapSlot != null)
			{
				specularMapSlot.CleanUp();
				specularMapSlot = null;
			}
			
			if (glossMapSlot != null)
			{
				glossMapSlot.CleanUp();
				glossMapSlot = null;
			}
			
			if (glowMapSlot != null)
			{
				glowMapSlot.CleanUp();
				glowMapSlot = null;
			}
			
			if (reflectMapSlot != null)
			{
				reflectMapSlot.CleanUp();
				reflectMapSlot = null;
			}
			
			if (ambOccMapSlot != null)
			{
				ambOccMapSlot.CleanUp();
				ambOccMapSlot = null;
			}
			
			// A full cleanup also deletes the environment GL textures, releases ImageProcessing
			// resources and returns the model choice to "Sphere".
			if (!onlyMapSlots)
			{
				CleanUpEnvironmentMap();
				ImageProcessing.CleanUp();
				displayModelName = "Sphere";
			}
			
			// After any cleanup the project reads as empty, so changedSinceLastSave reports false.
			isEmpty = true;
		}
		
		//cleans up environment texture handles/references
		public void CleanUpEnvironmentMap(bool includeCubemap = true, bool includeFaces = true)
		{
			// After each delete the handle is set to 0. A repeated call then passes 0, which
			// glDeleteTextures ignores.
			if (includeCubemap)
			{
				GL.DeleteTexture(environmentMap);
				environmentMap = 0;
			}
		
			// The six face textures are freed apart from the cubemap, so either can be rebuilt on
			// its own.
			if (includeFaces)
			{
				GL.DeleteTexture(environmentMapFront);
				environmentMapFront = 0;
				GL.DeleteTexture(environmentMapBack);
				environmentMapBack = 0;
				GL.DeleteTexture(environmentMapUp);
				environmentMapUp = 0;
				GL.DeleteTexture(environmentMapDown);
				environmentMapDown = 0;
				GL.DeleteTexture(environmentMapLeft);
				environmentMapLeft = 0;
				GL.DeleteTexture(environmentMapRight);
				environmentMapRight = 0;
			}
		}
		
		//reverts environment map to defaults
		public void UseDefaultEnvironmentMap()
		{
			// The previous cursor is saved so it can be put back once the GL upload finishes.
			Cursor cur = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			
			// Clearing this flag makes saving skip the six face images.
			hasCustomEnvMap = false;

			// The face wrappers must already exist; ResetAllToDefaults creates them on first
			// access to active.
			environmentMapFrontTex.bitmap = defaultEnvMapFront;
			environmentMapBackTex.bitmap = defaultEnvMapBack;
			environmentMapUpTex.bitmap = defaultEnvMapUp;
			environmentMapDownTex.bitmap = defaultEnvMapDown;
			environmentMapLeftTex.bitmap = defaultEnvMapLeft;
			environmentMapRightTex.bitmap = defaultEnvMapRight;
			
			// Both the cubemap and the separate face textures are rebuilt from the default
			// bitmaps.
			CreateEnvironmentMap(true, true);
			
			Cursor.Current = cur;
		}
		
		//creates or regenerates a cubemap from the default parameters
		public void CreateEnvironmentMap(bool makeCubemap = true, bool makeFaces = true)
		{
			// Any face wrapper that is missing starts from its built-in bitmap. Wrappers that
			// already exist keep their current bitmap, custom or default.
			if (environmentMapFrontTex == null)
			{
				environmentMapFrontTex = new MTTexture(defaultEnvMapFront);
			}
			if (environmentMapBackTex == null)
			{
				environmentMapBackTex = new MTTexture(defaultEnvMapBack);
			}
			if (environmentMapUpTex == null)
			{
				environmentMapUpTex = new MTTexture(defaultEnvMapUp);
			}
			if (environmentMapDownTex == null)
			{
				environmentMapDownTex = new MTTexture(defaultEnvMapDown);
			}
			if (environmentMapRightTex == null)
			{
				environmentMapRightTex = new MTTexture(defaultEnvMapRight);
			}
			if (environmentMapLeftTex == null)
			{
				environmentMapLeftTex = new MTTexture(defaultEnvMapLeft);
			}
			
			// The wrappers' bitmaps are passed to the private overload, which does the GL work.
			CreateEnvironmentMap(environmentMapFrontTex.bitmap, environmentMapBackTex.bitmap, environmentMapUpTex.bitmap,
				environmentMapDownTex.bitmap, environmentMapLeftTex.bitmap, environmentMapRightTex.bitmap,
				makeCubemap, makeFaces);
		}
		
		//internal
		void CreateEnvironmentMap(Bitmap front, Bitmap back, Bitmap up, Bitmap down, Bitmap left, Bitmap right,
			bool makeCubemap = true, bool makeFaces = true)
		{
			// Only the parts about to be rebuilt are deleted, so passing false for one kind keeps
			// its existing GL textures.
			CleanUpEnvironmentMap(makeCubemap, makeFaces);

			if (makeCubemap)
			{
				// Only the cubemap gets the up and down faces turned 180°. Copies are rotated, so
				// the originals keep their orientation for the face textures and for saving.
				Bitmap upFlip = new Bitmap(up);
				upFlip.RotateFlip(RotateFlipType.Rotate180FlipNone);
				Bitmap downFlip = new Bitmap(down);
				downFlip.RotateFlip(RotateFlipType.Rotate180FlipNone);
				
				// The cubemap is uploaded in front, back, up, down, left, right order with linear
				// filtering and BGRA pixel data.
				environmentMap = GLTextureUtils.LoadGLCubemap(front, back, upFlip, downFlip, left, right,
					TextureMinFilter.Linear, TextureMagFilter.Linear, PixelFormat.Bgra);
				// The rotated copies are needed only for the upload and are disposed right after
				// it.
				upFlip.Dispose();
				downFlip.Dispose();
			}
			
			if (makeFaces)
			{
				// The face textures are made from the unrotated bitmaps, one GL texture per face.
				environmentMapFront = GLTextureUtils.LoadGLTexture(front, TextureMinFilter.Linear, TextureMagFilter.Linear, false);
				environmentMapBack = GLTextureUtils.LoadGLTexture(back, TextureMinFilter.Linear, TextureMagFilter.Linear, false);
				environmentMapUp = GLTextureUtils.LoadGLTexture(up, TextureMinFilter.Linear, TextureMagFilter.Linear, false);
				environmentMapDown = GLTextureUtils.LoadGLTexture(down, TextureMinFilter.Linear, TextureMagFilter.Linear, false);
				environmentMapLeft = GLTextureUtils.LoadGLTexture(left, TextureMinFilter.Linear, TextureMagFilter.Linear, false);				
				environmentMapRight = GLTextureUtils.LoadGLTexture(right, TextureMinFilter.Linear, TextureMagFilter.Linear, false);	
			}
		}
		
		//resets camera and pan position
		public void ResetViewZoom()
		{
			// Only the active view is reset. In 2D that is zoom and pan; in 3D it is the camera,
			// light angles, distance and pan.
			if (show2DDisplay.value)
			{
				zoom2DView = 0.5f;
				offset2DView = Vector2.Zero;
			}
			else
			{
				// The default 3D camera uses angles 30 and 225 at distance 2.5, with no pan.
				cameraAngleX = 30;
				cameraAngleY = 225;
				lightAngleY = 0;
				lightAngleX = 0;
				cameraDistance = 2.5f;
				panOffset = Vector3.Zero;
			}
		}
		
		//saves project
		public void SaveProjectToFile(string filepath)
		{
			// The wait cursor is restored at the end of the method.
			Cursor cur = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			
			// FileMode.Create replaces any existing file. The layout begins with major, minor and
			// patch version ints and a beta flag, then the base type as an int.
			using (var writer = new BinaryWriter(File.Open(filepath, FileMode.Create)))
			{
				//basic info
				writer.Write(MindTexInfo.majorVersion);
				writer.Write(MindTexInfo.minorVersion);
				writer.Write(MindTexInfo.patchNumber);
				writer.Write(MindTexInfo.isBeta);
				
				//main data
				writer.Write((int)projectBaseType);
				// The display size is stored next. On load it is applied after the builder has
				// computed its own fit.
				writer.Write(textureDisplayWidth.value);
				writer.Write(textureDisplayHeight.value);
				
				//map slot information
				writer.Write(NumMapSlots); //for sanity check on load
				
				//base texture of this project
				writer.Write(baseImageName);
				// Custom projects store only the name. Other projects follow it with an Int32
				// length and PNG bytes, which ReadByteBlock reads back.
				if (projectBaseType != MapType.Custom)
				{
					//write image as png stream
					MemoryStream ms = new MemoryStream();
					// The PNG is encoded into memory first so its length can be written ahead of
					// the bytes.
					baseTexture.bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
					byte[] bytes = ms.GetBuffer();
					
					writer.Write(bytes.Length);
					writer.Write(bytes);
				}
				
				//write map slot export settings (max of 8 for now)
				for (int i = 0; i < NumMapSlots; i++)
				{
					// Seven fields per slot, in slot index order; the load loop reads them in the
					// same order and types.
					writer.Write(mapSlotsEnabled[i].value);
					
					writer.Write(mapExportWidths[i].value);
					writer.Write(mapExportHeights[i].value);
					writer.Write(mapExportChannelGeneration[i].value);
					writer.Write(mapExportFormat[i].value);
					writer.Write(mapExportPrefix[i].value);
					writer.Write(mapExportSuffix[i].value);
				}
				
				//3d related
				writer.Write(autoTile.value);
				
				// Floats from here on must keep this order, since the file has no field tags.
				writer.Write(cameraAngleX);
				writer.Write(cameraAngleY);
				writer.Write(cameraDistance);
				
				writer.Write(lightAngleX);
				writer.Write(lightAngleY);
				
				// The pan offset is written as its X, Y and Z components.
				writer.Write(panOffset.X);
				writer.Write(panOffset.Y);
				writer.Write(panOffset.Z);
				
				// The 2D view offset and zoom are stored even when the 3D view is shown.
				writer.Write(offset2DView.X);
				writer.Write(offset2DView.Y);
				writer.Write(zoom2DView);
				
				// show2DDisplay is stored as a bool before the display toggles.
				writer.Write(show2DDisplay.value);
				
				writer.Write(draw2Sided.value);
				writer.Write(showWireframe.value);
				writer.Write(showLightIndicators.value);
				writer.Write(showSkybox.value);
				
				// BinaryWriter writes the string with a length prefix. A custom model adds a
				// length-prefixed block right after it.
				writer.Write(displayModelName);
				// Only a user-imported model has its geometry embedded; built-in models are found
				// by name alone.
				if (displayModelName == "Import Custom...")
				{
					//write this geometry to a file, read the file, delete the file, then write and flush
					
					string tempfile = Application.StartupPath + "/Temp/save_import_custom.obj";
					// Geometry is exported to a temporary OBJ file under the startup folder's Temp
					// folder and copied into the project from there.
					if (GLGeometryManager.SaveToFile("Import Custom...", tempfile))
					{
						//grab bytes
						byte[] bytes = File.ReadAllBytes(tempfile);
						// The temporary file is deleted as soon as its bytes are in memory.
						File.Delete(tempfile);
						
						//write to stream
						writer.Write(bytes.Length);
						writer.Write(bytes);
					}
					else
					{
						// Load always reads a length block, so a failed export writes an empty one.
						writer.Write(0);
					}
				}

				// The four model flags come after the model block in both save and load.
				writer.Write(autoScaleModel.value);
				writer.Write(flipModelUVS.value);
				writer.Write(invertModelFaces.value);
				writer.Write(swapModelYZ.value);
				
				//environment texture
				writer.Write(hasCustomEnvMap);
				// The six faces are written as length-prefixed PNGs in the order back, front,
				// down, up, left, right, which the loader reads in the same order.
				if (hasCustomEnvMap)
				{
					//write environment map as pngs
					MemoryStream ms = new MemoryStream();
					// Each face is encoded into its own memory stream so its length can precede
					// its bytes.
					environmentMapBackTex.bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
					byte[] bytes = ms.GetBuffer();
					
					writer.Write(bytes.Length);
					writer.Write(bytes);
					
					ms = new MemoryStream();
					environmentMapFrontTex.bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
					bytes = ms.GetBuffer();
					
					writer.Write(bytes.Length);
					writer.Write(bytes);
					
					ms = new MemoryStream();
					environmentMapDownTex.bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
					bytes = ms.GetBuffer();
					
					writer.Write(bytes.Length);
					writer.Write(bytes);
					
					ms = new MemoryStream();
					environmentMapUpTex.bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
					bytes = ms.GetBuffer();
					
					writer.Write(bytes.Length);
					writer.Write(bytes);
					
					ms = new MemoryStream();
					environmentMapLeftTex.bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
					bytes = ms.GetBuffer();
					
					writer.Write(bytes.Length);
					writer.Write(bytes);
					
					ms = new MemoryStream();
					environmentMapRightTex.bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
					bytes = ms.GetBuffer();
					
					writer.Write(bytes.Length);
					writer.Write(bytes);
				}
				
				//uv
				writer.Write(textureUOffset.value);
				// The UV values are six doubles.
				writer.Write(textureVOffset.value);
				writer.Write(textureUScaling.value);
				writer.Write(textureVScaling.value);
				writer.Write(textureUScrollSpeed.value);
				writer.Write(textureVScrollSpeed.value);
				
				//lighting
				writer.Write(useLightA.value);
				// The lighting section holds two light toggles, nine colour doubles (ambient, then
				// light A, then light B) and four scalars.
				writer.Write(useLightB.value);
				
				writer.Write(lightAmbientColorR.value);
				writer.Write(lightAmbientColorG.value);
				writer.Write(lightAmbientColorB.value);
				
				writer.Write(lightAColorR.value);
				writer.Write(lightAColorG.value);
				writer.Write(lightAColorB.value);
				
				writer.Write(lightBColorR.value);
				writer.Write(lightBColorG.value);
				writer.Write(lightBColorB.value);
				
				writer.Write(lightDistance.value);
				writer.Write(lightIntensity.value);
				writer.Write(ambientIntensity.value);
				writer.Write(lightSpread.value);
				
				//save layers of each map slot
				for (int i = 0; i < NumMapSlots; i++)
				{
					// Every slot is read by index, so slots must exist. Empty projects build them
					// too.
					var mapSlot = GetMapSlotByIndex(i);
					// Each slot's layer state is written in a fixed sequence. Each list has an
					// Int32 count before its items, which lets the loader size its loops.
					MTMapSlotValues slotValues = mapSlot.ExportMapSlotValues();
					
					//LayerBlendVals
					writer.Write(slotValues.layerBlendVals.Count);
					// One blend value per layer, each a double.
					for (int j = 0; j < slotValues.layerBlendVals.Count; j++)
					{
						writer.Write(slotValues.layerBlendVals[j]);
					}
					
					//LayerBlendTypes
					writer.Write(slotValues.layerBlendTypes.Count);
					for (int j = 0; j < slotValues.layerBlendTypes.Count; j++)
					{
						writer.Write((int)slotValues.layerBlendTypes[j]);
					}
				
					//LayerUseAlphaMasking
					writer.Write(slotValues.layerUseAlphaMasking.Count);
					// Alpha-masking flags are written one per layer, right after the blend types.
					for (int j = 0; j < slotValues.layerUseAlphaMasking.Count; j++)
					{
						writer.Write(slotValues.layerUseAlphaMasking[j]);
					}
					
					//PostLayers
					writer.Write(slotValues.postLayers.Count);
					// Each post layer record holds a name, blend value, blend type, masking flag,
					// hide flag, four input channels and a PNG block.
					for (int j = 0; j < slotValues.postLayers.Count; j++)
					{
						writer.Write(slotValues.postLayers[j].name);
						// The blend value is taken from GetBlendVal for this slot's affected
						// channels.
						writer.Write(slotValues.postLayers[j].GetBlendVal(mapSlot.affectedTextureChannels).value);
						writer.Write((int)slotValues.postLayers[j].blendType);
						writer.Write(slotValues.postLayers[j].useAlphaMasking.value);
						// hidePostLayerFromUser and postLayersChannelDesc are index-aligned with
						// postLayers.
						writer.Write(slotValues.hidePostLayerFromUser[j]);
						writer.Write((int)slotValues.postLayersChannelDesc[j].rInputChannel);
						writer.Write((int)slotValues.postLayersChannelDesc[j].gInputChannel);
						writer.Write((int)slotValues.postLayersChannelDesc[j].bInputChannel);
						writer.Write((int)slotValues.postLayersChannelDesc[j].aInputChannel);
						
						MemoryStream ms = new MemoryStream();
						
						// Each post layer's bitmap is stored as a PNG.
						slotValues.postLayers[j].texture.bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
						
						var bytes = ms.GetBuffer();
						
						writer.Write(bytes.Length);
						writer.Write(bytes);
					}
					
					//AdditionalFieldsBlendVals
					writer.Write(slotValues.additionalFieldsBlendVals.Count);
					// Extra named blend values are written as key and double pairs after their
					// count.
					foreach (var kp in slotValues.additionalFieldsBlendVals)
					{
						writer.Write(kp.Key);
						writer.Write(kp.Value);
					}
				}
			}
			
			// The title is the file name without its folder and extension. Example:
			// "C:\maps\brick.mtp" gives "brick", and a bare "brick.mtp" gives the same because a
			// missing separator yields index 0. A name with no extension is kept whole.
			int lastProjSep = Math.Max(filepath.LastIndexOf('/'), filepath.LastIndexOf('\\')) + 1;
			// An extension counts only if its dot comes after the last separator. For example,
			// "C:\maps.v2\brick" keeps "brick" instead of cutting at ".v2".
			int projExtIndex = filepath.LastIndexOf('.') >= lastProjSep ? filepath.LastIndexOf('.') : filepath.Length;
			projectTitle = filepath.Substring(lastProjSep, projExtIndex - lastProjSep);
			// The saved path and title are kept so the window title can show them.
			lastSavePath = filepath;
			// Clearing the flag after a successful write also refreshes the window title.
			changedSinceLastSave = false;
			
			MindTexWindow.main.SetDefaultWindowText();
			
			Cursor.Current = cur;
		}
		
		//lodas a project
		public bool LoadProjectFromFile(string filepath)
		{
			// The cursor is restored only on the success path below.
			Cursor cur = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			
			// Only EndOfStreamException is caught. Other failures, such as a missing file for
			// FileMode.Open or image data that cannot be decoded, leave this method as exceptions.
			using (var reader = new BinaryReader(File.Open(filepath, FileMode.Open)))
			{
				try
				{
					//basic info
					int majorVersion = reader.ReadInt32();
					// The version fields are read so that the next reads line up with the base
					// type.
					int minorVersion = reader.ReadInt32();
					int patchNumber = reader.ReadInt32();
					bool isBeta = reader.ReadBoolean();
					
					//main data
					projectBaseType = (MapType)reader.ReadInt32();
					// The display size is held here and applied after the builder runs, because
					// the builder would overwrite it.
					int texWidth = reader.ReadInt32();
					int texHeight = reader.ReadInt32();
					int numMapSlots = reader.ReadInt32();
					// A file written with a different slot count cannot be read field by field.
					if (numMapSlots != NumMapSlots)
					{
						MessageBox.Show("Number of map slots don't match!", "Project File Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						// Throwing here uses the catch path, so the project is cleaned up and a
						// second message follows.
						throw new EndOfStreamException();
					}
					
					//base texture
					baseImageName = reader.ReadString();
					// A base image follows only for non-Custom projects, matching the save layout.
					if (projectBaseType != MapType.Custom)
					{
						MemoryStream ms = new MemoryStream(ReadByteBlock(reader));

						// The decoded bitmap is held in a temporary texture. The builder below
						// makes a new baseTexture from the same bitmap.
						baseTexture = new MTTexture(new Bitmap(ms), false);
					}
					
					//load project given base texture
					if (projectBaseType == MapType.Custom)
					{
						// Each builder resets all settings, so every value read after this point
						// replaces a default.
						CreateEmptyProject();
					}
					else if (projectBaseType == MapType.Diffuse)
					{
						LoadDiffuseBaseImage(baseImageName, baseTexture.bitmap);
					}
					else if (projectBaseType == MapType.Normal)
					{
						LoadNormalBaseImage(baseImageName, baseTexture.bitmap, true);
					}
					else if (projectBaseType == MapType.Height)
					{
						LoadHeightBaseImage(baseImageName, baseTexture.bitmap);
					}
					
					// This restores the saved display size in place of the builder's 1024-capped
					// fit.
					textureDisplayWidth.value = texWidth;
					textureDisplayHeight.value = texHeight;
					
					//per map slot settings
					for (int i = 0; i < NumMapSlots; i++)
					{
						// These values overwrite the builder's base-size export values.
						// initialValue stays at the base image size.
						mapSlotsEnabled[i].value = reader.ReadBoolean();
						
						mapExportWidths[i].value = reader.ReadInt32();
						mapExportHeights[i].value = reader.ReadInt32();
						mapExportChannelGeneration[i].value = reader.ReadString();
						mapExportFormat[i].value = reader.ReadInt32();
						mapExportPrefix[i].value = reader.ReadString();
						mapExportSuffix[i].value = reader.ReadString();
					}
					
					//3d artifacts
					autoTile.value = reader.ReadDouble();
					
					// Float fields are read in the same order SaveProjectToFile wrote them.
					cameraAngleX = reader.ReadSingle();
					cameraAngleY = reader.ReadSingle();
					cameraDistance = reader.ReadSingle();
					
					lightAngleX = reader.ReadSingle();
					lightAngleY = reader.ReadSingle();
					
					panOffset.X = reader.ReadSingle();
					panOffset.Y = reader.ReadSingle();
					panOffset.Z = reader.ReadSingle();
					
					offset2DView.X = reader.ReadSingle();
					offset2DView.Y = reader.ReadSingle();
					zoom2DView = reader.ReadSingle();
					
					show2DDisplay.value = reader.ReadBoolean();
					
					draw2Sided.value = reader.ReadBoolean();
					showWireframe.value = reader.ReadBoolean();
					showLightIndicators.value = reader.ReadBoolean();
					showSkybox.value = reader.ReadBoolean();
					
					displayModelName = reader.ReadString();
					// A custom model's geometry block follows only when the name marks an imported
					// model.
					if (displayModelName == "Import Custom...")
					{
						//similar when reading, we write a temp file and locate it when loading
					
						string tempfile = Application.StartupPath + "/Temp/open_import_custom.obj";
						
						// ReadByteBlock checks the length against the bytes left before reading.
						byte[] bytes = ReadByteBlock(reader);
						
						// The bytes are written to a different temporary file from the one used
						// when saving, then loaded under the same model name.
						File.WriteAllBytes(tempfile, bytes);
						GLGeometryManager.LoadFile("Import Custom...", tempfile, false, false, false);
						// The model data has already been read by GLGeometryManager, so the file
						// is removed.
						File.Delete(tempfile);
					}
				
					// The model flags are read in the order they were written.
					autoScaleModel.value = reader.ReadBoolean();
					flipModelUVS.value = reader.ReadBoolean();
					invertModelFaces.value = reader.ReadBoolean();
					swapModelYZ.value = reader.ReadBoolean();
					
					//environment texture
					hasCustomEnvMap = reader.ReadBoolean();
					// The faces are read back in the save order: back, front, down, up, left,
					// right.
					if (hasCustomEnvMap)
					{
						MemoryStream ms = new MemoryStream(ReadByteBlock(reader));
						// The bitmap is placed into the existing face wrapper, which
						// ResetAllToDefaults created.
						environmentMapBackTex.bitmap = new Bitmap(ms);
						
						ms = new MemoryStream(ReadByteBlock(reader));
						environmentMapFrontTex.bitmap = new Bitmap(ms);
						
						ms = new MemoryStream(ReadByteBlock(reader));
						environmentMapDownTex.bitmap = new Bitmap(ms);
						
						ms = new MemoryStream(ReadByteBlock(reader));
						environmentMapUpTex.bitmap = new Bitmap(ms);
						
						ms = new MemoryStream(ReadByteBlock(reader));
						environmentMapLeftTex.bitmap = new Bitmap(ms);
						
						ms = new MemoryStream(ReadByteBlock(reader));
						environmentMapRightTex.bitmap = new Bitmap(ms);
						
						// The face textures are kept and refilled, as UseDefaultEnvironmentMap does,
						// and the cubemap and face GL textures are rebuilt from them.
						CreateEnvironmentMap(true, true);
					}
					
					//uv
					textureUOffset.value = reader.ReadDouble();
					textureVOffset.value = reader.ReadDouble();
					textureUScaling.value = reader.ReadDouble();
					textureVScaling.value = reader.ReadDouble();
					textureUScrollSpeed.value = reader.ReadDouble();
					textureVScrollSpeed.value = reader.ReadDouble();
					
					//lighting
					useLightA.value = reader.ReadBoolean();
					useLightB.value = reader.ReadBoolean();
					
					lightAmbientColorR.value = reader.ReadDouble();
					lightAmbientColorG.value = reader.ReadDouble();
					lightAmbientColorB.value = reader.ReadDouble();
					
					lightAColorR.value = reader.ReadDouble();
					lightAColorG.value = reader.ReadDouble();
					lightAColorB.value = reader.ReadDouble();
					
					lightBColorR.value = reader.ReadDouble();
					lightBColorG.value = reader.ReadDouble();
					lightBColorB.value = reader.ReadDouble();
					
					lightDistance.value = reader.ReadDouble();
					lightIntensity.value = reader.ReadDouble();
					ambientIntensity.value = reader.ReadDouble();
					lightSpread.value = reader.ReadDouble();
					
					//read layers of each map slot
					for (int i = 0; i < NumMapSlots; i++)
					{
						// A fresh value set is filled for each slot and handed to that slot.
						// Counts come from ReadCount, so a corrupt count larger than the bytes
						// left ends the load. For example, a count of 1,000,000 with 50 bytes left
						// throws EndOfStreamException.
						MTMapSlotValues slotValues = new MTMapSlotValues();
						
						//LayerBlendVals
						int len = ReadCount(reader);
						// Blend values are read as doubles, matching the save.
						for (int j = 0; j < len; j++)
						{
							slotValues.layerBlendVals.Add(reader.ReadDouble());
						}
						
						//LayerBlendTypes
						len = ReadCount(reader);
						for (int j = 0; j < len; j++)
						{
							slotValues.layerBlendTypes.Add((LayerBlendType)reader.ReadInt32());
						}
						
						//LayerUseAlphaMasking
						len = ReadCount(reader);
						for (int j = 0; j < len; j++)
						{
							slotValues.layerUseAlphaMasking.Add(reader.ReadBoolean());
						}
						
						//PostLayers and PostLayersChannelDesc
						len = ReadCount(reader);
						// Each record is read field by field in the same order SaveProjectToFile
						// wrote it.
						for (int j = 0; j < len; j++)
						{
							string postLayerName = reader.ReadString();
							double postBlendVal = reader.ReadDouble();
							LayerBlendType postBlendType = (LayerBlendType)reader.ReadInt32();
							bool postUseAlphaMasking = reader.ReadBoolean();
							bool hidePostLayer = reader.ReadBoolean();
							
							TextureChannel rc = (TextureChannel)reader.ReadInt32();
							TextureChannel gc = (TextureChannel)reader.ReadInt32();
							TextureChannel bc = (TextureChannel)reader.ReadInt32();
							TextureChannel ac = (TextureChannel)reader.ReadInt32();
							
							// The layer image is the record's last field, a length-prefixed PNG.
							MemoryStream ms = new MemoryStream(ReadByteBlock(reader));
							
							var postLayerTexture = new MTTexture(new Bitmap(ms));
							// The layer is built with blend 1 and the stored blend type. Alpha
							// masking is set on the layer just added.
							slotValues.postLayers.Add(new MTMapLayer(postLayerName, postLayerTexture, 1, postBlendType));
							slotValues.postLayers[slotValues.postLayers.Count - 1].useAlphaMasking.value = postUseAlphaMasking;
							// The hide flag and channel description are appended in step with
							// postLayers to keep the lists aligned.
							slotValues.hidePostLayerFromUser.Add(hidePostLayer);
							slotValues.postLayersChannelDesc.Add(new MTLayerInputChannelDesc(rc, gc, bc, ac));
						}
						
						//AdditionalFieldsBlendVals
						len = ReadCount(reader);
						// Each pair is a key string followed by a double value.
						for (int j = 0; j < len; j++)
						{
							string key = reader.ReadString();
							double val = reader.ReadDouble();
							
							// The indexer is used, so a repeated key keeps its last value.
							slotValues.additionalFieldsBlendVals[key] = val;
						}
						
						// Slot values are imported by index, so the order of slots in the file
						// must match GetMapSlotByIndex.
						GetMapSlotByIndex(i).ImportMapSlotValues(ref slotValues);
					}
					
					// The title is taken from the file name the same way as in SaveProjectToFile.
					int lastProjSep = Math.Max(filepath.LastIndexOf('/'), filepath.LastIndexOf('\\')) + 1;
					int projExtIndex = filepath.LastIndexOf('.') >= lastProjSep ? filepath.LastIndexOf('.') : filepath.Length;
					projectTitle = filepath.Substring(lastProjSep, projExtIndex - lastProjSep);
					lastSavePath = filepath;
					changedSinceLastSave = false;
					MindTexWindow.main.SetDefaultWindowText();

					//regenerate every composite texture from the loaded values
					UpdateAllComposites();
				}
				catch (EndOfStreamException)
				{
					// A full cleanup also frees the environment map and leaves the project empty.
					CleanUp();
					MessageBox.Show("Failed to read file - invalid data", "Project File Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					MindTexWindow.main.SetDefaultWindowText();
					
					// A false return tells the caller that no usable project was loaded.
					return false;
				}
			}
			
			Cursor.Current = cur;
			
			// A true return means every field was read and all composites have been regenerated.
			return true;
		}
		
		//resets light connected user settings
		public void ResetLighting()
		{
			// Both light toggles, every colour component and the four scalar light values go back
			// to their initial values.
			useLightA.ResetToInitialValue();
			useLightB.ResetToInitialValue();
			
			lightAmbientColorR.ResetToInitialValue();
			lightAmbientColorG.ResetToInitialValue();
			lightAmbientColorB.ResetToInitialValue();
			
			lightAColorR.ResetToInitialValue();
			lightAColorG.ResetToInitialValue();
			lightAColorB.ResetToInitialValue();
			
			lightBColorR.ResetToInitialValue();
			lightBColorG.ResetToInitialValue();
			lightBColorB.ResetToInitialValue();
			
			lightSpread.ResetToInitialValue();
			lightDistance.ResetToInitialValue();
			lightIntensity.ResetToInitialValue();
			ambientIntensity.ResetToInitialValue();
		}
		
		//resets uv connected user settings
		public void ResetTiling()
		{
			// The six UV values go back to their initial values: scale 1, offset 0, and a U scroll
			// of 0 with a V scroll of -0.1.
			textureUScaling.ResetToInitialValue();
			textureVScaling.ResetToInitialValue();
			textureUOffset.ResetToInitialValue();
			textureVOffset.ResetToInitialValue();
			textureUScrollSpeed.ResetToInitialValue();
			textureVScrollSpeed.ResetToInitialValue();
		}
		
		/// <summary>
		/// With sizesOnly true, only the export sizes are reset; with false, the enable flags,
		/// channel recipes, formats, prefixes and suffixes are reset too.
		/// </summary>
		public void ResetMapExportSettings(bool sizesOnly)
		{
			if (!sizesOnly)
			{
				for (int i = 0; i < mapSlotsEnabled.Length; i++)
				{
					mapSlotsEnabled[i].ResetToInitialValue();
				}
				for (int i = 0; i < mapExportChannelGeneration.Length; i++)
				{
					mapExportChannelGeneration[i].ResetToInitialValue();
				}
				for (int i = 0; i < mapExportFormat.Length; i++)
				{
					mapExportFormat[i].ResetToInitialValue();
				}
				for (int i = 0; i < mapExportPrefix.Length; i++)
				{
					mapExportPrefix[i].ResetToInitialValue();
				}
				for (int i = 0; i < mapExportSuffix.Length; i++)
				{
					mapExportSuffix[i].ResetToInitialValue();
				}
			}
			
			// The width and height arrays are index-aligned, so one loop over the widths handles
			// both.
			for (int i = 0; i < mapExportWidths.Length; i++)
			{
				// The old size is captured before the reset so a change can be detected.
				int oldW = mapExportWidths[i].value;
				int oldH = mapExportHeights[i].value;
				
				mapExportWidths[i].ResetToInitialValue();
				mapExportHeights[i].ResetToInitialValue();
				
				// The upper bound follows the GL texture size limit, which needs a current
				// context.
				mapExportWidths[i].maxVal = mapExportHeights[i].maxVal = GLTextureUtils.GetMaxSupportedGLTextureSize();
				
				// A slot is regenerated only when its size actually changes, for example from 512
				// to 1024. Null slots are skipped inside UpdateCompositeTexture.
				if (mapExportWidths[i].value != oldW || mapExportHeights[i].value != oldH)
				{
					UpdateCompositeTexture(i);
				}
			}
		}
		
		//saves map export prefs to registry
		public void SaveMapExportPrefsToRegistry()
		{
			// CreateSubKey opens the key under the current user, or creates it if missing. Value
			// names carry the slot index, such as "MES_SlotEnabled0".
			RegistryKey theKey = Registry.CurrentUser.CreateSubKey(@"Software\TalveRex\MindTex 2");
            for (int i = 0; i < mapSlotsEnabled.Length; i++)
			{
				// A bool passed to SetValue is stored as a string, so the loader compares it with
				// "True".
				theKey.SetValue(string.Format("MES_SlotEnabled{0}", i), mapSlotsEnabled[i].value);
			}
			for (int i = 0; i < mapExportChannelGeneration.Length; i++)
			{
				theKey.SetValue(string.Format("MES_ChannelGen{0}", i), mapExportChannelGeneration[i].value);
			}
			for (int i = 0; i < mapExportFormat.Length; i++)
			{
				// An int is stored as a DWORD and comes back as an int.
				theKey.SetValue(string.Format("MES_ExportFormat{0}", i), mapExportFormat[i].value);
			}
			for (int i = 0; i < mapExportPrefix.Length; i++)
			{
				theKey.SetValue(string.Format("MES_ExportPrefix{0}", i), mapExportPrefix[i].value);
			}
			for (int i = 0; i < mapExportSuffix.Length; i++)
			{
				theKey.SetValue(string.Format("MES_ExportSuffix{0}", i), mapExportSuffix[i].value);
			}
			
			// The key is closed once all values are written.
			theKey.Close();
		}
		
		//loads map export prefs from registry
		public void LoadMapExportPrefsFromRegistry()
		{
			// CreateSubKey is used here as well, so on the first run the key exists with no
			// values.
			RegistryKey theKey = Registry.CurrentUser.CreateSubKey(@"Software\TalveRex\MindTex 2");
            for (int i = 0; i < mapSlotsEnabled.Length; i++)
			{
				object getVal = theKey.GetValue(string.Format("MES_SlotEnabled{0}", i));
				// A missing value leaves the field initializer's default.
				if (getVal != null)
				{
					// Any stored string other than "True" turns the slot off.
					mapSlotsEnabled[i].value = ((string)getVal == "True");
				}
			}
			for (int i = 0; i < mapExportChannelGeneration.Length; i++)
			{
				object getVal = theKey.GetValue(string.Format("MES_ChannelGen{0}", i));
				if (getVal != null)
				{
					mapExportChannelGeneration[i].value = (string)getVal;
				}
			}
			for (int i = 0; i < mapExportFormat.Length; i++)
			{
				object getVal = theKey.GetValue(string.Format("MES_ExportFormat{0}", i));
				if (getVal != null)
				{
					// The value is cast straight to int, which assumes it was stored as a DWORD by
					// SaveMapExportPrefsToRegistry.
					mapExportFormat[i].value = (int)getVal;
				}
			}
			for (int i = 0; i < mapExportPrefix.Length; i++)
			{
				object getVal = theKey.GetValue(string.Format("MES_ExportPrefix{0}", i));
				if (getVal != null)
				{
					mapExportPrefix[i].value = (string)getVal;
				}
			}
			for (int i = 0; i < mapExportSuffix.Length; i++)
			{
				object getVal = theKey.GetValue(string.Format("MES_ExportSuffix{0}", i));
				if (getVal != null)
				{
					mapExportSuffix[i].value = (string)getVal;
				}
			}
			
			theKey.Close();
		}
		
		#region helper methods
	
		//map slot accessor methods
		
		static MTTexture blankDiff = null;
		/// <summary>
		/// These blank textures are static, and the constructor reassigns them.
		/// </summary>
		static MTTexture blankNorm = null;
		static MTTexture blankSIRAO = null;
	
		/// <summary>
		/// The order matches GetMapSlotByIndex. For example, "Self Illum." is index 5, the glow
		/// slot.
		/// </summary>
		public static string[] MapSlotStrings = new string[]
		{
			"Diffuse",
			"Normal",
			"Height",
			"Specular",
			"Gloss",
			"Self Illum.",
			"Reflection",
			"Amb. Occ.",
		};

		//returns the map slot given the index
		public MTMapSlot GetMapSlotByIndex(int index)
		{
			// Indexes 0 to 7 follow the slot order used in files, the registry and the export
			// arrays.
			switch (index)
			{
				case 0: return diffuseMapSlot;
				case 1: return normalMapSlot;
				case 2: return heightMapSlot;
				case 3: return specularMapSlot;
				case 4: return glossMapSlot;
				case 5: return glowMapSlot;
				case 6: return reflectMapSlot;
				case 7: return ambOccMapSlot;
			};
			// Any index outside 0 to 7 returns null.
			return null;
		}
		
		//returns the index given the map slot
		public int GetIndexByMapSlot(MTMapSlot slot)
		{
			// Slots are compared by reference. After CleanUp every slot is null, so passing null
			// returns 0.
			if (slot == diffuseMapSlot) return 0;
			if (slot == normalMapSlot) return 1;
			if (slot == heightMapSlot) return 2;
			if (slot == specularMapSlot) return 3;
			if (slot == glossMapSlot) return 4;
			if (slot == glowMapSlot) return 5;
			if (slot == reflectMapSlot) return 6;
			if (slot == ambOccMapSlot) return 7;
			// A slot that is not part of this project returns -1.
			return -1;
		}
		
		//returns the map slot given the string identifier
		public MTMapSlot GetMapSlotByString(string str)
		{
			// Names must match exactly, including case and punctuation.
			for (int i = 0; i < MapSlotStrings.Length; i++)
			{
				if (MapSlotStrings[i] == str)
				{
					return GetMapSlotByIndex(i);
				}
			}
			// An unknown name returns null, as an out-of-range index does.
			return null;
		}
		
		//reads a length-prefixed block of bytes from a project file
		static byte[] ReadByteBlock(BinaryReader reader)
		{
			// The length is checked against the remaining bytes before any read.
			int length = ReadCount(reader);
			return reader.ReadBytes(length);
		}
		
		//reads a count or length from a project file, which can never exceed the bytes left in the file
		static int ReadCount(BinaryReader reader)
		{
			// The value is read as Int32, matching how the writer stores counts and lengths.
			int count = reader.ReadInt32();
			Stream stream = reader.BaseStream;
			// A negative count, or one larger than the bytes left, cannot be valid. For example,
			// 200 with 120 bytes remaining is rejected.
			if (count < 0 || count > stream.Length - stream.Position)
			{
				// EndOfStreamException is thrown so that bad counts go through the loader's single
				// failure path.
				throw new EndOfStreamException();
			}
			return count;
		}
	
		#endregion
	}
}
