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
    /// <summary>
    /// Skinned-mesh emitter whose properties and geometry are set by its node; this class binds no
    /// buffers of its own.
    /// </summary>
    public class SkinnedGeometryEmitterID : AbstractParticleEmitter<SkinnedGeometryEmitterID.Props>
    {
        public class Props : ParticleEmitterProperties
        {

            public float VelocityScale { get; set; }

            [Name("Emit Color")]
            public SharpDX.Color4 Emitcolor { get; set; }

            [Ignore]
            public IDxShaderResource Modeltexture { get; set; }

            /// <summary>
            /// Only VelocityScale has a default; Emitcolor keeps its zero value until the node sets
            /// it.
            /// </summary>
            public Props()
            {
                this.VelocityScale = 1.0f;

            }
        }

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

        protected override void OnInitialize()
        {
  
        }       
    }
}
