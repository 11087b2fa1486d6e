/*
 * Wraps a host modifier built on the ExtrudeBevel.fx shader and adds two float factors that the
 * host does not carry itself. The sinks forward the predicate, displace and operator functions
 * straight into the host. Each This call overwrites the host's title, enabled flag, parents and
 * settings, keeps the factors in a field, and returns the host's Apply method. AttachExtraSettings
 * is handed to the host as its additionalTask, where it uploads the kept factors into a constant
 * buffer bound at compute slot 0.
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
    public class ExtrudeBevelQuadModifier: IDisposable {
        private FaceModifierHostWithParents modifierInstance;
        private DynamicConstantBuffer constantBuffer;
        /// <summary>
        /// Holds ExtrudeFactor in X and BevelFactor in Y from This until the callback runs. For
        /// example, ExtrudeFactor 2 and BevelFactor 0.5 become (2, 0.5) in the buffer.
        /// </summary>
        private Vector2 settings;

        [DataSink]
        public QuadPredicateFunction PredicateFunction {
            set {
                // GetPredicate is called on the assigned value, so assigning null throws before
                // the host is touched.
                modifierInstance.Predicate = value.GetPredicate();
            }
        }

        [DataSink]
        public DisplaceFunction DisplaceFunction {
            set {
                modifierInstance.DisplaceFunction = value;
            }
        }

        [DataSink]
        public OperatorFunction OperatorFunction {
            set {
                modifierInstance.OperatorFunction = value;
            }
        }
        
        public ExtrudeBevelQuadModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider) {
            if(graphicsDevice == null) {
                // The check must come before the host is built and before the ResourceFactory is
                // read. The other two arguments are passed on unchecked.
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/quad/ExtrudeBevel.fx");
            modifierInstance.additionalTask = AttachExtraSettings;

            // The buffer is typed for one Vector2, which matches the settings field that
            // AttachExtraSettings writes into it.
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
        }

        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.quads.extrudebevel", "ExtrudeBevel", "Direct3D11", SubCategory = "Modifiers.Quad", Author = "jdoe", Help = "")]
        public GeometryModifierDelegate This([Title()]string title,
            [Default(true)]bool enabled,
            [Default(1f)]Vector3 strength,
            [Default(1f)]float ExtrudeFactor,
            [Default(1f)]float BevelFactor,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers
            
        ) {

            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // The strength is written into the caller's settings before they reach the host, so it
            // replaces any FixedDisplacementStrength they came with.
            generationSettings.FixedDisplacementStrength = strength;
            modifierInstance.Settings = generationSettings;
            settings.X = ExtrudeFactor;
            settings.Y = BevelFactor;

            // Every call returns a delegate bound to the same host, so a delegate from an earlier
            // call sees the values set by the latest one.
            return modifierInstance.Apply;
        }

        /// <summary>
        /// Reads the settings field when it is invoked, not when This ran, so it uploads the
        /// factors from the most recent This call.
        /// </summary>
        private void AttachExtraSettings(GeometryModifierContext context) {
            context.GraphicsContext.WriteConstantBuffer(constantBuffer, settings);
            // Bound to slot 0 at the compute stage, where the host's compute shader reads the factors.
            context.GraphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Compute);
        }


        public void Dispose() {
            // Releases the constant buffer and the host that this instance created in its
            // constructor.
            Core.Utilities.SafeDispose(ref constantBuffer);
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
    }
}
