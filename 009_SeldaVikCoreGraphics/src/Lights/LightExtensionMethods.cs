namespace SeldaVik.Core.Graphics.Lights
{
    using SharpDX;

    public static class LightExtensionMethods
    {
        /// <summary>
        /// The shader form of a point light: the light fades out by Radius, starting from its
        /// centre.
        /// </summary>
        public static PointLight GetPointLightForInterop(this Light light)
        {
            return new PointLight()
            {
                Position = light.Position,
                AttenuationStart = 0f,
                Color = new Vector3(light.Color.Red, light.Color.Green, light.Color.Blue),
                AttenuationEnd = light.Radius
            };
        }

        public static DirectionalLight GetDirectionalForInterop(this Light light)
        {
            return new DirectionalLight()
            {
                Direction = light.Direction,
                AOFactor = light.AmbientOcclusionFactor,
                Color = new Vector3(light.Color.Red, light.Color.Green, light.Color.Blue)
            };
        }

        /// <summary>
        /// The shader form of a spot light: a point light's reach along the light's direction,
        /// inside its field of view, fading towards the cone's edge by FieldOfViewDecay.
        /// </summary>
        public static SpotLight GetSpotLightForInterop(this Light light)
        {
            return new SpotLight()
            {
                Position = light.Position,
                AttenuationStart = 0f,
                Color = new Vector3(light.Color.Red, light.Color.Green, light.Color.Blue),
                AttenuationEnd = light.Radius,
                Direction = light.Direction,
                Fov = light.FieldOfView,
                FovDecay = light.FieldOfViewDecay
            };
        }
    }
}
