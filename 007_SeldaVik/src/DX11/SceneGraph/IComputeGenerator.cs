/*
 * Updated from the parent and scene settings, it writes into given structured geometry and returns
 * a Boolean result.
 */
using System;
using FeralTic.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IComputeGenerator
    {
        void Update(IRenderObject parent, SceneGraphSettings settings);

        Boolean Generate(StructuredGeometry geometry);
    }
}
