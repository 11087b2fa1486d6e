/*
 * Picks a tempo from four integer parameters with an integer Switch input, then outputs 60 divided
 * by that tempo. Evaluate first reduces the switch value to an index from 0 to 4, then reads the
 * chosen parameter. Index 4 skips the division and outputs a fixed large value.
 */
using System;
using SeldaVik.API;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNode( Name = "BPMPresets", Category = "Value", SystemName = "flt.automaton.bpmpresets" )]
    public class BPMPresetsNode : IAutomatonNodeInstance
    {
        GenericDataSinkPin<int> sp;

        INodeParameter<int> input1;
        INodeParameter<int> input2;
        INodeParameter<int> input3;
        INodeParameter<int> input4;
        
        GenericDataSourcePin<float> output;

        public void AssignContainer( IAutomatonNodeContainer container )
        {
            sp = container.CreateSink<int>( "Switch" );

            // These defaults take effect only until the parameters are changed; 120 gives 60 / 120
            // = 0.5.
            input1 = container.CreateParameter<int>( "Input 1", 180 );
            input2 = container.CreateParameter<int>( "Input 2", 140 );
            input3 = container.CreateParameter<int>( "Input 3", 120 );
            input4 = container.CreateParameter<int>( "Input 4", 75 );

            output = container.CreateSource<float>( "Output" );
        }

        public void Evaluate()
        {
            int spval = Convert.ToInt32( sp.Value );
            // Math.Abs throws OverflowException for int.MinValue. Otherwise a negative switch
            // value acts like its magnitude, so -2 selects the same preset as 2.
            spval = Math.Abs( spval );
            // The remainder makes the index wrap: 5 selects index 0, and 7 selects index 2.
            spval %= 5;

            int val = 1;
            if( spval == 0 ) val = input1.Value;
            if( spval == 1 ) val = input2.Value;
            if( spval == 2 ) val = input3.Value;
            if( spval == 3 ) val = input4.Value;
            if( spval == 4 ) output.Value = 1000000;
            else
            {
                float freq = val;
                // A zero tempo is replaced by 100000 before the division, so the output becomes
                // 0.0006 rather than infinity.
                freq = freq == 0 ? 100000 : freq;
                output.Value = 60.0f / freq;
            }
        }


        public void Dispose()
        {
            
        }
    }
}
