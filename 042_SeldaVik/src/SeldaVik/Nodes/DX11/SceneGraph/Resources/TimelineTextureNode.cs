/*
 * Converts a timeline track, chosen by a "group|track" name, into a 1D texture and exposes it as a
 * shader resource. Two flags split the work inside Update. invalidate means the track has to be
 * found again, after a name change or a Rebuild bang. invTrack means the texture has to be
 * exported again, after a keyframe change or a rate change. Finding the track again always sets
 * invTrack, so a new track is exported in the same Update call.
 */
using System;

using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;

using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.Core.Model.Timeliner;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Nodes.DX11.SceneGraph.Resources
{
    /// <summary>
    /// Converts the track to a texture
    /// </summary>
    [SceneGraphNode(Name = "Track", SystemName = "flt.dx11.sg.res.tracktexture", Category = "Resources")]
    public class TimelineTextureNode : ISceneGraphNodeInstance, IResourceObject
    {
        readonly TimelineManager tm;

        readonly TrackToTextureExporter exporter;

        INodeParameter<string> name;
        INodeParameter<float> rate;
        INodeParameter<bool> rebuild;

        /// <summary>
        /// Both start true, so the first Update resolves the track and exports it.
        /// </summary>
        bool invalidate = true;
        bool invTrack = true;

        //Application States

        ITrack currentTrack;
        DX11Texture1D texture=null;


        public TimelineTextureNode(
            TimelineManager tm,
            TrackToTextureExporter exporter)
        {
            this.tm = tm;
            this.exporter = exporter;
        }

        #region ISceneGraphNodeInstance Members

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            //Bind my texture parameter interface..
            container.BindInterface<IResourceObject>(this);

            this.name = container.CreateParameter<string>("Name", "");
            name.ValueChanged += new EventHandler(name_ValueChanged);

            this.rate = container.CreateParameter<float>("Rate", 60);
            // Changing the rate only re-exports the current track; it does not look the track up
            // again.
            rate.ValueChanged += new EventHandler(currentTrack_KeyFramesChanged);

            this.rebuild = container.CreateParameter<bool>("Rebuild", false).
                SetBoolBehaviour(SeldaVik.Runtime.BoolBehaviour.Bang);
            // Rebuild shares the name handler, so a bang forces a fresh track lookup followed by
            // an export.
            rebuild.ValueChanged += new EventHandler(name_ValueChanged);


            
        }

        void name_ValueChanged(object sender, EventArgs e)
        {
            this.invalidate = true;
        }

        /// <summary>
        /// Unsubscribes from the track so later keyframe edits stop setting invTrack, then releases
        /// the texture.
        /// </summary>
        public void Dispose()
        {
            if (currentTrack != null)
                currentTrack.KeyFramesChanged -= new EventHandler(currentTrack_KeyFramesChanged);
            currentTrack = null;

            if (this.texture != null)
            {
                this.texture.Dispose();
                this.texture = null;
            }
        }

        #endregion

        #region IResourceObject Members

        public IDxShaderResource Resource
        {
            get { return this.texture; }
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {

            if (this.invalidate)
            {
                // Removing a newly created EventHandler works because delegates compare equal when
                // they target the same object and method.
                if(currentTrack!=null)
                    currentTrack.KeyFramesChanged -= new EventHandler(currentTrack_KeyFramesChanged);

                //Find the track name..
                var par = this.name.Value.Split("|".ToCharArray());

                // Example: "Layer|Pos" splits into two parts and looks up track "Pos" under
                // "Layer". An empty name or "a|b|c" gives 1 or 3 parts, and the track becomes
                // null.
                if (par.Length != 2)
                    currentTrack = null;

                else
                {
                    this.currentTrack = this.tm.FindTrack(par[0], par[1]);
                }

                if (currentTrack != null)
                    currentTrack.KeyFramesChanged += new EventHandler(currentTrack_KeyFramesChanged);

                this.invTrack = true;
                this.invalidate = false; //No longer invalidate
            }

            // When no track was found, this block is skipped and the previously exported texture
            // stays in place.
            if (invTrack && this.currentTrack!=null)
            {
                //Export the track..
                if (this.texture != null)
                {
                    this.texture.Dispose();
                    this.texture = null;
                }

                if (this.exporter.CanExport(currentTrack))
                {
                    // Rate is turned into a time step; the default 60 gives 1/60 ≈ 0.0167. When
                    // CanExport refuses the track, texture stays null and Resource returns null.
                    this.texture = this.exporter.ExportTrack(currentTrack, 1.0f / this.rate.Value);
                }

                this.invTrack = false;
            }
        }

        void currentTrack_KeyFramesChanged(object sender, EventArgs e)
        {
            invTrack = true;
        }
        #endregion
    }
}
