/*
 * Turns a timeline track into a 1D texture for shaders and keeps that texture current. The track
 * is chosen by Guid through a keyed-choice name parameter. Track selection, rate changes and
 * keyframe edits only set a rebuild flag, and the texture is re-exported lazily when Update runs
 * or Texture is read. Until a track yields a texture, a one-texel immutable texture holding the
 * default value is returned instead. The builder subscribes to the selected track's events, and
 * disposing it releases both textures and detaches those handlers.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Model.Timeliner;
using SeldaVik.Runtime.Timeliner;
using SharpDX;
using System;
using System.Linq;

namespace SeldaVik.Nodes.DX11.SceneGraph.Resources
{
public class ClipResourceBuilder<T> : IDisposable where T : struct
    {
        private readonly ClipExporter clipExporter;
        private INodeParameter<string> name;
        private INodeParameter<float> rate;
        private ITrack currentTrack;
        private DX11Texture1D texture = null;
        private DX11Texture1D defaultTexture;
        private bool needRebuild = true;

        public ClipResourceBuilder(RenderDevice device,ISceneGraphNodeContainer container, ClipExporter clipExporter, T defaultValue, string prefix="Clip", float initialRate=60)
        {
            this.clipExporter = clipExporter;
            // The track list is supplied as a delegate over the clip manager, not as a fixed list.
            name = container.CreateParameter<string>(prefix + "-Name", "").SetAsKeyedChoice(() => this.clipExporter.ClipManager.GetTracks());
            name.ValueChanged += TrackChanged;
            rate = container.CreateParameter<float>(prefix+"-Rate" , initialRate);
            
            rate.ValueChanged += InvalidateEvent;
            // The fallback holds exactly one element, defaultValue, in the format the exporter
            // reports for T.
            defaultTexture = DX11Texture1D.CreateImmutable<T>(device, new T[] { defaultValue }, clipExporter.GetTextureFormat<T>());
            
        }

        public float ClipTimeInSeconds
        {
            get {
                if (currentTrack != null && currentTrack.RawKeyFrames.Any())
                {
                    // The clip ends at the time of the last keyframe.
                    return currentTrack.RawKeyFrames.Last().Time;
                }
                // With no track selected, or an empty track, the clip is treated as one second long.
                return 1;
            }
        }

        public float Rate { get { return rate.Value; } }

        public void Rebuild()
        {
            this.needRebuild = true;
        }

        void TrackChanged(object sender, EventArgs e)
        {
            // Handlers leave the previous track before the switch, so edits to that track stop
            // flagging rebuilds.
            if (currentTrack != null)
            {
                currentTrack.KeyFramesChanged -= InvalidateEvent;
                currentTrack.KeyFrameAdded -= CurrentTrack_KeyFrameAdded;
                currentTrack.KeyFrameRemoved -= CurrentTrack_KeyFrameAdded;
            }
            // A name that is not a valid Guid string, including the empty default, clears the
            // track selection.
            Guid trackId;
            currentTrack = Guid.TryParse(name.Value, out trackId) ? clipExporter.ClipManager.FindTrackById(trackId) : null;
            if (currentTrack != null)
            {
                currentTrack.KeyFramesChanged += InvalidateEvent;
                currentTrack.KeyFrameAdded += CurrentTrack_KeyFrameAdded;
                // Removal reuses the handler for addition, since both only flag a rebuild.
                currentTrack.KeyFrameRemoved += CurrentTrack_KeyFrameAdded;
            }
            needRebuild = true;
        }

        private void CurrentTrack_KeyFrameAdded(object sender, Keyframe e)
        {
            needRebuild = true;
        }

        void InvalidateEvent(object sender, EventArgs e)
        {
            needRebuild = true;
        }

        public void Update()
        {
                if (texture == null || needRebuild)
                {
                    // The old texture is disposed before export. If no track is selected or export
                    // throws, texture stays null and the flag is still cleared, so no new export
                    // happens until something sets needRebuild again.
                    if (texture != null)
                    {
                        texture.Dispose();
                        texture = null;
                    }
                    if (currentTrack != null)
                    {
                        try
                        {
                            // The exporter is passed the reciprocal of the rate. For example, a
                            // rate of 60 gives 1/60, about 0.0167, and a rate of 0 gives infinity.
                            texture = clipExporter.ExportTrack(currentTrack, 1f / rate.Value);
                        }
                        catch
                        {

                        }
                    }
                    needRebuild = false;
                }
        }

        /// <summary>
        /// Reading the property can dispose and recreate the texture, so a texture returned by an
        /// earlier read may already be disposed.
        /// </summary>
        public DX11Texture1D Texture { get {
            Update();
            if (texture != null)
            {
                return texture;
            }
            else
            {
                return defaultTexture;
            }
        } }

        public void Dispose()
        {
            if (texture != null)
                texture.Dispose();
            if (currentTrack != null)
            {
                currentTrack.KeyFramesChanged -= InvalidateEvent;
                currentTrack.KeyFrameAdded -= CurrentTrack_KeyFrameAdded;
                currentTrack.KeyFrameRemoved -= CurrentTrack_KeyFrameAdded;
            }
            if (defaultTexture != null)
            {
                defaultTexture.Dispose();
            }
        }
    }
}
