/*
 * Wraps a face-modifier host built on the TubeCorner shader and exposes it as a geometry modifier
 * node. Data sinks hand predicate, displacement, operator and direction functions to the host;
 * unlike the tube and unfold nodes, this one has no point selector sink. Each call to This sets
 * the title, enabled flag and parent modifiers, and passes the generation settings with strength
 * overriding their displacement strength. It then returns the host's Apply method, so every
 * returned delegate shares one host and reflects the last call.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles {
    [ServiceImporter]
    public class TubeCornerModifier : System.IDisposable {
        FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public TrianglePredicateFunction PredicateFunction {
            // The host receives the predicate produced by GetPredicate, not the function object
            // itself.
            set => modifierInstance.Predicate = value.GetPredicate();
        }
        [DataSink]
        public DisplaceFunction DisplaceFunction {
            set => modifierInstance.DisplaceFunction = value;
        }
        [DataSink]
        public OperatorFunction OperatorFunction {
            set => modifierInstance.OperatorFunction = value;
        }
        [DataSink]
        public DirectionFunction DirectionFunction {
            set => modifierInstance.Direction = value;
        }

        public TubeCornerModifier(Direct3D11GraphicsDevice graphicsDevice,
            IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            // Only the device is validated; the other services go to the host unchecked.
            if(graphicsDevice == null) throw new System.ArgumentNullException(nameof(graphicsDevice));
            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider,
                "/hosts/modifiers/face/TubeCorner.fx", false);
        }

        #region Calculate
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.tubecorner", "TubeCorner", "Direct3D11",
            SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
        [Title]string title,
        [Default(true)]bool enabled,
        [Default(1.0f)]Vector3 strength,
        GeometryModifierContext.ModifierSettings generationSettings,
        Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            // Strength, which defaults to (1,1,1), replaces FixedDisplacementStrength; every other
            // generation setting is passed through unchanged.
            generationSettings.FixedDisplacementStrength = strength;
            modifierInstance.Settings = generationSettings;

            // The returned method is bound to the shared host instance, so a later call to This
            // also alters what earlier delegates apply.
            return modifierInstance.Apply;
        }
        #endregion

        #region Dispose

        public void Dispose()
        {
            // The host is the only owned resource.
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
        #endregion
    }
}
