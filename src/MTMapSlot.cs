/*
 * Keeps the layer stack of each texture map in a project (diffuse, normal, height, specular) and
 * builds one composite GL texture per slot by passing the stack to
 * ImageProcessing.CreateCompositeTexture. Each slot keeps two sets of parallel lists: layers with
 * layersChannelDesc and hideLayerFromUser, and postLayers with postLayersChannelDesc and
 * hidePostLayerFromUser. Every add, delete and move must keep those lists index-aligned. Derived
 * constructors set channel masks, display mapping and additionalFields, then call
 * GenerateCompositeTexture. Linked slots share layer lists by reference, push their composite to
 * their partner, and mirror post-layer additions and deletions in the partner's own hide list.
 * Slot state can be exported to MTMapSlotValues and imported back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Input;
using System.Drawing;
using System.Drawing.Imaging;

namespace MindTexPro
{
    #region helper classes
    /// <summary>
    /// One layer of a slot: a texture, a blend weight per output channel declared in the range 0 to
    /// 1, a blend type and an alpha-masking flag.
    /// </summary>
    public class MTMapLayer
    {
        public string name;
        public MTTexture texture;
        public DoubleValue blendValR;
        public DoubleValue blendValG;
        public DoubleValue blendValB;
        public DoubleValue blendValA;
        public LayerBlendType blendType;
        /// <summary>
        /// Starts off; the AddPostBlendLayer overrides switch it on for each post layer they
        /// create.
        /// </summary>
        public BoolVal useAlphaMasking = new BoolVal(false);
        public bool enabled = true;

        public MTMapLayer(string layerName, MTTexture texture, double defaultBlendVal, LayerBlendType blendType = LayerBlendType.Normal)
        {
            this.texture = texture;
            name = layerName;
            blendValR = new DoubleValue(defaultBlendVal, min: 0, max: 1);
            blendValG = new DoubleValue(defaultBlendVal, min: 0, max: 1);
            blendValB = new DoubleValue(defaultBlendVal, min: 0, max: 1);
            blendValA = new DoubleValue(defaultBlendVal, min: 0, max: 1);
            this.blendType = blendType;
        }

        /// <summary>
        /// Returns one weight even when several flags are set, checking R, then G, then B, then A.
        /// For example, RGB or All gives blendValR and A alone gives blendValA. With no flag set it
        /// returns a new object that is not stored on the layer, so a write to it changes nothing.
        /// </summary>
        public DoubleValue GetBlendVal(TextureChannelFlags affectedTextureChannels)
        {
            if (affectedTextureChannels.HasFlag(TextureChannelFlags.R))
            {
                return blendValR;
            }
            else if (affectedTextureChannels.HasFlag(TextureChannelFlags.G))
            {
                return blendValG;
            }
            else if (affectedTextureChannels.HasFlag(TextureChannelFlags.B))
            {
                return blendValB;
            }
            else if (affectedTextureChannels.HasFlag(TextureChannelFlags.A))
            {
                return blendValA;
            }
            else
            {
                return new DoubleValue(0, false, 0, 1);
            }
        }

        /// <summary>
        /// Unlike GetBlendVal, this resets every flagged channel on its own, so All resets all four
        /// weights to their initial values.
        /// </summary>
        public void ResetBlendVals(TextureChannelFlags channels = TextureChannelFlags.All)
        {
            if (channels.HasFlag(TextureChannelFlags.R)) { blendValR.ResetToInitialValue(); }
            if (channels.HasFlag(TextureChannelFlags.G)) { blendValG.ResetToInitialValue(); }
            if (channels.HasFlag(TextureChannelFlags.B)) { blendValB.ResetToInitialValue(); }
            if (channels.HasFlag(TextureChannelFlags.A)) { blendValA.ResetToInitialValue(); }
        }
    }
    /// <summary>
    /// For each output channel, names the source channel of the layer texture that feeds it.
    /// Besides R, G, B and A, the slots use One and Blank as sources. The parameterless constructor
    /// maps each channel to itself.
    /// </summary>
    public class MTLayerInputChannelDesc
    {
        public TextureChannel rInputChannel;
        public TextureChannel gInputChannel;
        public TextureChannel bInputChannel;
        public TextureChannel aInputChannel;

        public MTLayerInputChannelDesc()
        {
            rInputChannel = TextureChannel.R;
            gInputChannel = TextureChannel.G;
            bInputChannel = TextureChannel.B;
            aInputChannel = TextureChannel.A;
        }
        public MTLayerInputChannelDesc(TextureChannel rInputChannel, TextureChannel gInputChannel, TextureChannel bInputChannel, TextureChannel aInputChannel)
        {
            this.rInputChannel = rInputChannel;
            this.gInputChannel = gInputChannel;
            this.bInputChannel = bInputChannel;
            this.aInputChannel = aInputChannel;
        }
    }
    /// <summary>
    /// Snapshot of a slot's adjustable state. The per-layer lists hold plain values indexed like
    /// the slot's layers. The post-layer lists are filled by reference in ExportMapSlotValues, so
    /// they are the slot's own lists rather than copies.
    /// </summary>
    public class MTMapSlotValues
    {
        public List<double> layerBlendVals = new List<double>();
        public List<LayerBlendType> layerBlendTypes = new List<LayerBlendType>();
        public List<bool> layerUseAlphaMasking = new List<bool>();
        public List<MTMapLayer> postLayers = new List<MTMapLayer>();
		public List<MTLayerInputChannelDesc> postLayersChannelDesc = new List<MTLayerInputChannelDesc>();
        public List<bool> hidePostLayerFromUser = new List<bool>();
        /// <summary>
        /// Keyed by the same labels as MTMapSlot.additionalFields.
        /// </summary>
        public Dictionary<string, double> additionalFieldsBlendVals = new Dictionary<string, double>();
    }
    #endregion

    /// <summary>
    /// Base for all slots; its GenerateCompositeTexture and AddPostBlendLayer do nothing, so each
    /// map type supplies its own.
    /// </summary>
    public class MTMapSlot
    {
        /// <summary>
        /// Passed as the blending-bias argument by slots without soft blending. The normal slot
        /// passes 2 minus blendingBias, so its soft blending of 0 yields this same value.
        /// </summary>
        protected const double DontUseBlendingBias = 2;
        public MapType mapType;
        public string mapSlotName;
        /// <summary>
        /// layers, layersChannelDesc and hideLayerFromUser are read by the same index and must keep
        /// equal counts.
        /// </summary>
        public List<MTMapLayer> layers = new List<MTMapLayer>();
        public List<MTLayerInputChannelDesc> layersChannelDesc = new List<MTLayerInputChannelDesc>();
        public List<bool> hideLayerFromUser = new List<bool>();	//if hiden means that distinct layers were added to it
        /// <summary>
        /// postLayers, postLayersChannelDesc and hidePostLayerFromUser are also parallel;
        /// DeletePostBlendLayer and MovePostBlendLayer change all three together.
        /// </summary>
        public List<MTMapLayer> postLayers = new List<MTMapLayer>();
		public List<MTLayerInputChannelDesc> postLayersChannelDesc = new List<MTLayerInputChannelDesc>();
        public List<bool> hidePostLayerFromUser = new List<bool>();	//if hiden means that distinct layers were added to it

        /// <summary>
        /// Maps a label to a DoubleValue that is usually the same object as one of the slot's
        /// fields. An edit through the dictionary therefore changes the value used in compositing.
        /// The height slot's entries are the normal slot's objects.
        /// </summary>
        public Dictionary<string, DoubleValue> additionalFields = new Dictionary<string, DoubleValue>();
        public string footNote = "";

        /// <summary>
        /// Filled by GenerateCompositeTexture through an out parameter; the height and gloss slots
        /// receive their partner's composite instead of building one.
        /// </summary>
        public MTTexture compositeTexture = null;
        public TextureChannelFlags affectedTextureChannels;				//determines the channels of the main map that the layers will affect
        public TextureChannelFlags postAffectedTextureChannels;			//same as above but for post layers

        public TextureChannel displayChannelR;							//how the composite map will be displayed
        public TextureChannel displayChannelG;
        public TextureChannel displayChannelB;
        public TextureChannel displayChannelA;

        /// <summary>
        /// Diffuse keeps unit 0, normal uses 1 and specular 2; the height slot never binds unless
        /// forced.
        /// </summary>
        public TextureUnit glTextureUnit = TextureUnit.Texture0;
        protected bool ignoreBind = false;								//some maps are just pointers to another map (for instance height<->normal)
                                                                        //ignore bind is for those maps

        public virtual void ResetLayerValuesToDefault()
        {
            // Resets only the channels the slot affects, so a specular layer keeps its alpha
            // weight. For the height slot the additional fields are the normal slot's objects, so
            // they reset for both.
            for (int a = 0; a < layers.Count; a++)
            {
                layers[a].ResetBlendVals(this.affectedTextureChannels);
            }
            for (int a = 0; a < postLayers.Count; a++)
            {
                postLayers[a].ResetBlendVals(this.postAffectedTextureChannels);
            }
            foreach (KeyValuePair<string, DoubleValue> kvp in this.additionalFields)
            {
                kvp.Value.ResetToInitialValue();
            }
        }
        /// <summary>
        /// Each layer contributes only the weight GetBlendVal returns for affectedTextureChannels.
        /// For a specular slot (RGB) that is blendValR. Post layers, their channel descriptions and
        /// hide flags are handed over as the slot's own lists, not copies.
        /// </summary>
        public MTMapSlotValues ExportMapSlotValues()
        {
            var output = new MTMapSlotValues();
            for (int a = 0; a < this.layers.Count; a++)
            {
                output.layerBlendVals.Add(layers[a].GetBlendVal(affectedTextureChannels).value);
                output.layerBlendTypes.Add(this.layers[a].blendType);
                output.layerUseAlphaMasking.Add(this.layers[a].useAlphaMasking.value);
            }

            output.postLayers = this.postLayers;
			output.postLayersChannelDesc = this.postLayersChannelDesc;
			output.hidePostLayerFromUser = this.hidePostLayerFromUser;
			foreach (KeyValuePair<string, DoubleValue> kvp in this.additionalFields)
            {
                output.additionalFieldsBlendVals[kvp.Key] = kvp.Value.value;
            }
            return (output);
        }
        /// <summary>
        /// slotValues is passed by ref but never reassigned here.
        /// </summary>
        public void ImportMapSlotValues(ref MTMapSlotValues slotValues)
        {
            for (int a = 0; a < this.layers.Count; a++)
            {
                //The size of the mapSlotValues and the mapSlot will be the same because a mapSlot's amount of layers never changes
                if (a < slotValues.layerBlendVals.Count) { layers[a].GetBlendVal(this.affectedTextureChannels).value = slotValues.layerBlendVals[a]; }
                // Each list is bounds-checked on its own, so shorter saved lists leave the
                // remaining layers as they are.
                if (a < slotValues.layerBlendTypes.Count) { layers[a].blendType = slotValues.layerBlendTypes[a]; }
                if (a < slotValues.layerUseAlphaMasking.Count) { layers[a].useAlphaMasking.value = slotValues.layerUseAlphaMasking[a]; }
            }
            //clean up the current layers in case there are any textures in there that have already been uploaded to openGL
            for (int a = 0; a < this.postLayers.Count; a++)
            {
                // When slotValues came from this same slot these are the same textures; they are
                // deleted here and uploaded again by the loop below.
                GL.DeleteTexture(this.postLayers[a].texture.glHandle);
            }
            // Values exported from this slot hold its own list, which must not be emptied.
            if (this.postLayers != slotValues.postLayers) { this.postLayers.Clear(); }
            // From here the slot and slotValues hold the same three post-layer lists, so later
            // edits on either side are visible to both.
            this.postLayers = slotValues.postLayers;
			this.postLayersChannelDesc = slotValues.postLayersChannelDesc;
			this.hidePostLayerFromUser = slotValues.hidePostLayerFromUser;
			for (int a = 0; a < this.postLayers.Count; a++)
            {
                //the  mapSlotValues that we import might have texture pointers that have textures that have been removed. so their glHandless would be deleted.
                postLayers[a].texture.UploadToGL(true);
            }
            // Labels this slot does not have are skipped, and fields missing from the saved values
            // keep their current value.
            foreach (KeyValuePair<string, double> kvp in slotValues.additionalFieldsBlendVals)
            {
                if (this.additionalFields.ContainsKey(kvp.Key))
                {
                    this.additionalFields[kvp.Key].value = kvp.Value;
                }
            }
        }
        /// <summary>
        /// Derived slots rebuild compositeTexture from the base texture plus the layer and
        /// post-layer stacks.
        /// </summary>
        public virtual void GenerateCompositeTexture(MTTexture baseTexture) { }
        public void BindCompositeTexture(bool overrideIgnoreBind = false)
        {
            // Slots flagged ignoreBind bind nothing unless overrideIgnoreBind is true. Binding
            // needs compositeTexture to be set already.
            if (ignoreBind && !overrideIgnoreBind) { return; }
            GL.ActiveTexture(glTextureUnit);
            GL.BindTexture(TextureTarget.Texture2D, compositeTexture.glHandle);
        }
        /// <summary>
        /// Same as the other overload, but binds on the given unit instead of glTextureUnit.
        /// </summary>
        public void BindCompositeTexture(TextureUnit overrideTextureUnit, bool overrideIgnoreBind = false)
        {
            if (ignoreBind && !overrideIgnoreBind) { return; }
            GL.ActiveTexture(overrideTextureUnit);
            GL.BindTexture(TextureTarget.Texture2D, compositeTexture.glHandle);
        }
        public void CleanUp()
        {
            // A slot with ignoreBind shares its layers with another slot, which frees those
            // textures itself.
            if (ignoreBind) { return; }
            for (int a = 0; a < this.layers.Count; a++)
            {
                GL.DeleteTexture(this.layers[a].texture.glHandle);
                // Zeroing the handle makes a second CleanUp pass delete name 0, which GL ignores.
                // The composite texture is not freed here.
                this.layers[a].texture.glHandle = 0;
            }
            for (int a = 0; a < this.postLayers.Count; a++)
            {
                GL.DeleteTexture(this.postLayers[a].texture.glHandle);
                this.postLayers[a].texture.glHandle = 0;
            }
        }

        public virtual void AddPostBlendLayer(string layerName, MTTexture texture, double initialVal = 1, LayerBlendType blendType = LayerBlendType.Normal) { }
        /// <summary>
        /// Searches only postLayers, comparing by reference; returns -1 when the layer is not
        /// there.
        /// </summary>
        public int GetLayerIndex(MTMapLayer layer)
        {
            for (int a = 0; a < this.postLayers.Count; a++)
            {
                if (this.postLayers[a] == layer)
                {
                    return a;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns -1 and changes nothing when the layer is absent. Otherwise it frees the layer's
        /// GL texture and removes the same index from all three parallel lists. It returns that
        /// index so the overrides can remove it from their partner's hide list too.
        /// </summary>
        public virtual int DeletePostBlendLayer(MTMapLayer layerToRemove)
        {
            int indexToRemove = -1;
            for (int a = 0; a < this.postLayers.Count; a++)
            {
                if (this.postLayers[a] == layerToRemove)
                {
                    indexToRemove = a;
                    break;
                }
            }
            if (indexToRemove == -1) { return indexToRemove; }
            GL.DeleteTexture(this.postLayers[indexToRemove].texture.glHandle);
            this.postLayers.RemoveAt(indexToRemove);
			this.postLayersChannelDesc.RemoveAt(indexToRemove);
			this.hidePostLayerFromUser.RemoveAt(indexToRemove);
			return indexToRemove;
        }
        public void MovePostBlendLayer(MTMapLayer layerToMove, int dirToMove = 1)
        {
            // Only the sign of the direction counts, so 5 behaves like 1 and 0 returns at once.
            dirToMove = Math.Sign(dirToMove);
            if (dirToMove == 0) { return; }
            int indexToMove = -1;
            for (int a = 0; a < this.postLayers.Count; a++)
            {
                if (this.postLayers[a] == layerToMove)
                {
                    indexToMove = a; break;
                }
            }
            // No move when the layer is absent or already at the end it would move past. With
            // three layers, index 2 moving by +1 returns here, while index 1 moving by -1 swaps
            // with index 0.
            if (indexToMove == -1 || (indexToMove == 0 && dirToMove == -1) || (indexToMove == (this.postLayers.Count - 1) && dirToMove == 1)) { return; }
            MTMapLayer tempLayerHolder = this.postLayers[indexToMove + dirToMove];
            this.postLayers[indexToMove + dirToMove] = this.postLayers[indexToMove];
            this.postLayers[indexToMove] = tempLayerHolder;
            // The channel descriptions and hide flags are parallel to postLayers and move with it.
            MTLayerInputChannelDesc tempDescHolder = this.postLayersChannelDesc[indexToMove + dirToMove];
            this.postLayersChannelDesc[indexToMove + dirToMove] = this.postLayersChannelDesc[indexToMove];
            this.postLayersChannelDesc[indexToMove] = tempDescHolder;
            bool tempHideHolder = this.hidePostLayerFromUser[indexToMove + dirToMove];
            this.hidePostLayerFromUser[indexToMove + dirToMove] = this.hidePostLayerFromUser[indexToMove];
            this.hidePostLayerFromUser[indexToMove] = tempHideHolder;
        }
    }

    /// <summary>
    /// Colour map slot whose composite also applies brightness, contrast, hue, saturation, lighting
    /// flattening and opacity.
    /// </summary>
    public class MTDiffuseMapSlot : MTMapSlot
    {
        public DoubleValue brightness = new DoubleValue(1, min: 0.0, max: 6.0);
        public DoubleValue contrast = new DoubleValue(1, min: 0.0, max: 6.0);
        public DoubleValue adjustHue = new DoubleValue(0, min: -0.5, max: 0.5);
        public DoubleValue saturation = new DoubleValue(0, min: -0.5, max: 0.5);
        public DoubleValue flattenLighting = new DoubleValue(0, min: 0, max: 1.0);
        public DoubleValue opacity = new DoubleValue(1.0, min: 0, max: 1);

        /// <summary>
        /// Builds a single hidden "Image" layer whose channel mapping depends on the source map
        /// type, registers the sliders, and generates the composite.
        /// </summary>
        public MTDiffuseMapSlot(MTTexture texture, MapType generatingFrom)
        {
            this.affectedTextureChannels = TextureChannelFlags.All;
            this.postAffectedTextureChannels = TextureChannelFlags.All;
            displayChannelR = TextureChannel.R; displayChannelG = TextureChannel.G; displayChannelB = TextureChannel.B;
            displayChannelA = TextureChannel.A;
            mapSlotName = "Diffuse";
            mapType = MapType.Diffuse;
            glTextureUnit = TextureUnit.Texture0;

            MTTexture textureToUse = texture;
            //with no texture to start from we start from blank
            if (textureToUse == null) { textureToUse = new MTTexture(Properties.Resources.blankDiff); }
            this.layers.Add(new MTMapLayer("Image", textureToUse, 1, LayerBlendType.Normal));
            this.hideLayerFromUser.Add(true);
            if (generatingFrom == MapType.Normal)
            {
                // From a normal map the layer copies the texture's alpha into R, G and B and uses
                // a constant one for alpha.
                this.layersChannelDesc.Add(new MTLayerInputChannelDesc(TextureChannel.A, TextureChannel.A, TextureChannel.A, TextureChannel.One));
            }
            else if (generatingFrom == MapType.Height)
            {
                // From a height map the layer reads no source channel for R, G and B and uses a
                // constant one for alpha.
                this.layersChannelDesc.Add(new MTLayerInputChannelDesc(TextureChannel.Blank, TextureChannel.Blank, TextureChannel.Blank, TextureChannel.One));
            }
			else
			{
				this.layersChannelDesc.Add(new MTLayerInputChannelDesc());
			}


			// Each label refers to the same DoubleValue as the field, so slider edits feed
			// GenerateCompositeTexture directly.
			additionalFields["Flatten Color"] = this.flattenLighting;
            additionalFields["Opacity"] = this.opacity;
            additionalFields["Adjust Hue"] = this.adjustHue;
            additionalFields["Saturation"] = this.saturation;
            additionalFields["Brightness"] = this.brightness;
            additionalFields["Contrast"] = this.contrast;

            GenerateCompositeTexture(texture);
        }
        /// <summary>
        /// Render is called after the status is set so the loading indicator shows before the work.
        /// The new layer is appended to all three parallel lists, and the composite is not rebuilt
        /// here.
        /// </summary>
        public override void AddPostBlendLayer(string layerName, MTTexture texture, double initialVal = 1, LayerBlendType blendType = LayerBlendType.Normal)
        {
            MindTexWindow.main.workPanelGUI.progressIndicator.StartProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("Loading...");
            MindTexWindow.main.Render();
            postLayers.Add(new MTMapLayer(layerName, texture, initialVal, blendType));
            postLayers[postLayers.Count - 1].useAlphaMasking.value = true;
            hidePostLayerFromUser.Add(false);
			postLayersChannelDesc.Add(new MTLayerInputChannelDesc());
			MindTexWindow.main.workPanelGUI.progressIndicator.StopProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("");
        }
        public override void GenerateCompositeTexture(MTTexture baseTexture)
        {
            MindTexWindow.main.workPanelGUI.progressIndicator.StartProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("Updating...");
            MindTexWindow.main.Render();
            // The old GL texture is freed before compositeTexture is replaced through the out
            // parameter, unless another slot's layer holds it: in a normal-map project the
            // specular, reflect, glow and amb. occ. slots are built on the first composite.
            bool heldByAnotherSlot = false;
            for (int s = 0; s < MTProject.NumMapSlots; s++)
            {
                MTMapSlot slot = MTProject.active.GetMapSlotByIndex(s);
                // Compares by reference against the layers of every other slot in the active
                // project.
                if (slot != null && slot != this && slot.layers.Any(l => l.texture == this.compositeTexture)) { heldByAnotherSlot = true; }
            }
            // On the first call from the constructor compositeTexture is still null, so nothing is
            // freed.
            if (this.compositeTexture != null && !heldByAnotherSlot) { GL.DeleteTexture(this.compositeTexture.glHandle); }
            // The composite is built at the project's display size, not at the size of the source
            // texture.
            int width = MTProject.active.textureDisplayWidth.value;
            int height = MTProject.active.textureDisplayHeight.value;
            // The default colour is mid grey and the weight is all ones. Both carry opacity in
            // their fourth component. Brightness and contrast vary R, G and B with the slider and
            // keep the fourth component at 1.
            ImageProcessing.CreateCompositeTexture(new System.Drawing.Size(width, height), MTProject.active.autoTile.value, false,
				new Vector4d(0.5f, 0.5f, 0.5f, opacity.value), new Vector4d(1, 1, 1, opacity.value), DontUseBlendingBias,
				TextureChannelFlags.All, TextureChannelFlags.All, TextureChannelFlags.All, TextureChannelFlags.All,	//layer chanels
				TextureChannelFlags.All, TextureChannelFlags.All, TextureChannelFlags.All, TextureChannelFlags.All,	//post layers channels
				baseTexture, this.layers, this.layersChannelDesc, this.postLayers, postLayersChannelDesc,
				new Vector4d(brightness.value, brightness.value, brightness.value, 1), new Vector4d(contrast.value, contrast.value, contrast.value, 1),
				adjustHue.value, saturation.value, new Vector4d(0), 0, flattenLighting.value, new Vector4d(0), new Vector4d(0), out compositeTexture);
            MindTexWindow.main.workPanelGUI.progressIndicator.StopProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("");
        }
    }

    /// <summary>
    /// Normal map slot that also carries height in its composite's alpha. It shares its layers with
    /// a linked height slot and regenerates the slots listed in dependents after each rebuild.
    /// </summary>
    public class MTNormalMapSlot : MTMapSlot
    {
        public MTHeightMapSlot linkedHeightMap;
        /// <summary>
        /// Slots whose layers may hold this slot's composite; they are rebuilt whenever it changes.
        /// </summary>
        public List<MTMapSlot> dependents = new List<MTMapSlot>();

        public DoubleValue shapeIntensity = new DoubleValue(1, false, 0, 2);
        public DoubleValue heightIntensity = new DoubleValue(1, false, 0, 2);
        public DoubleValue blendingBias = new DoubleValue(1.75, false, 0, 2);
        public DoubleValue shapeInversion = new DoubleValue(0, true, 0, 1);

        public MTNormalMapSlot(MTTexture texture, MapType generatingFrom)
        {
			this.affectedTextureChannels = TextureChannelFlags.All;
            this.postAffectedTextureChannels = TextureChannelFlags.RGB;
            displayChannelR = TextureChannel.R; displayChannelG = TextureChannel.G; displayChannelB = TextureChannel.B; displayChannelA = TextureChannel.Blank;
            mapSlotName = "Normal";
            mapType = MapType.Normal;
            glTextureUnit = TextureUnit.Texture1;
            footNote = "* Linked to Height Map";

            MTTexture textureToUse = texture;
            //if there is no texture make blank normal. that is the base texture.
            if (textureToUse == null) { textureToUse = new MTTexture(Properties.Resources.blankNorm); }
            //we need to determine how high we will go with mipmaps
            int blurTextureCount = 1; while (128 << (blurTextureCount - 1) < Math.Min(textureToUse.Height, textureToUse.Width)) { blurTextureCount++; };

            MindTexWindow.main.workPanelGUI.progressIndicator.StartProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("Generating...");
            MindTexWindow.main.Render();

            // Setting both value and initialValue to 0 keeps soft blending off even after a reset.
            // "Soft Blending*" is not offered for this source type.
            if (generatingFrom == MapType.Normal)
            {
                this.additionalFields["Shape Inversion*"] = this.shapeInversion;
                this.additionalFields["Shape Intensity*"] = this.shapeIntensity;
                this.blendingBias.value = 0;
                this.blendingBias.initialValue = 0;
                //we generate height from a base normal map
                MTTexture heightMapTexture;
                ImageProcessing.GenerateHeightFromNormalBase(textureToUse, out heightMapTexture);
                this.layers.Add(new MTMapLayer("Shape", heightMapTexture, 1, LayerBlendType.Normal));
                this.hideLayerFromUser.Add(false);
                this.layersChannelDesc.Add(new MTLayerInputChannelDesc());
			}
            else
            {
                this.additionalFields["Soft Blending*"] = this.blendingBias;
                this.additionalFields["Shape Inversion*"] = this.shapeInversion;
                this.additionalFields["Shape Intensity*"] = this.shapeIntensity;
                //we generate normal / height layers with the mipmapping algorythm
                double normalMapOpacity = 1;
                // Adds one shape layer per level, each passed weight 1 divided by the count. Layer
                // opacity drops by 0.9 per level, so three levels give 1, 0.9 and 0.81.
                for (int a = 0; a < blurTextureCount; a++)
                {
                    MTTexture nextTexture;
                    //generateing the diff/height --> norm
                    ImageProcessing.GenerateNormalAndHeightFromDiffOrHeightBase(textureToUse, out nextTexture, a, blurTextureCount, 1 / (double)blurTextureCount);
                    //first layer with normal height etc. This is pure normal input so blending mode will be Normal.
                    this.layers.Add(new MTMapLayer("Shape Layer " + a + "*", nextTexture, normalMapOpacity, LayerBlendType.Normal));
                    // Shape layers are hidden only when the source type is Custom.
                    this.hideLayerFromUser.Add(generatingFrom == MapType.Custom);
                    this.layersChannelDesc.Add(new MTLayerInputChannelDesc());
					normalMapOpacity = normalMapOpacity * 0.9;
                }
            }
			MindTexWindow.main.workPanelGUI.progressIndicator.StopProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("");

            // Receives the original argument, which may be null when the blank normal was used for
            // the layers.
            GenerateCompositeTexture(texture);
        }

        /// <summary>
        /// Alpha weight and its initial value are set to 0 so the layer affects only the normal
        /// RGB. The height slot reads the same postLayers list, so it gets a hidden entry to keep
        /// its own hide list aligned. linkedHeightMap must already be set.
        /// </summary>
        public override void AddPostBlendLayer(string layerName, MTTexture texture, double initialVal = 1, LayerBlendType blendType = LayerBlendType.Normal)
        {
            MindTexWindow.main.workPanelGUI.progressIndicator.StartProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("Loading...");
            MindTexWindow.main.Render();
            postLayers.Add(new MTMapLayer(layerName, texture, initialVal, blendType));
            postLayers[postLayers.Count - 1].useAlphaMasking.value = true;
            hidePostLayerFromUser.Add(false);
			postLayersChannelDesc.Add(new MTLayerInputChannelDesc());

			//normal height spec gloss ao masks arent normal (i dont know about ao)
			postLayers[postLayers.Count - 1].blendValA.value = 0;
            postLayers[postLayers.Count - 1].blendValA.initialValue = 0;

            linkedHeightMap.hidePostLayerFromUser.Add(true);
            MindTexWindow.main.workPanelGUI.progressIndicator.StopProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("");
        }

        /// <summary>
        /// The base call removes the layer from the lists both slots share; only the height slot's
        /// separate hide list is left to trim.
        /// </summary>
        public override int DeletePostBlendLayer(MTMapLayer layerToRemove)
        {
            int indexRemoved = base.DeletePostBlendLayer(layerToRemove);
            linkedHeightMap.hidePostLayerFromUser.RemoveAt(indexRemoved);
            return indexRemoved;
        }
        public override void GenerateCompositeTexture(MTTexture baseTexture)
        {
            MindTexWindow.main.workPanelGUI.progressIndicator.StartProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("Updating...");
            MindTexWindow.main.Render();
            // The handle is freed, but the old object is kept in previousComposite so dependents
            // can find it by reference.
            if (this.compositeTexture != null) { GL.DeleteTexture(this.compositeTexture.glHandle); }
            MTTexture previousComposite = this.compositeTexture;

            // Intensity above 1 moves into the linear values and the weight stops at 1. For 1.5
            // the weight is 1 and linAddition is 1.5; for 0.6 the weight is 0.6 and linAddition is
            // 1. The alpha linear value is linAddition times the height multiplier, for example
            // 1.5 × 2 = 3.
            double linAddition = 1 + Math.Max(shapeIntensity.value - 1, 0);
            double shapeIntensityClamped = Math.Min(shapeIntensity.value, 1);
            int width = MTProject.active.textureDisplayWidth.value;
            int height = MTProject.active.textureDisplayHeight.value;

            //normal map cannot be inverted so we put TextureChannelFlags.RGB for the first three post layer channels
			ImageProcessing.CreateCompositeTexture(new System.Drawing.Size(width, height), MTProject.active.autoTile.value, true,
				new Vector4d(0.5f, 0.5f, 1, 1), new Vector4d(shapeIntensityClamped), 2 - blendingBias.value,
				TextureChannelFlags.All, TextureChannelFlags.All, TextureChannelFlags.All, TextureChannelFlags.All,     //layer chanels
				TextureChannelFlags.RGB, TextureChannelFlags.RGB, TextureChannelFlags.RGB, TextureChannelFlags.A,		//post layers chanels
				baseTexture, this.layers, this.layersChannelDesc, this.postLayers, this.postLayersChannelDesc,
				new Vector4d(1), new Vector4d(linAddition, linAddition, 1, linAddition * heightIntensity.value),			//linear values
				0, 0, new Vector4d(0), shapeInversion.value, 0, new Vector4d(0), new Vector4d(0), out compositeTexture);

            // The height slot shows this same composite and needs no rebuild of its own.
            if (linkedHeightMap != null) { linkedHeightMap.compositeTexture = compositeTexture; }
            for (int a = 0; a < dependents.Count; a++)
            {
                // Layers that pointed at the old composite must be redirected before each
                // dependent is rebuilt, or the rebuild would read the freed texture.
                foreach (MTMapLayer layer in dependents[a].layers) { if (layer.texture == previousComposite) { layer.texture = compositeTexture; } }
                dependents[a].GenerateCompositeTexture(baseTexture);
            }
            MindTexWindow.main.workPanelGUI.progressIndicator.StopProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("");
        }
    }
    /// <summary>
    /// Height view of a linked normal slot: it shares the normal's layer and post-layer lists and
    /// shows the normal composite's alpha as grey.
    /// </summary>
    public class MTHeightMapSlot : MTMapSlot
    {
        private MTNormalMapSlot linkedNormalMap;
        /// <summary>
        /// Sets the normal slot's back link, so the normal slot must exist first. ignoreBind stops
        /// this slot binding or freeing the shared textures.
        /// </summary>
        public MTHeightMapSlot(MTNormalMapSlot linkedNormalMap, MapType generatingFrom)
        {
            this.linkedNormalMap = linkedNormalMap;
            linkedNormalMap.linkedHeightMap = this;
            this.affectedTextureChannels = TextureChannelFlags.All;
            this.postAffectedTextureChannels = TextureChannelFlags.A;
            displayChannelR = TextureChannel.A; displayChannelG = TextureChannel.A; displayChannelB = TextureChannel.A; displayChannelA = TextureChannel.Blank;
            mapSlotName = "Height";
            mapType = MapType.Height;
            ignoreBind = true;
            //same values as Normal Map
            this.additionalFields["Soft Blending*"] = linkedNormalMap.blendingBias;
            this.additionalFields["Shape Inversion*"] = linkedNormalMap.shapeInversion;
            this.additionalFields["Shape Intensity*"] = linkedNormalMap.shapeIntensity;
            this.additionalFields["Height Multiplier"] = linkedNormalMap.heightIntensity;
            //silly but heretics, just get the footnote from the normal
            footNote = "* Linked to Normal Map";
            //Now just get everything from normal
            layers = linkedNormalMap.layers;
            layersChannelDesc = linkedNormalMap.layersChannelDesc;
            for (int a = 0; a < linkedNormalMap.hideLayerFromUser.Count; a++)
            {
                this.hideLayerFromUser.Add(linkedNormalMap.hideLayerFromUser[a]);
            }
            postLayersChannelDesc = linkedNormalMap.postLayersChannelDesc;
            postLayers = linkedNormalMap.postLayers;
            for (int a = 0; a < linkedNormalMap.hidePostLayerFromUser.Count; a++)
            {
                this.hidePostLayerFromUser.Add(linkedNormalMap.hidePostLayerFromUser[a]);
            }
            // Valid only until the normal slot regenerates; from then on the normal slot assigns
            // this field itself.
            compositeTexture = linkedNormalMap.compositeTexture;
        }
        /// <summary>
        /// Appends to the post-layer list shared with the normal slot and marks the layer visible
        /// here. The normal slot's hide list gets a hidden entry at the same index.
        /// </summary>
        public override void AddPostBlendLayer(string layerName, MTTexture texture, double initialVal = 1, LayerBlendType blendType = LayerBlendType.Normal)
        {
            MindTexWindow.main.workPanelGUI.progressIndicator.StartProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("Loading...");
            MindTexWindow.main.Render();
            postLayers.Add(new MTMapLayer(layerName, texture, initialVal, blendType));
            postLayers[postLayers.Count - 1].useAlphaMasking.value = true;
            hidePostLayerFromUser.Add(false);
			// The layer goes into the list shared with the normal map. It reads no source channel
			// for R, G and B and has zero weight there, so it only changes height in alpha, which
			// it reads from the image's red channel. The normal slot hides it.
			postLayersChannelDesc.Add(new MTLayerInputChannelDesc(TextureChannel.Blank, TextureChannel.Blank, TextureChannel.Blank, TextureChannel.R));
			//normal height spec gloss ao masks arent normal (i dont know about ao)
			postLayers[postLayers.Count - 1].blendValR.value = postLayers[postLayers.Count - 1].blendValR.initialValue = 0;
            postLayers[postLayers.Count - 1].blendValG.value = postLayers[postLayers.Count - 1].blendValG.initialValue = 0;
            postLayers[postLayers.Count - 1].blendValB.value = postLayers[postLayers.Count - 1].blendValB.initialValue = 0;
            linkedNormalMap.hidePostLayerFromUser.Add(true);
            MindTexWindow.main.workPanelGUI.progressIndicator.StopProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("");
        }
        public override int DeletePostBlendLayer(MTMapLayer layerToRemove)
        {
            int indexRemoved = base.DeletePostBlendLayer(layerToRemove);
            linkedNormalMap.hidePostLayerFromUser.RemoveAt(indexRemoved);
            return indexRemoved;
        }
        /// <summary>
        /// The normal slot rebuilds and then assigns its new composite to this slot.
        /// </summary>
        public override void GenerateCompositeTexture(MTTexture baseTexture)
        {
            linkedNormalMap.GenerateCompositeTexture(baseTexture);
        }
    }
    /// <summary>
    /// Specular map slot with separate brightness, contrast, inversion, wear and
    /// saturation-highlight values for RGB and for alpha. Its composite is also handed to a linked
    /// gloss slot.
    /// </summary>
    public class MTSpecularMapSlot : MTMapSlot
    {
        public MTGlossMapSlot linkedGlossMap;
        public DoubleValue brightnessRGB = new DoubleValue(0.5, false, 0, 6);
        public DoubleValue contrastRGB = new DoubleValue(1.3, false, 0, 6);
        public DoubleValue adjustHue = new DoubleValue(0, false, -0.5, 0.5);
        public DoubleValue saturation = new DoubleValue(-0.3, false, -0.5, 0.5);
        public DoubleValue colorInversionRGB = new DoubleValue(0, true, 0, 1);
		public DoubleValue wearRGB = new DoubleValue(0, false, 0, 1);
		public DoubleValue saturationHighlightRGB = new DoubleValue(0, false, -1, 1);

        public DoubleValue brightnessA = new DoubleValue(1, false, 0, 6);
        public DoubleValue contrastA = new DoubleValue(2, false, 0, 6);
        public DoubleValue colorInversionA = new DoubleValue(0, true, 0, 1);
		public DoubleValue wearA = new DoubleValue(0, false, 0, 1);
		public DoubleValue saturationHighlightA = new DoubleValue(0, false, -1, 1);

		/// <summary>
		/// Only the RGB-side values are registered as additional fields here. The single hidden
		/// "Image" layer reads R, G and B and no source alpha.
		/// </summary>
		public MTSpecularMapSlot(MTDiffuseMapSlot diffuse, MTTexture baseTex)
        {
            this.affectedTextureChannels = TextureChannelFlags.RGB;
            this.postAffectedTextureChannels = TextureChannelFlags.RGB;
            displayChannelR = TextureChannel.R; displayChannelG = TextureChannel.G; displayChannelB = TextureChannel.B; displayChannelA = TextureChannel.Blank;
            mapSlotName = "Specular";
            mapType = MapType.Specular;
            glTextureUnit = TextureUnit.Texture2;

            this.additionalFields["Adjust Hue"] = this.adjustHue;
            this.additionalFields["Saturation"] = this.saturation;
            this.additionalFields["Invert Colors"] = this.colorInversionRGB;
			this.additionalFields["Saturation Map"] = this.saturationHighlightRGB;
			this.additionalFields["Brightness"] = this.brightnessRGB;
            this.additionalFields["Contrast"] = this.contrastRGB;
			
			MTTexture textureToUse = baseTex;
            //if there is no texture make blank specular. that is the base texture.
            if (textureToUse == null) { textureToUse = new MTTexture(Properties.Resources.blankSpec); }
            //the layer should not be the same as the texture as in the diffuse map because the content and layout work a bit differently in 
            //diffuse and normal maps
            layers.Add(new MTMapLayer("Image", textureToUse, 1, LayerBlendType.Normal));
            this.hideLayerFromUser.Add(true);
            this.layersChannelDesc.Add(new MTLayerInputChannelDesc(TextureChannel.R, TextureChannel.G, TextureChannel.B, TextureChannel.Blank));

            // Receives baseTex as given, which may be null when the blank specular was used for
            // the layer.
            GenerateCompositeTexture(baseTex);
        }
        /// <summary>
        /// Alpha weight and its initial value are set to 0 so the layer changes only RGB.
        /// linkedGlossMap gets a hidden entry to keep its hide list aligned and must be set before
        /// this is called.
        /// </summary>
        public override void AddPostBlendLayer(string layerName, MTTexture texture, double initialVal = 1, LayerBlendType blendType = LayerBlendType.Normal)
        {
            MindTexWindow.main.workPanelGUI.progressIndicator.StartProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("Loading...");
            MindTexWindow.main.Render();
			postLayers.Add(new MTMapLayer(layerName, texture, initialVal, blendType));
            postLayers[postLayers.Count - 1].useAlphaMasking.value = true;
            hidePostLayerFromUser.Add(false);
			postLayersChannelDesc.Add(new MTLayerInputChannelDesc());

			//normal height spec gloss ao masks arent normal (i dont know about ao)
			postLayers[postLayers.Count - 1].blendValA.value = 0;
            postLayers[postLayers.Count - 1].blendValA.initialValue = 0;

            linkedGlossMap.hidePostLayerFromUser.Add(true);
            MindTexWindow.main.workPanelGUI.progressIndicator.StopProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("");
        }
        /// <summary>
        /// Trims the gloss slot's hide list at the index the base removed.
        /// </summary>
        public override int DeletePostBlendLayer(MTMapLayer layerToRemove)
        {
            int indexRemoved = base.DeletePostBlendLayer(layerToRemove);
            linkedGlossMap.hidePostLayerFromUser.RemoveAt(indexRemoved);
            return indexRemoved;
        }

        public override void GenerateCompositeTexture(MTTexture baseTexture)
        {
            MindTexWindow.main.workPanelGUI.progressIndicator.StartProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("Updating...");
            MindTexWindow.main.Render();
            // Unlike the diffuse slot, the old handle is freed without checking whether another
            // slot's layer holds it.
            if (this.compositeTexture != null) { GL.DeleteTexture(this.compositeTexture.glHandle); }
            int width = MTProject.active.textureDisplayWidth.value;
            int height = MTProject.active.textureDisplayHeight.value;
			// Each vector uses the RGB value for the first three components and the A value for
			// the fourth. The inversion values are passed both as the default colour and again
			// later, and the weight is all ones.
			ImageProcessing.CreateCompositeTexture(new System.Drawing.Size(width, height), MTProject.active.autoTile.value, false,
				new Vector4d(colorInversionRGB.value, colorInversionRGB.value, colorInversionRGB.value, colorInversionA.value), new Vector4d(1),
				DontUseBlendingBias,
				TextureChannelFlags.RGB, TextureChannelFlags.RGB, TextureChannelFlags.RGB, TextureChannelFlags.A,              //layer chanels
				TextureChannelFlags.RGB, TextureChannelFlags.RGB, TextureChannelFlags.RGB, TextureChannelFlags.A,				//post layers chanels
				baseTexture, this.layers, this.layersChannelDesc, this.postLayers, this.postLayersChannelDesc,
				new Vector4d(brightnessRGB.value, brightnessRGB.value, brightnessRGB.value, brightnessA.value),
				new Vector4d(contrastRGB.value, contrastRGB.value, contrastRGB.value, contrastA.value),
				adjustHue.value, saturation.value, new Vector4d(colorInversionRGB.value, colorInversionRGB.value, colorInversionRGB.value, colorInversionA.value),
				0, 0, new Vector4d(wearRGB.value, wearRGB.value, wearRGB.value, wearA.value),
				new Vector4d(saturationHighlightRGB.value, saturationHighlightRGB.value, saturationHighlightRGB.value, saturationHighlightA.value), out compositeTexture);
			// The gloss slot shows this same composite, so it is updated only when it has been
			// linked.
			if (linkedGlossMap != null) { linkedGlossMap.compositeTexture = compositeTexture; }
			MindTexWindow.main.workPanelGUI.progressIndicator.StopProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("");
        }
    }
}
