/*
 * Builds runtime commands that edit timeline tracks and keyframes from message arrays. Each public
 * method decodes its descriptor at once, then returns a RuntimeCommand for the patch id. When that
 * command later runs against an AbstractPatch, its delegate finds the node, parameter and track
 * and changes the shared timeline manager. Every path that changes timeline state calls Invalidate
 * before reporting success. Lookups by keyframe id use First, so a missing id throws while the
 * command runs instead of returning an error result.
 */
using System;
using System.Linq;
using SeldaVik.API;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Commands.Common;
using SeldaVik.Core.Commands.DTO;
using SeldaVik.Core.Commands.Serializers;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Commands.Timeline
{
    /// <summary>
    /// Handle Timeline manager change commands
    /// </summary>
    /// ------------------------------------------------------------------------
    public class TimelineCommandFactory
    {
        /// <summary>
        /// Message addresses for the timeline commands, in the same slash-prefixed form the patch
        /// serializers use.
        /// </summary>
        public const string AddTrackCommandKey = "/tmaddtrack"; //uid<pid>string<nodename>string<nodeparam>int<bezierstate>
        public const string DeleteTrackCommandKey = "/tmdeletetrack";
        public const string AddKeyframeCommandKey = "/tmaddkeyframe";
        public const string MoveKeyframeCommandKey = "/tmmovekeyframe";
        public const string DeleteKeyframeCommandKey = "/tmdeletekeyframe";
        public const string KeyframeValueCommandKey = "/tmkeyframevalue";
        public const string HandleValueCommandKey = "/tmhandlevalue";
        public const string KeyframeInterpolationCommandKey = "/tmkeyframeinter";

        /// <summary>
        /// Shared by every command this factory creates, so all edits go to one manager instance.
        /// </summary>
        private readonly TimelineManagerBase timelineManager;

        public TimelineCommandFactory(TimelineManagerBase timelineManager)
        {
            this.timelineManager = timelineManager ?? throw new ArgumentNullException(nameof(timelineManager));
        }

        /// <summary>
        /// Registers a track for a node parameter; the found node is cast to Node, so any other
        /// node type throws InvalidCastException when the command runs.
        /// </summary>
        public IRuntimeCommand AddTrack(OffsetObjectArray objectData)
        {
            TimelineDescriptorDTOs.CreateTrack dto = objectData.CreateTimelineTrackDescriptor();

            return new RuntimeCommand<AbstractPatch>(dto.PatchId, patch =>
            {
                Node node = (Node) patch.FindNode(dto.NodeId);
                INodeParameter parameter = node.FindParameter(dto.ParameterName);
                this.timelineManager.RegisterTrack(node, parameter, dto.PreferBezier);
                this.timelineManager.Invalidate();
                return RuntimeCommandResult.SuccessResult;
            });
        }

        /// <summary>
        /// Adds a keyframe, either new or cloned from an existing one on the same track, under the
        /// sender's unique id so that later move, value and delete commands can find it.
        /// </summary>
        public IRuntimeCommand AddKeyframe(OffsetObjectArray objectData)
        {
            TimelineDescriptorDTOs.CreateKeyframe dto = objectData.CreateTimelineKeyFrameDescriptor();

            return new RuntimeCommand<AbstractPatch>(dto.PatchId, patch =>
            {
                Node node = (Node) patch.FindNode(dto.NodeId);
                INodeParameter parameter = node.FindParameter(dto.ParameterName);
                ITrack track = this.timelineManager.GetTrack(parameter);

                // When ParentKeyframeId is Guid.Empty, a new keyframe is built at the given time
                // and value; otherwise an alias clone of the parent gets the new id, time and
                // value.
                if (dto.ParentKeyframeId == Guid.Empty)
                {
                    new KeyFrameBuilder().AddKeyFrame(track, dto.Time, dto.Value).SetUid(dto.UniqueId);
                    
                }
                else
                {
                    Keyframe parentKeyframe = track.RawKeyFrames.Where(pkf => pkf.UniqueId == dto.ParentKeyframeId).FirstOrDefault();
                    // If no keyframe matches the parent id, nothing is added, yet the command
                    // still invalidates and reports success.
                    if (parentKeyframe != null)
                    {
                        Keyframe keyframe = parentKeyframe.CloneAlias();
                        keyframe.SetUid(dto.UniqueId);
                        keyframe.Time = dto.Time;
                        keyframe.RawValue = dto.Value;
                    }
                }
                
                this.timelineManager.Invalidate();
                return RuntimeCommandResult.SuccessResult;
            });
        }

        /// <summary>
        /// Moves a keyframe to a new time; when the parameter has no track, the command returns an
        /// error result instead of throwing.
        /// </summary>
        public IRuntimeCommand MoveKeyframe(OffsetObjectArray objectData)
        {
            TimelineDescriptorDTOs.MoveKeyframe dto = objectData.MoveTimelineKeyFrameDescriptor();

            return new RuntimeCommand<AbstractPatch>(dto.PatchId, patch =>
            {
                Node node = (Node) patch.FindNode(dto.NodeId);
                INodeParameter parameter = node.FindParameter(dto.ParameterName);
                ITrack track = this.timelineManager.GetTrack(parameter);
                if (track != null)
                {
                    // First throws InvalidOperationException when the track has no keyframe with
                    // this id.
                    Keyframe keyFrame = track.RawKeyFrames.Where(k => k.UniqueId == dto.UniqueId).First();
                    float t = dto.Time;
                    keyFrame.Time = t;
                    this.timelineManager.Invalidate();
                    return RuntimeCommandResult.SuccessResult;
                }
                else
                {
                    return RuntimeCommandResult.ErrorResult("key frame move error");
                }
                
            });
        }


        /// <summary>
        /// Overwrites the raw value of one keyframe found by unique id, leaving its time and
        /// interpolation as they are.
        /// </summary>
        public IRuntimeCommand KeyframeValue(OffsetObjectArray objectData)
        {
            TimelineDescriptorDTOs.SetKeyframeValue dto = objectData.TimelineKeyFrameValueDescriptor();

            return new RuntimeCommand<AbstractPatch>(dto.PatchId, patch =>
            {
                Node node = (Node)patch.FindNode(dto.NodeId);
                INodeParameter parameter = node.FindParameter(dto.ParameterName);
                ITrack track = this.timelineManager.GetTrack(parameter);

                if (track != null)
                {
                    Keyframe keyFrame = track.RawKeyFrames.Where(k => k.UniqueId == dto.UniqueId).First();
                    keyFrame.RawValue = dto.Value;
                    this.timelineManager.Invalidate();
                    return RuntimeCommandResult.SuccessResult;
                }
                else
                {
                    return RuntimeCommandResult.ErrorResult("key frame value error");
                }
         
            });
        }

        /// <summary>
        /// Sets interpolation and ease mode together from integer codes.
        /// </summary>
        public IRuntimeCommand KeyframeInterpolation(OffsetObjectArray objectData)
        {
            TimelineDescriptorDTOs.SetKeyFrameInterpolation dto = objectData.TimelineKeyFrameInterpolationDescriptor();

            return new RuntimeCommand<AbstractPatch>(dto.PatchId, patch =>
            {
                Node node = (Node)patch.FindNode(dto.NodeId);
                INodeParameter parameter = node.FindParameter(dto.ParameterName);
                ITrack track = this.timelineManager.GetTrack(parameter);

                if (track != null)
                {
                    Keyframe keyFrame = track.RawKeyFrames.Where(k => k.UniqueId == dto.UniqueId).First();
                    // The integer codes are cast straight to the enums without a range check, so
                    // an unknown code is stored as it is.
                    keyFrame.Interpolation = (KeyframeInterpolation)dto.Interpolation;
                    keyFrame.EaseMode = (KeyFrameEaseMode)dto.Ease;
                    this.timelineManager.Invalidate();
                    return RuntimeCommandResult.SuccessResult;
                }
                else
                {
                    return RuntimeCommandResult.ErrorResult("key frame interpolation error");
                }
            });
        }

        /// <summary>
        /// Removes a keyframe by unique id from the track of the addressed parameter.
        /// </summary>
        public IRuntimeCommand DeleteKeyframe(OffsetObjectArray objectData)
        {
            TimelineDescriptorDTOs.DeleteKeyframe dto = objectData.DeleteTimeLineKeyFrameDescriptor();

            return new RuntimeCommand<AbstractPatch>(dto.PatchId, patch =>
            {
                // The node id and parameter name are read straight from message positions 0 and 1
                // as a Guid and a string; FirstOrDefault gives a null parameter when no name
                // matches.
                Node node = (Node)patch.FindNode(objectData.As<Guid>(0));
                INodeParameter parameter = (INodeParameter)node.Parameters.Where(p => p.Name == objectData.As<string>(1)).FirstOrDefault();
                ITrack track = this.timelineManager.GetTrack(parameter);

                if (track != null)
                {
                    Keyframe keyFrame = track.RawKeyFrames.Where(k => k.UniqueId == dto.UniqueId).First();
                    track.RemoveKeyFrame(keyFrame);
                    this.timelineManager.Invalidate();
                    return RuntimeCommandResult.SuccessResult;
                }
                else
                {
                    return RuntimeCommandResult.ErrorResult("Delete key frame error");
                }
            });
        }

        /// <summary>
        /// Sets one Bezier handle of a keyframe to a knot built from the given time and value.
        /// </summary>
        public IRuntimeCommand KeyframeHandle(OffsetObjectArray objectData)
        {
            TimelineDescriptorDTOs.SetKeyFrameHandleValue dto = objectData.SetHandleKeyFrameDescriptor();

            return new RuntimeCommand<AbstractPatch>(dto.PatchId, patch =>
            {
                Node node = (Node)patch.FindNode(dto.NodeId);
                INodeParameter parameter = node.FindParameter(dto.ParameterName);
                ITrack track = this.timelineManager.GetTrack(parameter);

                if (track != null)
                {
                    var keyFrame = track.RawKeyFrames.Where(k => k.UniqueId == dto.UniqueId).First();

                    // Only float temporal Bezier keyframes have handles; other keyframe types are
                    // left unchanged, but the command still invalidates and succeeds.
                    if (keyFrame is TemporalBezierKeyframe<float>)
                    {
                        var bezierKeyframe = (TemporalBezierKeyframe<Single>)keyFrame;

                        // Left greater than zero picks the left handle, and zero or a negative
                        // value sets the right one; for example, Left = 1 updates LeftHandle and
                        // Left = 0 updates RightHandle.
                        if (dto.Left > 0)
                        {
                            // dto.Value is cast to float to fit the knot's type.
                            bezierKeyframe.LeftHandle = new BezierKnot<float>(dto.Time, (float)dto.Value);
                        }
                        else
                        {
                            bezierKeyframe.RightHandle = new BezierKnot<float>(dto.Time, (float)dto.Value);
                        }
                    }
                    
                    this.timelineManager.Invalidate();
                    return RuntimeCommandResult.SuccessResult;
                }
                else
                {
                    return RuntimeCommandResult.ErrorResult("key frame interpolation error");
                }
            });
        }
    }
}
