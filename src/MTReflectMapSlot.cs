/*
 * Builds one RGBA composite texture that holds three grayscale maps: red for self-illumination,
 * green for reflectivity and blue for ambient occlusion. It also acts as the green map's slot. The
 * glow and ambient-occlusion slots link themselves through linkedGlowMap and linkedAmbOccMap and
 * share its layer lists, settings and composite texture. Its layers are an image plus two layers
 * read from the normal slot's composite. Regeneration deletes the old GL texture, rebuilds from
 * all three channels' settings and hands the new texture to whichever siblings are linked.
 */
using System.Drawing;
using System.Xml.Serialization;
using OpenTK.Graphics;

namespace MindTexPro
{
    public class MTReflectMapSlot : MTMapSlot
    {
        /// <summary>
        /// Set by the sibling constructors and null until then, which GenerateCompositeTexture
        /// allows but the post-layer overrides do not.
        /// </summary>
        public MTGlowMapSlot linkedGlowMap;
        public MTAmbOccMapSlot linkedAmbOccMap;

        //Display fields
        //R = Self Illum., G = Reflective, B = AO
        public DoubleValue brightnessR = new DoubleValue(1, false); public DoubleValue contrastR = new DoubleValue(10, false); public DoubleValue colorInversionR = new DoubleValue(0, true, 0, 1);
        /// <summary>
        /// One set of brightness, contrast, inversion and saturation values per packed channel. The
        /// sibling slots put the R and B objects in their own additionalFields.
        /// </summary>
        public DoubleValue saturationHighlightR = new DoubleValue(1, false, -1, 1); public DoubleValue brightnessG = new DoubleValue(1.8, false, 0, 6); public DoubleValue contrastG = new DoubleValue(1.3, false, 0, 6);
        public DoubleValue colorInversionG = new DoubleValue(0, true, 0, 1); public DoubleValue saturationHighlightG = new DoubleValue(0, false, -1, 1); public DoubleValue brightnessB = new DoubleValue(0.5, false, 0, 6);
        public DoubleValue contrastB = new DoubleValue(4, false, 0, 6); public DoubleValue colorInversionB = new DoubleValue(0, true, 0, 1); public DoubleValue saturationHighlightB = new DoubleValue(0, false, -1, 1);

        /// <summary>
        /// The constructor leaves both sibling links null, so this slot is built first and its own
        /// regeneration only fills its own compositeTexture.
        /// </summary>
        public MTReflectMapSlot(MTTexture baseTex, MTDiffuseMapSlot diffuse, MTNormalMapSlot normal, MapType generatingFrom) {
            affectedTextureChannels = TextureChannelFlags.G; postAffectedTextureChannels = TextureChannelFlags.G;
            displayChannelR = TextureChannel.G; displayChannelG = TextureChannel.G; displayChannelB = TextureChannel.G; displayChannelA = TextureChannel.Blank;
            mapSlotName = "Reflect"; mapType = MapType.ReflectiveMask; glTextureUnit = TextureUnit.Texture3;

            //Add fields
            additionalFields["Invert Colors"] = colorInversionG;
            additionalFields["Saturation Map"] = saturationHighlightG;
            additionalFields["Brightness"] = brightnessG; additionalFields["Contrast"] = contrastG;
            //Add Layers
            //Image
            MTTexture textureToUse = baseTex;
            // A missing base texture, or generating from the diffuse map, puts a blank built-in
            // image in the Image layer instead of baseTex.
            if (textureToUse == null || generatingFrom == MapType.Diffuse) { textureToUse = new MTTexture(MindTexPro.Properties.Resources.blankDiff); }
            layers.Add(new MTMapLayer("Image", textureToUse, 1));
            // The Image layer is shown only when generating from the diffuse map.
            hideLayerFromUser.Add(generatingFrom != MapType.Diffuse); layersChannelDesc.Add(new MTLayerInputChannelDesc(TextureChannel.Blank, TextureChannel.Blank, TextureChannel.Blank, TextureChannel.Blank));
            //Shape
            layers.Add(new MTMapLayer("Shape*", normal.compositeTexture, 0));
            // Shape* reads the normal composite's alpha channel into every channel, and Edges*
            // below reads its blue channel.
            hideLayerFromUser.Add(true); layersChannelDesc.Add(new MTLayerInputChannelDesc(TextureChannel.A, TextureChannel.A, TextureChannel.A, TextureChannel.A));
            //Edges
            layers.Add(new MTMapLayer("Edges*", normal.compositeTexture, 0));
            hideLayerFromUser.Add(true); layersChannelDesc.Add(new MTLayerInputChannelDesc(TextureChannel.B, TextureChannel.B, TextureChannel.B, TextureChannel.B));

            //Add dependents
            normal.dependents.Add(this);
            
            GenerateCompositeTexture(baseTex);
        }

        public override void AddPostBlendLayer(string layerName, MTTexture texture, double initialVal = 1.0, LayerBlendType blendType = LayerBlendType.Normal) {
            MindTexWindow.main.workPanelGUI.progressIndicator.StartProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("Loading...");
            MindTexWindow.main.Render(true);
            postLayers.Add(new MTMapLayer(layerName, texture, initialVal, blendType));
            postLayers[postLayers.Count - 1].useAlphaMasking.value = true;
            hidePostLayerFromUser.Add(false);
            postLayersChannelDesc.Add(new MTLayerInputChannelDesc(TextureChannel.Blank, TextureChannel.Blank, TextureChannel.Blank, TextureChannel.Blank));
            // Only the green blend keeps initialVal; R, B and A are zeroed. Both siblings get a
            // hidden flag, so the layer appears only in this slot.
            postLayers[postLayers.Count - 1].blendValR.value = postLayers[postLayers.Count - 1].blendValR.initialValue = 0.0;
            postLayers[postLayers.Count - 1].blendValB.value = postLayers[postLayers.Count - 1].blendValB.initialValue = 0.0;
            postLayers[postLayers.Count - 1].blendValA.value = postLayers[postLayers.Count - 1].blendValA.initialValue = 0.0;
            linkedGlowMap.hidePostLayerFromUser.Add(true);
            linkedAmbOccMap.hidePostLayerFromUser.Add(true);
            MindTexWindow.main.workPanelGUI.progressIndicator.StopProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("");
        }

        public override int DeletePostBlendLayer(MTMapLayer layerToRemove) {
            int index = base.DeletePostBlendLayer(layerToRemove);
            // The base's index into the shared post-layer list is removed from both siblings' hide
            // lists to keep them aligned.
            linkedGlowMap.hidePostLayerFromUser.RemoveAt(index);
            linkedAmbOccMap.hidePostLayerFromUser.RemoveAt(index);
            return index;
        }

        public override void GenerateCompositeTexture(MTTexture baseTexture) {
            MindTexWindow.main.workPanelGUI.progressIndicator.StartProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("Updating...");
            MindTexWindow.main.Render(true);
            // The old handle is freed first. The siblings point at the same MTTexture, which is
            // why they are reassigned below.
            if (compositeTexture != null) { GL.DeleteTexture(compositeTexture.glHandle); }
            // Output size comes from the active project's display settings, not from baseTexture.
            int width = MTProject.active.textureDisplayWidth.value;
            int height = MTProject.active.textureDisplayHeight.value;
            // Brightness, contrast, inversion and saturation are passed as vectors with one
            // component per channel, so one call composites all three maps. Alpha gets a fixed
            // brightness and contrast of 1.
            ImageProcessing.CreateCompositeTexture(new Size(width, height), MTProject.active.autoTile.value, false, new OpenTK.Vector4d(colorInversionR.value, colorInversionG.value, colorInversionB.value, 0), new OpenTK.Vector4d(1), DontUseBlendingBias,
                TextureChannelFlags.R, TextureChannelFlags.G, TextureChannelFlags.B, TextureChannelFlags.A,
                TextureChannelFlags.R, TextureChannelFlags.G, TextureChannelFlags.B, TextureChannelFlags.A,
                baseTexture, layers, layersChannelDesc, postLayers, postLayersChannelDesc, new OpenTK.Vector4d(brightnessR.value, brightnessG.value, brightnessB.value, 1), new OpenTK.Vector4d(contrastR.value, contrastG.value, contrastB.value, 1), 0, 0,
                new OpenTK.Vector4d(colorInversionR.value, colorInversionG.value, colorInversionB.value, 0), 0, 0, new OpenTK.Vector4d(0), new OpenTK.Vector4d(saturationHighlightR.value, saturationHighlightG.value, saturationHighlightB.value, 0),
                out compositeTexture);
            // Without these two lines, the glow and ambient-occlusion slots would keep the handle
            // just deleted.
            if (linkedGlowMap != null) { linkedGlowMap.compositeTexture = compositeTexture; }
            if (linkedAmbOccMap != null) { linkedAmbOccMap.compositeTexture = compositeTexture; }
            MindTexWindow.main.workPanelGUI.progressIndicator.StopProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("");
        }
    }
}
