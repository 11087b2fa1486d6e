/*
 * Scene resource exposing a shader resource, refreshed through an update call that takes the
 * parent and scene settings.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using FeralTic.DX11;

using SeldaVik.DX11.SceneGraph;

using FeralTic.DX11.Resources;

namespace SeldaVik.DX11.Interfaces
{
    public interface IResourceObject
    {
        IDxShaderResource Resource { get; }

        void Update( IRenderObject parent, SceneGraphSettings settings);
    }
}
