/*
 * Exposes a face modifier host built from the TubeCorner.fx host shader path as a graph node. Four
 * write-only sinks forward predicate, displace, operator and direction functions to the host; this
 * class has no point-selector sink. This writes enabled, strength and parents onto the host and
 * returns the host's Apply, so the delegate always reads the host's current settings.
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
    public class TubeCornerModifier
    {
        /// <summary>
        /// The sinks write into this host, and so does This; nothing is cached here.
        /// </summary>
        private FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public IPredicateFunction PredicateFunction
        {
            // Forwarded immediately; a later value replaces this one on the host.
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
        public IDirectionFunction DirectionFunction
        {
            set { modifierInstance.Direction = value; }
        }

        public TubeCornerModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");

            // The path selects the TubeCorner host shader file for this host.
            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/TubeCorner.fx");
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.tubecorner", "TubeCorner", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            [Default(1f)] Vector3 strength,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // The Vector3 strength is copied to the host as given.
            modifierInstance.Strength = strength;
            // Returning the host's Apply means enabled and parent handling happen inside the host.
            return modifierInstance.Apply;
        }
    }
}
