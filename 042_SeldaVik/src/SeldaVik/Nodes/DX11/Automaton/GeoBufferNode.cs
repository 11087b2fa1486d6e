/*
 * Packs four per-element input lists into a dynamic GPU structured buffer of GeoData records and
 * publishes that buffer together with an element count. AssignContainer creates the sinks and
 * sources and a first 16-element buffer. Each Evaluate rebuilds the CPU-side list, grows the
 * buffer when it is too small and uploads the records. Shorter input lists wrap around to fill the
 * length of the longest one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Graph.Interface;
using SeldaVik.Core;
using SeldaVik.API;
using System.ComponentModel;
using SeldaVik.API.DX11;
using SharpDX;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Collections;

namespace SeldaVik.Nodes.DX11.Automaton
{
    [AutomatonNode(Name = "GeoBuffer", Category = "DX11", SystemName = "flt.automaton.dx11.geobuffer")]
    public class GeoBufferNode : IAutomatonNodeInstance
    {
        private readonly RenderDevice device;
        private readonly RenderContext context;


        IDataSink<IReadOnlyList<Vector2>> ip;
        IDataSink<IReadOnlyList<float>> ie;
        IDataSink<IReadOnlyList<Vector2>> tp;
        IDataSink<IReadOnlyList<float>> te;
        IDataSource<int> elementCount;

        IDataSource<DX11StructuredBuffer> buffer;


        /// <summary>
        /// A staging list kept for the node's lifetime and cleared on every evaluation instead of
        /// being recreated.
        /// </summary>
        private StructList<GeoData> geoData = new StructList<GeoData>(16);
        public GeoBufferNode(RenderDevice device, RenderContext context)
        {
            this.device = device;
            this.context = context;
        }


        public void AssignContainer(IAutomatonNodeContainer container)
        {
            this.ip = container.CreateSink<IReadOnlyList<Vector2>>("Initial Position");

            this.ie = container.CreateSink<IReadOnlyList<float>>("Initial Elevation");

            this.tp = container.CreateSink<IReadOnlyList<Vector2>>("Target Position");

            this.te = container.CreateSink<IReadOnlyList<float>>("Target Elevation");

            this.elementCount = container.CreateSource<int>("Element Count");

            this.buffer = container.CreateSource<DX11StructuredBuffer>("Buffer");
            
            // A buffer exists from the start, so downstream nodes see a valid resource even before
            // any input arrives.
            var buff = DX11StructuredBuffer.CreateDynamic<GeoData>((DxDevice)this.device, 16);
            
            this.buffer.Value = buff;

        }

        public void Evaluate()
        {
            // Any missing or empty list makes the output empty. The buffer is left untouched and
            // only the count drops to zero, so readers must honour Element Count.
            if (this.ip.Value == null ||
                this.ie.Value == null ||
                this.tp.Value == null ||
                this.te.Value == null ||
                this.ip.Value.Count == 0 ||
                this.ie.Value.Count == 0 ||
                this.tp.Value.Count == 0||
                this.te.Value.Count == 0)
            {
                this.elementCount.Value = 0;
            }
            else
            {
                
                // Each list is indexed modulo its own length. With 3 initial positions, 1 initial
                // elevation, 3 targets and 2 target elevations, maxelements is 3, and element 2
                // takes ip[2], ie[0], tp[2] and te[0].
                var maxelements = Math.Max(Math.Max(this.ip.Value.Count, this.ie.Value.Count), Math.Max(this.tp.Value.Count, this.te.Value.Count));
                this.geoData.Clear();
                for (int i = 0; i < maxelements; i++)
                {
                    this.geoData.Add(new GeoData()
                    {
                        Initial = this.ip.Value[i % this.ip.Value.Count],
                        InitialElevation = this.ie.Value[i % this.ie.Value.Count],
                        Target = this.tp.Value[i % this.tp.Value.Count],
                        TargetElevation = this.te.Value[i % this.te.Value.Count],
                    });
                }

                // The buffer only grows. For example, 40 records replace a 16-element buffer with
                // a 40-element one, while a later batch of 10 records reuses it and uploads just
                // 10.
                if (this.buffer.Value.ElementCount < this.geoData.Count)
                {
                    this.buffer.Value.Dispose();
                    var buff = DX11StructuredBuffer.CreateDynamic<GeoData>((DxDevice)this.device, this.geoData.Count);
                    this.buffer.Value = buff;
                }

                // The internal array can be longer than the list, so Count limits how many records
                // are written.
                this.buffer.Value.WriteData(this.context, this.geoData.InternalArray, this.geoData.Count);
                this.elementCount.Value = maxelements;
                
            }
            
        }


        /// <summary>
        /// Two Vector2 fields and two floats, in declaration order and 24 bytes per element, form
        /// the record layout uploaded to the structured buffer.
        /// </summary>
        struct GeoData
        {
            public Vector2 Initial;
            public float InitialElevation;
            public Vector2 Target;
            public float TargetElevation;

        }

    }
}
