namespace SeldaVik.Core.Graphics.Lights
{
    using SeldaVik.Core.Collections;
    using SharpDX;

    /// <summary>
    /// Gathers the shader forms of a frame's lights, one list per light type, in the order added;
    /// the lists' arrays are written as they are to the light buffers.
    /// </summary>
    public sealed class LightCollector
    {
        public StructList<PointLight> PointLights { get; } = new StructList<PointLight>();

        public StructList<SpotLight> SpotLights { get; } = new StructList<SpotLight>();

        public StructList<DirectionalLight> DirectionalLights { get; } = new StructList<DirectionalLight>();

        /// <summary>
        /// Spot lights that cast shadows, each with its shadow map settings.
        /// </summary>
        public StructSettingsList<SpotLight, ShadowMapSettings> ShadowSpotLights { get; } = new StructSettingsList<SpotLight, ShadowMapSettings>();

        public void Add(ref PointLight light) => this.PointLights.Add(light);

        public void Add(ref SpotLight light) => this.SpotLights.Add(light);

        public void Add(ref DirectionalLight light) => this.DirectionalLights.Add(light);

        public void Clear()
        {
            this.PointLights.Clear();
            this.SpotLights.Clear();
            this.DirectionalLights.Clear();
            this.ShadowSpotLights.Clear();
        }

        /// <summary>
        /// Drops the point and spot lights whose sphere of reach (position, attenuation end) lies
        /// wholly outside the frustum; directional lights reach everywhere and all stay.
        /// </summary>
        public void FrustumCull(BoundingFrustum frustum)
        {
            for (int i = this.PointLights.Count - 1; i >= 0; i--)
            {
                var light = this.PointLights[i];
                if (frustum.Contains(new BoundingSphere(light.Position, light.AttenuationEnd)) == ContainmentType.Disjoint)
                    this.PointLights.RemoveAt(i);
            }

            for (int i = this.SpotLights.Count - 1; i >= 0; i--)
            {
                var light = this.SpotLights[i];
                if (frustum.Contains(new BoundingSphere(light.Position, light.AttenuationEnd)) == ContainmentType.Disjoint)
                    this.SpotLights.RemoveAt(i);
            }
        }
    }
}
