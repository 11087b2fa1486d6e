using SeldaVik.API;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Signature of a parameter update event handler
    /// </summary>
    /// <typeparam name="T">The data type of the parameter value</typeparam>
    /// <param name="parameter">The parameter which value has updated</param>
    /// <param name="commandSource">The source of the command which triggered the update</param>
    /// <param name="oldValue">The parameter's old value</param>
    /// <param name="newValue">The new value after the update</param>
    public delegate void ParameterUpdateDelegate<T>(INodeParameter<T> parameter, CommandSource commandSource, T oldValue, T newValue);

    /// <summary>
    /// Signature of a callback function for updating a parameter's value with a new instance
    /// </summary>
    /// <typeparam name="T">The data type of the parameter value</typeparam>
    /// <param name="source">The source of the update command</param>
    /// <param name="newValue">The new parameter value</param>
    public delegate void ParameterUpdateCommand<T>(CommandSource source, T newValue);

    /// <summary>
    /// Callback delegate method when a parameter has actually updated it's value.
    /// </summary>
    public delegate void ParameterUpdatedDelegate<T>(T instance, CommandSource source);
}
