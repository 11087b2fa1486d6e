namespace SeldaVik.Core.Graphics.Lights
{
    using SharpDX;

    public class ShadowMapSettings
    {
        public ShadowFilter Filter;

        public float Bias;

        public float FilterWidth;

        /// <summary>
        /// The shadow map is square, so this is also its height.
        /// </summary>
        public int ShadowMapWidth;

        public ShadowFitMode FitMode;

        /// <summary>
        /// The box a directional shadow is fitted to when FitMode is BoundingBox.
        /// </summary>
        public BoundingBox FitUserBoundingBox;

        /// <summary>
        /// How much the fitted bounds are grown, so casters just outside still throw shadows.
        /// </summary>
        public float InflateBounds;

        /// <summary>
        /// The defaults match the library operator: a 512 map with a bias of 0.001, a filter width
        /// of 1, fitted to the user box grown by 3.
        /// </summary>
        public ShadowMapSettings()
        {
            this.Filter = ShadowFilter.PcfBox3x3;
            this.Bias = 1e-3f;
            this.FilterWidth = 1f;
            this.ShadowMapWidth = 512;
            this.FitMode = ShadowFitMode.BoundingBox;
            this.FitUserBoundingBox = new BoundingBox(new Vector3(-1), new Vector3(1));
            this.InflateBounds = 3f;
        }
    }
}
