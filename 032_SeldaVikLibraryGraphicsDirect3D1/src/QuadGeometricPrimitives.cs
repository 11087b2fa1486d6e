/*
 * Builds quad-based primitives (rectangle, box, grid and sphere) through the device's
 * QuadGeometryFactory, using the same release-then-create pattern as the solid builders. Each
 * method disposes the resource from its previous call and fills a description object. The factory
 * then writes the new disposable into the single geometry field, so an instance owns at most one
 * factory resource at a time. None of these methods take a tangent option.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Graphics.Geometry;
using System.ComponentModel.Composition;
using SeldaVik.Core.Maths;
using SharpDX;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter()]
	public class QuadGeometricPrimitives : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// The last factory-created resource; null until the first build and again after Dispose.
		/// </summary>
		private IDisposable geometry;

		public QuadGeometricPrimitives(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;
		}

		[Metadata("flt.library.graphics.direct3d11.quadprimitives.rectangle", "Rectangle", "Direct3D11", SubCategory = "Geometry.Quad", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public QuadGeometry Rectangle([Default(1f)] Vector2 size, PlaneAxis planeAxis = PlaneAxis.XZ)
		{
			// Has to come first, because the out argument in the factory call replaces the field's
			// previous resource.
			Dispose();
			Quad parameters = new Quad(size);
			// PlaneAxis is not part of the Quad constructor, so it is set afterwards, with XZ as
			// the default.
			parameters.PlaneAxis = planeAxis;
			return graphicsDevice.QuadGeometryFactory.CreateQuad(parameters, out geometry);
		}

		[Metadata("flt.library.graphics.direct3d11.quadprimitives.box", "Box", "Direct3D11", SubCategory = "Geometry.Quad", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public QuadGeometry Box([Default(1f)] Vector3 size)
		{
			Dispose();
			Box parameters = new Box(size);
			return graphicsDevice.QuadGeometryFactory.CreateBox(parameters, out geometry);
		}

		[Metadata("flt.library.graphics.direct3d11.quadprimitives.grid", "Grid", "Direct3D11", SubCategory = "Geometry.Quad", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public QuadGeometry Grid([Default(1f)] Vector2 size, int resolutionX = 16, int resolutionY = 16, PlaneAxis planeAxis = PlaneAxis.XZ, Grid.PanelType panelType = SeldaVik.Core.Graphics.Geometry.Grid.PanelType.OneToOne)
		{
			Dispose();
			// The panel type goes into Panel alongside the plane axis, the size and the default 16
			// by 16 resolution.
			Grid parameters = new Grid
			{
				PlaneAxis = planeAxis,
				Size = size,
				ResolutionX = resolutionX,
				ResolutionY = resolutionY,
				Panel = panelType
			};
			return graphicsDevice.QuadGeometryFactory.CreateGrid(parameters, out geometry);
		}

		[Metadata("flt.library.graphics.direct3d11.quadprimitives.sphere", "Sphere", "Direct3D11", SubCategory = "Geometry.Quad", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public QuadGeometry Sphere([Default(0.5f)] float radius, float cyclesX = 1f, float cyclesY = 1f, int resolutionX = 16, int resolutionY = 16)
		{
			Dispose();
			Sphere parameters = new Sphere
			{
				Radius = radius,
				CyclesX = cyclesX,
				CyclesY = cyclesY,
				ResolutionX = resolutionX,
				ResolutionY = resolutionY
			};
			return graphicsDevice.QuadGeometryFactory.CreateSphere(parameters, out geometry);
		}

		/// <summary>
		/// Clears the field after disposing, so a second call, or a builder's call before its first
		/// build, does nothing.
		/// </summary>
		public void Dispose()
		{
			if (geometry != null)
			{
				geometry.Dispose();
				geometry = null;
			}
		}
	}
}
