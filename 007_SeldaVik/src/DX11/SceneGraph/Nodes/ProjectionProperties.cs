/*
 * Two editable projection settings, each building a left-handed projection matrix on every read: a
 * perspective one from field of view, aspect and clip planes, and an orthographic one from a box
 * with left, right, top and bottom edges. The computed matrices carry the Ignore attribute, while
 * the clip plane fields get display names.
 */
namespace SeldaVik.DX11.SceneGraph.Nodes
{
	using SeldaVik.API;
	using SeldaVik.Core.Attributes;
	using SharpDX;
	public class ProjectionSettings
	{
		public ProjectionSettings()
		{
			// 0.785 radians is about 45 degrees, and an aspect of 1 fits a square target.
			this.Fov =0.785f;
			this.Aspect =1f;
			this.NearPlane =0.2f;
			this.FarPlane =100f;
		}
		public float Fov
		{
			get;
			set;
		}
		public float Aspect
		{
			get;
			set;
		}
		[Name("Near Plane")]
		public float NearPlane
		{
			get;
			set;
		}
		[Name("Far Plane")]
		public float FarPlane
		{
			get;
			set;
		}
		[Ignore()]
		public Matrix Projection
		{
			get { return Matrix.PerspectiveFovLH(this.Fov, this.Aspect, this.NearPlane, this.FarPlane); }
		}
	}
	public class OrthoSettings
	{
		public OrthoSettings()
		{
			// A 20 by 20 box centred on the origin, with the same clip planes as the perspective
			// defaults.
			this.Left =-10f;
			this.Right =10f;
			this.Top =10f;
			this.Bottom =-10f;
			this.NearPlane =0.2f;
			this.FarPlane =100f;
		}
		public float Left
		{
			get;
			set;
		}
		public float Right
		{
			get;
			set;
		}
		public float Top
		{
			get;
			set;
		}
		public float Bottom
		{
			get;
			set;
		}
		[Name("Near Plane")]
		public float NearPlane
		{
			get;
			set;
		}
		[Name("Far Plane")]
		public float FarPlane
		{
			get;
			set;
		}
		[Ignore()]
		public Matrix Projection
		{
			get { return Matrix.OrthoOffCenterLH(this.Left, this.Right,this.Bottom, this.Top, this.NearPlane, this.FarPlane); }
		}
	}
}
