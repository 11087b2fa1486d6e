/*
 * Groups several spreads of modifier delegates into one delegate. Group stores the spreads and
 * returns Apply, which runs them in array order. Each spread's ApplyAll receives the same context,
 * so their effects on that context happen in that order.
 */
using System;
using SharpDX;
using SeldaVik.Core.IO;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Mathematics;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class ModifierGroupLayer
    {

        private readonly Direct3D11GraphicsDevice graphicsDevice;

        public ModifierGroupLayer(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Replaced on each Group call, and the returned delegate reads whatever array is current
        /// when it runs.
        /// </summary>
        Spread<GeometryModifierDelegate>[] parentLayers;

        [Metadata(
            "flt.library.graphics.direct3d11.modifiers.group",
            "ModifierGroup",
            "Direct3D11",
            SubCategory = "Geometry",
            Author = "daldetro",
            Help = ""
        )]
        [Operator(false)]
        public GeometryModifierDelegate Group(
            params Spread<GeometryModifierDelegate>[] parentLayers
        )
        {
            this.parentLayers = parentLayers;
            return Apply;
        }

        private void Apply(GeometryModifierContext layerContext)
        {
            // A params call with no arguments gives an empty array, and then Apply does nothing.
            for (var i = 0; i < parentLayers.Length; i++)
            {
                parentLayers[i].ApplyAll(layerContext);
            }
        }
    }
}
