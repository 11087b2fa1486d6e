/*
 * Exposes a rope builder and updates it from the parent and scene settings.
 */
using SeldaVik.DX11.Interfaces;
using SeldaVik.Patches.DX11;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IRopeGeometryObject
    {
        RopeBuilder Ropes { get; }

        void Update(IRenderObject parent,  SceneGraphSettings settings);
    }
}
