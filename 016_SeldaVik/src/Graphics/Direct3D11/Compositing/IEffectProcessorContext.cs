/*
 * Context handed to effect units and attached commands, exposing the current mask, dry/wet and
 * strength, with push and pop calls for dry/wet and strength, custom masks and clean-up tasks.
 */
using SharpDX;
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public interface IEffectProcessorContext
    {
        Texture2dReadView MaskTexture { get; }

        float DryWet { get; }
        float Strength { get; }

        void ApplyCustomMask(Texture2dReadView maskTexture);

        void AppendCustomCleanTask(System.Action customCleanTaskAction);
        void PushDryWet(float dryWet, OpacityOperationMode mode);
        void PopDryWet();

        void PushStrength(float dryWet, OpacityOperationMode mode);
        void PopStrength();
    }
}
