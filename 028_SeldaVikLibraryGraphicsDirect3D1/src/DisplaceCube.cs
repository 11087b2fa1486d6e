/*
 * Displaces GPU geometry by sampling a cube texture. This stores the texture view and fills a
 * constant block with a transposed transform plus strength and power. Attach uploads the block,
 * binds it to compute constant slot 2, and binds the texture at slot 0. The shader function comes
 * from the cube displace file behind the shared displace declaration header.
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
    public class DisplaceCube : IDisplaceFunction
    {
        Direct3D11GraphicsDevice graphicsDevice;
        FileSystemProvider fileSystemProvider;

        DynamicConstantBuffer constantBuffer;
        Texture2dReadView cubeView;
        /// <summary>
        /// Starts as all zeros, so an Attach before This uploads a zero matrix with zero strength
        /// and power.
        /// </summary>
        cbuffer data;

        public DisplaceCube(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
        {
            if (ReferenceEquals(graphicsDevice, null)) throw new ArgumentNullException(nameof(graphicsDevice));
            if (ReferenceEquals(fileSystemProvider, null)) throw new ArgumentNullException(nameof(fileSystemProvider));

            this.graphicsDevice = graphicsDevice;
            this.fileSystemProvider = fileSystemProvider;
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();
        }

        public IShaderPart ShaderPart
        {
            get { return new FileSystemShaderPart(fileSystemProvider.GetFileSystem(FileSystemType.Shaders), "displace_function_declaration.fxh", new UPath("/shaders/hlsl/library/displacers/DisplaceCubeTexture.fx")); }
        }

        public string FunctionName
        {
            get { return "DisplaceCube"; }
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.functions.displacers.displacecube",
            "DisplaceCube", "Displace", SubCategory = "Functions", Author = "daldetro", Help = "", HeaderKey = "displacefunction")]
        [Operator(false)]
        [SelfOutput]
        public void This(
            Texture2dReadView cubeView,
            Matrix transform, float strength = 1.0f, float power = 1.0f)
        {
            this.cubeView = cubeView;

            // SharpDX matrices are row-major, while HLSL reads constant-buffer matrices as
            // column-major by default. The transpose lets the shader use the transform as it was
            // given.
            data.Transform = Matrix.Transpose(transform);
            data.Strength = strength;
            data.Power = power;
        }

        public void Attach(GeometryModifierContext modifierContext)
        {
            var graphicsContext = modifierContext.GraphicsContext;

            graphicsContext.WriteConstantBuffer(constantBuffer, ref data);
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 2, ResourceBindingStageFlags.Compute);
            // The cube texture goes to texture slot 0. Unlike the curve displacer, this class
            // binds no sampler.
            graphicsContext.ResourceBindings.AttachTextureReadView(cubeView, 0, ResourceBindingStageFlags.Compute);
        }

        /// <summary>
        /// The 64-byte matrix fills four 16-byte registers. Strength and Power then take the first
        /// two floats of a fifth register, giving 72 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct cbuffer
        {
            public Matrix Transform;
            public float Strength;
            public float Power;
        }
    }
}
