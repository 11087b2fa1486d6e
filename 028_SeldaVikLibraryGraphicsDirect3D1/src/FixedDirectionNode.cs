/*
 * Supplies a GPU geometry direction function driven by one constant vector. This stores the
 * vector, and Attach uploads it as a Vector3 constant buffer bound to compute slot 4. No operator
 * or displace function here uses that slot. ShaderPart loads the fixed direction source behind the
 * shared direction declaration header.
 */
using System.ComponentModel.Composition;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.IO;
using SeldaVik.Runtime.Attributes;
using System;
using SharpDX;
using Zio;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class FixedDirectionNode : IDirectionFunction
    {
        Direct3D11GraphicsDevice graphicsDevice;
        FileSystemProvider fileSystemProvider;

        DynamicConstantBuffer constantBuffer;
        /// <summary>
        /// Set only by This; it is (0, 0, 0) until then.
        /// </summary>
        Vector3 Direction;

        public FixedDirectionNode(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
        {
            if (ReferenceEquals(graphicsDevice, null)) throw new ArgumentNullException(nameof(graphicsDevice));
            if (ReferenceEquals(fileSystemProvider, null)) throw new ArgumentNullException(nameof(fileSystemProvider));

            this.graphicsDevice = graphicsDevice;
            this.fileSystemProvider = fileSystemProvider;
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector3>();
        }

        public IShaderPart ShaderPart
        {
            get
            {
                return new FileSystemShaderPart(fileSystemProvider.GetFileSystem(FileSystemType.Shaders),
                    "direction_function_declaration.fxh", new UPath("/shaders/hlsl/library/directions/FixedDirection.fx"));
            }
        }

        public string FunctionName => "FixedDirection";

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.functions.direction.fixeddirection",
            "FixedDirection", "Direction", SubCategory = "Functions", Author = "daldetro", Help = "", HeaderKey = "pointselectionfunction")]
        [Operator(false)]
        [SelfOutput]
        public void This(Vector3 direction)
        {
            // The vector is stored as given, without normalising, so a vector of any length
            // reaches the shader.
            Direction = direction;
        }

        public void Attach(GeometryModifierContext modifierContext)
        {
            var graphicsContext = modifierContext.GraphicsContext;

            graphicsContext.WriteConstantBuffer(constantBuffer, ref Direction);
            // Slot 4 keeps the direction apart from slot 2, used by the displace functions, and
            // slot 3, used by the operators.
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 4, ResourceBindingStageFlags.Compute);
        }
    }
}
