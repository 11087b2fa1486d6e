/*
 * Wraps a FaceModifierHostWithParents that runs the Decimate.fx face host shader. Its pluggable
 * predicate, displace, operator, point-selector and direction functions are exposed as data sinks.
 * Whatever function objects are connected are handed straight to the host through write-only
 * properties. The node call sets the enable flag, parent modifiers and reference value, and
 * returns the host's own Apply as the modifier delegate, so the host carries all the state.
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
    public class DecimateModifier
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

        public DecimateModifier(
            Direct3D11GraphicsDevice graphicsDevice,
            IShaderPartsAssembler partsAssembler,
            IUniqueIdProvider uniqueIdProvider
        )
        {

            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            modifierInstance = new FaceModifierHostWithParents(
                graphicsDevice,
                partsAssembler,
                uniqueIdProvider,
                "/hosts/modifiers/face/Decimate.fx"
            );

            // Vertex data is marked read-only for this host, while the Pyramid and Ring hosts
            // leave the flag untouched.
            modifierInstance.Host.ReadOnlyVertex = true;
        }

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.decimate",
            "Decimate",
            "Direct3D11",
            SubCategory = "Modifiers",
            Author = "daldetro",
            Help = ""
        )]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            float referenceValue,
            Spread<GeometryModifierDelegate> parentModifiers
        )
        {
            modifierInstance.Enabled = enabled;
            // Only the X component of Strength is written, so Y and Z keep their earlier values.
            // Strength has to be a field for this member assignment on a struct to compile.
            modifierInstance.Strength.X = referenceValue;
            modifierInstance.parentModifiers = parentModifiers;

            return modifierInstance.Apply;
        }
    }
}
