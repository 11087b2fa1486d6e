/*
 * Scalar float operators for the Arithmetic library: binary arithmetic, near-equality, min/max,
 * power, rounding, sign, exp/log, integer modulo and slice indexing, fraction, absolute value,
 * floor/ceiling and a bool-to-number conversion. Each is a stateless static method. Some also
 * carry Reduce, SelfDelegate or ClosedDelegate keys beside their Metadata key. Calls into
 * System.Math work in double and are narrowed back to float.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Arithmetic")]
    public static class Arithmetic
    {

        #region arithmetic

        [Metadata("flt.library.base.arithmetic.addfloat", CommandSymbol = "+", Category = "Value", Author = "Seldavik", Help = "Adds two numbers")]
        [Operator, Slicewise(false)]
        [Reduce("flt.library.base.arithmetic.reduce.addfloat")]
        public static float Add([Name("Input 1")] float input1, [Name("Input 2")]float input2)
        {
            return input1 + input2;
        }

        [Metadata("flt.library.base.arithmetic.mulfloat", CommandSymbol = "*", Category = "Value", Author = "Seldavik", Help = "Multiplies two numbers")]
        [Operator, Slicewise(false)]
        [Reduce("flt.library.base.arithmetic.reduce.mulfloat")]
        public static float Multiply([Name("Input 1")] float input1, [Name("Input 2")]float input2)
        {
            return input1 * input2;
        }

        [Metadata("flt.library.base.arithmetic.subfloat", CommandSymbol = "-", Category = "Value", Author ="Seldavik", Help = "Multiplies two numbers")]
        [Operator, Slicewise(false)]
        [Reduce("flt.library.base.arithmetic.reduce.subfloat")]
        public static float Subtract([Name("Input 1")] float input1,  [Name("Input 2")]float input2)
        {
            return input1 - input2;
        }

        [Metadata("flt.library.base.arithmetic.divfloat", CommandSymbol = "/", Category = "Value", Author = "Seldavik", Help = "Multiplies two numbers")]
        [Operator, Slicewise(false)]
        [Reduce("flt.library.base.arithmetic.reduce.divfloat")]
        public static float Divide([Name("Input 1")] float input1, [Name("Input 2")] float input2 = 1)
        {
            // With the default input2 of 1, an unset divisor returns input1 unchanged. A zero
            // divisor follows float rules: the result is positive or negative infinity, or NaN for
            // 0/0.
            return input1 / input2;
        }

        #endregion

        #region logic

        [Metadata("flt.library.base.arithmetic.nearequal", CommandSymbol = "=", Category = "Value", Author = "Seldavik")]
        [Operator,Slicewise(false)]
        public static bool NearEqual(float input1, float input2, float epsilon = 0.000001f)
        {
            // The test is strict and absolute, so a difference of exactly epsilon is not equal.
            // Floats near 1,000,000 are 0.0625 apart, so at that size only identical values pass.
            // NaN on either side gives false.
            return Math.Abs(input1 - input2) < epsilon;
        }
        #endregion

        #region minmax

        [Metadata("flt.library.base.arithmetic.min", CommandSymbol = "Min", Category = "Value", Author = "Seldavik", Help = "Gets the minimum between two values")]
        [Operator,Slicewise(false),ClosedDelegate("flt.library.base.arithmetic.min.closeddelegate")]
        [SelfDelegate("flt.library.base.arithmetic.min.selfdelegate")]
        [Reduce("flt.library.base.arithmetic.min.reduce")]
        public static float Min(float input1, float input2)
        {
            // When the comparison fails, including when either value is NaN, input2 is returned:
            // Min(NaN, 3) is 3 but Min(3, NaN) is NaN. Max behaves the same way.
            return input1 < input2 ? input1 : input2;
        }
        

        [Metadata("flt.library.base.arithmetic.max", CommandSymbol = "Max", Category = "Value", Author = "Seldavik", Help = "Gets the maxmimum between two values")]
        [Operator,Slicewise(false),ClosedDelegate("flt.library.base.arithmetic.max.closeddelegate")]
        [SelfDelegate("flt.library.base.arithmetic.max.selfdelegate")]
        [Reduce("flt.library.base.arithmetic.max.reduce")]
        public static float Max(float input1, float input2)
        {
            return input1 > input2 ? input1 : input2;
        }

        [Metadata("flt.library.base.arithmetic.power", CommandSymbol = "Power", Category = "Value", Author = "Seldavik", Help = "Raises a number to an exponent")]
        [Operator,Slicewise(false)]
        [Reduce("flt.library.base.arithmetic.reduce.power")]
        [SelfDelegate("flt.library.base.arithmetic.self.power")]
        public static float Pow(float input, float power)
        {
            // Math.Pow follows double rules, so a negative base with a fractional power, such as
            // Pow(-8, 0.5), gives NaN.
            return (float)System.Math.Pow(input, power);
        }

        [Metadata("flt.library.base.arithmetic.round", CommandSymbol = "Power", Category = "Value", Author = "Seldavik")]
        [Operator,Slicewise(false)]
        [Reduce("flt.library.base.arithmetic.round.reduce")]
        [SelfDelegate("flt.library.base.arithmetic.round.self")]
        public static float Round(float input, int decimals = 2)
        {
            // Math.Round rounds midpoints to even by default, so 0.125 with 2 decimals gives 0.12.
            // The float is widened to double first and rounds by its stored value. A decimals
            // value outside 0 to 15 throws ArgumentOutOfRangeException.
            return (float)Math.Round(input, decimals);
        }

        [Metadata("flt.library.base.arithmetic.sign", CommandSymbol = "Sign", Category = "Value", Author = "Seldavik", Help = "Gets sign of the current value")]
        [Operator, Slicewise(false)]
        public static float Sign(float input)
        {
            // Math.Sign gives -1, 0 or 1 as an int, widened here to float. A NaN input throws
            // ArithmeticException.
            return Math.Sign(input);
        }

        [Metadata("flt.library.base.arithmetic.exp", CommandSymbol = "Exp", Category = "Value", Author = "Seldavik", Help = "Gets exp of the current value")]
        [Operator,Slicewise(false)]
        public static float Exp(float input)
        {
            return (float)Math.Exp(input);
        }

        [Metadata("flt.library.base.arithmetic.log", CommandSymbol = "Log", Category = "Value", Author = "Seldavik", Help = "Gets Log of the current value")]
        [Operator, Slicewise(false)]
        public static float Log(float input)
        {
            // Natural logarithm: 0 gives negative infinity, and negative inputs give NaN.
            return (float)Math.Log(input);
        }

        [Metadata("flt.library.base.arithmetic.mod", CommandSymbol = "Mod", Category = "Value", Author = "Seldavik", Keywords = new[] { "" })]
        [Operator, Slicewise(false)]
        public static float Mod(int input, int elementCount)
        {
            // C# % keeps the sign of the dividend, so Mod(-1, 4) is -1, not 3. An elementCount of
            // 0 throws DivideByZeroException.
            return input % elementCount;
        }

        [Metadata("flt.library.base.arithmetic.sliceindex", CommandSymbol = "SliceIndex", Category = "Value", Author = "Seldavik", Keywords = new[] { "ZMod" })]
        [Operator, Slicewise(false)]
        public static float SliceIndex(int input, int elementCount)
        {
            // Uses InfiniteModIndexer instead of the % in Mod, and the int result is widened to
            // float.
            return input.InfiniteModIndexer(elementCount);
        }
        [Metadata("flt.library.base.arithmetic.frac", CommandSymbol = "Frac", Category = "Value", Author = "Seldavik")]
        [Operator, Slicewise(false)]
        public static float Frac(float input)
        {
            // The cast truncates toward zero, so the sign is kept: 2.75 gives 0.75 and -2.75 gives
            // -0.75.
            return input - (int)input;
        }

        [Metadata("flt.library.base.arithmetic.abs", CommandSymbol = "Abs", Category = "Value", Author = "Seldavik")]
        [Operator, Slicewise(false)]
        public static float Abs(float input)
        {
            // Only values greater than zero pass through unchanged; everything else is negated, so
            // -3.5 gives 3.5.
            return input > 0 ? input : -input;
        }

        [Metadata("flt.library.base.arithmetic.floor", CommandSymbol = "Floor", Category = "Value", Author = "Seldavik")]
        [Operator, Slicewise(false)]
        public static float Floor(float input)
        {
            // Rounds toward negative infinity: -1.5 gives -2. Ceil below rounds the other way, so
            // -1.5 gives -1.
            return (float)System.Math.Floor(input);
        }

        [Metadata("flt.library.base.arithmetic.ceil", CommandSymbol = "Ceil", Category = "Value", Author = "Seldavik")]
        [Operator, Slicewise(false)]
        public static float Ceil(float input)
        {
            return (float)System.Math.Ceiling(input);
        }


        //as Value
        [Metadata("flt.library.base.arithmetic.boolAsvalue", CommandSymbol = "AsValue", Category = "Bool", Author = "Seldavik")]
        [Operator, Slicewise(false)]
        public static float AsValue([Name("Input")]bool input)
        {
            // true maps to 1 and false to 0, so a condition can feed the numeric operators above.
            return input ? 1 : 0;
        }

        #endregion
    }
}
