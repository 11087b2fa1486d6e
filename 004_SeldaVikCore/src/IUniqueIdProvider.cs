/*
 * Exposes a Guid identifier through a read-only UniqueId property.
 */
namespace SeldaVik.Core
{
    using System;

    public interface IUniqueIdProvider
    {
        Guid UniqueId { get; }
    }
}
