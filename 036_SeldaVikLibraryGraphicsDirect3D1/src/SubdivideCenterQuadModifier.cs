/*
 * Wraps a host modifier built on the SubdivideCenter.fx shader. A predicate sink is the only
 * function input. This writes the title, enabled flag, parents and iteration count onto the host,
 * assigns the settings unchanged, and returns the host's Apply method. Unlike the extrude-style
 * modifiers, it passes no strength into the settings.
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
    public class SubdivideCenterQuadModifier: IDisposable {
        private FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public QuadPredicateFunction PredicateFunction {
            set {
                // GetPredicate is invoked on the value, so assigning null throws.
                modifierInstance.Predicate = value.GetPredicate();
            }
        }

       
        public SubdivideCenterQuadModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider) {
            if(graphicsDevice == null) {
                // Only the device is checked before the host is built.
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/quad/SubdivideCenter.fx");
        }

        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.quads.subdividecenter", "SubdivideCenter", "Direct3D11", SubCategory = "Modifiers.Quad", Author = "jdoe", Help = "")]
        public GeometryModifierDelegate This([Title()]string title,
            [Default(true)]bool enabled,
            [Default(1)]int iterationCount,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers
            
        ) {

            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // The iteration count is passed as given, defaulting to 1. This code does not check
            // its range.
            modifierInstance.IterationCount = iterationCount;
            // Settings are stored as they arrive, because nothing here overrides
            // FixedDisplacementStrength.
            modifierInstance.Settings = generationSettings;
            
            return modifierInstance.Apply;
        }


        public void Dispose() {
            // Releases the host created in the constructor.
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
    }
}
