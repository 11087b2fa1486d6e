/*
 * Persists compiled shader bytecode on disk next to the executable, so it survives restarts.
 * FileShaderCache keeps an in-memory index keyed by shader path. Each index entry is a
 * ShaderFileCache that lists ShaderFileCacheElement records with profile, entry point, defines and
 * the name of a bytecode file. The index is loaded from files.json at construction and rewritten
 * in full after every Register. Bytecode files live in a bytecode subfolder and are read back on
 * each successful lookup.
 */
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SeldaVik.Core.DX11.ShaderCache
{
    /// <summary>
    /// Groups all cached compilations of one shader path. The public setters and the parameterless
    /// constructor let the JSON serializer rebuild it.
    /// </summary>
    public class ShaderFileCache
    {
        public ShaderFileCache()
        {
            Shaders = new List<ShaderFileCacheElement>();
        }
        public ShaderFileCache(string path)
        {
            ShaderPath = path;
            Shaders = new List<ShaderFileCacheElement>();
        }
        public string ShaderPath { get; set; }
        public List<ShaderFileCacheElement> Shaders { get; set; }

    }

    /// <summary>
    /// One cached compilation record, serialized into the index file.
    /// </summary>
    public class ShaderFileCacheElement
    {
        public string ShaderPath { get; set; }
        public string EntryPoint { get; set; }
        public string Profile { get; set; }
        public bool HasDefines
        {
            get
            {
                return (Defines != null && Defines.Length > 0);
            }
        }
        public ShaderMacro[] Defines { get; set; }
        public string CompiledEffectPath { get; set; }

        /// <summary>
        /// Order-independent match: counts must be equal, and every incoming define needs an entry
        /// with the same name and definition. Null and empty arrays both count as no defines, so
        /// null matches an empty array.
        /// </summary>
        public bool IsMatching(ShaderMacro[] defines)
        {
            bool hasDefines = defines != null && defines.Length > 0;

            if (this.HasDefines == false && hasDefines == false) return true;
            if (this.HasDefines != hasDefines) return false;
            // Past the two checks above, both arrays are known to be non-null and non-empty.
            if (defines.Length != this.Defines.Length) return false;

            for (int i = 0; i < defines.Length; i++)
            {
                bool hasmatch = false;
                foreach (var vs in this.Defines)
                {
                    if (vs.Name == defines[i].Name && vs.Definition == defines[i].Definition)
                    {
                        hasmatch = true;
                    }
                }
                if (hasmatch == false)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Path, profile and entry point must match exactly before the defines are compared.
        /// </summary>
        public bool IsEqual(ShaderDescriptor descriptor)
        {
            if (this.EntryPoint != descriptor.EntryPoint) return false;
            if (this.Profile != descriptor.Profile) return false;
            if (this.ShaderPath != descriptor.Path) return false;
            return this.IsMatching(descriptor.Defines);
        }
   
    }
    public class FileShaderCache : IShaderCache
    {
        private string path;
        private string bytecodepath;
        private string filespath;
        private Dictionary<string,ShaderFileCache> filecache = new Dictionary<string, ShaderFileCache>();
        public FileShaderCache()
        {
            // Cache folders are derived from the running executable's directory, not from the
            // shader data path.
            this.path = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\shadercache\\";
            this.bytecodepath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\shadercache\\bytecode\\";
            this.filespath = path + "files.json";

            if (Directory.Exists(path) == false)
            {
                Directory.CreateDirectory(path);
            }
            if (Directory.Exists(bytecodepath) == false)
            {
                Directory.CreateDirectory(bytecodepath);
            }
            // Index entries are added by ShaderPath, so an index file that lists the same path
            // twice makes Dictionary.Add throw.
            if (File.Exists(filespath) == true)
            {
                List<ShaderFileCache> files = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ShaderFileCache>>(File.ReadAllText(filespath));
                foreach (var v in files)
                {
                    this.filecache.Add(v.ShaderPath, v);
                }
            }        
            
        }

        public void Register(ShaderDescriptor descriptor, ShaderBytecode byteCode)
        {
            // Creates the per-path group the first time that path is registered.
            if (!filecache.ContainsKey(descriptor.Path))
            {
                filecache.Add(descriptor.Path, new ShaderFileCache(descriptor.Path));
            }
            List<ShaderFileCacheElement> caches = filecache[descriptor.Path].Shaders;

            foreach (var v in caches)
            {
                if (v.IsEqual(descriptor) == true)
                {
                    byte[] databytes = File.ReadAllBytes(bytecodepath + v.CompiledEffectPath);
                    byteCode = new ShaderBytecode(databytes);
                }
            }

            // Defines are copied into new ShaderMacro values, so the stored record does not share
            // the descriptor's array.
            ShaderMacro[] defs = descriptor.Defines;
            ShaderMacro[] copiedDefines = null;
            if (defs != null)
            {
                copiedDefines = new ShaderMacro[defs.Length];
                for (int i = 0; i < defs.Length; i++)
                {
                    copiedDefines[i] = new ShaderMacro(defs[i].Name, defs[i].Definition);
                }
            }
            // Each registration gets a fresh GUID file name, so a new bytecode file is written
            // even for an equal descriptor; lookups return the first matching record.
            ShaderFileCacheElement newelement = new ShaderFileCacheElement()
            {
                CompiledEffectPath = Guid.NewGuid().ToString() + ".fxc",
                Defines = copiedDefines,
                EntryPoint = descriptor.EntryPoint,
                Profile = descriptor.Profile,
                ShaderPath = descriptor.Path,
            };
            caches.Add(newelement);
            File.WriteAllBytes(bytecodepath + newelement.CompiledEffectPath, byteCode);
            // The whole index is rewritten after each registration, which keeps files.json in step
            // with the in-memory dictionary.
            File.WriteAllText(filespath, Newtonsoft.Json.JsonConvert.SerializeObject(filecache.Values.ToList(), Newtonsoft.Json.Formatting.Indented));
        }

        /// <summary>
        /// A missing path group is a miss without touching the disk. On a match the bytecode file
        /// is read again each time rather than kept in memory.
        /// </summary>
        public bool TryGetByteCode(ShaderDescriptor descriptor, out ShaderBytecode byteCode)
        {

            if (!filecache.ContainsKey(descriptor.Path))
            {
                byteCode = null;
                return false;
            }
           

            List<ShaderFileCacheElement> caches = filecache[descriptor.Path].Shaders;

            foreach (var v in caches)
            {
                if (v.IsEqual(descriptor) == true)
                {
                    byte[] databytes = File.ReadAllBytes(bytecodepath + v.CompiledEffectPath);
                    byteCode = new ShaderBytecode(databytes);
                    return true;
                }
            }
            byteCode = null;
            return false;
        }
    }
}
