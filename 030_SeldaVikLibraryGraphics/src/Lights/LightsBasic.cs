/*
 * Builds light objects and their settings blocks for the graph, and reads derived data back out of
 * a light. Each Join method fills a new Light with a fixed LightType and only the fields that type
 * uses. Where a Join method sets a settings block, a null argument is replaced with a freshly
 * constructed default, so those blocks are non-null on the returned light. ShadowMapSettings,
 * Volumetric and IntensityMap build the blocks that feed the Join methods. The getter methods
 * accept a null light and return an empty value rather than throwing.
 */
namespace SeldaVik.Library.Graphics.Lights
{
    using SeldaVik.Core;
    using SeldaVik.Core.Attributes;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.Graphics.Lights;
    using SeldaVik.Runtime;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;
    using System;
    [FunctionLibrary("LightsBasic")]
    public static class LightsBasic
    {
        [Metadata("flt.library.graphics.lights.point.join", "PointLight", "Join", SubCategory = "Basic", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public static Light JoinPointLight
        ([ViewportTool(ViewportToolType.Translate)]
         Vector3 position,
         [Default(new float[] { 1.0f, 1.0f, 1.0f, 1.0f })]
         Color4 color,
         float  attenuationEnd = 1.0f,
         float ambientOcclusionFactor = 1.0f,
         bool applyOnTransparentObjects = false,
         IntensityMapSettings intensityMapSettings = null,
         bool enabled = true)
        {
            
            // A point light sets position, color and Radius (from attenuationEnd) but no
            // orientation, shadow or volumetric settings. Only IntensityMapSettings is defaulted
            // when null.
            return new Light()
            {
                Enabled = enabled,
                ApplyOnTransparent =  applyOnTransparentObjects,
                Color =  color,
                LightType = LightType.Point,
                Position = position,
                Radius = attenuationEnd,
                AmbientOcclusionFactor = ambientOcclusionFactor,
                IntensityMapSettings = intensityMapSettings ?? new IntensityMapSettings()
            }; 
        }

        [Metadata("flt.library.graphics.lights.directional.join", "DirectionalLight", "Join", SubCategory = "", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public static Light JoinDirectionalLight
        ([Default(new float[] { 0f, 0f, 0f, 1f })]
         Quaternion orientation,
         [Default(new float[] { 1.0f, 1.0f, 1.0f, 1.0f })]
         Color4 color,
         float ambientOcclusionFactor = 1.0f,
         bool applyOnTransparentObjects = false,
         bool castShadows = false,
         ShadowMapSettings shadowSettings = null,
         VolumetricSettings volumetricSettings = null,
         IntensityMapSettings intensityMapSettings = null,
         bool enabled = true)
        {
            // A directional light takes an orientation but no position or radius; the default
            // orientation (0, 0, 0, 1) is the identity quaternion. All three settings blocks are
            // defaulted when null, so CastShadows can be set without passing ShadowMapSettings.
            return new Light()
            {
                Enabled = enabled,
                Orientation = orientation,
                Color = color,
                ApplyOnTransparent = applyOnTransparentObjects,
                AmbientOcclusionFactor = ambientOcclusionFactor,
                LightType = LightType.Directional,
                CastShadows = castShadows,
                ShadowMapSettings = shadowSettings ?? new ShadowMapSettings(),
                VolumetricSettings = volumetricSettings ?? new VolumetricSettings(),
                IntensityMapSettings = intensityMapSettings ?? new IntensityMapSettings()
            };
        }

        [Metadata("flt.library.graphics.lights.spot.join", "SpotLight", "Join", SubCategory = "", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public static Light JoinSpotLight
        ([ViewportTool(ViewportToolType.Translate)]
         [Default(new float[] { 0f, 5f, 0f })] Vector3 position,
         [Default(new float[] { 0f, 0f, 0f, 1f })]
         Quaternion orientation,
         [Default(new float[] { 1.0f, 1.0f, 1.0f, 1.0f })]
         Color4 color,
         float fov = 45.0f,
         float fovDecay = 10.0f,
         float attenuationEnd = 1.0f,
         float ambientOcclusionFactor = 1.0f,
         bool applyOnTransparentObjects = false,
         bool castShadows = false,
         bool enabled = true,
         ShadowMapSettings shadowSettings = null,
         IntensityMapSettings intensityMapSettings = null)
        {

            // A spot light combines position, orientation and Radius with FieldOfView and
            // FieldOfViewDecay; by default it sits at (0, 5, 0) with a field of view of 45 and a
            // decay of 10. Shadow and intensity settings are defaulted when null, and volumetric
            // settings are not set here.
            return new Light()
            {
                Enabled = enabled,
                Position = position,
                Color = color, 
                Radius = attenuationEnd,
                AmbientOcclusionFactor = ambientOcclusionFactor,
                ApplyOnTransparent = applyOnTransparentObjects,
                FieldOfView = fov, 
                FieldOfViewDecay = fovDecay,
                LightType = LightType.Spot,
                Orientation = orientation,
                CastShadows = castShadows, 
                ShadowMapSettings = shadowSettings ?? new ShadowMapSettings(),
                IntensityMapSettings = intensityMapSettings ?? new IntensityMapSettings()
            };
        }

        [Metadata("flt.library.graphics.lights.getpoint", "GetPoint", "Light", SubCategory = "", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static PointLight GetPoint(Light light)
        {
            // A null light yields default(PointLight) instead of throwing.
            return light == null ? default(PointLight) : light.GetPointLightForInterop();
        }

        [Metadata("flt.library.graphics.lights.getdirection", "GetDirection", "Light", SubCategory = "", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static Vector3 GetDirection(Light light)
        {
            // A null light yields Vector3.Zero, so callers get a zero-length direction rather than
            // an exception.
            return light == null ? Vector3.Zero : light.Direction;
        }

        [Metadata("flt.library.graphics.lights.getspotcamera", "GetSpotCamera", "Light", SubCategory = "", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static Camera GetSpotCamera(Light light, float nearPlane = 0.01f)
        {
            // A null light yields a newly constructed Camera; otherwise nearPlane is forwarded to
            // the light's spot camera builder.
            return light == null ? new Camera() : light.GetSpotLightCamera( nearPlane);
        }

        [Metadata("flt.library.graphics.lights.fitdirectionalcamera", "FitDirectionalCamera", "Light", SubCategory = "", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static Camera FitDirectionalCamera(Light light, BoundingBox boundingBox, float inflate = 3.0f)
        {
            // boundingBox and inflate are forwarded to the light's own fitting routine; a null
            // light yields a newly constructed Camera.
            return light == null ? new Camera() : light.FitDirectionalLightCamera(boundingBox, inflate);
        }

        [Metadata("flt.library.graphics.lights.shadowmapsettings", "ShadowMapSettings", "Light", SubCategory = "", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static ShadowMapSettings ShadowMapSettings([Order(20)] BoundingBox UserBoundingBox, ShadowFilter Filter= ShadowFilter.PcfBox3x3, float bias = 1e-3f, float filterWidth = 1.0f, int mapSize = 512, ShadowFitMode DirectionalFit = ShadowFitMode.BoundingBox, float inflateBounds = 3.0f)
        {
            // mapSize becomes ShadowMapWidth, DirectionalFit becomes FitMode and UserBoundingBox
            // becomes FitUserBoundingBox. The defaults give a 512 map, a 3x3 box PCF filter and a
            // bias of 0.001.
            return new ShadowMapSettings()
            {
                Filter = Filter, Bias = bias, FilterWidth = filterWidth, ShadowMapWidth = mapSize, FitMode = DirectionalFit, FitUserBoundingBox = UserBoundingBox, InflateBounds = inflateBounds
            };
        }

        [Metadata("flt.library.graphics.lights.volumetricsettings", "VolumetricSettings", "Light", SubCategory = "", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static VolumetricSettings Volumetric([Order(20)]Matrix volumeDensityTransform,
            bool enabled = false, float scatteringFactor = 0.5f, float lightIntensityModifier = 1.0f,
            VolumetricSettingsRayStepCount rayStepCount = VolumetricSettingsRayStepCount._64,
            bool enableDensityVolume = false, int densityVolumeIndex = 0, float densityVolumeFactor = 0.5f)
        {
            // Each argument maps onto the field of the same meaning. With the defaults the block
            // is disabled, uses 64 ray steps and a scattering factor of 0.5, and the density
            // volume is off at index 0.
            return new VolumetricSettings()
            {
                Enabled = enabled, EnableDensityVolume = enableDensityVolume,
                VolumeDensityTransform = volumeDensityTransform,
                DensityVolumeIndex = densityVolumeIndex, rayStepCount = rayStepCount,
                DensityVolumeFactor = densityVolumeFactor, ScatteringFactor = scatteringFactor,
                LightIntensityModifier = lightIntensityModifier
            };
        }

        [Metadata("flt.library.graphics.lights.intensitymapsettings", "IntensityMapSettings", "Light", SubCategory = "", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static IntensityMapSettings IntensityMap([Order(20)]Matrix mapTransform,
            bool enabled = false, LightMapMode mode =  LightMapMode.IntensityMultiply, float intensityFactor = 1.0f, int intensityTextureIndex = 0)
        {
            // mapTransform is stored as TextureTilingTransform. By default the map is disabled,
            // multiplies intensity by a factor of 1 and reads texture index 0.
            return new IntensityMapSettings()
            {
                Enabled = enabled,
                Mode = mode,
                IntensityFactor = intensityFactor,
                IntensityTextureIndex = intensityTextureIndex,
                TextureTilingTransform = mapTransform
            };
        }
    }
}
