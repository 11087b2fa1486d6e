/*
 * Turns compiled Direct3D shader bytecode into the managed reflection types, either for a whole
 * shader (constant buffers plus resource bindings) or for functions of a shader library (which
 * adds parameters and return value). The byte-array entry points open a SharpDX reflection object,
 * delegate to the overload that takes that object, and dispose it. The results hold only strings,
 * numbers and boxed default values, so they stay usable afterwards. Each Try helper converts one
 * reflected item and returns false for shapes the mapping does not cover; the callers then drop
 * that item without an error.
 */
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using System;
using System.Collections.Generic;
using SharpDXD3DCompiler = SharpDX.D3DCompiler;


namespace SeldaVik.Core.D3DCompiler.Reflection
{
    /// <summary>
    /// Class for fast access to shaders internal variables and constant buffers
    /// </summary>
    public class ShaderReflectionBuilder
    {
        /// <summary>
        /// Maps one resource binding onto a ShaderResource. Samplers and byte-address buffers get a
        /// fixed StructureSize of 4 (sizeof(float)). Structured buffers pass NumSamples through
        /// unchanged, while textures multiply it by 4, so NumSamples of 4 gives 16. Array textures
        /// collapse into the matching non-array kind. Constant buffers, other input types and
        /// unlisted texture dimensions, such as multisampled or buffer views, return false with a
        /// null result.
        /// </summary>
        public static bool TryGetShaderResource(InputBindingDescription var, out ShaderResource result)
        {
            if (var.Type == ShaderInputType.Sampler)
            {
                result = new ShaderResource(var.Name, ShaderResourceKind.Sampler, var.BindPoint, ShaderResourceMode.Read, sizeof(float));
                return true;
            }
            if (var.Type == ShaderInputType.Structured)
            {
                result = new ShaderResource(var.Name, ShaderResourceKind.StructuredBuffer, var.BindPoint, ShaderResourceMode.Read, var.NumSamples);
                return true;
            }
            if (var.Type == ShaderInputType.ByteAddress)
            {
                result = new ShaderResource(var.Name, ShaderResourceKind.ByteAddressBuffer, var.BindPoint, ShaderResourceMode.Read, sizeof(float));
                return true;
            }
            if (var.Type == ShaderInputType.Texture)
            {
                if (var.Dimension == ShaderResourceViewDimension.Texture1D)
                {
                    result = new ShaderResource(var.Name, ShaderResourceKind.Texture1D, var.BindPoint, ShaderResourceMode.Read, var.NumSamples * sizeof(float));
                    return true;
                }
                else if (var.Dimension == ShaderResourceViewDimension.Texture1DArray)
                {
                    result = new ShaderResource(var.Name, ShaderResourceKind.Texture1D, var.BindPoint, ShaderResourceMode.Read, var.NumSamples * sizeof(float));
                    return true;
                }
                else if (var.Dimension == ShaderResourceViewDimension.Texture2D)
                {
                    result = new ShaderResource(var.Name, ShaderResourceKind.Texture2D, var.BindPoint, ShaderResourceMode.Read, var.NumSamples * sizeof(float));
                    return true;
                }
                else if (var.Dimension == ShaderResourceViewDimension.Texture2DArray)
                {
                    result = new ShaderResource(var.Name, ShaderResourceKind.Texture2D, var.BindPoint, ShaderResourceMode.Read, var.NumSamples * sizeof(float));
                    return true;
                }
                else if (var.Dimension == ShaderResourceViewDimension.Texture3D)
                {
                    result = new ShaderResource(var.Name, ShaderResourceKind.Texture3D, var.BindPoint, ShaderResourceMode.Read, var.NumSamples * sizeof(float));
                    return true;
                }
                else if (var.Dimension == ShaderResourceViewDimension.TextureCube)
                {
                    result = new ShaderResource(var.Name, ShaderResourceKind.TextureCube, var.BindPoint, ShaderResourceMode.Read, var.NumSamples * sizeof(float));
                    return true;
                }
            }
            // All four structured UAV variants, including the append, consume and counter ones,
            // become the same read-write StructuredBuffer, so the difference between them is not
            // kept.
            if (var.Type == ShaderInputType.UnorderedAccessViewRWStructured ||
                var.Type == ShaderInputType.UnorderedAccessViewAppendStructured ||
                var.Type == ShaderInputType.UnorderedAccessViewConsumeStructured ||
                var.Type == ShaderInputType.UnorderedAccessViewRWStructuredWithCounter)
            {
                result = new ShaderResource(var.Name, ShaderResourceKind.StructuredBuffer, var.BindPoint, ShaderResourceMode.ReadWrite, var.NumSamples);
                return true;
            }
            if (var.Type == ShaderInputType.UnorderedAccessViewRWByteAddress)
            {
                result = new ShaderResource(var.Name, ShaderResourceKind.ByteAddressBuffer, var.BindPoint, ShaderResourceMode.ReadWrite, sizeof(float));
                return true;
            }
            // Typed UAVs are handled only for the 1D, 2D and 3D dimensions; array and other views
            // fall through to false.
            if (var.Type == ShaderInputType.UnorderedAccessViewRWTyped)
            {
                if (var.Dimension == ShaderResourceViewDimension.Texture1D)
                {
                    result = new ShaderResource(var.Name, ShaderResourceKind.Texture1D, var.BindPoint, ShaderResourceMode.ReadWrite, var.NumSamples * sizeof(float));
                    return true;
                }
                else if (var.Dimension == ShaderResourceViewDimension.Texture2D)
                {
                    result = new ShaderResource(var.Name, ShaderResourceKind.Texture2D, var.BindPoint, ShaderResourceMode.ReadWrite, var.NumSamples * sizeof(float));
                    return true;
                }
                else if (var.Dimension == ShaderResourceViewDimension.Texture3D)
                {
                    result = new ShaderResource(var.Name, ShaderResourceKind.Texture3D, var.BindPoint, ShaderResourceMode.ReadWrite, var.NumSamples * sizeof(float));
                    return true;
                }
            }
            result = null;
            return false;

        }
        /// <summary>
        /// Reflect a shader variable to get it's format
        /// </summary>
        /// <param name="var"></param>
        /// <returns></returns>
        private static bool TryGetConstantVariable(ShaderReflectionVariable var, out ShaderVariable result)
        {
            // This call sits outside the try block, so a failure here reaches the caller instead
            // of skipping the variable.
            var varType = var.GetVariableType();
            try
            {
                // GetInternalType throws for anything other than the supported scalars, float2 to
                // float4 and 4x4 column matrices. The catch turns that into false, so variables
                // such as int2 or structs are left out of the buffer's variable list without
                // notice.
                VariableKind kind = varType.GetInternalType();
                object defaultValue = var.GetValue(kind);

                result = new ShaderVariable()
                {
                    Name = var.Description.Name,
                    DefaultValue = defaultValue,
                    Kind = kind,
                    Location = var.Description.StartOffset
                };
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Reflect a shader variable to get it's format
        /// </summary>
        /// <param name="var"></param>
        /// <returns></returns>
        private static bool TryGetFunctionParameter(FunctionParameterReflection var, int order, out ShaderFunctionParameter result)
        {
            try
            {
                // An unsupported type, or a parameter with neither the In nor the Out flag, throws
                // here and is caught, so that parameter is skipped.
                VariableKind kind = var.GetInternalType();

                result = new ShaderFunctionParameter(var.Description.Name,
                    kind,
                    order,
                    var.GetInternalDirection(),
                    (var.Description.SemanticName != null) ? var.Description.SemanticName : string.Empty);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        private static bool TryGetFunctionReturnParameter(FunctionParameterReflection var, out FunctionReturnParameter result)
        {
            try
            {
                VariableKind kind = var.GetInternalType();
                result = new FunctionReturnParameter(kind,
                    (var.Description.SemanticName != null) ? var.Description.SemanticName : string.Empty);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Opens a library reflection over the bytecode, reflects the function at index, then
        /// disposes the reflection object. The index is passed unchecked to GetFunctionByIndex.
        /// </summary>
        public static ShaderFunctionReflection ReflectLibraryFunction(byte[] byteCode, int index)
        {
            using (var lb = new LibraryReflection(byteCode))
                return ReflectLibraryFunction(lb.GetFunctionByIndex(index));
        }

        /// <summary>
        /// Reflects every function of a library that is already open, in index order. The caller
        /// keeps ownership of libraryReflection and must dispose it.
        /// </summary>
        public static ShaderFunctionReflection[] ReflectLibraryFunction(LibraryReflection libraryReflection)
        {
            var result = new ShaderFunctionReflection[libraryReflection.Functions.Length];
            for (int i = 0; i < libraryReflection.Functions.Length; i++)
                result[i] = ReflectLibraryFunction(libraryReflection.GetFunctionByIndex(i));
            return result;
        }

        /// <summary>
        /// Searches by exact, case-sensitive name, and the first match wins. The exception is
        /// thrown after the using block, so the library has been disposed by then.
        /// </summary>
        public static ShaderFunctionReflection ReflectLibraryFunctionByName(byte[] byteCode, string name)
        {
            using (var lb = new LibraryReflection(byteCode))
            {
                foreach (var f in lb.Functions)
                    if (f.Description.Name == name)
                        return ReflectLibraryFunction(f);
            }
            throw new ArgumentException("Function not found");
        }

        public static ShaderFunctionReflection ReflectLibraryFunction(FunctionReflection functionReflection)
        {
            List<ShaderConstantBuffer> buffers = new List<ShaderConstantBuffer>();
            List<ShaderResource> shaderResources = new List<ShaderResource>();
            List<ShaderFunctionParameter> functionParameters = new List<ShaderFunctionParameter>();
            FunctionReturnParameter returnParameter = null;

            // Only buffers of type ConstantBuffer are kept; other constant-buffer types, such as
            // texture buffers, are skipped entirely.
            foreach (var cb in functionReflection.ConstantBuffers)
            {
                if (cb.Description.Type == ConstantBufferType.ConstantBuffer)
                {
                    var gpuVars = new List<ShaderVariable>();
                    int nbVars = cb.Description.VariableCount;
                    for (int i = 0; i < nbVars; i++)
                        if (TryGetConstantVariable(cb.GetVariable(i), out ShaderVariable r))
                            gpuVars.Add(r);
                    // The bind slot comes from the binding looked up by the buffer's name. Unlike
                    // ReflectShader, this path does not tell apart buffers that share a name.
                    var ib = functionReflection.GetResourceBindingDescription(cb.Description.Name);
                    buffers.Add(new ShaderConstantBuffer(cb.Description.Name, gpuVars, ib.BindPoint, cb.Description.Size));
                }
            }

            foreach (var vr in functionReflection.ResourceBindings)
            {
                if (TryGetShaderResource(vr, out ShaderResource r))
                    shaderResources.Add(r);
            }
                
            // The loop index is stored as Order even when earlier parameters were skipped, so
            // Order is always the parameter's position in the function.
            for (int i = 0; i < functionReflection.Description.FunctionParameterCount; i++)
            {
                if (TryGetFunctionParameter(functionReflection.GetFunctionParameter(i), i, out ShaderFunctionParameter p))
                    functionParameters.Add(p);
            }

            // If the return type is unsupported, the out argument sets returnParameter to null,
            // and the function then looks as though it returned nothing.
            if (functionReflection.Description.HasReturn)
                TryGetFunctionReturnParameter(functionReflection.ReturnParameter, out returnParameter);

            return new ShaderFunctionReflection(functionReflection.Description.Name, buffers, shaderResources, functionParameters, returnParameter);
        }


        // ==============================================================================

        public static ShaderReflectionResult ReflectShaderBytecode(byte[] byteCode)
        {
            using (var sr = new ShaderReflection(byteCode))
                return ReflectShader(sr);
        }

        /// <summary>
        /// Builds the constant buffers first, then scans every bound resource. TryGetShaderResource
        /// rejects constant-buffer bindings, so those appear only in the buffer list.
        /// </summary>
        public static ShaderReflectionResult ReflectShader(ShaderReflection shaderReflection)
        {
            List<ShaderConstantBuffer> buffers = new List<ShaderConstantBuffer>();
            List<ShaderResource> shaderResources = new List<ShaderResource>();

            for (int i = 0; i < shaderReflection.Description.ConstantBuffers; i++)
            {
                var cb = shaderReflection.GetConstantBuffer(i);

                //It is possible to have two constant buffers with the same name (see blend soft particle)
                //The second buffer is an unused duplicate.
                int nbBufferWithSameName = 0;
                // Counts the buffers with this name that were already added. Only
                // ConstantBuffer-type entries are ever added, so the count is the zero-based
                // occurrence this buffer should claim among the bindings.
                foreach (var b in buffers)
                {
                    if (b.Name == cb.Description.Name)
                        nbBufferWithSameName++;
                }

                if (cb.Description.Type == ConstantBufferType.ConstantBuffer)
                {
                    var gpuVars = new List<ShaderVariable>();
                    int nbVars = cb.Description.VariableCount;
                    for (int j = 0; j < nbVars; j++)
                        if (TryGetConstantVariable(cb.GetVariable(j), out ShaderVariable r))
                            gpuVars.Add(r);

                    InputBindingDescription? ib = null;

                    // changeId counts the matching constant-buffer bindings seen so far, and the
                    // binding whose position equals nbBufferWithSameName is taken. Example: with
                    // two buffers named Globals, the first sees 0 earlier entries and takes the
                    // first matching binding; the second sees 1, skips that binding and takes the
                    // next one.
                    int changeId = 0;
                    for (int j = 0; j < shaderReflection.Description.BoundResources; j++)
                    {
                        var vr = shaderReflection.GetResourceBindingDescription(j);

                        if(vr.Type == ShaderInputType.ConstantBuffer &&
                            vr.Name == cb.Description.Name)
                        {
                            if (changeId == nbBufferWithSameName)
                            {
                                ib = vr;
                                break;
                            }
                            changeId++;
                        }
                    }

                    // If no binding matches, or there are fewer bindings than buffers with the
                    // same name, the whole reflection stops with an exception.
                    if (ib == null)
                        throw new InvalidOperationException("could Not find binding for this cosntant buffer");

                    buffers.Add(new ShaderConstantBuffer(cb.Description.Name, gpuVars, ib.Value.BindPoint, cb.Description.Size));
                }
            }

            for (int i = 0; i < shaderReflection.Description.BoundResources; i++)
            {
                ShaderResource r;
                if (TryGetShaderResource(shaderReflection.GetResourceBindingDescription(i), out r))
                    shaderResources.Add(r);
            }

            return new ShaderReflectionResult(buffers, shaderResources);
        }

        /// <summary>
        /// Returns the input-signature semantic names in declaration order, without semantic
        /// indices. TEXCOORD0 and TEXCOORD1 therefore both appear as TEXCOORD, and such duplicates
        /// stay in the list.
        /// </summary>
        public static List<string> ReflectShaderFunctionInputSemantics(ShaderReflection shaderReflection)
        {
            var result = new List<string>();
            for(int i = 0; i < shaderReflection.Description.InputParameters; i++)
            {
                var p = shaderReflection.GetInputParameterDescription(i);
                result.Add(p.SemanticName);
            }
            return result;
        }

        /// <summary>
        /// Works like the input version, but reads the output signature; for example, SV_Target0
        /// and SV_Target1 both give SV_Target.
        /// </summary>
        public static List<string> ReflectShaderFunctionOutputSemantics(ShaderReflection shaderReflection)
        {
            var result = new List<string>();
            for (int i = 0; i < shaderReflection.Description.OutputParameters; i++)
            {
                var p = shaderReflection.GetOutputParameterDescription(i);
                result.Add(p.SemanticName);
            }
            return result;
        }
    }
}
