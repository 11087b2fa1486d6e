namespace SeldaVik.Common.Maths.Skeleton
{
    /// <summary>
    /// The bone table of one skeleton, as an IBoneTableProvider hands it out by skeleton id.
    /// </summary>
    public interface IBoneTable
    {
    }
}
