namespace SeldaVik.Core.Graphics.RenderPipeline
{
    /// <summary>
    /// The order runs from weakest to strongest requirement.
    /// </summary>
    public enum FeatureRequirement
    {
        /// <summary>
        /// Feature is not required and will be disabled in shader. 
        /// </summary>
        Disabled,

        /// <summary>
        /// Feature is not required, but will be computed if available.
        /// </summary>
        Optional,

        /// <summary>
        /// Feature is necessary and will be enabled (but depends on the enabling state) in shader.
        /// </summary>
        Required
    }    
}
