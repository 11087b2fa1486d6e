/*
 * Deferred render-object node for sprites that tracks a connected particle system and a compute
 * geometry object and keeps a camera constant buffer current. Initialized registers handlers for
 * both interfaces and wires the sink events that store or clear them. It also exposes the
 * Properties fields as node properties and creates the constant buffer on the render device. On
 * each render, OnRender fills CameraData from the active camera and the Radius property and
 * uploads it. Dispose releases the buffer after the base cleanup.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;

using SharpDX;

using FeralTic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;


using SeldaVik.DX11.SceneGraph;
using SeldaVik.API.DX11;
using SeldaVik.API;

using SeldaVik.DX11.Interfaces;


namespace EvveTo.Nodes
{
    [SceneGraphNode(Name = "SpriteRenderer", Category = "RenderObjects", SubCategory="Deffered", SystemName = "flt.dx11.scene.renderobjects.sprites")]
    public class SpriteRendererNode : SceneGraphRenderObjectNode
    {
        /// <summary>
        /// Fields registered with the container as node properties; their initializers are the
        /// defaults.
        /// </summary>
        class Properties
        {
            public float Radius = 0.1f;
            public Color4 Color = Color4.White;
            public float Roughness = 0.5f;
            public float Reflectivity = 1f;
            public bool InvertNormals = false;
            public bool EnableAlphaClip = true;
            public float AlphaClipValue = 0.5f;
        }
        private Properties props = new Properties();

        private IParticleSystemObject particles;
        private IComputeGeometryObject compute;

        /// <summary>
        /// Created in Initialized, refilled from cameraData on every render and disposed in
        /// Dispose.
        /// </summary>
        private ConstantBuffer<CameraData> cbCamera;
        private CameraData cameraData;



        protected override void Initialized()
        {
            this.Container.AddHandler<IParticleSystemObject>(false);
            this.Container.AddHandler<IComputeGeometryObject>(false);
            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            Container.RegisterProperties<Properties>(props);
            cbCamera = new ConstantBuffer<CameraData>((DxDevice)Container.RenderDevice);
        }

        protected override void OnUpdate(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
        }
        protected override void OnRender(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            //Paramter cb camera
            cameraData.view = Matrix.Transpose(settings.ActiveCamera.View);
            // Matrices are transposed before upload, which turns SharpDX's row-major matrices into
            // the column-major layout that HLSL constant buffers use by default.
            cameraData.viewInverse = Matrix.Transpose(Matrix.Invert(settings.ActiveCamera.View));
            cameraData.radius = this.props.Radius;

            // Row-vector order: the world transform is applied first, then the camera
            // view-projection.
            cameraData.wvp = settings.World * settings.ActiveCamera.ViewProjection;
            cameraData.wvp.Transpose();
            
            cbCamera.Update(settings.RenderContext, ref cameraData);
        }



        public override void Dispose()
        {
            base.Dispose();
            cbCamera.Dispose();
        }


        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                this.particles = null;
            }
            if (instance is IComputeGeometryObject)
            {
                this.compute = null;
            }
        }
        /// <summary>
        /// The two checks are independent, so an object implementing both interfaces is stored in
        /// both fields.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                this.particles = (IParticleSystemObject)instance;
            }
            if (instance is IComputeGeometryObject)
            {
                this.compute = (IComputeGeometryObject)instance;
            }
        }

        /// <summary>
        /// Sequential layout with 4-byte packing places the three 64-byte matrices and then the
        /// radius in declaration order, 196 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct CameraData
        {
            public Matrix view;
            public Matrix viewInverse;
            public Matrix wvp;
            public float radius;
        }
    }
}
