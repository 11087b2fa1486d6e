/*
 * Four format presets numbered zero to three; StandardRGBA is zero and therefore the enum's
 * default value.
 */
namespace SeldaVik.Core.Graphics
{
  public enum FormatPresets
  {
    StandardRGBA,
    Float32RGBA,
    Float32RG,
    Float16RG,
  }
}
