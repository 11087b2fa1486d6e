/*
 * Emits one particle per vertex of an animated skinned mesh and records each vertex index as the
 * particle's MiscID. It works the same way as the plain skinned emitter but has no transform: the
 * SkinnedPointEmission helper chooses the technique and draws, and this class binds the particle
 * buffers and the velocity scale. The input layout the helper builds is kept across emits and
 * disposed with the emitter.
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
    public class SkinnedGeometryEmitterID : AbstractParticleEmitter<SkinnedGeometryEmitterID.Props>
    {
        /// <summary>
        /// Modeltexture is marked Ignore, and the node's update callback fills it. There is no
        /// Transform, so no TRANSFORM value is set.
        /// </summary>
        public class Props : ParticleEmitterProperties
        {

            public float VelocityScale { get; set; }

            [Name("Emit Color")]
            public SharpDX.Color4 Emitcolor { get; set; }

            [Ignore]
            public IDxShaderResource Modeltexture { get; set; }

            public Props()
            {
                this.VelocityScale = 1.0f;

            }
        }

        /// <summary>
        /// Created and replaced by SkinnedPointEmission.Draw through ref, and owned here until
        /// OnDispose.
        /// </summary>
        SD11.InputLayout layout;



        public IAnimatedSkinnedGeometry Geometry { get; set; }

        protected override string ShaderName
        {
            get { return "SkinnedGeometryEmitterID"; }
        }

        public SkinnedGeometryEmitterID()
        {
            this.Properties = new Props();
 
        }

        /// <summary>
        /// Allocates nothing, because the layout is built by the first draw.
        /// </summary>
        protected override void OnInitialize()
        {
  
        }       

        /// <summary>
        /// The geometry the cached layout matches. The helper updates it together with the layout.
        /// </summary>
        private ISkinnedGeometry layoutGeometry;

        /// <summary>
        /// Draws every subset of the skinned mesh as points, one particle per vertex after the ones
        /// already emitted, and writes the vertex index as the particle's MiscID so later
        /// behaviours can find the vertex again; a system without MiscID is not emitted into.
        /// </summary>
        protected override ParticleEmitterResult DoEmit(RenderContext context, ParticleEmitterContext emitterContext)
        {
            if (this.Geometry == null || this.Geometry.Geometry == null)
            {
                return ParticleEmitterResult.DidNotRun();
            }
            if (!emitterContext.HasAttribute(ParticleAttribute.MiscID))
            {
                return ParticleEmitterResult.DidNotRun();
            }
            // MiscID is always part of the written set here, which is why the attribute check
            // above must pass first.
            var attributes = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.MiscID;
            // The returned set, possibly widened by the helper, is what BindForWrite receives.
            attributes = SkinnedPointEmission.SelectTechnique(this.ShaderInstance, emitterContext, attributes, this.Properties.Modeltexture, this.Properties.Emitcolor);

            emitterContext.ApplyCountBuffer(this.ShaderInstance);
            emitterContext.BindForWrite(this.ShaderInstance, attributes, false);

            this.ShaderInstance.SetBySemantic("VELOCITYSCALE", this.Properties.VelocityScale);
            int vertexCount = SkinnedPointEmission.Draw(context, this.ShaderInstance, this.Geometry, ref this.layout, ref this.layoutGeometry);

            // A negative count from the helper makes the checked cast throw OverflowException.
            return ParticleEmitterResult.Static(checked((uint)vertexCount));
        }

        /// <summary>
        /// Disposes the base first, then the layout, and leaves the field null so a repeat call is
        /// harmless.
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
