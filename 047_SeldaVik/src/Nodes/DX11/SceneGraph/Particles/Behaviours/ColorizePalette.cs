/*
 * Compute behaviour that writes the particle Color attribute from a color palette buffer, passing
 * an integer offset and divider to the ColorPaletteID shader. It runs in post-emit mode, disallows
 * rotation and reports selection support.
 */
using EvveTo;
using EvveTo.Particles;
using FeralTic.DX11;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11;
using SeldaVik.DX11.Nodes;
using System;

namespace SeldaVik.Nodes.DX11.SceneGraph.Particles.Behaviours
{
    public class ColorizePalette : AbstractParticleBehaviour<ColorizePalette.ColorizePaletteProperties>
    {
        public ColorizePalette()
        {
            this.Properties = new ColorizePaletteProperties();
        }
        public class ColorizePaletteProperties : ParticleBehaviourProperties
        {
            public int Offset { get; set; }

            public int Divider { get; set; }
            /// <summary>
            /// Palette carries the Ignore attribute and is assigned by ColorizePaletteNode's update
            /// delegate, unlike Offset and Divider.
            /// </summary>
            [Ignore]

            public IColorPalette Palette { get; set; }

            public ColorizePaletteProperties()
            {
                // Defaults are a divider of 1 and an offset of 0.
                this.Divider = 1;
                this.Offset = 0;
            }

        }

        protected override string ShaderName
        {
            get { return "ColorPaletteID"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PostEmit; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        protected override bool HasSelectionSupport
        {
            get
            {
                return true;
            }
        }

        protected override void DoApply(FeralTic.DX11.RenderContext context, ParticleBehaviourContext particles, FeralTic.DX11.EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // Returns before any binding when the particles have no Color attribute or no palette
            // is set, so no shader state is changed.
            if (!particles.HasAttribute(ParticleAttribute.Color) || Properties.Palette == null)
                return;
            particles.ApplyCountBuffer(shader);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Color, false);

            shader.SetBySemantic("COLORPALETTEBUFFER", this.Properties.Palette.Buffer.ShaderView);
            shader.SetBySemantic("COLORCOUNT", this.Properties.Palette.Buffer.ElementCount);
            shader.SetBySemantic("OFFSET", this.Properties.Offset);
            shader.SetBySemantic("DIVIDER", this.Properties.Divider);

            // Runs only after the count buffer, the writable color attribute and all four palette
            // values are bound. It dispatches over every particle with 64 as the argument, then
            // clears compute state.
            shader.ApplyPass(context, 0);
            particles.DispatchAll(context, 64);
            context.CleanUpCS();
        }
    }
}
