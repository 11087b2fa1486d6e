/*
 * Holds a static Export entry point that takes an IComputeGeometryObject.
 */
namespace SeldaVik.Core.DX11.Rendering.Misc {
    using FeralTic.DX11;
    using FeralTic.DX11.Resources;
    using SharpDX;
    using SharpDX.Direct3D11;
    using FeralTic.DX11.Geometry;
    using SeldaVik.DX11.SceneGraph;
    public class ObjExporter {
        public static void Export(IComputeGeometryObject cs){
        }
    }
}
