/*
 * Supplies a GPU geometry operator function that clamps between two limits. The ShaderPart getter
 * pairs an HLSL source file with a shared operator declaration header, and FunctionName gives the
 * function it provides. This stores the minimum and maximum in a two-float block, and Attach
 * uploads that block and binds it for the compute stage. Attach sends whatever This last stored,
 * so the host should call This first; until then the block holds (0, 0).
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
    public class AbsClampOperator : IOperatorFunction
    {
        Direct3D11GraphicsDevice graphicsDevice;
        DynamicConstantBuffer constantBuffer;
        FileSystemProvider fileSystemProvider;

        /// <summary>
        /// X holds the minimum and Y the maximum. This field is the only state carried from This to
        /// Attach.
        /// </summary>
        Vector2 cb = new Vector2();

        public AbsClampOperator(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
        {
            if (ReferenceEquals(graphicsDevice, null)) throw new ArgumentNullException(nameof(graphicsDevice));
            if (ReferenceEquals(fileSystemProvider, null)) throw new ArgumentNullException(nameof(fileSystemProvider));

            this.graphicsDevice = graphicsDevice;
            this.fileSystemProvider = fileSystemProvider;
            // Sized for exactly one Vector2, matching the cb field that Attach writes.
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
        }

        public IShaderPart ShaderPart
        {
            // A new shader part object is built on every read of this property.
            get { return new FileSystemShaderPart(fileSystemProvider.GetFileSystem(FileSystemType.Shaders), "operator_function_declaration.fxh", new UPath("/shaders/hlsl/library/operators/AbsClamp.fx")); }
        }

        public string FunctionName
        {
            get { return "Clamp"; }
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.functions.operators.absclamp",
            "AbsClamp", "Operator", SubCategory = "Functions", Author = "daldetro", Help = "", HeaderKey = "operatorfunction")]
        [Operator(false)]
        [SelfOutput]
        public void This(float minimumValue = 0f, float maximumValue = 1f)
        {
            cb.X = minimumValue;
            cb.Y = maximumValue;
        }

        public void Attach(GeometryModifierContext modifierContext)
        {
            var graphicsContext = modifierContext.GraphicsContext;

            graphicsContext.WriteConstantBuffer(constantBuffer, ref cb);
            // Uses constant slot 3 on the compute stage. The displace functions in these files use
            // slot 2 and the direction function uses slot 4.
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 3, ResourceBindingStageFlags.Compute);
        }
    }
}
