/*
 * A tagged command for an effect layer: CommandType tells which field carries the payload,
 * EffectUnit or ContextAction, and each factory sets the type with its matching field, leaving the
 * other at its default.
 */
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public struct EffectCommand
    {
        public EffectCommandType CommandType;
        public IEffectUnit EffectUnit;
        public System.Action<IEffectProcessorContext> ContextAction;

        public static EffectCommand Unit(IEffectUnit EffectUnit) => new EffectCommand { CommandType = EffectCommandType.EffectUnit, EffectUnit = EffectUnit };
        public static EffectCommand ContextCommand(System.Action<IEffectProcessorContext> contextAction) => new EffectCommand { CommandType = EffectCommandType.ContextCommand, ContextAction = contextAction };
    }
}
