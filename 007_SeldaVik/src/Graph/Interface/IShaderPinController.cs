/*
 * Exposes the data sink pin instance behind this controller.
 */
using SeldaVik.API;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Interface
{
    public interface IShaderPinController
    {
        IDataSinkPinInstance Pin { get; }
    }
}
