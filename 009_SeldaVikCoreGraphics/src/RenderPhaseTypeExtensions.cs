namespace SeldaVik.Core.Graphics
{
    public static class RenderPhaseTypeExtensions
    {
        /// <summary>
        /// The shadow map and depth prepass phases write depth only, no colour.
        /// </summary>
        public static bool IsDepthOnly(this RenderPhaseType renderPhase)
        {
            return renderPhase == RenderPhaseType.ShadowMap || renderPhase == RenderPhaseType.DepthPrepass;
        }
    }
}
