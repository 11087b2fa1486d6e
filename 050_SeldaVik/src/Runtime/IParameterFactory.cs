/*
 * Declares a factory that creates typed parameters identified by name.
 */
namespace SeldaVik.Runtime
{
    public interface IParameterFactory
    {
        IParameter<TType> Create<TType>(string name);
    }
}
