/*
 * Turns a connected particle system into spline geometry, at most once per frame. Each frame start
 * clears the updated flag. The first Update after that updates the particle system, disposes the
 * previous generator and builds a new ParticleSplineGenerator from the current strand count,
 * strand resolution and vertices-per-spline values. Sink connect and disconnect events keep the
 * particle system reference current.
 */
using System;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Rendering.Splines;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

using System.ComponentModel.Composition;
using SeldaVik.Core.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using EvveTo.Particles;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "SplineStrand", Category = "Particles", SubCategory = "", SystemName = "flt.dx11.sg.spl.strandspline")]
    public class SplineStrandNode : ISceneGraphNodeInstance, ISplineGeometryObject
    {
        ParticleSplineGenerator
            splines;
        IParticleSystemObject
            particles;

        /// <summary>
        /// Cleared by the frame-start handler and set by Update, so the splines are rebuilt at most
        /// once per frame however often Update is called.
        /// </summary>
        bool updated;
        INodeParameter<int>
            strandcount, strandres, vps;

        #region Node Implementation
        ISceneGraphNodeContainer Container { get; set; }
        RenderContext RenderContext { get; set; }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            Container = container;
            Container.Context.OnBeginFrame += new EventHandler(Context_OnBeginFrame);
            RenderContext = container.RenderContext;

            Container.BindInterface<ISplineGeometryObject>(this);
            Container.AddHandler<IParticleSystemObject>(false);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            // Defaults are 8 strands, 16 resolution and 4 vertices per spline; changes take effect
            // on the next frame's rebuild.
            strandcount = Container.CreateParameter<int>("Strand Count", 8);
            strandres = Container.CreateParameter<int>("Strand Resolution", 16);
            vps = Container.CreateParameter<int>("Vertex Per Spline", 4);
        }

        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            updated = false;
        }

        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            // With no particle system connected nothing is rebuilt, yet updated still becomes
            // true. A system connected mid-frame is therefore picked up on the next frame.
            if (!updated && particles != null){
                // The particle system is updated before its particles are handed to the new
                // generator.
                particles.Update(parent, settings);
                // The old generator is released before it is replaced, so only one is alive at a
                // time.
                IDisposable previous = splines as IDisposable;
                if (previous != null) { previous.Dispose(); }
                splines = new ParticleSplineGenerator(Container.RenderDevice, particles.Particles,strandcount.Value,strandres.Value,vps.Value);
            }

            updated = true;
        }
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IParticleSystemObject){
                particles = (IParticleSystemObject)instance;
            }
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleSystemObject){
                // Any disconnected particle system clears the reference. The last generator stays
                // reachable through Splines.
                particles = null;
            }
        }
        #endregion

        #region ISplineGeometryObject Members
        /// <summary>
        /// Null until the first Update that finds a connected particle system.
        /// </summary>
        public ISplineGenerator
            Splines{ get{ return splines; } }
        #endregion

        public void Dispose()
        {

        }
    }
}
