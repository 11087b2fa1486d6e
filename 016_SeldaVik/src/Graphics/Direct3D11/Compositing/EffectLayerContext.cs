/*
 * Records effect units and processor-context callbacks as EffectCommand values in one list, kept
 * in the order of the Register and AttachCommand calls; Clear empties it for reuse.
 */
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class EffectLayerContext : IEffectLayerContext
    {
        List<EffectCommand> allCommands = new List<EffectCommand>();
        /// <summary>
        /// Returns the list itself, not a copy, so later Register, AttachCommand or Clear calls
        /// show through it.
        /// </summary>
        public IReadOnlyList<EffectCommand> Commands => allCommands;

        public void Clear()
        {
            allCommands.Clear();
        }

        public void Register(IEffectUnit effectUnit)
        {
            allCommands.Add(EffectCommand.Unit(effectUnit));
        }

        public void AttachCommand(System.Action<IEffectProcessorContext> processorContextAction)
        {
            allCommands.Add(EffectCommand.ContextCommand(processorContextAction));
        }
    }
}
