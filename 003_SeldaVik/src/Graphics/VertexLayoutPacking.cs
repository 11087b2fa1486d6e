/*
 * Two packing choices: Array is zero and the default, and Packed is one.
 */
namespace SeldaVik.Graphics
{
  public enum VertexLayoutPacking
  {
    Array,
    Packed
  }
}
