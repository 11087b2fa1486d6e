/*
 * Takes a value, nullable left and right values and a scale, and returns a value pair.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using System;

    public delegate Tuple<TValue, TValue> SmoothFunctionDelegate<TValue>(TValue current, TValue? left, TValue? right, float scale) where TValue : struct;
}
