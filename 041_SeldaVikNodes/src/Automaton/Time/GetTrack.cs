/*
 * Nodes that sample named timeline tracks. The generic TimelineGetTrackNode<T> splits a "Name"
 * parameter of the form "x|y" into two parts and asks TimelineManager.FindEvaluator for a typed
 * evaluator. It then reads that evaluator at the Time sink value. FloatTrack, BoolTrack and
 * StringTrack only fix T. SplineTrack instead finds a Vector3 track and fits a BSpline3d through
 * its keyframes, with times normalized to 0..1. It samples that spline and raises its invalidate
 * flag when the name, the degree or the track's keyframes change.
 */
namespace SeldaVik.Nodes.Automaton.Time
{
    using System;
    using SeldaVik.Graph.Interface;
    using SeldaVik.API;
    using SeldaVik.Runtime.Timeliner;
    using SeldaVik.Core.Model.Timeliner;
    using SharpDX;
    using SeldaVik.Core.Maths;

    public class TimelineGetTrackNode<T> : IAutomatonNodeInstance
    {
        public TimelineGetTrackNode(TimelineManager tm)
        {
            this.tm = tm;
        }


        private INodeParameter<string> name;
        private GenericDataSinkPin<float> time;
        private GenericDataSourcePin<T> output;
        private readonly TimelineManager tm;
        private ITrackEvaluator<T> currentTrack;
        /// <summary>
        /// Starts true, so the first Evaluate resolves the track before any value is read.
        /// </summary>
        private bool invalidate = true;

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            name = container.CreateParameter<string>("Name", "");
            name.ValueChanged += new EventHandler(name_ValueChanged);

            time = container.CreateSink<float>("Time");
            output = container.CreateSource<T>("Output");
        }

        void name_ValueChanged(object sender, EventArgs e)
        {
            invalidate = true;
        }

        public void Evaluate()
        {
            if (invalidate)
            {
                // Splitting on '|': "a|b" gives two parts and a lookup. "a", "a|b|c" and the
                // default empty name give one, one and three parts, so the evaluator is set to
                // null.
                var split = name.Value.Split("|".ToCharArray());
                if (split.Length != 2)
                {
                    currentTrack = null;
                }
                else
                {
                    currentTrack = tm.FindEvaluator<T>(split[0], split[1]);
                }
            }

            // With no evaluator, the output pin is left holding its previous value.
            if (currentTrack != null)
            {
                // The Time sink value is passed straight through with PlayMode.Once.
                output.Value = currentTrack.GetValue(time.Value, PlayMode.Once);
            }
        }

        public void Dispose()
        {

        }

    }

    [AutomatonNode(Name = "FloatTrack", Category = "Timeline", SystemName = "flt.automaton.floattrack")]
    public class FloatTrackNode : TimelineGetTrackNode<float>
    {
        public FloatTrackNode(TimelineManager tm)
            : base(tm)
        {
        }
    }

    [AutomatonNode(Name = "BoolTrack", Category = "Timeline", SystemName = "flt.automaton.booltrack")]
    public class BoolTrackNode : TimelineGetTrackNode<bool>
    {
        public BoolTrackNode(TimelineManager tm)
            : base(tm)
        {
        }
    }

    [AutomatonNode(Name = "StringTrack", Category = "Timeline", SystemName = "flt.automaton.stringtrack")]
    public class StringTrackNode : TimelineGetTrackNode<string>
    {
        public StringTrackNode(TimelineManager tm)
            : base(tm)
        {
        }
    }

    [AutomatonNode(Name = "SplineTrack", Category = "Timeline", SystemName = "flt.automaton.splinetrack")]
    public class TimelineGetTrackSplineNode : IAutomatonNodeInstance
    {
        public TimelineGetTrackSplineNode(TimelineManager tm)
        {
            this.tm = tm;
        }


        private INodeParameter<string> name;
        private INodeParameter<int> degree;
        private GenericDataSinkPin<float> time;
        private GenericDataSourcePin<Vector3> output;
        private readonly TimelineManager tm;
        private BSpline3d spline;
        private Track<Vector3> currentTrack;

        private float maxtime; 
        /// <summary>
        /// True at start so the spline is built on the first Evaluate.
        /// </summary>
        private bool invalidate = true;

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            name = container.CreateParameter<string>("Name", "");
            name.ValueChanged += new EventHandler(name_ValueChanged);
            degree = container.CreateParameter<int>("Degree", 1);
            // Degree reuses the name handler, because a degree change also requires refitting the
            // spline.
            degree.ValueChanged += new EventHandler(name_ValueChanged);
            time = container.CreateSink<float>("Time");
            output = container.CreateSource<Vector3>("Output");
        }

        void name_ValueChanged(object sender, EventArgs e)
        {
            invalidate = true;
        }

        public void Evaluate()
        {
            if (invalidate)
            {
                // The old spline is disposed before any rebuild, so at most one BSpline3d is held
                // at a time.
                if (spline != null)
                {
                    spline.Dispose();
                    spline = null;
                }

              

                if (currentTrack != null)
                {
                    // The handler is detached from the old track first, so a track that is no
                    // longer selected cannot keep raising invalidate.
                    currentTrack.KeyFramesChanged -= currentTrack_KeyFramesChanged;
                   
                }
                
                var split = name.Value.Split("|".ToCharArray());
                if (split.Length != 2)
                {
                    currentTrack = null;
                }
                else
                {
                    // The "as" cast yields null when the found track is not a Track<Vector3>, so
                    // no spline is built and the output falls back to zero.
                    currentTrack = tm.FindTrack(split[0], split[1]) as Track<Vector3>;
                    if(currentTrack != null)
                    {
                        // The handler is attached before the keyframe count check, so a track with
                        // too few keys still triggers a rebuild once keys are added.
                        currentTrack.KeyFramesChanged += new EventHandler(currentTrack_KeyFramesChanged);

                        int numpoints = currentTrack.KeyFrames.Count;
                        // With 0 or 1 keyframe, Evaluate returns here without writing the output,
                        // so the pin keeps its earlier value.
                        if(numpoints < 2)
                        {
                            return;
                        }

                        // The last keyframe's time is the upper end of the range that the keyframe
                        // times and the input time are mapped from.
                        maxtime = currentTrack.KeyFrames[numpoints - 1].Time;
                        float[] time = new float[numpoints];
                        Vector3[] points = new Vector3[numpoints];
                        for(int i = 0; i < numpoints; i++)
                        {
                            points[i] = currentTrack.KeyFrames[i].Value;
                            float t = currentTrack.KeyFrames[i].Time;
                            // For example, keyframes at 0, 2 and 4 give maxtime 4 and normalized
                            // times 0, 0.5 and 1.
                            t = ValueMap.MapClamp(t, 0.0f, maxtime, 0.0f, 1.0f);
                            time[i] = t;
                        }
                        // Points and normalized times go to BSpline3d in keyframe order, together
                        // with the Degree parameter.
                        spline = new BSpline3d(points, time, degree.Value, false, false);
                        
                    }
                }
               

            }

            if (spline != null)
            {
                // The input time is mapped through the same 0..maxtime to 0..1 range as the
                // keyframe times, so both use one parameter scale.
                float t = ValueMap.MapClamp(time.Value, 0.0f, maxtime, 0.0f, 1.0f);

                output.Value = spline.GetPosition(t);
            }
            else
            {
                // With no spline, whether from a bad name, a wrong track type or a rebuild not yet
                // done, the output is the zero vector.
                output.Value = Vector3.Zero;
            }
        }

        void currentTrack_KeyFramesChanged(object sender, EventArgs e)
        {
            // Editing keyframes raises invalidate, so the next Evaluate refits the spline from the
            // current keys.
            invalidate = true;
        }

        public void Dispose()
        {

        }

    }
}
