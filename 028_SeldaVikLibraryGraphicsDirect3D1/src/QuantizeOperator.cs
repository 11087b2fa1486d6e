/*
 * Supplies the Quantize operator function from Quantize.fx to face modifiers. The node call stores
 * the step amount and its reciprocal in a two-float value. Attach uploads them to a dynamic
 * constant buffer bound at compute slot 3, the slot ClampOperator also uses for its limits.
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
    public class QuantizeOperator : IOperatorFunction
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private DynamicConstantBuffer constantBuffer;

        private readonly FileSystemProvider fileSystemProvider;

        private Vector2 cb;

        public QuantizeOperator(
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

            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();

        }
        public IShaderPart ShaderPart
        {
            get => new FileSystemShaderPart(fileSystemProvider.GetFileSystem(FileSystemType.Application), "operator_function_declaration.fxh", new UPath("/shaders/hlsl/library/operators/Quantize.fx"));
        }

        public string FunctionName => "Quantize";

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.functions.operators.quantize",
            "Quantize",
            "Operator",
            SubCategory = "Functions",
            Author = "daldetro",
            Help = "",
            HeaderKey = "operatorfunction"
        )]
        [Operator(false), SelfOutput]
        public void This(float amount = 0.1f)
        {
            cb.X = amount;
            // The reciprocal is computed here: an amount of 0.1 gives Y = 10, and 0.25 gives Y =
            // 4. Float division does not throw, so an amount of 0 gives positive infinity.
            cb.Y = 1f / amount;
        }

        public void Attach(GeometryModifierContext modifierContext)
        {

            Direct3D11GraphicsContext ctx = modifierContext.GraphicsContext;

            ctx.WriteConstantBuffer(constantBuffer, ref cb);
            // Binding slot 3 replaces any other operator buffer there, so only the last attached
            // operator's data is visible.
            ctx.ResourceBindings.AttachConstantBuffer(constantBuffer, 3, ResourceBindingStageFlags.Compute);
        }
    }
}
