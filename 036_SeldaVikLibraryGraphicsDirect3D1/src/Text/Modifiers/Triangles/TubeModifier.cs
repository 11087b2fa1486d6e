/*
 * Wraps a face-modifier host built on the Tube shader and exposes it as a geometry modifier node.
 * Five data sinks forward the predicate, displacement, operator, point selector and direction
 * functions to the host as they arrive. Each call to This writes the title, enabled flag and
 * parent modifiers onto the host. It then hands over the generation settings with the strength
 * input overriding their fixed displacement strength. It returns the host's Apply method, so all
 * delegates from one node share the host and use the values from its latest call.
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
    public class TubeModifier : System.IDisposable {
        FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public TrianglePredicateFunction PredicateFunction {
            // The function's GetPredicate result, not the function itself, is what the host
            // stores.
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
        public PointSelectorFunction PointSelectorFunction {
            // The point selector is passed through unchanged; this node adds no logic of its own
            // around it.
            set => modifierInstance.PointSelector = value;
        }

        [DataSink]
        public DirectionFunction DirectionFunction {
            set => modifierInstance.Direction = value;
        }

        public TubeModifier(Direct3D11GraphicsDevice graphicsDevice,
            IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            // Only the device is checked; the parts assembler and id provider reach the host as
            // given.
            if(graphicsDevice == null) throw new System.ArgumentNullException(nameof(graphicsDevice));
            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider,
                "/hosts/modifiers/face/Tube.fx", false);
        }

        #region Calculate
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.tube", "Tube", "Direct3D11",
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

            // Strength replaces FixedDisplacementStrength in the settings; with the default it
            // becomes (1,1,1), and the other fields are kept as received.
            generationSettings.FixedDisplacementStrength = strength;
            modifierInstance.Settings = generationSettings;

            // The delegate targets the shared host, so calling This again changes what previously
            // returned delegates apply.
            return modifierInstance.Apply;
        }
        #endregion

        #region Dispose

        public void Dispose()
        {
            // The host is released through SafeDispose by reference.
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
        #endregion
    }
}
