/*
 * Provides two resource nodes for the scene graph. PositionBufferNodePin exposes a structured
 * buffer supplied through its Buffer parameter as an instanced position buffer and does no work on
 * update. ClipTextureNode turns a timeliner track, picked by name from the clip manager, into a 1D
 * texture. A change to Name or a Rebuild bang marks the track for a new lookup, key frame changes
 * on the current track mark it for export, and Update carries out both lazily in that order.
 * Dispose releases the texture and unhooks the track event.
 */
using System;

using System.Windows.Forms;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using FeralTic.DX11.Resources;
using FeralTic;

using SeldaVik.Patches.DX11;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Core.Model.Timeliner;


namespace SeldaVik.Nodes.DX11.SceneGraph.Resources
{
    [SceneGraphNode( Name="PositionBuffer", Category ="Resources", SubCategory = "", SystemName="flt.dx11.sg.res.DyanmiPositionbuffer")]
    public class PositionBufferNodePin : ISceneGraphNodeInstance , IInstancedPositionBuffer
    {
        private INodeParameter<DX11StructuredBuffer > buffer;
        private ISceneGraphNodeContainer container;
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            container.BindInterface<IInstancedPositionBuffer>(this);
            // The buffer starts as null, and PositionBuffer returns null until one is connected.
            buffer = container.CreateParameter<DX11StructuredBuffer>("Buffer",null);
           
               
        }


        #region IDisposable Members

        public void Dispose()
        {

        }

        #endregion
        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
        }

        #region IInstancedPositionBuffer Members

        public DX11StructuredBuffer PositionBuffer
        {
            get {
                if (this.buffer.Value == null) return null;
                return this.buffer.Value;
            }
        }

        #endregion
    }

    [SceneGraphNode(Name = "Clip", Category = "Resources", SystemName = "flt.dx11.sg.res.cliptexture")]
    public class ClipTextureNode : ISceneGraphNodeInstance , IResourceObject
    {
        private readonly ClipManagerBase tm;
        private readonly TrackToTextureExporter exporter;
        private INodeParameter<string> name;
        private INodeParameter<float> rate;
        private INodeParameter<bool> rebuild;
        private ITrack currentTrack;
       
        /// <summary>
        /// The clip manager and the exporter are passed in from outside and are used for track
        /// lookup and texture export.
        /// </summary>
        public ClipTextureNode(ClipManagerBase tm, TrackToTextureExporter exporter)
        {
            this.tm = tm;
            this.exporter = exporter;
        }
        public void AssignContainer(ISceneGraphNodeContainer container)
        {


            container.BindInterface<IResourceObject>(this);


            this.name = container.CreateParameter<string>("Name", "")
                .SetAsKeyedChoice(() => this.tm.GetTracks());
            this.name.ValueChanged += new EventHandler(name_ValueChanged);
            
            rate = container.CreateParameter<float>("Rate", 60);
            // Rebuild is a bang that shares the Name handler, so it forces a fresh lookup and
            // export even when the name is unchanged.
            this.rebuild = container.CreateParameter("Rebuild", false)
                .SetBoolBehaviour(SeldaVik.Runtime.BoolBehaviour.Bang);
            this.rebuild.ValueChanged += new EventHandler(name_ValueChanged);
        }
        /// <summary>
        /// Starts true so that the first Update looks up the track.
        /// </summary>
        bool invalidate = true;
        void name_ValueChanged(object sender, EventArgs e)
        {
            invalidate = true; ;
        }
        #region IDisposable Members
        DX11Texture1D texture = null;

        
       
        public void Dispose()
        {
            if (texture != null)
            {
                this.texture.Dispose();
            }
            if (currentTrack != null)
            {
                currentTrack.KeyFramesChanged -= currentTrack_KeyFramesChanged;
            }
        }

        #endregion

        #region IResourceObject Members

        public IDxShaderResource Resource
        {
            get 
            {
                return this.texture;
            }
        }
        /// <summary>
        /// Set when the track or its key frames change, and cleared once an export has been
        /// attempted.
        /// </summary>
        bool invTrack = true;

        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            
            
            if (this.invalidate)
            {
                // The handler moves from the old track to the new one, so only the current track
                // can mark the texture stale.
                if (this.currentTrack != null)
                {
                    currentTrack.KeyFramesChanged -= currentTrack_KeyFramesChanged;
                }
                // FindTrack may return null; then no handler is hooked and the export step is
                // skipped.
                this.currentTrack = this.tm.FindTrack(name.Value);
                if (this.currentTrack != null)
                {
                    this.currentTrack.KeyFramesChanged += currentTrack_KeyFramesChanged;
                }
                this.invTrack = true;
                this.invalidate = false;
            }
            // With no track found, invTrack stays true and the previous texture remains until a
            // matching track appears.
            if (this.invTrack && this.currentTrack != null)
            {
                if (texture != null)
                {
                    this.texture.Dispose();
                    texture = null;
                }
                // The old texture is disposed first, so if the exporter rejects the track,
                // Resource returns null.
                if (exporter.CanExport(this.currentTrack))
                {
                    // The step is the reciprocal of Rate: 60 gives 1/60 ≈ 0.0167, and a Rate of 0
                    // gives positive infinity, since float division does not throw.
                    this.texture = exporter.ExportTrack(this.currentTrack,1f/rate.Value);
                    
                }
                this.invTrack = false;

            }
        }

        /// <summary>
        /// Only flags the texture as stale; the export happens on the next Update.
        /// </summary>
        void currentTrack_KeyFramesChanged(object sender, EventArgs e)
        {
            this.invTrack = true;
        }

        #endregion
    }
}
