/*
 * Displaces GPU geometry by a curve stored in a one-dimensional texture. This keeps the texture
 * and packs offset, scale and strength into a small constant block. Attach uploads the block and
 * binds the block, the texture and a linear sampler to the compute stage for the shader function
 * named by FunctionName. Attach needs This to have supplied a texture first; until then the block
 * holds zeros.
 */
using System.ComponentModel.Composition;

using SeldaVik.Core;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Core.IO;

using Zio;
using SharpDX;
using System.Runtime.InteropServices;
using SharpDX.Mathematics.Interop;
using SeldaVik.Runtime.Attributes;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class DisplaceAxis : IDisplaceFunction
    {
        Direct3D11GraphicsDevice graphicsDevice;
        DynamicConstantBuffer constantBuffer;
        FileSystemProvider fileSystemProvider;

        Texture1dReadView curveTexture;
        /// <summary>
        /// Holds the three scalars from This until Attach uploads them.
        /// </summary>
        cbuffer cb = new cbuffer();

        public DisplaceAxis(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
        {
            if (ReferenceEquals(graphicsDevice, null)) throw new ArgumentNullException(nameof(graphicsDevice));
            if (ReferenceEquals(fileSystemProvider, null)) throw new ArgumentNullException(nameof(fileSystemProvider));
            
            this.graphicsDevice = graphicsDevice;
            this.fileSystemProvider = fileSystemProvider;
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();
        }

        public IShaderPart ShaderPart
        {
            get { return new FileSystemShaderPart(fileSystemProvider.GetFileSystem(FileSystemType.Shaders), "displace_function_declaration.fxh", new UPath("/shaders/hlsl/library/displacers/DisplaceTextureAxis.fx")); }
        }

        public string FunctionName
        {
            get { return "DisplaceAxisY"; }
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.functions.displacers.curvey",
            "CurveY", "Displace", SubCategory = "Functions", Author = "daldetro", Help = "", HeaderKey = "displacefunction")]
        [Operator(false)]
        [SelfOutput]
        public void This(
            Texture1dReadView curveTexture,
            float offset, float scale = 1.0f, float strength = 1.0f)
        {
            this.curveTexture = curveTexture;

            cb.DisplaceOffset = offset;
            cb.DisplaceScale = scale;
            cb.DisplaceStrength = strength;
        }

        public void Attach(GeometryModifierContext modifierContext)
        {
            var graphicsContext = modifierContext.GraphicsContext;

            graphicsContext.WriteConstantBuffer(constantBuffer, ref cb);
            // Uses constant slot 2, which every displace function here uses. The texture goes to
            // slot 50 and the sampler to slot 0.
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTextureReadView(curveTexture, 50, ResourceBindingStageFlags.Compute);
            // Looks up the shared linear-filtering sampler preset on every attach and binds it to
            // sampler slot 0 of the compute stage.
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearBlackBorder), 0, ResourceBindingStageFlags.Compute);
        }

        /// <summary>
        /// Three floats make 12 bytes, which fit in one 16-byte constant register. Pack = 16 only
        /// caps field alignment at 16, so each float stays 4-byte aligned and the struct gets no
        /// padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 16)]
        private struct cbuffer
        {
            public float DisplaceOffset;
            public float DisplaceScale;
            public float DisplaceStrength;
        }
    }
}
