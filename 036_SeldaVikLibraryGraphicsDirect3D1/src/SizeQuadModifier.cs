/*
 * Wraps a host modifier built on the Size.fx shader. Only displace and operator sinks are exposed,
 * with no predicate sink. Each This call writes the title, enabled flag and parents onto the host,
 * folds the strength vector into the settings, assigns them, and returns the host's Apply method.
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
    public class SizeQuadModifier: IDisposable {
        private FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public DisplaceFunction DisplaceFunction {
            set {
                // Passes the function through unchanged. A later assignment replaces the earlier
                // one on the shared host.
                modifierInstance.DisplaceFunction = value;
            }
        }

        [DataSink]
        public OperatorFunction OperatorFunction {
            set {
                modifierInstance.OperatorFunction = value;
            }
        }
        
        public SizeQuadModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider) {
            if(graphicsDevice == null) {
                // Only the device is checked. The parts assembler and id provider go to the host
                // as given.
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/quad/Size.fx");
        }

        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.quads.size", "Size", "Direct3D11", SubCategory = "Modifiers.Quad", Author = "jdoe", Help = "")]
        public GeometryModifierDelegate This([Title()]string title,
            [Default(true)]bool enabled,
            [Default(1f)]Vector3 strength,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers
            
        ) {

            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // The strength replaces the FixedDisplacementStrength in the caller's settings before
            // they are stored on the host.
            generationSettings.FixedDisplacementStrength = strength;
            modifierInstance.Settings = generationSettings;

            // Returns a delegate bound to the one host field, so every call's delegate uses the
            // latest settings.
            return modifierInstance.Apply;
        }


        public void Dispose() {
            // Releases the host that the constructor created.
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
    }
}
