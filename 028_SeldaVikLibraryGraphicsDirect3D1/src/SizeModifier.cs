/*
 * Exposes a face modifier host as a graph node; the host is built from the Size.fx host shader
 * path. Five write-only data sinks forward predicate, displace, operator, point selector and
 * direction functions straight onto the host. This copies enabled, strength and parent modifiers
 * onto the host and returns the host's own Apply. All state therefore lives on the host, and each
 * delegate call sees the most recent values set.
 */
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class SizeModifier
    {
        /// <summary>
        /// The sink setters write through to this host without keeping a local copy, so a later set
        /// replaces the earlier function on the host.
        /// </summary>
        private FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public IPredicateFunction PredicateFunction
        {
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

        public SizeModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");

            // Only the path string differs between hosts built this way; it selects which host
            // shader file is used.
            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/Size.fx");
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.size", "Size", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            [Default(1f)] Vector3 strength,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            modifierInstance.Strength = strength;
            // The host's Apply is returned directly with no wrapper, so handling of the enabled
            // flag and the parents is left to the host.
            return modifierInstance.Apply;
        }
    }
}
