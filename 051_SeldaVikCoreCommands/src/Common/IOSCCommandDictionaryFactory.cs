/*
 * Maps string keys to functions that build a runtime command from an OffsetObjectArray.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Collections;

namespace SeldaVik.Core.Commands.Common
{
    public interface IOSCCommandDictionaryFactory
    {
        IReadOnlyDictionary<string, Func<OffsetObjectArray, IRuntimeCommand>> GetCommands();
    }
}
