/*
 * Declares command contracts: an untyped one with a target Guid and Execute, and a typed Apply.
 */
using System;

namespace SeldaVik.Core.Commands
{
    public interface IRuntimeCommand
    {
        Guid TargetId { get; }
        RuntimeCommandResult Execute(Object destination);
    }

    public interface IRuntimeCommand<TDest>
    {
        void Apply(TDest destinationbject);
    }
}
