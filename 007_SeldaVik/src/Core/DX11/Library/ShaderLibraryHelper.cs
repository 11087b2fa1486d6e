/*
 * Extension helpers that read compiled shader library reflection data. They filter library
 * functions, walk constant-buffer variables and function parameters with a callback, and turn
 * reflected types into HLSL-style type names such as "float3" or "float4x4". Those names are then
 * mapped to SharpDX or CLR types, and parameter direction flags are read into simple in/out tests.
 * SharpDXType and GetReturnType both depend on the strings produced by the parameter overload of
 * DataType.
 */
using System;
using System.Collections.Generic;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.Library
{
    public static class ShaderLibraryHelper
    {
        /// <summary>
        /// Builds the result eagerly into a list, so the predicate runs once per function during
        /// this call and not when the result is later enumerated.
        /// </summary>
        public static IEnumerable<FunctionReflection> FilterFunctions(this LibraryReflection library, Predicate<FunctionReflection> predicate)
        {
            List<FunctionReflection> funcs = new List<FunctionReflection>();
            for (int i = 0; i < library.Description.FunctionCount; i++)
            {
                FunctionReflection f = library.GetFunctionByIndex(i);
                if (predicate(f))
                {
                    funcs.Add(f);
                }
            }
            return funcs;
        }

        public static void ForEachVariable(this ConstantBuffer cb, Action<int, ShaderReflectionVariable> action)
        {
            // Any exception ends the loop silently, including one thrown by the callback, so
            // variables after the failing index are skipped without notice.
            try
            {                
                for (int i = 0; i < cb.Description.VariableCount; i++)
                {
                    action(i, cb.GetVariable(i));
                }
            }
            catch
            {

            }
        }

        public static void ForEachParameter(this FunctionReflection f, Action<int, FunctionParameterReflection> action)
        {
            for (int i = 0; i < f.Description.FunctionParameterCount; i++)
            {
                action(i, f.GetFunctionParameter(i));
            }
        }

        /// <summary>
        /// The flag is true only for the final parameter; with three parameters it is false, false,
        /// true, and with none the callback never runs.
        /// </summary>
        public static void ForEachParameterLast(this FunctionReflection f, Action<FunctionParameterReflection, bool> action)
        {
            for (int i = 0; i < f.Description.FunctionParameterCount; i++)
            {
                action(f.GetFunctionParameter(i), i == f.Description.FunctionParameterCount - 1);
            }
        }

        public static string DataType(this ShaderReflectionVariable srv)
        {
            ShaderTypeDescription d = srv.GetVariableType().Description;
            // A base type outside the four cases below leaves the name empty, and any suffix is
            // appended to that empty string.
            string s = "";
            switch (d.Type)
            {
                case ShaderVariableType.Bool:
                    s = "bool";
                    break;
                case ShaderVariableType.Float:
                    s = "float";
                    break;
                case ShaderVariableType.Int:
                    s = "int";
                    break;
                case ShaderVariableType.UInt:
                    s = "uint";
                    break;
            }

            // Scalars get no suffix; a three-component float vector becomes "float3".
            if (d.Class == ShaderVariableClass.Vector)
            {
                s += d.ColumnCount;
            }
            // Both matrix layouts give the same text, columns then rows, so a 4-column, 4-row
            // float matrix becomes "float4x4".
            if ((d.Class == ShaderVariableClass.MatrixColumns) || (d.Class == ShaderVariableClass.MatrixRows))
            {
                s += d.ColumnCount;
                s += "x";
                s += d.RowCount;
            }

            return s;
        }

        public static string DataType(this FunctionParameterReflection p)
        {
            string s = "";
            switch (p.Description.Type)
            {
                case ShaderVariableType.Bool:
                    s = "bool";
                    break;
                case ShaderVariableType.Float:
                    s = "float";
                    break;
                case ShaderVariableType.Int:
                    s = "int";
                    break;
                case ShaderVariableType.UInt:
                    s = "uint";
                    break;
            }
            //http://msdn.microsoft.com/en-us/library/windows/desktop/bb173066(v=vs.85).aspx

            if (p.Description.Class == ShaderVariableClass.Vector)
            {
                s += p.Description.Columns;                
            }
            if ((p.Description.Class == ShaderVariableClass.MatrixColumns) || (p.Description.Class == ShaderVariableClass.MatrixRows))
            {
                s += p.Description.Columns;
                s += "x";
                s += p.Description.Rows;
            }

            return s;
        }

        public static Type SharpDXType(this FunctionParameterReflection p)
        {
            // An empty name comes from an unhandled base type of scalar class and maps to void. An
            // unhandled type with a vector suffix gives digits only, such as "3", and reaches the
            // throwing default, as do "uint" and any bool or int vector.
            switch (DataType(p))
            {
                case "bool":
                    return typeof(Boolean);
                case "float":
                    return typeof(Single);
                case "int":
                    return typeof(Int32);
                case "float2":
                    return typeof(SharpDX.Vector2);
                case "float3":
                    return typeof(SharpDX.Vector3);
                case "float4":
                    return typeof(SharpDX.Vector4);
                case "float4x4":
                    return typeof(SharpDX.Matrix);
                case "":
                    return typeof(void);
                default:
                    throw new Exception("Unsupported type");
            }
        }

        public static Type GetReturnType(this FunctionReflection f)
        {
            try
            {
                // Index -1 asks the reflection for the function's return value. Any failure,
                // including an unsupported type from SharpDXType, is reported as void.
                return SharpDXType(f.GetFunctionParameter(-1));
            }
            catch
            {
                return typeof(void);
            }
        }      


        /// <summary>
        /// The two flags are tested independently, so a parameter marked both ways is neither
        /// in-only nor out-only but counts as in-out.
        /// </summary>
        public static bool IsInOnly(this FunctionParameterReflection p)
        {
            return IsIn(p) && !IsOut(p);
        }

        public static bool IsOutOnly(this FunctionParameterReflection p)
        {
            return !IsIn(p) && IsOut(p);
        }

        public static bool IsIn(this FunctionParameterReflection p)
        {
            return p.Description.Flags.HasFlag(ParameterFlags.In);
        }

        public static bool IsOut(this FunctionParameterReflection p)
        {
            return p.Description.Flags.HasFlag(ParameterFlags.Out);
        }

        public static bool IsInOut(this FunctionParameterReflection p)
        {
            return IsIn(p) && IsOut(p);
        }

    }
}
