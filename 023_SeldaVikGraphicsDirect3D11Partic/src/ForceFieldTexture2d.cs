/*
 * Samples a 2D vector-field texture at each particle's position on the GPU and writes the result,
 * scaled per axis, as force. Setters fill a CPU-side struct. Apply uploads it to constant slot 0,
 * binds the texture at the context's first read slot and a sampler at slot 0, dispatches, and then
 * unbinds the texture.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ForceFieldTexture2d : IParticleBehaviour, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        TextureForceFieldShaders shaders;

        data bufferData;
        DynamicConstantBuffer cbuffer;

        public Texture2dReadView ForceField;
        public SharpDX.Direct3D11.SamplerState Sampler;
        /// <summary>
        /// Separate scale factors for the field's two components; the value reaches the GPU on the
        /// next Apply.
        /// </summary>
        public Vector2 Strength { set => bufferData.fieldStrength = value; }
        /// <summary>
        /// Transposed when stored, so the shader receives the matrix in its own major order.
        /// </summary>
        public Matrix Transform { set => bufferData.fieldTransform = Matrix.Transpose(value); }

        public ParticleBehaviourKind Kind => ParticleBehaviourKind.ForceField;
        public bool Enabled { get; set; }
        public string Name => "Force Field 2d";
        public BindingRequirements? BindingRequirements { get => new BindingRequirements(ParticleAttribute.Position, ParticleAttribute.Force, true); }

        public ForceFieldTexture2d(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TextureForceFieldShaders>(SchaderCollectionStorage.PreferShared);
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            graphicsContext.SetComputeState(shaders.GetShader2d(behaviourContext.ApplyOnSelection));
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            // Unlike the distance-field behaviours, there is no early return, so ForceField is
            // bound as it is even when it has not been set.
            graphicsContext.ResourceBindings.AttachTextureReadView(ForceField, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);

            // With no caller sampler, the device's linear-wrap preset is attached at sampler slot
            // 0.
            if (Sampler != null)
                graphicsContext.ResourceBindings.AttachSampler(Sampler, 0, ResourceBindingStageFlags.Compute);
            else
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Compute);

            behaviourContext.DispatchAll(graphicsContext);
            // Frees the read slot after the dispatch so the texture does not stay bound to the
            // compute stage.
            graphicsContext.ResourceBindings.DetachResourceReadView(behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            cbuffer.Dispose();
        }

        /// <summary>
        /// A 64-byte matrix followed by two floats; the order must match the shader's constant
        /// buffer.
        /// </summary>
        struct data
        {
            public Matrix fieldTransform;
            public Vector2 fieldStrength;
        }
    }
}
