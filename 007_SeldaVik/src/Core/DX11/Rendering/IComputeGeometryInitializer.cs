/*
 * Disposable initializer that fills position and normal buffers, given a callback returning
 * structured geometry, and separately fills an index buffer, each on a render context.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.DX11.Rendering;
using System;

namespace SeldaVik.Core.DX11.Rendering
{
    public interface IComputeGeometryInitializer : IDisposable
    {
        void InitializeVertices(RenderContext context, DX11StructuredBuffer positionBuffer, DX11StructuredBuffer normalsBuffer, Func<StructuredGeometry> updateVertexArgAction );

        void InitializeIndices(RenderContext context, DX11StructuredBuffer indexBuffer);
    }
}
