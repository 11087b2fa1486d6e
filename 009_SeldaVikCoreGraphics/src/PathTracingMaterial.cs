namespace SeldaVik.Core.Graphics
{
    using Vector3 = SharpDX.Vector3;

    public struct PathTracingMaterial
    {
        /// <summary>
        /// roughness and reflectionFactor are ignored for Diffuse.
        /// </summary>
        public PathTracerMaterialKind Kind;

        /// <summary>
        /// Emissive product
        /// </summary>
        public Vector3 EmissiveColor;

        /// <summary>
        /// Diffuse or reflection color - depends on the material.
        /// </summary>
        public Vector3 Color;
        
        /// <summary>
        /// Surface roughness, use only if the selected material is not diffuse.
        /// </summary>
        public float roughness;

        /// <summary>
        /// Fresnel factor - relevant only for metallic or dielectric materials
        /// </summary>
        public float reflectionFactor;                
    }
}
