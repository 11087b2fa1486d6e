/*
 * A flip-flop. Each evaluation with Input true inverts a stored boolean, writes it to Output and
 * writes its negation to Inverse Output. Reset clears the stored value to false.
 */
using SharpDX;
using SeldaVik.Core.Maths;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Interface;
using System.Xml.Serialization;

namespace SeldaVik.Nodes.Automaton
{
	[AutomatonNode(Name = "Toggle", Category = "Animation", SystemName = "flt.automaton.toggle")]
	public class ToggleNode : IAutomatonNodeInstance
	{
        private GenericDataSinkPin<bool> input;
        private GenericDataSinkPin<bool> reset;
		private GenericDataSourcePin<bool> output;
        private GenericDataSourcePin<bool> invoutput;

        /// <summary>
        /// The state is kept here rather than read back from Output, so each flip starts from the
        /// node's own last value.
        /// </summary>
        private bool currentvalue = false;

		public void AssignContainer(IAutomatonNodeContainer container)
		{
            input = container.CreateSink<bool>("Input");
            reset = container.CreateSink<bool>("Reset");
			output = container.CreateSource<bool>("Output");
            invoutput = container.CreateSource<bool>("Inverse Output");
		}

		public void Evaluate()
		{
            if (reset.Value)
            {
                currentvalue = false;

                output.Value = currentvalue;
                invoutput.Value = !currentvalue;
            }

            // Input is read as a level, so holding it true flips the state on every call. With
            // Reset and Input both true, the reset runs first and the flip then leaves Output
            // true.
            if (input.Value)
            {
                currentvalue = !currentvalue;
                output.Value = currentvalue;
                invoutput.Value = !currentvalue;
            }
        }

        public void Dispose()
        {
        }
    }
}
