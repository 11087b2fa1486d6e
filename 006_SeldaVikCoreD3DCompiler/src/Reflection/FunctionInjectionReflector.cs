/*
 * Turns the reflection data of a compiled shader function into plain lists of constant variables
 * and shader resources. ReflectInputs walks every variable of every constant buffer, then every
 * resource binding. It hands each one to a Try helper that either builds a model object or returns
 * false. Entries the helpers don't recognise are dropped without notice, so the lists keep
 * reflection order but may be shorter than the input.
 */
using SharpDX.Direct3D;
using SharpDX.D3DCompiler;
using System.Collections.Generic;

namespace SeldaVik.Core.D3DCompiler.Reflection
{
    public class FunctionInjectionReflector
    {
        /// <summary>
        /// Structured and byte-address buffers map directly to a resource kind, while textures are
        /// split by view dimension; each result is built with read mode plus the binding's name,
        /// bind point and sample count.
        /// </summary>
        static bool TryGetShaderResource(InputBindingDescription var, out ShaderResource result)
        {
            if(var.Type == ShaderInputType.Structured)
                    result = new ShaderResource(var.Name, ShaderResourceKind.StructuredBuffer, var.BindPoint, ShaderResourceMode.Read, var.NumSamples);
            else if(var.Type == ShaderInputType.ByteAddress)
                result = new ShaderResource(var.Name, ShaderResourceKind.ByteAddressBuffer, var.BindPoint, ShaderResourceMode.Read, var.NumSamples);
            else if(var.Type == ShaderInputType.Texture)
            {
                // Only 1D, 2D and 3D textures are accepted; array, cube or multisampled dimensions
                // reach the failure branch.
                if(var.Dimension == ShaderResourceViewDimension.Texture1D)
                    result = new ShaderResource(var.Name, ShaderResourceKind.Texture1D, var.BindPoint, ShaderResourceMode.Read, var.NumSamples);
                else if(var.Dimension == ShaderResourceViewDimension.Texture2D)
                    result = new ShaderResource(var.Name, ShaderResourceKind.Texture2D, var.BindPoint, ShaderResourceMode.Read, var.NumSamples);
                else if(var.Dimension == ShaderResourceViewDimension.Texture3D)
                    result = new ShaderResource(var.Name, ShaderResourceKind.Texture3D, var.BindPoint, ShaderResourceMode.Read, var.NumSamples);
                else
                {
                    result = null;
                    return false;
                }
            }
            else
            {
                // Samplers, constant buffers and any other input type give false and a null
                // result.
                result = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// For scalars, the default value is copied out of the unmanaged pointer the reflection API
        /// supplies, which is why the method is unsafe; the boxed DefaultValue is a bool, int or
        /// float matching Kind.
        /// </summary>
        static unsafe bool TryGetConstantVariable(ShaderReflectionVariable var, out ConstantVariable result)
        {
            var typeRefl = var.GetVariableType();

            if(typeRefl.Description.Class == ShaderVariableClass.Scalar)
            {
                if(typeRefl.Description.Type == ShaderVariableType.Bool)
                {
                    // A bool default is read as a single byte, so any non-zero byte becomes true;
                    // a zero pointer means no default and gives false.
                    result = new ConstantVariable
                    {
                        Name = var.Description.Name,
                        DefaultValue = var.Description.DefaultValue != System.IntPtr.Zero ? *((byte*)var.Description.DefaultValue) != 0 : false,
                        Kind = ConstantVariableKind.Bool
                    };
                    return true;
                }
                else
                {
                    if(typeRefl.Description.Type == ShaderVariableType.Int)
                    {
                        // Int and float defaults are read as four-byte values and fall back to 0
                        // and 0f when the pointer is zero.
                        result = new ConstantVariable
                        {
                            Name = var.Description.Name,
                            DefaultValue = var.Description.DefaultValue != System.IntPtr.Zero ? *((int*)var.Description.DefaultValue) : 0,
                            Kind = ConstantVariableKind.Int
                        };
                        return true;
                    }
                    else
                    {
                        if(typeRefl.Description.Type == ShaderVariableType.Float)
                        {
                            result = new ConstantVariable
                            {
                                Name = var.Description.Name,
                                DefaultValue = var.Description.DefaultValue != System.IntPtr.Zero ? *((float*)var.Description.DefaultValue) : 0f,
                                Kind = ConstantVariableKind.Float
                            };
                            return true;
                        }
                    }
                }
            }
            else if(typeRefl.Description.Class == ShaderVariableClass.Vector)
            {

            }
            // Vector and matrix classes, and scalars of any other type, reach this point and yield
            // false with a null result.
            result = null;
            return false;
        }

        public static ReflectionFunctionInput ReflectInputs(FunctionReflection functionReflection)
        {
            var constants = new List<ConstantVariable>();
            var resources = new List<ShaderResource>();
            // Variables are fetched by index from 0 to VariableCount - 1; a failed conversion
            // skips only that variable, not the rest of its buffer.
            foreach(var constantBuffer in functionReflection.ConstantBuffers)
                for (int i = 0, count = constantBuffer.Description.VariableCount; i < count; i++)
                {
                    var constVar = constantBuffer.GetVariable(i);
                    ConstantVariable cvar;
                    if(TryGetConstantVariable(constVar, out cvar))
                    {
                        constants.Add(cvar);
                    }
                }
            foreach (var resource in functionReflection.ResourceBindings)
            {
                ShaderResource res;
                if (TryGetShaderResource(resource, out res))
                    resources.Add(res);
            }
            return new ReflectionFunctionInput(constants, resources);
        }
    }
}
