using System.Collections.Generic;

namespace SeldaVik.Runtime
{
    public interface IInspectable
    {
        IReadOnlyList<IParameter> Parameters { get; }
    }
}
