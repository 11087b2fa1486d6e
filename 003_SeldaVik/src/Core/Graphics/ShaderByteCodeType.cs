/*
 * Lists byte-code kinds, the stages plus Effect and Library; VertexShader is zero.
 */
namespace SeldaVik.Core.Graphics
{
  public enum ShaderByteCodeType
  {
    VertexShader,
    HullShader,
    DomainShader,
    GeometryShader,
    PixelShader,
    ComputeShader,
    Effect,
    Library
  }
}
