namespace SeldaVik.Core.DX11.Rendering
{
	using FeralTic.DX11.Geometry;
	using SharpDX;
	using System.Collections.Generic;

	/// <summary>
	/// Collects what a geometry builder hands out as whole vertices (position with w = 1, normal,
	/// texture coordinate) and three indices per triangle.
	/// </summary>
	public class ListGeometryAppender
	{
		private readonly List<Pos4Norm3Tex2Vertex> vertices = new List<Pos4Norm3Tex2Vertex>();
		private readonly List<int> indices = new List<int>();

		public List<Pos4Norm3Tex2Vertex> Vertices { get { return this.vertices; } }

		public List<int> Indices { get { return this.indices; } }

		public void AppendVertex(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
		{
			this.vertices.Add(new Pos4Norm3Tex2Vertex() { Position = new Vector4(position, 1.0f), Normals = normal, TexCoords = textureCoordinate });
		}

		public void AppendIndex(Int3 triangle)
		{
			this.indices.Add(triangle.X);
			this.indices.Add(triangle.Y);
			this.indices.Add(triangle.Z);
		}
	}
}
