/*
 * Acts as a sphere collider for GPU particles. The sphere and restitution setters change a
 * CPU-side copy, and Apply uploads it to a constant buffer at slot 0 and runs the sphere shader
 * from the shared ray-collider collection through the collider context's DispatchAll.
 */
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class SphereCollider
        : IParticleCollider
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        RayColliderShaders shaders;

        data bufferData;
        DynamicConstantBuffer cbuffer;

        public float Restitution { set => bufferData.Restitution = value; }
        public BoundingSphere Sphere { set => bufferData.sphere = value; }

        public string Name => "Sphere";
        public bool Enabled { get; set; }

        public SphereCollider(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<RayColliderShaders>();
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleColliderContext colliderContext)
        {
            // The steps run in a fixed order: shader, upload, bind, dispatch. Changes made through
            // the setters reach the GPU only at this upload.
            graphicsContext.SetComputeState(shaders.Sphere());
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
        /// The sphere's centre and radius fill one 16-byte register, and Restitution starts the
        /// next, matching the shader's constant-buffer layout.
        /// </summary>
        unsafe struct data
        {
            public BoundingSphere sphere;
            public float Restitution;
        }
    }
}
