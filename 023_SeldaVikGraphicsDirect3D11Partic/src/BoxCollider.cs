/*
 * Acts as a box collider for GPU particles. The setters only change a CPU-side copy of the box
 * bounds, transform and restitution, and Apply uploads that copy to a constant buffer and runs the
 * box compute shader through the collider context's DispatchAll. Values set between two Apply
 * calls therefore take effect only at the next Apply.
 */
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class BoxCollider
        : IParticleCollider
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        RayColliderShaders shaders;

        data bufferData;
        DynamicConstantBuffer cbuffer;

        public float Restitution { set => bufferData.Restitution = value; }
        public BoundingBox Box
        {
            set
            {
                bufferData.boundsMin = value.Minimum;
                bufferData.boundsMax = value.Maximum;
            }
        }
        public Matrix Transform
        {
            set
            {
                bufferData.boxTransform = Matrix.Transpose(value);
                Matrix.Invert(ref bufferData.boxTransform, out bufferData.boxTransformInverse);
            }
        }

        public string Name => "Box";
        public bool Enabled { get; set; }

        public BoxCollider(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<RayColliderShaders>();
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleColliderContext colliderContext)
        {
            // The order is fixed: select the shader, upload the current struct, bind it at slot 0,
            // then dispatch. If the upload were skipped, the shader would read whatever was last
            // written to the buffer.
            graphicsContext.SetComputeState(shaders.Box());
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            colliderContext.DispatchAll(graphicsContext);
        }

        public void Dispose()
        {
            // The shader collection comes from the device's factory, so it goes back through
            // Release rather than being disposed directly.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            cbuffer.Dispose();
        }

        unsafe struct data
        {
            public Matrix boxTransform;
            public Matrix boxTransformInverse;

            public Vector3 boundsMin;
            /// <summary>
            /// Under HLSL constant-buffer packing, a float3 cannot cross a 16-byte boundary. This
            /// filler float moves boundsMax to the next register, so the C# layout matches the
            /// shader's, and Restitution then fills the last slot of that register.
            /// </summary>
            float pad;
            public Vector3 boundsMax;

            public float Restitution;
        }
    }
}
