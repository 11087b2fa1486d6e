/*
 * Runs the ShrinkStar face effect as a node by pairing a face-modifier host with a small constant
 * buffer of effect parameters. The data-sink setters forward functions to the host unchanged. This
 * stores the common inputs on the host and packs two weights and two flags into the cb struct held
 * in the settings field. AttachExtraSettings is registered as the host's additional task; it
 * writes that struct into the buffer and binds it to compute slot 0. Values are read at upload
 * time rather than when This runs, so the last call to This wins.
 */
using System;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Runtime.Attributes;


namespace SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles
{

    [ServiceImporter]
    public class ShrinkStarModifier : IDisposable
    {
        #region Fields
        /// <summary>
        /// Every returned delegate is bound to this single host, so all of them share its current
        /// configuration.
        /// </summary>
        private FaceModifierHostWithParents modifierInstance;

        DynamicConstantBuffer constantBuffer;
        /// <summary>
        /// Filled by This and read by AttachExtraSettings; the struct is copied into the buffer
        /// each time the task runs.
        /// </summary>
        cb settings;

        /// <summary>
        /// The field order here is the order written into the constant buffer: two floats, then two
        /// ints, four bytes each, sixteen bytes in all.
        /// </summary>
        private struct cb
        {
            public float RadiusWeight;
            public float ExtrudeWeight;
            /// <summary>
            /// Written as 1 or 0 in place of a bool, so that every field in the buffer is a
            /// four-byte value.
            /// </summary>
            public int PreserveCenter;
            public int FixedRadius;
        }
        #endregion

        #region DataSinks
        [DataSink]
        public TrianglePredicateFunction PredicateFunction
        {
            set
            {
                // A null predicate throws here, because GetPredicate is called on it before
                // anything is stored.
                modifierInstance.Predicate = value.GetPredicate();
            }
        }

        [DataSink]
        public DisplaceFunction DisplaceFunction
        {
            set
            {
                modifierInstance.DisplaceFunction = value;
            }
        }

        [DataSink]
        public OperatorFunction OperatorFunction
        {
            set
            {
                modifierInstance.OperatorFunction = value;
            }
        }

        [DataSink]
        public PointSelectorFunction PointSelectorFunction
        {
            set
            {
                modifierInstance.PointSelector = value;
            }
        }

        [DataSink]
        public DirectionFunction DirectionFunction
        {
            set
            {
                modifierInstance.Direction = value;
            }
        }
        #endregion

        #region Constructor
        public ShrinkStarModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/ShrinkStar.fx", false);
            // The host receives this method as a delegate; on its own the class never calls it.
            modifierInstance.additionalTask = AttachExtraSettings;

            // Sized for the cb struct, which is exactly the type of the settings field that gets
            // written into it.
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cb>();
        }
        #endregion

        #region CalculateValue
        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.shrinkstar", "ShrinkStar", "Direct3D11", SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
        public GeometryModifierDelegate This( 
            [Title]string title
            , [Default(true)]bool enabled
            , [Default(1f)]Vector3 strength
            , GeometryModifierContext.ModifierSettings generationSettings
            , [Default(1f)]float RadiusWeight
            , [Default(1f)]float ExtrudeWeight
            , bool PreserveCenter
            , bool FixedRadius
            , Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            // Strength replaces the fixed displacement strength in the incoming settings before
            // the host receives them.
            generationSettings.FixedDisplacementStrength = strength;
            modifierInstance.Settings = generationSettings;

            settings.RadiusWeight = RadiusWeight;
            settings.ExtrudeWeight = ExtrudeWeight;
            // For example, PreserveCenter true and FixedRadius false give PreserveCenter 1 and
            // FixedRadius 0 in the buffer.
            settings.FixedRadius = FixedRadius ? 1 : 0;
            settings.PreserveCenter = PreserveCenter ? 1 : 0;

            return modifierInstance.Apply;
        }

        void AttachExtraSettings(GeometryModifierContext context)
        {
            // Writing before attaching means the buffer bound at compute slot 0 already holds the
            // current values.
            context.GraphicsContext.WriteConstantBuffer(constantBuffer, settings);
            context.GraphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Compute);
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            // The constant buffer is released first, then the host.
            Core.Utilities.SafeDispose(ref constantBuffer);
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
        #endregion
    }
}
