/*
 * Two constant-value nodes that each expose a vector parameter on an Output pin. Evaluate copies
 * the parameter to the pin on every call, so an edited value appears at the next evaluation.
 */
namespace SeldaVik.Nodes.Automaton
{
    using SeldaVik.API;
    using SeldaVik.Graph.Interface;
    using SharpDX;

    [AutomatonNode(Name = "Vector2", Category = "Value", SystemName = "flt.automaton.vector2")]
    public class Vector2Node : IAutomatonNodeInstance
    {
        private INodeParameter<Vector2> b;
        private GenericDataSourcePin<Vector2> output;

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            // The value defaults to the zero vector until edited.
            b = container.CreateParameter<Vector2>("Value", Vector2.Zero);
            output = container.CreateSource<Vector2>("Output");
        }

        public void Evaluate()
        {
            // The parameter is copied to the output unconditionally, even when it has not changed.
            output.Value = b.Value;
        }

        public void Dispose()
        {

        }

    }

    [AutomatonNode(Name = "Vector3", Category = "Value", SystemName = "flt.automaton.vector3")]
    public class Vector3Node : IAutomatonNodeInstance
    {
        private INodeParameter<Vector3> b;
        private GenericDataSourcePin<Vector3> output;

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            // The Vector3 variant defaults to Vector3.Zero in the same way.
            b = container.CreateParameter<Vector3>("Value", Vector3.Zero);
            output = container.CreateSource<Vector3>("Output");
        }

        public void Evaluate()
        {
            output.Value = b.Value;
        }

        public void Dispose()
        {

        }

    }

}
