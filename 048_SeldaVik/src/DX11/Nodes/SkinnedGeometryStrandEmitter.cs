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
    /// Skinned-mesh emitter that grows strands; resolution and distance are node-editable
    /// properties.
    /// </summary>
    public class SkinnedGeometryStrandEmitter : AbstractParticleEmitter<SkinnedGeometryStrandEmitter.Props>
    {
        public class Props : ParticleEmitterProperties
        {
            public float VelocityScale { get; set; }

            [Name("Emit Color")]
            public SharpDX.Color4 Emitcolor { get; set; }

            [Name("Strand Resolution")]
            public int StrandResolution { get; set; }

            [Name("Strand Distance")]
            public float StrandDistance { get; set; }

            [Ignore]
            public IDxShaderResource Modeltexture { get; set; }

            /// <summary>
            /// StrandResolution and StrandDistance have no defaults here and start at zero until
            /// they are edited.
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
            get { return "SkinnedGeometryStrandEmitter"; }
        }

        public SkinnedGeometryStrandEmitter()
        {
            this.Properties = new Props();
        }

        protected override void OnInitialize()
        {
 
        }
    }
}
