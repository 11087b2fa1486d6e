namespace SeldaVik.Core.Graphics.Materials
{
    using Vector2 = SharpDX.Vector2;
    using Vector4 = SharpDX.Vector4;
    using Vector3 = SharpDX.Vector3;
    
    /// <summary>
    /// Plain material data; the field order sets the memory layout.
    /// </summary>
    public struct ColorMaterial
    {
        public Vector3 emissive;

        /// <summary>
        /// Acts like a diffuse color
        /// </summary>
        public Vector3 diffuseColor;

        /// <summary>
        /// material's surface roughness coefficient, can be usefull with defused lightings.
        /// </summary>
        public float roughness;

        /// <summary>
        /// Acts like a specular color
        /// </summary>
        public Vector3 specularColor;

        /// <summary>
        /// Acts like a reflection color
        /// </summary>
        public float reflectionIntensity;

        /// <summary>
        /// Acts like an ambient color
        /// </summary>
        public float ambientIntensity;
        
        /// <summary>
        /// A factor for ambient occlusion.
        /// </summary>
        public float aoFactor;        
    }    
}
