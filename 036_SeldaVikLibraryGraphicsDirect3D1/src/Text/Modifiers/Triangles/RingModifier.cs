/*
 * Presents the Ring face effect as a node, with a face-modifier host built for the Ring shader
 * doing the work while this class only forwards configuration to it. The data-sink setters hand
 * functions straight to the host. This copies the title, the enabled flag, the parent modifiers
 * and the settings onto the host, and returns the host's Apply as the modifier delegate. There is
 * no extra settings buffer and no additional task, so no value reaches the GPU except through what
 * the host does with its settings.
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
    public class RingModifier : IDisposable
    {
        #region Fields
        /// <summary>
        /// This is the only state in the class. Every delegate returned by This is bound to this
        /// one instance, so a later call to This also changes what earlier delegates do.
        /// </summary>
        private FaceModifierHostWithParents modifierInstance;
        #endregion

        #region DataSinks
        [DataSink]
        public TrianglePredicateFunction PredicateFunction
        {
            set
            {
                // GetPredicate is called on the incoming value, so a null predicate throws a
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
        public RingModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            // Checked here because the host on the next line is built from the device.
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/Ring.fx", false);
        }
        #endregion

        #region CalculateValue
        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.ring", "Ring", "Direct3D11", SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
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

            // The strength input overwrites the fixed displacement strength in the supplied
            // settings before they go to the host, so any value the settings already carried for
            // it is ignored.
            generationSettings.FixedDisplacementStrength = strength;
            modifierInstance.Settings = generationSettings;

            // This returns a method group, not a result; no geometry changes until the caller
            // invokes the delegate with a context.
            return modifierInstance.Apply;
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
        #endregion
    }
}
