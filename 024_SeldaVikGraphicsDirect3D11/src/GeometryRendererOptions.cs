/*
 * Holds the per-draw switches that a geometry renderer passes along. The vertex-fetch shader
 * collections in SceneRenderer read TexturingEnabled, ObjectIdEnabled, SourceProvidesColor,
 * NormalMappingEnabled and TesselationEnabled as selector bits for shader permutations.
 */
using SeldaVik.Core.Graphics.Lights;

namespace SeldaVik.Graphics.Direct3D11
{
    public struct GeometryRendererOptions
    {
        public bool TexturingEnabled;
        public bool ObjectPositiomEnabled;
        public bool ObjectIdEnabled;
        public bool MaterialIdEnabled;
        public bool FlatNormalsEnabled;
        public bool FlipNormals;
        public bool NormalMappingEnabled;
        public bool SourceProvidesColor;
        public bool TesselationEnabled;

        public bool DepthOnlyRendering;
        public bool SourceProvidesSize;
        public ShadingModel ShadingModel;
    }
}
