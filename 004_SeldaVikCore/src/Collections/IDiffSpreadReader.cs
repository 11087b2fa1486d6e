namespace SeldaVik.Core.Collections
{
    /// <summary>
    /// A spread reader that also tells whether any slice changed since its value was last saved,
    /// so a collection operator can skip its work when its input is unchanged.
    /// </summary>
    public interface IDiffSpreadReader<T> : ISpreadReader<T>, IChangedChecker
    {
    }
}
