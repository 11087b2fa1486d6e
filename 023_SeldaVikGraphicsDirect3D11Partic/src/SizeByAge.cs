/*
 * Resizes particles by age in the post-integrate stage. SizeByAgeShaders holds three sets of
 * compute variants: a linear one, one that samples a single curve, and one that samples a curve
 * array. Each set is indexed by the selection flag. On Apply, SizeByAge picks a set according to
 * whether CurveTexture is assigned and how many array slices it has. It binds the texture and
 * sampler when there is a curve, uploads speed, multiplier and curve count to a constant buffer at
 * slot 0, and dispatches. It then unbinds the texture slot if it bound one.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection(
       name: "Particles : size by age",
       storage: SchaderCollectionStorage.Default)]
    public class SizeByAgeShaders : IDisposable
    {
        [ShaderDescriptor(
            path: "/fx/particles/behaviours/postintegrate//SizeByAge.fx",
            entryPoint: "CS",
            shaderType: ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] cs;

        [ShaderDescriptor(
            path: "/fx/particles/behaviours/postintegrate//SizeByAge.fx",
            entryPoint: "CS_Curve",
            shaderType: ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] cs_curve;

        [ShaderDescriptor(
            path: "/fx/particles/behaviours/postintegrate//SizeByAge.fx",
            entryPoint: "CS_CurveArray",
            shaderType: ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] cs_curveArray;

        /// <summary>
        /// This returns the CS entry point variant, used when no curve texture is assigned.
        /// </summary>
        public ComputeShaderResource GetLinearShader(bool useSelection)
        {
            var index = useSelection ?1 :0;
            return cs[index];
        }

        /// <summary>
        /// This returns the CS_Curve variant, used for a curve texture with a single slice.
        /// </summary>
        public ComputeShaderResource GetCurveShader(bool useSelection)
        {
            var index = useSelection ? 1 : 0;
            return cs_curve[index];
        }

        /// <summary>
        /// This returns the CS_CurveArray variant, used when the curve texture has more than one
        /// slice.
        /// </summary>
        public ComputeShaderResource GetCurveArrayShader(bool useSelection)
        {
            var index = useSelection ? 1 : 0;
            return cs_curveArray[index];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs);
            Utilities.SafeDisposeAll(cs_curve);
            Utilities.SafeDisposeAll(cs_curveArray);
        }
    }


    public class SizeByAge : IParticleBehaviour, IDisposable
    {
        /// <summary>
        /// This is write-only and only changes the CPU copy. The new value reaches the GPU at the
        /// next Apply.
        /// </summary>
        public float Speed
        {
            set { bufferData.speed = value; }
        }
        public float Multiplier
        {
            set { bufferData.multiplier = value; }
        }



        /// <summary>
        /// This mirrors the shader's constant buffer: speed at byte offset 0, multiplier at 4 and
        /// curveCount at 8. Field order must match the shader side.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack =16)]
        private struct data
        {
            public float speed;
            public float multiplier;

            /// <summary>
            /// This is not set by callers. Apply fills it from the curve texture's array size
            /// before the upload.
            /// </summary>
            public UInt32 curveCount;
        }

        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private SizeByAgeShaders shaders;

        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// When this is null the linear shader is used. When it is set, its slice count chooses
        /// between the single-curve and curve-array shaders.
        /// </summary>
        public Texture1dReadView CurveTexture;
        /// <summary>
        /// This is bound to compute sampler slot 0 whenever CurveTexture is set.
        /// </summary>
        public SamplerState CurveSampler;


        public ParticleBehaviourKind Kind => ParticleBehaviourKind.PostIntegrate;
        public bool Enabled { get; set; }
        public string Name => "Size By Age";
        /// <summary>
        /// A new instance is returned on each read. It pairs Age with Size.
        /// </summary>
        public BindingRequirements? BindingRequirements
        {
            get
            {
                return new BindingRequirements(
                    ParticleAttribute.Age,
                    ParticleAttribute.Size,
                    true);
            }
        }

        public SizeByAge(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // The shader collection is borrowed as PreferShared, so Dispose hands it back to the
            // factory. The constant buffer is owned by this instance and is disposed directly.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SizeByAgeShaders>(SchaderCollectionStorage.PreferShared);

            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Utilities.SafeDispose(ref cbuffer);
        }
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {

            if (this.CurveTexture != null)
            {
                // The slice count comes from the texture behind the view. For example, a texture
                // array of 4 curves gives curveCount 4 and the CS_CurveArray shader, while a
                // single texture with ArraySize 1 gives CS_Curve.
                bufferData.curveCount = (UInt32)this.CurveTexture.ParentTexture.Description.ArraySize;

                if (bufferData.curveCount > 1)
                {
                    graphicsContext.SetComputeState(shaders.GetCurveArrayShader(behaviourContext.ApplyOnSelection));

                }
                else
                {
                    graphicsContext.SetComputeState(shaders.GetCurveShader(behaviourContext.ApplyOnSelection));

                }

                // The curve texture takes StartReadSlot, the first read slot the behaviour context
                // leaves free.
                graphicsContext.ResourceBindings.AttachTextureReadView(this.CurveTexture, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
                graphicsContext.ResourceBindings.AttachSampler(CurveSampler, 0, ResourceBindingStageFlags.Compute);

            }
            else
            {
                graphicsContext.SetComputeState(shaders.GetLinearShader(behaviourContext.ApplyOnSelection));

            }

            // The upload happens after curveCount is filled in, so the shader sees the slice count
            // for this pass.
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);

            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            behaviourContext.DispatchAll(graphicsContext);

            // Only the texture slot is detached, and only when it was bound above. The sampler and
            // the constant buffer stay bound.
            if (this.CurveTexture != null)
            {
                graphicsContext.ResourceBindings.DetachResourceReadView(behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);

            }
        }
    }

}
