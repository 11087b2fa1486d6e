/*
 * Grows a strand of particles from each vertex of an animated skinned mesh. The
 * SkinnedPointEmission helper chooses the technique and draws the mesh. This class checks for
 * geometry and a strand counter, binds the particle buffers and the strand settings, and
 * multiplies the drawn vertex count by the strand resolution. The helper's input layout is kept
 * across emits and disposed with the emitter.
 */
using SDX=SharpDX;
using SD11 = SharpDX.Direct3D11;

using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using SeldaVik.Core.DX11.Interfaces;

using EvveTo.Particles;
using EvveTo;
using SeldaVik.Core.Attributes;

namespace SeldaVik.DX11.Nodes
{
    public class SkinnedGeometryStrandEmitter : AbstractParticleEmitter<SkinnedGeometryStrandEmitter.Props>
    {
        /// <summary>
        /// Only VelocityScale gets a default. StrandResolution stays 0 and StrandDistance stays 0
        /// until they are set, and with StrandResolution 0 every emit reports 0 particles.
        /// </summary>
        public class Props : ParticleEmitterProperties
        {
            public float VelocityScale { get; set; }

            [Name("Emit Color")]
            public SharpDX.Color4 Emitcolor { get; set; }

            [Name("Strand Resolution")]
            public int StrandResolution { get; set; }

            [Name("Strand Distance")]
            public float StrandDistance { get; set; }

            /// <summary>
            /// Marked Ignore, and the node's update callback sets it.
            /// </summary>
            [Ignore]
            public IDxShaderResource Modeltexture { get; set; }

            public Props()
            {
                this.VelocityScale = 1.0f;

            }
        }

        /// <summary>
        /// Input layout created and replaced by SkinnedPointEmission.Draw through ref, and released
        /// in OnDispose.
        /// </summary>
        SD11.InputLayout layout;

        public IAnimatedSkinnedGeometry Geometry { get; set; }

        protected override string ShaderName
        {
            get { return "SkinnedGeometryStrandEmitter"; }
        }

        public SkinnedGeometryStrandEmitter()
        {
            this.Properties = new Props();
        }

        /// <summary>
        /// Creates nothing, because the layout is built on the first draw.
        /// </summary>
        protected override void OnInitialize()
        {
 
        }

        /// <summary>
        /// The geometry the cached layout was built for, updated by the helper together with the
        /// layout.
        /// </summary>
        private ISkinnedGeometry layoutGeometry;

        /// <summary>
        /// Grows one strand of StrandResolution particles from every vertex of the skinned mesh,
        /// drawn as points after the ones already emitted. Strands need a per-particle strand
        /// counter; without one the emitter does not run.
        /// </summary>
        protected override ParticleEmitterResult DoEmit(RenderContext context, ParticleEmitterContext emitterContext)
        {
            if (this.Geometry == null || this.Geometry.Geometry == null)
            {
                return ParticleEmitterResult.DidNotRun();
            }
            if (!emitterContext.HasAttribute(ParticleAttribute.StrandCounter))
            {
                return ParticleEmitterResult.DidNotRun();
            }
            // Old position and the strand counter are written along with position and velocity.
            var attributes = ParticleAttribute.Position | ParticleAttribute.PositionOld | ParticleAttribute.Velocity | ParticleAttribute.StrandCounter;
            // The returned attribute set is the one bound for write.
            attributes = SkinnedPointEmission.SelectTechnique(this.ShaderInstance, emitterContext, attributes, this.Properties.Modeltexture, this.Properties.Emitcolor);

            emitterContext.ApplyCountBuffer(this.ShaderInstance);
            emitterContext.BindForWrite(this.ShaderInstance, attributes, false);

            this.ShaderInstance.SetBySemantic("VELOCITYSCALE", this.Properties.VelocityScale);
            this.ShaderInstance.SetBySemantic("STRANDRESOLUTION", this.Properties.StrandResolution);
            // The strand settings must be set before Draw, because the draw uses them.
            this.ShaderInstance.SetBySemantic("STRANDDISTANCE", this.Properties.StrandDistance);
            int vertexCount = SkinnedPointEmission.Draw(context, this.ShaderInstance, this.Geometry, ref this.layout, ref this.layoutGeometry);

            // Every vertex grows StrandResolution particles, e.g. 100 vertices at 8 gives 800.
            return ParticleEmitterResult.Static(checked((uint)(vertexCount * this.Properties.StrandResolution)));
        }

        /// <summary>
        /// Disposes the base class first, then the layout, and nulls it so a second call does
        /// nothing.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            if (this.layout != null)
            {
                this.layout.Dispose();
                this.layout = null;
            }
        }
    }
}
