/*
 * Emits one particle per vertex of an animated skinned mesh. The shared SkinnedPointEmission
 * helper chooses the shader technique and draws the mesh. This class checks that a mesh is
 * present, binds the particle buffers for write, and sets the transform and velocity scale. It
 * also keeps the input layout that the helper builds, reusing it across emits and disposing it
 * with the emitter. The node fills the texture and the transform before each emit.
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
    public class SkinnedGeometryEmitter : AbstractParticleEmitter<SkinnedGeometryEmitter.Props>
    {
        /// <summary>
        /// Modeltexture and Transform are marked Ignore, and the node's update callback sets them.
        /// </summary>
        public class Props : ParticleEmitterProperties
        {

            public float VelocityScale { get; set; }

            [Name("Emit Color")]
            public SharpDX.Color4 Emitcolor { get; set; }

            [Ignore]
            public IDxShaderResource Modeltexture { get; set; }

            [Ignore]
            public SDX.Matrix Transform { get; set; }

            public Props()
            {
                this.VelocityScale = 1.0f;
                // Identity is the starting transform, and it is the value the node falls back to
                // when no transform is connected.
                this.Transform = SDX.Matrix.Identity;

            }
        }

        /// <summary>
        /// Input layout that SkinnedPointEmission.Draw creates and replaces through ref. It is
        /// owned here and released in OnDispose.
        /// </summary>
        SD11.InputLayout layout;



        public IAnimatedSkinnedGeometry Geometry { get; set; }

        protected override string ShaderName
        {
            get { return "SkinnedGeometryEmitter"; }
        }

        public SkinnedGeometryEmitter()
        {
            this.Properties = new Props();
 
        }

        /// <summary>
        /// Creates nothing up front, because the layout is made during the first draw.
        /// </summary>
        protected override void OnInitialize()
        {
  
        }       

        /// <summary>
        /// The mesh the current layout was built for. It is passed by ref with the layout so the
        /// helper can tell when the layout must be rebuilt.
        /// </summary>
        private ISkinnedGeometry layoutGeometry;

        /// <summary>
        /// Draws every subset of the skinned mesh as points: the vertex shader skins each vertex and
        /// the pixel shader, rasterizing all points to one pixel, writes one particle per vertex
        /// after the ones already emitted, so the count is known here.
        /// </summary>
        protected override ParticleEmitterResult DoEmit(RenderContext context, ParticleEmitterContext emitterContext)
        {
            if (this.Geometry == null || this.Geometry.Geometry == null)
            {
                return ParticleEmitterResult.DidNotRun();
            }
            var attributes = ParticleAttribute.Position | ParticleAttribute.Velocity;
            // The helper may add to the attributes, for example colour, and the value it returns
            // is the set that is bound below.
            attributes = SkinnedPointEmission.SelectTechnique(this.ShaderInstance, emitterContext, attributes, this.Properties.Modeltexture, this.Properties.Emitcolor);

            emitterContext.ApplyCountBuffer(this.ShaderInstance);
            emitterContext.BindForWrite(this.ShaderInstance, attributes, false);

            // The transform is set before Draw so the draw uses it.
            this.ShaderInstance.SetBySemantic("TRANSFORM", this.Properties.Transform);
            this.ShaderInstance.SetBySemantic("VELOCITYSCALE", this.Properties.VelocityScale);
            int vertexCount = SkinnedPointEmission.Draw(context, this.ShaderInstance, this.Geometry, ref this.layout, ref this.layoutGeometry);

            // The checked cast throws OverflowException if the helper returns a negative count, so
            // no wrapped value can be reported.
            return ParticleEmitterResult.Static(checked((uint)vertexCount));
        }

        /// <summary>
        /// Lets the base class dispose first, then releases the layout. Nulling it makes a second
        /// dispose do nothing.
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
