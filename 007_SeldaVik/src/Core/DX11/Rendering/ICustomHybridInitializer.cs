/*
 * Two disposable initializers of the same shape: they are assigned source geometry and write
 * positions, normals and indices into supplied structured buffers on a render context.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using System;

namespace SeldaVik.Core.DX11.Rendering
{
    /// <summary>
    /// Generic form, where the implementer chooses the geometry type.
    /// </summary>
    public interface ICustomHybridInitializer<T> : IDisposable
    {
        void AssignGeometry(T geometry);

        void Initialize(RenderContext context, DX11StructuredBuffer positionBuffer, DX11StructuredBuffer normalsBuffer, DX11StructuredBuffer indexBuffer);
    }

    /// <summary>
    /// Non-generic form whose geometry is an IDxGeometry.
    /// </summary>
    public interface IHybridInitializer : IDisposable
    {
        void AssignGeometry(IDxGeometry geometry);

        void Initialize(RenderContext context, DX11StructuredBuffer positionBuffer, DX11StructuredBuffer normalsBuffer, DX11StructuredBuffer indexBuffer);
    }

    
}
