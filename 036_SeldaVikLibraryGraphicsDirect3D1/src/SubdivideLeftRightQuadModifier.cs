/*
 * Wraps a host modifier built on the SubdivideLeftRight.fx shader. A predicate sink is its only
 * function input. This writes the title, enabled flag, parents and iteration count onto the host,
 * stores the settings unchanged, and returns the host's Apply method. It adds no constant buffer
 * and no strength.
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
    public class SubdivideLeftRightQuadModifier: IDisposable {
        private FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public QuadPredicateFunction PredicateFunction {
            set {
                // GetPredicate runs on the assigned value, so assigning null throws here.
                modifierInstance.Predicate = value.GetPredicate();
            }
        }


        public SubdivideLeftRightQuadModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider) {
            if(graphicsDevice == null) {
                // Guards the device only. The assembler and id provider go to the host unchecked.
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/quad/SubdivideLeftRight.fx");
        }

        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.quads.subdivideleftright", "SubdivideLeftRight", "Direct3D11", SubCategory = "Modifiers.Quad", Author = "jdoe", Help = "")]
        public GeometryModifierDelegate This([Title()]string title,
            [Default(true)]bool enabled,
            [Default(1)]int iterationCount,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers
            
        ) {

            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // Taken as given, defaulting to 1. This code does not check its range.
            modifierInstance.IterationCount = iterationCount;
            modifierInstance.Settings = generationSettings;

            // The same host backs every returned delegate, so a new call changes what earlier
            // delegates use.
            return modifierInstance.Apply;
        }


        public void Dispose() {
            // Releases the host that the constructor created.
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
    }
}
