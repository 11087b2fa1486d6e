/*
 * A contract exposing two read-only strings: an include name and its code text.
 */
namespace SeldaVik.Core.Graphics
{
  public interface IShaderPart
  {
    string IncludeName { get; }
    string Code { get; }
  }
}
