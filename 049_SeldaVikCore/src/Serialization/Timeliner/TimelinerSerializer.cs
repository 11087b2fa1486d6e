/*
 * Defines the JSON records for a timeline (groups, rulers and a nested list of bezier, step and
 * composite tracks) and a loader that deserializes them with Json.NET and rebuilds runtime tracks.
 * There are two load paths: one binds top-level tracks to node parameters or pins in the project's
 * patch graph, the other adds them as clips to the groups of a clip manager. Both walk a track
 * list in the same order, bezier tracks, then step tracks, then composite tracks, recursing into
 * composites. Top-level tracks are created by registration, tracks inside a composite are looked
 * up by name among the composite's existing children, and each one is then filled with keyframes
 * and display settings.
 */
using System;
using Newtonsoft.Json;
using SharpDX;
using SeldaVik.Core.Serialization;
using System.Linq;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Application;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.API;
using SeldaVik.Core;

namespace SeldaVik.Core.Serialization.Timeliner
{
	/// <summary>
	/// TypeName selects the value type on the clip path ("vector2", "vector3" or "color4");
	/// TrackList holds the children, which are matched by Name when loaded.
	/// </summary>
	public class CompositeTrackDTO
	{
		public string TypeName;
		public TrackCommonDataDTO CommonData;
		public bool IsCollapsed;
		
		public TrackListDTO TrackList;
		
		public CompositeTrackDTO()
		{
			TypeName = "";
			CommonData = new TrackCommonDataDTO();
		}
	}
	
	/// <summary>
	/// When LeftTime is positive, FillFloatBezierTrack treats the two time/handle pairs as offsets
	/// from the key; otherwise it uses them as absolute knot positions.
	/// </summary>
	public class FloatBezierKeyFrameDTO
	{
		public KeyframeCommonDataDTO CommonData;
		public float Value;
		public float LeftTime;
		public float LeftHandle;
		public float RightTime;
		public float RightHandle;
		public bool NoInterpolation;
		
		public FloatBezierKeyFrameDTO()
		{
			CommonData = new KeyframeCommonDataDTO();
		}
	}
	
	public class FloatBezierTrackDTO
	{
		public TrackCommonDataDTO CommonData;
		public FloatBezierKeyFrameDTO[] Keyframes;
		public float SmoothAmount;
		
		public FloatBezierTrackDTO()
		{
			CommonData = new TrackCommonDataDTO();
		}
	}
	
	public class KeyframeCommonDataDTO
	{
		public float Time;
		
		public bool HasParent;
		public int ParentIndex;
	}
	
	/// <summary>
	/// Value is stored as text and converted to the track's value type by the deserializer chosen
	/// from StepTrackDTO.TypeName.
	/// </summary>
	public class StepKeyframeDTO
	{
		public KeyframeCommonDataDTO CommonData;
		public string Value;
		
		public StepKeyframeDTO()
		{
			CommonData = new KeyframeCommonDataDTO();
			Value = "";
		}
	}
	
	/// <summary>
	/// Only "string", "int" and "bool" produce a track; a step track with any other TypeName is
	/// skipped by every loader.
	/// </summary>
	public class StepTrackDTO
	{
		public string TypeName;
		public TrackCommonDataDTO CommonData;
		public StepKeyframeDTO[] Keyframes;
		
		public StepTrackDTO()
		{
			CommonData = new TrackCommonDataDTO();
			Keyframes = new StepKeyframeDTO[0];
		}
	}
	
	/// <summary>
	/// BPM, MaxTime and Rulers are applied only by the timeline load path; Groups are turned into
	/// clip groups only by the clip load path.
	/// </summary>
	public class TimelineDTO
	{
		public float MaxTime;
		public int BPM;
		public float[] Rulers;

		public TrackGroupDTO[] Groups;
		public TrackListDTO TrackList;
	}
	
	/// <summary>
	/// PatchId and NodeId locate the patch and node a track binds to; on the clip path PatchId
	/// selects the group and NodeId becomes the clip's id. Name identifies a child inside a
	/// composite, and ParameterName names the parameter or pin.
	/// </summary>
	public class TrackCommonDataDTO
	{
		public System.Guid PatchId;
		public System.Guid NodeId;
		public System.Guid Id;
		public string Name;
		public int Order;
		
		public string ParameterName;
		
		public bool Looped;
		public bool ShowDetails;
		public int DetailsHeight;
		
		public TrackRangeDTO[] Ranges;
	}
	
	public class TrackGroupDTO
	{
		public System.Guid Id;
		public string Name;
		public bool IsCollapsed;
	}
	
	/// <summary>
	/// The loaders read the Length of all three arrays, so each array must be present whenever the
	/// list itself is.
	/// </summary>
	public class TrackListDTO
	{
		public FloatBezierTrackDTO[] BezierTracks;
		public CompositeTrackDTO[] CompositeTracks;
		public StepTrackDTO[] StepTracks;
	}
	
	public class TrackRangeDTO
	{
		public float StartTime;
		public float EndTime;
	}
	
	public static class TimelineLoader
	{
		/// <summary>
		/// The clip's data type is typeof(TValue), e.g. int for an "int" step track, and the
		/// created or found StepTrack&lt;TValue&gt; is filled with keyframes parsed by
		/// deserializer.
		/// </summary>
		static void LoadStepClip<TValue>(ClipManagerBase clipManager, StepTrackDTO trackDTO, CompositeTrack parentTrack, Func<string, TValue> deserializer)
		{
			FillStepTrack(LoadOrRegisterClip<StepTrack<TValue>>(clipManager, typeof(TValue), trackDTO.CommonData, parentTrack), trackDTO, deserializer);
		}
		
		static void LoadFloatBezierClip(ClipManagerBase clipManager, FloatBezierTrackDTO trackDTO, CompositeTrack parentTrack)
		{
			FillFloatBezierTrack(LoadOrRegisterClip<FloatBezierTrack>(clipManager, typeof(float), trackDTO.CommonData, parentTrack), trackDTO);
		}
		
		/// <summary>
		/// The display settings are applied before the children load. A DetailsHeight below 10 is
		/// raised to 10, e.g. 0 becomes 10, and the children are then resolved by name inside this
		/// track.
		/// </summary>
		static void LoadCompositeClip(ClipManagerBase clipManager, Type dataType, CompositeTrackDTO trackDTO, CompositeTrack parentTrack)
		{
			var track = LoadOrRegisterClip<CompositeTrack>(clipManager, dataType, trackDTO.CommonData, parentTrack);
			
			track.IsCollapsed = trackDTO.IsCollapsed;
			track.Details.ShowDetails = trackDTO.CommonData.ShowDetails;
			track.Details.DetailsHeight = System.Math.Max(trackDTO.CommonData.DetailsHeight, 10);
			track.Looped = trackDTO.CommonData.Looped;
			
			LoadClipChildList(clipManager, trackDTO.TrackList, track);
		}
		
		/// <summary>
		/// Loads a composite's children on the clip path with the same type-name rules as
		/// LoadClipList; trackList must not be null here.
		/// </summary>
		static void LoadClipChildList(ClipManagerBase clipManager, TrackListDTO trackList, CompositeTrack parentTrack)
		{
			for(int i=0; i<trackList.BezierTracks.Length; i++)
			{
				LoadFloatBezierClip(clipManager, trackList.BezierTracks[i], parentTrack);
			}
			
			for(int i=0; i<trackList.StepTracks.Length; i++)
			{
				var trackDTO = trackList.StepTracks[i];
				// The checks are separate ifs, but a name can match at most one of them; for
				// "bool" the text "1" reads as true and any other text as false.
				if(trackDTO.TypeName == "string")
				{
					LoadStepClip<string>(clipManager, trackDTO, parentTrack, s => s);
				}
				if(trackDTO.TypeName == "int")
				{
					// int.Parse throws on text that is not an integer.
					LoadStepClip<int>(clipManager, trackDTO, parentTrack, integ => int.Parse(integ));
				}
				if(trackDTO.TypeName == "bool")
				{
					LoadStepClip<bool>(clipManager, trackDTO, parentTrack, b => b == "1");
				}
			}
			
			for(int i=0; i<trackList.CompositeTracks.Length; i++)
			{
				// An unknown TypeName leaves compType null, and that null is passed on as the
				// clip's data type.
				Type compType = null;
				
				CompositeTrackDTO track = trackList.CompositeTracks[i];
				if(track.TypeName == "vector2")
				{
					compType = typeof(SharpDX.Vector2);
				}
				if(track.TypeName == "vector3")
				{
					compType = typeof(SharpDX.Vector3);
				}
				if(track.TypeName == "color4")
				{
					compType = typeof(SharpDX.Color4);
				}
				LoadCompositeClip(clipManager, compType, track, parentTrack);
			}
		}
		
		/// <summary>
		/// Entry point for the clip path's top-level list, so a null list loads nothing. Each call
		/// passes a null parent, so every track here is added to its group rather than looked up.
		/// </summary>
		static void LoadClipList(ClipManagerBase clipManager, TrackListDTO trackList, CompositeTrack parentTrack)
		{
			if(trackList == null) return;
			
			for(int i=0; i<trackList.BezierTracks.Length; i++)
			{
				LoadFloatBezierClip(clipManager, trackList.BezierTracks[i], parentTrack);
			}
			
			for(int i=0; i<trackList.StepTracks.Length; i++)
			{
				var trackDTO = trackList.StepTracks[i];
				if(trackDTO.TypeName == "string")
				{
					LoadStepClip<string>(clipManager, trackDTO, parentTrack, s => s);
				}
				if(trackDTO.TypeName == "int")
				{
					LoadStepClip<int>(clipManager, trackDTO, parentTrack, integ => int.Parse(integ));
				}
				if(trackDTO.TypeName == "bool")
				{
					LoadStepClip<bool>(clipManager, trackDTO, parentTrack, b => b == "1");
				}
			}
			
			for(int i=0; i<trackList.CompositeTracks.Length; i++)
			{
				Type compType = null;
				
				CompositeTrackDTO track = trackList.CompositeTracks[i];
				if(track.TypeName == "vector2")
				{
					compType = typeof(SharpDX.Vector2);
				}
				if(track.TypeName == "vector3")
				{
					compType = typeof(SharpDX.Vector3);
				}
				if(track.TypeName == "color4")
				{
					compType = typeof(SharpDX.Color4);
				}
				LoadCompositeClip(clipManager, compType, trackList.CompositeTracks[i], parentTrack);
			}
		}
		
		
		/// <summary>
		/// The patch is found by comparing PatchId with the root patch first and otherwise
		/// searching the tree recursively. An unknown patch, node, or parameter/pin name yields
		/// default(TTrack), which is null when TTrack is a class.
		/// </summary>
		static TTrack RegisterAndGetTrack<TTrack>(Project project, TrackCommonDataDTO commonData, IVersionRenamer versionRenamer) where TTrack : ITrack
		{
			IPatch parent = null;
			if(project.MainGraph.RootPatch.Id == commonData.PatchId)
			{
				parent = project.MainGraph.RootPatch;;
			}
			else
			{
				if(project.MainGraph.RootPatch.FindPatchRecursive(commonData.PatchId) == null)
				{
					return default(TTrack);
				}
				parent = project.MainGraph.RootPatch.FindPatchRecursive(commonData.PatchId).AsPatch().Patch;
			}
				
			if(parent != null || commonData.PatchId == Guid.Empty)
			{
				Node node = (Node)parent.FindNode(commonData.NodeId);
				if(node != null)
				{
					string parameterName = commonData.ParameterName;
					// The stored name is passed through versionRenamer together with the node's
					// system name, so a track saved under a renamed pin can still bind.
					parameterName = versionRenamer.GetPinName(node.Metadata.SystemName, parameterName);
						
					// Node parameters are tried first; only when none matches is the name looked
					// up as a pin, whose raw instance is registered as a data sink.
					var parameter = node.NodeContainer.GetParameter(parameterName);
					if(parameter != null)
					{
						HierarchyItem[] hierarchy = PatchHierarchyHelper.BuildHierarchy(project, node);
						return (TTrack)(project.Timeline.RegisterTrack(hierarchy, node, parameter));
					}
					else
					{
						var pin = node.FindPin(parameterName);
						if(pin != null)
						{
							HierarchyItem[] hierarchy = PatchHierarchyHelper.BuildHierarchy(project, node);
							return (TTrack)(project.Timeline.RegisterTrack(hierarchy, node, (IDataSinkPinInstance)pin.RawInstance));
						}
					}
				}
			}
			return default(TTrack);
		}
		
		/// <summary>
		/// Searches the composite's direct children by Name in a linear pass; the first match wins,
		/// so with duplicate names the earliest child is returned, and no match gives default.
		/// </summary>
		static TTrack FindClipInComposite<TTrack>(CompositeTrack parentTrack, string name) where TTrack: ITrack
		{
			for(int i=0; i<parentTrack.Tracks.Count; i++)
			{
				if(parentTrack.Tracks[i].Name == name)
				{
					return (TTrack)parentTrack.Tracks[i];
				}
			}
			return default(TTrack);
		}
		
		
		/// <summary>
		/// A null parent means a top-level track, which is registered on the project timeline. A
		/// non-null parent means the track is looked up by name inside that composite and nothing
		/// new is registered.
		/// </summary>
		static TTrack LoadOrRegisterTrack<TTrack>(Project project, TrackCommonDataDTO commonData, CompositeTrack parentTrack, IVersionRenamer versionRenamer) where TTrack: ITrack
		{
			if(parentTrack == null)
			{
				return RegisterAndGetTrack<TTrack>(project, commonData, versionRenamer);
			}
			return FindClipInComposite<TTrack>(parentTrack, commonData.Name);
		}
		
		/// <summary>
		/// The clip's id comes from NodeId, and its name falls back to "Track" when none is stored.
		/// The group is found by PatchId with First, which throws InvalidOperationException when no
		/// group has that id, so groups must exist before tracks are added.
		/// </summary>
		static TTrack RegisterAndGetClip<TTrack>(ClipManagerBase clipManager, Type dataType, TrackCommonDataDTO commonData) where TTrack: ITrack
		{
			var uid = commonData.NodeId;
			var name = commonData.Name == null ? "Track" : commonData.Name;
			
			var parentGroup = clipManager.Timeline.Groups.Where(g => g.GroupId == commonData.PatchId).First();
			return (TTrack)clipManager.AddTrack(parentGroup, dataType, () => uid, () => name);
		}
		
		static TTrack LoadOrRegisterClip<TTrack>(ClipManagerBase clipManager, Type dataType, TrackCommonDataDTO commonData, CompositeTrack parentTrack) where TTrack: ITrack
		{
			if(parentTrack == null)
			{
				return RegisterAndGetClip<TTrack>(clipManager, dataType, commonData);
			}
			return FindClipInComposite<TTrack>(parentTrack, commonData.Name);
		}
		
		/// <summary>
		/// With clear false, the loaded tracks and rulers are added to what the timeline already
		/// holds. A JSON error is logged as two critical messages and ends the load; if clear was
		/// set, the timeline is left empty.
		/// </summary>
		public static void Load(string data, TimelineManagerBase tm, Project project, ILogger logger, bool clear, IVersionRenamer versionRenamer)
		{
			if (clear) 
			{
				tm.Timeline.Clear ();
			}
			
			TimelineDTO timelineDTO;
			try
			{
				timelineDTO = JsonConvert.DeserializeObject<TimelineDTO>(data);
			}
			catch(Exception e)
			{
				logger.Log(NotificationSeverity.Critical, "Could not load timeliner");
				logger.Log(NotificationSeverity.Critical, e.Message);
				return;
			}
			
			tm.Timeline.BPM = timelineDTO.BPM;
			tm.Timeline.MaxTime = timelineDTO.MaxTime;
			
			LoadTrackList(project, timelineDTO.TrackList, null, versionRenamer);
			if(timelineDTO.Groups != null)
			{
				foreach(var tg in tm.Timeline.Groups)
				{
					var groupDTO = timelineDTO.Groups.Where(g => tg.GroupId == g.Id).FirstOrDefault();
				}
			}
			
			// Rulers are optional: a missing array adds none, otherwise each value is added in
			// stored order.
			if(timelineDTO.Rulers != null)
			{
				foreach(var ruler in timelineDTO.Rulers)
				{
					tm.Timeline.AddRuler(ruler);
				}
			}
		}
		
		/// <summary>
		/// Clears the clip timeline every time, then creates the groups before the tracks, because
		/// RegisterAndGetClip looks up each top-level clip's group by PatchId. A JSON error is
		/// logged and leaves the clip timeline empty.
		/// </summary>
		public static void Load(string data, ClipManagerBase clipManager, Project project, ILogger logger)
		{
			clipManager.Timeline.Clear ();
			
			TimelineDTO timelineDTO;
			try
			{
				timelineDTO = JsonConvert.DeserializeObject<TimelineDTO>(data);
			}
			catch(Exception e)
			{
				logger.Log(NotificationSeverity.Critical, "Could not load clips");
				logger.Log(NotificationSeverity.Critical, e.Message);
				return;
			}
		
			foreach(var groupDTO in timelineDTO.Groups)
			{
				var uid = groupDTO.Id;
				var name = groupDTO.Name;
				// uid and name are locals of this iteration, so each lambda returns this group's
				// values.
				var group = clipManager.Timeline.AddGroup(() => uid, () => name);
				group.IsCollapsed = groupDTO.IsCollapsed;
			}
			
			LoadClipList(clipManager, timelineDTO.TrackList, null);
		}
		
		/// <summary>
		/// A null track, from an unresolved registration or name lookup, is skipped. Keyframes are
		/// converted in stored order and handed to the track in a single AddKeyFrames call.
		/// </summary>
		static void FillStepTrack<TValue>(StepTrack<TValue> stepTrack, StepTrackDTO trackDTO, Func<string, TValue> deserializer)
		{
			if(stepTrack == null) return;
			
			stepTrack.Details.ShowDetails = trackDTO.CommonData.ShowDetails;
			stepTrack.Details.DetailsHeight = System.Math.Max(trackDTO.CommonData.DetailsHeight, 10);
			stepTrack.Looped = trackDTO.CommonData.Looped;
			
			Keyframe<TValue>[] keyframes = new Keyframe<TValue>[trackDTO.Keyframes.Length];
			for(int i=0; i<trackDTO.Keyframes.Length; i++)
			{
				StepKeyframeDTO dto = trackDTO.Keyframes[i];
				keyframes[i] = new Keyframe<TValue>(dto.CommonData.Time, deserializer(dto.Value));
			}
			stepTrack.AddKeyFrames(keyframes);
		}
		
		/// <summary>
		/// Sets smoothing, the details height (at least 10) and looping before any keyframes are
		/// built.
		/// </summary>
		static void FillFloatBezierTrack(FloatBezierTrack bezierTrack, FloatBezierTrackDTO trackDTO)
		{
			if(bezierTrack == null) return;
			
			bezierTrack.SmoothAmount = trackDTO.SmoothAmount;
			
			bezierTrack.Details.ShowDetails = trackDTO.CommonData.ShowDetails;
			bezierTrack.Details.DetailsHeight = System.Math.Max(trackDTO.CommonData.DetailsHeight, 10);
			bezierTrack.Looped = trackDTO.CommonData.Looped;
			
			FloatBezierKeyframe[] keyframes = new FloatBezierKeyframe[trackDTO.Keyframes.Length];
			for(int i=0; i<trackDTO.Keyframes.Length; i++)
			{
				FloatBezierKeyFrameDTO dto = trackDTO.Keyframes[i];
				
				// LeftTime alone decides the form. A positive value means the handles are relative
				// and become absolute knots by subtraction, e.g. Time 2, Value 1, LeftTime 0.5 and
				// LeftHandle 0.2 give a left knot at (1.5, 0.8); the right knot uses the same
				// subtraction with RightTime and RightHandle.
				if(dto.LeftTime > 0)
				{
					keyframes[i] = new FloatBezierKeyframe(
						dto.CommonData.Time, 
						dto.Value, 
						new FloatBezierKnot(dto.CommonData.Time-dto.LeftTime, dto.Value-dto.LeftHandle),
						new FloatBezierKnot(dto.CommonData.Time-dto.RightTime, dto.Value-dto.RightHandle));
						
					keyframes[i].NoInterpolation = dto.NoInterpolation;
				}
				else
				{
					// With LeftTime zero or negative, the four stored numbers are used as the
					// knots unchanged.
					keyframes[i] = new FloatBezierKeyframe(
						dto.CommonData.Time, 
						dto.Value, 
						new FloatBezierKnot(dto.LeftTime, dto.LeftHandle), 
						new FloatBezierKnot(dto.RightTime, dto.RightHandle));
						
					keyframes[i].NoInterpolation = dto.NoInterpolation;
				}
			}
			bezierTrack.AddKeyFrames(keyframes);
		}
		
		
		/// <summary>
		/// Counterpart of LoadStepClip on the project path: the track comes from
		/// LoadOrRegisterTrack and is then filled.
		/// </summary>
		static void LoadStepTrack<TValue>(SeldaVik.Core.Application.Project project, StepTrackDTO trackDTO, SeldaVik.Runtime.Timeliner.CompositeTrack parentTrack, Func<string, TValue> deserializer, IVersionRenamer versionRenamer)
		{
			
			FillStepTrack(LoadOrRegisterTrack<StepTrack<TValue>>(project, trackDTO.CommonData, parentTrack, versionRenamer), trackDTO, deserializer);
		}
		
		static void LoadFloatBezierTrack(Project project, FloatBezierTrackDTO trackDTO, CompositeTrack parentTrack, IVersionRenamer versionRenamer)
		{
			FillFloatBezierTrack(LoadOrRegisterTrack<FloatBezierTrack>(project, trackDTO.CommonData, parentTrack, versionRenamer), trackDTO);
		}
		
		/// <summary>
		/// When the composite cannot be resolved, the method returns before applying any settings,
		/// so its whole child list is skipped as well.
		/// </summary>
		static void LoadCompositeTrack(Project project, CompositeTrackDTO trackDTO, CompositeTrack parentTrack, IVersionRenamer versionRenamer)
		{
			var track = LoadOrRegisterTrack<CompositeTrack>(project, trackDTO.CommonData, parentTrack, versionRenamer);
			if(track == null){
				return;
			}
			
			track.IsCollapsed = trackDTO.IsCollapsed;
			
			track.Details.ShowDetails = trackDTO.CommonData.ShowDetails;
			track.Details.DetailsHeight = System.Math.Max(trackDTO.CommonData.DetailsHeight, 10);
			
			track.Looped = trackDTO.CommonData.Looped;
			
			LoadTrackList(project, trackDTO.TrackList, track, versionRenamer);
		}
		
		/// <summary>
		/// Called with a null parent for the top level and with the composite for each composite's
		/// children. Step tracks still use TypeName to choose string, int or bool parsing, while
		/// composites here need no type mapping.
		/// </summary>
		static void LoadTrackList(Project project, TrackListDTO trackList, CompositeTrack parentTrack, IVersionRenamer versionRenamer)
		{
			if(trackList == null) return;
			
			for(int i=0; i<trackList.BezierTracks.Length; i++)
			{
				LoadFloatBezierTrack(project, trackList.BezierTracks[i], parentTrack, versionRenamer);
			}
			
			for(int i=0; i<trackList.StepTracks.Length; i++)
			{
				var trackDTO = trackList.StepTracks[i];
				if(trackDTO.TypeName == "string")
				{
					LoadStepTrack<string>(project, trackDTO, parentTrack, s => s, versionRenamer);
				}
				if(trackDTO.TypeName == "int")
				{
					LoadStepTrack<int>(project, trackDTO, parentTrack, integ => int.Parse(integ), versionRenamer);
				}
				if(trackDTO.TypeName == "bool")
				{
					LoadStepTrack<bool>(project, trackDTO, parentTrack, b => b == "1", versionRenamer);
				}
			}
			
			for(int i=0; i<trackList.CompositeTracks.Length; i++)
			{
				LoadCompositeTrack(project, trackList.CompositeTracks[i], parentTrack, versionRenamer);
			}
		}
	}
}
