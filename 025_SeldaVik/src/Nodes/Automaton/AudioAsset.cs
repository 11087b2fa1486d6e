/*
 * Graph node that loads an audio content item, opens a BASS channel for it and outputs that
 * channel. The constructor subscribes to the timeline's play status, and AssignContainer
 * initialises BASS, creates the pins and subscribes to frame start. With Attach Time on, play and
 * pause follow the timeline, and at each frame start the channel position is written to the
 * timeline's ManualTime. With Attach Time off, Evaluate starts and pauses the channel when Play
 * changes.
 */
using System;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Core.Multimedia;
using SeldaVik.Core.Multimedia.Audio;
using SeldaVik.Graph.Interface;
using SeldaVik.Library.Custom.Assets;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;

using Bass = Un4seen.Bass.Bass;

namespace SeldaVik.Nodes.Automaton
{
    [RootPatchNode(Name = "Audio", Category = "Assets", SubCategory = "", SystemName = "flt.library.assets.audio", AlwaysRun = true)]
    [ContentDropHandler("Asset Id", "Audio Asset", "E5375FB0-7EEB-43CD-862B-167DA22300E8")]
    public class AudioAsset : IRootNodeInstance
    {
        private readonly ISystemNotification systemNotification;
        private readonly ContentLoader contentLoader;

        private INodeParameter<Guid> asset;
        private INodeParameter<bool> play;
        private INodeParameter<bool> loop;
        private INodeParameter<bool> attachtl;
        private INodeParameter<float> position;

        private readonly TimelineManagerBase timeline;
        private IDataSource<AudioChannel> output;

        /// <summary>
        /// Loaded content, kept so it can be returned to the loader; the timeline handlers check it
        /// before touching the channel.
        /// </summary>
        private AudioData audioData;
        /// <summary>
        /// Last play or pause command sent to BASS, so Evaluate calls BASS only when Play changes,
        /// not every frame.
        /// </summary>
        private bool playing = false;
        /// <summary>
        /// Channel length in seconds, computed on load and used to scale the Position parameter.
        /// </summary>
        private float length;
        private INotification error;
        private IRootNodeContainer container;

        public AudioAsset(TimelineManagerBase tl, ContentLoader contentLoader, ISystemNotification systemNotification)
        {
            this.timeline = tl;
            timeline.Player.PlayStatusChanged += Player_PlayStatusChanged;
            this.systemNotification = systemNotification;
            this.contentLoader = contentLoader;

        }
        private void Player_PlayStatusChanged(object sender, EventArgs e)
        {
            if (attachtl.Value && audioData != null)
            {
                // Seeks the channel to the timeline's current time before resuming it.
                // externalControl is set while the channel plays and cleared on pause or when the
                // node is not attached.
                if (timeline.Player.IsPlaying)
                {
                    Bass.BASS_ChannelSetPosition(output.Value.Handle, timeline.Player.CurrentTime.TotalSeconds);
                    Bass.BASS_ChannelPlay(output.Value.Handle, false);
                    playing = true;
                    timeline.Player.externalControl = true;
                }
                else
                {
                    Bass.BASS_ChannelPause(output.Value.Handle);
                    playing = false;
                    timeline.Player.externalControl = false;
                }
            }
            else
            {
                timeline.Player.externalControl = false;
            }
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            SeldaVik.Core.BassInitializerMinim.Initialize();

            asset = container.CreateParameter<Guid>("Asset Id", Guid.Empty);
            asset.Metadata.SetOptionalAttribute(new ContentItemAttribute(AudioContentType.ContentTypeId_Guid));
            asset.ValueChanged += File_ValueChanged;

            play = container.CreateParameter<bool>("Play", false);
            loop = container.CreateParameter<bool>("Loop", true);
            attachtl = container.CreateParameter<bool>("Attach Time", false);

            position = container.CreateParameter<float>("Position", 0);
            position.ValueChanged += position_ValueChanged;

            output = container.CreateDataSource<AudioChannel>("Output", 0);

            container.Context.OnBeginFrame += Context_OnBeginFrame;
            this.container = container;
        }

        private void Context_OnBeginFrame(object sender, EventArgs e)
        {
            if (attachtl.Value)
            {
                if (timeline.Player.IsPlaying)
                {
                    if (audioData != null)
                    {
                        // BASS reports position in bytes; it is converted to seconds and pushed to
                        // the timeline, so the timeline follows the audio.
                        long pos = Bass.BASS_ChannelGetPosition(output.Value.Handle);
                        float sec = (float)Bass.BASS_ChannelBytes2Seconds(output.Value.Handle, pos);
                        timeline.Player.ManualTime = TimeSpan.FromSeconds(sec);
                    }
                }
            }
        }

        private void position_ValueChanged(object sender, EventArgs e)
        {
            if (output.Value != null && output.Value.Handle != 0)
            {
                // Position is a fraction of the length: 0.5 on a 120-second channel seeks to 60
                // seconds, passed to BASS as seconds.
                float sampleP = position.Value * length;
                Bass.BASS_ChannelSetPosition(output.Value.Handle, sampleP);
            }
        }

        private void File_ValueChanged(object sender, EventArgs e)
        {
            // The stream is freed and the audio data released before the new load, so a failed
            // load leaves no channel behind.
            if (output.Value != null)
            {
                Bass.BASS_StreamFree(output.Value.Handle);
                output.Value = null;
                playing = false;
            }

            if (error != null)
            {
                systemNotification.RemoveNotification(this, error);
                error = null;
            }

            if (audioData != null)
            {
                contentLoader.Release(audioData);
                audioData = null;
            }

            try
            {
                audioData = contentLoader.Load<AudioData>(asset.Value);
                output.Value = audioData.CreateChannel();
                playing = false;

                // Length is read in bytes and converted to seconds for position_ValueChanged.
                long pos = Bass.BASS_ChannelGetLength(output.Value.Handle);
                length = (float)Bass.BASS_ChannelBytes2Seconds(output.Value.Handle, pos);

                if (play.Value)
                {
                    // The true argument makes the new channel start from its beginning.
                    Bass.BASS_ChannelPlay(output.Value.Handle, true);
                    playing = true;
                }
            }
            catch (Exception ex)
            {
                error = new Notification(NotificationSeverity.Error, ex.Message);
                systemNotification.AddNotification(this, error);
            }
        }
        public void Dispose()
        {
            // Both event subscriptions are undone; the container check covers disposal before
            // AssignContainer ran.
            timeline.Player.PlayStatusChanged -= Player_PlayStatusChanged;
            if (container != null)
                container.Context.OnBeginFrame -= Context_OnBeginFrame;
            if (output.Value != null)
                Bass.BASS_StreamFree(output.Value.Handle);
            if (audioData != null)
                contentLoader.Release(audioData);
        }

        public void Evaluate()
        {
            // With Attach Time on, playback is left to the timeline status handler.
            if (!attachtl.Value)
            {
                if (play.Value && !playing && output.Value != null)
                {
                    // The false argument resumes from the current position instead of restarting.
                    Bass.BASS_ChannelPlay(output.Value.Handle, false);
                    playing = true;
                }
                if (!play.Value && playing)
                {
                    Bass.BASS_ChannelPause(output.Value.Handle);
                    playing = false;
                }
            }
        }
    }
}
