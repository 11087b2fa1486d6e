using SDX=SharpDX;
using SD11 = SharpDX.Direct3D11;

using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using SeldaVik.Core.DX11.Interfaces;

using EvveTo.Particles;
using EvveTo;

using SeldaVik.Core.Maths.Generators;




namespace SeldaVik.DX11.Nodes
{
    /// <summary>
    /// Skinned-mesh emitter with size and tessellation ranges, sampling points through a
    /// barycentric coordinate table.
    /// </summary>
    public class TesselatedSkinnedGeometryEmitter : AbstractParticleEmitter<TesselatedSkinnedGeometryEmitter.Props>
    {
        public class Props : ParticleEmitterProperties
        {
            public float VelocityScale { get; set; }

            public float MinSize { get; set; }
            public float MaxSize { get; set; }

            public float MinTessel { get; set; }
            public float MaxTessel { get; set; }


            [SeldaVik.Core.Attributes.Name("Emit Color")]
            public SharpDX.Color4 Emitcolor { get; set; }

            [SeldaVik.Core.Attributes.Ignore]
            public IDxShaderResource Modeltexture { get; set; }

            [SeldaVik.Core.Attributes.Ignore]
            public SDX.Matrix Transform { get; set; }

            /// <summary>
            /// Defaults: sizes from 0.1 to 20, tessellation from 1 to 8, identity transform.
            /// </summary>
            public Props()
            {
                this.VelocityScale = 1.0f;
                this.MinSize = 0.1f;
                this.MaxSize = 20.0f;

                this.MinTessel = 1.0f;
                this.MaxTessel = 8.0f;
                this.Transform = SDX.Matrix.Identity;

            }
        }

        SD11.InputLayout layout;

        DX11StructuredBuffer baryBuffer;


        public IAnimatedSkinnedGeometry Geometry { get; set; }

        protected override string ShaderName
        {
            get { return "SkinnedGeometryEmitterTess"; }
        }

        public TesselatedSkinnedGeometryEmitter()
        {
            this.Properties = new Props();
 
        }

        protected override void OnInitialize()
        {

            // Builds 65536 barycentric coordinates once at initialization and uploads them as an
            // immutable Vector3 buffer.
            var mcodes = BarycentricGenerator.Generate(0, 65536);
            this.baryBuffer = DX11StructuredBuffer.CreateImmutable<SharpDX.Vector3>(this.device, mcodes);
        }       
    }
}
