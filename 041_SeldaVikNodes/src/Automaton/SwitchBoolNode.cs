/*
 * Routes one of two bool inputs to the output, chosen by the parity of an integer Switch input on
 * each Evaluate call. The container creates all pins in AssignContainer.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNode( Name = "SwitchBool", Category = "Value", SystemName = "flt.automaton.switchbool" )]
    public class SwitchBoolNode : IAutomatonNodeInstance
    {
        GenericDataSinkPin<int> sp;
        GenericDataSinkPin<bool> input1;
        GenericDataSinkPin<bool> input2;

        GenericDataSourcePin<bool> output;

        public void AssignContainer( IAutomatonNodeContainer container )
        {
            sp = container.CreateSink<int>( "Switch" );

            input1 = container.CreateSink<bool>( "Input 1" );
            input2 = container.CreateSink<bool>( "Input 2" );

            output = container.CreateSource<bool>( "Output" );
        }

        public void Evaluate()
        {
            int spval = Convert.ToInt32( sp.Value );
            // Math.Abs throws OverflowException for int.MinValue. Other negative values pick the
            // same input as their magnitude.
            spval = Math.Abs( spval );
            spval %= 2;

            // Even values select Input 1 and odd values select Input 2. For example, -3 becomes 3,
            // then 1, so Input 2 is chosen.
            output.Value = spval == 0 ? input1.Value : input2.Value;
        }


        public void Dispose()
        {
            
        }
    }
}
