/*
 * Supplies a fixed Guid identity set at construction; the setter is private, so the value does not
 * change afterwards.
 */
using System;

namespace SeldaVik.Core
{
    public class DefaultUniqueIdProvider : IUniqueIdProvider
    {
        public DefaultUniqueIdProvider(Guid uid)
        {
            this.UniqueId = uid;
        }

        public Guid UniqueId { get; private set; }
    }
}
