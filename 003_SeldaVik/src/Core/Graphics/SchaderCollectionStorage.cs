namespace SeldaVik.Core.Graphics
{
  public enum SchaderCollectionStorage
  {
    /// <summary>
    /// Default is 0, so an unset field means Default rather than a preference.
    /// </summary>
    Default,
    PreferIsolated,
    PreferShared,
    /// <summary>
    /// The names the collections declare: Global and Application share one collection, Local keeps its own.
    /// </summary>
    Global = PreferShared,
    Application = PreferShared,
    Local = PreferIsolated
  }
}
