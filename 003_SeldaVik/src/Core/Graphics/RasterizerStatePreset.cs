/*
 * Eight preset values numbered zero to seven; BackCull is zero and therefore the default.
 */
namespace SeldaVik.Core.Graphics
{
  public enum RasterizerStatePreset
  {
    BackCull,
    FrontCull,
    NoCull,
    WireFrame,
    LineAlphaBlend,
    LineQuadrilateral,
    NoCullScissorClip,
    NoDepthClip
  }
}
