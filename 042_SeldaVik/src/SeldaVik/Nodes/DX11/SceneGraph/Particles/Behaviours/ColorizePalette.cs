/*
 * Binds particle and palette data to the ColorPaletteID compute shader and dispatches it over the
 * emitted particles. The properties carry an offset, a divider (default 1) and a palette. Apply
 * sets the color buffer's unordered view, the particle count, the palette buffer and its element
 * count, the offset and the divider by semantic, then applies pass 0, dispatches and cleans up.
 * Nothing runs when particle color is disabled or no palette is set.
 */
using SeldaVik.Core.DX11.Rendering;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using EvveTo;
using EvveTo.Particles;
using FeralTic.DX11;

namespace SeldaVik.Nodes.DX11.SceneGraph.Particles.Behaviours
{
    public class ColorizePalette : AbstractParticleBehaviour<ColorizePalette.ColorizePaletteProperties>
    {
        public class ColorizePaletteProperties : ParticleBehaviourProperties
        {
            public int Offset { get; set; }
            public int Divider { get; set; }

            [Ignore]
            public ColorPalette Palette { get; set; }

            public ColorizePaletteProperties()
            {
                this.Divider = 1;
                this.Offset = 0;
            }
        }

        protected override string ShaderName
        {
            get { return "ColorPaletteID"; }
        }

        public override bool AllowInPlace
        {
            get { return true; }
        }

        public override bool PreCollide
        {
            get { return false; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        public ColorizePalette()
        {
            this.Properties = new ColorizePaletteProperties();
        }

        public override void Apply(RenderContext context, ParticleSystem particles)
        {
            // Both empty branches make Apply a no-op: no shader state is bound, and no dispatch or
            // clean-up happens.
            if(!particles.Properties.EnableColor )
            {

            }
            else if (this.Properties.Palette == null)
            {

            }
            else
            {
                this.ShaderInstance.SetBySemantic("RWCOLORBUFFER", particles.ColorBuffer.UnorderedView);
                this.ShaderInstance.SetBySemantic("PARTICLECOUNT", particles.EmittedCount);
                this.ShaderInstance.SetBySemantic("COLORPALETTEBUFFER", this.Properties.Palette.Buffer.ShaderView);
                this.ShaderInstance.SetBySemantic("COLORCOUNT", this.Properties.Palette.Buffer.ElementCount);
                this.ShaderInstance.SetBySemantic("OFFSET",  Properties.Offset);
                this.ShaderInstance.SetBySemantic("DIVIDER", Properties.Divider);
                // Rounds up to whole groups of 64. For example, 100 particles give (100 + 63) / 64
                // = 2 groups, 64 give 1, and 0 give 0.
                int groups = (particles.EmittedCount + 63) / 64;

                this.ShaderInstance.ApplyPass(context, 0);


                context.Context.Dispatch(groups, 1, 1);

                context.CleanUpCS();
            }
        }
    }

}
