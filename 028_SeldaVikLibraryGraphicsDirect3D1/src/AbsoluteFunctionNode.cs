/*
 * Supplies an absolute-value operator function for GPU geometry that takes no parameters. Only
 * ShaderPart and FunctionName carry information: they name the HLSL file and the function it
 * provides. This and Attach have nothing to store or bind. Unlike the other operators here, it
 * creates no constant buffer.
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
    public class AbsoluteFunctionNode : IOperatorFunction
    {
        Direct3D11GraphicsDevice graphicsDevice;
        FileSystemProvider fileSystemProvider;

        public AbsoluteFunctionNode(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
        {
            if (ReferenceEquals(graphicsDevice, null)) throw new ArgumentNullException(nameof(graphicsDevice));
            if (ReferenceEquals(fileSystemProvider, null)) throw new ArgumentNullException(nameof(fileSystemProvider));
            
            this.graphicsDevice = graphicsDevice;
            this.fileSystemProvider = fileSystemProvider;
        }

        public IShaderPart ShaderPart
        {
            // Uses the same declaration header as the other operator functions; only the file
            // holding the function body differs.
            get { return new FileSystemShaderPart(fileSystemProvider.GetFileSystem(FileSystemType.Shaders), "operator_function_declaration.fxh", new UPath("/shaders/hlsl/library/operators/Absolute.fx")); }
        }

        public string FunctionName
        {
            get { return "Absolute"; }
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.functions.operators.absolutevalue",
            "AbsoluteValue", "Operator", SubCategory = "Functions", Author = "daldetro", Help = "", HeaderKey = "operatorfunction")]
        [Operator(false)]
        [SelfOutput]
        public void This()
        {
        }

        /// <summary>
        /// Binds nothing, since the node holds no constant buffer or texture to upload.
        /// </summary>
        public void Attach(GeometryModifierContext modifierContext)
        {
        }
    }
}
