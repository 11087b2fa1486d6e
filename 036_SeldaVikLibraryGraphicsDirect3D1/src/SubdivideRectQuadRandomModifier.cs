/*
 * Wraps a host modifier built on the SubdivideRectRandom.fx shader and adds an integer seed that
 * the host does not carry. The predicate sink forwards straight into the host. This updates the
 * title, enabled flag, parents, iteration count and settings, keeps the seed in a field, and
 * returns the host's Apply method. AttachExtraSettings is registered as the host's additionalTask,
 * and there it writes the kept seed into a one-int constant buffer bound at compute slot 0.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11 {
    [ServiceImporter]
    public class SubdivideRectQuadRandomModifier: IDisposable {
        private FaceModifierHostWithParents modifierInstance;
        private DynamicConstantBuffer constantBuffer;
        /// <summary>
        /// Holds the seed between This and the callback. It is 0 until This first runs.
        /// </summary>
        private int seed;
       
        [DataSink]
        public QuadPredicateFunction PredicateFunction {
            set {
                // The value's GetPredicate is called, so assigning null throws.
                modifierInstance.Predicate = value.GetPredicate();
            }
        }


        public SubdivideRectQuadRandomModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider) {
            if(graphicsDevice == null) {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/quad/SubdivideRectRandom.fx");
            // Sized for one int, which matches the seed written into it.
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<int>();
            // Without this link, the seed would never reach the shader.
            modifierInstance.additionalTask = AttachExtraSettings;
        }

        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.quads.subdividerectrandom", "SubdivideRectRandom", "Direct3D11", SubCategory = "Modifiers.Quad", Author = "jdoe", Help = "")]
        public GeometryModifierDelegate This([Title()]string title,
            [Default(true)]bool enabled,
            [Default(1)]int iterationCount,
            [Default(0)]int seed,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers

        ) {

            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // Passed through as given, defaulting to 1. Its range is not checked here.
            modifierInstance.IterationCount = iterationCount;
            modifierInstance.Settings = generationSettings;

            // Qualified with this because the parameter named seed hides the field.
            this.seed = seed;

            return modifierInstance.Apply;
        }

        /// <summary>
        /// Reads the seed when called, so the upload reflects the last This call. For example,
        /// seeds 3 then 5 upload 5.
        /// </summary>
        private void AttachExtraSettings(GeometryModifierContext context) {
            context.GraphicsContext.WriteConstantBuffer(constantBuffer, seed);
            // Bound to slot 0 at the compute stage, which is where the shader must read the seed.
            context.GraphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Compute);
        }


        public void Dispose() {
            Core.Utilities.SafeDispose(ref modifierInstance);
            // Releases the host and the buffer that the constructor created.
            Core.Utilities.SafeDispose(ref constantBuffer);
        }
    }
}
