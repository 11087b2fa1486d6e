/*
 * Splits geometry by a plane on the GPU. This stores the plane, a sign from Invert and two
 * generation increments into a settings struct, and records ResetGeneration in a separate flag.
 * Apply uploads the struct into a dynamic constant buffer, binds it at compute slot 0, and runs
 * the face modifier with a compute shader variant chosen by that flag. Dispose releases the
 * constant buffer.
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
    public class SplitPlaneModifier : IDisposable
    {
        private struct settings
        {
            /// <summary>
            /// The plane is copied as given, with no normalization.
            /// </summary>
            public Plane planeEquation; // plane equation
            public float SignMultiply;
            public int GenerationIncrementPositive;
            public int GenerationIncrementNegative;
        }

        private FaceModifierWithParents modifierInstance;
        private SplitPlaneShaders shaders;
        private DynamicConstantBuffer cbSettings;
        private settings setting;
        /// <summary>
        /// Kept outside the struct because it selects the shader variant through CS rather than
        /// being uploaded to the GPU.
        /// </summary>
        private bool resetGeneration;

        public SplitPlaneModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");

            shaders = SplitPlaneShaders.Create(graphicsDevice);
            cbSettings = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<settings>();

            modifierInstance = new FaceModifierWithParents(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.splitplane", "SplitPlane", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            [Default(0f)] Plane plane,
            bool Invert,
            bool ResetGeneration,
            int GenerationPass,
            [Default(1)] int GenerationFail,
            Spread<GeometryModifierDelegate> parentModifiers
            )
        {
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            setting.planeEquation = plane;
            // Invert false stores 1, and Invert true stores -1.
            setting.SignMultiply = Invert ? -1 : 1;
            // Pass maps to the positive increment and Fail to the negative one; for example, Pass
            // 0 and Fail 1 store 0 and 1.
            setting.GenerationIncrementPositive = GenerationPass;
            setting.GenerationIncrementNegative = GenerationFail;
            this.resetGeneration = ResetGeneration;

            return Apply;
        }

        private void Apply(GeometryModifierContext modifierContext)
        {
            // The upload happens before binding and dispatch, so the increments and plane from the
            // latest This call are used.
            modifierContext.GraphicsContext.WriteConstantBuffer(cbSettings, ref setting);
            modifierContext.GraphicsContext.ResourceBindings.AttachConstantBuffer(cbSettings, 0, ResourceBindingStageFlags.ComputeShader);

            // The variant is picked on every Apply, so changing ResetGeneration takes effect on
            // the next call.
            modifierInstance.Apply(modifierContext, shaders.CS(resetGeneration));
        }


        public void Dispose()
        {
            // Releases the constant buffer created in the constructor.
            SeldaVik.Core.Utilities.SafeDispose(ref cbSettings);
        }
    }
}
