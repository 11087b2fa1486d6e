/*
 * Converts a timeline track into a dynamic one-dimensional float texture and can save it to a
 * file. GetData samples the track with the timeline's own evaluator when one exists and otherwise
 * with the clip manager's, from time zero up to the last raw keyframe. ExportTrack and
 * ExportMappedTrack dispatch on the data type. GetTexture creates a dynamic texture sized to the
 * samples and writes them through the render context.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Timeliner;
using SharpDX;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Core.Model.Timeliner
    {
    public class TrackToTextureExporter
        {
        readonly RenderDevice device;
        readonly RenderContext context;
        TimelineManagerBase timeline;
        ClipManagerBase clips;
        /// <summary>
        /// CanExport checks this list; the export methods throw InvalidOperationException for any
        /// other type.
        /// </summary>
        List<Type> allowedtypes = new List<Type>();

        public TrackToTextureExporter(RenderDevice device, 
            RenderContext context, 
            TimelineManagerBase manager,
            ClipManagerBase clips)
            {
            this.device = device;
            this.context = context;
            this.timeline = manager;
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

        /// <summary>
        /// The texture exists only to be written out, so it is disposed right after saving.
        /// </summary>
        public void ExportTrackToFile(string path,ITrack track,float timestep = 1f / 60f)
            {
            var texture = ExportTrack(track, timestep);
            TextureLoader.SaveToFile(this.device, this.context, texture, path);
            texture.Dispose();
            }

        public DX11Texture1D ExportTrack(ITrack track,float timestep = 1f / 60f)
            {
            if (track.DataType == typeof(float))
                {
                var real_data = GetData<float>(track,timestep);
                return GetTexture(real_data,1);
                }
            if (track.DataType == typeof(Vector2))
                {
                var real_data = GetData<Vector2>(track, timestep);
                return GetTexture(real_data, 2);
                }

            if (track.DataType == typeof(Vector4))
                {
                var real_data = GetData<Vector4>(track, timestep);
                return GetTexture(real_data, 4);
                }
            if (track.DataType == typeof(Color4))
                {
                var real_data = GetData<Color4>(track, timestep);
                return GetTexture(real_data, 4);
                }

            if (track.DataType == typeof(Vector3))
                {
                // Vector3 samples gain w = 1 to fill the four-channel texels; for example (0.5, 0,
                // 2) becomes (0.5, 0, 2, 1).
                var real_data = GetData<Vector3>(track, timestep).ToArray();
                var real_data4 = real_data.Select(v3 => new Vector4(v3, 1f)).ToArray();
                return GetTexture(real_data4, 4);
                }

            throw new InvalidOperationException("Export type not supported");

            }

        /// <summary>
        /// Works like ExportTrack, except that float tracks are rescaled using their own minimum
        /// and maximum; all other types are exported unchanged.
        /// </summary>
        public DX11Texture1D ExportMappedTrack(ITrack track, float timestep = 1f / 60f)
            {
            if (track.DataType == typeof(float))
                {
                var real_data = GetData<float>(track, timestep);
                // Starting at the opposite extremes lets the first sample replace both values; for
                // example, samples {3, 1, 5} leave mindata at 1 and maxdata at 5.
                float maxdata = float.MinValue;
                float mindata = float.MaxValue;

                for (int i = 0; i < real_data.Length; i++)
                    {
                    maxdata = real_data[i] > maxdata ? real_data[i] : maxdata;
                    mindata = real_data[i] < mindata ? real_data[i] : mindata; 

                    }
                for (int i = 0; i < real_data.Length; i++)
                    {
                    // Each sample goes to ValueMap.MapClamp with the observed range and the bounds
                    // 0.05 and 0.95. The min/max pass must finish first because every sample uses
                    // the whole track's range.
                    real_data[i] = ValueMap.MapClamp(real_data[i], mindata, maxdata, 0.05f, 0.95f);
                    }
                
                    return GetTexture(real_data, 1);
                }
            if (track.DataType == typeof(Vector2))
                {
                var real_data = GetData<Vector2>(track, timestep);
                return GetTexture(real_data, 2);
                }

            if (track.DataType == typeof(Vector4))
                {
                var real_data = GetData<Vector4>(track, timestep);
                return GetTexture(real_data, 4);
                }
            if (track.DataType == typeof(Color4))
                {
                var real_data = GetData<Color4>(track, timestep);
                return GetTexture(real_data, 4);
                }

            if (track.DataType == typeof(Vector3))
                {
                var real_data = GetData<Vector3>(track, timestep).ToArray();
                var real_data4 = real_data.Select(v3 => new Vector4(v3, 1f)).ToArray();
                return GetTexture(real_data4, 4);
                }

            throw new InvalidOperationException("Export type not supported");

            }


        DX11Texture1D GetTexture<T>(T[] data, int channelcount) where T: struct
            {
            // Format.Unknown marks an unmatched channel count. A count of 3 shares the
            // four-channel format, and anything outside 1 to 4 throws.
            Format f = Format.Unknown;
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

            if(f == Format.Unknown)
                throw new InvalidOperationException("Invalid channel count");

            // Unlike ClipExporter, the texture is created empty with one texel per sample and then
            // filled through the context.
            var texresult = DX11Texture1D.CreateDynamic(device, data.Length, f);
            texresult.WriteData(context, data);
            return texresult;
            }

        T[] GetData<T>(ITrack track, float timestep = 1f / 60f)
            {
            // The timeline's evaluator takes precedence; a track falls back to the clip manager
            // only when the timeline has no evaluator for it.
            if (timeline.HasEvaluator(track))
                {
                ITrackEvaluator<T> e = timeline.GetEvaluator<T>(track);
                // Both branches sample the same way: from time 0 in timestep increments while
                // below the last raw keyframe time, so that key's own time is not sampled. Last()
                // throws on a track with no raw keyframes.
                float maxtime = track.RawKeyFrames.Last().Time;
                List<T> list = new List<T>();
                for (float i = 0; i < maxtime; i += timestep)
                    {
                    list.Add(e.GetValue(i, PlayMode.Once));
                    }
                return list.ToArray();
                }
            else
                {
                ITrackEvaluator<T> e = clips.FindEvaluator<T>(track);
                float maxtime = track.RawKeyFrames.Last().Time;
                List<T> list = new List<T>();
                for (float i = 0; i < maxtime; i += timestep)
                    {
                    list.Add(e.GetValue(i, PlayMode.Once));
                    }
                return list.ToArray();
                }
            }
        }
}
