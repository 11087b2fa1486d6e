/*
 * Builds a spatial structure over particle positions, using either a linked list or a histo
 * pyramid builder chosen once by the kind given to the constructor. Both shader collections are
 * loaded up front. SetCellCount creates or recreates the builder for that kind, and Build forwards
 * the position buffer and transform to it. For the LinkedList and HistoPyramid kinds, SetCellCount
 * has to run before Build, since the builder is null until then; with None, Build does nothing.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SharpDX;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.Graphics.Direct3D11.Particles {

	/// <summary>
	/// Determines what algo to use when building the structure
	/// </summary>
	public enum SpatialStructureKind {
		None,
		LinkedList,
		HistoPyramid
	}

	public class SpatialStructureBuilder : IDisposable {
		
		private Direct3D11GraphicsDevice graphicsDevice;

		private LinkedListShaders linkedListShaders;
		private HistoPyramidShaders histoShaders;
		
		private LinkedList3dBuilder linkedListBuilder;
		private HistoPyramid3dBuilder histoPyramidBuilder;

		private int cellCount;
		private SpatialStructureKind kind;

		public SpatialStructureKind Kind {
			get { return kind; }
		}


		public SpatialStructureBuilder(Direct3D11GraphicsDevice graphicsDevice, SpatialStructureKind kind) {
			this.kind = kind;
			this.graphicsDevice = graphicsDevice;
			this.linkedListShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<LinkedListShaders>(SchaderCollectionStorage.Default);
			this.histoShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<HistoPyramidShaders>(SchaderCollectionStorage.Default);
			// Starting at -1 makes the first SetCellCount with a real count differ, so a builder
			// is created. For example, SetCellCount(16) stores 16 and builds, and a second
			// SetCellCount(16) keeps the existing builder.
			cellCount = -1;
		}

		public void SetCellCount(int cellCount) {
			// A changed count disposes both builders, since each was created for the old count;
			// the matching one is rebuilt just below.
			if(this.cellCount != cellCount) {
				this.cellCount = cellCount;
				SeldaVik.Core.Utilities.SafeDispose(ref linkedListBuilder);
				SeldaVik.Core.Utilities.SafeDispose(ref histoPyramidBuilder);
			}
			if(kind == SpatialStructureKind.LinkedList) {
				if(linkedListBuilder == null) {
					linkedListBuilder = new LinkedList3dBuilder(graphicsDevice, linkedListShaders, this.cellCount);
				}
			} else if(kind == SpatialStructureKind.HistoPyramid) {
				if(histoPyramidBuilder == null) {
					histoPyramidBuilder = new HistoPyramid3dBuilder(graphicsDevice, histoShaders, this.cellCount);
				}
			}
		}

		/// <summary>
		/// The element count passed on is positionBuffer.ElementCount, the whole buffer, not a
		/// value from countHandler.
		/// </summary>
		public void Build(Direct3D11GraphicsContext graphicsContext, StructuredBufferReadView positionBuffer, Matrix transform, IParticleCountHandler countHandler) {
			if(kind == SpatialStructureKind.LinkedList) {
				linkedListBuilder.Apply(graphicsContext, positionBuffer, transform, positionBuffer.ElementCount);
			} else if(kind == SpatialStructureKind.HistoPyramid) {
				histoPyramidBuilder.Apply(graphicsContext, positionBuffer, transform, positionBuffer.ElementCount);
			}
		}

		#region IDisposable
		public void Dispose() {
			graphicsDevice.ShaderCollectionFactory.Release(histoShaders);
			graphicsDevice.ShaderCollectionFactory.Release(linkedListShaders);
			SeldaVik.Core.Utilities.SafeDispose(ref histoPyramidBuilder);
			SeldaVik.Core.Utilities.SafeDispose(ref linkedListBuilder);
		}
		#endregion
	}
}
