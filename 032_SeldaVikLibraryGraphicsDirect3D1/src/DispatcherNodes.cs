/*
 * Builds Dispatcher values that hold the thread-group counts for a compute dispatch.
 * CreateDispatcher takes the counts as they are. The other methods pass each element count and
 * group size through MathUtils.iDivUp to get a count per axis, and the Texture3D variant takes its
 * element counts from the size of a volume.
 */
using System;

using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;

using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using SeldaVik.Core.Maths;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class DispatcherNodes
	{
		private Direct3D11GraphicsDevice graphicsDevice;

		public DispatcherNodes(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
			this.graphicsDevice = graphicsDevice;
		}

		[MetadataAttribute("flt.library.graphics.direct3d11.primitives.dispatcher", "Dispatcher", "Direct3D11", SubCategory = "", Author = "devauthor", Help = "")]
		[Operator(false)]
		[IfAnyChangedAttribute]
		public Dispatcher CreateDispatcher(
			int groupX = 1, int groupY = 1, int groupZ = 1)
		{
			// The group counts go into the Int3 unchanged, with no check on their range.
			return new Dispatcher(new Int3(groupX, groupY, groupZ));
		}

		[MetadataAttribute("flt.library.graphics.direct3d11.primitives.dispatcherX", "DispatcherX", "Direct3D11", SubCategory = "", Author = "devauthor", Help = "")]
		[Operator(false)]
		[IfAnyChangedAttribute]
		public Dispatcher CreateDispatcherX(
			int countX = 1, int groupSizeX = 32)
		{
			// Only the X axis is divided. Y and Z are fixed at one group, and the default group
			// size on X is 32.
			return new Dispatcher(new Int3(MathUtils.iDivUp(countX, groupSizeX), 1, 1));
		}

		[MetadataAttribute("flt.library.graphics.direct3d11.primitives.dispatcherXY", "DispatcherXY", "Direct3D11", SubCategory = "", Author = "devauthor", Help = "")]
		[Operator(false)]
		[IfAnyChangedAttribute]
		public Dispatcher CreateDispatcherXY(
			int countX = 1, int groupSizeX = 4,
			int countY = 1, int groupSizeY = 4)
		{
			// Each axis is handled on its own with its own count and group size. Z stays at one
			// group.
			return new Dispatcher(new Int3(MathUtils.iDivUp(countX, groupSizeX), MathUtils.iDivUp(countY, groupSizeY), 1));
		}

		[MetadataAttribute("flt.library.graphics.direct3d11.primitives.dispatcherxyz", "DispatcherXYZ", "Direct3D11", SubCategory = "", Author = "devauthor", Help = "")]
		[Operator(false)]
		[IfAnyChangedAttribute]
		public Dispatcher CreateDispatcherXYZ(
			int countX = 1, int groupSizeX = 4,
			int countY = 1, int groupSizeY = 4,
			int countZ = 1, int groupSizeZ = 4)
		{
			// This is the full three-axis form, and each axis has its own count and group size.
			return new Dispatcher(new Int3(MathUtils.iDivUp(countX, groupSizeX), MathUtils.iDivUp(countY, groupSizeY), MathUtils.iDivUp(countZ, groupSizeZ)));
		}

		[MetadataAttribute("flt.library.graphics.direct3d11.primitives.dispatcherxyzuniform", "DispatcherXYZ", "Direct3D11", SubCategory = "Uniform", Author = "devauthor", Help = "")]
		[Operator(false)]
		[IfAnyChangedAttribute]
		public Dispatcher CreateDispatcherXYZUniform(
			int count = 1, int groupSize = 4)
		{
			// The same count and group size go to all three axes, so the resulting grid has equal
			// group counts on X, Y and Z.
			return new Dispatcher(new Int3(MathUtils.iDivUp(count, groupSize), MathUtils.iDivUp(count, groupSize), MathUtils.iDivUp(count, groupSize)));
		}

		[MetadataAttribute("flt.library.graphics.direct3d11.primitives.dispatcherxyztexture3d", "DispatcherXYZ", "Direct3D11", SubCategory = "Texture3D", Author = "devauthor", Help = "")]
		[Operator(false)]
		[IfAnyChangedAttribute]
		public Dispatcher CreateDispatcherXYZTexture3d(
			Texture3dReadView texture,
			int groupSize = 4)
		{
			// The element counts come from the volume's size on each axis. A null texture makes
			// this Size access throw.
			var size = texture.Size;
			return new Dispatcher(new Int3(MathUtils.iDivUp(size.X, groupSize), MathUtils.iDivUp(size.Y, groupSize), MathUtils.iDivUp(size.Z, groupSize)));
		}

	}
}
