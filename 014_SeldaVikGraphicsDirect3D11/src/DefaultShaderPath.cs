/*
 * Fixed virtual file system paths for the base vertex and pixel shader folders.
 */
using Zio;

namespace SeldaVik.Graphics.Direct3D11 {
  public static class DefaultShaderPath {
    public static readonly UPath BaseVertexShaderPath = "/fx/base/VS/";
    public static readonly UPath BasePixelShaderPath = "/fx/base/PS/";
  }
}
