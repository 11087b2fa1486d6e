/*
 * Declares a node contract that takes named string parameters and a separate Flush call.
 */
namespace SeldaVik.API
{
    public interface IDelayedParameterNodeInstance
    {
        void SetParameter(string name, string value);
        void Flush();
    }
}
