/*
 * Carries feature negotiation between materials and vertex sources: a pixel material states, for a
 * render phase, which vertex features it needs, and a vertex source checks those options and
 * reports which ones it supplies. The same eight features appear in all three structs, as
 * FeatureRequirement values in the options and as booleans in the result.
 */
namespace SeldaVik.Core.Graphics.RenderPipeline
{
    public struct PixelMaterialOptions
    {
        public FeatureRequirement ObjectPosition;
        public FeatureRequirement WorldPosition;
        public FeatureRequirement NormalVector;
        public FeatureRequirement TextureCoordinates;
        public FeatureRequirement TangentSpace;
        public FeatureRequirement VertexColor;
        public FeatureRequirement ObjectId;
        public FeatureRequirement MaterialId;
        
        public bool WritesCustomDepth;
        public bool PerformsClipping;
        
        public Lights.ShadingModel ShadingModel;
        
        /// <summary>
        /// Indicates to engine not to override normal vector during deferred rendering.
        /// </summary>
        public bool FlatNormalsEnabled;
    }

    /// <summary>
    /// Mirrors the first eight fields of PixelMaterialOptions, without the depth, clipping and
    /// shading settings.
    /// </summary>
    public struct VertexSourceOptions
    {
        public FeatureRequirement ObjectPosition;
        public FeatureRequirement WorldPosition;
        public FeatureRequirement NormalVector;
        public FeatureRequirement TextureCoordinates;
        public FeatureRequirement TangentSpace;
        public FeatureRequirement VertexColor;
        public FeatureRequirement ObjectId;
        public FeatureRequirement MaterialId;        
    }

    /// <summary>
    /// Holds the same eight features as plain flags and is filled by
    /// IVertexSource.CheckPixelMaterialOptions through its out parameter.
    /// </summary>
    public struct VertexSourceResult
    {
        public bool ObjectPosition;
        public bool WorldPosition;
        public bool NormalVector;
        public bool TextureCoordinates;
        public bool TangentSpace;
        public bool VertexColor;
        public bool ObjectId;
        public bool MaterialId;
    }
}
