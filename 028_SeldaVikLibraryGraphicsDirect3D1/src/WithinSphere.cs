/*
 * Supplies the WithinSphere predicate from WithinPredicates.fx to face modifiers. The node call
 * copies a center and radius into a struct. Attach writes that struct to a dynamic constant buffer
 * and binds it at compute slot 5, which the other predicates share, so that slot holds the data of
 * whichever predicate attached last.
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
    public class WithinSphere : IPredicateFunction
    {

        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly FileSystemProvider fileSystemProvider;

        private DynamicConstantBuffer constantBuffer;

        /// <summary>
        /// A Vector3 followed by one float makes exactly 16 bytes, one constant register, with
        /// Radius in the fourth component.
        /// </summary>
        private struct cbuffer { public Vector3 Center; public float Radius; }

        private cbuffer cb;

        public WithinSphere(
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

            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();

        }

        public IShaderPart ShaderPart
        {
            get => new FileSystemShaderPart(fileSystemProvider.GetFileSystem(FileSystemType.Application), "predicate_function_declaration.fxh", new UPath("/shaders/hlsl/library/predicates/WithinPredicates.fx"));
        }

        public string FunctionName => "WithinSphere";

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.functions.predicates.withinsphere",
            "WithinSphere",
            "Predicate",
            SubCategory = "Functions",
            Author = "daldetro",
            Help = "",
            HeaderKey = "operatorfunction"
        )]
        [Operator(false), SelfOutput]
        public void This(
            Vector3 center,
            float radius = 2f
            )
        {
            cb.Center = center;
            cb.Radius = radius;
        }

        public void Attach(GeometryModifierContext modifierContext)
        {
            Direct3D11GraphicsContext ctx = modifierContext.GraphicsContext;

            ctx.WriteConstantBuffer(constantBuffer, ref cb);
            // The write happens before the bind, so the buffer already holds the current center
            // and radius when slot 5 points to it.
            ctx.ResourceBindings.AttachConstantBuffer(constantBuffer, 5, ResourceBindingStageFlags.Compute);
        }
    }
}
