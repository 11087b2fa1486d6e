/*
 * Shader cache that stores nothing: GetShader always returns false with a null effect, and
 * RegisterFileShader discards what it is given.
 */
using SharpDX;
using SharpDX.Direct3D;
using FeralTic.DX11;

namespace SeldaVik.Core.DX11.Utils
{
	public class EmptyShaderCache : IShaderCache
	{
		public bool GetShader(string path, ShaderMacro[] Defines, out DX11Effect effect)
		{
			effect = null;
			return false;
		}
		
		public void RegisterFileShader(string path, ShaderMacro[] defines, DX11Effect effect)
		{
			
		}
	}
}
