/*
 * Acts as a plane collider for GPU particles. Its setters change a CPU-side copy of the plane and
 * restitution, and Apply uploads that copy to a constant buffer at slot 0 and runs the plane
 * shader from the shared ray-collider collection through the collider context's DispatchAll.
 */
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class PlaneCollider
        : IParticleCollider
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        RayColliderShaders shaders;

        data bufferData;
        DynamicConstantBuffer cbuffer;

        public float Restitution { set => bufferData.Restitution = value; }
        public Plane Plane { set => bufferData.plane = value; }

        public string Name => "Plane";
        public bool Enabled { get; set; }

        public PlaneCollider(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<RayColliderShaders>();
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleColliderContext colliderContext)
        {
            // Changes made through the setters reach the GPU only here, so set the plane before
            // calling Apply.
            graphicsContext.SetComputeState(shaders.Plane());
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            colliderContext.DispatchAll(graphicsContext);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            cbuffer.Dispose();
        }

        /// <summary>
        /// The plane's four floats fill one 16-byte register, and Restitution starts the next,
        /// matching the shader's constant-buffer layout.
        /// </summary>
        unsafe struct data
        {
            public Plane plane;
            public float Restitution;
        }
    }
}
