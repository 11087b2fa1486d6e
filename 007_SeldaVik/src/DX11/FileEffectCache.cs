/*
 * Saves compiled effects in a folder next to the executable and loads them back by shader path and
 * defines. files.json indexes the variants of each shader path that were compiled with different
 * defines. Each variant's bytecode sits in its own .fxc file under effectcache\bytecode.
 * TryGetEffect checks the in-memory index and loads the first matching variant from disk.
 * RegisterFileEffect adds a variant, writes its bytecode and rewrites the whole index.
 */
using FeralTic.DX11;
using SeldaVik.Core.DX11.Utils;
using Newtonsoft.Json;
using SharpDX.Direct3D;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SeldaVik.DX11
{
    public class FileEffectCache : IEffectCache
    {
        string path;
        string bytecodepath;
        string filespath;

        Dictionary<String, EffectFileCache> filecache = new Dictionary<string, EffectFileCache>();

        public FileEffectCache()
        {
            path = Path.GetDirectoryName(Application.ExecutablePath)+"\\effectcache\\";
            bytecodepath = Path.GetDirectoryName(Application.ExecutablePath) + "\\effectcache\\bytecode\\";
            filespath = path +"files.json";
            // Both folders are created up front, so later writes of bytecode and index find their
            // directories.
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            if(!Directory.Exists(bytecodepath))
            {
                Directory.CreateDirectory(bytecodepath);
            }
            if (File.Exists(filespath))
            {
                var jc = JsonConvert.DeserializeObject<List<EffectFileCache>>(File.ReadAllText(filespath));
                foreach(var f in jc)
                {
                    // Dictionary.Add throws if the index lists the same shader path twice.
                    filecache.Add(f.ShaderPath, f);
                }
            }

        }
        public bool TryGetEffect(string path, ShaderMacro[] Defines, out DX11Effect effect)
        {
            if(!filecache.ContainsKey(path))
            {
                effect = null;
                return false;
            }
            var shl = filecache[path].Shaders;
            foreach(var sh in shl)
            {
                // Variants are tried in the order they were registered, and the first match is
                // loaded.
                if(sh.IsMatching(Defines))
                {
                    var bytes = File.ReadAllBytes(bytecodepath+sh.CompiledEffectPath);
                    effect = DX11Effect.LoadFromByteCode(bytes);
                    return true;
                }
            }
            effect = null;
            return false;   
        }

        public void RegisterFileEffect(string path, ShaderMacro[] defines, DX11Effect effect)
        {
            // A fresh Guid names each bytecode file, so registering the same path and defines
            // again adds another file and index entry and does not replace the first one.
            var guid = Guid.NewGuid();
            if (!filecache.ContainsKey(path))
            {
                filecache.Add(path, new EffectFileCache(path));
            }
            List<EffectFileCacheElement> shl = filecache[path].Shaders;
            // Copy defines;
            ShaderMacro[] d = null;
            // Each macro is copied into a new ShaderMacro; a null defines array stays null and is
            // recorded through HasDefines as false.
            if (defines!=null)
            {
                d = new ShaderMacro[defines.Length];
                for (int j = 0; j < defines.Length; j++)
                {
                    d[j] = new ShaderMacro(defines[j].Name, defines[j].Definition);
                }
            }

            var split = new EffectFileCacheElement()
            {
                CompiledEffectPath = guid.ToString() + ".fxc",
                Defines = d,
                ShaderPath = path,
                HasDefines = defines!=null
            };
            shl.Add(split);
            effect.SaveByteCode(bytecodepath + split.CompiledEffectPath);
            // The bytecode is saved first, then the index for all shader paths is serialized again
            // as indented JSON and overwrites files.json.
            File.WriteAllText(filespath, JsonConvert.SerializeObject(filecache.Values.ToList(),Formatting.Indented));
        }
    }
}
