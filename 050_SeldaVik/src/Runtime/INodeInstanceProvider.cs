/*
 * Returns an object for an id and a type, with an overload that adds a separate state type.
 */
using System;

namespace SeldaVik.Runtime
{
    public interface INodeInstanceProvider
    {
        object GetInstance(Guid id, Type t);
        object GetInstance(Guid id, Type tinstance, Type tstate);
    }
}
