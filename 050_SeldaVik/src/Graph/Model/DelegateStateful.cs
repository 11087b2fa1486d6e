/*
 * Declares a callback type that receives one result of the given instance type.
 */
namespace SeldaVik.Graph.Model
{
    public delegate void ScriptEventDelegate<TInstance>(TInstance result);
}
