using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Commands
{
    /// <summary> Collection of commands that are executed in a single frame of the application
    /// lifetime. Targets of commands are supplied to Execute method by the delegate. </summary>
    /// ------------------------------------------------------------------------
    public class CommandBundle
    {
        /// <summary>
        /// The array passed to the constructor is kept as is, not copied, so later changes to it by
        /// the caller show up here.
        /// </summary>
        private IReadOnlyList<IRuntimeCommand> commandList;

        public CommandBundle(params IRuntimeCommand[] commands)
        {
            if (commands == null)
            {
                throw new ArgumentNullException(nameof(commands));
            }

            this.commandList = commands;
        }

        /// <summary>
        /// Commands run in array order. An exception from the lookup or from a command stops the
        /// rest of the bundle.
        /// </summary>
        public void Execute(Func<Guid, object> objectInstanceFunc)
        {
            for (int i = 0; i < commandList.Count; i++)
            {
                IRuntimeCommand command = commandList[i];

                // Each command's target is looked up just before it runs, so a target attached or
                // detached by an earlier command in this bundle is seen by the later ones.
                object commandTarget = objectInstanceFunc(command.TargetId);
                command.Execute(commandTarget);
            }
        }
    }
}
