/*
 * Render object that also draws its geometry with a world matrix and exposes a bounding box with a
 * HasBoundingBox flag, a settable current geometry and its shader instance.
 */
using System;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Interfaces
{
    public interface IRenderableObject : IRenderObject
    {

        Boolean HasBoundingBox { get; }
        BoundingBox BoundingBox { get; }

        void DrawGeometry(Matrix world);

        IDxGeometry CurrentGeometry { get; set; }

        EffectInstance ShaderInstance { get; }
    }
}
