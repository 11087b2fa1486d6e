/*
 * Provides generator nodes that each describe a primitive shape as a deferred builder. Each node
 * fills a fresh descriptor from its inputs and pairs it with that shape's builder and a transform.
 * No vertices are produced here; they come later, when a consumer such as CombineGeometry calls
 * Construct with its own vertex and triangle callbacks. The nested CustomBuilder sits between the
 * shape builder and those callbacks. It moves each vertex position and normal by the transform and
 * passes triangles through untouched.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
   [ServiceImporter]
   public class Generators3d
   {
      [Metadata("flt.library.graphics.builders.primitives.box", "Box", "Generator", SubCategory = "Geometry", Author = "jdoe", Help = "")]
      [Operator(false)]
      [Slicewise(false)]
      public IGeometryBuilder Box(
         [Default(1f)]SharpDX.Vector3 size,
         SharpDX.Matrix transform)
      {
         // The size is passed to the Box constructor here, while the other sized shapes set it
         // through a property.
         var primitive = new SeldaVik.Core.Graphics.Geometry.Box(size);
         return new CustomBuilder<SeldaVik.Core.Graphics.Geometry.Box>(primitive, new BoxBuilder(), transform);
      }
      [Metadata("flt.library.graphics.builders.primitives.cylinder", "Cylinder", "Generator", SubCategory = "Geometry", Author = "jdoe", Help = "")]
      [Operator(false)]
      [Slicewise(false)]
      public IGeometryBuilder Cylinder(
          [Order(100)]SharpDX.Matrix transform,
          float radius1 = 0.5f,
          float radius2 = 0.5f,
          float length = 1,
          float cycles = 1,
          bool caps = true,
          int resolutionX = 16,
          int resolutionY = 2,
          bool center = true,
          float offset = 0,
          Axis axis = Axis.Y)
      {
         // A new descriptor is made on every call, so a builder returned earlier keeps the values
         // it was created with.
         var primitive = new Cylinder()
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
            ResolutionY = resolutionY,
         };
         return new CustomBuilder<Cylinder>(primitive, new CylinderBuilder(), transform);
      }

      [Metadata("flt.library.graphics.builders.primitives.extrudeddisc", "ExtrudedDisc", "Generator", SubCategory = "Geometry", Author = "jdoe", Help = "")]
      [Operator(false)]
      [Slicewise(false)]
      public IGeometryBuilder ExtrudedDisc(
          [Order(100)]SharpDX.Matrix transform,
          [Default(1f)]float cycles,
          float innerRadius,
          float phase,
         [Default(0.5f)]float extrude,
         [Default(32)]int resolution,
          bool flatTexture,
         Axis axis = Axis.Y)
      {
         // The flatTexture input maps to the descriptor's Flat property; the other inputs keep
         // their own names.
         var primitive = new DiscZ()
         {
            Cycles = cycles,
            Flat = flatTexture,
            InnerRadius = innerRadius,
            Phase = phase,
            Resolution = resolution,
            Extrude = extrude,
            Axis = axis
         };
         return new CustomBuilder<DiscZ>(primitive, new DiscZBuilder(), transform);
      }

      [Metadata("flt.library.graphics.builders.primitives.icosphere", "IcoSphere", "Generator", SubCategory = "Geometry", Author = "jdoe", Help = "")]
      [Operator(false)]
      [Slicewise(false)]
      public IGeometryBuilder IcoSphere(
          [Default(0.5f)]float radius,
          [Default(1)]int subDivisionIterations,
          SharpDX.Matrix transform)
      {
         // Radius and subdivision count are the only settings; everything else about the mesh is
         // left to IcoSphereBuilder.
         var primitive = new IcoSphere();
         primitive.Radius = radius;
         primitive.Subdivisions = subDivisionIterations;
         return new CustomBuilder<IcoSphere>(primitive, new IcoSphereBuilder(), transform);
      }
      [Metadata("flt.library.graphics.builders.primitives.tetrahedron", "Tetrahedron", "Generator", SubCategory = "Geometry", Author = "jdoe", Help = "")]
      [Operator(false)]
      [Slicewise(false)]
      public IGeometryBuilder Tetrahedron(
         [Default(1f)]SharpDX.Vector3 size,
         SharpDX.Matrix transform)
      {
         // Tetrahedron, octahedron, icosahedron and dodecahedron all follow one pattern: a size
         // vector set on the descriptor, plus the transform.
         var primitive = new SeldaVik.Core.Graphics.Geometry.Tetrahedron();
         primitive.Size = size;
         return new CustomBuilder<SeldaVik.Core.Graphics.Geometry.Tetrahedron>(primitive, new TetrahedronBuilder(), transform);
      }

      [Metadata("flt.library.graphics.builders.primitives.octahedron", "Octahedron", "Generator", SubCategory = "Geometry", Author = "jdoe", Help = "")]
      [Operator(false)]
      [Slicewise(false)]
      public IGeometryBuilder Octahedron(
         [Default(1f)] SharpDX.Vector3 size,
         SharpDX.Matrix transform)
      {
         var primitive = new SeldaVik.Core.Graphics.Geometry.Octahedron();
         primitive.Size = size;
         return new CustomBuilder<SeldaVik.Core.Graphics.Geometry.Octahedron>(primitive, new OctahedronBuilder(), transform);
      }

      [Metadata("flt.library.graphics.builders.primitives.icosahedron", "Icosahedron", "Generator", SubCategory = "Geometry", Author = "jdoe", Help = "")]
      [Operator(false)]
      [Slicewise(false)]
      public IGeometryBuilder Icosahedron(
         [Default(1f)]SharpDX.Vector3 size,
         SharpDX.Matrix transform)
      {
         var primitive = new SeldaVik.Core.Graphics.Geometry.Icosahedron();
         primitive.Size = size;
         return new CustomBuilder<SeldaVik.Core.Graphics.Geometry.Icosahedron>(primitive, new IcosahedronBuilder(), transform);
      }

      [Metadata("flt.library.graphics.builders.primitives.dodecahedron", "Dodecahedron", "Generator", SubCategory = "Geometry", Author = "jdoe", Help = "")]
      [Operator(false)]
      [Slicewise(false)]
      public IGeometryBuilder Dodecahedron(
         [Default(1f)]SharpDX.Vector3 size,
         SharpDX.Matrix transform)
      {
         var primitive = new SeldaVik.Core.Graphics.Geometry.Dodecahedron();
         primitive.Size = size;
         return new CustomBuilder<SeldaVik.Core.Graphics.Geometry.Dodecahedron>(primitive, new DodecahedronBuilder(), transform);
      }

      [Metadata("flt.library.graphics.builders.primitives.sphere", "Sphere", "Generator", SubCategory = "Geometry", Author = "jdoe", Help = "")]
      [Operator(false)]
      [Slicewise(false)]
      public IGeometryBuilder Sphere(
         [Order(100)]SharpDX.Matrix transform,
         [Default(0.5f)]float radius,
         float cyclesX = 1,
         float cyclesY = 1,
         int resolutionX = 16,
         int resolutionY = 16)
      {
         // The cycle and resolution inputs are copied to the descriptor as given; how they shape
         // the mesh is decided by SphereBuilder.
         var primitive = new Sphere()
         {
            Radius = radius,
            CyclesX = cyclesX,
            CyclesY = cyclesY,
            ResolutionX = resolutionX,
            ResolutionY = resolutionY
         };
         return new CustomBuilder<Sphere>(primitive, new SphereBuilder(), transform);
      }

      //This class will apply tranforms to vertices created by the inner builder
      class CustomBuilder<T> : IGeometryBuilder where T : PrimitiveDescriptorBase
      {
         /// <summary>
         /// The descriptor and the inner builder are fixed when the wrapper is created; only the
         /// transform is applied on top of what the builder emits.
         /// </summary>
         private T descriptor;
         private readonly IGeometryBuilder<T> innerBuilder;
         private Matrix transform;

         /// <summary>
         /// Set on each Construct call, so AppendVertexInner always forwards to the callback from
         /// the most recent Construct.
         /// </summary>
         private Action<SharpDX.Vector3, SharpDX.Vector3, SharpDX.Vector2> appendVertexAction;

         public CustomBuilder(T descriptor, IGeometryBuilder<T> builder, Matrix transform)
         {
            this.descriptor = descriptor;
            this.innerBuilder = builder;
            this.transform = transform;
         }

         /// <summary>
         /// Triangles go straight to the caller's callback. The wrapper neither adds nor reorders
         /// vertices, so the indices the inner builder emits still point at the right vertices.
         /// </summary>
         public void Construct(
            Action<SharpDX.Vector3,
            SharpDX.Vector3,
            SharpDX.Vector2> appendVertex,
            Action<SharpDX.Int3> appendTriangle)
         {
            appendVertexAction = appendVertex;

            // Gives the inner builder this wrapper's method instead of the caller's vertex
            // callback, which routes every vertex through the transform.
            innerBuilder.Construct(
               descriptor,
               this.AppendVertexInner,
               appendTriangle);
         }

         void AppendVertexInner(
            SharpDX.Vector3 position,
            SharpDX.Vector3 normal,
            SharpDX.Vector2 uv)
         {
            // TransformCoordinate applies the full matrix, including translation, and divides by
            // w. TransformNormal uses only the upper 3x3 part, so a pure translation leaves the
            // normal as it was. The texture coordinate is forwarded unchanged.
            position = Vector3.TransformCoordinate(position, transform);
            normal = Vector3.TransformNormal(normal, transform);

            appendVertexAction.Invoke(position, normal, uv);
         }
      }
   }
}
