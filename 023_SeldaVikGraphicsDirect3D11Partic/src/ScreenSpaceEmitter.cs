/*
 * Emits one particle per pixel of an input texture in a single compute dispatch, using a depth
 * texture and, optionally, normal and custom-ID textures. The constructor acquires the shader
 * collection and two constant buffers, one for emitter data and one for camera data. Emit chooses
 * a shader variant from the attributes the binder offers and the textures present, uploads both
 * buffers, binds four texture slots, dispatches with a 16 by 16 size and then unbinds. Dispose
 * frees the buffers and returns the shaders.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Interop;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ScreenSpaceEmitter : IParticleEmitter, System.IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        public int                      EmitterID;
        public Texture2dReadView        InputTexture;
        public Texture2dReadView        NormalTexture;
        public Texture2dReadView        DepthTexture;
        public Texture2dReadView        CustomIdTexture;
        /// <summary>
        /// When null, Emit takes its camera data from Camera.Default.
        /// </summary>
        public Camera                   camera;
        public string                   Name { get { return "Screen Space"; } }
        
        public bool                     Enabled = true;

        private ScreenSpaceEmitterShaders shaders;

        /// <summary>
        /// Callers set the fields Emit does not fill; Emit overwrites the texture resolution fields
        /// on every call.
        /// </summary>
        public data bufferData;
        private DynamicConstantBuffer cbuffer;
        private DynamicConstantBuffer cameraBuffer;
        private CameraConstantBuffer  camData;

        public enum EmitMode{
            All = 0,
            Fixed = 1
        }

        public ScreenSpaceEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ScreenSpaceEmitterShaders>();
            this.cbuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
            this.cameraBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<CameraConstantBuffer>();
        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            // NormalTexture and CustomIdTexture may be null; they only decide whether the matching
            // attributes are written below.
            if (this.InputTexture == null || this.DepthTexture == null|| !Enabled)
                return ParticleEmitterResult.DidNotRun();

            // Transposes the stored field for upload; it is transposed back once the constant
            // buffer has been written, so the stored value stays as assigned.
            bufferData.Transform = Matrix.Transpose(bufferData.Transform);
            bufferData.TextureResolutionX = (uint)this.InputTexture.Size.Width;
            bufferData.TextureResolutionY = (uint)this.InputTexture.Size.Height;
            // For example, a 1920 by 1080 input gives inverse sizes of about 0.00052 and 0.00093.
            bufferData.InvTextureResolution = new Vector2(1.0f / InputTexture.Size.Width, 1.0f / InputTexture.Size.Height);

            (this.camera != null ? camera : Camera.Default).SetConstantBuffer(ref camData, true);

            bool hasInitialPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            bool hasColor = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color);
            // Normals and custom IDs are written only when the binder has the attribute and the
            // matching texture is set, so a missing texture silently drops that attribute from the
            // result.
            bool hasNormals = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Normals) && this.NormalTexture != null;
            bool hasEmitterID = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);
            bool hasCustom = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Custom) && this.CustomIdTexture != null;

            var attributes = ParticleAttribute.Position | ParticleAttribute.Velocity;
            if(hasColor)
                attributes |= ParticleAttribute.Color;
            if(hasNormals)
                attributes |= ParticleAttribute.Normals;
            if (hasEmitterID)
                attributes |= ParticleAttribute.EmitterID;
            if (hasInitialPosition)
                attributes |= ParticleAttribute.InitialPosition;
            if (hasCustom)
                attributes |= ParticleAttribute.Custom;


            var shader = shaders.GetEmitter(hasInitialPosition, hasEmitterID, hasColor, hasNormals, hasCustom);
            graphicsContext.SetComputeState(shader);

            // Attribute buffers are bound for writing before any data is uploaded, and the binder
            // is disposed only after the read views have been detached.
            var binder = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributes, 0);

            graphicsContext.WriteConstantBuffer(this.cbuffer, ref bufferData);
            bufferData.Transform = Matrix.Transpose(bufferData.Transform);
            graphicsContext.WriteConstantBuffer(this.cameraBuffer, ref camData);

            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cameraBuffer, 12, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTextureReadView(this.InputTexture, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTextureReadView(this.NormalTexture, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTextureReadView(this.DepthTexture, 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTextureReadView(this.CustomIdTexture, 3, ResourceBindingStageFlags.Compute);

            // Dispatches over the input texture size with 16 by 16 given as the tile size.
            graphicsContext.DispatchXY(InputTexture.Size, new Size2(16, 16));

            // Texture slots 0 to 3 are detached before the attribute write bindings are released.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Compute);
            binder.Dispose();

            // The count is one per input pixel, so a 1280 by 720 input reports 921600 particles.
            return ParticleEmitterResult.Static(
                (uint)(InputTexture.Size.Width * InputTexture.Size.Height),
                attributes);
        }

        /// <summary>
        /// Sequential layout for the constant buffer: the matrix takes 64 bytes and baseColor 16,
        /// the two resolutions and the inverse pair fill one 16-byte row, and EmitterID follows.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public struct data
        {
            public Matrix Transform;
            public Color4 baseColor;
            public uint TextureResolutionX;
            public uint TextureResolutionY;
            public Vector2 InvTextureResolution;
            public uint EmitterID;
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref this.cbuffer);
            Utilities.SafeDispose(ref this.cameraBuffer);
            graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
