/*
 * Shader-function wrappers that tie a named shader part to the container and bindings it gets once
 * a shader is assembled. Each wrapper is built with a name and a part and receives its
 * ShaderFunctionContainer through AttachContainer. After that, it serves its variable list and
 * applies its bindings from that container in PrepareCall. DisplaceFunction also reserves a
 * weight-buffer resource name and, when the reflected shader declares it, creates an index sink
 * for it. The quad and triangle predicate types wrap a PredicateFunction and forward every member
 * to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.Functional;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry;
/// <summary>
/// Name and part are fixed at construction, but the container field stays null until
/// AttachContainer runs, so Variables and PrepareCall need that call first.
/// </summary>
public sealed class DirectionFunction : IShaderFunction
{
    private readonly string name;
    private readonly IShaderPart shaderPart;
    private ShaderFunctionContainer shaderFunctionContainer;

    public DirectionFunction(string name, IShaderPart shaderPart)
    {
        this.name = name;
        this.shaderPart = shaderPart;
    }

    public string Name => name;
    public IShaderPart ShaderPart => shaderPart;

    public IReadOnlyList<string> Variables => shaderFunctionContainer.Variables;
    /// <summary>
    /// No reserved names; the shared empty array is returned each time.
    /// </summary>
    public IReadOnlyList<string> ReservedVariableNames => Array.Empty<string>();

    /// <summary>
    /// The reflection data is not read here. Only the container is stored, and a later call
    /// replaces it.
    /// </summary>
    public void AttachContainer(ShaderFunctionContainer container, ShaderFunctionReflection reflectionData)
    {
        shaderFunctionContainer = container;
    }

    public void PrepareCall(Direct3D11GraphicsContext graphicsContext, ShaderBindingHost bindingHost)
    {
        shaderFunctionContainer.ApplyBindings(graphicsContext, bindingHost);
    }
}
public sealed class DisplaceFunction : IShaderFunction
{
    private readonly string name;
    private readonly IShaderPart shaderPart;
    private ShaderFunctionContainer shaderFunctionContainer;
    /// <summary>
    /// Null until AttachContainer finds the reserved weight buffer in the reflected shader;
    /// VertexDisplaceHost passes its value on to DispatchPerVertex.
    /// </summary>
    public IDataSink<int> weightBufferIndex;

    public DisplaceFunction(string name, IShaderPart shaderPart)
    {
        this.name = name;
        this.shaderPart = shaderPart;
    }

    public string Name => name;
    public IShaderPart ShaderPart => shaderPart;

    public IReadOnlyList<string> Variables => shaderFunctionContainer.Variables;
    /// <summary>
    /// A new one-element array on each read, holding the same name that AttachContainer looks for
    /// among the shader resources.
    /// </summary>
    public IReadOnlyList<string> ReservedVariableNames => new [] {"WeightBuffer_Reserved" };

    public void AttachContainer(ShaderFunctionContainer container, ShaderFunctionReflection reflectionData)
    {
        shaderFunctionContainer = container;

        // Searches the reflected shader resources for the reserved name, and a shader that does
        // not declare it gets no sink. The root container must implement IDataPinFactory or the
        // cast throws. The sink is labelled Weight Buffer Index and defaults to 0.
        var weightNameString = reflectionData.ShaderResources.Where(sr => sr.Name == "WeightBuffer_Reserved")
            .FirstOrDefault();
        if (weightNameString != null)
        {
            weightBufferIndex =
                ((IDataPinFactory)container.RootContainer).CreateDataSink<int>(new PropertyMetadata("Weight Buffer Index", 0));
        }
    }

    public void PrepareCall(Direct3D11GraphicsContext graphicsContext, ShaderBindingHost bindingHost)
    {
        shaderFunctionContainer.ApplyBindings(graphicsContext, bindingHost);
    }
}
/// <summary>
/// Same pattern as DirectionFunction: it stores the container, applies that container's bindings
/// and reserves no names.
/// </summary>
public sealed class OperatorFunction : IShaderFunction
{
    private readonly string name;
    private readonly IShaderPart shaderPart;
    private ShaderFunctionContainer shaderFunctionContainer;

    public OperatorFunction(string name, IShaderPart shaderPart)
    {
        this.name = name;
        this.shaderPart = shaderPart;
    }

    public string Name => name;
    public IShaderPart ShaderPart => shaderPart;

    public IReadOnlyList<string> Variables => shaderFunctionContainer.Variables;
    public IReadOnlyList<string> ReservedVariableNames => Array.Empty<string>();

    public void AttachContainer(ShaderFunctionContainer container, ShaderFunctionReflection reflectionData)
    {
        shaderFunctionContainer = container;
    }

    public void PrepareCall(Direct3D11GraphicsContext graphicsContext, ShaderBindingHost bindingHost)
    {
        shaderFunctionContainer.ApplyBindings(graphicsContext, bindingHost);
    }
}
/// <summary>
/// Same pattern as DirectionFunction: it stores the container, applies that container's bindings
/// and reserves no names.
/// </summary>
public sealed class PointSelectorFunction : IShaderFunction
{
    private readonly string name;
    private readonly IShaderPart shaderPart;
    private ShaderFunctionContainer shaderFunctionContainer;

    public PointSelectorFunction(string name, IShaderPart shaderPart)
    {
        this.name = name;
        this.shaderPart = shaderPart;
    }

    public string Name => name;
    public IShaderPart ShaderPart => shaderPart;

    public IReadOnlyList<string> Variables => shaderFunctionContainer.Variables;
    public IReadOnlyList<string> ReservedVariableNames => Array.Empty<string>();

    public void AttachContainer(ShaderFunctionContainer container, ShaderFunctionReflection reflectionData)
    {
        shaderFunctionContainer = container;
    }

    public void PrepareCall(Direct3D11GraphicsContext graphicsContext, ShaderBindingHost bindingHost)
    {
        shaderFunctionContainer.ApplyBindings(graphicsContext, bindingHost);
    }
}
/// <summary>
/// Same pattern as DirectionFunction, and also the inner object that both predicate wrappers below
/// delegate to.
/// </summary>
public sealed class PredicateFunction : IShaderFunction
{
    private readonly string name;
    private readonly IShaderPart shaderPart;
    private ShaderFunctionContainer shaderFunctionContainer;

    public PredicateFunction(string name, IShaderPart shaderPart)
    {
        this.name = name;
        this.shaderPart = shaderPart;
    }

    public string Name => name;
    public IShaderPart ShaderPart => shaderPart;

    public IReadOnlyList<string> Variables => shaderFunctionContainer.Variables;
    public IReadOnlyList<string> ReservedVariableNames => Array.Empty<string>();

    public void AttachContainer(ShaderFunctionContainer container, ShaderFunctionReflection reflectionData)
    {
        shaderFunctionContainer = container;
    }

    public void PrepareCall(Direct3D11GraphicsContext graphicsContext, ShaderBindingHost bindingHost)
    {
        shaderFunctionContainer.ApplyBindings(graphicsContext, bindingHost);
    }
}
/// <summary>
/// Forwards every member to a PredicateFunction it creates from the same name and part, so it
/// behaves the same and only its type differs.
/// </summary>
public sealed class QuadPredicateFunction : IShaderFunction
{
    private readonly PredicateFunction predicateFunction;
    
    public PredicateFunction PredicateFunction => predicateFunction;
    public string Name => predicateFunction.Name;
    public IShaderPart ShaderPart => predicateFunction.ShaderPart;
    public IReadOnlyList<string> ReservedVariableNames => predicateFunction.ReservedVariableNames;
    public IReadOnlyList<string> Variables => predicateFunction.Variables;

    public QuadPredicateFunction(string name, IShaderPart shaderPart)
    {
        predicateFunction = new PredicateFunction(name,shaderPart);
    }

    public void AttachContainer(ShaderFunctionContainer container, ShaderFunctionReflection reflectionData)
    {
        predicateFunction.AttachContainer(container,reflectionData);
    }

    public void PrepareCall(Direct3D11GraphicsContext graphicsContext, ShaderBindingHost bindingHost)
    {
        predicateFunction.PrepareCall(graphicsContext,bindingHost);
    }
}
public static class QuadPredicateFunctionExtensions
{
    /// <summary>
    /// Returns null for a null receiver instead of throwing, which works because an extension
    /// method can be called through a null reference.
    /// </summary>
    public static PredicateFunction GetPredicate(this QuadPredicateFunction predicate)
    {
        if(predicate == null) return null;
        return predicate.PredicateFunction;
    }
}
/// <summary>
/// Same forwarding wrapper as QuadPredicateFunction, under a separate type.
/// </summary>
public sealed class TrianglePredicateFunction : IShaderFunction
{
    private readonly PredicateFunction predicateFunction;
    
    public PredicateFunction PredicateFunction => predicateFunction;
    public string Name => predicateFunction.Name;
    public IShaderPart ShaderPart => predicateFunction.ShaderPart;
    public IReadOnlyList<string> ReservedVariableNames => predicateFunction.ReservedVariableNames;
    public IReadOnlyList<string> Variables => predicateFunction.Variables;

    public TrianglePredicateFunction(string name, IShaderPart shaderPart)
    {
        predicateFunction = new PredicateFunction(name,shaderPart);
    }

    public void AttachContainer(ShaderFunctionContainer container, ShaderFunctionReflection reflectionData)
    {
        predicateFunction.AttachContainer(container,reflectionData);
    }

    public void PrepareCall(Direct3D11GraphicsContext graphicsContext, ShaderBindingHost bindingHost)
    {
        predicateFunction.PrepareCall(graphicsContext,bindingHost);
    }
}
