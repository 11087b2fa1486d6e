/*
 * Declares a type converter that also exposes a set of parameters.
 */
using SeldaVik.Core;
using System.Collections.Generic;

namespace SeldaVik.Runtime
{
    public interface IConfigurableTypeConverter : ITypeConverter
    {
        IEnumerable<IParameter> Parameters { get; }
    }
}
