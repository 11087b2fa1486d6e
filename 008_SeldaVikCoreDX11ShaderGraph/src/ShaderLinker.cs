/*
 * Links a built shader graph into shader bytecode and creates Direct3D 11 vertex or pixel shaders
 * from it. LinkShader instances the graph and every gathered library module and applies the
 * bindings that belong to each module. It then hands the libraries to a Linker and links them
 * against the graph instance. The Build helpers call it with entry point "main" and a profile
 * chosen for the device, then turn the bytecode into a shader object. The construction result must
 * not be disposed yet, since each call takes a fresh module instance from its graph.
 */
using System.Collections.Generic;
using FeralTic.DX11;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.ShaderGraph
{
    public static class ShaderLinker
    {
        public static ShaderBytecode LinkShader(this ShaderGraphBuilder.ShaderGraphConstructionResult shaderGraphBuildResult, IReadOnlyList<LibraryModuleBinding> bindings, string entryPointName, string profile)
        {
            using (var ModuleInstanceDescription = shaderGraphBuildResult.LinkingGraph.CreateModuleInstance())
            using (var linker = new Linker())
            {
                var instances = new List<ModuleInstance>();

                // Modules arrive in the order BuildGraph gathered them, each object once.
                for (int i = 0; i < shaderGraphBuildResult.Modules.Count; i++)
                {
                    var libraryModule = shaderGraphBuildResult.Modules[i];

                    // Namespaced modules are instanced under their namespace, matching the
                    // namespaced call that ShaderFunction adds to the graph.
                    var instance = libraryModule.Namespace.Length == 0 ? new ModuleInstance(libraryModule.Module) : new ModuleInstance(libraryModule.Namespace, libraryModule.Module);

                    for (int j = 0; j < bindings.Count; j++)
                    {
                        // Bindings are matched by reference to the LibraryModule object, so a
                        // binding made against a module before WithNamespace does not apply to the
                        // namespaced copy.
                        if (bindings[j].LibraryModule == libraryModule)
                        {
                            bindings[j].Apply(instance);   
                        }
                    }
                    // Instances are kept in a list so they can be disposed once linking ends; the
                    // graph instance and the linker are disposed by the using blocks.
                    linker.UseLibrary(instance);
                    instances.Add(instance);
                }

                try
                {
                    // The library instances are disposed on both the success and the failure path,
                    // and the original exception is rethrown unchanged.
                    var result = linker.Link(ModuleInstanceDescription, entryPointName, profile, 0);
                    for (int i = 0; i < instances.Count; i++)
                    {
                        instances[i].Dispose();
                    }
                    return result;
                }
                catch
                {
                    for (int i = 0; i < instances.Count; i++)
                    {
                        instances[i].Dispose();
                    }
                    throw;
                }
            }
        }


        public static SharpDX.Direct3D11.VertexShader BuildVertexShader(this ShaderGraphBuilder.ShaderGraphConstructionResult shaderGraphBuildResult, FeralTic.DX11.DxDevice device, out ShaderSignature signature)
        {
            // An empty binding list means no Bind call is made on any library instance. The
            // signature out parameter receives the input signature read from the linked bytecode.
            var bytecode = LinkShader(shaderGraphBuildResult, new LibraryModuleBinding[0], "main", ShaderCompiler.GetShaderProfile<SharpDX.Direct3D11.VertexShader>(device));
            signature = ShaderSignature.GetInputSignature(bytecode);
            return ShaderCompiler.GetShaderInstance<SharpDX.Direct3D11.VertexShader>(device, bytecode);
        }

        public static SharpDX.Direct3D11.VertexShader BuildVertexShader(this ShaderGraphBuilder.ShaderGraphConstructionResult shaderGraphBuildResult, FeralTic.DX11.DxDevice device)
        {
            var bytecode = LinkShader(shaderGraphBuildResult, new LibraryModuleBinding[0], "main", ShaderCompiler.GetShaderProfile<SharpDX.Direct3D11.VertexShader>(device));
            return ShaderCompiler.GetShaderInstance<SharpDX.Direct3D11.VertexShader>(device, bytecode);
        }

        public static SharpDX.Direct3D11.PixelShader BuildPixelShader(this ShaderGraphBuilder.ShaderGraphConstructionResult shaderGraphBuildResult, FeralTic.DX11.DxDevice device)
        {
            var bytecode = LinkShader(shaderGraphBuildResult, new LibraryModuleBinding[0], "main", ShaderCompiler.GetShaderProfile<SharpDX.Direct3D11.PixelShader>(device));
            return ShaderCompiler.GetShaderInstance<SharpDX.Direct3D11.PixelShader>(device, bytecode);
        }


        public static SharpDX.Direct3D11.VertexShader BuildVertexShader(this ShaderGraphBuilder.ShaderGraphConstructionResult shaderGraphBuildResult, IReadOnlyList<LibraryModuleBinding> bindings, FeralTic.DX11.DxDevice device, out ShaderSignature signature)
        {
            // These overloads match the ones without bindings, except that the given bindings are
            // applied per module during LinkShader.
            var bytecode = LinkShader(shaderGraphBuildResult, bindings, "main", ShaderCompiler.GetShaderProfile<SharpDX.Direct3D11.VertexShader>(device));
            signature = ShaderSignature.GetInputSignature(bytecode);
            return ShaderCompiler.GetShaderInstance<SharpDX.Direct3D11.VertexShader>(device, bytecode);
        }
        public static SharpDX.Direct3D11.VertexShader BuildVertexShader(this ShaderGraphBuilder.ShaderGraphConstructionResult shaderGraphBuildResult, IReadOnlyList<LibraryModuleBinding> bindings, FeralTic.DX11.DxDevice device)
        {
            var bytecode = LinkShader(shaderGraphBuildResult, bindings, "main", ShaderCompiler.GetShaderProfile<SharpDX.Direct3D11.VertexShader>(device));
            return ShaderCompiler.GetShaderInstance<SharpDX.Direct3D11.VertexShader>(device, bytecode);
        }
        

        public static SharpDX.Direct3D11.PixelShader BuildPixelShader(this ShaderGraphBuilder.ShaderGraphConstructionResult shaderGraphBuildResult, IReadOnlyList<LibraryModuleBinding> bindings, FeralTic.DX11.DxDevice device)
        {
            var bytecode = LinkShader(shaderGraphBuildResult, bindings, "main", ShaderCompiler.GetShaderProfile<SharpDX.Direct3D11.PixelShader>(device));
            return ShaderCompiler.GetShaderInstance<SharpDX.Direct3D11.PixelShader>(device, bytecode);
        }

        /// <summary>
        /// Also hands back the linked bytecode, the same object that is passed to
        /// GetShaderInstance.
        /// </summary>
        public static SharpDX.Direct3D11.PixelShader BuildPixelShader(this ShaderGraphBuilder.ShaderGraphConstructionResult shaderGraphBuildResult, IReadOnlyList<LibraryModuleBinding> bindings, FeralTic.DX11.DxDevice device, out ShaderBytecode byteCode)
        {
            var bytecode = LinkShader(shaderGraphBuildResult, bindings, "main", ShaderCompiler.GetShaderProfile<SharpDX.Direct3D11.PixelShader>(device));
            byteCode = bytecode;
            return ShaderCompiler.GetShaderInstance<SharpDX.Direct3D11.PixelShader>(device, bytecode);
        }      
    }
}
