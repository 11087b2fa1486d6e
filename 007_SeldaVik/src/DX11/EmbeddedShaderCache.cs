/*
 * Read-only shader cache backed by an IFileSystem. The constructor loads the index
 * cache\files.json, if present, into a dictionary keyed by source path. GetShader loads the
 * bytecode of a matching variant from cache\bytecode\. RegisterFileShader keeps nothing, so the
 * index never changes after construction.
 */
using System.Collections.Generic;
using FeralTic.DX11;
using Newtonsoft.Json;
using SharpDX.Direct3D;
using SeldaVik.Core.DX11.Utils;
using SeldaVik.Core.IO;

namespace SeldaVik.DX11
{
	public class EmbeddedShaderCache : IShaderCache
	{
		string path, bytecodepath, filespath;
		Dictionary<string, ShaderFileCache> filecache = new Dictionary<string, ShaderFileCache>();
		IFileSystem fs;
		public EmbeddedShaderCache(IFileSystem fs)
		{
			this.fs = fs;
			this.path = "cache\\";
			this.bytecodepath = "cache\\bytecode\\";
			this.filespath = path + "files.json";
			
			//INITILALIZE CACHE
			if(fs.Exists(filespath)) {
				List<ShaderFileCache> cache = JsonConvert.DeserializeObject<List<ShaderFileCache>>(fs.LoadText(filespath));
				foreach(ShaderFileCache file in cache) {
					// A repeated ShaderPath in the index makes Dictionary.Add throw
					// ArgumentException, which aborts construction.
					this.filecache.Add(file.ShaderPath,file);
				}
			}

		}

		public bool GetShader(string path, ShaderMacro[] Defines, out DX11Effect effect)
		{
			if(!filecache.ContainsKey(path)) {
				effect = null;
				return false;
			}
			List<ShaderFileCacheElement> fileels = filecache[path].Shaders;
			foreach(ShaderFileCacheElement el in fileels) {
				// Variants are tried in index order, so the first whose macros match wins.
				if(el.IsMatching(Defines)) {
					byte[] bytes = fs.LoadBytes(bytecodepath + el.CompiledEffectPath);
					effect = DX11Effect.LoadFromByteCode(bytes);
					return true;
				}
			}
			effect = null;
			return false;
		}

		public void RegisterFileShader(string path, ShaderMacro[] defines, DX11Effect effect)
		{
			
		}
	}
}
