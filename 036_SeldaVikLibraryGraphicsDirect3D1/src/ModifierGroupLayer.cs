/*
 * Combines several spreads of modifier delegates into one delegate. Group stores the params array
 * and returns Apply, which applies each spread in array order to the same context.
 */
using System;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class ModifierGroupLayer
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Replaced on every Group call, so delegates returned earlier run the most recent array.
        /// </summary>
        private Spread<GeometryModifierDelegate>[] parentLayers;

        public ModifierGroupLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));
            this.graphicsDevice = graphicsDevice;
        }

        [MetadataAttribute("flt.library.graphics.direct3d11.modifiers.group", "ModifierGroup", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help="")]
        [OperatorAttribute(false)]
        public GeometryModifierDelegate Group(params Spread<GeometryModifierDelegate>[] parentLayers)
        {
            this.parentLayers = parentLayers;

            return this.Apply;
        }
        void Apply(GeometryModifierContext layerContext)
        {
            // Spreads run in array order, and each one sees the store as left by the previous
            // spread. An empty array makes Apply do nothing.
            for (int i = 0; i < parentLayers.Length; i++)
            {
                parentLayers[i].ApplyAll(layerContext);
            }
        }

    }
}
