using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Runtime.Timeliner;
using SharpDX;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Core.Model.Timeliner
    {
    /// <summary>
    /// Bakes clip track values into immutable 1D float textures, one texel per sample.
    /// </summary>
    public class ClipExporter
        {
        readonly RenderDevice device;
        readonly ClipManagerBase clips;
        public ClipManagerBase ClipManager { get { return clips; } }
        /// <summary>
        /// Must list exactly the types ExportTrack handles, or CanExport accepts tracks that then
        /// throw.
        /// </summary>
        List<Type> allowedtypes = new List<Type>();

        public ClipExporter(RenderDevice device, ClipManagerBase clips)
            {
            this.device = device;
            this.clips = clips;

            allowedtypes.Add(typeof(float));
            allowedtypes.Add(typeof(Vector2));
            allowedtypes.Add(typeof(Vector3));
            allowedtypes.Add(typeof(Vector4));
            allowedtypes.Add(typeof(Color4));
        }

        public bool CanExport(ITrack track)
            {
            return allowedtypes.Contains(track.DataType);
            }

        public DX11Texture1D ExportTrack(ITrack track, float timestep = 1f / 60f)
            {
            if (track.DataType == typeof(float))
                {
                var real_track = (Track<float>)track;
                var real_data = GetData(real_track, timestep);
                return GetTexture(real_data, 1);
                }
            if (track.DataType == typeof(Vector2))
                {
                var real_track = (Track<Vector2>)track;
                var real_data = GetData(real_track, timestep);
                return GetTexture(real_data, 2);
                }

            if (track.DataType == typeof(Vector4))
                {
                var real_track = (Track<Vector4>)track;
                var real_data = GetData(real_track, timestep);
                return GetTexture(real_data, 4);
                }
            if (track.DataType == typeof(Color4))
                {
                var real_track = (Track<Color4>)track;
                var real_data = GetData(real_track, timestep);
                return GetTexture(real_data, 4);
                }

            if (track.DataType == typeof(Vector3))
                {
                var real_track = (Track<Vector3>)track;
                // No three-float 32-bit format is used here, so each Vector3 is padded with w = 1
                // to fill a four-channel texel.
                var real_data = GetData(real_track, timestep).ToArray();
                var real_data4 = real_data.Select(v3 => new Vector4(v3, 1f)).ToArray();
                return GetTexture(real_data4, 4);
                }

                throw new InvalidOperationException("Export type not supported");

            }

        public Format GetTextureFormat<T>()
            {
            if (typeof(T) == typeof(float))
                return Format.R32_Float;
            if (typeof(T) == typeof(Vector2))
                return Format.R32G32_Float;
            // Vector3 maps to four channels, matching the w = 1 padding in ExportTrack.
            if (typeof(T) == typeof(Vector3))
                return Format.R32G32B32A32_Float;
            if (typeof(T) == typeof(Vector4))
                return Format.R32G32B32A32_Float;
            if (typeof(T) == typeof(Color4))
                return Format.R32G32B32A32_Float;
            throw new NotSupportedException("Invalid input type");


            }

        DX11Texture1D GetTexture<T>(T[] data, int channelcount) where T : struct
            {
            // 0 is Format.Unknown and marks an unsupported channel count.
            Format f = 0;
            switch (channelcount)
                {
                case 1:
                f = Format.R32_Float;
                    break;
                case 2:
                f = Format.R32G32_Float;
                    break;
                case 3:
                case 4:
                f = Format.R32G32B32A32_Float;
                    break;
                }

            if (f == 0)
                throw new InvalidOperationException("Invalid channel count");
            // Immutable: contents are fixed at creation and cannot be rewritten later.
            return DX11Texture1D.CreateImmutable(device, data, f);
            }

        T[] GetData<T>(Track<T> track, float timestep = 1f / 60f)
            {
            ITrackEvaluator<T> e = clips.FindEvaluator(track);
            // Last() throws InvalidOperationException when the track has no keyframes. Sampling
            // stops before the last key time; 1 second at 1/60 gives about 60 samples.
            float maxtime = track.KeyFrames.Last().Time;
            List<T> list = new List<T>();
            for (float i = 0; i < maxtime; i += timestep)
                {
                list.Add(e.GetValue(i, PlayMode.Once));
                }
            return list.ToArray();
            }
        }
}
