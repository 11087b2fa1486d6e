/*
 * Defines three compute modifier nodes that differ only in the overrides they give
 * AbstractComputeLibraryModifierNode: a shader host name, flags for direction, operator and
 * predicate, and PerVertex false for all three. FaceWeight binds one face weight buffer, picked by
 * its Channel Index parameter, for writing before the shader runs, and does nothing afterwards.
 * ApplyPredicate and Bevel bind nothing extra before the shader. After the modify step, both
 * refresh the geometry's dispatchers and then swap its index buffers.
 */
using SeldaVik.Patches.DX11;
using System;

namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
	[SeldaVik.API.DX11.SceneGraphNode(Name = "FaceWeight", Category = "Modifiers", SubCategory = "Compute", SystemName = "flt.dx11.sg.csmod.faceweight")]
	public class FaceWeightModifierNode : AbstractComputeLibraryModifierNode
	{
		SeldaVik.API.INodeParameter<int> channel;
		
		protected override void Initialized()
		{
			// Channel 0 is the default, so a new node targets the first face weight buffer of the
			// geometry's index data.
			this.channel = this.Container.CreateParameter<int>("Channel Index", 0);
		}

		protected override string ShaderHostName
		{
			get
			{
				return "ComputeFaceWeight";
			}
		}

		protected override bool AllowDirection
		{
			get
			{
				return true;
			}
		}

		protected override bool AllowOperator
		{
			get
			{
				return true;
			}
		}

		protected override bool AllowPredicate
		{
			get
			{
				return false;
			}
		}


		protected override void PrepareShader(SeldaVik.DX11.SceneGraph.IComputeGeometryObject geometry)
		{
			// The weight buffer comes from Indices, not Vertices, and is bound through its
			// unordered view so the shader can write it; with Channel Index 2 the third face
			// weight buffer is the target.
			this.ShaderInstance.SetBySemantic("RWFACEWEIGHTBUFFER", geometry.Geometry.Indices.GetWeightBuffer(this.channel.Value).UnorderedView);
		}

		/// <summary>
		/// No dispatcher refresh or index buffer swap follows here, unlike the other two nodes,
		/// since only a weight buffer was bound.
		/// </summary>
		protected override void OnAfterModify(SeldaVik.DX11.SceneGraph.IComputeGeometryObject parent)
		{
		}

		protected override bool PerVertex
		{
			get
			{
				return false;
			}
		}
	}

	[SeldaVik.API.DX11.SceneGraphNode(Name = "ApplyPredicate", Category = "Modifiers", SubCategory = "Compute", SystemName = "flt.dx11.sg.csmod.predicate")]
	public class PredicateCSModifierNode : AbstractComputeLibraryModifierNode
	{
		protected override void Initialized()
		{
			
		}

		protected override string ShaderHostName
		{
			get { return "ApplyPredicate"; }
		}

		protected override bool AllowDirection
		{
			get { return false; }
		}

		protected override bool AllowOperator
		{
			get
			{
				return false;
			}
		}

		protected override bool AllowPredicate
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Of the three nodes, only this one overrides DefaultDisplace, and it returns true.
		/// </summary>
		protected override bool DefaultDisplace
		{
			get
			{
				return true;
			}
		}

		protected override void PrepareShader(SeldaVik.DX11.SceneGraph.IComputeGeometryObject geometry)
		{
		}

		protected override void OnAfterModify(SeldaVik.DX11.SceneGraph.IComputeGeometryObject parent)
		{
			// After the shader has run, the dispatchers are updated with the render context before
			// the index buffers are swapped; Bevel repeats these two calls in the same order.
			parent.Geometry.UpdateDispatchers(this.RenderContext);
			parent.Geometry.SwapIndexBuffers();
		}

		protected override bool PerVertex
		{
			get { return false; }
		}
	}

	[SeldaVik.API.DX11.SceneGraphNode(Name = "Bevel", Category = "Modifiers", SubCategory = "Compute", SystemName = "flt.dx11.sg.csmod.bevel")]
	public class BevelCSModifierNode : AbstractComputeLibraryModifierNode
	{
		protected override void Initialized()
		{
			
		}

		protected override string ShaderHostName
		{
			get { return "Bevel"; }
		}

		protected override bool AllowDirection
		{
			get { return false; }
		}

		protected override bool AllowOperator
		{
			get
			{
				return true;
			}
		}

		protected override bool AllowPredicate
		{
			get
			{
				return true;
			}
		}

		protected override void PrepareShader(SeldaVik.DX11.SceneGraph.IComputeGeometryObject geometry)
		{
		}

		protected override void OnAfterModify(SeldaVik.DX11.SceneGraph.IComputeGeometryObject parent)
		{
			parent.Geometry.UpdateDispatchers(this.RenderContext);
			parent.Geometry.SwapIndexBuffers();
		}

		protected override bool PerVertex
		{
			get { return false; }
		}
	}
}
