using SeldaVik.Core.Graphics.Lights;
using System;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// Scene render light process, responsible for culling the scene lights and writing them to the light buffers.
    /// </summary>
    public class SceneLightProcessor : IDisposable
    {
        #region Fields

        private Direct3D11GraphicsDevice graphicsDevice;
        private SceneLightBuffers lightBuffers;

        /// <summary>
        /// The number of directional lights applied.
        /// </summary>
        public int DirectionalLightCount => lightCollector.DirectionalLights.Count;

        /// <summary>
        /// The number of point lights applied.
        /// </summary>
        public int PointLightCount => lightCollector.PointLights.Count;

        /// <summary>
        /// The number of spot lights applied.
        /// </summary>
        public int SpotLightCount => lightCollector.SpotLights.Count;

        #endregion // Fields

        #region Implement
        /// <summary>
        /// One collector is reused across frames and cleared at the start of each apply.
        /// </summary>
        private LightCollector lightCollector = new LightCollector();

        #endregion // Implement

        #region Constructor

        /// <summary>
        /// Creates a new instance of <see cref="SceneLightProcessor"/>
        /// </summary>
        /// <param name="graphicsDevice">The graphics device.</param>
        public SceneLightProcessor(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // The light buffers use their default capacity of 512 lights per type.
            this.lightBuffers = new SceneLightBuffers(this.graphicsDevice);
        }
        #endregion // Constructor

        #region Public

        #region RenderLightPreprocess

        /// <summary>
        /// Applies a spred of light containaers with this processor using a frustum.
        /// All the non frustum culled lights will be used when rendering and they will be written to a gpu structured buffers.
        /// </summary>
        /// <param name="lights">A list of light spreads.</param>
        /// <param name="boundingFrustum">The scene bounding frustum.</param>
        public void ApplyCulledLights(IReadOnlyList<Core.Collections.Spread<Light>> lights, SharpDX.BoundingFrustum boundingFrustum)
        {
            // Clearing first means each call replaces the previous frame's lights; calls do not
            // add up.
            lightCollector.Clear();

            for (int i = 0; i < lights.Count; i++)
            {
                Core.Collections.Spread<Light> lightSpread = lights[i];

                for (int j = 0; j < lightSpread.SliceCount; j++)
                {
                    Light light = lightSpread[j];
                    // Disabled lights are skipped before any conversion, and a null light in a
                    // spread would throw here.
                    if (!light.Enabled)
                    {
                        continue;
                    }

                    // Light types other than point, directional and spot are dropped without
                    // error.
                    if (light.LightType == Core.Graphics.Lights.LightType.Point)
                    {
                        var pointLight = LightExtensionMethods.GetPointLightForInterop(light);
                        lightCollector.Add(ref pointLight);
                    }
                    else if (light.LightType == Core.Graphics.Lights.LightType.Directional)
                    {
                        var directionalLight = LightExtensionMethods.GetDirectionalForInterop(light);
                        lightCollector.Add(ref directionalLight);
                    }
                    else if (light.LightType == Core.Graphics.Lights.LightType.Spot)
                    {
                        var spotLight = LightExtensionMethods.GetSpotLightForInterop(light);
                        lightCollector.Add(ref spotLight);
                    }
                }
            }

            // Culling runs once after every spread has been gathered, not once per spread.
            lightCollector.FrustumCull(boundingFrustum);
        }

        /// <summary>
        /// Applies a list of lights with this processor using a frustum.
        /// All the non frustum culled lights will be used when rendering and they will be written to a gpu structured buffers.
        /// </summary>
        /// <param name="lights">A list of lights.</param>
        /// <param name="boundingFrustum">The scene bounding frustum.</param>
        public void ApplyCulledLights(IReadOnlyList<Light> lights, SharpDX.BoundingFrustum boundingFrustum)
        {
            lightCollector.Clear();

            for (int i = 0; i < lights.Count; i++)
            {
                Light light = lights[i];
                if (!light.Enabled)
                {
                    continue;
                }

                if (light.LightType == Core.Graphics.Lights.LightType.Point)
                {
                    var pointLight = LightExtensionMethods.GetPointLightForInterop(light);
                    lightCollector.Add(ref pointLight);
                }
                else if (light.LightType == Core.Graphics.Lights.LightType.Directional)
                {
                    var directionalLight = LightExtensionMethods.GetDirectionalForInterop(light);
                    lightCollector.Add(ref directionalLight);
                }
                else if (light.LightType == Core.Graphics.Lights.LightType.Spot)
                {
                    var spotLight = LightExtensionMethods.GetSpotLightForInterop(light);
                    lightCollector.Add(ref spotLight);
                }
            }

            lightCollector.FrustumCull(boundingFrustum);
        }

        #endregion // RenderLightPreprocess

        /// <summary>
        /// Writes the processing lights buffer data.
        /// </summary>
        /// <param name="graphicsContext">The graphics context.</param>
        public void Write(Direct3D11GraphicsContext graphicsContext)
        {
            lightBuffers.WriteFromCollector(graphicsContext, lightCollector);
        }

        /// <summary>
        /// Attaches the lights light buffer data. <see cref="SceneRenderer.SceneLightBuffers.Attach(Direct3D11GraphicsContext)"/>.
        /// </summary>
        /// <param name="graphicsContext">The graphics context.</param>
        public void Attach(Direct3D11GraphicsContext graphicsContext)
        {
            lightBuffers.Attach(graphicsContext);
        }

        /// <summary>
        /// Detaches the lights light buffer data.
        /// </summary>
        /// <param name="graphicsContext">The graphics context.</param>
        public void Detach(Direct3D11GraphicsContext graphicsContext)
        {
            lightBuffers.Detach(graphicsContext);
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref lightBuffers);
        }

        #endregion // Public
    }
}
