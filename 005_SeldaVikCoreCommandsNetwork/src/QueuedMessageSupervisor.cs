/*
 * Turns timeline edits into OSC messages and hands each one to a push or dispatch action supplied
 * by the caller. TimelineCommandDispatcher listens for new tracks, sends CreateTrack and builds a
 * track dispatcher. Each track dispatcher listens for keyframes being added or removed. Each added
 * keyframe gets its own dispatcher, which sends interpolation, value, time and Bezier handle
 * changes. Every message names its target by patch id, node id, parameter name and, for keyframes,
 * the keyframe's UniqueId. TimelineDumpStateCollector sends the current state of a timeline in one
 * pass: each track, then its keyframes, each followed by its interpolation.
 */
using SeldaVik.API;
using SeldaVik.Core.Commands.DTO;
using SeldaVik.Core.Commands.Serializers;
using SeldaVik.Core.IO;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Core.Commands.Network
{
    /// <summary>
    /// Top of the live path; it stays subscribed to TrackAdded for as long as the timeline raises
    /// it.
    /// </summary>
    public class TimelineCommandDispatcher
    {
        readonly TimelineManagerBase timeline;
        /// <summary>
        /// Receives every outgoing message; it is passed unchanged to the track and keyframe
        /// dispatchers below them.
        /// </summary>
        readonly Action<OSCMessage> pushMessageAction;
        /// <summary>
        /// Gains one entry per TrackAdded event.
        /// </summary>
        List<TimelineTrackCommandDispatcher> keyFramesDispatcher = new List<TimelineTrackCommandDispatcher>();

        public TimelineCommandDispatcher(TimelineManagerBase timeline, Action<OSCMessage> pushMessageAction)
        {
            this.timeline = timeline;
            this.pushMessageAction = pushMessageAction;

            this.timeline.TrackAdded += Timeline_TrackAdded;
        }

        /// <summary>
        /// Announces the new track, then starts watching its keyframes.
        /// </summary>
        private void Timeline_TrackAdded(object sender, TimelineManagerBase.TrackAddedEventArgs e)
        {
            var createTrackCommand = new TimelineDescriptorDTOs.CreateTrack
            {
                PatchId = e.Node.ParentPatch.Id,
                NodeId = e.Node.Id,
                ParameterName = e.Parameter.Name,
                PreferBezier = e.asBezier
            };

            // CreateTrack goes out before the track dispatcher subscribes, so this dispatcher
            // sends no keyframe message for the track ahead of its CreateTrack.
            pushMessageAction(createTrackCommand.ToOSCMessage());
            this.keyFramesDispatcher.Add(new TimelineTrackCommandDispatcher(e, pushMessageAction));
        }
    }

    /// <summary>
    /// Handles one track. It copies the node and parameter from the event so every keyframe message
    /// for the track carries the same address.
    /// </summary>
    public class TimelineTrackCommandDispatcher
    {
        readonly Action<OSCMessage> pushMessageAction;
        List<TimelineKeyFrameCommandDispatcher> keyframesDispatchers = new List<TimelineKeyFrameCommandDispatcher>();
        readonly INode node;
        readonly INodeParameter p;

        public TimelineTrackCommandDispatcher(TimelineManagerBase.TrackAddedEventArgs e, Action<OSCMessage> pushMessageAction)
        {
            this.pushMessageAction = pushMessageAction;
            this.node = e.Node;
            this.p = e.Parameter;
            // Only added and removed keyframes are handled here; edits to existing keyframes go
            // through the per-keyframe dispatchers created on add.
            e.track.KeyFrameAdded += Track_KeyFrameAdded;
            e.track.KeyFrameRemoved += Track_KeyFrameRemoved;
        }

        /// <summary>
        /// Besides the address, the delete message carries only the keyframe's UniqueId.
        /// </summary>
        private void Track_KeyFrameRemoved(object sender, Keyframe e)
        {
            TimelineDescriptorDTOs.DeleteKeyframe deleteCommand = new TimelineDescriptorDTOs.DeleteKeyframe
            {
                PatchId = node.ParentPatch.Id,
                NodeId = node.Id,
                ParameterName = p.Name,
                UniqueId = e.UniqueId
            };

            pushMessageAction(deleteCommand.ToOSCMessage());
        }

        private void Track_KeyFrameAdded(object sender, Keyframe e)
        {
            // ParentKeyframeId is Guid.Empty when the keyframe has no parent, and the parent's
            // UniqueId otherwise.
            TimelineDescriptorDTOs.CreateKeyframe createCommand = new TimelineDescriptorDTOs.CreateKeyframe
            {
                PatchId = node.ParentPatch.Id,
                NodeId = node.Id,
                ParameterName = p.Name,
                Time = e.Time,
                Value = e.RawValue,
                UniqueId = e.UniqueId,
                ParentKeyframeId = e.RawParent != null ? e.RawParent.UniqueId : Guid.Empty
            };

            pushMessageAction(createCommand.ToOSCMessage());

            // One dispatcher per keyframe holds the subscriptions to its time, value and
            // interpolation events. None is ever removed here, so a deleted keyframe keeps its
            // dispatcher and subscriptions. It sends the new keyframe's interpolation first.
            var dispatcher = new TimelineKeyFrameCommandDispatcher(node, p, e, pushMessageAction);
            dispatcher.SendInterpolation();
            keyframesDispatchers.Add(dispatcher);
        }
    }

    /// <summary>
    /// Watches one keyframe. Its time, value and interpolation events each push one message,
    /// followed by handle messages for float temporal Bezier keyframes.
    /// </summary>
    public class TimelineKeyFrameCommandDispatcher
    {
        readonly Action<OSCMessage> pushMessageAction;
        readonly INode node;
        readonly INodeParameter p;
        readonly Keyframe k;
        
        public TimelineKeyFrameCommandDispatcher(INode node, INodeParameter p, Keyframe k, Action<OSCMessage> pushMessageAction)
        {
            this.pushMessageAction = pushMessageAction;
            this.node = node;
            this.p = p;
            this.k = k;

            this.k.TimeChanged += K_TimeChanged;
            this.k.ValueChanged += K_ValueChanged;
            this.k.InterpolationChanged += K_InterpolationChanged;
        }

        private void K_InterpolationChanged(object sender, EventArgs e)
        {
            SendInterpolation();
        }

        /// <summary>
        /// Public so the track dispatcher can send the current state right after CreateKeyframe;
        /// the interpolation event also calls it. Ease and interpolation go out as the integer
        /// values of their enums.
        /// </summary>
        public void SendInterpolation()
        {
            TimelineDescriptorDTOs.SetKeyFrameInterpolation c = new TimelineDescriptorDTOs.SetKeyFrameInterpolation
            {
                PatchId = node.ParentPatch.Id,
                NodeId = node.Id,
                ParameterName = p.Name,
                UniqueId = k.UniqueId,
                Ease = (int)k.EaseMode,
                Interpolation = (int)k.Interpolation
            };

            pushMessageAction(c.ToOSCMessage());
        }

        private void K_ValueChanged(object sender, EventArgs e)
        {
            TimelineDescriptorDTOs.SetKeyframeValue c = new TimelineDescriptorDTOs.SetKeyframeValue
            {
                PatchId = node.ParentPatch.Id,
                NodeId = node.Id,
                ParameterName = p.Name,
                Value = k.RawValue,
                UniqueId = k.UniqueId
            };

            pushMessageAction(c.ToOSCMessage());

            // Handles are sent only for TemporalBezierKeyframe<float>; other keyframe types send
            // just the value message.
            if (k is TemporalBezierKeyframe<float> tbk)
            {

                // Left = 1 marks the left handle, and Left = 0 marks the right one below.
                var leftHandleCommand = new TimelineDescriptorDTOs.SetKeyFrameHandleValue
                {
                    Left = 1,
                    NodeId = node.Id,
                    ParameterName = p.Name,
                    PatchId = node.ParentPatch.Id,
                    Time = tbk.LeftHandle.Time,
                    UniqueId = k.UniqueId,
                    Value = tbk.LeftHandle.Value
                };

                var rightHandleCommand = new TimelineDescriptorDTOs.SetKeyFrameHandleValue
                {
                    Left = 0,
                    NodeId = node.Id,
                    ParameterName = p.Name,
                    PatchId = node.ParentPatch.Id,
                    Time = tbk.RightHandle.Time,
                    UniqueId = k.UniqueId,
                    Value = tbk.RightHandle.Value
                };

                // The value message goes first, then the left handle, then the right handle.
                pushMessageAction(leftHandleCommand.ToOSCMessage());
                pushMessageAction(rightHandleCommand.ToOSCMessage());
            }
        }

        /// <summary>
        /// A time change sends MoveKeyframe with the new time and then, for float temporal Bezier
        /// keyframes, both handles, in the same order as a value change.
        /// </summary>
        private void K_TimeChanged(object sender, EventArgs e)
        {
            TimelineDescriptorDTOs.MoveKeyframe c = new TimelineDescriptorDTOs.MoveKeyframe
            {
                PatchId = node.ParentPatch.Id,
                NodeId = node.Id,
                ParameterName = p.Name,
                Time = k.Time,
                UniqueId = k.UniqueId
            };

            pushMessageAction(c.ToOSCMessage());

            if (k is TemporalBezierKeyframe<float> tbk)
            {

                var leftHandleCommand = new TimelineDescriptorDTOs.SetKeyFrameHandleValue
                {
                    Left = 1,
                    NodeId = node.Id,
                    ParameterName = p.Name,
                    PatchId = node.ParentPatch.Id,
                    Time = tbk.LeftHandle.Time,
                    UniqueId = k.UniqueId,
                    Value = tbk.LeftHandle.Value
                };

                var rightHandleCommand = new TimelineDescriptorDTOs.SetKeyFrameHandleValue
                {
                    Left = 0,
                    NodeId = node.Id,
                    ParameterName = p.Name,
                    PatchId = node.ParentPatch.Id,
                    Time = tbk.RightHandle.Time,
                    UniqueId = k.UniqueId,
                    Value = tbk.RightHandle.Value
                };

                pushMessageAction(leftHandleCommand.ToOSCMessage());
                pushMessageAction(rightHandleCommand.ToOSCMessage());
            }
        }
    }

    /// <summary>
    /// Sends the whole timeline to dispatchMessageAction as a series of create messages, one
    /// evaluator at a time. It does not use the live dispatchers or subscribe to anything.
    /// </summary>
    public static class TimelineDumpStateCollector
    {
        public static void Dump(TimelineManagerBase timeline, Action<OSCMessage> dispatchMessageAction)
        {
            for (int index = 0; index < timeline.Evaluators.Count; index++)
            {
                var evaluator = timeline.Evaluators[index];
                // PreferBezier comes from the track's type here, because no TrackAdded event is at
                // hand; either Bezier track interface sets it to true.
                var command = new TimelineDescriptorDTOs.CreateTrack
                {
                    PatchId = evaluator.Node.ParentPatch.Id,
                    NodeId = evaluator.Node.Id,
                    ParameterName = evaluator.Parameter.Name,
                    PreferBezier = (evaluator.Track is IBezierTrack) || (evaluator.Track is ITemporalBezierTrack)
                };

                dispatchMessageAction(command.ToOSCMessage());

                // Two passes over RawKeyFrames. All keyframes without a parent are sent before any
                // keyframe that has one, so a child's ParentKeyframeId names a keyframe already
                // sent in the first pass. For example, keyframes A (root), B (child of A) and C
                // (root) go out as A, C, B.
                DumpKeyFrames(evaluator, evaluator.Track.RawKeyFrames.Where(rkf => rkf.RawParent == null), dispatchMessageAction);
                DumpKeyFrames(evaluator, evaluator.Track.RawKeyFrames.Where(rkf => rkf.RawParent != null), dispatchMessageAction);
            }
        }

        /// <summary>
        /// Sends one CreateKeyframe followed by one SetKeyFrameInterpolation for each keyframe, in
        /// the order the sequence gives them. An empty sequence sends nothing.
        /// </summary>
        private static void DumpKeyFrames(ITrackEvaluator evaluator, IEnumerable<Keyframe> keyFrames, Action<OSCMessage> dispatchMessageAction)
        {
            foreach (var keyframe in keyFrames)
            {
                TimelineDescriptorDTOs.CreateKeyframe c = new TimelineDescriptorDTOs.CreateKeyframe
                {
                    PatchId = evaluator.Node.ParentPatch.Id,
                    NodeId = evaluator.Node.Id,
                    ParameterName = evaluator.Parameter.Name,
                    Time = keyframe.Time,
                    UniqueId = keyframe.UniqueId,
                    Value = keyframe.RawValue,
                    ParentKeyframeId = keyframe.RawParent != null ? keyframe.RawParent.UniqueId : Guid.Empty

                };

                dispatchMessageAction(c.ToOSCMessage());

                // A new keyframe may not have default interpolation, so interpolation and easing
                // are sent right after each CreateKeyframe in the dump, as on the live
                // CreateKeyframe path.
                var dis = new TimelineDescriptorDTOs.SetKeyFrameInterpolation
                {
                    PatchId = evaluator.Node.ParentPatch.Id,
                    NodeId = evaluator.Node.Id,
                    ParameterName = evaluator.Parameter.Name,
                    UniqueId = keyframe.UniqueId,
                    Interpolation = (int)keyframe.Interpolation,
                    Ease = (int)keyframe.EaseMode
                };

                // Each keyframe's interpolation goes out directly after its own CreateKeyframe,
                // not after the whole batch.
                dispatchMessageAction(dis.ToOSCMessage());
            }
        }
    }
}
