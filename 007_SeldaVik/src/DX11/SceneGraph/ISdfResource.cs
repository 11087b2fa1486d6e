/*
 * Exposes a 3D distance volume texture, updated from the parent and scene settings.
 */
using FeralTic.DX11;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.DX11.SceneGraph
{
    public interface ISdfResource
    {
        IDxTexture3D DistanceVolume { get; }

        void Update(IRenderObject parent, SceneGraphSettings settings);
    }
}
