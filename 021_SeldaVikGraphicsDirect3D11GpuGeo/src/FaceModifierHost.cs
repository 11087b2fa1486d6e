/*
 * Builds a compute shader from a host descriptor and up to five optional function parts: displace,
 * operator, point selector, predicate and direction. Each present function adds an ENABLE/CALL
 * macro pair and its shader part. Assigning a different instance through any setter rebuilds the
 * shader and a ShaderBindingHost built from the shader's reflection and limited to the functions'
 * variable names. Apply enqueues a command that lets each function fill its parameters, flushes
 * constant buffers, sets the shader, dispatches per face and swaps the store's buffers. Any build
 * failure leaves computeShader null, and Apply then enqueues nothing.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.Functional;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry;

public class FaceModifierHost : IDisposable
{
    private readonly Direct3D11GraphicsDevice graphicsDevice;
    private readonly IShaderPartsAssembler shaderPartsAssembler;
    private readonly ShaderDescriptor hostDescriptor;
    private readonly IUniqueIdProvider uniqueIdProvider;


    /// <summary>
    /// Null until an assembly succeeds, and null again after any failed one. Apply and PrepareCall
    /// both return early on null.
    /// </summary>
    private ComputeShaderResource computeShader;

    private DirectionFunction directionDunction;

    private DisplaceFunction displaceFunction;
    private OperatorFunction operatorFunction;
    private PointSelectorFunction pointFunction;
    private PredicateFunction predicateFunction;
    /// <summary>
    /// Recreated on every assembly from the new bytecode's reflection and disposed together with
    /// computeShader.
    /// </summary>
    private ShaderBindingHost bindingHost;

    /// <summary>
    ///     use alternative vertex buffer during modification
    /// </summary>
    public bool ReadOnlyVertex;

    /// <summary>
    /// Combined in Apply with the store description's EnableTexCoord, so UV support needs both to
    /// be true.
    /// </summary>
    public readonly bool SupportTexCoord;

    public string Title = "";

    /// <summary>
    ///     Create new host. instance'll share cbuffers if functions are shared
    /// </summary>
    public FaceModifierHost(Direct3D11GraphicsDevice graphicsDevice,
        IShaderPartsAssembler shaderPartsAssembler, IUniqueIdProvider uniqueIdProvider, ShaderDescriptor hostDescriptor, bool hasUvSupport)
    {
        // The constructor runs a first assembly with no functions set, so the shader holds only
        // the host code. Any exception that escapes Assemble is discarded, so construction still
        // succeeds and computeShader may stay null.
        SupportTexCoord = hasUvSupport;
        this.graphicsDevice = graphicsDevice;
        this.shaderPartsAssembler = shaderPartsAssembler;
        this.hostDescriptor = hostDescriptor;
        this.uniqueIdProvider = uniqueIdProvider;
        // dummy function to make assemble alive

        displaceFunction = null;
        try
        {
            Assemble();
        }
        catch
        {
        }
    }

    public void Dispose()
    {
        Utilities.SafeDispose(ref computeShader);
        Utilities.SafeDispose(ref bindingHost);
    }

    /// <summary>
    /// Each setter rebuilds only when the reference changes, so assigning the same instance again
    /// costs nothing. Assigning null rebuilds without that function. Setting three functions one
    /// after another triggers three full assemblies.
    /// </summary>
    public DisplaceFunction DisplaceFunction
    {
        set
        {
            if (!ReferenceEquals(displaceFunction, value))
            {
                displaceFunction = value;
                Assemble();
            }
        }
    }

    public OperatorFunction OperatorFunction
    {
        set
        {
            if (!ReferenceEquals(operatorFunction, value))
            {
                operatorFunction = value;
                Assemble();
            }
        }
    }

    public PointSelectorFunction PointSelector
    {
        set
        {
            if (!ReferenceEquals(pointFunction, value))
            {
                pointFunction = value;
                Assemble();
            }
        }
    }

    public PredicateFunction Predicate
    {
        set
        {
            if (!ReferenceEquals(predicateFunction, value))
            {
                predicateFunction = value;
                Assemble();
            }
        }
    }

    public DirectionFunction DirectionFunction
    {
        set
        {
            if (!ReferenceEquals(directionDunction, value))
            {
                directionDunction = value;
                Assemble();
            }
        }
    }

    private void Assemble()
    {
        // The previous shader and binding host are disposed first, so a failed rebuild cannot
        // leave a stale pair in use.
        Utilities.SafeDispose(ref computeShader);
        Utilities.SafeDispose(ref bindingHost);

        // try build displace code..
        var macros = new List<ShaderMacro>();
        var parts = new List<IShaderPart>();

        // HOST_INCLUDE is added on every assembly, whether or not any function is present.
        var hostInclude = new ShaderMacro("HOST_INCLUDE", "");
        macros.Add(hostInclude);


        // Each present function contributes ENABLE_… set to "1", …_CALL set to its Name, and its
        // ShaderPart. For example, with only a predicate set, the macros are HOST_INCLUDE,
        // ENABLE_PREDICATE_FUNCTION and PREDICATE_FUNCTION_CALL, and parts holds one entry.
        if (displaceFunction != null)
        {
            var displace = new ShaderMacro("ENABLE_DISPLACE_FUNCTION", "1");
            var displaceCall = new ShaderMacro("DISPLACE_FUNCTION_CALL", displaceFunction.Name);
            macros.Add(displace);
            macros.Add(displaceCall);
            parts.Add(displaceFunction.ShaderPart);
        }

        if (operatorFunction != null)
        {
            var operatorf = new ShaderMacro("ENABLE_OPERATOR_FUNCTION", "1");
            var operatorCall = new ShaderMacro("OPERATOR_FUNCTION_CALL", operatorFunction.Name);
            macros.Add(operatorf);
            macros.Add(operatorCall);
            parts.Add(operatorFunction.ShaderPart);
        }

        if (pointFunction != null)
        {
            var pointf = new ShaderMacro("ENABLE_POINT_SELECTION_FUNCTION", "1");
            var pointCall = new ShaderMacro("POINT_SELECTION_FUNCTION_CALL", pointFunction.Name);
            macros.Add(pointf);
            macros.Add(pointCall);
            parts.Add(pointFunction.ShaderPart);
        }

        if (predicateFunction != null)
        {
            var predicatef = new ShaderMacro("ENABLE_PREDICATE_FUNCTION", "1");
            var predicateCall = new ShaderMacro("PREDICATE_FUNCTION_CALL", predicateFunction.Name);
            macros.Add(predicatef);
            macros.Add(predicateCall);
            parts.Add(predicateFunction.ShaderPart);
        }

        if (directionDunction != null)
        {
            // These locals carry the direction function's macros, ENABLE_DIRECTION_FUNCTION and
            // DIRECTION_FUNCTION_CALL.
            var predicatef = new ShaderMacro("ENABLE_DIRECTION_FUNCTION", "1");
            var predicateCall = new ShaderMacro("DIRECTION_FUNCTION_CALL", directionDunction.Name);
            macros.Add(predicatef);
            macros.Add(predicateCall);
            parts.Add(directionDunction.ShaderPart);
        }

        var originalDescriptor = hostDescriptor;
        // hostDescriptor is readonly, so every assembly starts again from the descriptor given to
        // the constructor and adds only the current functions' macros.
        var completeDescriptor = originalDescriptor.WithMacros(macros.ToArray());
        try
        {
            // assemble with macro
            var byteCode =
                shaderPartsAssembler.Assemble(uniqueIdProvider.UniqueId, completeDescriptor, parts.ToArray());
            computeShader = graphicsDevice.ResourceFactory.CreateComputeShader(byteCode);

            // The reflection is read from the compiled bytecode and tells the binding host which
            // variables and buffers the final shader actually contains.
            var reflection = ShaderReflectionBuilder.ReflectShaderBytecode(byteCode.Data);

            // and initialize bindinghosts
            List<string> validVariables = new List<string>();
            // validVariables gathers the Variables of each present function in the same order as
            // the macros. The binding host is limited to these names.
            if (displaceFunction != null)
                validVariables.AddRange(displaceFunction.Variables);
            if (operatorFunction != null)
                validVariables.AddRange(operatorFunction.Variables);
            if (pointFunction != null)
                validVariables.AddRange(pointFunction.Variables);
            if (predicateFunction != null)
                validVariables.AddRange(predicateFunction.Variables);
            if (directionDunction != null)
                validVariables.AddRange(directionDunction.Variables);

            bindingHost = new ShaderBindingHost(graphicsDevice,
                ResourceBindingStageFlags.Compute, reflection, validVariables);
        }
        catch
        {
            // Compile, shader creation, reflection and binding-host construction all fall into
            // this catch. Each failure leaves computeShader null, which turns Apply into a no-op.
            computeShader = null;
        }
    }

    /// <summary>
    ///     prepare compute shader state and function params
    /// </summary>
    /// <param name="graphicsContext"></param>
    /// <param name="enableUV"></param>
    private void PrepareCall(Direct3D11GraphicsContext graphicsContext, bool enableUV)
    {
        if (computeShader == null)
            return;

        // Each function writes its parameters through bindingHost. FlushConstantBuffers must run
        // after all of them so a single upload carries every function's values.
        if (displaceFunction != null) displaceFunction.PrepareCall(graphicsContext, bindingHost);

        if (operatorFunction != null) operatorFunction.PrepareCall(graphicsContext, bindingHost);

        if (pointFunction != null) pointFunction.PrepareCall(graphicsContext, bindingHost);

        if (predicateFunction != null) predicateFunction.PrepareCall(graphicsContext, bindingHost);

        if (directionDunction != null) directionDunction.PrepareCall(graphicsContext, bindingHost);

        bindingHost.FlushConstantBuffers(graphicsContext);

        // The compute state is always set here, whether or not UV support is active.
        graphicsContext.SetComputeState(computeShader);
    }

    public void BuildFaceWeight(GeometryModifierContext modifierContext, int index)
    {
        // no index weight channel...?
        if (modifierContext.geometryData.IndexWeightChannelCount == 0)
            return;

        PrepareCall(modifierContext.GraphicsContext, false);

        var dataStore = modifierContext.geometryData;
    }

    public void Apply(GeometryModifierContext modifierContext)
    {
        if (computeShader == null)
            return;

        // The work is deferred to the command encoder, labelled with Title. The null check above
        // happens at enqueue time. The lambda reads the functions, ReadOnlyVertex and the shader
        // when the command executes.
        graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Apply Modifier- " + Title, ctx =>
        {

            var dataStore = modifierContext.geometryData;
            // For example, SupportTexCoord true with a description lacking texcoords gives
            // enableUv false.
            var enableUv = SupportTexCoord && modifierContext.geometryData.Description.EnableTexCoord;
            PrepareCall(modifierContext.GraphicsContext, enableUv);

            modifierContext.DispatchPerFace(true, ReadOnlyVertex);

            // Runs after the dispatch so the buffers just written become the read side for the
            // next modifier.
            modifierContext.geometryData.UpdatePostDispatch(modifierContext.GraphicsContext);
        });
    }
}
