/*
 * Extension methods that translate SharpDX reflection data into the library's VariableKind and
 * ParameterDirection values, and from those back into HLSL type names and .NET types. They also
 * provide name lookups on constant buffers. Every type translation funnels into the
 * ShaderVariableType overload, which accepts only eight shapes and throws ArgumentException for
 * the rest. The builder relies on that exception to skip unsupported variables and parameters.
 * GetValue reads a variable's raw default data according to the kind that mapping chose.
 */
using SharpDX;
using SharpDX.D3DCompiler;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.D3DCompiler.Reflection
{
    public static class ShaderReflectionExtensionMethods
    {
        /// <summary>
        /// True for Out and InOut parameters, since the function writes to both.
        /// </summary>
        public static bool IsReadWrite(this ShaderFunctionParameter parameter)
        {
            return parameter.Direction != ParameterDirection.In;
        }

        /// <summary>
        /// Function parameters expose Columns and Rows instead of ColumnCount and RowCount, but
        /// they go through the same overload.
        /// </summary>
        public static VariableKind GetInternalType(this FunctionParameterReflection parameter)
        {
            return parameter.Description.Type.GetInternalType(parameter.Description.Class, parameter.Description.Columns, parameter.Description.Rows);
        }

        public static ParameterDirection GetInternalDirection(this FunctionParameterReflection parameter)
        {
            // Both flags are tested before either one alone, so an in-out parameter is not
            // reported as Out. With neither flag set, an ArgumentException is thrown.
            if (parameter.Description.Flags.HasFlag(ParameterFlags.In) &&
                parameter.Description.Flags.HasFlag(ParameterFlags.Out))
                return ParameterDirection.InOut;
            if (parameter.Description.Flags.HasFlag(ParameterFlags.Out))
                return ParameterDirection.Out;
            if (parameter.Description.Flags.HasFlag(ParameterFlags.In))
                return ParameterDirection.In;
            throw new ArgumentException("Return param?");
        }

        /// <summary>
        /// Reads the base type, class and column and row counts from the reflected type
        /// description, then defers to the core mapping.
        /// </summary>
        public static VariableKind GetInternalType(this ShaderReflectionType variableType)
        {
            return (variableType.Description.Type).GetInternalType(
                variableType.Description.Class,
                variableType.Description.ColumnCount,
                variableType.Description.RowCount);
        }

        public static VariableKind GetInternalType(this ParameterDescription parameter)
        {
            return (parameter.Type).GetInternalType(
                parameter.Class,
                parameter.Columns,
                parameter.Rows);
        }

        /// <summary>
        /// Scalars map by base type. Vectors map only when they are float with 2, 3 or 4 columns,
        /// and matrices only when they are 4x4 of the column-major class. Example: float3 is
        /// Vector, Float, 3 columns, which gives Vector3; int3, double, float3x3 or a row-major 4x4
        /// all reach the throw.
        /// </summary>
        public static VariableKind GetInternalType(this ShaderVariableType variableType, ShaderVariableClass variableClass, int columnCount, int rowCount)
        {
            if (variableClass == ShaderVariableClass.Scalar)
            {
                if (variableType == ShaderVariableType.Bool)
                {
                    return VariableKind.Bool;
                }
                else if (variableType == ShaderVariableType.Int)
                {
                    return VariableKind.Int;
                }
                else if (variableType == ShaderVariableType.Float)
                {
                    return VariableKind.Float;
                }
                else if (variableType == ShaderVariableType.UInt)
                {
                    return VariableKind.UnsignedInt;
                }
            }

            else if (variableClass == ShaderVariableClass.Vector)
            {
                if (variableType == ShaderVariableType.Float)
                {
                    if (columnCount == 2)
                        return VariableKind.Vector2;
                    else if (columnCount == 3)
                        return VariableKind.Vector3;
                    else if (columnCount == 4)
                        return VariableKind.Vector4;
                }
            }

            else if (variableClass == ShaderVariableClass.MatrixColumns)
            {
                if (columnCount == 4 && rowCount == 4)
                    return VariableKind.Matrix;
            }
            throw new ArgumentException("Type is not supported");
        }

        /// <summary>
        /// DefaultValue points at the variable's initial data, which is read as the kind's type; a
        /// null pointer yields the zero value. Bool reads a single byte, so any nonzero first byte
        /// counts as true. Matrix never reads the pointer and always returns the identity. The
        /// caller must pass the kind obtained from GetInternalType, or the pointer is read with the
        /// wrong size.
        /// </summary>
        public static unsafe object GetValue(this ShaderReflectionVariable var, VariableKind kind)
        {
            if (kind == VariableKind.Bool)
                return (var.Description.DefaultValue != IntPtr.Zero) ? *(byte*)var.Description.DefaultValue != 0x00 : false;
            else if (kind == VariableKind.Float)
                return (var.Description.DefaultValue != IntPtr.Zero) ? *(float*)var.Description.DefaultValue : 0.0f;
            else if (kind == VariableKind.Int)
                return (var.Description.DefaultValue != IntPtr.Zero) ? *(int*)var.Description.DefaultValue : 0;
            else if (kind == VariableKind.UnsignedInt)
                return (var.Description.DefaultValue != IntPtr.Zero) ? *(uint*)var.Description.DefaultValue : 0;
            else if (kind == VariableKind.Vector2)
                return (var.Description.DefaultValue != IntPtr.Zero) ? *(Vector2*)var.Description.DefaultValue : new Vector2();
            else if (kind == VariableKind.Vector3)
                return (var.Description.DefaultValue != IntPtr.Zero) ? *(Vector3*)var.Description.DefaultValue : new Vector3();
            else if (kind == VariableKind.Vector4)
                return (var.Description.DefaultValue != IntPtr.Zero) ? *(Vector4*)var.Description.DefaultValue : new Vector4();
            else if (kind == VariableKind.Matrix)
                return Matrix.Identity;
            throw new ArgumentException("Type is not supported");
        }

        /// <summary>
        /// Gives the HLSL spelling for each kind. When a kind is added, this method must stay in
        /// step with GetDotNetType and GetInternalType.
        /// </summary>
        public static string GetHlslType(this VariableKind kind)
        {
            if (kind == VariableKind.Bool)
                return "bool";
            if (kind == VariableKind.Float)
                return "float";
            if (kind == VariableKind.Int)
                return "int";
            if (kind == VariableKind.UnsignedInt)
                return "uint";
            if (kind == VariableKind.Vector2)
                return "float2";
            if (kind == VariableKind.Vector3)
                return "float3";
            if (kind == VariableKind.Vector4)
                return "float4";
            if (kind == VariableKind.Matrix)
                return "float4x4";
            throw new ArgumentException("Type is not supported");
        }

        /// <summary>
        /// Vector and matrix kinds map to the SharpDX math types, which match the boxed values
        /// GetValue produces.
        /// </summary>
        public static Type GetDotNetType(this VariableKind kind)
        {
            if (kind == VariableKind.Bool)
                return typeof(bool);
            if (kind == VariableKind.Float)
                return typeof(float);
            if (kind == VariableKind.Int)
                return typeof(int);
            if (kind == VariableKind.UnsignedInt)
                return typeof(uint);
            if (kind == VariableKind.Vector2)
                return typeof(Vector2);
            if (kind == VariableKind.Vector3)
                return typeof(Vector3);
            if (kind == VariableKind.Vector4)
                return typeof(Vector4);
            if (kind == VariableKind.Matrix)
                return typeof(Matrix);
            throw new ArgumentException("Type is not supported");
        }

        /// <summary>
        /// Matches the variable name exactly and case-sensitively.
        /// </summary>
        public static bool ContainsVariable(this ShaderConstantBuffer cbuffer, string name)
        {
            foreach (var v in cbuffer.Variables)
                if (v.Name == name)
                    return true;
            return false;
        }

        /// <summary>
        /// True if any variable name appears in names; List.Contains scans the whole of names for
        /// each variable.
        /// </summary>
        public static bool ContainsAnyVariable(this ShaderConstantBuffer cbuffer, List<string> names)
        {
            foreach (var v in cbuffer.Variables)
                if (names.Contains(v.Name))
                    return true;
            return false;
        }
    }
}
