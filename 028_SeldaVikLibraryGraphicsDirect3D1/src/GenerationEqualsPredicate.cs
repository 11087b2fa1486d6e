/*
 * Supplies the GenerationEqual predicate from GenerationPredicates.fx to face modifiers. The node
 * call stores one integer reference value. Attach, given a modifier context, writes it into a
 * dynamic constant buffer and binds that buffer to compute slot 5. The other predicates here bind
 * their buffers to the same slot, so binding one replaces another.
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
    public class GenerationEqualsPredicate : IPredicateFunction
    {

        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private DynamicConstantBuffer constantBuffer;

        private readonly FileSystemProvider fileSystemProvider;

        /// <summary>
        /// The integer generation to compare against, and the whole payload written to the buffer.
        /// </summary>
        private int cb;

        public GenerationEqualsPredicate(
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
            // A fresh shader part is built on every read.
            get => new FileSystemShaderPart(fileSystemProvider.GetFileSystem(FileSystemType.Application), "predicate_function_declaration.fxh", new UPath("/shaders/hlsl/library/predicates/GenerationPredicates.fx"));
        }

        public string FunctionName => "GenerationEqual";

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.functions.predicates.generationequals",
            "GenerationEqual",
            "Predicate",
            SubCategory = "Functions",
            Author = "daldetro",
            Help = "",
            HeaderKey = "operatorfunction"
        )]
        [Operator(false), SelfOutput]
        public void This(
            int referenceValue
            )
        {
            cb = referenceValue;
        }

        public void Attach(GeometryModifierContext modifierContext)
        {
            Direct3D11GraphicsContext ctx = modifierContext.GraphicsContext;

            ctx.WriteConstantBuffer(constantBuffer, ref cb);
            // Slot 5 is shared with PredicateNoise and WithinSphere, so the most recent Attach
            // decides which predicate's data occupies it.
            ctx.ResourceBindings.AttachConstantBuffer(constantBuffer, 5, ResourceBindingStageFlags.Compute);
        }
    }
}
