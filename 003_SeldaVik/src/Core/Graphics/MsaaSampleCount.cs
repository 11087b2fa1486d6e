/*
 * Each member's integer value equals its name, so casting yields 1, 2, 4 or 8; the default value 0
 * matches no member.
 */
namespace SeldaVik.Core.Graphics
{
  public enum MsaaSampleCount
  {
    One = 1,
    Two = 2,
    Four = 4,
    Eight = 8
  }
}
