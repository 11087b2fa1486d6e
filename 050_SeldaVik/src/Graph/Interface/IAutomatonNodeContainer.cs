/*
 * Declares a node container that creates typed source and sink pins and looks up named bool and
 * string behaviours, tied to the automaton pin factory.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Interface
{
    public interface IAutomatonNodeContainer : INodeContainer<IAutomatonPinFactory>
    {
        GenericDataSourcePin<T> CreateSource<T>(string name, int order = 0);

        /// <summary>
        /// This overload gives the sink a default value; the next one takes none.
        /// </summary>
        GenericDataSinkPin<T> CreateSink<T>(string name, T defaultvalue, int order = 0);

        GenericDataSinkPin<T> CreateSink<T>(string name, int order = 0);

        IBoolBehaviour GetBoolBehaviour(string name);

        IStringType GetStringBehaviour(string name);
    }
}
