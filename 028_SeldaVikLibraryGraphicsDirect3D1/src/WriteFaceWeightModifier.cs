/*
 * Writes a face weight at a chosen index on the GPU. Three write-only sinks forward displace,
 * operator and point selector functions onto a host built from the BuildFaceWeight.fx host shader
 * path. This stores enabled and parents on the host and keeps the index on this class, then
 * returns this class's Apply. Apply calls the host's BuildFaceWeight with that index and then runs
 * the parents, or runs only the parents when disabled.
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
    public class WriteFaceWeightModifier
    {
        private FaceModifierHostWithParents modifierInstance;
        /// <summary>
        /// Kept here rather than on the host and passed explicitly to BuildFaceWeight on each
        /// Apply.
        /// </summary>
        private int index;

        [DataSink]
        public IDisplaceFunction DisplaceFunction
        {
            set { modifierInstance.DisplaceFunction = value; }
        }

        [DataSink]
        public IOperatorFunction OperatorFunction
        {
            set { modifierInstance.OperatorFunction = value; }
        }

        [DataSink]
        public IPointSelectorFunction PointSelectorFunction
        {
            set { modifierInstance.PointSelector = value; }
        }

        public WriteFaceWeightModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");

            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/BuildFaceWeight.fx");
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.buildfaceweight", "BuildFaceWeight", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            int index,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            this.index = index;
            // This class's Apply is returned instead of the host's, so the order of the weight
            // write and the parent modifiers is controlled here.
            return Apply;
        }

        public void Apply(GeometryModifierContext modifierContext)
        {
            // When disabled, the weight write is skipped but the parent modifiers still run, so
            // upstream geometry changes pass through.
            if (!modifierInstance.Enabled)
            {
                modifierInstance.parentModifiers.ApplyAll(modifierContext);
                return;
            }

            // The weight is written first, so the parent modifiers run on a context where it has
            // already been built.
            modifierInstance.Host.BuildFaceWeight(modifierContext, index);

            // The parents run on both paths; the enabled flag only decides whether the weight
            // write comes before them.
            modifierInstance.parentModifiers.ApplyAll(modifierContext);
        }
    }
}
