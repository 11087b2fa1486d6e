/*
 * Shader cache whose lookups always return false with a null effect and whose registrations keep
 * nothing.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SharpDX;
using SharpDX.Direct3D;
using Newtonsoft.Json;
using FeralTic.DX11;

namespace SeldaVik.Core.DX11.Utils
{
	public class MemoryShaderCache : IShaderCache
	{
		
		Dictionary<string, ShaderFileCache> filecache = new Dictionary<string, ShaderFileCache>();
		
		public MemoryShaderCache()
		{			
		}
		
		/// <summary>
		/// The path and macros are never consulted.
		/// </summary>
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
