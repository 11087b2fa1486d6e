/*
 * A latch: once Input is true, Output becomes true and Inverse Output false, and they stay that
 * way on later calls until Reset is true.
 */
using SharpDX;
using SeldaVik.Core.Maths;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Interface;
using System.Xml.Serialization;

namespace SeldaVik.Nodes.Automaton
{
	[AutomatonNode(Name = "OneOff", Category = "Animation", SystemName = "flt.automaton.oneoff")]
	public class OneOffNode : IAutomatonNodeInstance
	{
        private GenericDataSinkPin<bool> input;
        private GenericDataSinkPin<bool> reset;
		private GenericDataSourcePin<bool> output;
        private GenericDataSourcePin<bool> invoutput;

		public void AssignContainer(IAutomatonNodeContainer container)
		{
		    input = container.CreateSink<bool>("Input");
            reset = container.CreateSink<bool>("Reset");
			output = container.CreateSource<bool>("Output");
            invoutput = container.CreateSource<bool>("Inverse Output");
		}

		public void Evaluate()
		{
            // Reset is checked before Input, so both true in one call leaves the latch set. A
            // false Input changes nothing, which is what holds the latched state.
            if (reset.Value)
            {
                output.Value = false;
                invoutput.Value = true;
            }

            if (input.Value)
            {
                output.Value = true;
                invoutput.Value = false;
                return;
            }
        }

        public void Dispose()
        {
        }
    }
}
