/*
 * Modifies a compute geometry parent given the parent modifier and settings, reports IsInPlace,
 * and raises PreModify and PostModify events.
 */
using System;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IComputeModifierObject
    {
        Boolean IsInPlace { get; }

        void Modify(IComputeGeometryObject parent, IComputeModifierObject parentmodifier, SceneGraphSettings settings);

        event EventHandler<IComputeGeometryObject> PreModify;
        event EventHandler<IComputeGeometryObject> PostModify;
    }
}
