/*
 * Provides a displace function that reads one of the geometry's per-face weight channels. This
 * stores the channel index, and Attach passes it to the modifier context, which does the binding.
 * For that reason the class owns no constant buffer or texture.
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
    public class FaceWeight : IDisplaceFunction
    {
        Direct3D11GraphicsDevice graphicsDevice;
        FileSystemProvider fileSystemProvider;

        /// <summary>
        /// Channel index set by This; it is 0 until This is called.
        /// </summary>
        int index;

        public FaceWeight(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
        {
            if (ReferenceEquals(graphicsDevice, null)) throw new ArgumentNullException(nameof(graphicsDevice));
            if (ReferenceEquals(fileSystemProvider, null)) throw new ArgumentNullException(nameof(fileSystemProvider));

            this.graphicsDevice = graphicsDevice;
            this.fileSystemProvider = fileSystemProvider;
        }

        public IShaderPart ShaderPart
        {
            get
            {
                return new FileSystemShaderPart(fileSystemProvider.GetFileSystem(FileSystemType.Shaders),
                    "displace_function_declaration.fxh", new UPath("/shaders/hlsl/library/displacers/FaceWeight.fx"));
            }
        }

        public string FunctionName
        {
            get { return "FaceWeight"; }
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.functions.displacers.faceweight",
            "FaceWeight", "Displace", SubCategory = "Functions", Author = "daldetro", Help = "", HeaderKey = "displacefunction")]
        [Operator(false)]
        [SelfOutput]
        public void This(int index)
        {
            this.index = index;
        }

        public void Attach(GeometryModifierContext modifierContext)
        {
            // The index is passed on as given; this class applies no range check to it.
            modifierContext.AttachFaceWeight(index);
        }
    }
}
