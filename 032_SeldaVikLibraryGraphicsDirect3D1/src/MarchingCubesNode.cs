/*
 * Turns a 3D density volume into mesh geometry with marching cubes. Each evaluation sizes the
 * algorithm to the volume, sets the density and target level, and enqueues the algorithm's Apply
 * as a render command. The Geometry object is returned immediately, before that command has run.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class MarchingCubesNode : IDisposable
	{
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private MarchingCubes marchingCubes;
		private MarchingCubesShaders shaders;

		public MarchingCubesNode(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice==null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;
			shaders=this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<MarchingCubesShaders>();
			marchingCubes = new MarchingCubes(graphicsDevice, shaders);
		}

		[Metadata("flt.library.graphics.direct3d11.generators.marchingcubes", "MarchingCubes", "Direct3D11", SubCategory="Geometry", Author="jdoe", Help="")]
		[Operator]
		public Geometry Apply(Texture3dReadView density, float densityTarget)
		{
			if(density != null)
			{
				// Size and target must be set before the command is enqueued, because the enqueued
				// Apply uses them.
				marchingCubes.SetSize(density.Size);
				marchingCubes.SetTarget(density, densityTarget);
				graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Marching Cubes", marchingCubes.Apply);
				return marchingCubes.Geometry;
			}
			return default;
		}

		public void Dispose()
		{
			// The algorithm is disposed before its shader collection is released, the reverse of
			// construction order.
			Utilities.SafeDispose(ref marchingCubes);
			graphicsDevice.ShaderCollectionFactory.Release(shaders);	
		}
	}
}
