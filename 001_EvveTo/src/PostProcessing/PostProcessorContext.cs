/*
 * An empty context type with only a parameterless constructor.
 */
using FeralTic.DX11;

namespace EvveTo.PostProcessing
{
    public class PostProcessorContext
    {
        public PostProcessorContext()
        {

        }

    }
}
