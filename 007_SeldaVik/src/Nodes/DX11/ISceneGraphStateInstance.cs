/*
 * Receives a state through AssignState as an object, so implementers cast it to the type they
 * expect.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.DX11.Rendering.ComputeGeometry;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Nodes.DX11
{
    public interface ISceneGraphStateInstance
    {
        void AssignState(object state);
    }
}
