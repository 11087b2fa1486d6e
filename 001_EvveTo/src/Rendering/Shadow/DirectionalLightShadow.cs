using System.Collections.Generic;
using EvveTo.PostProcessing.Lights;
using SeldaVik.Core.Graphics.Lights;

namespace EvveTo.Rendering.Shadow
{
    /// <summary>
    /// A directional light that casts shadows: one shadow camera, or several for cascades, and
    /// an optional per-light override of the shadow settings.
    /// </summary>
    public class DirectionalLightShadow
    {
        public DirectionalLight Light { get; set; }

        public List<ICameraObject> Camera { get; set; }

        public IShadowOverride Override { get; set; }
    }
}
