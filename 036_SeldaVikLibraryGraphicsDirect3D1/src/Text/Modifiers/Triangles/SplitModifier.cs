/*
 * Presents the Split face effect as a node by wrapping a face-modifier host built for the Split
 * shader. Unlike the other host-based modifiers in this folder, it passes true as the host's final
 * constructor argument. The data-sink setters forward functions to the host. This copies the
 * title, the enabled flag, the parent modifiers and the settings onto the host, with the strength
 * input overriding the fixed displacement strength, and returns the host's Apply as the delegate.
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
    public class SplitModifier : IDisposable
    {
        #region Fields
        /// <summary>
        /// This is the only state in the class. Every delegate returned by This is bound to this
        /// host, so later calls to This affect delegates that were handed out earlier.
        /// </summary>
        private FaceModifierHostWithParents modifierInstance;
        #endregion

        #region DataSinks
        [DataSink]
        public TrianglePredicateFunction PredicateFunction
        {
            set
            {
                // GetPredicate is called on the value, so a null predicate throws a
                // NullReferenceException in this setter.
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
        public SplitModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            // Checked because the host on the next line is built from the device.
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/Split.fx", true);
        }
        #endregion

        #region CalculateValue
        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.split", "Split", "Direct3D11", SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
        public GeometryModifierDelegate This( 
            [Title]string title
            , [Default(true)]bool enabled
            , [Default(1f)]Vector3 strength
            , GeometryModifierContext.ModifierSettings generationSettings
            , Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            // The strength input wins over any fixed displacement strength already present in
            // generationSettings.
            generationSettings.FixedDisplacementStrength = strength;
            modifierInstance.Settings = generationSettings;

            // This hands back the host's Apply method without running it; geometry changes only
            // when the caller invokes it.
            return modifierInstance.Apply;
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            // The host is the only resource this class releases.
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
        #endregion
    }
}
