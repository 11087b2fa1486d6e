/*
 * Returns the types allowed next, given the types already chosen before them.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Runtime
{
    public interface IGenericConstraint
    {
        IEnumerable<Type> AllowedTypes(params Type[] previousTypes);
    }
}
