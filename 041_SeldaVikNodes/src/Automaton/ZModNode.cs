/*
 * Integer node that writes MathUtils.Zmod of its Input and Mod sinks to Output, recomputed on
 * every Evaluate.
 */
namespace SeldaVik.Nodes.Automaton
{
    using SeldaVik.API;
    using SeldaVik.Graph.Interface;
    using SharpDX;
    using SeldaVik.Core.Maths;

    [AutomatonNode(Name = "ZMod", Category = "Value", SystemName = "flt.automaton.zmod")]
    public class ZModNode : IAutomatonNodeInstance
    {

        private GenericDataSinkPin<int> input;
        private GenericDataSinkPin<int> modvalue;
        private GenericDataSourcePin<int> output;

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            input = container.CreateSink<int>("Input");
            modvalue = container.CreateSink<int>("Mod");
            output = container.CreateSource<int>("Output");

        }

        public void Evaluate()
        {

            // Both sinks are passed as they are, so zero or negative Mod values reach
            // MathUtils.Zmod unchanged.
            output.Value = MathUtils.Zmod(input.Value, modvalue.Value);

        }

        public void Dispose()
        {

        }
    }


}
