/*
 * Emits particles from a geometry by handing the emitter's geometry, transform and property values
 * to TesselatedGeometryEmission, which binds them to the shader instance and then dispatches it.
 * Geometry and Transform are set from outside before each emit. When binding fails, DoEmit skips
 * the dispatch and reports that it did not run.
 */
using EvveTo.Particles;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.DX11.Rendering;


using SharpDX;
using EvveTo;

namespace SeldaVik.DX11.Nodes
{
    public class TesselatedGeometryEmitter : AbstractParticleEmitter<TesselatedGeometryEmitter.GeometryEmitterProperties>
    {

        /// <summary>
        /// Passed unchanged to both Bind and Dispatch, so the same geometry drives the bound data
        /// and the dispatch.
        /// </summary>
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
            // Properties are created with the defaults below as soon as the emitter exists,
            // because the owning node registers this object right after construction.
            Properties = new GeometryEmitterProperties();    
        }
        

        protected override void OnInitialize()
        {
            
        }

        /// <summary>
        /// One thread per index of the geometry; each triangle emits between MinTessel and MaxTessel
        /// particles, so the emitted count is read back from the position counter.
        /// </summary>
        protected override ParticleEmitterResult DoEmit(RenderContext context, ParticleEmitterContext emitterContext)
        {
            var p = this.Properties;
            // A false result from Bind stops emission before anything is dispatched.
            if (!TesselatedGeometryEmission.Bind(this.ShaderInstance, emitterContext, this.Geometry, this.Transform, p.Color, p.MinSize, p.MaxSize, p.MinTessel, p.MaxTessel, p.VelocityScale))
            {
                return ParticleEmitterResult.DidNotRun();
            }
            return TesselatedGeometryEmission.Dispatch(context, this.ShaderInstance, emitterContext, this.Geometry);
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
            /// The defaults give sizes from 0.1 to 20, tessellation from 1 to 8, unscaled velocity
            /// and white colour.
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
