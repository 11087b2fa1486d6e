/*
 * Supplies a GPU geometry operator function that quantizes by a step size. ShaderPart points at
 * the HLSL source behind the shared operator declaration header. This turns the step size into a
 * two-float block, and Attach uploads it and binds it to the compute stage. Attach sends whatever
 * This last stored, so it sends zeros if This has not run yet.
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
using SharpDX.Mathematics.Interop;
using SeldaVik.Runtime.Attributes;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class AbsQuantizeOperator : IOperatorFunction
    {
        Direct3D11GraphicsDevice graphicsDevice;
        DynamicConstantBuffer constantBuffer;
        FileSystemProvider fileSystemProvider;

        /// <summary>
        /// X is the step size and Y is its reciprocal; This fills in both.
        /// </summary>
        Vector2 cb = new Vector2();

        public AbsQuantizeOperator(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
        {
            if (ReferenceEquals(graphicsDevice, null)) throw new ArgumentNullException(nameof(graphicsDevice));
            if (ReferenceEquals(fileSystemProvider, null)) throw new ArgumentNullException(nameof(fileSystemProvider));

            this.graphicsDevice = graphicsDevice;
            this.fileSystemProvider = fileSystemProvider;
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
        }

        public IShaderPart ShaderPart
        {
            get { return new FileSystemShaderPart(fileSystemProvider.GetFileSystem(FileSystemType.Shaders), "operator_function_declaration.fxh", new UPath("/shaders/hlsl/library/operators/Quantize.fx")); }
        }

        public string FunctionName
        {
            get { return "AbsQuantize"; }
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.functions.operators.absquantize",
            "AbsQuantize", "Operator", SubCategory = "Functions", Author = "daldetro", Help = "", HeaderKey = "operatorfunction")]
        [Operator(false)]
        [SelfOutput]
        public void This(float amount = 0.1f)
        {
            cb.X = amount;
            // For example, amount 0.1 gives Y = 10 and amount 0.25 gives Y = 4. An amount of 0
            // yields positive infinity under float division, and a negative amount gives a
            // negative reciprocal.
            cb.Y = 1.0f / amount;
        }

        public void Attach(GeometryModifierContext modifierContext)
        {
            var graphicsContext = modifierContext.GraphicsContext;

            graphicsContext.WriteConstantBuffer(constantBuffer, ref cb);
            // Uses compute constant slot 3, the same slot the clamp operator uses. Attaching one
            // operator replaces the other's binding at that slot.
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 3, ResourceBindingStageFlags.Compute);
        }
    }
}
