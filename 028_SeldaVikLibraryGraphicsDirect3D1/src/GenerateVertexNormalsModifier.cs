/*
 * Wraps a GPU vertex-normal generator as a geometry modifier node. The constructor gets two shader
 * collections from the factory and hands both to one generator. This copies the enabled flag and
 * parent modifiers onto that generator and returns Apply as the delegate. Apply then either runs
 * the generator or runs only the parents. Dispose gives both collections back to the same factory,
 * so that factory has to remain usable until Dispose runs.
 */
using System;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class GenerateVertexNormalsModifier : IDisposable
    {
        /// <summary>
        /// Holds the Enabled flag and parent list that This writes and Apply reads, so this
        /// generator is the only state shared between those two methods.
        /// </summary>
        private VertexNormalsGenerator modifierInstance;
        private ShaderCollectionFactory collectionFactory;
        private BuildVertexConnectionShaders buildConnectionShaders;
        private GenerateVertexNormalsShaders generateNormalsShaders;

        public GenerateVertexNormalsModifier(Direct3D11GraphicsDevice graphicsDevice, ShaderCollectionFactory collectionFactory)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");

            // Kept so Dispose can release the two collections through the same factory that
            // created them.
            this.collectionFactory = collectionFactory;


            // The device is captured by the lambdas instead of being passed to the factory
            // directly.
            buildConnectionShaders = collectionFactory.CreateShaderCollection(() => BuildVertexConnectionShaders.Create(graphicsDevice), SchaderCollectionStorage.Default);
            generateNormalsShaders = collectionFactory.CreateShaderCollection(() => GenerateVertexNormalsShaders.Create(graphicsDevice), SchaderCollectionStorage.Default);

            modifierInstance = new VertexNormalsGenerator(graphicsDevice, buildConnectionShaders, generateNormalsShaders);
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.generatenormals", "GenerateNormals", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            // A method group is returned, so each call of the delegate reads the enabled flag and
            // parents stored by the latest This call.
            return Apply;
        }

        public void Apply(GeometryModifierContext modifierContext)
        {
            // When disabled, the generator is skipped but the parent modifiers stored on it
            // still run here, so upstream geometry changes pass through.
            if (!modifierInstance.Enabled)
            {
                modifierInstance.parentModifiers.ApplyAll(modifierContext);
                return;
            }

            // On this path the parents are not run here; the generator receives them through the
            // field set in This.
            modifierInstance.Apply(modifierContext);
        }

        public void Dispose()
        {
            // Each collection obtained in the constructor is released here.
            collectionFactory.Release(buildConnectionShaders);
            collectionFactory.Release(generateNormalsShaders);
        }
    }
}
