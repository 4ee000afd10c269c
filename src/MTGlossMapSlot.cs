/*
 * Shows the alpha channel of a specular slot's composite as a separate gloss map. It shares the
 * specular slot's layers, post layers, alpha-channel settings and composite texture by reference,
 * copies its hide flags, and passes compositing to the specular slot. Post layers added or deleted
 * here are mirrored into the specular slot's hide flags.
 */
using System.Xml.Serialization;
using OpenTK.Graphics.OpenGL;

namespace MindTexPro
{
    public class MTGlossMapSlot : MTMapSlot
    {
        MTSpecularMapSlot linkedSpecularMap;

        /// <summary>
        /// Sets linkedSpecularMap.linkedGlossMap. Unlike the reflect siblings, this constructor
        /// does not regenerate, so compositeTexture is whatever the specular slot holds at this
        /// point.
        /// </summary>
        public MTGlossMapSlot(MTSpecularMapSlot linkedSpecularMap) {
            this.linkedSpecularMap = linkedSpecularMap;
            linkedSpecularMap.linkedGlossMap = this;
            affectedTextureChannels = TextureChannelFlags.A; postAffectedTextureChannels = TextureChannelFlags.A;
            displayChannelR = TextureChannel.A; displayChannelG = TextureChannel.A; displayChannelB = TextureChannel.A; displayChannelA = TextureChannel.Blank;
            mapSlotName = "Gloss"; mapType = MapType.Gloss; ignoreBind = true;
            //Add fields
            additionalFields["Invert Colors"] = linkedSpecularMap.colorInversionA;
            additionalFields["Saturation Map"] = linkedSpecularMap.saturationHighlightA;
            additionalFields["Brightness"] = linkedSpecularMap.brightnessA;
            additionalFields["Contrast"] = linkedSpecularMap.contrastA;
            //Add Layers
            layers = linkedSpecularMap.layers;
            layersChannelDesc = linkedSpecularMap.layersChannelDesc;
            // Hide flags are copied into this slot's own list. Hiding a layer here does not hide
            // it in the specular slot, while the layers themselves are shared.
            for (int i = 0; i < linkedSpecularMap.hideLayerFromUser.Count; i++) {
                hideLayerFromUser.Add(linkedSpecularMap.hideLayerFromUser[i]);
            }
            postLayers = linkedSpecularMap.postLayers;
            postLayersChannelDesc = linkedSpecularMap.postLayersChannelDesc;
            for (int i = 0; i < linkedSpecularMap.hidePostLayerFromUser.Count; i++) {
                hidePostLayerFromUser.Add(linkedSpecularMap.hidePostLayerFromUser[i]);
            }
            compositeTexture = linkedSpecularMap.compositeTexture;
        }

        public override void AddPostBlendLayer(string layerName, MTTexture texture, double initialVal = 1.0, LayerBlendType blendType = LayerBlendType.Normal) {
            MindTexWindow.main.workPanelGUI.progressIndicator.StartProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("Loading...");
            MindTexWindow.main.Render(true);
            postLayers.Add(new MTMapLayer(layerName, texture, initialVal, blendType));
            postLayers[postLayers.Count - 1].useAlphaMasking.value = true;
            hidePostLayerFromUser.Add(false);
            postLayersChannelDesc.Add(new MTLayerInputChannelDesc(TextureChannel.Blank, TextureChannel.Blank, TextureChannel.Blank, TextureChannel.Blank));
            // With R, G and B zeroed, only the alpha blend keeps initialVal; for example,
            // initialVal 1 gives blend (0, 0, 0, 1).
            postLayers[postLayers.Count - 1].blendValR.value = postLayers[postLayers.Count - 1].blendValR.initialValue = 0.0;
            postLayers[postLayers.Count - 1].blendValG.value = postLayers[postLayers.Count - 1].blendValG.initialValue = 0.0;
            postLayers[postLayers.Count - 1].blendValB.value = postLayers[postLayers.Count - 1].blendValB.initialValue = 0.0;
            // Hiding the layer in the specular slot keeps that slot's hide list the same length as
            // the shared post-layer list.
            linkedSpecularMap.hidePostLayerFromUser.Add(true);
            MindTexWindow.main.workPanelGUI.progressIndicator.StopProcessing();
            MindTexWindow.main.workPanelGUI.statusLabel.SetString("");
        }

        public override int DeletePostBlendLayer(MTMapLayer layerToRemove) {
            int index = base.DeletePostBlendLayer(layerToRemove);
            // The base returns the index in the shared list, and the specular slot's flag at the
            // same position is removed so both stay aligned.
            linkedSpecularMap.hidePostLayerFromUser.RemoveAt(index);
            return index;
        }

        public override void GenerateCompositeTexture(MTTexture baseTexture) {
            linkedSpecularMap.GenerateCompositeTexture(baseTexture);
        }
    }
}
