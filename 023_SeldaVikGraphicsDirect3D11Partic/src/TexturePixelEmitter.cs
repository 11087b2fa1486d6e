/*
 * Emits one particle per pixel of a 2D texture in a single compute pass. Emit fills a constant
 * buffer with the transposed Transform, the texture size and its reciprocal, and the emitter ID.
 * It then dispatches over the texture in 8 by 8 groups and reports width times height particles.
 * The particle binder must store Color, or the pass does not run.
 */
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class TexturePixelEmitter : IParticleEmitter, System.IDisposable
    {
        /// <summary>
        /// Sequential layout matches the shader constant buffer; field order and types must stay in
        /// step.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct data
        {
            public Matrix Transform;
            public int w;
            public int h;
            public Vector2 invRes;
            public int EmitterID;
        };

        #region Internals

        Direct3D11GraphicsDevice graphicsDevice;

        public Texture2dReadView InputTexture;
        // shaders
        TexturePixelEmitterShaders shaders;
        // constant buffers
        data bufferData;
        DynamicConstantBuffer cbuffer;
        public int EmitterID;

        #endregion
        public string Name => "TexturePixel";

        public bool Enabled = true;
        /// <summary>
        /// Defaults to identity, so pixels are emitted without any extra transform unless the
        /// caller sets one.
        /// </summary>
        public Matrix Transform = Matrix.Identity;

        public TexturePixelEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexturePixelEmitterShaders>();
            // constant buffers
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            if (InputTexture == null || !Enabled)
                return ParticleEmitterResult.DidNotRun();

            // Transposed before upload to match HLSL's default column-major packing of matrices in
            // constant buffers.
            bufferData.Transform = Matrix.Transpose(Transform);
            bufferData.EmitterID = this.EmitterID;
            bufferData.w = InputTexture.Size.Width;
            bufferData.h = InputTexture.Size.Height;
            // Reciprocal resolution: for example, 256 by 128 gives (0.00390625, 0.0078125); a
            // zero-sized dimension would give infinity.
            bufferData.invRes = new Vector2(1.0f / (float)InputTexture.Size.Width, 1.0f / (float)InputTexture.Size.Height);

            bool IsInitialPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            bool IsColor = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color);
            bool IsEmitterID = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);

            // The constant data above is filled even when this check then skips the pass; every
            // variant writes Color, as the attribute mask below shows.
            if (!IsColor)
                return ParticleEmitterResult.DidNotRun();

            var attributes = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Color;
            if (IsEmitterID) attributes |= ParticleAttribute.EmitterID;
            if (IsInitialPosition) attributes |= ParticleAttribute.InitialPosition;

            var shader = shaders.GetEmitter(IsInitialPosition, IsEmitterID);

            graphicsContext.SetComputeState(shader);

            // bind write view
            var writeBinder = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributes, 0);

            // write constant buffer
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            // Attach read buffers
            graphicsContext.ResourceBindings.AttachTextureReadView(InputTexture, 0, ResourceBindingStageFlags.Compute);

            // Groups of 8 by 8 threads are laid over the texture size.
            graphicsContext.DispatchXY(InputTexture.Size, new Size2(8, 8));

            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 6, ResourceBindingStageFlags.Compute);

            // release write view
            writeBinder.Dispose();

            // The count is fixed by texture size whatever the pixels hold: for example, 256 by 128
            // reports 32768 particles.
            return ParticleEmitterResult.Static((uint)(InputTexture.Size.Width * InputTexture.Size.Height), attributes);
        }
        /// <summary>
        /// Releases only what the constructor created; InputTexture is assigned by the caller and
        /// is not released here.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref cbuffer);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
