/*
 * Writes points evenly spaced by angle around an ellipse or circle centred on a given point, in
 * the XY or XZ plane, starting at phase turns and sweeping cycles full turns across the written
 * range.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Maths.Generators
{	
	public static class CircleGenerator
	{

		public static void GenerateXY(Vector2[] data, Vector2 center, Vector2 size, float cycles, float phase, int writeIndex, int count)
		{
			// Dividing by count-1 puts the last point exactly cycles turns after the first; with
			// count=5 and cycles=1 the step is π/2, so angles run 0, π/2, π, 3π/2, 2π and the ends
			// coincide.
			float widthStep  = MathUtil.Pi * 2 * cycles / (count - 1);
			// Phase is measured in turns, so 0.25 starts a quarter turn around.
			float currentPos = phase * MathUtil.Pi * 2;
			Vector2 point;
			for (int i = 0; i < count; i++)
			{
				// Size acts as full width and height, hence the half factor.
				point.X = Convert.ToSingle(0.5 * size.X * Math.Cos(currentPos));
				point.Y = Convert.ToSingle(0.5 * size.Y * Math.Sin(currentPos));
				data[i + writeIndex] = point + center;
				currentPos += widthStep;
			}
		}

		/// <summary>
		/// Instead of specifying lengths of radiuses writes to supplied Vector2 arrays, with a certain center; 
		/// <param name="cycles">Defines how many cycles of it will we have</param>
		/// <param name="phase">Defines shift of cycle</param>
		/// </summary>
		public static void GenerateXY(Vector2[] data, Vector2 center, Vector2 size, float cycles, float phase)
		{
			GenerateXY(data, center, size, cycles, phase, 0, data.Length);
		}

		public static void GenerateXY(Vector3[] data, Vector3 center, float radius, float cycles, float phase)
		{
			// The whole array is filled, and radius is halved the same way as size above.
			int count       = data.Length;
			float widthStep = Convert.ToSingle(Math.PI * 2 * cycles / (count - 1d));
			float currentPos = Convert.ToSingle(phase * (Math.PI * 2));
			Vector3 point;
			for (int i = 0; i < count; i++)
			{
				point.X = Convert.ToSingle(0.5 * radius * Math.Cos(currentPos));
				point.Y = Convert.ToSingle(0.5 * radius * Math.Sin(currentPos));
				point.Z = 0;
				data[i] = point + center;
				currentPos += widthStep;
			}
		}

		public static void GenerateXZ(Vector3[] data, Vector3 center, float radius, float cycles, float phase)
		{
			int count       = data.Length;
			float widthStep = Convert.ToSingle(Math.PI * 2 * cycles / (count - 1d));
			float currentPos = Convert.ToSingle(phase * (Math.PI * 2));
			Vector3 point;
			for (int i = 0; i < count; i++)
			{
				point.X = Convert.ToSingle(0.5 * radius * Math.Cos(currentPos));
				point.Z = Convert.ToSingle(0.5 * radius * Math.Sin(currentPos));
				point.Y = 0;
				data[i] = point + center;
				currentPos += widthStep;
			}
		}
	}
}
