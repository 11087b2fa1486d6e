/*
 * Collects general converter factories: a cast pass-through, enum to string, user-defined implicit
 * and explicit operators found by reflection, a lambda-backed factory, int-list formatting, and
 * fixed numeric and bool conversions derived from the lambda factory. Each factory answers
 * CanConvert for a type pair and builds an ITypeConverter whose Warning and WarnMessage mark lossy
 * paths. The operator factories only inspect operators in CanConvert and get the conversion
 * delegate itself from PropertyBuilderExtensionMethods.CreateUntypedConverter.
 */
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SeldaVik.Runtime.Converters
{
    public class CastableConverterFactory : SeldaVik.Core.ITypeConverterFactory
    {
        public SeldaVik.Core.ITypeConverter CreateConverter(Type from, Type to)
        {
            if (!CanConvert(from, to)) throw new InvalidOperationException("This converter cannot be created for those types, CanConvert should be called first.");
            // A cast needs no work at run time, so the value passes through untouched.
            return new PassConverter("Cast converter", false);
        }

        public bool CanConvert(Type from, Type to)
        {
            return to.IsCastable(from);
        }
    }

    public class EnumToStringConverterFactory : SeldaVik.Core.ITypeConverterFactory
    {
        public SeldaVik.Core.ITypeConverter CreateConverter(Type from, Type to)
        {
            // CanConvert is not consulted here; the converter calls ToString, which for a defined
            // enum member yields its name.
            return new ToStringConverter("");
        }

        public bool CanConvert(Type from, Type to)
        {
            return from.IsEnumeration() && to == typeof(string);
        }
    }

    public class ExplicitReflectionConverterFactory : SeldaVik.Core.ITypeConverterFactory
    {
        const string ExplicitMessage = "Using Explicit reflection converter, possible loss of data";
        /// <summary>
        /// Looks for an op_Explicit that takes exactly from and returns exactly to, first among the
        /// source type's public methods and then among the target type's.
        /// </summary>
        public bool CanConvert(Type from, Type to)
        {
            // Try direct operator
            bool canConvert = from.GetMethods().Where(
                m => m.Name == "op_Explicit" &&
                m.ReturnType == to &&
                m.GetParameters().Count() == 1 &&
                m.GetParameters()[0].ParameterType == from
            ).FirstOrDefault() != null;

            // The operator was found on the source type, so the target type need not be scanned.
            if (canConvert) return true;

            // Try reverse operator
            canConvert = to.GetMethods().Where(
                m => m.Name == "op_Explicit" &&
                m.ReturnType == to &&
                m.GetParameters().Count() == 1 &&
                m.GetParameters()[0].ParameterType == from
            ).FirstOrDefault() != null;

            return canConvert;

        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            // The resulting converter always reports a warning with ExplicitMessage.
            return new UntypedDelegateConverter((Func<object, object>)PropertyBuilderExtensionMethods.CreateUntypedConverter(from, to), ExplicitMessage, true);
        }
    }

    public class FuncConverterFactory<TSource, TDest> : SeldaVik.Core.ITypeConverterFactory
    {
        /// <summary>
        /// These are captured once by the factory and shared by every converter it creates.
        /// </summary>
        private readonly Func<TSource, TDest> convertFunc;
        private readonly bool warn;
        private readonly string msg;

        public FuncConverterFactory(Func<TSource, TDest> func, bool warning = false, string message = "")
        {
            convertFunc = func;
            warn = warning;
            msg = message;
        }

        private class FuncConverter<TFrom, TTo> : ITypeConverter
        {
            private readonly Func<TFrom, TTo> convertFunc;
            private readonly bool warning;
            private readonly string message;

            public FuncConverter(Func<TFrom, TTo> func, bool warning, string message)
            {
                this.convertFunc = func;
                this.warning = warning;
                this.message = message;
            }


            public object Convert(object from)
            {
                // This is an unboxing cast, so the boxed value must be exactly TFrom; for example,
                // a boxed float passed to a double-source converter throws InvalidCastException.
                return convertFunc((TFrom)from);
            }

            public bool Warning => warning;
            public string WarnMessage => message;
        }

        public bool CanConvert(Type from, Type to)
        {
            // Both types must match exactly; base types and interfaces are not matched.
            return from == typeof(TSource) && to == typeof(TDest);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            // The from and to arguments are not consulted, and every converter wraps the same
            // delegate, warning flag and message.
            return new FuncConverter<TSource, TDest>(convertFunc, warn, msg);
        }
    }
    public class ImplicitReflectionConverterFactory : SeldaVik.Core.ITypeConverterFactory
    {
        /// <summary>
        /// Uses the same two-step search as the explicit factory, but for op_Implicit operators.
        /// </summary>
        public bool CanConvert(Type from, Type to)
        {
            // Try direct operator
            bool canConvert = from.GetMethods().Where(
                m => m.Name == "op_Implicit" &&
                m.ReturnType == to &&
                m.GetParameters().Count() == 1 &&
                m.GetParameters()[0].ParameterType == from
            ).FirstOrDefault() != null;

            if (canConvert) return true;

            // Try reverse operator
            canConvert = to.GetMethods().Where(
                m => m.Name == "op_Implicit" &&
                m.ReturnType == to &&
                m.GetParameters().Count() == 1 &&
                m.GetParameters()[0].ParameterType == from
            ).FirstOrDefault() != null;

            return canConvert;

        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            // Unlike the explicit factory, this passes no warning flag and an empty message.
            return new UntypedDelegateConverter((Func<object, object>)PropertyBuilderExtensionMethods.CreateUntypedConverter(from, to), "");
        }
    }

    public class IntArrayToStringArrayFormatConverterFactory : SeldaVik.Core.ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            // The IReadOnlyList<int> case is accepted; Convert copies a list that is not an int
            // array into one before formatting.
            return from == typeof(IReadOnlyList<int>) && to == typeof(IReadOnlyList<string>)
                || from == typeof(int[]) && to == typeof(IReadOnlyList<string>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new Converter();
        }

        private class Converter : ITypeConverter
        {
            /// <summary>
            /// This output buffer is reused: every non-null call returns this array, and it is
            /// resized only when the input length changes.
            /// </summary>
            private string[] current = new string[0];
            public object Convert(object from)
            {
                // A null input gives a fresh empty array and leaves current untouched.
                if (from == null) return new string[0];
                // An int[] is used directly; any other IReadOnlyList<int> is first copied into a
                // new array.
                int[] arr = from as int[] ?? ((IReadOnlyList<int>)from).ToArray();

                if(arr.Length != current.Length)
                {
                    // Array.Resize allocates a new array, so a result returned before a length
                    // change keeps its old contents. When the length is unchanged, the same array
                    // is overwritten in place.
                    Array.Resize(ref current, arr.Length);
                }

                for(int i = 0; i < arr.Length; i++)
                {
                    // For example, input {3, 12} becomes {"3", "12"}.
                    current[i] = arr[i].ToString();
                }

                return current;
            }

            public bool Warning => false;
            public string WarnMessage => "";
        }
    }

    public class DoubleToFloatConverterFactory : FuncConverterFactory<double, float>
    {
        /// <summary>
        /// The narrowing cast rounds to the nearest float, and no warning is raised.
        /// </summary>
        public DoubleToFloatConverterFactory() : base(i => (float)i)
        {
        }
    }

    public class DoubleToIntConverterFactory : FuncConverterFactory<double, int>
    {
        /// <summary>
        /// The cast truncates toward zero: 2.7 gives 2 and -2.7 gives -2.
        /// </summary>
        public DoubleToIntConverterFactory() : base(i => (int)i)
        {
        }
    }

    public class DoubleToBoolConverterFactory : FuncConverterFactory<double, bool>
    {
        /// <summary>
        /// The threshold is 0.5 inclusive: 0.5 is true, 0.49 is false, and NaN is false because the
        /// comparison fails.
        /// </summary>
        public DoubleToBoolConverterFactory() : base(i => i >= 0.5)
        {
        }
    }

    public class IntToBoolConverterFactory : FuncConverterFactory<int, bool>
    {
        /// <summary>
        /// Only strictly positive values are true; 0 and negatives are false.
        /// </summary>
        public IntToBoolConverterFactory() : base(i => i > 0)
        {
        }
    }

    public class FloatToIntConverterFactory : FuncConverterFactory<float, int>
    {
        /// <summary>
        /// Among the fixed numeric factories here, this is the one that flags a warning. The cast
        /// truncates toward zero, so 3.9f gives 3.
        /// </summary>
        public FloatToIntConverterFactory() : base(f => (int)f, true, "Conversion from float to int is explicit, some data can be lost")
        {
        }
    }

    public class FloatToBoolConverterFactory : FuncConverterFactory<float, bool>
    {
        /// <summary>
        /// Uses the same 0.5 inclusive threshold as the double version, so 0.5f is true.
        /// </summary>
        public FloatToBoolConverterFactory() : base(f => f >= 0.5f)
        {
        }
    }

    public class BoolToFloatConverterFactory : FuncConverterFactory<bool, float>
    {
        /// <summary>
        /// true maps to 1 and false to 0; the int and double variants below use the same mapping.
        /// </summary>
        public BoolToFloatConverterFactory() : base(b => b ? 1f : 0f)
        {
        }
    }
    public class BoolToIntConverterFactory : FuncConverterFactory<bool, int>
    {
        public BoolToIntConverterFactory() : base(b => b ? 1 : 0)
        {
        }
    }

    public class BoolToDoubleConverterFactory : FuncConverterFactory<bool, double>
    {
        public BoolToDoubleConverterFactory() : base(b => b ? 1d : 0d)
        {
        }
    }
}
