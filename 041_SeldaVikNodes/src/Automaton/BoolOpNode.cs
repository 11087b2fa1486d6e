/*
 * Combines two bool inputs with an operator chosen from an enum parameter. AssignContainer hands
 * the container a StaticEnum built from eBoolOp so the operator can be chosen. Evaluate casts the
 * parameter's integer value back to that enum and writes the result of the matching case.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNode( Name = "BoolOperator", Category = "Value", SystemName = "flt.automaton.boolop" )]
    public class BoolOpNode : IAutomatonNodeInstance
    {
        IEnumParameter mode;

        GenericDataSinkPin<bool> input1;
        GenericDataSinkPin<bool> input2;

        GenericDataSourcePin<bool> output;

        /// <summary>
        /// The parameter value is cast to this enum by position, so reordering the members changes
        /// which operator a saved value selects.
        /// </summary>
        enum eBoolOp { And,Or,Nand, Xor }

        public void AssignContainer( IAutomatonNodeContainer container )
        {
            mode = container.CreateEnumParameter( "Operator" );
            mode.SetEnum( new StaticEnum<eBoolOp>() );

            input1 = container.CreateSink<bool>( "Input 1" );
            input2 = container.CreateSink<bool>( "Input 2" );

            output = container.CreateSource<bool>( "Output" );
        }

        public void Evaluate()
        {
            bool a = input1.Value;
            bool b = input2.Value;

            // A value that matches no member hits no case, and the output keeps its previous
            // value.
            switch( (eBoolOp)mode.Value )
            {
                case eBoolOp.And:
                    output.Value = a == true ? b : false;
                    break;
                case eBoolOp.Nand:
                    // False only when both inputs are true, so the result is the negation of And.
                    output.Value = a == true && b == true ? false : true;
                    break;
                case eBoolOp.Or:
                    output.Value = a == true ? true : b;
                    break;
                case eBoolOp.Xor:
                    // True when the inputs differ: true and false give true, and two trues give
                    // false.
                    output.Value = !( a == b );
                    break;
            }

        }


        public void Dispose()
        {
            
        }

    }
}
