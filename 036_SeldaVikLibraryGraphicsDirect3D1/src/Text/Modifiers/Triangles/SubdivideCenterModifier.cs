/*
 * Presents the SubdivideCenter face effect as a node by wrapping a face-modifier host built for
 * the SubdivideCenter shader. It exposes only the predicate sink. This copies the title, the
 * enabled flag, the parent modifiers and the iteration count onto the host and returns the host's
 * Apply as the delegate. It takes no strength or generation settings.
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
    public class SubdivideCenterModifier : IDisposable
    {
        #region Fields
        /// <summary>
        /// This is the only state in the class. Every delegate returned by This is bound to it, so
        /// the last call to This decides the configuration.
        /// </summary>
        private FaceModifierHostWithParents modifierInstance;
        #endregion

        #region DataSinks
        [DataSink]
        public TrianglePredicateFunction PredicateFunction
        {
            set
            {
                // GetPredicate is called on the incoming value, so a null value throws a
                // NullReferenceException in this setter.
                modifierInstance.Predicate = value.GetPredicate();
            }
        }
        #endregion

        #region Constructor
        public SubdivideCenterModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/SubdivideCenter.fx", false);
        }
        #endregion

        #region CalculateValue
        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.subdividecenter", "SubdivideCenter", "Direct3D11", SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
        public GeometryModifierDelegate This( 
            [Title]string title
            , [Default(true)]bool enabled
            , [Default(1)]int iterationCount
            , Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            // The iteration count reaches the host without any range check; the default input is
            // 1.
            modifierInstance.IterationCount = iterationCount;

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
