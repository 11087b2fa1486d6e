/*
 * Lets an effect layer register effect units and attach actions that run against the processor
 * context.
 */
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public interface IEffectLayerContext
    {
        void Register(IEffectUnit effectUnit);

        void AttachCommand(System.Action<IEffectProcessorContext> processorContextAction);
    }
}
