/*
 * Builds a vertex-displacement compute shader from a host descriptor plus optional displace and
 * operator functions, and runs it per vertex on geometry. Assemble recompiles whenever either
 * function reference changes, replacing the compute shader and the binding host built from its
 * reflection. Apply queues a command that lets each function apply its bindings to that host,
 * flushes constants, sets the shader and dispatches per vertex.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.Functional;
using SeldaVik.Runtime.Graph;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry;

public class VertexDisplaceHost : IDisposable
{
    private readonly Direct3D11GraphicsDevice graphicsDevice;
    private readonly IShaderPartsAssembler shaderPartsAssembler;
    private readonly ShaderDescriptor hostDescriptor;
    private readonly IUniqueIdProvider uniqueIdProvider;
    /// <summary>
    /// Used only in the command label that Apply builds.
    /// </summary>
    public string Title = "";

    public VertexDisplaceHost(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler shaderPartsAssembler, IUniqueIdProvider uniqueIdProvider, ShaderDescriptor hostDescriptor)
    {
        this.graphicsDevice = graphicsDevice;
        this.shaderPartsAssembler = shaderPartsAssembler;
        this.hostDescriptor = hostDescriptor;
        this.uniqueIdProvider = uniqueIdProvider;
        displaceFunction = null;
        // Assembles once with no functions, so a shader and binding host exist before either
        // setter runs.
        Assemble();
    }

    private DisplaceFunction displaceFunction;

    public DisplaceFunction DisplaceFunction
    {
        set
        {
            // Compares references: assigning the same function again does not recompile, while
            // assigning null removes it and rebuilds the shader without its macros.
            if (displaceFunction != value)
            {
                displaceFunction = value;

                Assemble();
            }
        }
    }

    private OperatorFunction operatorFunction;

    public OperatorFunction OperatorFunction
    {
        set
        {
            if (operatorFunction != value)
            {
                operatorFunction = value;

                Assemble();
            }
        }
    }

    private ComputeShaderResource computeShader;
    private ShaderBindingHost bindingHost;

    private void Assemble()
    {
        // The previous shader and binding host are disposed before new ones are built.
        Utilities.SafeDispose(ref computeShader);
        Utilities.SafeDispose(ref bindingHost);
        var macros = new List<SharpDX.Direct3D.ShaderMacro>();
        var parts = new List<IShaderPart>();
        // HOST_INCLUDE is always defined with an empty value. Each present function adds an ENABLE
        // macro set to 1 and a CALL macro set to its Name, and its shader part joins the parts
        // list, displace before operator.
        SharpDX.Direct3D.ShaderMacro hostInclude = new SharpDX.Direct3D.ShaderMacro("HOST_INCLUDE", "");
        macros.Add(hostInclude);
        if (displaceFunction != null)
        {
            SharpDX.Direct3D.ShaderMacro enableDisplace = new SharpDX.Direct3D.ShaderMacro("ENABLE_DISPLACE_FUNCTION", "1");
            SharpDX.Direct3D.ShaderMacro displaceFunctionCall = new SharpDX.Direct3D.ShaderMacro("DISPLACE_FUNCTION_CALL", displaceFunction.Name);

            macros.Add(enableDisplace);
            macros.Add(displaceFunctionCall);
            parts.Add(displaceFunction.ShaderPart);
        }

        if (operatorFunction != null)
        {
            SharpDX.Direct3D.ShaderMacro enableOperator = new SharpDX.Direct3D.ShaderMacro("ENABLE_OPERATOR_FUNCTION", "1");
            SharpDX.Direct3D.ShaderMacro operatorFunctionCall = new SharpDX.Direct3D.ShaderMacro("OPERATOR_FUNCTION_CALL", operatorFunction.Name);
            macros.Add(enableOperator);
            macros.Add(operatorFunctionCall);
            parts.Add(operatorFunction.ShaderPart);
        }

        var hostDescr = hostDescriptor.WithMacros(macros.ToArray());
        // The assembler receives the provider's unique id together with the macro-extended
        // descriptor and the collected parts.
        var bytecode = shaderPartsAssembler.Assemble(uniqueIdProvider.UniqueId, hostDescr, parts.ToArray());

        computeShader = graphicsDevice.ResourceFactory.CreateComputeShader(bytecode);
        var reflectionResult = ShaderReflectionBuilder.ReflectShaderBytecode(bytecode.Data);

        // The Variables of each attached function become reserved names for the binding host, and
        // reading them needs that function's AttachContainer to have run.
        List<string> selfReservedNames = new List<string>();
        if (displaceFunction != null)
        {
            selfReservedNames.AddRange(displaceFunction.Variables);
        }

        if (operatorFunction != null)
        {
            selfReservedNames.AddRange(operatorFunction.Variables);
        }

        bindingHost = new ShaderBindingHost(graphicsDevice, ResourceBindingStageFlags.Compute, reflectionResult, selfReservedNames);
    }

    public void Apply(GeometryModifierContext modifierContext)
    {
        // The delegate runs when the command encoder processes it and reads the fields at that
        // moment, so a rebuild between queuing and execution uses the new shader and host.
        graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Apply Modifier - " + Title, ctx =>
        {
            displaceFunction?.PrepareCall(modifierContext.GraphicsContext, bindingHost);
            operatorFunction?.PrepareCall(modifierContext.GraphicsContext, bindingHost);


            // Both functions apply their bindings first, so the constant values they set are in
            // place when the buffers are flushed.
            bindingHost.FlushConstantBuffers(modifierContext.GraphicsContext);

            var geometryData = modifierContext.geometryData;

            modifierContext.GraphicsContext.SetComputeState(computeShader);

            // Null when there is no displace function or it has no weight sink, and passed on
            // unchanged as the weight buffer index.
            var weightBufferIndex = displaceFunction?.weightBufferIndex?.Value;

            modifierContext.DispatchPerVertex(GeometryVertexAttributes.Normal, GeometryVertexAttributes.Position,weightBufferIndex, false);
        });
    }

    public void Dispose()
    {
        Utilities.SafeDispose(ref bindingHost);
        Utilities.SafeDispose(ref computeShader);
    }
}
