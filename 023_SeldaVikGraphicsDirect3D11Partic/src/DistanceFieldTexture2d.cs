/*
 * Turns a 2D distance-field texture into a force on each particle on the GPU. Property setters
 * write straight into a CPU-side struct. Apply fills in the texel size from the bound texture,
 * uploads the struct to constant slot 0, binds the texture at the context's first read slot and a
 * sampler at sampler slot 0, dispatches, and then unbinds the texture. With no texture set, Apply
 * does nothing.
 */
using SharpDX;
using SeldaVik.Core;
using SharpDX.Mathematics.Interop;
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class DistanceFieldTexture2d : IParticleBehaviour, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        DistanceForceFieldShaders shaders;

        data bufferData;
        DynamicConstantBuffer cbuffer;

        public Texture2dReadView ForceField;
        public SharpDX.Direct3D11.SamplerState Sampler;
        public float Strength { set => bufferData.FieldStrength = value; }
        /// <summary>
        /// Stored transposed, so the matrix reaches the shader-side constant buffer in the other
        /// major order from SharpDX's row-major layout.
        /// </summary>
        public Matrix Transform { set => bufferData.fieldTransform = Matrix.Transpose(value); }
        public float MaxDistance { set => bufferData.MaxDist = value; }
        public float Gamma { set => bufferData.FieldGamma = value; }

        public ParticleBehaviourKind Kind => ParticleBehaviourKind.ForceField;
        public bool Enabled { get; set; }
        public string Name => "Distance Force Field 2d";
        public BindingRequirements? BindingRequirements { get => new BindingRequirements(ParticleAttribute.Position, ParticleAttribute.Force, true); }

        public DistanceFieldTexture2d(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DistanceForceFieldShaders>(SchaderCollectionStorage.PreferShared);
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            // With no texture set, nothing is bound or dispatched and the particles' force is left
            // untouched.
            if (ForceField == null)
                return;

            // Recomputed on every call from the current texture, so swapping ForceField needs no
            // other update; for example, a 256-wide texture gives 1/256 = 0.00390625.
            bufferData.invTextureSize.X = 1f / ForceField.Size.Width;
            bufferData.invTextureSize.Y = 1f / ForceField.Size.Height;

            graphicsContext.SetComputeState(shaders.GetShader2d(behaviourContext.ApplyOnSelection));
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTextureReadView(ForceField, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);

            // Without a caller-supplied sampler, the device's shared linear-wrap preset is used,
            // so sampling beyond the texture's edges repeats it.
            if (Sampler != null)
                graphicsContext.ResourceBindings.AttachSampler(Sampler, 0, ResourceBindingStageFlags.Compute);
            else
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Compute);

            behaviourContext.DispatchAll(graphicsContext);
            // Unbinding the read slot after the dispatch keeps the texture from staying bound to
            // the compute stage for whatever runs next.
            graphicsContext.ResourceBindings.DetachResourceReadView(behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            cbuffer.Dispose();
        }

        /// <summary>
        /// Uploaded as one constant buffer: 64 bytes of matrix, then the texel size and three
        /// floats packed after it, so field order must match the shader's declaration.
        /// </summary>
        struct data
        {
            public Matrix fieldTransform;
            public Vector2 invTextureSize;

            public float FieldStrength;
            public float MaxDist;
            public float FieldGamma;
        }
    }
}
