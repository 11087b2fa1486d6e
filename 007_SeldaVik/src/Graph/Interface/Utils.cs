using System;
using System.Reflection;

using SeldaVik.Core.DX11.Library;
using SeldaVik.Core.Graph.Interface;

using SharpDX.D3DCompiler;

namespace SeldaVik.Graph.Interface
{
    /// <summary>
    /// Builds the pins of a shader patch node from a library function's signature.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Each in (or inout) parameter gets a sink pin of its type, in parameter order; each out
        /// (or inout) parameter a source pin whose link reads that parameter; a return value a
        /// source pin "Output" whose link reads index -1.
        /// </summary>
        public static void ConstructPins(IShaderNodeContainer container, FunctionReflection function,
            Action<IShaderPinController> input,
            Action<int, ShaderLink> output,
            Action<ShaderLink> result)
        {
            for (int i = 0; i < function.Description.FunctionParameterCount; i++)
            {
                var parameter = function.GetFunctionParameter(i);
                var type = parameter.SharpDXType();
                if (parameter.IsIn())
                {
                    input((IShaderPinController)Invoke("CreateSink", type, container, parameter.Description.Name));
                }
                if (parameter.IsOut())
                {
                    output(i, (ShaderLink)Invoke("CreateSource", type, container, parameter.Description.Name, i));
                }
            }

            if (function.Description.HasReturn)
            {
                var type = function.GetReturnType();
                if (type != typeof(void))
                {
                    result((ShaderLink)Invoke("CreateSource", type, container, "Output", -1));
                }
            }
        }

        static object Invoke(string method, Type type, params object[] arguments)
        {
            return typeof(Utils).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(type).Invoke(null, arguments);
        }

        static ShaderPinInspectorController<T> CreateSink<T>(IShaderNodeContainer container, string name)
        {
            return container.CreateSink<T>(name);
        }

        static ShaderLink CreateSource<T>(IShaderNodeContainer container, string name, int parameterIndex)
        {
            var pin = container.PinFactory.CreateGenericSourcePin<ShaderLink<T>>(name);
            pin.Value = new ShaderLink<T>();
            pin.Value.ParameterIndex = parameterIndex;
            return pin.Value;
        }
    }
}
