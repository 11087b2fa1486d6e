using EvveTo.Particles;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Core;
using SeldaVik.DX11.Helpers;
using SeldaVik.DX11.Resources;


using SharpDX;
using EvveTo;

namespace SeldaVik.DX11.Nodes
{
    /// <summary>
    /// Emitter that spawns particles from a structured geometry under a transform, using the
    /// ModelEmitter shader.
    /// </summary>
    public class TesselatedGeometryEmitter : AbstractParticleEmitter<TesselatedGeometryEmitter.GeometryEmitterProperties>
    {

        public StructuredGeometry Geometry { get; set; }
        public Matrix Transform { get; set; }

        protected override string ShaderName
        {
            get
            {
                return "ModelEmitter";
            }
        }

        public TesselatedGeometryEmitter()
        {
            Properties = new GeometryEmitterProperties();    
        }
        

        protected override void OnInitialize()
        {
            
        }
        public class GeometryEmitterProperties : ParticleEmitterProperties
        {
            public float MinSize { get; set; }
            public float MaxSize { get; set; }

            public float MinTessel { get; set; }
            public float MaxTessel { get; set; }

            public float VelocityScale { get; set; }

            public Color4 Color { get; set; }

            /// <summary>
            /// Defaults: sizes range from 0.1 to 20, tessellation from 1 to 8, velocity is unscaled
            /// and colour is white.
            /// </summary>
            public GeometryEmitterProperties()
            {
                this.MinSize = 0.1f;
                this.MaxSize = 20f;
                this.MinTessel = 1.0f;
                this.MaxTessel = 8.0f;
                this.VelocityScale = 1f;
                this.Color = Color4.White;
            }

        }
    }
}
