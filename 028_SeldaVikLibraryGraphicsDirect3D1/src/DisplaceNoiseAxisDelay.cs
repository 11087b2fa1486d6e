/*
 * Displaces GPU geometry with noise, adding an axis, a timer and an axis offset to the frequency,
 * offset and amplitude. This writes all six values into a three-register constant block, and
 * Attach uploads it to compute slot 2. FunctionName returns the same name as the plain noise
 * displacer, so the two differ only in the HLSL source that ShaderPart loads.
 */
using System.ComponentModel.Composition;

using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Core.IO;

using Zio;
using SharpDX;
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class DisplaceNoiseAxisDelay : IDisplaceFunction
    {
        Direct3D11GraphicsDevice graphicsDevice;
        DynamicConstantBuffer constantBuffer;
        FileSystemProvider fileSystemProvider;

        cbDisplaceNoise cb = new cbDisplaceNoise();

        public DisplaceNoiseAxisDelay(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
        {
            if (ReferenceEquals(graphicsDevice, null)) throw new ArgumentNullException(nameof(graphicsDevice));
            if (ReferenceEquals(fileSystemProvider, null)) throw new ArgumentNullException(nameof(fileSystemProvider));
            
            this.graphicsDevice = graphicsDevice;
            this.fileSystemProvider = fileSystemProvider;
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbDisplaceNoise>();
        }

        public IShaderPart ShaderPart
        {
            get { return new FileSystemShaderPart(fileSystemProvider.GetFileSystem(FileSystemType.Shaders), "displace_function_declaration.fxh", new UPath("/shaders/hlsl/library/displacers/DisplaceNoiseDelayAxis.fx")); }
        }

        public string FunctionName
        {
            get { return "iqNoiseDisplace"; }
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.functions.displacers.fbmaxisdelay",
            "FbmAxisDelay", "Displace", SubCategory = "Functions", Author = "daldetro", Help = "", HeaderKey = "displacefunction")]
        [Operator(false)]
        [SelfOutput]
        public void This(
            [Default(new float[] { 1, 1, 1 })] Vector3 frequency,
            Vector3 offset,
            [Default(new float[] { 0, 1, 0 })] Vector3 axis,
            float amplitude = 1.0f,
            float timer = 0f,
            float axisOffset = 0)
        {
            cb.NoiseFrequency = frequency;
            cb.NoiseOffset = offset;
            cb.NoiseStrength = amplitude;
            cb.AxisOffset = axisOffset;
            cb.AxisValue = axis;
            // Every field of the block is rewritten on each call, so no value from an earlier call
            // survives.
            cb.Timer = timer;
        }

        public void Attach(GeometryModifierContext modifierContext)
        {
            var graphicsContext = modifierContext.GraphicsContext;

            graphicsContext.WriteConstantBuffer(constantBuffer, ref cb);
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 2, ResourceBindingStageFlags.Compute);
        }

        /// <summary>
        /// The block is three 16-byte rows, each a Vector3 in xyz with a float in w: frequency with
        /// strength, offset with timer, and axis with axis offset. That totals 48 bytes with no
        /// padding, and the HLSL block has to list its members in the same order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 16)]
        private struct cbDisplaceNoise
        {
            public Vector3 NoiseFrequency;
            public float NoiseStrength;

            public Vector3 NoiseOffset;
            public float Timer;

            public Vector3 AxisValue;
            public float AxisOffset;
        }
    }
}
