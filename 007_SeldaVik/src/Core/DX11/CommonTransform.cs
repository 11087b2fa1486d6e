/*
 * Holds translation, scale and rotation vectors and composes them into one matrix on each read;
 * scale starts at 1 on every axis.
 */
using SeldaVik.Core.Attributes;
namespace SeldaVik.Core.DX11
{
	using SeldaVik.API;
	using SharpDX;
	
	public class CommonTransform
	{
		public CommonTransform()
		{
			this.Scale = new Vector3(1.0f);
		}
		public Vector3 Translation
		{
			get;
			set;
		}
		public Vector3 Scale
		{
			get;
			set;
		}
		public Vector3 Rotation
		{
			get;
			set;
		}
		[Ignore()]
		public Matrix Transform
		{
			get { 
				// Scale first, then rotation (Y as yaw, X as pitch, Z as roll), then translation,
				// in row-vector order.
				return Matrix.Scaling(this.Scale) *
					   Matrix.RotationYawPitchRoll(this.Rotation.Y, this.Rotation.X, this.Rotation.Z) *
					   Matrix.Translation(this.Translation);
			}
		}
	}
}
