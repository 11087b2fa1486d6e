/*
 * Plain data record that pairs a node id with a shader source path, its macro set and the name of
 * its compiled effect file.
 */
using System.Windows.Forms;
using SharpDX;
using SharpDX.Direct3D;
using Newtonsoft.Json;
using FeralTic.DX11;
using SeldaVik.Core.IO;

namespace SeldaVik.Core.DX11.Utils
{
	public class ShaderHostCacheElement
	{		
		public string NodeId {
			get;
			set;
		}
		
		public string ShaderPath {
			get;
			set;
		}
		
		public ShaderMacro[] Defines {
			get;
			set;
		}
		
		public string CompiledEffectPath {
			get;
			set;
		}
	}
}
