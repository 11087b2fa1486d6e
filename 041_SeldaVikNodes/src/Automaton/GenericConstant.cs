/*
 * Publishes a user-set constant: the Value parameter, which defaults to default(T) (0 for int,
 * null for reference types), is copied to the Output source on every Evaluate.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Nodes.Automaton
{
    [OpenGeneric]
    [AutomatonNode(Name = "Constant", Category = "Generic", SystemName = "flt.automaton.constant")]
    public class GenericConstant<T> : IAutomatonNodeInstance
    {
        INodeParameter<T> value;
        IDataSource<T> output;

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            value = container.CreateParameter("Value", default(T));
            output = container.CreateSource<T>("Output", 0);
        }

        public void Evaluate()
        {
            output.Value = value.Value;
        }
    }
}
