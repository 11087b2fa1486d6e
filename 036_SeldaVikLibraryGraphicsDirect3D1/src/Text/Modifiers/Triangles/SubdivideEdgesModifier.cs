/*
 * Wraps a single face-modifier host built on the SubdivideEdges shader and exposes it as a
 * geometry modifier node. The constructor creates the host once. Each call to This copies the
 * title, enabled flag, parent modifiers and iteration count onto that host and returns its Apply
 * method. Every delegate returned by this node therefore targets the same host and sees the values
 * from the most recent call.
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
    public class SubdivideEdgesModifier : System.IDisposable {
        [DataSink]
        public TrianglePredicateFunction PredicateFunction {
            // The incoming function is not stored itself; its GetPredicate result is what the host
            // receives.
            set => modifierInstance.Predicate = value.GetPredicate();
        }

        FaceModifierHostWithParents modifierInstance;

        public SubdivideEdgesModifier(Direct3D11GraphicsDevice graphicsDevice,
            IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            // Only the device is checked here; the parts assembler and id provider are passed to
            // the host as given.
            if(graphicsDevice == null) throw new System.ArgumentNullException(nameof(graphicsDevice));
            var computed = false;
            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider,
                "/hosts/modifiers/face/SubdivideEdges.fx", computed);
        }

        #region Calculate
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.subdivideedges", "SubdivideEdges", "Direct3D11",
            SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
        [Title]string title,
        [Default(true)]bool enabled,
        [Default(1)]int iterationCount,
        Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            modifierInstance.IterationCount = iterationCount;
            // The delegate is bound to the shared host rather than to a snapshot, so a later call
            // to This also changes what earlier returned delegates use.
            return modifierInstance.Apply;
        }
        #endregion

        #region Dispose

        public void Dispose()
        {
            // The host is the only resource this node owns.
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
        #endregion
    }

}
