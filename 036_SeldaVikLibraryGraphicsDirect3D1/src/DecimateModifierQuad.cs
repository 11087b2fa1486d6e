/*
 * Wraps a FaceModifierHostWithParents configured with the quad Decimate shader host file. The
 * predicate, displace, operator, point selector and direction functions arrive through data-sink
 * properties and are forwarded to the host. This sets the host's title, enabled flag, settings and
 * parent modifiers, then returns the host's Apply as the modifier delegate. The host's vertex data
 * is marked read-only at construction.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders;
using SeldaVik.Runtime.Attributes;
namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class DecimateModifierQuad : IDisposable
    {
        FaceModifierHostWithParents modifierInstance;

        /// <summary>
        /// The incoming QuadPredicateFunction is converted through GetPredicate before the host
        /// stores it.
        /// </summary>
        [DataSink]
        public QuadPredicateFunction PredicateFunction
        {
            set
            {
                this.modifierInstance.Predicate = QuadPredicateFunctionExtensions.GetPredicate(value);
            }
        }

        [DataSink]
        public DisplaceFunction DisplaceFunction
        {
            set
            {
                this.modifierInstance.DisplaceFunction = value;
            }
        }

        [DataSink]
        public OperatorFunction OperatorFunction
        {
            set
            {
                this.modifierInstance.OperatorFunction = value;
            }
        }

        [DataSink]
        public PointSelectorFunction PointSelectorFunction
        {
            set
            {
                this.modifierInstance.PointSelector = value;
            }
        }

        [DataSink]
        public DirectionFunction DirectionFunction
        {
            set
            {
                this.modifierInstance.Direction = value;
            }
        }

        public DecimateModifierQuad(Direct3D11GraphicsDevice graphicsDevice,IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));
            // The host is built from the Decimate shader host file, together with the parts
            // assembler and the unique id provider.
            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider,
                "/hosts/modifiers/quad/Decimate.fx");

            // Marks the host's vertex data as read-only for this modifier.
            this.modifierInstance.Host.ReadOnlyVertex = true;
        }

        [MetadataAttribute("flt.library.graphics.direct3d11.gpugeometry.decimate.quad", "Decimate", "Direct3D11", SubCategory = "Modifiers.Quad", Author = "daldetro", Help="")]
        [OperatorAttribute(false)]
        public GeometryModifierDelegate This([TitleAttribute] string title, [DefaultAttribute(true)] bool enabled, float referenceValue, GeometryModifierContext.ModifierSettings generationSettings, Spread<GeometryModifierDelegate> parentModifiers)
        {
            this.modifierInstance.Title = title;
            this.modifierInstance.Enabled = enabled;

            // Only the X component is replaced with referenceValue. With settings from
            // GenerationSettings, whose strength starts at (1, 1, 1), a referenceValue of 0.5
            // gives (0.5, 1, 1).
            generationSettings.FixedDisplacementStrength.X = referenceValue;

            this.modifierInstance.Settings = generationSettings;

            modifierInstance.parentModifiers = parentModifiers;
            // Returns the host's Apply, so the settings stored above are the ones used when the
            // modifier runs.
            return this.modifierInstance.Apply;
        }

        /// <summary>
        /// Disposes the host instance.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.modifierInstance);
        }
    }
}
