/*
 * Wraps a compute shader as a geometry modifier delegate that a graph node outputs, so GPU vertex
 * buffers can be changed by chained modifiers. The constructor creates the shader and reflects it
 * to find which vertex buffers it reads and which it writes. Those become two attribute masks that
 * gate and configure each dispatch. Apply checks the enabled pin and the geometry description,
 * binds reflected inputs, dispatches once per vertex, detaches the inputs, and then passes the
 * same context to the parent modifiers.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.Effects.Modifiers;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Graph;
using SharpDX.D3DCompiler;
using System;
using System.Linq;

namespace SeldaVik.Graphics.Direct3D11.LayerShaders
{
    public class VertexModifierRenderer : IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        readonly IRootNodeContainer container;

        ComputeShaderResource computeShader;

        IDataSink<bool> enabled;
        IDataSink<Spread<GeometryModifierDelegate>> parentModifiers;
        IDataSource<GeometryModifierDelegate> output;

        ShaderInputReflector inputReflector;

        /// <summary>
        /// Passed to every per-vertex dispatch, as chosen by the constructor's lastPassOnly
        /// argument.
        /// </summary>
        bool lastPass;

        /// <summary>
        /// Read-only buffers come from the plain names, and read-write buffers from the names with
        /// the "RW" prefix.
        /// </summary>
        GeometryVertexAttributes readAttributes;
        GeometryVertexAttributes readWriteAttributes;

        public bool Enabled => enabled.Value;
        
        public string Name => "Modifier";

        public VertexModifierRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] shaderByteCode, bool lastPassOnly)
        {
            this.container = container;
            this.graphicsDevice = graphicsDevice;
            this.container = container;

            this.lastPass = lastPassOnly;
            this.enabled = container.CreateDataSink(new PropertyMetadata("Enabled", 0), true);
            // Defaults to a single null entry, so a node with nothing connected still has a
            // one-slice spread.
            this.parentModifiers = container.CreateDataSink<Spread<GeometryModifierDelegate>>(new PropertyMetadata("Parent Modifiers", 0), Spread<GeometryModifierDelegate>.SingleItem(null));

            this.output = container.CreateDataSource<GeometryModifierDelegate>(new PropertyMetadata("Output", 0));

            // The output is a delegate bound to this instance's Apply, so downstream geometry
            // calls it with their own modifier context.
            this.output.Value = Apply;

            this.computeShader = this.graphicsDevice.ResourceFactory.CreateComputeShader(new ShaderByteCode(ShaderByteCodeType.ComputeShader, shaderByteCode));

            // Reflect reference types
            var reflection = ShaderReflectionBuilder.ReflectShader(new ShaderReflection(shaderByteCode));
            // Each known buffer name adds one flag. For example, a shader declaring
            // VertexPositionBuffer and RWVertexNormalBuffer gets read = Position and readWrite =
            // Normal. Names not listed here add no flag.
            if (reflection.ShaderResources.Where((sr) => sr.Name == "VertexPositionBuffer").Any())
            {
                this.readAttributes |= GeometryVertexAttributes.Position;
            }
            if (reflection.ShaderResources.Where((sr) => sr.Name == "RWVertexPositionBuffer").Any())
            {
                this.readWriteAttributes |= GeometryVertexAttributes.Position;
            }
            if (reflection.ShaderResources.Where((sr) => sr.Name == "VertexNormalBuffer").Any())
            {
                this.readAttributes |= GeometryVertexAttributes.Normal;
            }
            if (reflection.ShaderResources.Where((sr) => sr.Name == "RWVertexNormalBuffer").Any())
            {
                this.readWriteAttributes |= GeometryVertexAttributes.Normal;
            }
            if (reflection.ShaderResources.Where((sr) => sr.Name == "VertexTexCoordBuffer").Any())
            {
                this.readAttributes |= GeometryVertexAttributes.Texcoord;
            }
            if (reflection.ShaderResources.Where((sr) => sr.Name == "RWVertexTexCoordBuffer").Any())
            {
                this.readWriteAttributes |= GeometryVertexAttributes.Texcoord;
            }

            this.inputReflector = new ShaderInputReflector(this.graphicsDevice, container, new VertexModifierReflectionPredicate(), reflection, ResourceBindingStageFlags.Compute);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref inputReflector);
            Utilities.SafeDispose(ref computeShader);
        }
        
        public void Apply(GeometryModifierContext modifierContext)
        {
            // Early returns here and below also skip the parent modifiers, so a disabled or
            // unsuited modifier stops the rest of its chain.
            if (!Enabled) return;

            var graphicsContext = modifierContext.GraphicsContext;

            // Skips geometry whose description cannot supply the attributes the shader reads or
            // writes.
            if (!modifierContext.geometryData.Description.IsValid(readAttributes, readWriteAttributes)) return;

            inputReflector.Apply(graphicsContext);

            modifierContext.GraphicsContext.SetComputeState(computeShader);
            modifierContext.DispatchPerVertex(readAttributes, readWriteAttributes, null, lastPass);

            inputReflector.Detach(graphicsContext);

            // Parents run after this shader's dispatch, so they see the vertices this modifier has
            // already changed.
            parentModifiers.Value.ApplyAll(modifierContext);
        }
    }
}
