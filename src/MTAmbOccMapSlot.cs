/*
 * Shows the blue channel of a reflect slot's composite texture as a separate ambient-occlusion
 * map. It shares that slot's layer lists, blue-channel settings and composite texture by
 * reference, keeps its own hide flags, and leaves all compositing to the reflect slot. Post-layer
 * edits also update the reflect and glow slots' hide flags, so every list stays aligned with the
 * shared post-layer list.
 */
using System.Xml.Serialization;

namespace MindTexPro
{
    public class MTAmbOccMapSlot : MTMapSlot
    {
        private MTReflectMapSlot linkedReflectMap;

        /// <summary>
        /// The reflect slot must already exist. The glow slot must also be linked to it before
        /// AddPostBlendLayer or DeletePostBlendLayer runs here, because both reach it without a
        /// null check.
        /// </summary>
        public MTAmbOccMapSlot(MTTexture baseTex, MTReflectMapSlot linkedReflectMap) {
            this.linkedReflectMap = linkedReflectMap;
            linkedReflectMap.linkedAmbOccMap = this;
            affectedTextureChannels = TextureChannelFlags.B; postAffectedTextureChannels = TextureChannelFlags.B;
            displayChannelR = TextureChannel.B; displayChannelG = TextureChannel.B; displayChannelB = TextureChannel.B; displayChannelA = TextureChannel.Blank;
            mapSlotName = "Amb. Occ."; mapType = MapType.AmbientOcclusion; ignoreBind = true;
            //Add fields
            additionalFields["Invert Colors"] = linkedReflectMap.colorInversionB;
            additionalFields["Brightness"] = linkedReflectMap.brightnessB;
            additionalFields["Contrast"] = linkedReflectMap.contrastB;
            //Add Layers
            layers = linkedReflectMap.layers;
            layersChannelDesc = linkedReflectMap.layersChannelDesc;
            // These flags are set here rather than copied from the reflect slot, one for each of
            // its three layers (Image, Shape*, Edges*). They hide Image and show the two
            // normal-derived layers.
            hideLayerFromUser.Add(true); hideLayerFromUser.Add(false); hideLayerFromUser.Add(false);
            // Count-2 and Count-1 are Shape* and Edges*. Their blue blend is set to 1 and 0.85 on
            // the shared layer objects, while the reflect slot created them at 0.
            layers[layers.Count - 2].blendValB.value = layers[layers.Count-2].blendValB.initialValue = 1;
            layers[layers.Count - 1].blendValB.value = layers[layers.Count - 1].blendValB.initialValue = 0.85;
            footNote = "* Dependent on Normal/Height Map";
            postLayers = linkedReflectMap.postLayers;
            postLayersChannelDesc = linkedReflectMap.postLayersChannelDesc;
            for (int i = 0; i < linkedReflectMap.hidePostLayerFromUser.Count; i++) {
                hidePostLayerFromUser.Add(linkedReflectMap.hidePostLayerFromUser[i]);
            }
            compositeTexture = linkedReflectMap.compositeTexture;
            // Linking at the top matters here. The reflect slot regenerates, deletes the GL
            // texture whose reference was copied just above, and then writes the new texture into
            // linkedAmbOccMap.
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
            // Zeroing R, G and A leaves only the blue blend at initialVal, so the new layer
            // touches only this channel.
            postLayers[postLayers.Count - 1].blendValR.value = postLayers[postLayers.Count - 1].blendValR.initialValue = 0.0;
            postLayers[postLayers.Count - 1].blendValG.value = postLayers[postLayers.Count - 1].blendValG.initialValue = 0.0;
            postLayers[postLayers.Count - 1].blendValA.value = postLayers[postLayers.Count - 1].blendValA.initialValue = 0.0;
            // The new layer is hidden in both sibling slots, which keeps their hide lists as long
            // as the shared post-layer list.
            linkedReflectMap.hidePostLayerFromUser.Add(true);
            linkedReflectMap.linkedGlowMap.hidePostLayerFromUser.Add(true);
            MindTexWindow.main.workPanelGUI.progressIndicator.StopProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("");
        }

        public override int DeletePostBlendLayer(MTMapLayer layerToRemove) {
            int index = base.DeletePostBlendLayer(layerToRemove);
            // The index from the base class is reused on the siblings, which only works while all
            // three lists stay aligned.
            linkedReflectMap.hidePostLayerFromUser.RemoveAt(index);
            linkedReflectMap.linkedGlowMap.hidePostLayerFromUser.RemoveAt(index);
            return index;
        }

        public override void GenerateCompositeTexture(MTTexture baseTexture) {
            linkedReflectMap.GenerateCompositeTexture(baseTexture);
        }
    }
}
