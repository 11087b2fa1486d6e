/*
 * Defines the JSON shape of a patch: nodes, nested patches (stored as node records too), groups of
 * node ids and links between node pins, each carrying name/value parameters. Json.NET maps
 * PatchDTO to and from text. Every type offers Clone, and PatchDTO.Clone calls the node, group and
 * link clones, which call ParameterDTO.Clone, so a copy shares no arrays with its source.
 */
using System;
using System.Linq;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Runtime.Graph;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SeldaVik.Core.Serialization.Graph
{
	[JsonObject( Id = "Link")]
	public class LinkDTO
	{
		public System.Guid NodeId1 {get; set;}
		public string PinId1{get; set;}
		public System.Guid NodeId2{get; set;}
		public string PinId2{get; set;}
		
		public ParameterDTO[] Params {get; set;}
		
		public LinkDTO()
		{
			// Params starts as an empty array, so Clone, which projects every parameter, works on
			// a link that never received any.
			Params = new ParameterDTO[0];
		}

		public LinkDTO Clone()
		{
			return new LinkDTO()
			{
				NodeId1 = NodeId1, NodeId2 = NodeId2, PinId1 = PinId1, PinId2 = PinId2,
				Params = Params.Select(p => p.Clone()).ToArray()
			};
		}
	}
	
	[JsonObject( Id = "Node")]
	public class NodeDTO
	{
		public System.Guid Id {get; set;}
		public string Name{get; set;}
		public string SystemName{get; set;}
		public string Category{get; set;}
		
		public string Title{get; set;}
		public int X{get; set;}
		public int Y{get; set;}
		
		public bool Folded {get; set;}
		public bool IsContentVisible { get; set; }
		
		
		public string[] ClosedTypes {get; set;}
		
		public ParameterDTO[] Params {get; set;}
		public ParameterDTO[] Pins {get; set;}

		/// <summary>
		/// A null Pins array becomes an empty array in the copy; ClosedTypes is copied with
		/// ToArray, so the copy gets its own array.
		/// </summary>
		public NodeDTO Clone()
		{
			return new NodeDTO()
			{
				Id = Id,
				Name = Name,
				SystemName = SystemName,
				Category = Category,
				Title = Title,
				X = X,
				Y = Y,
				Folded = Folded,
				IsContentVisible = IsContentVisible,
				ClosedTypes = ClosedTypes.ToArray(),
				Params = Params.Select(p => p.Clone()).ToArray(),
				
				Pins = Pins != null ? Pins.Select(p => p.Clone()).ToArray() : new ParameterDTO[0]
			};
		}
	}
	
	[JsonObject( Id = "Group")]
	public class NodeGroupDTO
	{
		public System.Guid[] NodeIds;
		
		public NodeGroupDTO()
		{
			// Starting empty lets Clone copy a group that was never given node ids.
			NodeIds = new System.Guid[0];
		}

		public NodeGroupDTO Clone()
		{
			return new NodeGroupDTO()
			{
				NodeIds = NodeIds.ToArray()
			};
		}
	}
	
	public class ParameterDTO
	{
		public string Name;
		public string Value;
		public bool IsExposed;

		public ParameterDTO Clone()
		{
			return new ParameterDTO()
			{
				Name = Name,
				Value = Value,
				IsExposed = IsExposed
			};
		}
	}
	
	public class PatchDTO
	{
		[JsonProperty("PatchType")]
		public string PatchType {get; set;}

		[JsonProperty("Version")]
		public string Version {get; set;}
		
		[JsonProperty("Nodes")]
		public NodeDTO[] Nodes {get; set;}
		
		[JsonProperty("Groups")]
		public NodeGroupDTO[] Groups {get; set;}
		
		[JsonProperty("Patches")]
		public NodeDTO[] Patches {get; set;}
		
		[JsonProperty("Links")]
		public LinkDTO[] Links {get; set;}

		/// <summary>
		/// Clone projects all four arrays element by element, so each of them has to be present.
		/// </summary>
		public PatchDTO Clone()
		{
			return new PatchDTO()
			{
				PatchType = PatchType,
				Version = Version,
				Nodes = Nodes.Select(n => n.Clone()).ToArray(),
				Groups = Groups.Select(g => g.Clone()).ToArray(),
				Patches = Patches.Select(n => n.Clone()).ToArray(),
				Links = Links.Select(l => l.Clone()).ToArray()
			};
		}
		
		/// <summary>
		/// indented true produces multi-line Json.NET output, false a single line.
		/// </summary>
		public string AsString(bool indented)
		{
			return JsonConvert.SerializeObject(this, indented ? Formatting.Indented : Formatting.None);
		}
		
		/// <summary>
		/// Text without a Version key deserializes with Version null, which is replaced by "0.5",
		/// so every loaded patch carries a version string; other absent keys stay as Json.NET left
		/// them, arrays included.
		/// </summary>
		public static PatchDTO LoadFromString(string json)
		{
			PatchDTO dto = JsonConvert.DeserializeObject<PatchDTO>(json);
			if(dto.Version == null)
			{
				dto.Version = "0.5";
			}
			return dto;
		}
	}
}
