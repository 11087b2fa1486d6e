/*
 * Cuts geometry against a plane on the GPU. This stores the plane and a sign taken from Invert
 * into a settings struct, and returns Apply. Apply uploads that struct into a dynamic constant
 * buffer, binds it to compute slot 0, and runs the face modifier with the slice compute shader.
 * The struct is the only state passed from This to Apply, and Dispose releases the constant
 * buffer.
 */
using System;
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
    public class SlicePlaneModifier : IDisposable
    {
        /// <summary>
        /// The constant buffer is created from this struct type, and Apply writes the whole struct
        /// into it in one call.
        /// </summary>
        private struct settings
        {
            public Plane planeEquation; // plane equation
            public float SignMultiply;
            public int GenerationIncrementPositive;
            public int GenerationIncrementNegative;
        }

        private FaceModifierWithParents modifierInstance;
        private SlicePlaneShaders shaders;
        private DynamicConstantBuffer cbSettings;
        /// <summary>
        /// Filled by This and read by Apply by reference, so values persist between frames until
        /// the next This call.
        /// </summary>
        private settings setting;

        public SlicePlaneModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");

            shaders = SlicePlaneShaders.Create(graphicsDevice);
            cbSettings = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<settings>();

            modifierInstance = new FaceModifierWithParents(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.spiceplane", "SlicePlane", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            [Default(0f)] Plane plane,
            bool Invert,
            Spread<GeometryModifierDelegate> parentModifiers
            )
        {
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            setting.planeEquation = plane;
            // Invert false gives 1, and Invert true gives -1.
            setting.SignMultiply = Invert ? -1 : 1;

            return Apply;
        }

        private void Apply(GeometryModifierContext modifierContext)
        {
            // The write happens before the bind and the dispatch, so the shader sees the plane
            // from the latest This call.
            modifierContext.GraphicsContext.WriteConstantBuffer(cbSettings, ref setting);
            // Bound at slot 0 of the compute stage only; the shader used by the dispatch below
            // reads its settings from there.
            modifierContext.GraphicsContext.ResourceBindings.AttachConstantBuffer(cbSettings, 0, ResourceBindingStageFlags.ComputeShader);

            modifierInstance.Apply(modifierContext, shaders.CS());
        }


        public void Dispose()
        {
            // Only the constant buffer is released here.
            SeldaVik.Core.Utilities.SafeDispose(ref cbSettings);
        }
    }
}
