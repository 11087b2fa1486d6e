/*
 * Acts on a DX11 render scene passed to Apply.
 */
using FeralTic.DX11;
using SeldaVik.Patches.DX11;

namespace SeldaVik.DX11.Interfaces
{
    public interface ISceneControllerObject
    {
        void Apply(DX11RenderScene scene);
    }
}
