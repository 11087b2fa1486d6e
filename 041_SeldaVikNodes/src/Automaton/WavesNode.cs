/*
 * Automaton node that turns a float input into a wave value, choosing sine, cosine or a square
 * form of either through the Operator enum parameter. AssignContainer creates the parameters and
 * pins, and Evaluate multiplies the input by Frequency before applying the chosen function. With
 * input π/2 and frequency 1, Sin gives 1 and Cos gives about 0.
 */
#pragma warning disable 1591
using System;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;

using SeldaVik.Scripting;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNodeAttribute(Name = "Waves", Category = "Value", SystemName = "flt.automaton.waves")]
    public class WavesNode : IAutomatonNodeInstance
    {
        private SeldaVik.API.IEnumParameter mode;
        private INodeParameter<float> freq;

        GenericDataSinkPin<float> input1;
        GenericDataSourcePin<float> output;

        /// <summary>
        /// Declaration order sets the numeric values that Evaluate casts from mode.Value.
        /// </summary>
        private enum eOp { Sin, Cos, SquareSin, SquareCos}

        #region INodeInstance implementation

        public void AssignContainer(SeldaVik.Graph.Interface.IAutomatonNodeContainer container)
        {
            
            mode = container.CreateEnumParameter("Operator");

            mode.SetEnum(new StaticEnum<eOp>());

            // Frequency is limited to zero or above. At 0 the argument is always 0, so Sin gives
            // 0, Cos gives 1, SquareSin gives -1 and SquareCos gives +1.
            freq = container.CreateParameter("Frequency", 1f).SetLimit(0, float.MaxValue);
         
            input1 = container.CreateSink<float>("Input");
            output = container.CreateSource<float>("Output");
        }

        public void Evaluate()
        {
            float tmp = input1.Value;

            // A value that matches no eOp member hits no case and leaves output unchanged.
            switch ((eOp)mode.Value)
            {
                case eOp.Sin:
                    output.Value = (float)Math.Sin(tmp * freq.Value);
                    break;

                case eOp.Cos:
                    output.Value = (float)Math.Cos(tmp * freq.Value);
                    break;

                case eOp.SquareSin:
                    tmp = (float)Math.Sin(tmp * freq.Value);
                    // Only strictly positive results map to +1. A result of exactly 0 maps to -1,
                    // as sin(0) does for input 0.
                    if (tmp > 0)
                    {
                        output.Value = 1f;
                    }
                    else
                    {
                        output.Value = -1f;
                    }
                    
                    break;

                case eOp.SquareCos:
                    tmp = (float)Math.Cos(tmp * freq.Value);
                    if (tmp > 0)
                    {
                        output.Value = +1f;
                    }
                    else
                    {
                        output.Value = -1f;
                    }

                    break;

            }

        }

        #endregion


        #region IDisposable implementation

        public void Dispose()
        {
        }

        #endregion

    }
}
