/*
 * Runs the UnfoldPyramid face effect as a node by wrapping a face-modifier host and adding two
 * float parameters to the host's usual settings. The five write-only data-sink properties pass
 * functions straight to the host. This copies its inputs onto the host and into the settings
 * field, then returns the host's Apply as the modifier delegate. AttachExtraSettings is registered
 * as the host's additional task and uploads settings to a constant buffer bound to compute slot 0.
 * Because settings is a field that is read only at upload time, the GPU sees whatever values the
 * most recent call to This stored.
 */
using System;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Collections;


namespace SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles
{
    [ServiceImporter]
    public class PyramidUnfoldModifier : IDisposable
    {
        #region Fields
        /// <summary>
        /// Created once in the constructor and shared by every delegate This returns, because each
        /// return is the same host's Apply method.
        /// </summary>
        private FaceModifierHostWithParents modifierInstance;

        DynamicConstantBuffer constantBuffer;
        /// <summary>
        /// X holds MaxHeight and Y holds maxRotation. This writes them and AttachExtraSettings
        /// reads them.
        /// </summary>
        Vector2 settings;
        #endregion

        #region DataSinks
        [DataSink]
        public TrianglePredicateFunction PredicateFunction
        {
            set
            {
                // GetPredicate is called on the incoming value before anything is stored, so a
                // null value throws a NullReferenceException in this setter.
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
        public PyramidUnfoldModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/UnfoldPyramid.fx", false);
            // The host receives this method as a delegate; on its own the class never calls
            // AttachExtraSettings.
            modifierInstance.additionalTask = AttachExtraSettings;

            // Sized for one Vector2, which is exactly the settings field that gets written into
            // it.
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
        }
        #endregion

        #region CalculateValue
        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.unfoldpyramid", "UnfoldPyramid", "Direct3D11", SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
        public GeometryModifierDelegate This( 
            [Title]string title
            , [Default(true)]bool enabled
            , [Default(1f)]Vector3 strength
            , GeometryModifierContext.ModifierSettings generationSettings

            , [Default(1f)]float MaxHeight
            , [Default(1f)]float maxRotation

            , Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            generationSettings.FixedDisplacementStrength = strength;
            modifierInstance.Settings = generationSettings;

            // For example, MaxHeight 2 and maxRotation 0.5 give settings (2, 0.5), which are
            // uploaded the next time AttachExtraSettings runs.
            settings.X = MaxHeight;
            settings.Y = maxRotation;

            return modifierInstance.Apply;
        }

        void AttachExtraSettings(GeometryModifierContext context)
        {
            // The write comes before the attach, so the buffer bound at slot 0 already holds the
            // current values.
            context.GraphicsContext.WriteConstantBuffer(constantBuffer, settings);
            context.GraphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Compute);
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            // The constant buffer is released before the host that uses it.
            Core.Utilities.SafeDispose(ref constantBuffer);
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
        #endregion
    }
}
