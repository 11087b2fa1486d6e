/*
 * Samples any track evaluator into an array at fixed steps, from time zero up to but not including
 * the end time; maxTimeFunc is read once before the loop, and an end time of zero or less gives an
 * empty array.
 */
using FeralTic.DX11;
using SeldaVik.Runtime.Timeliner;
using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Model.Timeliner
    {
    public static class TrackEvaluatorExporter
        {


        public static T[] GetData<T>(ITrackEvaluator<T> trackEvaluator, Func<float> maxTimeFunc, float timestep = 1f / 60f)
            {
            List<T> list = new List<T>();
            float time = maxTimeFunc();
            for (float i = 0; i < time; i += timestep)
                {
                list.Add(trackEvaluator.GetValue(i, PlayMode.Once));
                }
            return list.ToArray();
            }

        }
}
