/*
 * Compares two float inputs with an operator chosen from an enum parameter and outputs the bool
 * result. The container gets a StaticEnum of eOp so the operator can be chosen. Evaluate casts the
 * parameter's integer back to eOp and writes the result of the matching case.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNode( Name = "Comparison", Category = "Value", SystemName = "flt.automaton.comparisonop" )]
    public class CompOpNode : IAutomatonNodeInstance
    {
        IEnumParameter mode;

        GenericDataSinkPin<float> input1;
        GenericDataSinkPin<float> input2;

        GenericDataSourcePin<bool> output;

        /// <summary>
        /// The members map to parameter values by position: GreaterEq is 0 and Greater is 3.
        /// </summary>
        enum eOp { GreaterEq, LowerEq, Lower, Greater }

        public void AssignContainer( IAutomatonNodeContainer container )
        {
            mode = container.CreateEnumParameter( "Operator" );
            mode.SetEnum( new StaticEnum<eOp>() );

            input1 = container.CreateSink<float>( "Input 1" );
            input2 = container.CreateSink<float>( "Input 2" );

            output = container.CreateSource<bool>( "Output" );
        }

        public void Evaluate()
        {
            float a = input1.Value;
            float b = input2.Value;

            // If either input is NaN, every comparison is false. A mode value outside the enum
            // leaves the output unchanged.
            switch( (eOp)mode.Value )
            {
                case eOp.Greater:
                    output.Value = a > b;
                    break;
                case eOp.GreaterEq:
                    output.Value = a >= b;
                    break;
                case eOp.Lower:
                    output.Value = a < b;
                    break;
                case eOp.LowerEq:
                    output.Value = a <= b;
                    break;
            }

        }


        public void Dispose()
        {
            
        }

    }
}
