/*
 * Exposes a read-only list of reference assemblies and a Changed event for its listeners.
 */
using System.Collections.Generic;
using System.Reflection;

namespace SeldaVik.Runtime.Scripting
{
    public interface IDotNetReferenceProvider
    {
        IReadOnlyList<Assembly> ReferenceAssemblies { get; }

        event System.EventHandler Changed;
    }
}
