namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// How AspectRatios.GetScalingFactor fits a texture's aspect ratio into its target.
    /// </summary>
    public enum AspectRatioFittingMode
    {
        Stretch,
        WithinWidth,
        WithinHeight,
        LetterBox,
        Crop
    }
}
