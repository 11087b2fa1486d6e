using System;

namespace SeldaVik.Core
{
    /// <summary>
    /// A name read from the given function each time it is asked for.
    /// </summary>
    public sealed class DelegateNamed : INamed
    {
        private readonly Func<string> getName;

        public DelegateNamed(Func<string> getName)
        {
            this.getName = getName;
        }

        public string Name => getName();
    }
}
