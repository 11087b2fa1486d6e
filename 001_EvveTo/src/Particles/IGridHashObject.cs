using FeralTic.DX11;

namespace EvveTo.Particles
{
    /// <summary>
    /// A spatial hash of the particle positions, built each frame and bound to the shaders that
    /// query neighbours.
    /// </summary>
    public interface IGridHashObject
    {
        void Apply(RenderContext context, IDxUnorderedResource positionbuffer, int ElementCount, int ProcessCount);

        void ApplyGrid(EffectInstance shader);
    }
}
