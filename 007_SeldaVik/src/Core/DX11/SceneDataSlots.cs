namespace SeldaVik.Core.DX11
{
    /// <summary>
    /// Fixed register slots the shaders must use. Changing a value here requires the same change in
    /// the shader code.
    /// </summary>
    public static class SceneDataSlots
    {
        public static class ConstantBuffers
        {
            /// <summary>
            /// The active camera slot
            /// </summary>
            public const int ActiveCameraSlot = 12;

            /// <summary>
            /// The main camera slot
            /// The main camera is in charge of choosing which Screen use during a pass
            /// </summary>
            public const int MainCameraSlot = 13;

            /// <summary>
            /// Contains contant buffer with info about scene lights
            /// </summary>
            public const int LightInfo = 10;
        }
        public static class Resources
        {
            /// <summary>
            /// Environment cube map shader resource
            /// </summary>
            public const int EnvironmentMap = 80;
            /// <summary>
            /// Irradiance map used for indirect light
            /// </summary>
            public const int IrradianceMap = 81;
            /// <summary>
            /// array of <see cref="Core.Lights.DirectionalLight"/>
            /// </summary>
            public const int DirectionalLights = 82;

            /// <summary>
            /// Array of <see cref="Core.Lights.PointLight"/>
            /// </summary>
            public const int PointLights = 83;
            /// <summary>
            /// Array of <see cref="Core.Lights.SpotLight"/>
            /// </summary>
            public const int SpotLights = 84;
        }

        public static class Samplers
        {
            /// <summary>
            /// Register 15 is the highest of the 16 sampler slots that Direct3D 11 provides.
            /// </summary>
            public const int EnvironmentMap = 15;
        }
    }
}
