/*
 * Declares an evaluator that is updated by time and exposes its track, parameter and node, and a
 * generic typed-value getter that takes a play mode.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using SeldaVik.API;
    using SeldaVik.Runtime.Graph;

    public interface ITrackEvaluator
    {
        void Update(float time);

        ITrack Track { get; }

        INodeParameter Parameter { get; }

        INode Node { get; }
    }


    public interface ITrackEvaluator<T>
    {
        T GetValue(float time, PlayMode playMode);
    }
}
