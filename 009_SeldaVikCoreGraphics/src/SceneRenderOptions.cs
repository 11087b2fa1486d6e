using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics
{   
    /// <summary>
    /// Defaults are all false or zero, apart from the two fields marked as true.
    /// </summary>
    public struct SceneRenderOptions
    {
        public bool EnableDepthPrepass;

        // convert render targets to higher precession format (probably floating points)
        public bool PreferHdr;

        /// <summary>
        /// It indicates to engine what to do with the point lights for optimization.
        /// </summary>
        public PointLightOptimization PointLightOptimization;

        /// <summary>
        /// It indicate to engine that mesh is preffered to render with this render option, but if the geometric properties in mesh             
        /// is not compatible with defered rendering, the forward option will used, otherwise it stick to the defferred option.
        /// </summary>
        public RenderPath PrefferedRenderPath;

        /// <summary>
        /// Disable lighting comuptation for all of the scene objects and use unlit material for all of materials.
        /// </summary>
        public bool ForceUnlit;

        /// <summary>
        /// A struct field has no initializer, so this attribute only helps code that reads it; new
        /// SceneRenderOptions() still leaves the field false.
        /// </summary>
        [DefaultAttribute(true)]        
        public bool EnablePostProcessors;
        [DefaultAttribute(true)]        
        public bool AutoOrderPostProcessors;

        public bool DisableEditorLayers;
        public MsaaSampleCount EditorSampleCount;
    }    
}
