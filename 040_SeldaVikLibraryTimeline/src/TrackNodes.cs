/*
 * Samples a typed track evaluator at a given time and play mode. A null evaluator returns the
 * type's default value.
 */
using System;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Library.Timeline
{
    [FunctionLibrary("Timeliner")]
    public static class TrackNodes
    {
        [OperatorAttribute(false)]
        [Slicewise(false)]
        [Metadata("flt.library.base.timeliner.sampletrack", "SampleTrack", "Timeline", SubCategory = "", Author = "jdoe")]
        [OpenGeneric]
        public static T SampleTrack<T>(ITrackEvaluator<T>  evaluator, TimeSpan time, PlayMode playMode)
        {
            if (evaluator == null) return default(T);
            // The TimeSpan is converted to seconds as a float, the unit the evaluator takes.
            return evaluator.GetValue((float)time.TotalSeconds, playMode);
        }
    }
}
