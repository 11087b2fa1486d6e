/*
 * Four channel values, Red through Alpha, numbered zero to three in order.
 */
namespace SeldaVik.Core.Graphics
{
  public enum ColorChannel
  {
    Red,
    Green,
    Blue,
    Alpha
  }
}
