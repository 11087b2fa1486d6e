/*
 * Two controller contracts that render under a parent with scene graph settings; the renderable
 * one takes a renderable parent and reports whether it provides geometry.
 */
using System;
using FeralTic.DX11;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Interfaces
{
    public interface IRenderableControllerObject
    {
        Boolean ProvidesGeometry  {get;}

         void Render(IRenderableObject parent, SceneGraphSettings settings);
    }

    public interface IControllerObject
    {
        void Render(IRenderObject parent, SceneGraphSettings settings);
    }
}
