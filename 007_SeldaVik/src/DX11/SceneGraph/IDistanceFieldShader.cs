/*
 * Distance field shader updated without arguments and bound to a render context.
 */
using FeralTic.DX11;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IDistanceFieldShader
    {
        void Update();

        void Bind(RenderContext context);
    }
}
