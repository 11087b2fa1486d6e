/*
 * Wraps a host modifier built on the SetGenerationPassFail.fx shader and exposes five sinks:
 * predicate, displace, operator, point selector and direction. It is the only modifier in these
 * files that sets the host's ReadOnlyVertex flag. It also does not send its own value through an
 * extra constant buffer. Instead it packs its single float into the X component of the settings'
 * fixed displacement strength before handing the settings to the host and returning the host's
 * Apply method.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11 {
    [ServiceImporter]
    public class SetGenerationPassFailModifierQuad: IDisposable {
        private FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public QuadPredicateFunction PredicateFunction {
            set {
                // Converts the predicate with GetPredicate, so assigning null throws here.
                modifierInstance.Predicate = value.GetPredicate();
            }
        }

        [DataSink]
        public DisplaceFunction DisplaceFunction {
            set {
                modifierInstance.DisplaceFunction = value;
            }
        }

        [DataSink]
        public OperatorFunction OperatorFunction {
            set {
                modifierInstance.OperatorFunction = value;
            }
        }

        [DataSink]
        public PointSelectorFunction PointSelectorFunction {
            set {
                // Unlike the other quad modifiers here, this one also feeds point selector and
                // direction functions into the host.
                modifierInstance.PointSelector = value;
            }
        }

        [DataSink]
        public DirectionFunction DirectionFunction {
            set {
                modifierInstance.Direction = value;
            }
        }
        
        public SetGenerationPassFailModifierQuad(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider) {
            if(graphicsDevice == null) {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/quad/SetGenerationPassFail.fx");
            // Set once at construction, before any This call, and never changed afterwards.
            modifierInstance.Host.ReadOnlyVertex = true;
        }

        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.setgenerationpassfail.quad", "SetGenerationPassFail", "Direct3D11", SubCategory = "Modifiers.Quad", Author = "jdoe", Help = "")]
        public GeometryModifierDelegate This([Title()] string title,
            [Default(true)]bool enabled,
            float referenceValue,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers

        ) {

            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            // The reference value rides in X alone, while Y and Z keep whatever the incoming
            // settings held. For example, referenceValue 0.3 with an incoming (1, 2, 3) gives
            // (0.3, 2, 3).
            generationSettings.FixedDisplacementStrength.X = referenceValue;
            modifierInstance.Settings = generationSettings;
            // Parents are assigned after Settings here, whereas the sibling modifiers assign them
            // first. All of these assignments finish before Apply is returned.
            modifierInstance.parentModifiers = parentModifiers;

            return modifierInstance.Apply;
        }

        public void Dispose() {
            // Releases the host created in the constructor.
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
    }
}
