/*
 * Times each frame's work on the render context with a DX11 timestamp query and publishes the
 * elapsed value as a float "Time" source. The query starts when the frame begins, stops when
 * evaluation ends, and is read when the frame ends. The container supplies both the output source
 * and the three frame events, so it must be assigned before any timing happens.
 */
using System;
using System.ComponentModel;

using SeldaVik.Graph.Interface;
using SeldaVik.Core;
using FeralTic.DX11.Queries;



namespace SeldaVik.Nodes.Automaton.String
{
    [AutomatonNode(Name = "TimeStamp", Category = "System", SystemName = "flt.automaton.dx11.timestamp")]
    public class TimestampNode : IAutomatonNodeInstance
    {
        FeralTic.DX11.RenderDevice device;
        FeralTic.DX11.RenderContext context;

        IAutomatonNodeContainer container;

        IDataSource<float> evalTime;

        FeralTic.DX11.Queries.TimeStampQuery query;

        public TimestampNode(FeralTic.DX11.RenderDevice device, FeralTic.DX11.RenderContext context)
        {
            this.device = device;
            this.context = context;
            query = new TimeStampQuery(this.device);
        }

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            this.container = container;
            // The source starts at 0 and keeps that value until the first end-of-frame read.
            this.evalTime = container.CreateSource<float>("Time", 0);
            this.container.Context.OnBeginFrame += Context_OnBeginFrame;
            this.container.Context.OnEndEvaluate += Context_OnEndEvaluate;
            this.container.Context.OnEndFrame += Context_OnEndFrame;
        }

        private void Context_OnEndEvaluate(object sender, EventArgs e)
        {
            // Stopping here rather than at frame end limits the measured span to work issued
            // before evaluation finished.
            query.Stop(context);
        }

        private void Context_OnBeginFrame(object sender, EventArgs e)
        {
            query.Start(context);
        }

        private void Context_OnEndFrame(object sender, EventArgs e)
        {
            // Reading relies on Start and Stop having run earlier in the same frame.
            query.GetData(context);
            evalTime.Value = query.Elapsed;
        }

        public void Evaluate()
        {

        }

        public void Dispose()
        {
            this.container.Context.OnBeginFrame -= Context_OnBeginFrame;
            this.container.Context.OnEndEvaluate -= Context_OnEndEvaluate;
            this.container.Context.OnEndFrame -= Context_OnEndFrame;
            query.Dispose();
        }
    }
}
