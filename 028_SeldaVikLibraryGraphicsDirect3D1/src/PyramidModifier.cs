/*
 * Wraps a FaceModifierHostWithParents running the Pyramid.fx face host shader. The predicate,
 * displace, operator, point-selector and direction functions are passed to the host through
 * write-only data sinks. The node call sets the enable flag, parent modifiers and full strength
 * vector on the host and returns the host's Apply, so the host holds all state between calls.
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
    public class PyramidModifier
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

        public PyramidModifier(
            Direct3D11GraphicsDevice graphicsDevice,
            IShaderPartsAssembler partsAssembler,
            IUniqueIdProvider uniqueIdProvider
        )
        {

            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            // The host path picks the shader source, and unlike Decimate, vertex data is not
            // marked read-only here.
            modifierInstance = new FaceModifierHostWithParents(
                graphicsDevice,
                partsAssembler,
                uniqueIdProvider,
                "/hosts/modifiers/face/Pyramid.fx"
            );
        }

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.pyramid",
            "Pyramid",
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
            // All three components are replaced, unlike Decimate, which writes only X.
            modifierInstance.Strength = strength;

            // The returned delegate is the host's own method, so later This calls change what it
            // does.
            return modifierInstance.Apply;
        }
    }
}
