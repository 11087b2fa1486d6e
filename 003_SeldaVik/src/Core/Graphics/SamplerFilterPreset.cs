/*
 * Linear is zero and the default, Point is four and Anisotropic is eight, so each non-zero member
 * occupies its own separate bit.
 */
namespace SeldaVik.Core.Graphics
{
  public enum SamplerFilterPreset
  {
    Linear,
    Point = 0b100,
    Anisotropic = 0b1000
  }
}
