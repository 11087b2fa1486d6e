/*
 * Holds one compute shader variant from ProjectUVPlanar.fx for each PlaneAxis value, built through
 * the PLANE_MODE macro.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    [ShaderCollection("Planar UV Project", SchaderCollectionStorage.PreferShared)]
    public class PlanarProjectUVShaders : IDisposable
    {
		[ShaderDescriptor("/fx/modifiers/ProjectUVPlanar.fx", "CS", ShaderByteCodeType.ComputeShader)]
		[ShaderEnumMacroRange("PLANE_MODE", typeof(PlaneAxis))]
		ComputeShaderResource[] cs;

		public void Dispose()
        {
			SafeDisposeAll(cs);
        }
		
		public ComputeShaderResource CS(PlaneAxis axis)
        {
			// The enum value is used directly as the array index, so it must fall inside the
			// generated range.
			var axisId = (int)axis;
			return cs[axisId];
        }
	}
}
