/*
 * Exposes metaballs as an array of Vector4 values.
 */
using SeldaVik.API.DX11;
using SharpDX;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IMetaBallObject
    {
        Vector4[] Metaballs { get; }
    }
}
