/*
 * Wraps a face-modifier host running the UnfoldTriangles shader, together with one dynamic
 * constant buffer of extra per-node settings. The data sinks forward predicate, displacement,
 * operator, point selector and direction functions straight to the host. Each call to This updates
 * the host, refills the private Settings struct from the vector and flag inputs, and returns the
 * host's Apply method. The constructor registers AttachExtraSettings as the host's additional
 * task. When the host calls it with a context, the latest Settings are written into the buffer and
 * bound to domain-shader slot 0.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles {
    [ServiceImporter]
    public class TriangleUnfoldModifier : System.IDisposable {
        FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public TrianglePredicateFunction PredicateFunction {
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
            set => modifierInstance.PointSelector = value;
        }

        [DataSink]
        public DirectionFunction DirectionFunction {
            set => modifierInstance.Direction = value;
        }

        DynamicConstantBuffer constantBuffer;

        Settings settings;

        public TriangleUnfoldModifier(Direct3D11GraphicsDevice graphicsDevice,
            IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if(graphicsDevice == null) throw new System.ArgumentNullException(nameof(graphicsDevice));
            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider,
                "/hosts/modifiers/face/UnfoldTriangles.fx", false);
            // This hook is the only place in this class where settings are written to the GPU, so
            // the Settings values reach the shader only through it.
            modifierInstance.additionalTask = AttachExtraSettings;
            // The buffer is sized for the Settings struct, is owned by this node and is released
            // in Dispose.
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Settings>();
        }

        #region Calculate
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.unfold", "Unfold", "Direct3D11",
            SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
        [Title]string title,
        [Default(true)]bool enabled,
        [Default(5.0f)]Vector3 maxRotation,
        [Default(0.0f)]Vector3 offset,
        [Default(1.0f)]Vector3 scale,
        [Default(1.0f)]Vector3 strength,
        bool Enable1,
        bool Enable2,
        bool Enable3,
        GeometryModifierContext.ModifierSettings generationSettings,
        Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            // Strength replaces whatever FixedDisplacementStrength the incoming settings carried;
            // their other fields pass through unchanged.
            generationSettings.FixedDisplacementStrength = strength;
            modifierInstance.Settings = generationSettings;

            // The flags are cleared first so that a flag switched off since the last call does not
            // stay at 1. The shader receives ints rather than bools: for example, Enable2 true
            // gives Enable2 = 1 and false leaves 0.
            settings.Enable1 = 0;
            settings.Enable2 = 0;
            settings.Enable3 = 0;
            if (Enable1 ? true : false) settings.Enable1 = 1;
            if (Enable2 ? true : false) settings.Enable2 = 1;
            if (Enable3 ? true : false) settings.Enable3 = 1;

            // Each vector is split into three scalars by component. With the defaults, maxRotation
            // (5,5,5) gives MaxRotation1 to MaxRotation3 all equal to 5, and scale (1,1,1) gives
            // Scale1 to Scale3 all equal to 1.
            settings.MaxRotation1 = maxRotation.X;
            settings.MaxRotation2 = maxRotation.Y;
            settings.MaxRotation3 = maxRotation.Z;

            settings.Offset1 = offset.X;
            settings.Offset2 = offset.Y;
            settings.Offset3 = offset.Z;

            settings.Scale1 = scale.X;
            settings.Scale2 = scale.Y;
            settings.Scale3 = scale.Z;

            return modifierInstance.Apply;
        }
        #endregion

        #region Extra
        void AttachExtraSettings(GeometryModifierContext context)
        {
            // The struct written here holds whatever the most recent This call stored, so the
            // order is This first and then the host invoking this task.
            context.GraphicsContext.WriteConstantBuffer(constantBuffer, settings);
            context.GraphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Domain);
        }

        /// <summary>
        /// Sequential layout keeps the twelve 4-byte fields in declared order, 48 bytes in all.
        /// Reordering or inserting fields changes which bytes land where in the constant buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct Settings
        {
            public float MaxRotation1;
            public float MaxRotation2;
            public float MaxRotation3;
            public int Enable1;
            public int Enable2;
            public int Enable3;
            public float Offset1;
            public float Offset2;
            public float Offset3;
            public float Scale1;
            public float Scale2;
            public float Scale3;
        }
        #endregion

        #region Dispose

        public void Dispose()
        {
            // The buffer is released first and the host after it. Both go through SafeDispose by
            // reference.
            Core.Utilities.SafeDispose(ref constantBuffer);
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
        #endregion
    }

}
