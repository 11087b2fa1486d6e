/*
 * Provides boolean gates as pure static functions (And, Nand, Or, Not and Xor), each computing its
 * result directly from its inputs with no shared state.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Logic")]
    public static class Logic
    {
        [Metadata("flt.library.base.arithmetic.and", "And","Boolean",Author ="Seldavik")]
        [SelfDelegate("flt.library.base.arithmetic.and.selfdelegate")]
        [Reduce("flt.library.base.arithmetic.and.reduce", MainParameterOrder.Head)]
        [ClosedDelegate("flt.library.base.arithmetic.and.closeddelegate")]
        public static bool And(bool input1, bool input2)
        {
            // Both operands are plain values, so short-circuiting skips no work; the result is
            // true only for (true,true).
            return (input1 && input2);
        }

        [Metadata("flt.library.base.arithmetic.nand", "Nand","Boolean",Author ="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [SelfDelegate("flt.library.base.arithmetic.nand.selfdelegate")]
        [Reduce("flt.library.base.arithmetic.nand.reduce", MainParameterOrder.Head)]
        [ClosedDelegate("flt.library.base.arithmetic.nand.closeddelegate")]
        public static bool NAnd(bool input1, bool input2)
        {
            // Negation of And: (true,true) gives false and any false input gives true.
            return !(input1 && input2);
        }

        [Metadata("flt.library.base.arithmetic.or", "Or","Boolean",Author ="Seldavik")]
        [SelfDelegate("flt.library.base.arithmetic.or.selfdelegate")]
        [Reduce("flt.library.base.arithmetic.or.reduce", MainParameterOrder.Head)]
        [ClosedDelegate("flt.library.base.arithmetic.or.closeddelegate")]
        public static bool Or(bool input1, bool input2)
        {
            return (input1 || input2);
        }

        [Metadata("flt.library.base.logic.not", "Not","Boolean",Author ="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static bool Not(bool input)
        {
            return !input;
        }


        [Metadata("flt.library.base.logic.xor", "Xor","Boolean",Author ="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static bool Xor(bool input1, bool input2)
        {
            // Exclusive or written as a conditional. When input1 is false the result is input2,
            // otherwise it is !input2. So (true,false) and (false,true) give true, and equal
            // inputs give false.
            return input1 == false ? input2 == true : input2 == false;
        }
    }
}
