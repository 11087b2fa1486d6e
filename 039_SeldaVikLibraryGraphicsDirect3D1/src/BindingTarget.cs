namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Vertex stage slots the particle sources bind their buffers to, counted from
    /// <see cref="DefaultBindings.VSAttachmentStart"/> as the buffer-fed vertex shaders read them:
    /// position, color, size, texture slice data (slot 3, bound by number), selection or sorted
    /// indices, normals; a segment reads its vector, color and size after the position.
    /// </summary>
    public enum BindingTarget
    {
        ParticlePositionBuffer = 0,
        ParticleColorBuffer = 1,
        ParticleSizeBuffer = 2,
        ParticleSelectionBuffer = 4,
        ParticleNormalBuffer = 5,

        ParticlePartcileAttr0 = 1,
        ParticlePartcileAttr1 = 2,
        ParticlePartcileAttr2 = 3,

        /// <summary>Constant buffer slot of the age to texture slice rate.</summary>
        ParticleSliceRateBuffer = 1
    }
}
