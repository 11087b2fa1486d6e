/*
 * Supplies the TriangleDiagonal point-selection function from PointSelectors.fx to face modifiers,
 * which receive it through their PointSelectorFunction data sink. It has no parameters: the node
 * call stores nothing and Attach binds no constant buffer. All of the selector's behaviour lives
 * in the shader source named by ShaderPart and FunctionName.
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
    public class DiagonalNode : IPointSelectorFunction
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly FileSystemProvider fileSystemProvider;

        public DiagonalNode(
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

        }

        public IShaderPart ShaderPart
        {
            // The declaration header and source path are resolved against the application file
            // system each time the property is read.
            get => new FileSystemShaderPart(fileSystemProvider.GetFileSystem(FileSystemType.Application), "pointselection_function_declaration.fxh", new UPath("/shaders/hlsl/library/pointselectors/PointSelectors.fx"));
        }

        public string FunctionName => "TriangleDiagonal";

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.functions.pointselection.diagonal",
            "Diagonal",
            "PointSelection",
            SubCategory = "Functions",
            Author = "daldetro",
            Help = "",
            HeaderKey = "pointselectionfunction"
        )]
        [Operator(false), SelfOutput]
        public void This()
        {
        }

        /// <summary>
        /// Left empty because this selector has no per-call data to upload, but the interface still
        /// requires the method.
        /// </summary>
        public void Attach(GeometryModifierContext modifierContext)
        {

        }

    }
}
