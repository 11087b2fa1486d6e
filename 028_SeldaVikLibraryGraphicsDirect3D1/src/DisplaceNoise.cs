/*
 * Displaces GPU geometry with a noise function driven by the frequency, offset and amplitude given
 * to This. Attach uploads them as one constant block at compute slot 2, the slot every displace
 * function here uses. ShaderPart loads the noise displace source behind the shared displace
 * declaration header, and FunctionName gives the function it provides.
 */
using System.ComponentModel.Composition;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.IO;

using Zio;
using SharpDX;
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class DisplaceNoise : IDisplaceFunction
    {
        Direct3D11GraphicsDevice graphicsDevice;
        DynamicConstantBuffer constantBuffer;
        FileSystemProvider fileSystemProvider;

        /// <summary>
        /// The only state carried from This to Attach. It holds zeros until This runs, so if Attach
        /// comes first it uploads a frequency of (0, 0, 0).
        /// </summary>
        cbDisplaceNoise cb = new cbDisplaceNoise();

        public DisplaceNoise(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
        {
            if (ReferenceEquals(graphicsDevice, null)) throw new ArgumentNullException(nameof(graphicsDevice));
            if (ReferenceEquals(fileSystemProvider, null)) throw new ArgumentNullException(nameof(fileSystemProvider));
            
            this.graphicsDevice = graphicsDevice;
            this.fileSystemProvider = fileSystemProvider;
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbDisplaceNoise>();
        }

        public IShaderPart ShaderPart
        {
            get { return new FileSystemShaderPart(fileSystemProvider.GetFileSystem(FileSystemType.Shaders), "displace_function_declaration.fxh", new UPath("/shaders/hlsl/library/displacers/DisplaceNoise.fx")); }
        }

        public string FunctionName
        {
            get { return "iqNoiseDisplace"; }
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.functions.displacers.fbm",
            "Fbm", "Displace", SubCategory = "Functions", Author = "daldetro", Help = "", HeaderKey = "displacefunction")]
        [Operator(false)]
        [SelfOutput]
        public void This(
            [Default(new float[] { 1, 1, 1 })] Vector3 frequency,
            Vector3 offset, float amplitude = 1.0f)
        {
            cb.NoiseFrequency = frequency;
            cb.NoiseOffset = offset;
            cb.NoiseStrength = amplitude;
        }

        public void Attach(GeometryModifierContext modifierContext)
        {
            var graphicsContext = modifierContext.GraphicsContext;

            graphicsContext.WriteConstantBuffer(constantBuffer, ref cb);
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 2, ResourceBindingStageFlags.Compute);
        }

        /// <summary>
        /// Field order matters. Frequency and strength share the first 16-byte register as xyz and
        /// w, and the offset starts the second register, matching HLSL packing where a float3
        /// followed by a float fills one register.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 16)]
        private struct cbDisplaceNoise
        {
            public Vector3 NoiseFrequency;
            public float NoiseStrength;

            public Vector3 NoiseOffset;
        }
    }
}
