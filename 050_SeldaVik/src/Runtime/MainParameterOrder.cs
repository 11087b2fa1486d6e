/*
 * Says whether a main parameter comes first (Head) or last (Tail); Head is zero.
 */
namespace SeldaVik.Runtime
{
    public enum MainParameterOrder
    {
        Head,
        Tail
    }
}
