/*
 * Emits into a 3D fluid on a render context, given the current velocity texture and an unordered
 * resource for the velocity it writes.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;

namespace SeldaVik.Nodes.DX11
{
    public interface IFluid3dEmitter
    {
        void Emit(RenderContext context,
                 IDxTexture3D currentVelocity,
                 IDxUnorderedResource writeVelocity);
    }
}
