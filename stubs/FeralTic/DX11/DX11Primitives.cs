// Stand-in for FeralTic's primitives of a device (the FeralTic DX11 layer, see README.md): the
// full screen triangle and quad, meshes made by the program's geometry builders (found by the
// descriptor's name: a descriptor Quad is built by the QuadBuilder beside it, through its
// Construct(descriptor, appendVertex, appendTriangle)), and the passes that draw a texture over
// the whole target.
using System;
using System.Collections.Generic;
using System.Reflection;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public class DX11Primitives : IDisposable
    {
        private readonly DxDevice device;
        private readonly VertexShader fullTriVertexShader;
        private readonly PixelShader copyPixelShader;
        private readonly PixelShader lumaPixelShader;
        private readonly PixelShader grayPixelShader;
        private readonly PixelShader alphaSetPixelShader;
        private readonly SamplerState linearClamp;
        private DX11IndexedGeometry fullScreenQuad;

        public DX11Primitives(DxDevice device)
        {
            this.device = device;
            FullScreenTriangle = new DX11NullGeometry(device, 3) { Topology = PrimitiveTopology.TriangleList };
            fullTriVertexShader = new VertexShader(device.Device);
            copyPixelShader = new PixelShader(device.Device);
            lumaPixelShader = new PixelShader(device.Device);
            grayPixelShader = new PixelShader(device.Device);
            alphaSetPixelShader = new PixelShader(device.Device);
            linearClamp = new SamplerState(device.Device, new SamplerStateDescription
            {
                Filter = Filter.MinMagMipLinear,
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,
                MaximumLod = float.MaxValue
            });
        }

        /// <summary>Three vertices made by the vertex shader from their ids, covering the target.</summary>
        public DX11NullGeometry FullScreenTriangle { get; private set; }

        /// <summary>A quad from (-1,-1) to (1,1) facing -z, made once.</summary>
        public DX11IndexedGeometry FullScreenQuad
        {
            get
            {
                if (fullScreenQuad == null)
                {
                    var vertices = new[]
                    {
                        new Pos4Norm3Tex2Vertex { Position = new Vector4(-1, 1, 0, 1), Normals = -Vector3.UnitZ, TexCoords = new Vector2(0, 0) },
                        new Pos4Norm3Tex2Vertex { Position = new Vector4(1, 1, 0, 1), Normals = -Vector3.UnitZ, TexCoords = new Vector2(1, 0) },
                        new Pos4Norm3Tex2Vertex { Position = new Vector4(1, -1, 0, 1), Normals = -Vector3.UnitZ, TexCoords = new Vector2(1, 1) },
                        new Pos4Norm3Tex2Vertex { Position = new Vector4(-1, -1, 0, 1), Normals = -Vector3.UnitZ, TexCoords = new Vector2(0, 1) }
                    };
                    fullScreenQuad = Indexed(vertices, new[] { 0, 1, 2, 0, 2, 3 }, "FullScreenQuad");
                }
                return fullScreenQuad;
            }
        }

        public DX11IndexedGeometry Quad<TDescriptor>(TDescriptor descriptor)
        {
            return Build(FindBuilder(descriptor), descriptor, false);
        }

        public DX11IndexedGeometry QuadNormals<TDescriptor>(TDescriptor descriptor)
        {
            return Build(FindBuilder(descriptor), descriptor, false);
        }

        public DX11IndexedGeometry Cylinder<TDescriptor>(TDescriptor descriptor)
        {
            return Build(FindBuilder(descriptor), descriptor, false);
        }

        /// <summary>
        /// The mesh of any descriptor, built by the builder beside it (as Quad and Cylinder).
        /// </summary>
        public DX11IndexedGeometry FromDescriptor<TDescriptor>(TDescriptor descriptor)
        {
            return Build(FindBuilder(descriptor), descriptor, false);
        }

        /// <summary>
        /// The descriptor class (an AbstractPrimitiveDescriptor of a loaded assembly) whose
        /// PrimitiveType is the name given; null when there is none.
        /// </summary>
        public Type GetDescriptorType(string primitiveType)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (var type in types)
                {
                    if (type == null || type.IsAbstract || !typeof(AbstractPrimitiveDescriptor).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
                        continue;
                    if (((AbstractPrimitiveDescriptor)Activator.CreateInstance(type)).PrimitiveType == primitiveType)
                        return type;
                }
            }
            return null;
        }

        /// <summary>A mesh of the builder's vertices and triangles; reverseWinding turns every triangle around.</summary>
        public DX11IndexedGeometry FromBuilder<TBuilder, TDescriptor>(TDescriptor descriptor, bool reverseWinding) where TBuilder : new()
        {
            return Build(new TBuilder(), descriptor, reverseWinding);
        }

        /// <summary>Sets the vertex shader that makes the full screen triangle's vertices.</summary>
        public void ApplyFullTriVS(RenderContext context)
        {
            context.Context.VertexShader.Set(fullTriVertexShader);
        }

        /// <summary>Sets the full screen triangle's shaders to copy the texture.</summary>
        public void ApplyFullTri(RenderContext context, ShaderResourceView texture)
        {
            Apply(context, copyPixelShader, texture);
        }

        /// <summary>Sets the full screen triangle's shaders to draw the texture's luma, scaled.</summary>
        public void ApplyFullTriLuma(RenderContext context, IDxTexture2D texture, float luma)
        {
            Apply(context, lumaPixelShader, texture);
        }

        /// <summary>Sets the full screen triangle's shaders to draw the texture in gray.</summary>
        public void ApplyFullTriGray(RenderContext context, IDxTexture2D texture)
        {
            Apply(context, grayPixelShader, texture);
        }

        /// <summary>Sets the full screen triangle's shaders to write the texture's alpha only.</summary>
        public void ApplyFullTriAlphaSet(RenderContext context, IDxTexture2D texture)
        {
            Apply(context, alphaSetPixelShader, texture);
        }

        public void Dispose()
        {
            if (fullScreenQuad != null) fullScreenQuad.Dispose();
            linearClamp.Dispose();
            alphaSetPixelShader.Dispose();
            grayPixelShader.Dispose();
            lumaPixelShader.Dispose();
            copyPixelShader.Dispose();
            fullTriVertexShader.Dispose();
        }

        private void Apply(RenderContext context, PixelShader shader, IDxTexture2D texture)
        {
            Apply(context, shader, texture.ShaderView);
        }

        private void Apply(RenderContext context, PixelShader shader, ShaderResourceView texture)
        {
            var deviceContext = context.Context;
            deviceContext.VertexShader.Set(fullTriVertexShader);
            deviceContext.PixelShader.Set(shader);
            deviceContext.PixelShader.SetShaderResource(0, texture);
            deviceContext.PixelShader.SetSampler(0, linearClamp);
        }

        /// <summary>The builder named after the descriptor's type, beside it.</summary>
        private static object FindBuilder<TDescriptor>(TDescriptor descriptor)
        {
            var type = descriptor.GetType();
            var builder = type.Assembly.GetType(type.FullName + "Builder");
            if (builder == null)
                throw new NotSupportedException("No builder for " + type.FullName);
            return Activator.CreateInstance(builder);
        }

        private DX11IndexedGeometry Build<TDescriptor>(object builder, TDescriptor descriptor, bool reverseWinding)
        {
            var vertices = new List<Pos4Norm3Tex2Vertex>();
            var indices = new List<int>();
            Action<Vector3, Vector3, Vector2> appendVertex = (position, normal, uv) =>
                vertices.Add(new Pos4Norm3Tex2Vertex { Position = new Vector4(position, 1), Normals = normal, TexCoords = uv });
            Action<Int3> appendTriangle = triangle =>
            {
                indices.Add(triangle.X);
                indices.Add(reverseWinding ? triangle.Z : triangle.Y);
                indices.Add(reverseWinding ? triangle.Y : triangle.Z);
            };
            var construct = builder.GetType().GetMethod("Construct", new[] { descriptor.GetType(), typeof(Action<Vector3, Vector3, Vector2>), typeof(Action<Int3>) });
            if (construct == null)
                throw new NotSupportedException(builder.GetType().FullName + " has no Construct(" + descriptor.GetType().Name + ", appendVertex, appendTriangle)");
            try
            {
                construct.Invoke(builder, new object[] { descriptor, appendVertex, appendTriangle });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
            return Indexed(vertices.ToArray(), indices.ToArray(), descriptor.GetType().Name);
        }

        /// <summary>
        /// A line strip through the points in order (closed back to the first with loop; with
        /// adjacency the end points are repeated and the topology carries adjacency).
        /// </summary>
        public DX11IndexedGeometry LineStrip3d(List<Vector3> points, bool loop, bool adjacency)
        {
            var vertices = points.ConvertAll(p => new Pos4Norm3Tex2Vertex { Position = new Vector4(p, 1) }).ToArray();
            var indices = new List<int>();
            for (int i = 0; i < points.Count; i++) indices.Add(i);
            if (loop && points.Count > 0) indices.Add(0);
            if (adjacency && indices.Count > 0)
            {
                indices.Insert(0, indices[0]);
                indices.Add(indices[indices.Count - 1]);
            }
            var geometry = Indexed(vertices, indices.ToArray(), "LineStrip3d");
            geometry.Topology = adjacency ? PrimitiveTopology.LineStripWithAdjacency : PrimitiveTopology.LineStrip;
            return geometry;
        }

        private DX11IndexedGeometry Indexed(Pos4Norm3Tex2Vertex[] vertices, int[] indices, string primitiveType)
        {
            var geometry = new DX11IndexedGeometry(device)
            {
                VertexBuffer = DX11VertexBuffer.CreateImmutable(device, vertices),
                IndexBuffer = DX11IndexBuffer.CreateImmutable(device, indices),
                InputLayout = Pos4Norm3Tex2Vertex.Layout,
                Topology = PrimitiveTopology.TriangleList,
                PrimitiveType = primitiveType
            };
            if (vertices.Length > 0)
            {
                var points = Array.ConvertAll(vertices, v => new Vector3(v.Position.X, v.Position.Y, v.Position.Z));
                geometry.BoundingBox = BoundingBox.FromPoints(points);
                geometry.HasBoundingBox = true;
            }
            return geometry;
        }
    }
}
