/*
 * Nodes that split SharpDX vectors into float component pins and join float pins back into 2, 3 or
 * 4 component vectors. Each node creates its pins in AssignContainer, and each Evaluate reads the
 * current sink values and writes the outputs directly, with no state kept between calls. The join
 * nodes give their component sinks initial values of 0, or 1 for W, so unconnected components
 * still produce a defined vector.
 */
using SeldaVik.API;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Interface;

using SharpDX;

namespace SeldaVik.Nodes.Automaton
{
	[AutomatonNode(Name="Vector",Category="3d",SubCategory="Split",SystemName="flt.automaton.3dsplit")]
	public class V3SplitNode:IAutomatonNodeInstance
	{
		GenericDataSinkPin<Vector3> input;
		GenericDataSourcePin<float> x;
		GenericDataSourcePin<float> y;
		GenericDataSourcePin<float> z;
		
		#region INodeInstance<IAutomatonNodeContainer> implementation  
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			input=container.CreateSink<Vector3>("Input");
			x=container.CreateSource<float>("X");
			y=container.CreateSource<float>("Y");
			z=container.CreateSource<float>("Z");
		}

		public void Evaluate()
		{
			// Vector3 is a value type, so the components are read from one copy taken at this
			// point.
			var v=input.Value;
			x.Value=v.X;
			y.Value=v.Y;
			z.Value=v.Z;
		}

		public void Dispose()
		{			
		}
		#endregion
	}
	
	[AutomatonNode(Name="Vector",Category="4d",SubCategory="Split",SystemName="flt.automaton.4dsplit")]
	public class V4SplitNode:IAutomatonNodeInstance
	{
		GenericDataSinkPin<Vector4> input;
		GenericDataSourcePin<float> x;
		GenericDataSourcePin<float> y;
		GenericDataSourcePin<float> z;
		GenericDataSourcePin<float> w;
		
		#region INodeInstance<IAutomatonNodeContainer> implementation  
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			// The input starts as (0,0,0,1), so an unconnected input splits into W = 1 rather than
			// 0.
			input=container.CreateSink("Input",new Vector4(0,0,0,1));
			x=container.CreateSource<float>("X");
			y=container.CreateSource<float>("Y");
			z=container.CreateSource<float>("Z");
			w=container.CreateSource<float>("W");
		}

		public void Evaluate()
		{
			var v=input.Value;
			x.Value=v.X;
			y.Value=v.Y;
			z.Value=v.Z;
			w.Value=v.W;
		}

		public void Dispose()
		{			
		}
		#endregion
	}
	
	[AutomatonNode(Name="Vector",Category="4d",SubCategory="Join",SystemName="flt.automaton.4djoin")]
	public class V4JoinNode:IAutomatonNodeInstance
	{
		GenericDataSinkPin<float> x;
		GenericDataSinkPin<float> y;
		GenericDataSinkPin<float> z;
		GenericDataSinkPin<float> w;
		
		GenericDataSourcePin<Vector4> output;
		
		#region INodeInstance<IAutomatonNodeContainer> implementation  
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			x=container.CreateSink("X",0.0f);
			y=container.CreateSink("Y",0.0f);
			z=container.CreateSink("Z",0.0f);
			// W starts at 1, matching the split node's initial input, so an unconnected W pin
			// yields vectors such as (x, y, z, 1).
			w=container.CreateSink("W",1.0f);
			
			output=container.CreateSource<Vector4>("Output");
		}

		public void Evaluate()
		{
			// A new vector is built on every evaluation from the four current sink values.
			output.Value=new Vector4(x.Value,y.Value,z.Value,w.Value);
		}

		public void Dispose()
		{			
		}
		#endregion
	}
	
	[AutomatonNode(Name="Vector",Category="3d",SubCategory="Join",SystemName="flt.automaton.3djoin")]
	public class V3JoinNode:IAutomatonNodeInstance
	{
		GenericDataSinkPin<float> x;
		GenericDataSinkPin<float> y;
		GenericDataSinkPin<float> z;
		
		GenericDataSourcePin<Vector3> output;
		
		#region INodeInstance<IAutomatonNodeContainer> implementation  
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			// Unconnected components read as 0, so joining only X = 2 gives (2, 0, 0).
			x=container.CreateSink<float>("X",0f);
			y=container.CreateSink<float>("Y",0f);
			z=container.CreateSink<float>("Z",0f);
			output=container.CreateSource<Vector3>("Output");
		}

		public void Evaluate()
		{
			output.Value=new Vector3(x.Value,y.Value,z.Value);
		}

		public void Dispose()
		{			
		}
		#endregion
	}
	
	[AutomatonNode(Name="Vector",Category="2d",SubCategory="Join",SystemName="flt.automaton.2djoin")]
	public class V2JoinNode:IAutomatonNodeInstance
	{
		GenericDataSinkPin<float> x;
		GenericDataSinkPin<float> y;
		
		GenericDataSourcePin<Vector2> output;
		
		#region INodeInstance<IAutomatonNodeContainer> implementation  
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			// As in the 3d join, unconnected X or Y pins contribute 0 to the resulting Vector2.
			x=container.CreateSink<float>("X",0f);
			y=container.CreateSink<float>("Y",0f);
			output=container.CreateSource<Vector2>("Output");
		}

		public void Evaluate()
		{
			output.Value=new Vector2(x.Value,y.Value);
		}

		public void Dispose()
		{			
		}
		#endregion
	}
}
