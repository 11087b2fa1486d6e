/*
 * Disk-backed shader cache kept in a shadercache folder beside the executable. The constructor
 * creates that folder and its bytecode subfolder, then loads the files.json index keyed by source
 * path. GetShader returns the first variant of a path whose macros match, reading its bytecode
 * from disk. RegisterFileShader saves a new variant's bytecode under a fresh GUID name and
 * rewrites the whole index, so later runs find it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SharpDX;
using SharpDX.Direct3D;
using Newtonsoft.Json;
using FeralTic.DX11;
using SeldaVik.Core.DX11.Utils;

namespace SeldaVik.DX11
{
	public class FileShaderCache : IShaderCache
	{
		string path, bytecodepath, filespath;
		Dictionary<string, ShaderFileCache> filecache = new Dictionary<string, ShaderFileCache>();
		public FileShaderCache()
		{
			this.path = Path.GetDirectoryName( System.Windows.Forms.Application.ExecutablePath ) + "\\shadercache\\";
			this.bytecodepath = Path.GetDirectoryName( System.Windows.Forms.Application.ExecutablePath ) + "\\shadercache\\bytecode\\";
			this.filespath = path + "files.json";
			
			//MAKE DIRECTORIES
			if(!Directory.Exists(path)) {
				Directory.CreateDirectory(path);
			}
			
			if(!Directory.Exists(bytecodepath)) {
				Directory.CreateDirectory(bytecodepath);
			}
			
			//INITILALIZE CACHE
			if(File.Exists(filespath)) {
				// Each entry's ShaderPath becomes its dictionary key, and a repeated path throws
				// ArgumentException from Dictionary.Add.
				List<ShaderFileCache> cache = JsonConvert.DeserializeObject<List<ShaderFileCache>>(File.ReadAllText(filespath));
				foreach(ShaderFileCache file in cache) {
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
				if(el.IsMatching(Defines)) {
					byte[] bytes = File.ReadAllBytes(bytecodepath + el.CompiledEffectPath);
					effect = DX11Effect.LoadFromByteCode(bytes);
					return true;
				}
			}
			effect = null;
			return false;
		}

		public void RegisterFileShader(string path, ShaderMacro[] defines, DX11Effect effect)
		{
			// Each call uses a new GUID, so each variant gets its own .fxc file. Registering the
			// same path and macros twice adds a second element instead of replacing the first, and
			// lookups still return the first.
			Guid guid = Guid.NewGuid();
						
			if(!this.filecache.ContainsKey(path)) {
				this.filecache.Add(path,new ShaderFileCache(path));
			}
			
			List<ShaderFileCacheElement> fileels = this.filecache[path].Shaders;

			// The macros are copied into a new array so the stored element does not share the
			// caller's array. A null defines stays null and sets HasDefines to false.
			ShaderMacro[] macros = null;
			if(defines != null) {
				macros = new ShaderMacro[defines.Length];
				for(int i = 0; i < defines.Length; i++) {
					macros[i] = new ShaderMacro(defines[i].Name, defines[i].Definition);
				}
			}
			
			ShaderFileCacheElement elem = new ShaderFileCacheElement {
				CompiledEffectPath = guid.ToString()+".fxc", 
				Defines = macros, 
				ShaderPath = path, 
				HasDefines = defines == null?false:true
			};
			
			fileels.Add(elem);
			effect.SaveByteCode(this.bytecodepath+elem.CompiledEffectPath);
			// The index is rewritten in full after the bytecode file is saved, with every path's
			// entry serialized as one list.
			File.WriteAllText(this.filespath, JsonConvert.SerializeObject(this.filecache.Values.ToList(),Formatting.Indented));
		}
	}
}
