/*
 * Wraps a FaceModifierHostWithParents running the Ring.fx face host shader. Connected predicate,
 * displace, operator, point-selector and direction functions go straight to the host through
 * write-only data sinks. The node call stores the enable flag, parent modifiers and strength on
 * the host and returns the host's Apply, so the returned delegate acts with the host's latest
 * settings.
 */
using System;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class RingModifier
    {
        private readonly FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public IPredicateFunction PredicateFunction
        {
            set => modifierInstance.Predicate = value;
        }

        [DataSink]
        public IDisplaceFunction DisplaceFunction
        {
            set => modifierInstance.DisplaceFunction = value;
        }

        [DataSink]
        public IOperatorFunction OperatorFunction
        {
            set => modifierInstance.OperatorFunction = value;
        }

        [DataSink]
        public IPointSelectorFunction PointSelectorFunction
        {
            set => modifierInstance.PointSelector = value;
        }

        [DataSink]
        public IDirectionFunction DirectionFunction
        {
            set => modifierInstance.Direction = value;
        }

        public RingModifier(
            Direct3D11GraphicsDevice graphicsDevice,
            IShaderPartsAssembler partsAssembler,
            IUniqueIdProvider uniqueIdProvider
        )
        {

            // Only the device is checked here, and the assembler and id provider are passed to the
            // host as given.
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            // The host path selects the face shader source, and vertex data stays writable, as in
            // Pyramid.
            modifierInstance = new FaceModifierHostWithParents(
                graphicsDevice,
                partsAssembler,
                uniqueIdProvider,
                "/hosts/modifiers/face/Ring.fx"
            );
        }

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.ring",
            "Ring",
            "Direct3D11",
            SubCategory = "Modifiers",
            Author = "daldetro",
            Help = ""
        )]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            [Default(1f)] Vector3 strength,
            Spread<GeometryModifierDelegate> parentModifiers
        )
        {
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // Strength is written whole, replacing all three components.
            modifierInstance.Strength = strength;

            return modifierInstance.Apply;
        }
    }
}
