/*
 * Supplies a current time as a TimeSpan.
 */
namespace SeldaVik.Core
{
    using System;

    public interface IClock
    {
        TimeSpan CurrentTime { get; }
    }
}
