/*
 * Turns a reflected shader function's constant variables and resources into data sinks on a graph
 * root container. For each sink it records a closure that later pushes the sink's current value
 * into a ShaderBindingHost. The constructor walks every constant-buffer variable, then every
 * resource, and skips names in the ignore list and kinds it has no case for. The names of created
 * sinks are kept in creation order in Variables. Each ApplyBindings call replays the recorded
 * closures, resource closures first, so the sinks' latest values are the ones that reach the host.
 */
using SeldaVik.Core;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Graphics.Direct3D11.Functional
{
    public sealed class ShaderFunctionContainer
    {
        /// <summary>
        /// Root container on which all sinks below are created.
        /// </summary>
        private IRootNodeContainer rootContainer;

        /// <summary>
        /// One closure per bound resource or sampler; each one takes the graphics context because
        /// the host's Bind methods act on the context's resource bindings.
        /// </summary>
        private List<Action<ShaderBindingHost, Direct3D11GraphicsContext>> resourceBindActions = new List<Action<ShaderBindingHost, Direct3D11GraphicsContext>>();
        /// <summary>
        /// One closure per constant variable; each one only calls WriteVariable, which needs no
        /// context.
        /// </summary>
        private List<Action<ShaderBindingHost>> variableBindActions = new List<Action<ShaderBindingHost>>();
        /// <summary>
        /// Names of every created sink, constants first and then resources, each group in
        /// reflection order.
        /// </summary>
        private List<string> variableNames = new List<string>();

        public IRootNodeContainer RootContainer
        {
            get
            {
                return rootContainer;
            }
        }

        public IReadOnlyList<string> Variables
        {
            get
            {
                return variableNames;
            }
        }

        /// <summary>
        /// Names in ignoreList get no sink, no closure and no entry in Variables.
        /// </summary>
        public ShaderFunctionContainer(IRootNodeContainer container, ShaderFunctionReflection functionReflection,IReadOnlyList<string> ignoreList)
        {
            rootContainer = container;

            // Every buffer is walked, so a variable name that appears in two buffers gets two
            // sinks with the same metadata name and two closures.
            foreach (var buffer in functionReflection.ConstantBuffers)
            {
                foreach (var variable in buffer.Variables)
                {
                    if (!ignoreList.Contains(variable.Name))
                    {
                        // Kinds are compared with separate ifs, but each compares against a
                        // different value, so at most one branch runs per variable; a kind with no
                        // case here is skipped silently.
                        if (variable.Kind == VariableKind.Bool)
                        {
                            // The sink is seeded with the reflected default value, cast to the CLR
                            // type that matches the kind.
                            var sink = container.CreateDataSink<bool>(new PropertyMetadata(variable.Name, 0), (bool)variable.DefaultValue);
                            // The lambda captures this iteration's variable and sink (C# foreach
                            // variables are fresh on each iteration), and it reads sink.Value only
                            // when it runs, so each call writes the latest pin value under the
                            // variable's own name.
                            variableBindActions.Add((ShaderBindingHost s) =>
                            {
                                s.WriteVariable(variable.Name, sink.Value);
                            });
                            variableNames.Add(variable.Name);
                        }
                        if (variable.Kind == VariableKind.Float)
                        {
                            var sink = container.CreateDataSink<float>(new PropertyMetadata(variable.Name, 0), (float)variable.DefaultValue);
                            variableBindActions.Add((ShaderBindingHost s) =>
                            {
                                s.WriteVariable(variable.Name, sink.Value);
                            });
                            variableNames.Add(variable.Name);
                        }
                        if (variable.Kind == VariableKind.Int)
                        {
                            var sink = container.CreateDataSink<int>(new PropertyMetadata(variable.Name, 0), (int)variable.DefaultValue);                            
                            variableBindActions.Add((ShaderBindingHost s) =>
                            {
                                s.WriteVariable(variable.Name, sink.Value);
                            });
                            variableNames.Add(variable.Name);
                        }
                        if (variable.Kind == VariableKind.Matrix)
                        {
                            // Matrix and vector kinds use SharpDX math structs, which satisfy
                            // WriteVariable's struct constraint and are written by value.
                            var sink = container.CreateDataSink<Matrix>(new PropertyMetadata(variable.Name, 0), (Matrix)variable.DefaultValue);
                            variableBindActions.Add((ShaderBindingHost s) =>
                            {
                                s.WriteVariable(variable.Name, sink.Value);
                            });
                            variableNames.Add(variable.Name);
                        }
                        if (variable.Kind == VariableKind.UnsignedInt)
                        {
                            var sink = container.CreateDataSink<uint>(new PropertyMetadata(variable.Name, 0), (uint)variable.DefaultValue);
                            variableBindActions.Add((ShaderBindingHost s) =>
                            {
                                s.WriteVariable(variable.Name, sink.Value);
                            });
                            variableNames.Add(variable.Name);
                        }
                        if (variable.Kind == VariableKind.Vector2)
                        {
                            var sink = container.CreateDataSink<Vector2>(new PropertyMetadata(variable.Name, 0), (Vector2)variable.DefaultValue);
                            variableBindActions.Add((ShaderBindingHost s) =>
                            {
                                s.WriteVariable(variable.Name, sink.Value);
                            });
                            variableNames.Add(variable.Name);
                        }
                        if (variable.Kind == VariableKind.Vector3)
                        {
                            var sink = container.CreateDataSink<Vector3>(new PropertyMetadata(variable.Name, 0), (Vector3)variable.DefaultValue);
                            variableBindActions.Add((ShaderBindingHost s) =>
                            {
                                s.WriteVariable(variable.Name, sink.Value);
                            });
                            variableNames.Add(variable.Name);
                        }
                        if (variable.Kind == VariableKind.Vector4)
                        {
                            var sink = container.CreateDataSink<Vector4>(new PropertyMetadata(variable.Name, 0), (Vector4)variable.DefaultValue);
                            variableBindActions.Add((ShaderBindingHost s) =>
                            {
                                s.WriteVariable(variable.Name, sink.Value);
                            });
                            variableNames.Add(variable.Name);
                        }
                    }
                }
            }

            // Resources are handled after constants, so their names follow all constant names in
            // Variables; resource sinks are created with no default value.
            foreach (var res in functionReflection.ShaderResources)
            {
                if (!ignoreList.Contains(res.Name))
                {
                    // ByteAddressBuffer maps to RawBufferReadView and StructuredBuffer maps to
                    // StructuredBufferReadView; each reaches the matching Bind overload on the
                    // host.
                    if (res.Kind == ShaderResourceKind.ByteAddressBuffer)
                    {
                        var sink = container.CreateDataSink<RawBufferReadView>(new PropertyMetadata(res.Name, 0));                           
                        resourceBindActions.Add((ShaderBindingHost s, Direct3D11GraphicsContext g) =>
                        {
                            s.Bind(g, res.Name, sink.Value);
                        });
                        variableNames.Add(res.Name);
                    }

                    if (res.Kind == ShaderResourceKind.StructuredBuffer)
                    {
                        var sink = container.CreateDataSink<StructuredBufferReadView>(new PropertyMetadata(res.Name, 0));                           
                        resourceBindActions.Add((ShaderBindingHost s, Direct3D11GraphicsContext g) =>
                        {
                            s.Bind(g, res.Name, sink.Value);
                        });
                        variableNames.Add(res.Name);
                    }

                    // Samplers go through BindSampler, which looks in the host's sampler table
                    // rather than its resource table.
                    if (res.Kind == ShaderResourceKind.Sampler)
                    {
                        var sink = container.CreateDataSink<SamplerState>(new PropertyMetadata(res.Name, 0));                                                       
                        resourceBindActions.Add((ShaderBindingHost s, Direct3D11GraphicsContext g) =>
                        {
                            s.BindSampler(g, res.Name, sink.Value);
                        });
                        variableNames.Add(res.Name);
                    }

                    if (res.Kind == ShaderResourceKind.Texture1D)
                    {
                        var sink = container.CreateDataSink<Texture1dReadView>(new PropertyMetadata(res.Name, 0));                            
                        resourceBindActions.Add((ShaderBindingHost s, Direct3D11GraphicsContext g) =>
                        {
                            s.Bind(g, res.Name, sink.Value);
                        });
                        variableNames.Add(res.Name);
                    }
                    if (res.Kind == ShaderResourceKind.Texture2D)
                    {
                        var sink = container.CreateDataSink<Texture2dReadView>(new PropertyMetadata(res.Name, 0));                           
                        resourceBindActions.Add((ShaderBindingHost s, Direct3D11GraphicsContext g) =>
                        {
                            s.Bind(g, res.Name, sink.Value);
                        });
                        variableNames.Add(res.Name);
                    }
                    if (res.Kind == ShaderResourceKind.Texture3D)
                    {
                        var sink = container.CreateDataSink<Texture3dReadView>(new PropertyMetadata(res.Name, 0));
                        resourceBindActions.Add((ShaderBindingHost s, Direct3D11GraphicsContext g) =>
                        {
                            s.Bind(g, res.Name, sink.Value);
                        });
                        variableNames.Add(res.Name);
                    }
                    // A cube texture is received as a Texture2dReadView and bound through the 2D
                    // overload.
                    if (res.Kind == ShaderResourceKind.TextureCube)
                    {
                        var sink = container.CreateDataSink<Texture2dReadView>(new PropertyMetadata(res.Name, 0));                      
                        resourceBindActions.Add((ShaderBindingHost s, Direct3D11GraphicsContext g) =>
                        {
                            s.Bind(g, res.Name, sink.Value);
                        });
                        variableNames.Add(res.Name);
                    }
                }
            }
        }

        /// <summary>
        /// The resource closures run before the variable closures. The variable closures only write
        /// into the host's constant buffers, so the caller must still call FlushConstantBuffers. A
        /// sink whose name the host did not record is read, but its value has no effect.
        /// </summary>
        public void ApplyBindings(Direct3D11GraphicsContext graphicsContext, ShaderBindingHost bindingHost)
        {
            for(int i = 0;i < resourceBindActions.Count; i++)
            {
                resourceBindActions[i](bindingHost, graphicsContext);
            }

            for(int i = 0;i < variableBindActions.Count; i++)
            {
                variableBindActions[i](bindingHost);
            }
        }
    }
}
