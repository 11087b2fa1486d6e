/*
 * Handles a processor's outcome: disabled, drawn in place, or drawn into a new target of a given
 * format.
 */
using SharpDX.DXGI;

namespace EvveTo.PostProcessing
{
    public interface IPostProcessorResultHandler
    {
        void HandleDisabled();

        void HandleInPlace(InPlacePostProcessorDelegate task);

        void HandleNewTarget(Format format, NewTargetPostProcessorDelegate task);
    }
}
