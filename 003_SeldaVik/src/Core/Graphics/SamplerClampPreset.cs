/*
 * Four preset values numbered zero to three; Wrap is zero and therefore the default.
 */
namespace SeldaVik.Core.Graphics
{
  public enum SamplerClampPreset
  {
    Wrap,
    Clamp,
    Mirror,
    BlackBorder
  }
}
