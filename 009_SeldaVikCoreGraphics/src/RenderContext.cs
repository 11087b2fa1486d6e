/*
 * Declares a class that has no state and only an empty parameterless constructor.
 */
namespace SeldaVik.Core.Graphics
{
    public class RenderContext
    {
        public RenderContext()
        {

        }
    }
}
