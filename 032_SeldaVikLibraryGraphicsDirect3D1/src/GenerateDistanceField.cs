/*
 * Builds a 3D distance volume, and optionally an object-id volume, from a mesh over repeated
 * evaluations. A DistanceFieldGenerator is created lazily and kept while the geometry, volume size
 * and id flag stay the same; any change, or a reset press, replaces it. Each evaluation with apply
 * set enqueues a render command that attaches the generator, steps it with facePerBatch and
 * detaches it. The method reports processed and total face counts so progress can be followed.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.IO;
using SeldaVik.Core.Input;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct2D;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Library.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.DXGI;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class GenerateDistanceField : IDisposable
	{
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private DistanceFieldGenerator generator;
		private DistanceFieldGeneratorShaders shaders;

		public GenerateDistanceField(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice==null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice=graphicsDevice;
			shaders=this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DistanceFieldGeneratorShaders>();
		}

		[Metadata("flt.library.graphics.direct3d11.generators.distanclefieldgenerator", "GenerateDistanceField", "Direct3D11", SubCategory="Geometry", Author="jdoe", Help="")]
		[Operator]
		public Texture3dReadView Apply(out Texture3dReadView idVolume, out int processed, out int total,
			Geometry geometry,
			Matrix transform,
			bool enableId=false,
			float bias=0,
			int width=64,
			int height=64,
			int depth=64,
			bool flatNormals=false,
			bool flipNormals=false,
			int facePerBatch=1000,
			[BoolBehaviour(BoolBehaviour.Press)]
			bool reset=false,
			bool apply=true)
		{
			if(generator!=null)
			{
				// For example, changing width from 64 to 128, toggling enableId, or passing a null
				// geometry all discard the existing generator.
				var shouldReset = generator.geometry != geometry ||
								  generator.DistanceFieldView.Size.X != width ||
								  generator.DistanceFieldView.Size.Y != height ||
								  generator.DistanceFieldView.Size.Z != depth ||
								  generator.exportObjectId != enableId ||
								  reset;
				if(shouldReset)
				{
					SeldaVik.Core.Utilities.SafeDispose(ref generator);
				}
			}
			// With null geometry no generator is built, so every output below falls back to -1 or
			// default.
			if(generator == null && geometry!=null)
			{
				generator = new DistanceFieldGenerator(graphicsDevice, shaders, geometry,new Int3(width, height,depth), enableId);
			}
			if(generator!=null)
			{
				generator.Bias = bias;
			}
			if(apply && generator!=null && geometry!=null)
			{
				// The lambda reads the generator field when the command executes, not when it is
				// enqueued.
				graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Build distance field", context =>
				{
					generator.Attach(context);
					generator.Step(context, transform, facePerBatch, flatNormals, flipNormals);
					generator.Detach(context, false);
					return;
				} );
			}
			processed=generator!=null?generator.CurrentFaceIndex:-1;
			// Faces are counted as indices divided by three; for example, 3000 indices give 1000
			// faces.
			total=generator!=null?generator.geometry.IndexBufferView.Value.IndicesView.IndexCount/3:-1;
			idVolume=generator!=null?generator.IdFieldView:default;
			return generator!=null?generator.DistanceFieldView:default;
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref generator);
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
		}
	}
}
