/*
 * Plays one of several timeline tracks: each Evaluate picks a track evaluator from the Tracks
 * collector using the Index sink, asks it for its value at the Time sink under the Play Mode sink,
 * and publishes the result on Output.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Maths;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Nodes.Automaton.Time
{
    [OpenGeneric]
    [AutomatonNode(Name = "MultiTrack", Category = "Timeline", SubCategory = "Time", SystemName = "flt.automaton.multitrack")]
    public class MultiTrackNode<T> : IAutomatonNodeInstance
    {
        IDataCollector<ITrackEvaluator<T>> evals;
        IDataSink<PlayMode> playmode;
        IDataSink<int> trackIndex;
        IDataSink<float> time;
        IDataSource<T> output;

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            evals = container.PinFactory.CreateSinkCollector<ITrackEvaluator<T>>("Tracks", 0);
            playmode = container.CreateSink<PlayMode>("Play Mode", PlayMode.Once, 0);
            time = container.CreateSink<float>("Time", 0);
            trackIndex = container.CreateSink<int>("Index", 0);
            output = container.CreateSource<T>("Output", 0);
        }

        public void Evaluate()
        {
            IReadOnlyList<ITrackEvaluator<T>> vals = evals.Value;
            // With no tracks connected, the output falls back to default(T) and no index is
            // computed.
            if (vals.Count == 0)
            {
                output.Value = default(T);
                return;
            }

            // The raw Index is mapped against the track count before use, and the result indexes
            // vals directly, so it must fall within 0 to Count-1.
            int id = MathUtils.InfiniteModIndexer(trackIndex.Value, vals.Count);

            output.Value = vals[id].GetValue(time.Value, playmode.Value);
        }
    }
}
