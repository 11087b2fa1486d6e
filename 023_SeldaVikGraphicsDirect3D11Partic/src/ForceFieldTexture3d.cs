/*
 * Samples a 3D vector-field texture at each particle's position on the GPU and writes the result,
 * scaled per axis, as force. Setters write into a CPU-side struct. Apply uploads it to constant
 * slot 0, binds the volume at the context's first read slot and a sampler at slot 0, dispatches,
 * and then unbinds the volume.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ForceFieldTexture3d : IParticleBehaviour, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        TextureForceFieldShaders shaders;

        data bufferData;
        DynamicConstantBuffer cbuffer;

        public Texture3dReadView ForceField;
        public SharpDX.Direct3D11.SamplerState Sampler;
        /// <summary>
        /// Scale factors for the field's three components, applied on the next Apply.
        /// </summary>
        public Vector3 Strength { set => bufferData.fieldStrength = value; }
        /// <summary>
        /// Stored transposed so the shader reads it in its own major order.
        /// </summary>
        public Matrix Transform { set => bufferData.fieldTransform = Matrix.Transpose(value); }

        public ParticleBehaviourKind Kind => ParticleBehaviourKind.ForceField;
        public bool Enabled { get; set; }
        public string Name => "Force Field 3d";
        public BindingRequirements? BindingRequirements { get => new BindingRequirements(ParticleAttribute.Position, ParticleAttribute.Force, true); }

        public ForceFieldTexture3d(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TextureForceFieldShaders>(SchaderCollectionStorage.PreferShared);
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            graphicsContext.SetComputeState(shaders.GetShader3d(behaviourContext.ApplyOnSelection));
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            // ForceField is bound without a null check, unlike the distance-field variants.
            graphicsContext.ResourceBindings.AttachTextureReadView(ForceField, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);

            // A supplied sampler wins; otherwise the shared linear-wrap preset is used.
            if (Sampler != null)
                graphicsContext.ResourceBindings.AttachSampler(Sampler, 0, ResourceBindingStageFlags.Compute);
            else
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Compute);

            behaviourContext.DispatchAll(graphicsContext);
            // Clears the read slot after dispatch so later passes do not find the volume still
            // bound.
            graphicsContext.ResourceBindings.DetachResourceReadView(behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            cbuffer.Dispose();
        }

        /// <summary>
        /// A matrix followed by a Vector3; the order must match the shader's constant buffer.
        /// </summary>
        struct data
        {
            public Matrix fieldTransform;
            public Vector3 fieldStrength;
        }
    }
}
