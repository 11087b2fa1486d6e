/*
 * Builds 3D mesh generators from parameters. Each Generators3d method fills a primitive
 * descriptor, pairs it with the builder for that shape, and wraps both with a matrix in a
 * CustomBuilder; no vertices exist until the caller runs Construct on the result. CustomBuilder
 * passes the inner builder's vertices through the matrix before forwarding them, while triangle
 * indices pass through unchanged. Generators3dQuads instead builds quad faces at once into one
 * appender it owns and reuses, resetting it at the start of every call.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Maths;
using System;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using Axis = SeldaVik.Core.Graphics.Axis;

namespace SeldaVik.Library.Graphics.Direct3D11
{
  [ServiceImporter]
  public class Generators3d
  {
    [Metadata("flt.library.graphics.builders.primitives.box", "Box", "Generator", SubCategory = "Geometry", Help = "", Author = "daldetro")]
    [Operator(false)][Slicewise(false)]
    public IGeometryBuilder Box([Default(1.0f)] Vector3 size, Matrix transform)
    {
      // No geometry is produced here; the returned object only holds the Box descriptor, the box
      // builder and the matrix, and emits vertices when its Construct is called.
      return new CustomBuilder<Box>(new Box(size), new BoxBuilder(), transform);
    }


    [Metadata("flt.library.graphics.builders.primitives.cylinder", "Cylinder", "Generator", SubCategory = "Geometry", Help = "", Author = "daldetro")]
    [Operator(false)][Slicewise(false)]
    public IGeometryBuilder Cylinder([Order(100)]  Matrix transform, float radius1 = 0.5f, float radius2 = 0.5f, float length = 1f, float cycles = 1, bool caps = true, int resolutionX = 16, int resolutionY = 2, bool center = true, float offset = 0f, Axis axis = Axis.Y)
    {
      // Every argument is copied unchanged into the descriptor; only the transform stays outside
      // it and is applied later, per vertex, by CustomBuilder.
      return new CustomBuilder<Cylinder>(new Cylinder()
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
      }, new CylinderBuilder(), transform);
    }


    [Metadata("flt.library.graphics.builders.primitives.extrudeddisc", "ExtrudedDisc", "Generator", SubCategory = "Geometry", Help = "", Author = "daldetro")]
    [Operator(false)][Slicewise(false)]
    public IGeometryBuilder ExtrudedDisc([Order(100)] Matrix transform, [Default(1.0f)]float cycles, [Default(1.0f)]float innerRadius, float outerRadius, float phase, [Default(0.5f)]float extrude, [Default(32)] int resolution, bool flatTexture, Axis axis = Axis.Y)
    {
      // The extruded form uses the DiscZ descriptor and its own builder, unlike Disc below;
      // flatTexture is stored as the descriptor's Flat flag.
      return new CustomBuilder<DiscZ>(new DiscZ
      {
        Cycles = cycles,
        Flat = flatTexture,
        InnerRadius = innerRadius,
        Phase = phase,
        Resolution = resolution,
        Extrude = extrude,
        Axis = axis,
        OuterRadius = outerRadius,
      }, new DiscZBuilder(), transform);
    }

    [Metadata("flt.library.graphics.builders.primitives.disc", "Disc", "Generator", SubCategory = "Geometry", Help = "", Author = "daldetro")]
    [Operator(false)][Slicewise(false)]
    public IGeometryBuilder Disc([Order(100)] Matrix transform, [Default(1.0f)] float cycles, float innerRadius, float phase, [Default(32)] int resolution, bool flatTexture)
    {
      return new CustomBuilder<Disc>(new Disc()
      {
        Cycles = cycles, Flat = flatTexture, InnerRadius = innerRadius, Phase = phase, Resolution = resolution,
      }, new DiscBuilder(), transform);
    }

    [Metadata("flt.library.graphics.builders.primitives.icosphere", "IcoSphere", "Generator", SubCategory = "Geometry", Help = "", Author = "daldetro")]
    [Operator(false)][Slicewise(false)]
    public IGeometryBuilder IcoSphere([Default(0.5f)] float radius, [Default(1)] int subDivisionIterations, Matrix transform)
    {
      // The iteration count is passed on as Subdivisions with no clamping, so any range check is
      // left to the icosphere builder.
      var desc = new IcoSphere() { Radius = radius, Subdivisions = subDivisionIterations };
      return new CustomBuilder<IcoSphere>(desc, new IcoSphereBuilder(), transform);
    }

    [Metadata("flt.library.graphics.builders.primitives.tetrahedron", "Tetrahedron", "Generator", SubCategory = "Geometry", Help = "", Author = "daldetro")]
    [Operator(false)][Slicewise(false)]
    public IGeometryBuilder Tetrahedron([Default(1.0f)] Vector3 size, Matrix transform)
    {
      var desc = new Tetrahedron() { Size = size };
      return new CustomBuilder<Tetrahedron>(desc, new TetrahedronBuilder(), transform);
    }

    [Metadata("flt.library.graphics.builders.primitives.octahedron", "Octahedron", "Generator", SubCategory = "Geometry", Help = "", Author = "daldetro")]
    [Operator(false)][Slicewise(false)]
    public IGeometryBuilder Octahedron([Default(1.0f)] Vector3 size, Matrix transform)
    {
      var desc = new Octahedron() { Size = size };
      return new CustomBuilder<Octahedron>(desc, new OctahedronBuilder(), transform);
    }


    [Metadata("flt.library.graphics.builders.primitives.icosahedron", "Icosahedron", "Generator", SubCategory = "Geometry", Help = "", Author = "daldetro")]
    [Operator(false)][Slicewise(false)]
    public IGeometryBuilder Icosahedron([Default(1.0f)] Vector3 size, Matrix transform)
    {
      var desc = new Icosahedron() { Size = size };
      return new CustomBuilder<Icosahedron>(desc, new IcosahedronBuilder(), transform);
    }


    [Metadata("flt.library.graphics.builders.primitives.dodecahedron", "Dodecahedron", "Generator", SubCategory = "Geometry", Help = "", Author = "daldetro")]
    [Operator(false)][Slicewise(false)]
    public IGeometryBuilder Dodecahedron([Default(1.0f)] Vector3 size, Matrix transform)
    {
      var desc = new Dodecahedron() { Size = size };
      return new CustomBuilder<Dodecahedron>(desc, new DodecahedronBuilder(), transform);
    }

    [Metadata("flt.library.graphics.builders.primitives.sphere", "Sphere", "Generator", SubCategory = "Geometry", Help = "", Author = "daldetro")]
    [Operator(false)][Slicewise(false)]
    public IGeometryBuilder Sphere([Order(100)]  Matrix transform, [Default(0.5f)] float radius, float cyclesX = 1.0f, float cyclesY = 1.0f, int resolutionX = 16, int resolutionY = 16)
    {
      return new CustomBuilder<Sphere>(new Sphere()
      {
        Radius = radius,
        CyclesX = cyclesX,
        CyclesY = cyclesY,
        ResolutionX = resolutionX,
        ResolutionY = resolutionY,
      }, new SphereBuilder(), transform);
    }


    /// <summary>
    /// Adapter that gives a typed builder the untyped IGeometryBuilder shape by holding its
    /// descriptor, and places the shape by applying one matrix to every vertex the inner builder
    /// emits.
    /// </summary>
    private class CustomBuilder<T> : IGeometryBuilder where T : PrimitiveDescriptorBase
    {
      private T descriptor;
      private readonly IGeometryBuilder<T> innerBuilder;
      private Matrix transform;
      /// <summary>
      /// Holds the caller's vertex sink for the length of a Construct call; it is null until
      /// Construct runs and is replaced on each call, so two overlapping Construct calls on one
      /// instance would share it.
      /// </summary>
      private Action<Vector3, Vector3, Vector2> appendVertexAction;

      public CustomBuilder(T descriptor, IGeometryBuilder<T> builder, Matrix transform)
      {
        this.descriptor = descriptor;
        this.innerBuilder = builder;
        this.transform = transform;
      }

      public void Construct(Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
      {
        // The sink must be stored before the inner builder runs, because that builder calls
        // AppendVertexInner during its Construct; triangles go straight to the caller since moving
        // vertices does not change their indices.
        this.appendVertexAction = appendVertex;
        innerBuilder.Construct(descriptor, AppendVertexInner, appendTriangle);
      }

      private void AppendVertexInner(Vector3 position, Vector3 normal, Vector2 uv)
      {
        // The full matrix applies, translation included, with division by the resulting w; for a
        // translation by (0, 2, 0), position (0, 0.5, 0) becomes (0, 2.5, 0).
        position = Vector3.TransformCoordinate(position, transform);
        // Only the upper 3x3 part acts on the normal, so the same translation leaves normal (0, 1,
        // 0) as (0, 1, 0); the texture coordinate is forwarded untouched.
        normal = Vector3.TransformNormal(normal, transform);
        this.appendVertexAction(position, normal, uv);
      }
    }
  }


  /// <summary>
  /// Unlike Generators3d, these methods generate quad faces on the spot and return the filled
  /// appender rather than a deferred builder.
  /// </summary>
  [ServiceImporter]
  public class Generators3dQuads
  {
    public Generators3dQuads() {}

    /// <summary>
    /// One appender serves both methods of an instance, so the object returned by one call is
    /// cleared and refilled by the next call on that instance.
    /// </summary>
    QuadGeometryAppender appender = new QuadGeometryAppender();

    [Metadata("flt.library.graphics.builders.primitives.quad", "Rectangle", "Generator", SubCategory = "Quadrilateral", Help = "", Author = "daldetro")]
    [Operator(false)][IfAnyChanged]
    public QuadGeometryAppender Rectangle([Default(1.0f)] Vector2 size, PlaneAxis planeAxis)
    {
      // Reset has to come before Construct; without it the new rectangle's vertices and faces
      // would be appended after whatever the previous call left.
      appender.Reset();
      var desc = new Quad(size);
      desc.PlaneAxis = planeAxis;
      var builder = new SeldaVik.Core.Graphics.Geometry.Quads.RectangleQuadBuilder();
      builder.Construct(desc, appender.AppendVertex, appender.AppendFace);
      // The same appender instance is returned on every call, not a copy.
      return appender;
    }

    [Metadata("flt.library.graphics.builders.primitives.sphere.quad", "Sphere", "Generator", SubCategory = "Quadrilateral", Help = "", Author = "daldetro")]
    [Operator(false)][IfAnyChanged]
    public QuadGeometryAppender Sphere([Default(0.5f)] float radius, float cyclesX = 1.0f, float cyclesY = 1.0f, int resolutionX = 16, int resolutionY = 16)
    {
      var desc = new Sphere()
      {
        Radius = radius,
        CyclesX = cyclesX,
        CyclesY = cyclesY,
        ResolutionX = resolutionX,
        ResolutionY = resolutionY,
      };

      // The descriptor was filled before Reset; only the reset itself must precede Construct, for
      // the same reason as in Rectangle.
      appender.Reset();
      var builder = new SphereQuadBuilder();
      builder.Construct(desc,  appender.AppendVertex, appender.AppendFace);
      return appender;
    }
  }


}
