/*
 * Wraps a face modifier host built on the SubdivideEdges.fx host shader as a graph node with a
 * single predicate sink. This sets enabled, iteration count and parents on the host and returns
 * the host's Apply as the delegate. No state stays on this class, so each run uses the host's
 * latest values.
 */
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class SubdivideEdgesModifier
    {
        /// <summary>
        /// Holds every setting; this class keeps no copies.
        /// </summary>
        private FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public IPredicateFunction PredicateFunction
        {
            // The new predicate overwrites the previous one on the host immediately.
            set { modifierInstance.Predicate = value; }
        }

        public SubdivideEdgesModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");

            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/SubdivideEdges.fx");
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.subdivideedges", "SubdivideEdges", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            [Default(1)] int iterationCount,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // The value goes unchecked into ItrationCount, so any int the graph supplies,
            // including zero or a negative number, is what the host receives.
            modifierInstance.ItrationCount = iterationCount;
            return modifierInstance.Apply;
        }
    }
}
