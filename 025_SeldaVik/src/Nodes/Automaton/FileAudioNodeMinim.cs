using System;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Core.States;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using Un4seen.Bass;

namespace SeldaVik.Nodes.Automaton
{
    /// <summary>
    /// Plays an audio file in step with the timeline (seeked to the timeline's time whenever the
    /// timeline starts playing, paused when it stops) and outputs the spectrum at the current
    /// position each frame, for the FFT nodes. The file is one of the project's files, read through
    /// the program's file system. AlwaysRun keeps it playing even when nothing reads the output.
    /// </summary>
    [RootPatchNode(Name = "AudioFile", Category = "FFT", SystemName = "flt.automaton.bassminim.audiofile", AlwaysRun = true)]
    public class FileAudioNodeMinim : IRootNodeInstance
    {
        private readonly TimelineManagerBase timeline;
        private readonly IFileSystem fileSystem;

        private INodeParameter<string> file;
        private IDataSource<FFTState> fftout;

        private int handle;
        private bool playing;
        private readonly FFTState fft = new FFTState() { Data = new float[512] };

        public FileAudioNodeMinim(TimelineManagerBase timeline, IFileSystem fileSystem)
        {
            this.timeline = timeline;
            this.fileSystem = fileSystem;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            BassInitializerMinim.Initialize();

            file = container.CreateParameter<string>("File", "").SetStringType(Runtime.StringType.File);
            file.ValueChanged += File_ValueChanged;

            fftout = container.CreateDataSource<FFTState>("fft");
        }

        /// <summary>
        /// A file that can't be read as audio leaves the node without a stream.
        /// </summary>
        private unsafe void File_ValueChanged(object sender, EventArgs e)
        {
            FreeStream();
            if (!string.IsNullOrEmpty(file.Value) && fileSystem.Exists(file.Value))
            {
                var data = fileSystem.LoadBytes(file.Value);
                fixed (byte* p = data)
                {
                    handle = Bass.BASS_StreamCreateFile((IntPtr)p, 0, data.Length, BASSFlag.BASS_DEFAULT);
                }
            }
        }

        public void Evaluate()
        {
            if (handle == 0)
            {
                fftout.Value = null;
                return;
            }

            if (timeline.Player.IsPlaying && !playing)
            {
                Bass.BASS_ChannelSetPosition(handle, timeline.Player.CurrentTime.TotalSeconds);
                Bass.BASS_ChannelPlay(handle, false);
                playing = true;
            }
            else if (!timeline.Player.IsPlaying && playing)
            {
                Bass.BASS_ChannelPause(handle);
                playing = false;
            }

            Bass.BASS_ChannelGetData(handle, fft.Data, (int)BASSData.BASS_DATA_FFT1024);
            fftout.Value = fft;
        }

        private void FreeStream()
        {
            if (handle != 0)
            {
                Bass.BASS_StreamFree(handle);
                handle = 0;
                playing = false;
            }
        }

        public void Dispose()
        {
            FreeStream();
        }
    }
}
