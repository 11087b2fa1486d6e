/*
 * Modifies a geometry parent, given the parent modifier and scene settings.
 */
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IModifierObject
    {
        void Modify(IGeometryObject parent,  IModifierObject parentmodifier, SceneGraphSettings settings);
    }
}
