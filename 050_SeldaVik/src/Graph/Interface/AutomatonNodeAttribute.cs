/*
 * Declares an attribute type that adds nothing to API.NodeAttribute.
 */
namespace SeldaVik.Graph.Interface
{
    public class AutomatonNodeAttribute : API.NodeAttribute
    {
    }
}
