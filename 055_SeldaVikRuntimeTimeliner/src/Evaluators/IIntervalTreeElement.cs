/*
 * Declares a lookup that returns a pair of typed keyframes for a time.
 */
namespace SeldaVik.Runtime.Timeliner.Evaluators
{
    using System;

    public interface IIntervalTreeElement<T>
    {
        Tuple<Keyframe<T>, Keyframe<T>> GetInterval(float time);
    }
}
