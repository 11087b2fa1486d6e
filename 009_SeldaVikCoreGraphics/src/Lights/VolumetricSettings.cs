/*
 * Mutable class holding volumetric lighting parameters, including a ray step count and optional
 * density volume settings; its constructor sets every field explicitly.
 */
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics.Lights
{    
    using SharpDX;

    public class VolumetricSettings
    {
        public bool Enabled;

        public float ScatteringFactor;

        public float LightIntensityModifier;

        public VolumetricSettingsRayStepCount rayStepCount;

        public bool EnableDensityVolume;

        public int DensityVolumeIndex;

        public float DensityVolumeFactor;

        /// <summary>
        /// Set to identity in the constructor; left at its default it would be an all-zero matrix.
        /// </summary>
        public Matrix VolumeDensityTransform;

        /// <summary>
        /// Off by default; the values match the library operator's defaults.
        /// </summary>
        public VolumetricSettings()
        {
            this.Enabled = false;
            this.ScatteringFactor = 0.5f;
            this.LightIntensityModifier = 1f;
            // Each enum member's value equals its step count, so casting _64 to int yields 64.
            this.rayStepCount = VolumetricSettingsRayStepCount._64;
            this.EnableDensityVolume = false;
            this.DensityVolumeIndex = 0;
            this.DensityVolumeFactor = 0.5f;
            this.VolumeDensityTransform = Matrix.Identity;
        }
    }
}
