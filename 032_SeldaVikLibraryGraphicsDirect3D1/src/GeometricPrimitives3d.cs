/*
 * Builds solid mesh primitives on a Direct3D 11 device from the parameters passed in, and keeps
 * one factory-created resource per instance. Every builder method first calls Dispose to release
 * the resource from its previous build. It then fills the matching description object from the
 * geometry namespace and hands it to the device's GeometryFactory. The factory returns the
 * Geometry and writes the new disposable into the shared geometry field through its out parameter.
 * So each call runs in the order release, describe, create, and disposing the instance releases
 * the result of the last build.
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
	public class GeometricPrimitives3d : IDisposable
	{
		/// <summary>
		/// Set once by the constructor and never null afterwards; its GeometryFactory does all of
		/// the mesh creation.
		/// </summary>
		private Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// The only state the builder methods share: the disposable the factory produced on the
		/// last build, or null before any build and after Dispose. Holding it here is what lets the
		/// next build, or Dispose, release it.
		/// </summary>
		private IDisposable geometry;

		public GeometricPrimitives3d(Direct3D11GraphicsDevice graphicsDevice)
		{
			// Rejecting null here lets every builder method use graphicsDevice without checks of
			// its own.
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;
		}

		[Metadata("flt.library.graphics.direct3d11.primitives.box", "Box", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public Geometry Box([Default(1f)] Vector3 size, bool buildTangents = false)
		{
			// Must run before the factory call, because the out argument below overwrites the
			// geometry field; releasing afterwards would lose the previous resource without
			// disposing it.
			Dispose();
			Box parameters = new Box(size);
			// buildTangents is passed through unchanged, and the factory stores its disposable
			// straight into the field that the next call or Dispose will release.
			return graphicsDevice.GeometryFactory.CreateBox(parameters, buildTangents, out geometry);
		}

		[Metadata("flt.library.graphics.direct3d11.primitives.parallelogram", "Parallelogram", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public Geometry Parallelogram([Default(1f)] Vector3 size, Vector3 bottomShift, Vector3 topShift, [Default(1f)] Vector3 bottomScale, [Default(1f)] Vector3 topScale, bool buildTangents = false)
		{
			Dispose();
			// The size goes through the constructor, while the two shifts and two scales are set
			// afterwards by the initializer, each mapped to the property of the same name.
			Parallelogram parameters = new Parallelogram(size)
			{
				BottomShift = bottomShift,
				TopShift = topShift,
				TopScale = topScale,
				BottomScale = bottomScale
			};
			return graphicsDevice.GeometryFactory.CreateParallelogram(parameters, buildTangents, out geometry);
		}

		[Metadata("flt.library.graphics.direct3d11.primitives.cylinder", "Cylinder", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public Geometry Cylinder(float radius1 = 0.5f, float radius2 = 0.5f, float length = 1f, float cycles = 1f, bool caps = true, int resolutionX = 16, int resolutionY = 2, bool center = true, float offset = 0f, SeldaVik.Core.Graphics.Axis axis = SeldaVik.Core.Graphics.Axis.Y, bool buildTangents = false)
		{
			Dispose();
			// All ten inputs other than buildTangents are copied one to one into the Cylinder
			// description. When a caller leaves them out, the factory sees the signature defaults:
			// radius 0.5 at both ends, length 1, resolution 16 by 2, centred, on the Y axis.
			Cylinder parameters = new Cylinder
			{
				Axis = axis,
				Cycles = cycles,
				Caps = caps,
				Center = center,
				Length = length,
				Offset = offset,
				Radius1 = radius1,
				Radius2 = radius2,
				ResolutionX = resolutionX,
				ResolutionY = resolutionY
			};
			return graphicsDevice.GeometryFactory.CreateCylinder(parameters, buildTangents, out geometry);
		}

		[Metadata("flt.library.graphics.direct3d11.primitives.cylinderlattice", "CylinderLattice", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public Geometry CylinderLattice(float radius = 0.5f, float length = 1f, bool caps = true, int resolution = 16, int count = 2, bool center = true, float offset = 0f, float start = 0f, float repeatStep = 1f, SeldaVik.Core.Graphics.Axis axis = SeldaVik.Core.Graphics.Axis.Y, bool buildTangents = false)
		{
			Dispose();
			// Like Cylinder but with a single radius and a single resolution; Count, Start and
			// RepeatStep are passed as given, for example the defaults count 2, start 0 and step
			// 1.
			CylinderLattice parameters = new CylinderLattice
			{
				Axis = axis,
				Caps = caps,
				Center = center,
				Length = length,
				Offset = offset,
				Radius = radius,
				Resolution = resolution,
				Count = count,
				RepeatStep = repeatStep,
				Start = start
			};
			return graphicsDevice.GeometryFactory.CreateCylinderLattice(parameters, buildTangents, out geometry);
		}

		[Metadata("flt.library.graphics.direct3d11.primitives.extrudeddisc", "ExtrudedDisc", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public Geometry ExtrudedDisc([Default(1f)] float cycles, float innerRadius, float phase, [Default(0.5f)] float extrude, [Default(32)] int resolution, bool flatTexture, bool buildTangents = false)
		{
			Dispose();
			// The disc is described by a DiscZ, with flatTexture stored as its Flat property and
			// the other inputs under their own names.
			DiscZ parameters = new DiscZ
			{
				Cycles = cycles,
				Flat = flatTexture,
				InnerRadius = innerRadius,
				Phase = phase,
				Resolution = resolution,
				Extrude = extrude
			};
			return graphicsDevice.GeometryFactory.CreateDiscZ(parameters, buildTangents, out geometry);
		}

		[Metadata("flt.library.graphics.direct3d11.primitives.extrudedroundedrectangle", "ExtrudedRoundedRectangle", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public Geometry RoundedRectangle(Vector2 innerRadius, float outerRadius = 1f, int cornerResolution = 8, bool enableCenter = true, float depth = 1f, float depthOffset = 0f, bool buildTangents = false)
		{
			Dispose();
			// Exposed under the name ExtrudedRoundedRectangle. Depth and DepthOffset travel in the
			// same RoundRectangleZ description as the corner settings, where innerRadius is a
			// Vector2 and outerRadius a single float.
			RoundRectangleZ parameters = new RoundRectangleZ
			{
				CornerResolution = cornerResolution,
				EnableCenter = enableCenter,
				InnerRadius = innerRadius,
				OuterRadius = outerRadius,
				Depth = depth,
				DepthOffset = depthOffset
			};
			return graphicsDevice.GeometryFactory.CreateRoundedRectangleZ(parameters, buildTangents, out geometry);
		}

		[Metadata("flt.library.graphics.direct3d11.primitives.icosphere", "IcoSphere", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public Geometry IcoSphere([Default(0.5f)] float radius, int subDivisionIterations = 1, bool buildTangents = false)
		{
			Dispose();
			// subDivisionIterations is stored as Subdivisions; the signature default is one
			// iteration.
			IcoSphere parameters = new IcoSphere
			{
				Radius = radius,
				Subdivisions = subDivisionIterations
			};
			return graphicsDevice.GeometryFactory.CreateIcoSphere(parameters, buildTangents, out geometry);
		}

		[Metadata("flt.library.graphics.direct3d11.primitives.tetrahedron", "Tetrahedron", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public Geometry Tetrahedron([Default(1f)] Vector3 size, bool buildTangents = false)
		{
			// Tetrahedron, Octahedron, Icosahedron and Dodecahedron all follow this shape: one
			// Size vector in a description of the matching type, then the matching factory method.
			Dispose();
			Tetrahedron parameters = new Tetrahedron
			{
				Size = size
			};
			return graphicsDevice.GeometryFactory.CreateTetrahedron(parameters, buildTangents, out geometry);
		}

		[Metadata("flt.library.graphics.direct3d11.primitives.octahedron", "Octahedron", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public Geometry Octahedron([Default(1f)] Vector3 size, bool buildTangents = false)
		{
			Dispose();
			Octahedron parameters = new Octahedron
			{
				Size = size
			};
			return graphicsDevice.GeometryFactory.CreateOctahedron(parameters, buildTangents, out geometry);
		}

		[Metadata("flt.library.graphics.direct3d11.primitives.icosahedron", "Icosahedron", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public Geometry Icosahedron([Default(1f)] Vector3 size, bool buildTangents = false)
		{
			Dispose();
			Icosahedron parameters = new Icosahedron
			{
				Size = size
			};
			return graphicsDevice.GeometryFactory.CreateIcosahedron(parameters, buildTangents, out geometry);
		}

		[Metadata("flt.library.graphics.direct3d11.primitives.dodecahedron", "Dodecahedron", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public Geometry Dodecahedron([Default(1f)] Vector3 size, bool buildTangents = false)
		{
			Dispose();
			Dodecahedron parameters = new Dodecahedron
			{
				Size = size
			};
			return graphicsDevice.GeometryFactory.CreateDodecahedron(parameters, buildTangents, out geometry);
		}

		[Metadata("flt.library.graphics.direct3d11.primitives.pyramid", "Pyramid", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public Geometry Pyramid([Default(1f)] float baseRadius, float height = 1f, bool buildTangents = false)
		{
			// Unlike the other solids, the pyramid is described by a base radius and a height
			// rather than a size vector.
			Dispose();
			Pyramid parameters = new Pyramid
			{
				BaseRadius = baseRadius,
				Height = height
			};
			return graphicsDevice.GeometryFactory.CreatePyramid(parameters, buildTangents, out geometry);
		}

		[Metadata("flt.library.graphics.direct3d11.primitives.sphere", "Sphere", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public Geometry Sphere([Default(0.5f)] float radius, float cyclesX = 1f, float cyclesY = 1f, int resolutionX = 16, int resolutionY = 16, bool buildTangents = false)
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
			return graphicsDevice.GeometryFactory.CreateSphere(parameters, buildTangents, out geometry);
		}

		[Metadata("flt.library.graphics.direct3d11.primitives.triangle", "Triangle", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
		[Operator(false)]
		[IfAnyChanged]
		public Geometry MakeTriangle(Vector3 p1, Vector3 p2, Vector3 p3, bool buildTangents = false)
		{
			Dispose();
			// The three corners are stored exactly as given, in the order P1, P2, P3.
			Triangle parameters = new Triangle
			{
				P1 = p1,
				P2 = p2,
				P3 = p3
			};
			return graphicsDevice.GeometryFactory.CreateTriangle(parameters, buildTangents, out geometry);
		}

		/// <summary>
		/// Nulling the field after disposing makes repeated calls do nothing. This matters because
		/// every builder calls Dispose before creating, including on the first build while the
		/// field is still null.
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
