/*
 * Face colorizer that is recompiled with a set of shader macros and bound to structured geometry
 * on a render context.
 */
using FeralTic.DX11;
using SharpDX.Direct3D;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Core.DX11.Rendering.ComputeGeometry
{
    public interface IFaceColorizer
    {
        void Recompile( ShaderMacro[] macros );

        void Bind(StructuredGeometry geom, RenderContext context);
    }
}
