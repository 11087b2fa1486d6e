/*
 * Plain data types that describe a reflected shader function: its return value, parameters,
 * constant buffers and the whole function record. ShaderReflectionBuilder fills them in.
 * ShaderFunctionReflection.SignatureEquals compares two functions by return kind and semantic,
 * then walks the ordered parameter list and hands each pair to ShaderFunctionParameter.IsEqual.
 * All fields are readonly and are set once in the constructors.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.D3DCompiler.Reflection
{
    /// <summary>
    /// Function return parameter
    /// </summary>
    public sealed class FunctionReturnParameter
    {
        /// <summary>
        /// When the return value has no semantic, the builder stores an empty string here rather
        /// than null.
        /// </summary>
        public readonly string Semantic;
        public readonly VariableKind Kind;

        public FunctionReturnParameter(VariableKind kind, string semantic)
        {
            this.Semantic = semantic;
            this.Kind = kind;
        }
    }

    /// <summary>
    /// Represent a constant buffer of a shader
    /// </summary>
    public sealed class ShaderConstantBuffer
    {
        public readonly string Name;
        public readonly IReadOnlyList<ShaderVariable> Variables;
        /// <summary>
        /// BindSlot is the register taken from the resource binding matched to this buffer.
        /// TotalSize is the buffer size in bytes as reported by reflection.
        /// </summary>
        public readonly int BindSlot;
        public readonly int TotalSize;

        public ShaderConstantBuffer(string name, IReadOnlyList<ShaderVariable> variables, int bindSlot, int totalSize)
        {
            Name = name;
            Variables = variables;
            BindSlot = bindSlot;
            TotalSize = totalSize;
        }
    }

    /// <summary>
    /// Function parameter
    /// </summary>
    public sealed class ShaderFunctionParameter
    {
        public readonly string Name;
        /// <summary>
        /// Order is the parameter's index in the function's parameter list. It is kept even when
        /// earlier parameters were skipped, so gaps are possible.
        /// </summary>
        public readonly int Order;
        public readonly string Semantic;
        public readonly ParameterDirection Direction;
        public readonly VariableKind Kind;

        public ShaderFunctionParameter(string name, VariableKind kind, int order, ParameterDirection direction, string semantic)
        {
            Name = name;
            Order = order;
            Direction = direction;
            Semantic = semantic;
            Kind = kind;
        }
        /// <summary>
        /// Compares all five fields, with ordinal string equality for the strings. other must not
        /// be null, or a NullReferenceException follows.
        /// </summary>
        public bool IsEqual(ShaderFunctionParameter other)
        {
            return
                this.Name == other.Name &&
                this.Direction == other.Direction &&
                this.Kind == other.Kind &&
                this.Semantic == other.Semantic &&
                this.Order == other.Order;
        }
    }

    public class ShaderFunctionReflection
    {
        public readonly string Name;
        public readonly IReadOnlyList<ShaderConstantBuffer> ConstantBuffers;
        public readonly IReadOnlyList<ShaderResource> ShaderResources;
        public readonly IReadOnlyList<ShaderFunctionParameter> Parameters;
        public readonly FunctionReturnParameter ReturnParameter;

        public ShaderFunctionReflection(string name, IReadOnlyList<ShaderConstantBuffer> constantBuffers, IReadOnlyList<ShaderResource> shaderResources, IReadOnlyList<ShaderFunctionParameter> parameters, FunctionReturnParameter returnParameter)
        {
            Name = name;
            ConstantBuffers = constantBuffers;
            ShaderResources = shaderResources;
            Parameters = parameters;
            ReturnParameter = returnParameter;
        }

        /// <summary>
        /// Constant buffers and resources are not compared. Two functions match when both lack a
        /// return parameter, or both have one with equal Kind and Semantic, and their parameters
        /// also agree position by position. For example, (float4 a, float b) and (float b, float4
        /// a) differ because Name and Order are compared.
        /// </summary>
        public bool SignatureEquals(ShaderFunctionReflection other)
        {
            if (this.ReturnParameter != null && other.ReturnParameter == null)
                return false;

            if (this.ReturnParameter == null && other.ReturnParameter != null)
                return false;

            if (this.ReturnParameter != null && other.ReturnParameter != null)
            {
                if (this.ReturnParameter.Kind != other.ReturnParameter.Kind || this.ReturnParameter.Semantic != other.ReturnParameter.Semantic)
                    return false;
            }

            if (this.Parameters.Count != other.Parameters.Count)
                return false;

            for (int i = 0; i < this.Parameters.Count; i++)
            {
                if (this.Parameters[i].IsEqual(other.Parameters[i]) == false)
                    return false;
            }

            return true;
        }
    }
}
