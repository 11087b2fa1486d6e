/*
 * Pairs a target Guid with an action typed on T, so the action can run through the untyped
 * IRuntimeCommand interface.
 */
using System;

namespace SeldaVik.Core.Commands.Common
{
    public class RuntimeCommand<T> : IRuntimeCommand
    {
        private Guid targetId;
        private Func<T, RuntimeCommandResult> targetAction;

        public RuntimeCommand(Guid targetId, Func<T, RuntimeCommandResult> targetAction)
        {
            this.targetId = targetId;
            this.targetAction = targetAction;
        }

        public Guid TargetId => targetId;

        public RuntimeCommandResult Execute(object destination)
        {
            // The cast throws InvalidCastException when destination is not a T, and a null
            // destination fails when T is a value type.
            return targetAction((T) destination);
        }
    }
}
