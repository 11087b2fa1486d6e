/*
 * Effect step with a descriptor, applied to an input texture view within a processor context.
 */
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public interface IEffectUnit
    {
        EffectUnitDescriptor Descriptor { get; }
        void Apply(IEffectProcessorContext process, Texture2dReadView input);
    }
}
