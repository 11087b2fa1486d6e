using SharpDX.D3DCompiler;
using System;
namespace SeldaVik.Core.DX11.ShaderGraph
{
    /// <summary>
    /// Represents an output value reference
    /// </summary>
    public class ShaderOutputValue
    {
        private readonly ShaderNode node;
        private readonly int parameterIndex;
        private readonly string name;
        private readonly Type type;

        /// <summary>
        /// Gets
        /// </summary>
        public ShaderNode Node
        {
            get { return node; }
        }

        /// <summary>
        /// Gets -1 if is return value
        /// </summary>
        public int ParameterIndex
        {
            get { return parameterIndex; }
        }

        /// <summary>
        /// Gets
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets
        /// </summary>
        public Type Type
        {
            get { return type; }
        }

        /// <summary>
        /// Index -1 is kept for the return value, so the range starts one lower than for input
        /// values. The name may be empty but not null.
        /// </summary>
        public ShaderOutputValue(ShaderNode node, int parameterIndex, Type type, string name = "")
        {
            if (node == null) throw new ArgumentNullException("node");
            // -1 stands for the function's return value. Any index of zero or more refers to an
            // out parameter.
            if (parameterIndex < -1) throw new ArgumentOutOfRangeException("parameterIndex", "must be greater or equal than -1 (-1 is return)");
            if (type == null) throw new ArgumentNullException("type");
            if (name == null) throw new ArgumentNullException("name");

            // Output nodes only consume values, so a node of that type can never be the source of
            // an output value.
            if (node.NodeType == ShaderNodeType.Output)
                throw new InvalidOperationException("Output value can't have an output node type as parameter");

            this.node = node;
            this.parameterIndex = parameterIndex;
            this.name = name;
            this.type = type;
        }

        /// <summary>
        /// Creates an output value as a marker with the type T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static ShaderOutputValue Create<T>(ShaderNode node, int parameterIndex, string name = "")
        {
            return new ShaderOutputValue(node, parameterIndex,typeof(T), name);
        }

        /// <summary>
        /// Creates a return output value as a marker with the type T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static ShaderOutputValue CreateReturnValue<T>(ShaderNode node, string name = "")
        {
            // This is the only factory that passes -1. Callers use it to mark the function's
            // return value.
            return new ShaderOutputValue(node, -1, typeof(T), name);
        }

        /// <summary>
        /// Creates a shader output value from a parameter description
        /// </summary>
        /// <param name="description"></param>
        /// <returns></returns>
        public static ShaderOutputValue FromDescription(ShaderNode node, int parameterIndex, ParameterDescription description)
        {
            // This throws NotSupportedException for descriptions that GetParameterType cannot map,
            // before any value is created.
            return new ShaderOutputValue(node, parameterIndex, description.GetParameterType(), description.Name);
        }

    }
}
