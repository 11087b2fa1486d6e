/*
 * Emits particles from a tessellated mesh, repeated across depth slices, with a compute shader.
 * The node refreshes the connected geometry and the optional transform on each update. DoEmit lets
 * the shared TesselatedGeometryEmission helper bind the mesh, the transform and the common color,
 * size, tessellation and velocity values. It then adds the slice-specific variables and two fixed
 * tables made at initialization, and hands the dispatch and the result back to the helper. The
 * node refuses devices below feature level 11.1.
 */
using EvveTo.Particles;
using SeldaVik.API;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.DX11.Rendering;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using SeldaVik.DX11.SceneGraph;
using System;
using SeldaVik.DX11.Interfaces;
namespace SeldaVik.DX11.Nodes
{
    public class ZSliceGeometryEmitter : AbstractParticleEmitter<ZSliceGeometryEmitter.Props>
    {
        public class Props : ParticleEmitterProperties
        {
            /// <summary>
            /// Size, tessellation, velocity and color go to the shared helper; ZScale, ZSlices and
            /// InstanceSeed are set on this shader by semantic.
            /// </summary>
            public float MinSize { get; set; }
            public float MaxSize { get; set; }

            public float MinTessel { get; set; }
            public float MaxTessel { get; set; }

            public float VelocityScale { get; set; }
            public float ZScale { get; set; }


            public Color4 Color { get; set; }
            public int InstanceSeed { get; set; }

            public int ZSlices { get; set; }

            public Props()
            {
                MinSize = 0.1f;
                MaxSize = 20.0f;
                MinTessel = 1f;
                MaxTessel = 8f;
                VelocityScale = 1f;
                ZScale = 1f;
                Color = Color4.White;
                InstanceSeed = 0;
                ZSlices = 1;
            }
        }

        public StructuredGeometry Geometry { get; set; }
        public Matrix Transform { get; set; }

        protected override string ShaderName { get { return "ZSliceEmitter"; } }

        public ZSliceGeometryEmitter()
        {
            Properties = new Props();
        }

        private DX11StructuredBuffer zBuffer;
        private DX11StructuredBuffer baryBuffer;

        protected override void OnInitialize()
        {
            // A random float table and a barycentric table are built once and never change; each
            // is sent together with its element count.
            var arr = SeldaVik.Core.Maths.Generators.RandomGenerator.GenerateFloat(1024 * 8, 5, 1f, 0f);
            zBuffer = DX11StructuredBuffer.CreateImmutable(device, arr);

            var barr = SeldaVik.Core.Maths.Generators.BarycentricGenerator.Generate(0,8192);
            baryBuffer = DX11StructuredBuffer.CreateImmutable(device, barr);
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            zBuffer.Dispose();
            baryBuffer.Dispose();
        }

        /// <summary>
        /// One thread per index of the geometry; each triangle emits between MinTessel and MaxTessel
        /// points through the barycentric table, each repeated over ZSlices slices pushed along
        /// the triangle's normal by the random depth table times ZScale. The count is read back
        /// from the position counter.
        /// </summary>
        protected override ParticleEmitterResult DoEmit(RenderContext context, ParticleEmitterContext emitterContext)
        {
            var p = this.Properties;
            // When the helper returns false, the emit stops before any slice variable is set.
            if (!TesselatedGeometryEmission.Bind(this.ShaderInstance, emitterContext, this.Geometry, this.Transform, p.Color, p.MinSize, p.MaxSize, p.MinTessel, p.MaxTessel, p.VelocityScale))
            {
                return ParticleEmitterResult.DidNotRun();
            }
            // These are set after Bind and before Dispatch, so they are in place when the helper
            // runs the shader.
            this.ShaderInstance.SetBySemantic("ZSCALE", this.Properties.ZScale);
            this.ShaderInstance.SetBySemantic("ZSLICES", this.Properties.ZSlices);
            this.ShaderInstance.SetBySemantic("INSTANCESEED", this.Properties.InstanceSeed);
            this.ShaderInstance.SetBySemantic("ZBUFFER", this.zBuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("ZCOUNT", this.zBuffer.ElementCount);
            this.ShaderInstance.SetBySemantic("BARYBUFFER", this.baryBuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("BARYCOUNT", this.baryBuffer.ElementCount);
            return TesselatedGeometryEmission.Dispatch(context, this.ShaderInstance, emitterContext, this.Geometry);
        }
    }

    [SeldaVik.API.DX11.SceneGraphNodeAttribute(SystemName = "flt.dx11.sg.particles.emit.zgeometry", Category = "Particles", SubCategory = "Emitters", Name = "ZSliceEmitter")]
    public class ZSliceGeometryEmitterNode : AbstractParticleEmitterNode<ZSliceGeometryEmitter>
    {
        private Core.DX11.GenericHandler<IComputeGeometryObject> geometry;
        private Core.DX11.GenericHandler<ITransformObject> transform;

        /// <summary>
        /// The check runs at construction, so the node fails to be created on older devices instead
        /// of failing at emit time.
        /// </summary>
        public ZSliceGeometryEmitterNode(RenderDevice device)
        {
            if (!device.IsFeatureLevel11_1)
                throw new InvalidOperationException("This node only works on a Feature Level 11.1 device");
        }

        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            Emitter = new ZSliceGeometryEmitter();
            Emitter.Initialize(device, EffectManager.Instance);

            geometry = new Core.DX11.GenericHandler<IComputeGeometryObject>(Container, null);
            transform = new Core.DX11.GenericHandler<ITransformObject>(Container, null);
            
            Container.RegisterProperties<ZSliceGeometryEmitter.Props>(Emitter.Properties);

            Emitter.UpdateProperties = () =>
            {
                var props = Emitter.Properties;

                if (geometry.HasInterface)
                {
                    geometry.Interface.Update(null, null);
                    Emitter.Geometry = geometry.Interface.Geometry;
                    // Unlike the pixel emitter node, no previous transform is kept; without a
                    // transform, the mesh is emitted with identity.
                    Emitter.Transform = transform.HasInterface ? transform.Interface.Matrix : Matrix.Identity;
                }

                // Returns true only when the emitter is enabled and a geometry object is
                // connected.
                return Emitter.Properties.Enabled && geometry.HasInterface;
            };
        }
    }
}
