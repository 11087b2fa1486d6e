/*
 * A counter that adds By to its integer Output on each evaluation where Input is true, and sets
 * Output to 0 when Reset is true.
 */
using SharpDX;
using SeldaVik.Core.Maths;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Interface;
using System.Xml.Serialization;

namespace SeldaVik.Nodes.Automaton
{
	[AutomatonNode(Name = "Increment", Category = "Animation", SystemName = "flt.automaton.increment")]
	public class IncrementNode : IAutomatonNodeInstance
	{
        private GenericDataSinkPin<bool> input;
        private GenericDataSinkPin<int> incrby;
        private GenericDataSinkPin<bool> reset;
		private GenericDataSourcePin<int> output;

		public void AssignContainer(IAutomatonNodeContainer container)
		{
			input = container.CreateSink<bool>("Input");
            incrby = container.CreateSink<int>("By");
            reset = container.CreateSink<bool>("Reset");
			output = container.CreateSource<int>("Output");
		}

		public void Evaluate()
		{
            // Reset runs before the increment, so Reset and Input together give By rather than 0.
            // Input held true adds By on every call, so By 2 over three calls gives 6.
            if (reset.Value)
            {
                output.Value = 0;
            }
            if(input.Value)
            {
                output.Value = output.Value + incrby.Value;
            }
        }

        public void Dispose()
        {
        }
    }
}
