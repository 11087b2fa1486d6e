/*
 * Supplies a clamp operator function to GPU geometry modifiers. The node call stores the minimum
 * and maximum in a two-float value. ShaderPart points the shader assembler at the Clamp.fx source
 * together with the operator declaration header, and FunctionName gives the function to call in
 * it. Attach, given a modifier context, uploads the two limits and binds them to compute constant
 * slot 3.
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
    public class ClampOperator : IOperatorFunction
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private DynamicConstantBuffer constantBuffer;

        private readonly FileSystemProvider fileSystemProvider;

        /// <summary>
        /// X holds the minimum and Y the maximum, so with the defaults the value is (0, 1).
        /// </summary>
        private Vector2 cb;

        public ClampOperator(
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
            // A new shader part is built on every read, resolving the path against the application
            // file system.
            get => new FileSystemShaderPart(fileSystemProvider.GetFileSystem(FileSystemType.Application), "operator_function_declaration.fxh", new UPath("/shaders/hlsl/library/operators/Clamp.fx"));
        }

        public string FunctionName => "Clamp";

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.functions.operators.clamp",
            "Clamp",
            "Operator",
            SubCategory = "Functions",
            Author = "daldetro",
            Help = "",
            HeaderKey = "operatorfunction"
        )]
        [Operator(false), SelfOutput]
        public void This(
            float minimumValue = 0f,
            float maximumValue = 1f
            )
        {
            cb.X = minimumValue;
            cb.Y = maximumValue;
        }

        public void Attach(GeometryModifierContext modifierContext)
        {

            Direct3D11GraphicsContext ctx = modifierContext.GraphicsContext;

            ctx.WriteConstantBuffer(constantBuffer, ref cb);
            // Operators bind at slot 3, while the predicates use slot 5 and BuildTube uses slot 0,
            // so attaching an operator leaves those buffers in place.
            ctx.ResourceBindings.AttachConstantBuffer(constantBuffer, 3, ResourceBindingStageFlags.Compute);
        }
    }
}
