/*
 * Turns a face modifier host built from the Split.fx host shader path into a graph node. Five
 * write-only sinks set predicate, displace, operator, point selector and direction functions
 * directly on the host. This stores enabled, strength and the parent list on the same host and
 * hands back the host's Apply. No settings are kept on this class, so every delegate call uses the
 * values last written to the host.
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
    public class SplitModifier
    {
        /// <summary>
        /// Every setter and This write into this one host, which is the only field.
        /// </summary>
        private FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public IPredicateFunction PredicateFunction
        {
            // Write-only: the function is forwarded at once, and setting a new one replaces the
            // old one on the host.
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

        public SplitModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");

            // The string names the host shader file that the host is built from.
            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/Split.fx");
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.split", "Split", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            [Default(1f)] Vector3 strength,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            modifierInstance.Strength = strength;
            // The host's own Apply is the delegate, so this class adds no logic around it.
            return modifierInstance.Apply;
        }
    }
}
