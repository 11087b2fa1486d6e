/*
 * Four storage choices numbered zero to three; Isolated is zero and therefore the default.
 */
namespace SeldaVik.Core.Graphics
{
  public enum ShaderCollectionFactoryStorage
  {
    Isolated,
    Shared,
    ForceIsolated,
    ForceShared
  }
}
