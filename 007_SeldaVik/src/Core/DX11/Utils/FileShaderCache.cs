/*
 * Serializable records for the shader cache index. A ShaderFileCache groups the compiled variants
 * of one source ShaderPath. Each variant is a ShaderFileCacheElement that holds its macro set and
 * the file name of its compiled bytecode. Every field has a public getter and setter, so Json.NET
 * can round-trip both types.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SharpDX;
using SharpDX.Direct3D;
using Newtonsoft.Json;
using FeralTic.DX11;
using SeldaVik.Core.IO;

namespace SeldaVik.Core.DX11.Utils
{
	public class ShaderFileCache
	{
		string shaderPath;
		List<ShaderFileCacheElement> shaders;
		/// <summary>
		/// This constructor leaves ShaderPath null until it is set.
		/// </summary>
		public ShaderFileCache()
		{
			shaders = new List<ShaderFileCacheElement>();
		}
		
		
		public ShaderFileCache(string path)
		{
			this.shaderPath = path;
			shaders = new List<ShaderFileCacheElement>();
		}
		
		public string ShaderPath {
			get {
				return this.shaderPath;
			}
			set {
				shaderPath = value;
			}
		}
		
		public List<ShaderFileCacheElement> Shaders {
			get {
				return shaders;
			}
			set {
				shaders = value;
			}
		}
	}
	
	public class ShaderFileCacheElement
	{
		
		string shaderPath;
		
		bool hasDefines;
		
		ShaderMacro[] defines;
		
		string compiledEffectPath;
		
		public string ShaderPath {
			get {
				return this.shaderPath;
			}
			set {
				shaderPath = value;
			}
		}
		
		public bool HasDefines {
			get {
				return this.hasDefines;
			}
			set {
				hasDefines = value;
			}
		}
		
		public ShaderMacro[] Defines {
			get {
				return this.defines;
			}
			set {
				defines = value;
			}
		}
		
		
		public string CompiledEffectPath {
			get {
				return this.compiledEffectPath;
			}
			set {
				compiledEffectPath = value;
			}
		}
		
		/// <summary>
		/// Compares a requested macro set with this variant's, ignoring order. Both absent is a
		/// match, and exactly one absent is not. Otherwise the lengths must agree, and each
		/// requested macro needs a stored one with equal Name and Definition. Example: stored {A=1,
		/// B=2} matches a request of {B=2, A=1}, but a request of {A=1} fails on length.
		/// </summary>
		public bool IsMatching(ShaderMacro[] defines)
		{
			bool hasdefs = defines != null;
			if(!this.HasDefines && !hasdefs) {
				return true;
			}
			if(this.HasDefines != hasdefs) {
				return false;
			}
			if(defines.Length != Defines.Length) {
				return false;
			}
			for(int i = 0; i < defines.Length; i++) {
				bool match = false;
				foreach(ShaderMacro m in Defines) {
					if(m.Name == defines[i].Name && m.Definition == defines[i].Definition) {
						match = true;
					}
				}
				if(!match) {
					return false;
				}
			}
			return true;
		}
	}
}
