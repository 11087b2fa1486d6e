/*
 * Exposes Direct3D 11 pipeline statistics for each frame as ten integer outputs of an automaton
 * node. AssignContainer creates the outputs and hooks three context events. Begin-frame starts the
 * shared PipelineQuery, end-evaluate stops it, and end-frame reads its data and copies each
 * counter to an output. The published counts therefore cover the GPU work issued between the
 * begin-frame and end-evaluate events of one frame. Evaluate does nothing.
 */
using System;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Graph.Interface;
using SeldaVik.Core;
using SeldaVik.API;
using System.ComponentModel;
using SeldaVik.API.DX11;

using FeralTic.DX11;
using SharpDX.Direct3D11;


namespace SeldaVik.Nodes.Automaton.String
{
    [AutomatonNode(Name = "Pipeline", Category = "System", SystemName = "flt.automaton.dx11.pileline")]
    public class PipelineNode : IAutomatonNodeInstance
    {
        private RenderDevice device;
        private RenderContext context;

        private IAutomatonNodeContainer container;

        /// <summary>
        /// Output sources are written only in Context_OnEndFrame, so each holds the last frame's
        /// counter until the next read.
        /// </summary>
        IDataSource<int> iaprimitive, iavertices,vsinvoc,hsinvoc,dsinvoc,gsinvoc,psinvoc,csinvoc,rastprimitive,rendprimitive;
        PipelineQuery query;
        public PipelineNode(RenderDevice device, RenderContext context)
        {
            this.device = device;
            this.context = context;
            // The query is built from the concrete DxDevice, so the injected RenderDevice must be
            // of that type or the cast throws.
            this.query = new PipelineQuery((DxDevice)this.device);
        }


        public void AssignContainer(IAutomatonNodeContainer container)
        {
            this.container = container;

            this.iaprimitive = container.CreateSource<int>("IA Primitive Count");
            this.iavertices = container.CreateSource<int>("IA Vertices Count");
            this.vsinvoc = container.CreateSource<int>("VS Invocation Count");
            this.hsinvoc = container.CreateSource<int>("HS Invocation Count");
            this.dsinvoc = container.CreateSource<int>("DS Invocation Count");
            this.gsinvoc = container.CreateSource<int>("GS Invocation Count");
            this.psinvoc = container.CreateSource<int>("PS Invocation Count");
            this.csinvoc = container.CreateSource<int>("CS Invocation Count");
            this.rastprimitive = container.CreateSource<int>("Rasterized Primitives");
            this.rendprimitive = container.CreateSource<int>("Renderer Primitives");

            this.container.Context.OnBeginFrame += Context_OnBeginFrame;
            this.container.Context.OnEndEvaluate += Context_OnEndEvaluate;
            this.container.Context.OnEndFrame += Context_OnEndFrame;
        }

        private void Context_OnEndEvaluate(object sender, EventArgs e)
        {
            this.query.Stop(this.context);
        }

        private void Context_OnBeginFrame(object sender, EventArgs e)
        {
            this.query.Start(this.context);
        }
        private void Context_OnEndFrame(object sender, EventArgs e)
        {
            this.query.GetData(this.context);
            var stats = this.query.Statistics;
            this.iaprimitive.Value = (int)stats.IAPrimitiveCount;
            this.iavertices.Value = (int)stats.IAVerticeCount;
            this.vsinvoc.Value = (int)stats.VSInvocationCount;
            this.hsinvoc.Value = (int)stats.HSInvocationCount;
            this.dsinvoc.Value = (int)stats.DSInvocationCount;
            this.gsinvoc.Value = (int)stats.GSInvocationCount;
            this.psinvoc.Value = (int)stats.PSInvocationCount;
            this.csinvoc.Value = (int)stats.CSInvocationCount;
            // The clipper invocation and clipper primitive counters are the Direct3D counts of
            // primitives sent to the rasterizer and of primitives actually rendered, which is why
            // they feed these two outputs.
            this.rastprimitive.Value = (int)stats.CInvocationCount;
            this.rendprimitive.Value = (int)stats.CPrimitiveCount;
        }

        public void Evaluate()
        {
            
        }

        /// <summary>
        /// Dispose reads the container, so it relies on AssignContainer having run. The handlers
        /// are removed before the query is disposed, so no later frame event reaches a released
        /// query.
        /// </summary>
        public void Dispose()
        {
            this.container.Context.OnBeginFrame -= Context_OnBeginFrame;
            this.container.Context.OnEndEvaluate -= Context_OnEndEvaluate;
            this.container.Context.OnEndFrame -= Context_OnEndFrame;
            this.query.Dispose();
        }
    }
}
