/*
 * Tracks the compute modifier objects attached to a scene-graph container, with one slot for an
 * in-place modifier and a list for all the others. The container's sink reports connections and
 * disconnections and can ask whether a connection is allowed. A second in-place modifier is
 * refused while the slot is taken. Apply runs the in-place modifier first and then the others in
 * connection order, handing each of them the in-place one.
 */
namespace SeldaVik.Core.DX11.Rendering
{
	using FeralTic.DX11;
	using FeralTic.DX11.Resources;
	using SeldaVik.API.DX11;
	using SeldaVik.DX11.SceneGraph;
	using SharpDX;
	using System.Collections.Generic;
	
	public class ComputeModifierHandler
	{
		private IComputeModifierObject inplace;
		private List<IComputeModifierObject> modifiers = new List<IComputeModifierObject>();
		public ComputeModifierHandler(ISceneGraphNodeContainer container,bool bindrequest=true)
		{
			container.AddHandler<IComputeModifierObject>(true);
			container.Sink.SubObjectConnected += ObjectConnected;
			container.Sink.SubObjectDisconnected += ObjectDisconnected;
			// Without this hook, a second in-place modifier is not refused and simply replaces the
			// first in ObjectConnected.
			if (bindrequest)
			{
				container.Sink.SubObjectConnectionRequest += this.SubObjectConnectionRequest;
			}
		}
		public bool SubObjectConnectionRequest(object instance)
		{
			// Objects of any other type are accepted without checks.
			if (instance is IComputeModifierObject)
			{
				IComputeModifierObject geometryobject = (IComputeModifierObject)instance;
				if (geometryobject.IsInPlace)
					return (this.inplace == null);
				else
					return true;
			}
			else
				return true;
		}
		private void ObjectConnected(object instance)
		{
			if (instance is IComputeModifierObject)
			{
				IComputeModifierObject pc = (IComputeModifierObject)instance;
				if (pc.IsInPlace)
				{
					this.inplace = (IComputeModifierObject)instance;
				}
				else
				{
					this.modifiers.Add(pc);
				}
			}
		}
		private void ObjectDisconnected(object instance)
		{
			if (instance is IComputeModifierObject)
			{
				IComputeModifierObject pc = (IComputeModifierObject)instance;
				// Matched by reference; an object that is neither the in-place one nor in the list
				// leaves Remove with nothing to do.
				if (pc == inplace)
				{
					this.inplace = null;
				}
				else
				{
					modifiers.Remove(pc);
				}
			}
		}
		public void Apply(IComputeGeometryObject parent,IComputeModifierObject parentmodifier,SceneGraphSettings settings)
		{
			//In place modifier will be called first
			if(this.inplace!=null)
				this.inplace.Modify(parent,null,settings);
			// With no in-place modifier, each modifier gets null as its second argument.
			this.modifiers.ForEach(m => m.Modify(parent,this.inplace, settings));
		}
	}
}
