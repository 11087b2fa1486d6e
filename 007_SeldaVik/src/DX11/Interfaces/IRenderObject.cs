/*
 * Scene graph node contract with three calls, each taking the parent and scene settings: update,
 * render, and an after-render step.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using FeralTic.DX11;

using SeldaVik.DX11.SceneGraph;


namespace SeldaVik.DX11.Interfaces
{
    public interface IRenderObject
    {
        void Update(IRenderObject parent, SceneGraphSettings settings);

        void Render(IRenderObject parent, SceneGraphSettings settings);

        void AfterRender(IRenderObject parent, SceneGraphSettings settings);
    }
}
