/*
 * Wraps a face modifier host built from the Tube.fx host shader path as a graph node. Five
 * write-only sinks pass predicate, displace, operator, point selector and direction functions to
 * the host. This copies enabled, strength and the parent modifiers onto the host and returns the
 * host's Apply. Settings live only on the host, so each delegate call picks up whatever was
 * written last.
 */
using SharpDX;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Core;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class TubeModifier
    {
        /// <summary>
        /// This is the single store for all settings; the setters and This write through to it.
        /// </summary>
        private FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public IPredicateFunction PredicateFunction
        {
            // No local copy is kept, so assigning again replaces the host's predicate.
            set { modifierInstance.Predicate = value; }
        }

        [DataSink]
        public IDisplaceFunction DisplaceFunction
        {
            set { modifierInstance.DisplaceFunction = value; }
        }

        [DataSink]
        public IOperatorFunction OperatorFunction
        {
            set { modifierInstance.OperatorFunction = value; }
        }

        [DataSink]
        public IPointSelectorFunction PointSelectorFunction
        {
            set { modifierInstance.PointSelector = value; }
        }

        [DataSink]
        public IDirectionFunction DirectionFunction
        {
            set { modifierInstance.Direction = value; }
        }

        public TubeModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");

            // Selects the Tube host shader file.
            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/Tube.fx");
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.tube", "Tube", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            [Default(1f)] Vector3 strength,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // Strength goes to the host unchanged, one value per axis.
            modifierInstance.Strength = strength;
            // The host's Apply is the delegate, so any enabled check and parent run happen there.
            return modifierInstance.Apply;
        }
    }
}
