/*
 * Holds two compute shader handles, both declared from the same effect file and entry point. The
 * accessors return them as stored, and Dispose releases them together.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ShaderCollection("Linkes list spatial grid", SchaderCollectionStorage.PreferShared)]
    public class LinkedListShaders : IDisposable
    {
        [ShaderDescriptor("/fx/algorithms//linkedlist/BuildLinkedList3d.fx", "CS",
            ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource build3dStructured;

        [ShaderDescriptor("/fx/algorithms//linkedlist/BuildLinkedList3d.fx", "CS",
            ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource build3dRaw;

        /// <summary>
        /// Returns the field as it stands; nothing is loaded or copied here.
        /// </summary>
        public ComputeShaderResource Structured()
        {
            return build3dStructured;
        }

        public ComputeShaderResource Raw()
        {
            return build3dRaw;
        }

        /// <summary>
        /// Releases both shader handles through the shared helper, one after the other.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref build3dStructured);
            Utilities.SafeDispose(ref build3dRaw);
        }
    }
}
