/*
 * Shows the red channel of a reflect slot's composite texture as a separate self-illumination map.
 * It shares the reflect slot's layers, post layers, red-channel settings and composite texture by
 * reference, copies its hide flags, and hands compositing to the reflect slot. Post-layer
 * additions and deletions here also update the reflect and ambient-occlusion slots' hide flags.
 */
using System.Xml.Serialization;
using OpenTK.Graphics.OpenGL;

namespace MindTexPro
{
    public class MTGlowMapSlot : MTMapSlot
    {
        private MTReflectMapSlot linkedReflectMap;

        /// <summary>
        /// Registers as linkedReflectMap.linkedGlowMap before anything else, so the regeneration at
        /// the end writes the new texture into this slot.
        /// </summary>
        public MTGlowMapSlot(MTTexture baseTex, MTReflectMapSlot linkedReflectMap) {
            this.linkedReflectMap = linkedReflectMap;
            linkedReflectMap.linkedGlowMap = this;
            affectedTextureChannels = TextureChannelFlags.R; postAffectedTextureChannels = TextureChannelFlags.R;
            displayChannelR = TextureChannel.R; displayChannelG = TextureChannel.R; displayChannelB = TextureChannel.R; displayChannelA = TextureChannel.Blank;
            mapSlotName = "Self Illum."; mapType = MapType.Glow; ignoreBind = true;
            //Add fields
            additionalFields["Saturation Map"] = linkedReflectMap.saturationHighlightR;
            // These are the reflect slot's red-channel objects, so edits here change the reflect
            // composite directly.
            additionalFields["Brightness"] = linkedReflectMap.brightnessR;
            additionalFields["Contrast"] = linkedReflectMap.contrastR;
            //Add Layers
            layers = linkedReflectMap.layers;
            layersChannelDesc = linkedReflectMap.layersChannelDesc;
            // The flags are copied, not shared: a later change to the reflect slot's layer hide
            // flags does not reach this list.
            for (int i = 0; i < linkedReflectMap.hideLayerFromUser.Count; i++) {
                hideLayerFromUser.Add(linkedReflectMap.hideLayerFromUser[i]);
            }
            postLayers = linkedReflectMap.postLayers;
            postLayersChannelDesc = linkedReflectMap.postLayersChannelDesc;
            for (int i = 0; i < linkedReflectMap.hidePostLayerFromUser.Count; i++) {
                hidePostLayerFromUser.Add(linkedReflectMap.hidePostLayerFromUser[i]);
            }
            compositeTexture = linkedReflectMap.compositeTexture;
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
            // Only red keeps initialVal. G, B and A are zeroed so the layer affects the
            // self-illumination channel alone.
            postLayers[postLayers.Count - 1].blendValG.value = postLayers[postLayers.Count - 1].blendValG.initialValue = 0.0;
            postLayers[postLayers.Count - 1].blendValB.value = postLayers[postLayers.Count - 1].blendValB.initialValue = 0.0;
            postLayers[postLayers.Count - 1].blendValA.value = postLayers[postLayers.Count - 1].blendValA.initialValue = 0.0;
            // Needs the ambient-occlusion slot to be linked already. The layer is hidden in both
            // siblings to keep every hide list aligned with postLayers.
            linkedReflectMap.hidePostLayerFromUser.Add(true);
            linkedReflectMap.linkedAmbOccMap.hidePostLayerFromUser.Add(true);
            MindTexWindow.main.workPanelGUI.progressIndicator.StopProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("");
        }

        public override int DeletePostBlendLayer(MTMapLayer layerToRemove) {
            int index = base.DeletePostBlendLayer(layerToRemove);
            linkedReflectMap.hidePostLayerFromUser.RemoveAt(index);
            // Removes the siblings' flags at the index the base class found in the shared list.
            linkedReflectMap.linkedAmbOccMap.hidePostLayerFromUser.RemoveAt(index);
            return index;
        }

        public override void GenerateCompositeTexture(MTTexture baseTexture) {
            linkedReflectMap.GenerateCompositeTexture(baseTexture);
        }
    }
}
