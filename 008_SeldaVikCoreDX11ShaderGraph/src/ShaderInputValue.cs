using SharpDX.D3DCompiler;
using System;
using System.Linq;

namespace SeldaVik.Core.DX11.ShaderGraph
{
    /// <summary>
    /// Represents an input value reference
    /// </summary>
    public class ShaderInputValue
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
        /// Gets
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets
        /// </summary>
        public int ParameterIndex
        {
            get { return parameterIndex; }
        }

        /// <summary>
        /// Gets
        /// </summary>
        public Type Type
        {
            get { return type; }
        }

        /// <summary>
        /// A value always points at a non-input node, has a parameter index of zero or more, and
        /// has a non-null type and name. An empty name is allowed.
        /// </summary>
        public ShaderInputValue(ShaderNode node, int parameterIndex, Type type, string name = "")
        {
            if (node == null) throw new ArgumentNullException("node");
            if (parameterIndex < 0) throw new ArgumentOutOfRangeException("parameterIndex", "must be greater or equal than zero");
            if (type == null) throw new ArgumentNullException("type");
            if (name == null) throw new ArgumentNullException("name");

            // Input nodes only produce values, so a node of that type can never be the target of
            // an input value.
            if (node.NodeType == ShaderNodeType.Input)
                throw new InvalidOperationException("Input value can't have an input node type as parameter");

            this.node = node;
            this.parameterIndex = parameterIndex;
            this.name = name;
            this.type = type;
        }
        /// <summary>
        /// Creates an input value as a marker with the type T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static ShaderInputValue Create<T>(ShaderNode node, int parameterIndex, string name = "")
        {
            // The type only serves as a marker for matching connections. No value of T is created
            // or stored.
            return new ShaderInputValue(node, parameterIndex,typeof(T), name);
        }

        /// <summary>
        /// Creates a shader input value from a parameter description
        /// </summary>
        /// <param name="description"></param>
        /// <returns></returns>
        public static ShaderInputValue FromDescription(ShaderNode node, int parameterIndex, ParameterDescription description)
        {
            // This throws NotSupportedException when the description has no managed mapping in
            // GetParameterType, before any value is created.
            return new ShaderInputValue(node, parameterIndex, description.GetParameterType(), description.Name);
        }

    }

}
