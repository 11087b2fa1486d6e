/*
 * Turns a library function's reflected signature into graph ports. FromReflection finds the
 * function by name and wraps it in a ShaderFunction and a single ShaderNode. It then makes the
 * return value and parameters into input and output values that all refer to that node, and these
 * values are what ShaderLink connects in ShaderGraphBuilder.
 */
using System;
using System.Collections.Generic;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.ShaderGraph
{
    public class ShaderFunctionDefinition
    {
        readonly ShaderFunction function;
        readonly IReadOnlyList<ShaderInputValue> inputs;
        readonly IReadOnlyList<ShaderOutputValue> outputs;

        public ShaderFunction Function
        {
            get { return function; }
        }

        public IReadOnlyList<ShaderInputValue> Inputs
        {
            get { return inputs; }
        }

        public IReadOnlyList<ShaderOutputValue> Outputs
        {
            get { return outputs; }
        }

        public ShaderFunctionDefinition(ShaderFunction function, IReadOnlyList<ShaderInputValue> inputs, IReadOnlyList<ShaderOutputValue> outputs)
        {
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }
            if (inputs == null)
            {
                throw new ArgumentNullException("inputs");
            }
            if (outputs == null)
            {
                throw new ArgumentNullException("outputs");
            }

            this.function = function;
            this.inputs = inputs;
            this.outputs = outputs;
        }


        public static ShaderFunctionDefinition FromReflection(LibraryModuleWithReflection library, string functionName, string returnValueName = "Return Value")
        {
            FunctionReflection top = null;

            // A linear search: the first function whose reflected name equals functionName exactly
            // is used, and having no match throws.
            for (int i = 0; i < library.ReflectionData.Functions.Length; i++)
            {
                var item = library.ReflectionData.Functions[i];
                if (item.Description.Name == functionName)
                {
                    top = item;
                    break;
                }
            }
            if (top == null)
            {
                throw new InvalidOperationException("Function name not found");
            }

            var function = new ShaderFunction(library.Library, functionName);
            var node = new ShaderNode(function);

            var inputs = new List<ShaderInputValue>();
            var outputs = new List<ShaderOutputValue>();

            if (top.Description.HasReturn)
            {
                // The return value comes first among the outputs and is created with index -1; the
                // parameters follow with their zero-based positions.
                outputs.Add(new ShaderOutputValue(node, -1, top.ReturnParameter.Description.GetParameterType(), returnValueName));
            }
 
            for (int i = 0; i < top.Parameters.Length; i++)
            {
                var item = top.Parameters[i];

                // Flags are compared for equality, so a parameter becomes an input only when its
                // flags are exactly In, and an output only when they are exactly Out. A parameter
                // carrying both In and Out matches neither test and gets no port.
                if (item.Description.Flags == ParameterFlags.In)
                {
                    // Example: for a function with a return value and parameters (in a, out b),
                    // the outputs are the return value at -1 and b at 1, and the inputs are a at
                    // 0.
                    var output = ShaderInputValue.FromDescription(node, i, item.Description);
                    inputs.Add(output);
                }
                if (item.Description.Flags == ParameterFlags.Out)
                {
                    var output  = ShaderOutputValue.FromDescription(node, i, item.Description);
                    outputs.Add(output);

                }
            }

            return new ShaderFunctionDefinition(function, inputs, outputs);

        }
    }
}
