/*
 * Holds the help text as static strings and pairs them with titles through two parallel arrays,
 * where entry i of documentationTitles names entry i of documentationContent. The content array is
 * built once, during type initialization, from the strings above it and a version line formatted
 * from MindTexInfo.
 */
using System;
using System.Linq;

namespace MindTexPro
{
	public class MindTexDocumentation
	{
		/// <summary>
		/// Verbatim string: line breaks and spacing inside the quotes are part of the value, so the
		/// layout written here is the layout of the text.
		/// </summary>
		public static string about = @"MindTex is a utility for quickly and easily generating various common
texture maps from a single source texture.

The information presented in the included help topics should help to
answer any questions you might have regarding using MindTex for
your own projects.


Thanks for using MindTex!




--

MindTex Copyright © 2011-2015 Bluepeak Studio LLC. All Rights Reserved.

MindTex utilizes the following third party software libraries:

ImageMagick:

    Copyright 1999-2015 ImageMagick Studio LLC,
    a non-profit organization dedicated to making
    software imaging solutions freely available.

    See included ImageMagickLicense.txt for full license information.

Assimp:

    Copyright (c) 2006-2012 assimp team
    All rights reserved.

    See included AssimpLicense.txt for full license information.

OpenTK:

    Copyright (c) 2006 - 2014 Alex Sample
    for the Open Toolkit library.

    See included OpenTKLicense.txt for full license information.
";

		/// <summary>
		/// Inside a verbatim string a doubled quote stands for one quote character, as around the
		/// menu names here.
		/// </summary>
		public static string openingSaving = @"MindTex currently supports three base types for generating from
a texture: Diffuse, Height, and Normal.

Each option is custom-tailored to process its respective
map type for best results and will usually produce less-than-optimal
results for any other map type - so, when opening a base texture
ensure it is of the correct type.

MindTex additionally supports the opening of projects, which are
essentially files that store the base texture along with various
internal application data, allowing you to pick up right where you
left off.

As of MindTex 2.0, MindTex also supports the creation of Empty
projects, which are primarily useful for quick-and-simple
model/texture viewing. You can simply create an empty project and
import any textures you'd like to view into their appropriate map
slots as custom user layers via the ""Add Blend Layer"" option.

As far as saving, MindTex offers the option to save a particular map
slot (via ""Save This Map"" button under the Maps menu) as well as the
option to save all maps (""Save All Maps"", also under the Maps menu).
You can also fine-tune which maps are exported and how in the
Map Export Settings section of the Tools and Options menu (see help
topic for more details).

";

		/// <summary>
		/// Each parameter appears as a bracketed name followed by indented description lines,
		/// grouped under a heading for each map slot.
		/// </summary>
		public static string mapGenParams = @"Below is a list of the map generation options available in MindTex
for each map slot, along with a brief description for each.

General Parameters (applies to all map slots):

    [Texture Preview Size] Sets the resolution of the generated
    maps to use while working in MindTex; actual export sizes
    are set in the Map Export Settings. For better performance
    and quicker map generation while working, try setting this
    to a smaller size.

    [Auto Seam Fix] Attempts to hide edge seams in maps. Works
    best on maps without too much order or large distinguishing
    features (i.e. works well on grass, dirt, rock textures, etc).


Normal/Height Map Parameters:

    [Shape Layers] Controls the influence of generated image
    shape detail at different scales.

    [Soft Blending] Controls the softness with which the shape
    layers are blended.

    [Shape Inversion] Flips the direction of normal/height map
    features

    [Shape Intensity] Controls the overall shape intensity of
    the height and normal maps.

    [Height Multiplier](Height map only) Allows for changing the
    height map's intensity without modifying the normal map.


Diffuse Map Parameters:

    [Flatten Color] Attempts to even-out colors in the diffuse
    image.

    [Opacity] Controls the overall opacity of the diffuse image.

    [Adjust Hue] Adjusts the color hue of the diffuse image.

    [Saturation] Adjusts the color saturation of the diffuse
    image.

    [Brightness] Adjusts the brightness of the diffuse map.

    [Contrast] Adjusts the contrast of the diffuse map.


Specular Map Parameters:

    [Adjust Hue] Adjusts the color hue of the specular image.

    [Saturation] Adjusts the color saturation of the specular
    image.

    [Invert Colors] Inverts the specular map colors

    [Saturation Map] Only highlights parts of the image that
    are saturated according to this value.

    [Brightness] Adjusts the brightness of the specular map.

    [Contrast] Adjusts the contrast of the specular map.


Gloss Map Parameters:

    [Invert Colors] Inverts the gloss map colors

    [Saturation Map] Only highlights parts of the image that
    are saturated according to this value.

    [Brightness] Adjusts the brightness of the gloss map.

    [Contrast] Adjusts the contrast of the gloss map.


Self Illumination Map Parameters:

    [Saturation Map] Only highlights parts of the image that are
    saturated according to this value.

    [Brightness] Adjusts the brightness of the self illumination
    map.

    [Contrast] Adjusts the contrast of the self illumination map.


Reflection Mask Parameters:

    [Invert Colors] Inverts the reflection mask colors

    [Saturation Map] Only highlights parts of the image that
    are saturated according to this value.

    [Brightness] Adjusts the brightness of the reflection mask.

    [Contrast] Adjusts the contrast of the reflection mask.


Ambient Occlusion Map Parameters:
    [Shape] Controls the influence of the shape on the ambient
    occlusion map.

    [Edges] Controls the influence of the shape's edges on the
    ambient occlusion map.

    [Invert Colors] Inverts the ambient occlusion map colors

    [Brightness] Adjusts the brightness of the ambient occlusion
    map.

    [Contrast] Adjusts the contrast of the ambient occlusion map.


In addition to the base parameters listed above, as of MindTex 2.0,
you are now also able to import external images as custom blend
layers for any map slot. This can be used, for instance, to blend two
normal maps together, or overlay another image onto your diffuse
map. Custom blend layers can be blended normally or via color
multiplication. You can also specify whether custom layers' alpha
channel should be used as the composite alpha channel or whether
it should be used as a blending mask on a per-blend-layer basis.
To change these options, simply click on the name of the added user
layer and a drop down menu will appear.";

		/// <summary>
		/// Each entry starts with a bracketed name and a colon, and blank lines kept in the string
		/// separate the entries.
		/// </summary>
		public static string viewOptions = @"The View menu allows you to customize your MindTex 3D preview to a
certain degree. Below are descriptions of the various customizable
aspects.

[Draw 2-Sided]: Whether or not backfaces of the preview model should
be drawn.

[Wireframe Overlay]: Whether or not to draw a wireframe on top of the
preview model.

[Show Light Indicators]: Toggles light indicators, which show position
and color of all enabled point lights.

[UI Edge Gradient]: Toggles edge gradient overlay in UI (its purpose is
to enhance UI visibility, but there may be times when it gets in the way).

[Show Skybox in View]: Toggles whether the skybox is enabled in the 3D
view.

[Skybox Settings]: Allows for skybox customization. Note that all skybox
faces must be square and of the same dimensions.

[UV Tiling]: Allows for customization of UV tiling scale, offset, and
animation speed. UV animation can be toggled on via the viewport
button.

[Lighting]: Allows for the customization of the ambient and point light
settings used in the 3d preview.

";

		public static string modelMenu = @"The Model menu allows you to either pick a standard preview model
or gives you the option to load in your own custom model to use.

[Custom Model Import Options]: Here you can specify various
modifications to perform on a custom model as it is loaded in
(note that these modifications only take effect the next time
you load in a model). These options are often useful for doing
""quick fixes"" to a preview model.

[Export Mesh]: Allows you to save the active preview model to file.";

		/// <summary>
		/// The tab characters at the start of the example lines are kept in the string, so the
		/// examples are indented relative to the rest of the text.
		/// </summary>
		public static string mapExportSettings = @"The map export settings allow you to fine-tune how maps will be
exported. Below are descriptions of each column and its function.

[Map]: Contains a checkbutton indicating whether a given map slot is
enabled. If disabled, it will not be saved when saving all maps.

[Format]: Simply tells MindTex how many color channels to expect in
the Channel Generation string that follows (Gray = 1 channel, RGB = 3,
RGBA = 4).

[Channel Generation]: Contains a text field to hold a string describing
how the color channels for a given map will be generated. This string
must have a number of channel descriptions equal to the number
expected based on the Format column, where each description should
be seperated by a semicolon. Valid channel descriptions may contain
any arithmetic operators (*, /, +, -) and any combination of one or more
map slot identifiers (D = diffuse, H = height, N = normal, S = specular,
G = gloss, I = self illumination, R = reflection, and O = ambient 
occlusion), plus a subscript indicating which channel value is to be
used (.r = red, .g = green, .b = blue, and  .a = alpha). The channel
generation string is then interpreted by MindTex and used to generate
the final image pixel-by-pixel (when doing pixel math, note that each
pixel channel value is in the range [0, 1]). Below are three simple
examples demonstrating how this can be used:

	 Ex. 1, Diffuse Map:
	    D.r; D.g; D.b; D.a

	 Ex. 2, Diffuse Map with Baked Ambient Occlusion:
	    D.r*O.r; D.g*O.r; D.b*O.r; D.a

	 Ex. 3, Normal Map with Height in Alpha Channel:
	    N.r; N.g; N.b; H.r

	 Ex. 4, Normal Map with Inverted Green Channel:
	    N.r; 1-N.g; N.b


[Prefix/Suffix]: These are simply strings to be attached to the beginning
and end, respectively, of the exported texture file name. These are
only applied when using the Save All Maps option.";

		/// <summary>
		/// The filter example uses single quotes, which need no escaping in a verbatim string.
		/// </summary>
		public static string batchGenUtility = @"MindTex includes a batch generation utility, found in the Utilities
menu, which allows you to use the current project's settings to
process and export textures from one directory into another.

[Batch Input Type]: allows you to specify whether you'll be batch
processing projects or images; if images, the base type of the
current project will determine how the images are treated (as
Diffuse, Height, or Normal).

[Batch Input Directory]: specifies the directory to be scanned for the
batch processing. Note: only the top level directory is scanned.

[Batch Input Filename Filter]: allows you to specify a filter string
which must be found in a file's name for the file to be processed.
Example: to only process files with 'rock_' as a prefix, and only
process TGA files, the filter string would be: 'rock_*.tga'.

[Batch Output Directory]: the directory where all final textures will
be saved.

[Batch Output Format]: the file format to save all final textures as.

";

		/// <summary>
		/// Tabs between each control and its action align the columns, so the alignment depends on
		/// the tab width used wherever the text is shown.
		/// </summary>
		public static string shortcutsList = @"Mouse controls for 3D/2D view:

    Left Mouse:		Change camera angle
    Right Mouse:		Change light angle (3D view only)
    Scroll Wheel:		Change camera zoom
    Middle Mouse:		Change camera pan (3D view only)
    Ctrl + Scroll Wheel:	Change UV tiling (3D view only)
    Ctrl + Right Mouse: 	Change UV offset (3D view only)


The following are the keyboard shortcuts built into MindTex:

    Reset View:		 R
    Zoom In/Out:		 +/-
    2D View:		 2
    3D View:		 3
    Hide/Show Panel:	 V
    Toggle Fullscreen:	 F
    Save Project:		 Ctrl + S
    Save Project As:	 Ctrl + Shift + S
    Open Project:		 Ctrl + O
    New Project:		 Ctrl + N";

		/// <summary>
		/// Ten titles that match the ten content entries by position; reordering or inserting in
		/// one array without the other pairs titles with the wrong text.
		/// </summary>
		public static string[] documentationTitles = new string[]
        {
            "About",
			"Controls / Shortcuts",
            "Opening / Saving",
            "Maps",
            "View Menu",
            "Model Menu",
            "Map Export Settings",
            "Batch Generation",
            "Version Info",
            "Additional Help"
        };

		/// <summary>
		/// Static fields initialize in textual order, so each string referenced here must be
		/// declared above this array, or it would still be null. With MindTexInfo as shown (2, 0,
		/// 4, both flags false), the version entry reads "You are running MindTex v2.0.4(Release)".
		/// A true isSteamVersion inserts "s" after the patch number, and a true isBeta swaps in
		/// "Beta". The line is fixed at type initialization, so later changes to MindTexInfo are
		/// not reflected.
		/// </summary>
		public static string[] documentationContent = new string[]
        {
            about,
			shortcutsList,
            openingSaving,
            mapGenParams,
            viewOptions,
            modelMenu,
            mapExportSettings,
            batchGenUtility,
            string.Format("You are running MindTex v{0}.{1}.{2}{3}({4})",MindTexInfo.majorVersion,MindTexInfo.minorVersion,MindTexInfo.patchNumber, MindTexInfo.isSteamVersion?"s":"", MindTexInfo.isBeta?"Beta":"Release"),

			@"If you have a question that is not covered, or simply want to offer
feedback, please don't hesitate to shoot us an email at:

    [ support@bluepeak.example ]


",
        };

	}
}
