namespace EvveTo.PostProcessing.Lights
{
    /// <summary>
    /// Per-light shadow settings; each Override flag says whether its value replaces the
    /// processor's own.
    /// </summary>
    public interface IShadowOverride
    {
        bool OverrideMode { get; }
        eShadowMode ShadowMode { get; }

        bool OverrideBias { get; }
        float Bias { get; }

        bool OverrideWidth { get; }
        float Width { get; }

        SharpDX.Size2 Size { get; }
    }
}
