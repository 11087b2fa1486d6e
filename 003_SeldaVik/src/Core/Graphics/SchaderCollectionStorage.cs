/*
 * Three storage choices numbered zero to two; Default is the zero value.
 */
namespace SeldaVik.Core.Graphics
{
  public enum SchaderCollectionStorage
  {
    Default,
    PreferIsolated,
    PreferShared
  }
}
