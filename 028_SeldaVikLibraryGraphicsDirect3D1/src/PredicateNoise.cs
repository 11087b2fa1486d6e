/*
 * Supplies a noise predicate, iqNoisePredicateGreater from NoisePredicate.fx, to face modifiers.
 * The node call copies frequency, offset, amplitude and reference value into a struct. Attach
 * writes that struct to a dynamic constant buffer bound at compute slot 5, the slot the other
 * predicates here also use.
 */
using System;
using SharpDX;
using Zio;
using SeldaVik.Core.IO;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class PredicateNoise : IPredicateFunction
    {

        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly FileSystemProvider fileSystemProvider;

        private DynamicConstantBuffer constantBuffer;

        /// <summary>
        /// Each Vector3 is paired with a float, so the struct fills two 16-byte registers, 32 bytes
        /// in all. The field order, not the parameter order of This, sets what the buffer holds.
        /// </summary>
        private struct cbPredicateNoise { public Vector3 NoiseFrequency; public float NoiseStrength; public Vector3 NoiseOffset; public float ReferenceValue; }

        private cbPredicateNoise cb;

        public PredicateNoise(
            Direct3D11GraphicsDevice graphicsDevice,
            FileSystemProvider fileSystemProvider
        )
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));
            if (fileSystemProvider == null)
                throw new ArgumentNullException(nameof(fileSystemProvider));

            this.graphicsDevice = graphicsDevice;
            this.fileSystemProvider = fileSystemProvider;

            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbPredicateNoise>();

        }

        public IShaderPart ShaderPart
        {
            get => new FileSystemShaderPart(fileSystemProvider.GetFileSystem(FileSystemType.Application), "predicate_function_declaration.fxh", new UPath("/shaders/hlsl/library/predicates/NoisePredicate.fx"));
        }

        public string FunctionName => "iqNoisePredicateGreater";

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.functions.predicates.fbm",
            "NoisePredicate",
            "Predicate",
            SubCategory = "Functions",
            Author = "daldetro",
            Help = "",
            HeaderKey = "operatorfunction"
        )]
        [Operator(false), SelfOutput]
        public void This(
            [Default(new float[] { 1f, 1f, 1f })] Vector3 frequency,
            Vector3 offset,
            float amplitude = 1f,
            float referenceValue = 0f
            )
        {
            cb.NoiseFrequency = frequency;
            cb.NoiseOffset = offset;
            cb.NoiseStrength = amplitude;
            cb.ReferenceValue = referenceValue;
        }

        public void Attach(GeometryModifierContext modifierContext)
        {

            Direct3D11GraphicsContext ctx = modifierContext.GraphicsContext;

            // The current struct is written on every call, so values from the latest This call
            // reach the shader at the next attach.
            ctx.WriteConstantBuffer(constantBuffer, ref cb);
            ctx.ResourceBindings.AttachConstantBuffer(constantBuffer, 5, ResourceBindingStageFlags.Compute);
        }
    }
}
