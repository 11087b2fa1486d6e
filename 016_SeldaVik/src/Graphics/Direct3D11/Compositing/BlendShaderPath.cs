/*
 * Holds the root virtual path of the compositing shader files as one shared value.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Graphics;
using Zio;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public static class BlendShaderPath
    {
        public readonly static UPath Path = "/fx/compositing/";
    }
}
