/*
 * Turns a 3D distance-field texture into a force on each particle on the GPU. It follows the same
 * pattern as the 2D version: setters fill a CPU-side struct, and Apply adds the three-axis texel
 * size, uploads the struct to constant slot 0, binds the volume and a sampler, dispatches, then
 * unbinds the volume. If ForceField is null, Apply does nothing.
 */
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class DistanceFieldTexture3d : IParticleBehaviour, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        DistanceForceFieldShaders shaders;

        data bufferData;
        DynamicConstantBuffer cbuffer;

        public Texture3dReadView ForceField;
        public SharpDX.Direct3D11.SamplerState Sampler;

        public float Strength { set => bufferData.FieldStrength = value; }
        /// <summary>
        /// Transposed on assignment so the shader reads the matrix in its own major order; the
        /// struct never holds the untransposed value.
        /// </summary>
        public Matrix Transform { set => bufferData.fieldTransform = Matrix.Transpose(value); }
        public float MaxDistance { set => bufferData.MaxDist = value; }
        public float Gamma { set => bufferData.FieldGamma = value; }

        public ParticleBehaviourKind Kind => ParticleBehaviourKind.ForceField;
        public bool Enabled { get; set; }
        public string Name => "Distance Force Field 3d";
        public BindingRequirements? BindingRequirements { get => new BindingRequirements(ParticleAttribute.Position, ParticleAttribute.Force, true); }

        public DistanceFieldTexture3d(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DistanceForceFieldShaders>(SchaderCollectionStorage.PreferShared);
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            // A null texture skips the whole pass, including the constant buffer write, so setter
            // changes wait until a texture is present.
            if (ForceField == null)
                return;

            // Texel size per axis; for example, a 64×64×32 volume gives 1/64, 1/64 and 1/32.
            bufferData.invTextureSize.X = 1f / ForceField.Size.X;
            bufferData.invTextureSize.Y = 1f / ForceField.Size.Y;
            bufferData.invTextureSize.Z = 1f / ForceField.Size.Z;

            graphicsContext.SetComputeState(shaders.GetShader3d(behaviourContext.ApplyOnSelection));
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTextureReadView(ForceField, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);

            // A caller-provided sampler takes priority; otherwise the device's linear-wrap preset
            // fills sampler slot 0.
            if (Sampler != null)
                graphicsContext.ResourceBindings.AttachSampler(Sampler, 0, ResourceBindingStageFlags.Compute);
            else
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Compute);

            behaviourContext.DispatchAll(graphicsContext);
            // Clears the read slot once the dispatch is recorded, so the volume is not left bound
            // to the compute stage.
            graphicsContext.ResourceBindings.DetachResourceReadView(behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            cbuffer.Dispose();
        }

        /// <summary>
        /// The Vector3 texel size and FieldStrength together fill the 16-byte row after the matrix;
        /// the field order must match the shader.
        /// </summary>
        struct data
        {
            public Matrix fieldTransform;
            public Vector3 invTextureSize;

            public float FieldStrength;
            public float MaxDist;
            public float FieldGamma;
        }
    }
}
