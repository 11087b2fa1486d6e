/*
 * 2D fluid emitter whose update returns a Boolean and whose Emit call receives temperature,
 * density and velocity textures on a render context.
 */
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IFluid2dEmitter
    {
        Boolean Update(IRenderObject parent, SceneGraphSettings settings);

        void Emit(RenderContext context,
                  IDxTexture2D  temperature,
                  IDxTexture2D  density,
                  IDxTexture2D  velocity);
    }
}
